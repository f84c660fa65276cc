/*
 * Builds and sends XNL data messages (opcode 0xB, protocol 1) that carry a caller's payload,
 * either to the master address or to a given accessory address. Both methods refuse to send unless
 * the device state is XCMP_OVER_XNL_MESSAGING and, with the ack feature on, no earlier message is
 * still waiting for its ack. They share mutable state on xnl_device.device: the rolling tx_flag,
 * the transaction id counter, and the rx flag, rx transaction id and src_address left by a
 * received message, which replies echo. With acks on, each sent frame is copied to a retry buffer
 * and the ack timer is restarted; xnl_timers routes that timer's expiry to xnl_device.
 */
using System;
using System.Collections.Generic;
using System.Linq;




namespace XnlXcmpDevice
{
    public class xnl_msg_data_msg
    {
        /// <summary>
        /// Sends to the master address by default. If the state check or the pending-ack check
        /// fails, it returns FAILURE and changes no state. Otherwise it advances tx_flag (unless
        /// msg_type is 3) and, for msg_type 0 or 1, the transaction counter, then transmits.
        /// </summary>
        public static success_failure_t xnl_tx_data_msg(byte msg_type, byte[] payload_data_ptr, ushort payload_length)
        {
            try
            {
                xnl_header_t xnl_header = new xnl_header_t();

                // Data messages are allowed only after the connection handshake has reached
                // XCMP_OVER_XNL_MESSAGING; any earlier state or FATAL_ERROR returns FAILURE.
                if (xnl_device.device.state != xnl_states_t.XCMP_OVER_XNL_MESSAGING)
                {
                    return success_failure_t.FAILURE;
                }

                // With acks enabled, only one message may be outstanding at a time. A new send
                // while is_ack_pending is set is rejected, not queued.
                if (xnl_device.device.is_ack_feature_enabled == true)
                {
                    if (xnl_device.device.is_ack_pending == true)
                    {
                        return success_failure_t.FAILURE;
                    }
                }

                xnl_header.opcode = 0xB;
                xnl_header.protocol_id = 0x1;
                // Wraps the flag into 0..7 before it is used. A value of 8 left by the previous
                // post-increment becomes 0 here and is 1 afterwards.
                if (xnl_device.device.tx_flag > 7)
                {
                    xnl_device.device.tx_flag = 0;
                }
                // msg_type 3 reuses the flag of the last received message instead of using up a
                // new tx_flag value.
                if (3 == msg_type)
                {
                    xnl_header.xnl_flags = xnl_device.device.rx_flag;
                }
                else
                {
                    xnl_header.xnl_flags = xnl_device.device.tx_flag++;
                }

                xnl_header.destination_address = xnl_device.device.master_address;
                xnl_header.source_address = xnl_device.device.address;

                // If the msg_type is NOT RESPONSE_TO_REQUEST or RESPONSE_PENDING.
                if (msg_type == 0 || msg_type == 1)
                {
                    // The high byte comes from the low 8 bits of tx_transaction_id_base, and the
                    // counter is ORed in and then post-incremented. For example, base 0x12 and
                    // counter 0x05 give 0x1205 and leave the counter at 6.
                    xnl_header.transaction_id = (ushort)(((xnl_device.device.tx_transaction_id_base & 0xff) << 8) | xnl_device.device.transaction_id_counter++);
                }
                else
                {
                    // Any other msg_type is treated as a reply and echoes the transaction id
                    // stored from the received message.
                    xnl_header.transaction_id = xnl_device.device.rx_transaction_id;

                    // Take action only for multi-hop case for device
                    if (xnl_device.device.src_address != 0)
                    {
                        // Update the dst address with the value received in rx msg
                        xnl_header.destination_address = xnl_device.device.src_address;
                    }
                    // Reset the src to zero.
                    xnl_device.device.src_address = 0;
                }

                xnl_header.payload_length = payload_length;
                // The 12 passed here is the fixed header length; the assembled frame is then read
                // back from xnl_transmit_array_glb.
                xnl_config.xnl_tx_buffer(xnl_header.ToByteArray(), 12, payload_data_ptr, payload_length);

                if (xnl_device.device.is_ack_feature_enabled == true)
                {
                    if (xnl_device.device.is_ack_pending == false)
                    {
                        xnl_device.device.is_ack_pending = true;

                        // Records the full frame size, header plus payload, so a retransmission
                        // can resend the same bytes; for example, a 20-byte payload gives 12 + 20
                        // = 32.
                        xnl_device.device.retry_message_size = (ushort)(12 + payload_length);

                        xnl_config.xnl_tx_copy_to_retry_buffer(xnl_device.xnl_transmit_array_glb.ToArray(), (ushort)(12 + payload_length));

                        // Cancelling first restarts the ack timer instead of leaving an earlier
                        // schedule running.
                        xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_ACK_TIMER);

                        xnl_config.xnl_schedule_timer(xnl_config.XNL_MSG_ACK_TIMER, 500);
                    }
                }

                // is_ack_pending is set before this send, so if xnl_send_msg throws, the flag
                // stays set and the ack timer keeps running.
                xnl_config.xnl_send_msg(xnl_device.device, xnl_device.xnl_transmit_array_glb, (ushort)xnl_device.xnl_transmit_array_glb.Count);
                return (success_failure_t.SUCCESS);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into FAILURE; counters and flags already
                // advanced are not restored.
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
                return success_failure_t.FAILURE;
            }
        }

