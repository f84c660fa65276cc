/*
 * Defines the audio filter request, reply and broadcast messages, the parsing of incoming ones,
 * and the sending of requests. xcmp.xcmp_process_message calls the two rx methods after it has
 * consumed the opcode. They read the remaining fields one byte at a time from the shared payload
 * queue through xcmp_config, then pass the filled object to xcmp_config callbacks that track the
 * audio profile. The tx method fills a request object, serialises it with ToByteArray and hands
 * the bytes to xnl_msg_data_msg.xnl_tx_data_msg.
 */
using System;
using System.Collections.Generic;

// Notes: XCMP: Audio Filter messages
//

namespace XnlXcmpDevice
{
    public class xcmp_msg_audio_filter_request_t
    {
        /* Message size in bytes, this number matches the table in the message spec. */
        public const byte message_size = 4;

        private ushort _opcode;
        private byte _function;
        private byte _type;

        public ushort opcode
        {
            get { return this._opcode; }
            set { this._opcode = value; }
        }
        public byte function
        {
            get { return this._function; }
            set { this._function = value; }
        }
        public byte type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        public byte[] ToByteArray()
        {
            byte[] logicalMsgByte = new byte[message_size];
            accyUtils.AccyUtils.writeUInt16(logicalMsgByte, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 2, this.function);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 3, this.type);
            return logicalMsgByte;
        }
    }

    public class xcmp_msg_audio_filter_reply_t
    {
        /* Message size in bytes, this number matches the table in the message spec. */
        public const byte message_size = xcmp_msg_audio_filter.AUDIO_FILTER_REPLY_MSG_SIZE;

        private ushort _opcode;
        private byte _result;
        private byte _function;
        private byte _type;
        private byte _value;

        public ushort opcode
        {
            get { return this._opcode; }
            set { this._opcode = value; }
        }
        public byte result
        {
            get { return this._result; }
            set { this._result = value; }
        }
        public byte function
        {
            get { return this._function; }
            set { this._function = value; }
        }
        public byte type
        {
            get { return this._type; }
            set { this._type = value; }
        }
        public byte value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        /// <summary>
        /// Serialises to six bytes: opcode, result, function, type, value.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] logicalMsgByte = new byte[xcmp_msg_audio_filter.AUDIO_FILTER_REPLY_MSG_SIZE];
            accyUtils.AccyUtils.writeUInt16(logicalMsgByte, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 2, this.result);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 3, this.function);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 4, this.type);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 5, this.value);
            return logicalMsgByte;
        }
    }

    public class xcmp_msg_audio_filter_broadcast_t
    {
        /* Message size in bytes, this number matches the table in the message spec. */
        public const byte message_size = xcmp_msg_audio_filter.AUDIO_FILTER_BROADCAST_MSG_SIZE;

        private ushort _opcode;
        private byte _type;
        private byte _value;

        public ushort opcode
        {
            get { return this._opcode; }
            set { this._opcode = value; }
        }
        public byte type
        {
            get { return this._type; }
            set { this._type = value; }
        }
        public byte value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        public byte[] ToByteArray()
        {
            byte[] logicalMsgByte = new byte[xcmp_msg_audio_filter.AUDIO_FILTER_BROADCAST_MSG_SIZE];
            accyUtils.AccyUtils.writeUInt16(logicalMsgByte, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 2, this.type);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 3, this.value);
            return logicalMsgByte;
        }
    }

    public class xcmp_msg_audio_filter
    {
        /* XCMP Audio Filter message definitions */
        public const ushort XCMP_MSG_OPCODE_REQUEST_AUDIO_FILTER = 0x0451;   /* Hex 0451 to decimal 1105 */
        public const ushort XCMP_MSG_OPCODE_REPLY_AUDIO_FILTER = 0x8451;
        public const ushort XCMP_MSG_OPCODE_BROADCAST_AUDIO_FILTER = 0xB451;

        /// <summary>
        /// Both sizes include the two opcode bytes. A broadcast is 2 + type + value = 4, and a
        /// reply is 2 + result + function + type + value = 6.
        /// </summary>
        public const byte AUDIO_FILTER_BROADCAST_MSG_SIZE = 4;	/** XCMP Broadcast Audio Filter message size */
        public const byte AUDIO_FILTER_REPLY_MSG_SIZE = 6;        /** XCMP Reply Audio Filter message size */
        /// <summary>
        /// This is the length of a reply holding only the opcode and result, 2 + 1 = 3.
        /// </summary>
        public const byte AUDIO_FILTER_UNSUPPORTED_REPLY_SIZE = 3;

        public const byte AUDIO_FILTER_FUNC_GET = 0x80;     /** Get */
        public const byte AUDIO_FILTER_TYPE_DINC = 0x00;

        /// <summary>
        /// Takes the full payload length, opcode included. At 6 or more it reads four bytes, and at
        /// exactly 3 it reads only the result. Lengths 4 and 5, and any below 3, return FAILURE
        /// without reading or calling back. Example: at length 3 the result is read, function, type
        /// and value stay 0, and the callback still runs.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_audio_filter_reply(ushort xcmp_payload)
        {
            success_failure_t ret = success_failure_t.SUCCESS;


            try
            {
                xcmp_msg_audio_filter_reply_t audio_filt_rep = new xcmp_msg_audio_filter_reply_t();

                // Bytes beyond the sixth are neither read nor discarded here.
                if (xcmp_payload >= xcmp_msg_audio_filter_reply_t.message_size)
                {
                    audio_filt_rep.result = xcmp_config.xcmp_get_1byte();
                    audio_filt_rep.function = xcmp_config.xcmp_get_1byte();
                    audio_filt_rep.type = xcmp_config.xcmp_get_1byte();
                    audio_filt_rep.value = xcmp_config.xcmp_get_1byte();
                }
                else
                {
                    if (xcmp_payload == AUDIO_FILTER_UNSUPPORTED_REPLY_SIZE)
                        audio_filt_rep.result = xcmp_config.xcmp_get_1byte();
                    else
                        ret = success_failure_t.FAILURE;
                }
                // Only a reply that parsed reaches the callback.
                if (ret == success_failure_t.SUCCESS)
                    xcmp_config.received_xcmp_audio_filter_reply(audio_filt_rep);

            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                // Any exception, including one thrown inside the callback, is reported as FAILURE.
                ret = success_failure_t.FAILURE;
            }

			return ret;
        }

        /// <summary>
        /// Needs at least 4 bytes, the opcode plus type and value. The callback runs only on that
        /// path, so a shorter broadcast reads nothing and returns FAILURE.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_audio_filter_broadcast(ushort xcmp_payload)
        {
            success_failure_t ret = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_audio_filter_broadcast_t audio_filt_bcast = new xcmp_msg_audio_filter_broadcast_t();

                if (xcmp_payload >= xcmp_msg_audio_filter_broadcast_t.message_size)
                {
                    audio_filt_bcast.type = xcmp_config.xcmp_get_1byte();
                    audio_filt_bcast.value = xcmp_config.xcmp_get_1byte();
                    xcmp_config.received_xcmp_audio_filter_bcast(audio_filt_bcast);
                }
                else
                {
                    ret = success_failure_t.FAILURE;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                ret = success_failure_t.FAILURE;
            }

			return ret;
        }

        /// <summary>
        /// This is an instance method, unlike the static rx methods. It builds a four-byte request
        /// with opcode 0x0451 and returns the send result, or FAILURE if an exception is thrown.
        /// </summary>
        public success_failure_t xcmp_msg_tx_audio_filter_request(ushort xnl_devid, byte function, byte filter_type)
        {
            success_failure_t ret = success_failure_t.FAILURE;

            try
            {
                xcmp_msg_audio_filter_request_t audio_filter_req = new xcmp_msg_audio_filter_request_t();
                byte payload_size = xcmp_msg_audio_filter_request_t.message_size;

                audio_filter_req.opcode = XCMP_MSG_OPCODE_REQUEST_AUDIO_FILTER;
                audio_filter_req.function = function;
                audio_filter_req.type = filter_type;

                ret = xnl_msg_data_msg.xnl_tx_data_msg(1,
                                                    audio_filter_req.ToByteArray(),
                                                    payload_size);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return ret;
        }
    }
}
