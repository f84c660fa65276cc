/*
 * Reads bytes from the payload queue that xcmp publishes, sends this device's init status, and
 * holds the callbacks that message parsers call once a message is decoded. xcmp_get_1byte,
 * xcmp_get_2bytes and xcmp_discard_buffer_bytes all dequeue from xcmp.ptr_to_xcmp_payload_glb, so
 * they must run while an xcmp process call has it set. The callbacks receive message objects the
 * parsers have already filled. The latest unsupported opcode, the latest invalid opcode and the
 * audio profile value are kept in static fields, and each new message overwrites the old value.
 */
using System;
using System.Collections.Generic;

namespace XnlXcmpDevice
{
    /// <summary>
    /// All members are static, so the stored opcodes and profile value are shared by the whole
    /// process.
    /// </summary>
    public class xcmp_config
    {
        /* Declare the size of the products at buffer
        * Initialize the buffer to zeros so that unused space is cleared */
        public const byte FRSM_SW_VERSION_BUFFER_SIZE = 10;

        /* FRSM Software Version message size, not including the header info */
		public const byte FRSM_SW_VER_XCMP_MES_SIZE = 14;   

        /* FRSM Hardware Name message size, not including the header info */
		public const byte FRSM_HW_NAME_XCMP_MES_SIZE = 9;  

        /* FRSM Hardware Version message size, not including the header info */
		public const byte FRSM_HW_VER_XCMP_MES_SIZE = 7;

        /* FRSM Invalid version request message size, not including the header info */
		public const byte FRSM_INVALID_VER_REQ_MES_SIZE = 3;
 
        /* XCMP device initialization status */
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_SIZE = 6;

        /// <summary>
        /// Holds the last opcode passed to received_xcmp_unsupported_msg. It is 0 until the first
        /// one arrives, and each later one overwrites it.
        /// </summary>
        public static ushort unsupported_opcode = 0;
        /// <summary>
        /// Holds the last opcode passed to received_invalid_xcmp_msg, 0 until the first one.
        /// </summary>
        public static ushort invalid_msg_opcode = 0;
        /// <summary>
        /// Holds the audio filter value of type 0 plus one: a value of 2 stores 3, and 255 wraps to
        /// 0 through the byte cast.
        /// </summary>
        private static byte profile_msg = 0;

