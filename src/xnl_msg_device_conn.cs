/*
 * Builds the XNL connection request sent to the master during the handshake. First, the two 32-bit
 * words in xnl_device.unencrypted_auth_value_array_glb go through a 32-round keyed mix. The result
 * is written back to that array and split into four 16-bit values, which form the last eight bytes
 * of the 12-byte payload. The source address is xnl_device.temp_xnl_dev_address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XnlXcmpDevice
{
    public class xnl_msg_device_conn
    {
        /// <summary>
        /// Mixes the global pair in place and returns the result through the caller's four-element
        /// array, with the high half of each word first.
        /// </summary>
        private static void xnl_encrypt_auth_key(ushort[] encrypted_value)
        {
            try
            {
                UInt32 left_array_element = 0, right_array_element = 0;
                UInt32 encrypt_delta = 0, i;
                UInt32 encrypt_key1, encrypt_key2, encrypt_key3, encrypt_key4;

                // The while test post-decrements this counter, so the body runs exactly 32 times.
                i = 32;

                encrypt_key1 = 0x5A96301D;
                encrypt_key2 = 0x0CF2AA55;
                encrypt_key3 = 0xBF936CC6;
                encrypt_key4 = 0xBD5ECD5B;

                left_array_element = xnl_device.unencrypted_auth_value_array_glb[0];
                right_array_element = xnl_device.unencrypted_auth_value_array_glb[1];

                while (i-- != 0)
                {
                    // The round constant accumulates, so round n has added n times 0x790AB771; the
                    // unsigned additions wrap in the default unchecked context.
                    encrypt_delta = encrypt_delta + 0x790AB771;

                    left_array_element += ((right_array_element << 4) + encrypt_key1) ^
                                           (right_array_element + encrypt_delta) ^
                                           ((right_array_element >> 5) + encrypt_key2);

                    // The right word is updated from the already-updated left word, so these two
                    // steps must stay in this order.
                    right_array_element += ((left_array_element << 4) + encrypt_key3) ^
                                           (left_array_element + encrypt_delta) ^
                                           ((left_array_element >> 5) + encrypt_key4);
                }
                // Because the result is written back, a second call encrypts the previous output
                // rather than the original value.
                xnl_device.unencrypted_auth_value_array_glb[0] = left_array_element;
                xnl_device.unencrypted_auth_value_array_glb[1] = right_array_element;

                // Shifting left and then right by 16 keeps the low half: 0x12345678 splits into
                // 0x1234 and 0x5678.
                encrypted_value[0] = (ushort)(left_array_element >> 16);
                encrypted_value[1] = (ushort)(left_array_element << 16 >> 16);
                encrypted_value[2] = (ushort)(right_array_element >> 16);
                encrypted_value[3] = (ushort)(right_array_element << 16 >> 16);
            }
            catch (Exception ex)
            {
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
            }
        }

        public static void xnl_tx_device_conn_request_msg()
        {
            try
            {
                ushort[] xnl_tx_auth_mesg_encrypt = new ushort[4];
                byte[] xnl_tx_auth_mesg = new byte[12];
                xnl_header_t xnl_header = new xnl_header_t();
	            // Encryption runs first because its output fills payload bytes 4 to 11.
	            xnl_encrypt_auth_key(xnl_tx_auth_mesg_encrypt);
	            xnl_header.opcode = 0x6; // XNL_OP_CONNECTION_REQUEST
	            xnl_header.protocol_id = 0x0; // XNL_CONTROL
	            xnl_header.xnl_flags = 0x8; // The connection request is sent to master
            	xnl_header.destination_address = xnl_device.device.master_address;
	            xnl_header.source_address = xnl_device.temp_xnl_dev_address;
	            xnl_header.transaction_id = 0x0;
	            // The payload is 12 bytes: four fixed bytes followed by the eight encrypted bytes.
	            xnl_header.payload_length = 0xc;
	            // Construct the actual XNL authentication request message.
	            xnl_tx_auth_mesg[0] = 0;
	            xnl_tx_auth_mesg[1] = 0;
	            xnl_tx_auth_mesg[2] = 9;
	            xnl_tx_auth_mesg[3] = 0;

                // Each 16-bit value is written high byte first.
                xnl_tx_auth_mesg[4] = (byte)((xnl_tx_auth_mesg_encrypt[0] & 0xFF00) >> 8);
                xnl_tx_auth_mesg[5] = (byte)(xnl_tx_auth_mesg_encrypt[0] & 0x00FF);
                xnl_tx_auth_mesg[6] = (byte)((xnl_tx_auth_mesg_encrypt[1] & 0xFF00) >> 8);
                xnl_tx_auth_mesg[7] = (byte)(xnl_tx_auth_mesg_encrypt[1] & 0x00FF);
                xnl_tx_auth_mesg[8] = (byte)((xnl_tx_auth_mesg_encrypt[2] & 0xFF00) >> 8);
                xnl_tx_auth_mesg[9] = (byte)(xnl_tx_auth_mesg_encrypt[2] & 0x00FF);
                xnl_tx_auth_mesg[10] = (byte)((xnl_tx_auth_mesg_encrypt[3] & 0xFF00) >> 8);
                xnl_tx_auth_mesg[11] = (byte)(xnl_tx_auth_mesg_encrypt[3] & 0x00FF);
	            xnl_config.xnl_tx_buffer(xnl_header.ToByteArray(), 12, xnl_tx_auth_mesg, 12);
	            xnl_config.xnl_send_msg(xnl_device.device, xnl_device.xnl_transmit_array_glb, (ushort)xnl_device.xnl_transmit_array_glb.Count);
            }
            catch (Exception ex)
            {
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
