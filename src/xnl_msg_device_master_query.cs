/*
 * Sends an XNL master query (opcode 0x3, control protocol) that consists of a header only.
 * Destination, source, transaction id, flags and payload length are all zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XnlXcmpDevice
{
    public class xnl_msg_device_master_query
    {
        public static void xnl_tx_device_master_query_msg()
        {
            try
            {
                xnl_header_t xnl_header = new xnl_header_t();

                //Send the device status query message to transmit buffer.
                xnl_header.opcode = 0x3; // MASTER_QUERY opcode
                xnl_header.protocol_id = 0x0; // XNL_CONTROL
                xnl_header.xnl_flags = 0x0; // No special flags
                xnl_header.destination_address = 0;
                xnl_header.source_address = 0;
                xnl_header.transaction_id = 0;
                xnl_header.payload_length = 0;

                // Only the 12-byte header is buffered; the null payload with length 0 adds
                // nothing.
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
