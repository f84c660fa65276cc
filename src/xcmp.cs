/*
 * Routes incoming XCMP payloads to per-opcode handlers, choosing by the device's XCMP state. Both
 * entry points store the caller's byte queue in the static ptr_to_xcmp_payload_glb and read the
 * leading two-byte opcode through xcmp_config.xcmp_get_2bytes. They then call a handler that keeps
 * dequeuing from that same queue, and they reset the static to null before returning.
 * xcmp_process_init drives the initialisation handshake from power-up to XCMP_IDLE, and
 * xcmp_process_message handles traffic once that state is reached. Because the queue reference is
 * static, overlapping calls would share one queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// Notes: XCMP message workflow
//

namespace XnlXcmpDevice
{
    /// <summary>
    /// All members are static, so the published queue is process-wide rather than per object.
    /// </summary>
    public class xcmp
    {
        /* XCMP opcode */
        public const ushort XCMP_MSG_OPCODE_REPLY = 0x8000; /* A reply is from a device to a PC */
        /// <summary>
        /// An opcode whose top nibble is zero gives 0 under this mask, e.g. 0x0123 &amp; 0xF000 =
        /// 0, while 0x8123 gives 0x8000. xcmp_process_message reports only the zero-nibble ones as
        /// unsupported.
        /// </summary>
        public const ushort XCMP_MSG_REQUEST_OPCODE_MASK = 0xF000; /* To determine vendor or proprietary message */

        /* Unsupported message procedure information */
        public const byte UNSUPPORTED_MSG_REPLY_XCMP_PAYLOAD = 3;
        public const byte UNSUPPORTED_MSG_REPLY_RESULT_CODE = 3;

        /* Invalid message reply procedure */
        public const byte INVALID_MSG_REPLY_XCMP_PAYLOAD = 3;
        /// <summary>
        /// Result code 4 is what received_xcmp_ver_info_req sends for version types it lacks, and
        /// what received_xcmp_ver_info_reply checks for on an empty reply.
        /// </summary>
        public const byte INVALID_MSG_REPLY_RESULT_CODE = 4;

        /// <summary>
        /// The byte readers in xcmp_config dequeue from this queue. It is set only while a process
        /// call runs and is null otherwise, so handlers that read bytes must be called from inside
        /// one.
        /// </summary>
        public static Queue<byte> ptr_to_xcmp_payload_glb = null;

        /// <summary>
        /// Handles one payload during the init handshake; payload_length counts the whole payload,
        /// the two opcode bytes included. The result is XCMP_FAILURE for short input,
        /// XCMP_UNSUPPORTED_REQ for any opcode other than 0xB400, and otherwise the outcome of the
        /// init-status handler.
        /// </summary>
        public static xcmp_return_value_t xcmp_process_init(Queue<byte> payload_data_ptr, ushort payload_length)
        {
            // States missing from the switch below, XCMP_IDLE among them, return this default
            // unchanged.
            xcmp_return_value_t ret = xcmp_return_value_t.XCMP_FAILURE;

            // Published before any read so that xcmp_get_2bytes and the init-status handlers see
            // this payload.
            ptr_to_xcmp_payload_glb = payload_data_ptr;

            ushort xcmp_msg_opcode = default(ushort);
            byte init_event = default(byte);

            try
            {
                // Fewer than 2 bytes cannot hold the opcode. The queue is cleared here because the
                // early return skips the reset at the end.
                if(payload_length < 2)
                {
                    ptr_to_xcmp_payload_glb = null;
                    return xcmp_return_value_t.XCMP_FAILURE;
                }

                // The first byte becomes the high byte: 0xB4 followed by 0x00 gives 0xB400. The
                // handlers then read from the third byte onward.
                xcmp_msg_opcode = xcmp_config.xcmp_get_2bytes();

                switch (xnl_device.device.xcmp_state)
                {
                    // Power-up and waiting-for-init behave the same. A 0xB400 message of at least
                    // 5 bytes is parsed as init status; on success this device's own status is
                    // sent and the state advances.
                    case xcmp_states_t.XCMP_POWERUP:
                    case xcmp_states_t.WAITING_FOR_XCMP_DEVINIT:
                        if (0xB400 == xcmp_msg_opcode)
                        {
                            if (payload_length < 5)
                            {
                                ret = xcmp_return_value_t.XCMP_FAILURE;
                            }
                            else
                            {
                                // The handler gets the full length, opcode included. Its result is
                                // cast across enum types, so its numeric values must match those
                                // of xcmp_return_value_t.
                                ret = (xcmp_return_value_t)xcmp_msg_dev_init_status.xcmp_msg_rx_wait_device_init(payload_length);
                                if (ret == xcmp_return_value_t.XCMP_SUCCESS)
                                {
                                    // The status reply goes out before the state change. The next
                                    // 0xB400 message is then handled by the DEVINIT_DONE case.
                                    xcmp_config.xcmp_msg_app_tx_devinitsts_status();
                                    xnl_device.device.xcmp_state = xcmp_states_t.WAITING_FOR_XCMP_DEVINIT_DONE;
                                }
                            }
                        }
                        else
                        {
                            ret = xcmp_return_value_t.XCMP_UNSUPPORTED_REQ;
                        }
                        break;

                    case xcmp_states_t.WAITING_FOR_XCMP_DEVINIT_DONE:
                        if (0xB400 == xcmp_msg_opcode)
                        {
                            if (payload_length < 5)
                            {
                                ret = xcmp_return_value_t.XCMP_FAILURE;
                            }
                            else
                            {
                                // A return of 1 ends the handshake. A return of 2 is accepted
                                // without a state change, so the next 0xB400 is parsed here again.
                                // Any other value is a failure.
                                init_event = xcmp_msg_dev_init_status.xcmp_msg_rx_device_init_done(payload_length);
                                if (init_event == 1)
                                {
                                    ret = xcmp_return_value_t.XCMP_SUCCESS;
                                    xnl_device.device.xcmp_state = xcmp_states_t.XCMP_IDLE;
                                    // This flag is set together with XCMP_IDLE; from then on
                                    // xcmp_process_message dispatches by opcode.
                                    xnl_device.device.is_xcmp_authentication_complete = true;
                                }
                                else if (init_event == 2)
                                {
                                    ret = xcmp_return_value_t.XCMP_SUCCESS;
                                }
                                else
                                {
                                    ret = xcmp_return_value_t.XCMP_FAILURE;
                                }
                            }
                        }
                        else
                        {
                            ret = xcmp_return_value_t.XCMP_UNSUPPORTED_REQ;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Only the message text is logged, and ret keeps whatever value it held when the
                // exception was thrown.
                xnl_device.writeLog(e.Message);
            }

            // Reset on both the normal and the exception path. A later byte read outside a process
            // call then locks on null; xcmp_get_1byte catches that, logs it and returns 0.
            ptr_to_xcmp_payload_glb = null;

            return ret;
        }

        /// <summary>
        /// Dispatches one payload after the handshake. Only in XCMP_IDLE does a handler read past
        /// the opcode, and each handler receives the full payload_length.
        /// </summary>
        public static xcmp_return_value_t xcmp_process_message(Queue<byte> payload_data_ptr, ushort payload_length)
        {
            xcmp_return_value_t ret = xcmp_return_value_t.XCMP_FAILURE;

            try
            {
                ptr_to_xcmp_payload_glb = payload_data_ptr;

                ushort xcmp_msg_opcode = default(ushort);

                // Same two-byte opcode guard as in xcmp_process_init.
                if(payload_length < 2)
                {
                    ptr_to_xcmp_payload_glb = null;
                    return xcmp_return_value_t.XCMP_FAILURE;
                }

                xcmp_msg_opcode = xcmp_config.xcmp_get_2bytes();

                switch (xnl_device.device.xcmp_state)
                {
                    case xcmp_states_t.XCMP_IDLE:
                        switch (xcmp_msg_opcode)
                        {
                            // 0x000F is the only handled opcode whose top nibble is zero; every
                            // other such opcode reaches the default branch.
                            case 0x000F:
                                ret = (xcmp_return_value_t)xcmp_msg_ver_info.xcmp_msg_rx_version_info_request(payload_length);
                                break;
                            case 0x800F:
                                ret = (xcmp_return_value_t)xcmp_msg_ver_info.xcmp_msg_rx_version_info_reply(payload_length);
                                break;
                            case 0x800E:
                                ret = (xcmp_return_value_t)xcmp_msg_radio_status.xcmp_msg_rx_radio_status_reply(payload_length);
                                break;
                            case 0x8406:
                                ret = (xcmp_return_value_t)xcmp_msg_vol_cntrl.xcmp_msg_rx_volume_control_reply(payload_length);
                                break;
                            case 0x8409:
                                ret = (xcmp_return_value_t)xcmp_msg_tone_ctrl.xcmp_msg_rx_tone_control_reply(payload_length);
                                break;
                            // The audio filter cases use constants from xcmp_msg_audio_filter
                            // (0x8451 here, 0xB451 below), while the other cases use literals.
                            case xcmp_msg_audio_filter.XCMP_MSG_OPCODE_REPLY_AUDIO_FILTER:
                                ret = (xcmp_return_value_t)xcmp_msg_audio_filter.xcmp_msg_rx_audio_filter_reply(payload_length);
                                break;
                            //++ Broadcast ++//
                            case 0xB406:
                                ret = (xcmp_return_value_t)xcmp_msg_vol_cntrl.xcmp_msg_rx_volume_control_broadcast(payload_length);
                                break;
                            case 0xB409:
                                ret = (xcmp_return_value_t)xcmp_msg_tone_ctrl.xcmp_msg_rx_tone_control_bcast(payload_length);
                                break;
                            case 0xB405:
                                ret = (xcmp_return_value_t)xcmp_msg_pu_input.xcmp_msg_rx_physical_user_input_bcast(payload_length);
                                break;
                            case 0xB40E:
                                ret = (xcmp_return_value_t)xcmp_msg_mic_control.xcmp_msg_rx_mic_control_broadcast(payload_length);
                                break;
                            case xcmp_msg_audio_filter.XCMP_MSG_OPCODE_BROADCAST_AUDIO_FILTER:
                                ret = (xcmp_return_value_t)xcmp_msg_audio_filter.xcmp_msg_rx_audio_filter_broadcast(payload_length);
                                break;

                            default:
                                // A zero top nibble, e.g. 0x0400 & 0xF000 = 0, is recorded through
                                // received_xcmp_unsupported_msg and reported as unsupported.
                                // Unknown opcodes with that nibble set, such as 0x8123 or 0xB123,
                                // are plain failures.
                                if ((xcmp_msg_opcode & XCMP_MSG_REQUEST_OPCODE_MASK) == 0)
                                {
                                    xcmp_config.received_xcmp_unsupported_msg(xcmp_msg_opcode);
                                    ret = xcmp_return_value_t.XCMP_UNSUPPORTED_REQ;
                                }
                                else
                                {
                                    ret = xcmp_return_value_t.XCMP_FAILURE;
                                }
                                break;
                        }
                        break;
                    // Before XCMP_IDLE every opcode lands here, including those handled in the
                    // IDLE case. The same top-nibble rule decides between unsupported and failure.
                    default:
                        if ((xcmp_msg_opcode & XCMP_MSG_REQUEST_OPCODE_MASK) == 0)
                        {
                            xcmp_config.received_xcmp_unsupported_msg(xcmp_msg_opcode);
                            ret = xcmp_return_value_t.XCMP_UNSUPPORTED_REQ;
                        }
                        else
                        {
                            ret = xcmp_return_value_t.XCMP_FAILURE;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message);
            }

            ptr_to_xcmp_payload_glb = null;

            return ret;
        }
    }
}
