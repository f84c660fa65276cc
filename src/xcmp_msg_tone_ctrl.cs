/*
 * Builds and parses tone-control messages. It builds an outgoing request from the caller's tone
 * settings, and decodes an incoming reply and broadcast field by field with xcmp_config's byte
 * reader. The two data classes hold the decoded fields and can lay them back out as fixed-size
 * byte arrays whose offsets match the read order. Each receive method checks the reported payload
 * length before reading, fills a fresh object, and only then hands it to the matching xcmp_config
 * callback. All three entry points catch any exception, log its message and stack trace through
 * xnl_device.writeLog, and report FAILURE instead of throwing.
 */
using System;
using System.Collections.Generic;
using accyUtils;
using System.Diagnostics;
using System.Net.Sockets;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Holds a decoded tone-control reply; message_size and the 7-byte array in ToByteArray both
    /// equal 2 opcode + 1 result + 2 tone identifier + 2 duration bytes.
    /// </summary>
    public class xcmp_msg_tone_control_reply_t
    {
        public const Byte message_size = 7;

        private UInt16 _opcode;
        public UInt16 opcode
        {
            get
            {
                return _opcode;
            }
            set
            {
                _opcode = value;
            }
        }

        private Byte _result;
        public Byte result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }

        private UInt16 _tone_identifier;
        public UInt16 tone_identifier
        {
            get
            {
                return _tone_identifier;
            }
            set
            {
                _tone_identifier = value;
            }
        }

        private UInt16 _duration;
        public UInt16 duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        /// <summary>
        /// Lays the fields out at offsets 0, 2, 3 and 5; opcode comes from the property, which the
        /// receive path below never sets, so it stays zero there.
        /// </summary>
        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[7];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeByte(tx_array, 2, result);
            AccyUtils.writeUInt16(tx_array, 3, tone_identifier);
            AccyUtils.writeUInt16(tx_array, 5, duration);

            return tx_array;
        }
    }

    /// <summary>
    /// Holds a decoded tone-control broadcast: 6 header bytes (opcode, control, tone id, volume
    /// control) followed by an 8-byte tone_specs block, 14 bytes in all.
    /// </summary>
    public class xcmp_msg_tone_control_broadcast_t
    {
        public const Byte message_size = 14;

        private UInt16 _opcode;
        public UInt16 opcode
        {
            get
            {
                return _opcode;
            }
            set
            {
                _opcode = value;
            }
        }

        private Byte _tone_ctrl;
        public Byte tone_ctrl
        {
            get
            {
                return _tone_ctrl;
            }
            set
            {
                _tone_ctrl = value;
            }
        }

        private UInt16 _tone_id;
        public UInt16 tone_id
        {
            get
            {
                return _tone_id;
            }
            set
            {
                _tone_id = value;
            }
        }

        private Byte _tone_vol_ctrl;
        public Byte tone_vol_ctrl
        {
            get
            {
                return _tone_vol_ctrl;
            }
            set
            {
                _tone_vol_ctrl = value;
            }
        }

        /// <summary>
        /// Sized by SPECIFIC_TONE_ARRAY_LENGTH (8), so the copy at offset 6 in ToByteArray fills
        /// exactly bytes 6 to 13 of the 14-byte array.
        /// </summary>
        public Byte[] tone_specs = new Byte[xcmp_msg_tone_ctrl.SPECIFIC_TONE_ARRAY_LENGTH];

        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[14];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeByte(tx_array, 2, tone_ctrl);
            AccyUtils.writeUInt16(tx_array, 3, tone_id);
            AccyUtils.writeByte(tx_array, 5, tone_vol_ctrl);
            tone_specs.CopyTo(tx_array, 6);

            return tx_array;
        }
    }

    public class xcmp_msg_tone_ctrl
    {
        /// <summary>
        /// Request, reply and broadcast opcodes share the low bits 0x409; the reply sets bit 15
        /// (0x0409 | 0x8000 = 0x8409) and the broadcast uses 0xB409.
        /// </summary>
        public const UInt16 XCMP_MSG_OPCODE_REQUEST_TONE_CNTRL = 0x0409;
        public const UInt16 XCMP_MSG_OPCODE_REPLY_TONE_CNTRL = 0x8409;
        public const UInt16 XCMP_MSG_OPCODE_BROADCAST_TONE_CNTRL = 0xB409;
        public const Byte XCMP_MSG_TONE_CTRL_REPLY_EXPECTED_MSG_SIZE = 7;
        /// <summary>
        /// The broadcast minimum covers only the 6 header bytes; the 8 tone_specs bytes are
        /// required only when the control byte is START.
        /// </summary>
        public const Byte XCMP_MSG_TONE_CTRL_BCAST_MIN_MSG_SIZE = 6;

        public const Byte XCMP_MSG_TONE_REQUEST_SIZE = 6;
        public const Byte SPECIFIC_TONE_ARRAY_LENGTH = 8;

        public const Byte XCMP_MSG_TONE_CTRL_BCAST_FULL_MSG_SIZE = 14;

        /// <summary>
        /// Passing SPECIFIC_TONE (0) as tone_id is what makes a request carry the 8-byte tone
        /// specification; ALL_TONES is 0xFFFF.
        /// </summary>
        public const UInt16 ALL_TONES = 0xFFFF;
        public const UInt16 SPECIFIC_TONE = 0x0000;

        public const UInt16 VOL_SET_TONE_ID = 0x27;
        public const UInt16 PORTABLE_VOL_SET_TONE_ID = 0x35;

        public const Byte XCMP_MSG_TONE_CURRENT_VOL_CTRL = 0x00;
        public const Byte XCMP_MSG_TONE_VOICE_VOL_CTRL = 0x01;
        public const Byte XCMP_MSG_TONE_MAX_VOL_CTRL = 0x02;

        public const Byte XCMP_MSG_TONE_CTRL_STOP = 0x00;
        public const Byte XCMP_MSG_TONE_CTRL_START = 0x01;
        public const Byte XCMP_MSG_TONE_CTRL_DISABLE = 0x02;
        public const Byte XCMP_MSG_TONE_CTRL_ENABLE = 0x03;

        public const Byte XCMP_MSG_TONE_CTRL_SUCCESS = 0;
        public const Byte XCMP_MSG_TONE_CTRL_FAILURE = 1;

        /// <summary>
        /// Builds and sends a tone request; returns FAILURE unless xnl_tx_data_msg reports success,
        /// and also on any exception, which is logged.
        /// </summary>
        public success_failure_t xcmp_msg_tx_tone_cntlr_request(Byte toneControl, UInt16 tone_id, Byte tone_vol_ctrl, Byte[] tone_spec)
        {
            success_failure_t ret_val = success_failure_t.FAILURE;

            try
            {
                xcmp_msg_tone_control_request_t request = new xcmp_msg_tone_control_request_t();
                // Starts at the 6-byte header length and each copied spec byte adds one, so a
                // specific tone with a spec sends 14 bytes and every other case sends 6.
                Byte num_bytes_filled = xcmp_msg_tone_ctrl.XCMP_MSG_TONE_REQUEST_SIZE;

                request.opcode = xcmp_msg_tone_ctrl.XCMP_MSG_OPCODE_REQUEST_TONE_CNTRL;
                request.tone_ctrl = toneControl;
                request.tone_id = tone_id;
                request.tone_vol_ctrl = tone_vol_ctrl;

                // Spec bytes are copied only for SPECIFIC_TONE with a non-null array; the loop
                // always reads 8 entries, so a shorter tone_spec throws, is logged, and the call
                // returns FAILURE without sending.
                if ((tone_id == xcmp_msg_tone_ctrl.SPECIFIC_TONE) && (tone_spec != null))
                {
                    for (Byte index = 0; index < xcmp_msg_tone_ctrl.SPECIFIC_TONE_ARRAY_LENGTH; index++, num_bytes_filled++)
                    {
                        request.tone_specs[index] = tone_spec[index];
                    }
                }

                ret_val = xnl_msg_data_msg.xnl_tx_data_msg(1, request.ToByteArray(), num_bytes_filled);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return ret_val;
        }

        /// <summary>
        /// The 7-byte threshold matches the full reply layout including its 2-byte opcode, while
        /// only the 5 bytes after the opcode are read here.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_tone_control_reply(UInt16 xcmp_payload)
        {
            success_failure_t ret_val = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_tone_control_reply_t ctrl_reply = new xcmp_msg_tone_control_reply_t();

                // Shorter payloads return FAILURE and received_xcmp_tone_control_reply is not
                // called.
                if (xcmp_payload >= xcmp_msg_tone_ctrl.XCMP_MSG_TONE_CTRL_REPLY_EXPECTED_MSG_SIZE)
                {
                    // Read order must follow the wire order: result, then tone identifier, then
                    // duration; reordering these calls would shift every field.
                    ctrl_reply.result = xcmp_config.xcmp_get_1byte();
                    ctrl_reply.tone_identifier = xcmp_config.xcmp_get_2bytes();
                    ctrl_reply.duration = xcmp_config.xcmp_get_2bytes();

                    xcmp_config.received_xcmp_tone_control_reply(ctrl_reply);
                }
                else
                {
                    ret_val = success_failure_t.FAILURE;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                ret_val = success_failure_t.FAILURE;
            }

            return ret_val;
        }

        /// <summary>
        /// Decodes a tone broadcast; the 8 spec bytes are read only for a START control, and a
        /// START broadcast shorter than 14 bytes is rejected without calling the handler.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_tone_control_bcast(UInt16 xcmp_payload)
        {
            success_failure_t ret_val = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_tone_control_broadcast_t bcast = new xcmp_msg_tone_control_broadcast_t();

                // Example: a 6-byte STOP broadcast passes here and is delivered with tone_specs
                // all zero; a 6-byte START broadcast reads its header but then fails the 14-byte
                // check below.
                if (xcmp_payload >= xcmp_msg_tone_ctrl.XCMP_MSG_TONE_CTRL_BCAST_MIN_MSG_SIZE)
                {
                    bcast.tone_ctrl = xcmp_config.xcmp_get_1byte();
                    bcast.tone_id = xcmp_config.xcmp_get_2bytes();
                    bcast.tone_vol_ctrl = xcmp_config.xcmp_get_1byte();

                    if (bcast.tone_ctrl == xcmp_msg_tone_ctrl.XCMP_MSG_TONE_CTRL_START)
                    {
                        if (xcmp_payload >= xcmp_msg_tone_ctrl.XCMP_MSG_TONE_CTRL_BCAST_FULL_MSG_SIZE)
                        {
                            for (Byte i = 0; i < xcmp_msg_tone_ctrl.SPECIFIC_TONE_ARRAY_LENGTH; i++)
                            {
                                bcast.tone_specs[i] = xcmp_config.xcmp_get_1byte();
                            }
                        }
                        else
                        {
                            ret_val = success_failure_t.FAILURE;
                        }
                    }

                    // Keeps a START broadcast that lacked its spec bytes from reaching
                    // received_xcmp_tone_control_bcast.
                    if (ret_val != success_failure_t.FAILURE)
                    {
                        xcmp_config.received_xcmp_tone_control_bcast(bcast);
                    }
                }
                else
                {
                    ret_val = success_failure_t.FAILURE;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                ret_val = success_failure_t.FAILURE;
            }

            return ret_val;
        }
    }
}
