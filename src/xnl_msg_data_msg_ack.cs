/*
 * Sends a payload-free XNL data message ack (opcode 0xC). It echoes the flag and transaction id of
 * the last received message back to the master or, in the multi-hop case, to the stored
 * src_address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XnlXcmpDevice
{
    public class xnl_msg_data_msg_ack
    {
        public static void xnl_tx_data_msg_ack()
        {
            try
            {
                xnl_header_t xnl_header = new xnl_header_t();

                xnl_header.opcode = 0xC;
                xnl_header.protocol_id = 0x1;
                // Flag and transaction id are copied from the received message so the sender can
                // match this ack to it.
                xnl_header.xnl_flags = xnl_device.device.rx_flag;
                xnl_header.destination_address = xnl_device.device.master_address;
                xnl_header.source_address = xnl_device.device.address;
                xnl_header.transaction_id = xnl_device.device.rx_transaction_id;
                xnl_header.payload_length = 0;

                // Take action only for multi-hop case for device
                if (xnl_device.device.src_address != 0)
                {
                    // Update the dst address with the value received in rx msg
                    xnl_header.destination_address = xnl_device.device.src_address;
                }
              
                // Only the 12-byte header goes out. Unlike data messages, this ack is not tracked
                // for retry or ack timeout, and src_address is left unchanged here.
                xnl_config.xnl_tx_buffer(xnl_header.ToByteArray(), 12, null, 0);
                xnl_config.xnl_send_msg(xnl_device.device, xnl_device.xnl_transmit_array_glb, (ushort)xnl_device.xnl_transmit_array_glb.Count);
            }
            catch (Exception ex)
            {
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