        /// <summary>
        /// Follows the same sequence as xnl_tx_data_msg, except that the default destination is the
        /// given accessory address rather than the master. Keep the two methods in step when
        /// changing either.
        /// </summary>
        public static success_failure_t xnl_tx_data_msg_to_accy(byte msg_type, byte[] payload_data_ptr, ushort payload_length, ushort accy_xnl_address)
        {
            try
            {
                xnl_header_t xnl_header = new xnl_header_t();

                if (xnl_device.device.state != xnl_states_t.XCMP_OVER_XNL_MESSAGING)
                {
                    return success_failure_t.FAILURE;
                }

                if (xnl_device.device.is_ack_feature_enabled == true)
                {
                    if (xnl_device.device.is_ack_pending == true)
                    {
                        return success_failure_t.FAILURE;
                    }
                }

                xnl_header.opcode = 0xB;
                xnl_header.protocol_id = 0x1;
                if (xnl_device.device.tx_flag > 7)
                {
                    xnl_device.device.tx_flag = 0;
                }
                if (3 == msg_type)
                {
                    xnl_header.xnl_flags = xnl_device.device.rx_flag;
                }
                else
                {
                    xnl_header.xnl_flags = xnl_device.device.tx_flag++;
                }

                // For reply types, a non-zero src_address below still replaces this accessory
                // address.
                xnl_header.destination_address = accy_xnl_address;
                xnl_header.source_address = xnl_device.device.address;

                // If the msg_type is NOT RESPONSE_TO_REQUEST or RESPONSE_PENDING.
                if (msg_type == 0 || msg_type == 1)
                {
                    xnl_header.transaction_id = (ushort)(((xnl_device.device.tx_transaction_id_base & 0xff) << 8) | xnl_device.device.transaction_id_counter++);
                }
                else
                {
                    xnl_header.transaction_id = xnl_device.device.rx_transaction_id;

                    // Take action only for multi-hop case for device
                    if (xnl_device.device.src_address != 0)
                    {
                        // Update the dst address with the value received in rx msg
                        xnl_header.destination_address = xnl_device.device.src_address;
                    }
                    // Reset the src to zero.
                    xnl_device.device.src_address = 0;
                }

                xnl_header.payload_length = payload_length;
                xnl_config.xnl_tx_buffer(xnl_header.ToByteArray(), 12, payload_data_ptr, payload_length);

                if (xnl_device.device.is_ack_feature_enabled == true)
                {
                    if (xnl_device.device.is_ack_pending == false)
                    {
                        xnl_device.device.is_ack_pending = true;
                        xnl_device.device.retry_message_size = (ushort)(12 + payload_length);
                        xnl_config.xnl_tx_copy_to_retry_buffer(xnl_device.xnl_transmit_array_glb.ToArray(), (ushort)(12 + payload_length));
                        xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_ACK_TIMER);
                        xnl_config.xnl_schedule_timer(xnl_config.XNL_MSG_ACK_TIMER, 500);
                    }
                }
                xnl_config.xnl_send_msg(xnl_device.device, xnl_device.xnl_transmit_array_glb, (ushort)xnl_device.xnl_transmit_array_glb.Count);
                return (success_failure_t.SUCCESS);
            }
            catch (Exception ex)
            {
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
                return success_failure_t.FAILURE;
            }
        }

    }
}
