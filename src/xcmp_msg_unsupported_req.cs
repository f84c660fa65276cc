/*
 * Sends two generic error replies: one for an opcode this device does not handle and one for a
 * request carrying an invalid parameter. Both build the same 3-byte frame: the incoming value with
 * bit 15 set, high byte first, then a code byte that differs (3 or 4). Each returns FAILURE if
 * sending fails or throws.
 */
using System;
using System.Collections.Generic;
using accyUtils;
using System.Diagnostics;
using System.Net.Sockets;

namespace XnlXcmpDevice
{
    public class xcmp_msg_unsupported_req
    {
        public static success_failure_t xcmp_msg_send_unsupported_xcmp_msg_reply(UInt16 unsupported_xcmp_opcode)
        {
            success_failure_t ret_val = success_failure_t.FAILURE;

            try
            {
                Byte[] send_array = new Byte[3];

                // Setting bit 15 turns a request opcode into its reply form; for 0x0409 the frame
                // becomes 0x84, 0x09, 3.
                unsupported_xcmp_opcode |= 0x8000;
                send_array[0] = (Byte)(unsupported_xcmp_opcode >> 8); //Upper Byte

                send_array[1] = (Byte)unsupported_xcmp_opcode; //Lower Byte
                send_array[2] = 3;

                ret_val = xnl_msg_data_msg.xnl_tx_data_msg(3, send_array, (Byte)send_array.Length);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return ret_val;
        }

        public static success_failure_t xcmp_msg_send_invalid_xcmp_msg_reply(UInt16 invalid_xcmp_parameter)
        {
            success_failure_t ret_val = success_failure_t.FAILURE;

            try
            {
                Byte[] send_array = new Byte[3];

                // Builds the same frame as the unsupported reply; only the trailing code byte is 4
                // instead of 3.
                invalid_xcmp_parameter |= 0x8000;
                send_array[0] = (Byte)(invalid_xcmp_parameter >> 8); //Upper Byte

                send_array[1] = (Byte)invalid_xcmp_parameter; //Lower Byte
                send_array[2] = 4;

                ret_val = xnl_msg_data_msg.xnl_tx_data_msg(3, send_array, (Byte)send_array.Length);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return ret_val;
        }
    }
}
