/*
 * Handles version-information messages in both directions: parsing an incoming request or reply
 * with xcmp_config's byte reader, and building an outgoing request or a reply that carries a
 * version string. The reply body is a fixed 15-byte value buffer. Outgoing replies end the string
 * with a space and a nul byte inside that buffer, so at most 13 caller bytes are sent. Receive
 * methods pass decoded objects to xcmp_config callbacks, while send methods hand a byte array and
 * an explicit byte count to xnl_tx_data_msg, and every method logs exceptions and turns them into
 * FAILURE.
 */
using System;
using System.Collections.Generic;
using accyUtils;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Request layout is a 2-byte opcode at offset 0 and a 1-byte type at offset 2, 3 bytes in all.
    /// </summary>
    public class xcmp_msg_ver_info_request_t
    {
        public const Byte message_size = 3;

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

        private Byte _type;
        public Byte type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[3];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeByte(tx_array, 2, type);

            return tx_array;
        }
    }

    /// <summary>
    /// Reply layout is the opcode, a result byte, then the 15-byte value buffer at offset 3, giving
    /// the 18 bytes of message_size.
    /// </summary>
    public class xcmp_msg_ver_info_reply_t
    {
        public const Byte message_size = 18;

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

        public Byte[] value = new Byte[xcmp_msg_ver_info.VER_INFO_MAX_DATA];

        public Byte[] ToByteArray()
        {
            Byte[] tx_array = new Byte[18];

            AccyUtils.writeUInt16(tx_array, 0, opcode);
            AccyUtils.writeByte(tx_array, 2, result);
            value.CopyTo(tx_array, 3);

            return tx_array;
        }
    }

    public class xcmp_msg_ver_info
    {
        /// <summary>
        /// The reply opcode is the request opcode with bit 15 set: 0x000F | 0x8000 = 0x800F.
        /// </summary>
        public const UInt16 XCMP_MSG_OPCODE_REQUEST_VERSION_INFO = 0x0F;
        public const UInt16 XCMP_MSG_OPCODE_REPLY_VERSION_INFO = 0x800F;

        public const Byte VERSION_HOST_FW = 0x00;
        const Byte VERSION_DEVICE_TYPE = 0x6A;

        /// <summary>
        /// Two bytes of the 15-byte buffer are held back for the trailing space and nul, leaving 13
        /// for the caller's data.
        /// </summary>
        const Byte XCMP_MSG_VERSION_INFO_TERMINTOR_SIZE = 2;

        const Byte XCMP_MSG_VERSION_INFO_REPLY_SPACE = 0x20;
        const Byte XCMP_MSG_VERSION_INFO_REPLY_NUL = 0x00;

        const Byte MIN_VER_INFO_MSG_SIZE = 3;

        public const Byte VER_INFO_MAX_DATA = 15;

        /// <summary>
        /// A request shorter than 3 bytes goes to received_invalid_xcmp_msg with the request
        /// opcode, yet the method still returns SUCCESS; only an exception yields FAILURE.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_version_info_request(UInt16 xcmp_payload)
        {
            success_failure_t ret_val = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_ver_info_request_t request = new xcmp_msg_ver_info_request_t();

                if (xcmp_payload >= MIN_VER_INFO_MSG_SIZE)
                {
                    request.type = xcmp_config.xcmp_get_1byte();

                    xcmp_config.received_xcmp_ver_info_req(request);
                }
                else
                {
                    xcmp_config.received_invalid_xcmp_msg(XCMP_MSG_OPCODE_REQUEST_VERSION_INFO);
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
        /// Copies min(size, 13) bytes from value, appends space and nul, and sends the 3-byte
        /// header plus what was written; an index past the end of the caller's array throws and the
        /// call returns FAILURE.
        /// </summary>
        public static success_failure_t xcmp_msg_tx_version_info_reply(Byte result, Byte[] value, Byte size)
        {
            success_failure_t ret_val = success_failure_t.FAILURE;

            try
            {
                xcmp_msg_ver_info_reply_t reply = new xcmp_msg_ver_info_reply_t();
                Byte num_bytes_filled = MIN_VER_INFO_MSG_SIZE;

                reply.opcode = XCMP_MSG_OPCODE_REPLY_VERSION_INFO;
                reply.result = result;

                // With a null value only the 3-byte opcode-and-result header is sent, with no
                // terminator.
                if (value != null)
                {
                    if (size <= (VER_INFO_MAX_DATA - XCMP_MSG_VERSION_INFO_TERMINTOR_SIZE))
                    {
                        for (Byte index = 0; index < size; index++, num_bytes_filled++)
                        {
                            reply.value[index] = value[index];
                        }
                    }
                    else
                    {
                        for (Byte index = 0; index < (VER_INFO_MAX_DATA - XCMP_MSG_VERSION_INFO_TERMINTOR_SIZE); index++, num_bytes_filled++)
                        {
                            reply.value[index] = value[index];
                        }
                    }

                    // num_bytes_filled counts the header too, so subtracting 3 gives the next free
                    // index in value. Example: size 5 leaves the count at 8, so the space goes to
                    // value[5], the nul to value[6], and 10 bytes are sent; any size over 13 fills
                    // value[13] and value[14] and sends all 18.
                    reply.value[num_bytes_filled++ - MIN_VER_INFO_MSG_SIZE] = xcmp_msg_ver_info.XCMP_MSG_VERSION_INFO_REPLY_SPACE;
                    reply.value[num_bytes_filled++ - MIN_VER_INFO_MSG_SIZE] = xcmp_msg_ver_info.XCMP_MSG_VERSION_INFO_REPLY_NUL;
                }

                ret_val = xnl_msg_data_msg.xnl_tx_data_msg(2, reply.ToByteArray(), num_bytes_filled);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return ret_val;
        }

        /// <summary>
        /// Sends the fixed 3-byte request; VERSION_HOST_FW is the one public type constant offered
        /// for the type byte.
        /// </summary>
        public static success_failure_t xcmp_msg_tx_version_info_request(Byte type)
        {
            success_failure_t ret_val = success_failure_t.FAILURE;

            try
            {
                xcmp_msg_ver_info_request_t request = new xcmp_msg_ver_info_request_t();
                Byte num_bytes_filled = MIN_VER_INFO_MSG_SIZE;

                request.opcode = XCMP_MSG_OPCODE_REQUEST_VERSION_INFO;
                request.type = type;

                ret_val = xnl_msg_data_msg.xnl_tx_data_msg(1, request.ToByteArray(), num_bytes_filled);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }

            return ret_val;
        }

        /// <summary>
        /// Reads the result, then up to payload − 3 string bytes capped at the 15-byte buffer, and
        /// passes that count to received_xcmp_ver_info_reply. Example: a 10-byte payload gives 7
        /// bytes; a 25-byte payload stops at 15.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_version_info_reply(UInt16 xcmp_payload)
        {
            success_failure_t ret_val = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_ver_info_reply_t reply = new xcmp_msg_ver_info_reply_t();
                Byte num_bytes_additional = 0;

                if (xcmp_payload >= MIN_VER_INFO_MSG_SIZE)
                {
                    reply.result = xcmp_config.xcmp_get_1byte();

                    if (xcmp_payload > MIN_VER_INFO_MSG_SIZE)
                    {
                        // Receive ASCII string and terminating space and nul character.
                        for (num_bytes_additional = 0; num_bytes_additional < (xcmp_payload - MIN_VER_INFO_MSG_SIZE); num_bytes_additional++)
                        {
                            // The cap keeps the index inside value; the loop condition alone would
                            // allow more bytes than the buffer holds.
                            if (num_bytes_additional >= VER_INFO_MAX_DATA)
                            {
                                break;
                            }

                            reply.value[num_bytes_additional] = xcmp_config.xcmp_get_1byte();
                        }
                    }

                    xcmp_config.received_xcmp_ver_info_reply(reply, num_bytes_additional);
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
