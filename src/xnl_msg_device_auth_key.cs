using System;
using System.Collections.Generic;
using System.Linq;

namespace XnlXcmpDevice
{
    public class xnl_msg_device_auth_key
    {
        /// <summary>
        /// Asks the master for an authentication key. This is sent before the device has an
        /// address, so the source is 0.
        /// </summary>
        public static void xnl_tx_device_auth_key_request_msg()
        {
            try
            {
                xnl_header_t xnl_header = new xnl_header_t();
                /* Send the xnl device auth key req msg transmit buffer. */
		        // Initialize the common header elements for each message we use
                xnl_header.opcode = 0x4; // Authentication Key Request
                xnl_header.protocol_id = 0x0; // XNL_CONTROL
                xnl_header.xnl_flags = 0x0; // No special flags
                xnl_header.destination_address = xnl_device.device.master_address;
                xnl_header.source_address = 0;
                xnl_header.transaction_id = 0;
                xnl_header.payload_length = 0;

	            // Header-only frame with no payload.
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
