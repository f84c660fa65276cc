/*
 * Covers volume-control messages: an outgoing request that sets or queries the volume of
 * attenuator number 0xFFFF, and incoming replies and broadcasts decoded with xcmp_config's byte
 * reader. Three data classes mirror the wire layouts and can serialize themselves to 6- or 7-byte
 * arrays. Both receive methods accept shorter frames and read an optional trailing field only when
 * the payload length reaches it, then pass the object to an xcmp_config callback. Frames below the
 * minimum return FAILURE without a callback.
 */
using System;
using System.Collections.Generic;
using accyUtils;
using System.Diagnostics;
using System.Net.Sockets;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Request layout is opcode at 0, attenuator number at 2, function at 4 and volume data at 5;
    /// INCLUDE_VOLUME_DATA_SIZE and message_size both equal this 6-byte length.
    /// </summary>
    public class xcmp_msg_volume_ctrl_request_msg_t
    {
        public const Byte INCLUDE_VOLUME_DATA_SIZE = 6;

        public const Byte message_size = 6;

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

        private UInt16 _attenuator_no;
        public UInt16 attenuator_no
        {
            get
            {
                return _attenuator_no;
            }
            set
            {
                _attenuator_no = value;
            }
        }

        private Byte _function;
        public Byte function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
            }
        }

        private Byte _volume_data;
        public Byte volume_data
        {
            get
            {
                return _volume_data;
            }
            set
            {
                _volume_data = value;
            }
        }

        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[6];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeUInt16(tx_array, 2, attenuator_no);
            AccyUtils.writeByte(tx_array, 4, function);
            AccyUtils.writeByte(tx_array, 5, volume_data);

            return tx_array;
        }
    }
    
    /// <summary>
    /// The reply layout adds a result byte after the opcode, shifting attenuator, function and
    /// volume to offsets 3, 5 and 6, for 7 bytes in all.
    /// </summary>
    public class xcmp_msg_volume_ctrl_reply_msg_t
    {
        public const Byte INCLUDE_VOLUME_DATA_SIZE = 7;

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

        private UInt16 _attenuator_no;
        public UInt16 attenuator_no
        {
            get
            {
                return _attenuator_no;
            }
            set
            {
                _attenuator_no = value;
            }
        }

        private Byte _function;
        public Byte function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
            }
        }

        private Byte _volume_data;
        public Byte volume_data
        {
            get
            {
                return _volume_data;
            }
            set
            {
                _volume_data = value;
            }
        }

        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[7];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeByte(tx_array, 2, result);
            AccyUtils.writeUInt16(tx_array, 3, attenuator_no);
            AccyUtils.writeByte(tx_array, 5, function);
            AccyUtils.writeByte(tx_array, 6, volume_data);

            return tx_array;
        }
    }

    /// <summary>
    /// Broadcast layout is opcode, attenuator number, volume data, then the audio parameter at
    /// offset 5; that last byte is absent in the 5-byte legacy form accepted on receive.
    /// </summary>
    public class xcmp_msg_volume_ctrl_broadcast_msg_t
    {
        public const Byte message_size = 6;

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

        private UInt16 _attenuator_no;
        public UInt16 attenuator_no
        {
            get
            {
                return _attenuator_no;
            }
            set
            {
                _attenuator_no = value;
            }
        }

        private Byte _volume_data;
        public Byte volume_data
        {
            get
            {
                return _volume_data;
            }
            set
            {
                _volume_data = value;
            }
        }

        private Byte _audio_parameter;
        public Byte audio_parameter
        {
            get
            {
                return _audio_parameter;
            }
            set
            {
                _audio_parameter = value;
            }
        }

        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[6];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeUInt16(tx_array, 2, attenuator_no);
            AccyUtils.writeByte(tx_array, 4, volume_data);
            AccyUtils.writeByte(tx_array, 5, audio_parameter);

            return tx_array;
        }
    }

    public class xcmp_msg_vol_cntrl
    {
        /// <summary>
        /// Reply and broadcast opcodes keep the request's low bits 0x406 and change the top nibble:
        /// 0x8406 sets bit 15, and 0xB406 sets bits 15, 13 and 12.
        /// </summary>
        public const UInt16 XCMP_MSG_OPCODE_REQUEST_VOL_CNTRL = 0x0406;
        public const UInt16 XCMP_MSG_OPCODE_REPLY_VOL_CNTRL = 0x8406;
        public const UInt16 XCMP_MSG_OPCODE_BROADCAST_VOL_CNTRL = 0xB406;

        public const Byte XCMP_MSG_VOL_CTRL_FUNC_SET_VOLUME = 0x5;
        /// <summary>
        /// Function codes used in replies have bit 7 set: REPLY_VOLUME is 0x80 and STEP_SIZE_REPLY
        /// is 0x06 | 0x80 = 0x86.
        /// </summary>
        public const Byte XCMP_MSG_VOL_CTRL_FUNC_REPLY_VOLUME = 0x80;

        public const Byte XCMP_MSG_VOL_CTRL_FUNC_NONE = 0x0;
        public const Byte XCMP_MSG_VOL_CTRL_FUNC_STEP_SIZE = 0x6;
        public const Byte XCMP_MSG_VOL_CTRL_FUNC_STEP_SIZE_REPLY = (XCMP_MSG_VOL_CTRL_FUNC_STEP_SIZE | 0x80);

        public const UInt16 RADIO_VOLUME_CHANGE_MAX_STEPS = 256;
        public const Byte ACCY_VOLUME_CHANGE_MAX_STEPS = 8;

        public const UInt16 ACCY_VOLUME_STEP_SIZE = 0x20;
        public const UInt16 ACCY_VOLUME_ATTENUATOR_NUMBER = 0xFFFF;

        /// <summary>
        /// Receive thresholds: 3 bytes gives the result, 6 adds attenuator and function, and 7 adds
        /// volume data; this class's INCLUDE_VOLUME_DATA_SIZE is 7, matching the reply, not the
        /// 6-byte request.
        /// </summary>
        public const Byte MIN_VOL_CNTRL_MSG_SIZE = 3;
        public const Byte INCLUDE_VOLUME_DATA_SIZE = 7;
        public const Byte MIN_VOL_CNTRL_REPLY_MSG_SIZE = 6;

        public const Byte VOL_CNTRL_BCAST_MSG_SIZE = 6;

        /// <summary>
        /// Broadcasts of 5 bytes lack the audio parameter; 6 bytes carry it.
        /// </summary>
        public const Byte LEGACY_VOL_CNTRL_BCAST_MSG_SIZE = 5;

        /// <summary>
        /// Nine named levels in ascending order, from 0x00 to 0xFF.
        /// </summary>
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_MIN = 0x0;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_1 = 0x0E;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_2 = 0x1c;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_3 = 0x2B;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_4 = 0x5B;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_5 = 0x7e;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_6 = 0xA6;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_7 = 0xC4;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_8 = 0xde;
        public const Byte XCMP_MSG_VOL_CTRL_VOLUME_LEVEL_9 = 0xFF;

        /// <summary>
        /// Builds a request for attenuator 0xFFFF and always sends all 6 bytes; returns FAILURE if
        /// sending fails or throws.
        /// </summary>
        public success_failure_t xcmp_msg_tx_volume_control_request(xcmp_msg_volume_ctrl_function_t function, Byte current_volume)
        {
            success_failure_t ret_val = success_failure_t.FAILURE;

            try
            {
                xcmp_msg_volume_ctrl_request_msg_t request = new xcmp_msg_volume_ctrl_request_msg_t();
                // Uses the request class's 6, not this class's 7, so the count matches the 6-byte
                // request array.
                Byte num_bytes_filled = xcmp_msg_volume_ctrl_request_msg_t.INCLUDE_VOLUME_DATA_SIZE;

                request.opcode = xcmp_msg_vol_cntrl.XCMP_MSG_OPCODE_REQUEST_VOL_CNTRL;
                request.attenuator_no = xcmp_msg_vol_cntrl.ACCY_VOLUME_ATTENUATOR_NUMBER;

                // Matches on the enum's byte value, so only values equal to 0x05 or 0x80 reach a
                // case; any other value leaves function and volume_data at zero, and that request
                // is still sent.
                switch ((Byte)function)
                {
                    case xcmp_msg_vol_cntrl.XCMP_MSG_VOL_CTRL_FUNC_SET_VOLUME:
                        {
                            request.function = xcmp_msg_vol_cntrl.XCMP_MSG_VOL_CTRL_FUNC_SET_VOLUME;
                            request.volume_data = current_volume;

                            break;
                        }
                    case xcmp_msg_vol_cntrl.XCMP_MSG_VOL_CTRL_FUNC_REPLY_VOLUME:
                        {
                            request.function = xcmp_msg_vol_cntrl.XCMP_MSG_VOL_CTRL_FUNC_REPLY_VOLUME;
                            request.volume_data = current_volume;

                            break;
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
        /// Reads the result once the frame is at least 3 bytes, attenuator and function from 6
        /// bytes, and volume data when the payload is 7 bytes or more.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_volume_control_reply(UInt16 xcmp_payload)
        {
            success_failure_t ret_val = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_volume_ctrl_reply_msg_t reply = new xcmp_msg_volume_ctrl_reply_msg_t();

                // Payloads of 3 to 5 bytes still reach the callback with only result set and the
                // other fields at zero. Example: a 6-byte payload fills result, attenuator and
                // function, leaving volume_data at 0.
                if (xcmp_payload >= xcmp_msg_vol_cntrl.MIN_VOL_CNTRL_MSG_SIZE)
                {
                    reply.result = xcmp_config.xcmp_get_1byte();

                    if (xcmp_payload >= xcmp_msg_vol_cntrl.MIN_VOL_CNTRL_REPLY_MSG_SIZE)
                    {
                        reply.attenuator_no = xcmp_config.xcmp_get_2bytes();
                        reply.function = xcmp_config.xcmp_get_1byte();

                        // The raw payload size is passed on so the handler can tell which fields
                        // are present.
                        if (xcmp_payload >= xcmp_msg_vol_cntrl.INCLUDE_VOLUME_DATA_SIZE)
                        {
                            reply.volume_data = xcmp_config.xcmp_get_1byte();
                        }
                    }

                    xcmp_config.received_xcmp_volume_ctrl_reply(reply, xcmp_payload);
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
        /// Decodes a broadcast after its opcode; fewer than 5 bytes returns FAILURE and
        /// received_xcmp_volume_ctrl_bcast is not called.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_volume_control_broadcast(UInt16 xcmp_payload)
        {
            success_failure_t ret_val = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_volume_ctrl_broadcast_msg_t bcast = new xcmp_msg_volume_ctrl_broadcast_msg_t();

                if (xcmp_payload >= xcmp_msg_vol_cntrl.LEGACY_VOL_CNTRL_BCAST_MSG_SIZE)
                {
                    // Attenuator and volume are read before the optional audio byte to keep the
                    // reader in wire order.
                    bcast.attenuator_no = xcmp_config.xcmp_get_2bytes();
                    bcast.volume_data = xcmp_config.xcmp_get_1byte();

                    if (xcmp_payload >= xcmp_msg_vol_cntrl.VOL_CNTRL_BCAST_MSG_SIZE)
                    {
                        // Only frames of 6 bytes or more carry this byte; a 5-byte legacy frame
                        // leaves audio_parameter at zero.
                        bcast.audio_parameter = xcmp_config.xcmp_get_1byte();
                    }

                    xcmp_config.received_xcmp_volume_ctrl_bcast(bcast);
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