        /// <summary>
        /// Dequeues the next payload byte. Any exception, including an empty queue or a null queue
        /// outside a process call, is logged and becomes 0, so a missing byte reads as 0.
        /// </summary>
        public static byte xcmp_get_1byte()
        {
            try
            {
                // The lock is taken on the queue object, so other code that locks the same queue
                // is held off while a byte is removed.
                lock (xcmp.ptr_to_xcmp_payload_glb)
                {
                    return xcmp.ptr_to_xcmp_payload_glb.Dequeue();
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Reads a 16-bit value with the high byte first: 0x84, 0x51 gives (0x84 &lt;&lt; 8) | 0x51
        /// = 0x8451. Missing bytes come back as 0 instead of throwing, so a queue holding only 0x84
        /// yields 0x8400.
        /// </summary>
        public static ushort xcmp_get_2bytes()
        {
            ushort return_value = 0;
            try
            {
                return_value = xcmp_config.xcmp_get_1byte();
                return_value <<= 8;
                return_value |= xcmp_config.xcmp_get_1byte();
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return return_value;
        }

        /// <summary>
        /// Drops count bytes under a single lock. If the queue runs out partway, the exception is
        /// logged and the bytes already removed stay removed. A count of 0 or less removes nothing.
        /// </summary>
        public static void xcmp_discard_buffer_bytes(int count)
        {
            int i = 0;

            try
            {
                lock (xcmp.ptr_to_xcmp_payload_glb)
                {
                    for (i = 0; i < count; i++)
                    {
                        xcmp.ptr_to_xcmp_payload_glb.Dequeue();
                    }
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends this device's init status through
        /// xcmp_msg_dev_init_status.xcmp_msg_tx_devinitsts_status with a fixed six-byte descriptor.
        /// xcmp_process_init calls it after a successful first 0xB400 message. The method returns
        /// void, so the send result does not reach that caller.
        /// </summary>
        public static void xcmp_msg_app_tx_devinitsts_status()
        {
            success_failure_t ret = success_failure_t.FAILURE;

            try
            {
                // The array length must equal XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_SIZE (6),
                // which is passed alongside it as the descriptor size.
                byte[] devinitsts_desc_temp = new byte[] { 3, 0, 16, 0, 18, 1 };

                ret = xcmp_msg_dev_init_status.xcmp_msg_tx_devinitsts_status(1u,
                    0,
                    9,
                    0,
                    XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_SIZE,
                    devinitsts_desc_temp);

                if (ret == success_failure_t.FAILURE)
                {
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Callback for a parsed volume control reply; it acts only on result 0 and then branches
        /// on the function byte.
        /// </summary>
        public static void received_xcmp_volume_ctrl_reply(xcmp_msg_volume_ctrl_reply_msg_t vol_ctl_rep, ushort payload_length)
        {
            try
            {
                if (vol_ctl_rep.result == 0)
                {
                    switch (vol_ctl_rep.function)
                    {
                        case 0x80:
                            if (payload_length >= 7)
                            {
                            }
                            break;
                        case 5:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        public static void received_xcmp_volume_ctrl_bcast(xcmp_msg_volume_ctrl_broadcast_msg_t vol_ctl_bcast)
        {
        }

        public static void received_xcmp_tone_control_reply(xcmp_msg_tone_control_reply_t tone_ctrl_rep)
        {
            try
            {
                if (tone_ctrl_rep.result == 0)
                {
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        public static void received_xcmp_tone_control_bcast(xcmp_msg_tone_control_broadcast_t tone_ctrl_bcast)
        {
        }

        /// <summary>
        /// Callback for a physical user input broadcast, branching on the input id.
        /// </summary>
        public static void received_xcmp_pui_bcast(xcmp_msg_pui_broadcast_t pui_brdcst_msg)
        {
            try
            {
                switch (pui_brdcst_msg.id)
                {
                    case 1:

                        if (pui_brdcst_msg.state == 0)
                        {
                        }
                        else
                        {
                        }
                        break;
                    case 4:
                        // The second test requires the upper four state bits to be clear: state
                        // 0x05 passes and 0x15 does not.
                        if ((pui_brdcst_msg.type == 3) &&
                            ((pui_brdcst_msg.state & 0xF0) == 0))
                        {
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Splits the mic type byte into type and selector fields with xcmp_msg_mic_control
        /// helpers, then maps the type to a radio mic type. Internal and option-board mics become
        /// internal, external stays external, and invalid or unknown types fall back to internal.
        /// </summary>
        public static void received_xcmp_mic_status_broadcast(xcmp_msg_mic_control_broadcast_t mic_ctrl_bcast_msg)
        {
            try
            {
                byte mic_cntrl_mic_type = 0;
                mic_type_t mic_type_fields = new mic_type_t();
                radio_mic_control_msg_t mic_ctrl_msg = new radio_mic_control_msg_t();

                mic_cntrl_mic_type = mic_ctrl_bcast_msg.mic_cntrl_mic_type;

                mic_type_fields.mic_type_bitfield = xcmp_msg_mic_control.get_mic_type_bitfield(mic_cntrl_mic_type);
                mic_type_fields.multi_mic_selector = xcmp_msg_mic_control.get_mic_selector_bitfield(mic_cntrl_mic_type);

                // The raw state byte is cast straight into radio_mic_state_t, so a value outside
                // the enum keeps its number and matches no case below.
                mic_ctrl_msg.radio_mic_state = (radio_mic_state_t)mic_ctrl_bcast_msg.mic_cntrl_mic_state;
                switch (mic_type_fields.mic_type_bitfield)
                {
                    case mic_type_bitfield_t.MIC_INTERNAL:
                    case mic_type_bitfield_t.MIC_OPTION_BOARD:
                        mic_ctrl_msg.radio_mic_type = radio_mic_type_t.RADIO_MIC_CTRL_MIC_TYPE_INTERNAL;
                        break;
                    case mic_type_bitfield_t.MIC_EXTERNAL:
                        mic_ctrl_msg.radio_mic_type = radio_mic_type_t.RADIO_MIC_CTRL_MIC_TYPE_EXTERNAL;
                        break;
                    case mic_type_bitfield_t.MIC_TYPE_INVALID:
                    default:
                        mic_ctrl_msg.radio_mic_type = radio_mic_type_t.RADIO_MIC_CTRL_MIC_TYPE_INTERNAL;
                        break;
                }
                switch (mic_ctrl_msg.radio_mic_type)
                {
                    case radio_mic_type_t.RADIO_MIC_CTRL_MIC_TYPE_INTERNAL:
                        break;

                    case radio_mic_type_t.RADIO_MIC_CTRL_MIC_TYPE_EXTERNAL:
                        switch (mic_ctrl_msg.radio_mic_state)
                        {
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_NOISE_SUPPRESSED:
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_DISABLED:
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_ENABLED:
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_ENABLED_2:
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_ENABLED_3:
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_ENABLED_SEL:
                            case radio_mic_state_t.RADIO_MIC_CTRL_MIC_STATE_UNSUPPORTED:
                                break;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Updates profile_msg only for a reply with result 0 and type 0 (AUDIO_FILTER_TYPE_DINC).
        /// A reply parsed from the three-byte form leaves type and value at 0, so only its result
        /// byte guards the update.
        /// </summary>
        public static void received_xcmp_audio_filter_reply(xcmp_msg_audio_filter_reply_t audio_filt_rep)
        {
            try
            {
                if (audio_filt_rep.result == 0)
                {
                    if (audio_filt_rep.type == 0)
                    {
                        profile_msg = (byte)(audio_filt_rep.value + 1);
                    }
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Broadcasts have no result byte, so any type-0 broadcast updates profile_msg; a value of
        /// 0 stores 1.
        /// </summary>
        public static void received_xcmp_audio_filter_bcast(xcmp_msg_audio_filter_broadcast_t audio_filt_bcast)
        {
            try
            {
                if (audio_filt_bcast.type == 0)
                {
                    profile_msg = (byte)(audio_filt_bcast.value + 1);
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

		/// <summary>
		/// Answers a version info request. The three listed types get a result-0 reply carrying the
		/// buffer. Any other type gets INVALID_MSG_REPLY_RESULT_CODE (4) with no data, and the
		/// method returns at once.
		/// </summary>
		public static void received_xcmp_ver_info_req(xcmp_msg_ver_info_request_t ver_info_req)
        {
            try
            {
 				byte [] version_buffer = new byte[FRSM_SW_VERSION_BUFFER_SIZE];
				
				switch((version_info_type_t)ver_info_req.type)
				{
					/* We only send versions that we actually have */
                    case version_info_type_t.FRSM_SW_VERSION:
                    case version_info_type_t.FRSM_HW_NAME:
                    case version_info_type_t.FRSM_HW_VERSION:
                        xcmp_msg_ver_info.xcmp_msg_tx_version_info_reply(0,
                            version_buffer, (byte)version_buffer.Length);
						break;

					/* We don't have anything else */
					default:
                        xcmp_msg_ver_info.xcmp_msg_tx_version_info_reply(xcmp.INVALID_MSG_REPLY_RESULT_CODE, null, 0);
						return;
				}
			}
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
		}

        /// <summary>
        /// Branches on how many value bytes the reply carries. With 3 or more it compares value[1]
        /// and value[2] against fixed bytes. With exactly 1, result 0 and value[0] 0, it sends a
        /// new version request of type 0. With 0 it checks for the invalid-request code. A size of
        /// 2 matches no branch.
        /// </summary>
        public static void received_xcmp_ver_info_reply(xcmp_msg_ver_info_reply_t ver_info_rep, byte payload_size)
        {
            try
            {
                if (payload_size >= 3)
                {
                    if (ver_info_rep.result == 0 &&
                        (ver_info_rep.value[1] == 0x30 ||
                        (ver_info_rep.value[1] == 0x31 &&
                        ver_info_rep.value[2] == 0x30)))
                    {
                    }
                    else
                    {
                    }
                }
                else if (payload_size == 1)
                {
                    if (ver_info_rep.result == 0 &&
						ver_info_rep.value[0] == 0)
                    {
                        // The follow-up request is sent from inside the reply callback, which is
                        // itself still running inside a process call.
                        if(xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0) == success_failure_t.FAILURE)
                        {
                        }
                    }
                    else if(ver_info_rep.result == 0)
                    {
                    }
                }
				else if(payload_size == 0)
				{
                    if (ver_info_rep.result == xcmp.INVALID_MSG_REPLY_RESULT_CODE)
					{
					}
				}
			}
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
		}

        public static void received_xcmp_radio_status_reply(xcmp_msg_radio_status_reply_t radio_status_rep)
        {
        }

        public static void received_xcmp_unsupported_msg(ushort opcode)
        {
            unsupported_opcode = opcode;
        }

        public static void received_invalid_xcmp_msg(ushort opcode)
        {
            invalid_msg_opcode = opcode;
        }
    }
}
