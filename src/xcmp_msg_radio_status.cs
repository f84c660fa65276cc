/*
 * Builds the radio-status request and parses its reply. The request carries a single condition
 * byte after its opcode and is sent as three bytes through xnl_tx_data_msg. The reply parser reads
 * result, condition and status one byte at a time from the shared xcmp_config read cursor, and
 * stops as soon as the payload length runs out. It passes the partly or fully filled reply to
 * xcmp_config.received_xcmp_radio_status_reply.
 */
using System;
using System.Collections.Generic;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Three bytes: opcode at 0–1 and condition at 2.
    /// </summary>
    public class xcmp_msg_radio_status_request_t
    {
        public const byte message_size = 3;
        private ushort _opcode;
        private byte _condition;
        public ushort opcode
        {
            get { return _opcode; }
            set { _opcode = value; }
        }
        public byte condition
        {
            get { return _condition; }
            set { _condition = value; }
        }
        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[3];
            accyUtils.AccyUtils.writeUInt16(buffer, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(buffer, 2, this.condition);
            return buffer;
        }
    }

    /// <summary>
    /// Five bytes: opcode at 0–1, then result, condition and status at 2–4.
    /// </summary>
    public class xcmp_msg_radio_status_reply_t
    {
        public const byte message_size = 5;
        private ushort _opcode;
        private byte _result;
        private byte _condition;
        private byte _status;

        public ushort opcode
        {
            get { return _opcode; }
            set { _opcode = value; }
        }
        public byte result
        {
            get { return _result; }
            set { _result = value; }
        }
        public byte condition
        {
            get { return _condition; }
            set { _condition = value; }
        }
        public byte status
        {
            get { return _status; }
            set { _status = value; }
        }
        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[5];
            accyUtils.AccyUtils.writeUInt16(buffer, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(buffer, 2, this.result);
            accyUtils.AccyUtils.writeByte(buffer, 3, this.condition);
            accyUtils.AccyUtils.writeByte(buffer, 4, this.status);
            return buffer;
        }
    }

    public class xcmp_msg_radio_status
    {
        private const ushort XCMP_MSG_OPCODE_REQUEST_RADIO_STATUS = 0x000E;
        public const ushort XCMP_MSG_OPCODE_REPLY_RADIO_STATUS = 0x800E;

        /// <summary>
        /// Reply lengths, each including the two opcode bytes: 3 holds the result, 4 adds the
        /// condition and 5 adds the status.
        /// </summary>
        private const byte MIN_RADIO_STATUS_REPLY_LENGTH = 3;
        private const byte RADIO_STATUS_REPLY_WITH_CONDITION = 4;
        private const byte RADIO_STATUS_WITH_OPTIONAL_FIELD_MIN_LENGTH = 5;

        public static success_failure_t xcmp_msg_radio_status_request(byte condition)
        {
            success_failure_t status = success_failure_t.FAILURE;
            try
            {
                xcmp_msg_radio_status_request_t tx_radio_status_req = new xcmp_msg_radio_status_request_t();
                byte size = xcmp_msg_radio_status_request_t.message_size;
                tx_radio_status_req.opcode = XCMP_MSG_OPCODE_REQUEST_RADIO_STATUS;
                tx_radio_status_req.condition = condition;
                // The broadcast senders pass 0 as the first argument, while this request passes 1.
                status = xnl_msg_data_msg.xnl_tx_data_msg(1, (byte[])tx_radio_status_req.ToByteArray(), size);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
            return status;
        }

        public static success_failure_t xcmp_msg_rx_radio_status_reply(ushort xcmp_payload)
        {
            success_failure_t status = success_failure_t.SUCCESS;
            try
            {
                xcmp_msg_radio_status_reply_t rx_radio_status_reply = new xcmp_msg_radio_status_reply_t();
                // Fields the payload does not reach keep their default of zero. A payload of 4
                // fills result and condition and leaves status at 0, while a payload below 3
                // delivers nothing and returns FAILURE.
                if (xcmp_payload >= MIN_RADIO_STATUS_REPLY_LENGTH)
                {
                    rx_radio_status_reply.result = xcmp_config.xcmp_get_1byte();

                    if (xcmp_payload >= RADIO_STATUS_REPLY_WITH_CONDITION)
                    {
                        rx_radio_status_reply.condition = xcmp_config.xcmp_get_1byte();

                        if (xcmp_payload >= RADIO_STATUS_WITH_OPTIONAL_FIELD_MIN_LENGTH)
                        {
                            rx_radio_status_reply.status = xcmp_config.xcmp_get_1byte();
                        }
                    }

                    // Called for every payload of at least 3 bytes, whether or not the optional
                    // fields were present.
                    xcmp_config.received_xcmp_radio_status_reply(rx_radio_status_reply);
                }
                else
                {
                    status = success_failure_t.FAILURE;
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                status = success_failure_t.FAILURE;
            }
            return status;
        }
    }
}
