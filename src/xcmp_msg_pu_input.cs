/*
 * Models the physical-user-input broadcast and sends or parses it. The transmit method reports a
 * button or switch event with a fixed control-head source and a minimum state of zero. It
 * serializes through xcmp_msg_pui_broadcast_t and passes nine bytes to xnl_tx_data_msg. The
 * receive method checks the payload length and reads the fields from the shared xcmp_config read
 * cursor, in the serialized order after the opcode. It then hands the result to
 * xcmp_config.received_xcmp_pui_bcast.
 */
using System;
using System.Collections.Generic;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Fixed 9-byte layout: opcode 0–1, source 2, type 3, input id 4–5, state 6, minimum state 7
    /// and maximum state 8.
    /// </summary>
    public  class xcmp_msg_pui_broadcast_t
    {
        public const byte message_size = 9;
        private ushort _opcode;
        private byte _source;
        private byte _type;
        private ushort _id;
        private byte _state;
        private byte _state_min;
        private byte _state_max;

        public ushort opcode
        {
            get { return _opcode; }
            set { _opcode = value; }
        }
        public byte source
        {
            get { return _source; }
            set { _source = value; }
        }
        public byte type
        {
            get { return _type; }
            set { _type = value; }
        }
        public ushort id
        {
            get { return _id; }
            set { _id = value; }
        }
        public byte state
        {
            get { return _state; }
            set { _state = value; }
        }
        public byte state_min
        {
            get { return _state_min; }
            set { _state_min = value; }
        }
        public byte state_max
        {
            get { return _state_max; }
            set { _state_max = value; }
        }
        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[9];
            accyUtils.AccyUtils.writeUInt16(buffer, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(buffer, 2, this.source);
            accyUtils.AccyUtils.writeByte(buffer, 3, this.type);
            accyUtils.AccyUtils.writeUInt16(buffer, 4, this.id);
            accyUtils.AccyUtils.writeByte(buffer, 6, this.state);
            accyUtils.AccyUtils.writeByte(buffer, 7, this.state_min);
            accyUtils.AccyUtils.writeByte(buffer, 8, this.state_max);
            return buffer;
        }
	
    }

    public class xcmp_msg_pu_input
    {
        public const ushort XCMP_MSG_OPCODE_BROADCAST_PU_INPUT = 0xB405;

        /// <summary>
        /// Source values. The transmit method always sends CONTROL_HEAD.
        /// </summary>
        public const byte XCMP_MSG_PUI_SOURCE_CONTROL_HEAD = 0x00;
        public const byte XCMP_MSG_PUI_SOURCE_AT_KEYBOARD = 0x01;

        public const byte XCMP_MSG_PUI_TYPE_MOMENTARY_BUTTON = 0x00;
        public const byte XCMP_MSG_PUI_TYPE_EXTERNAL_SWITCH = 0x01;
        public const byte XCMP_MSG_PUI_TYPE_RELATIVE_STATIC_SWITCH = 0x02;
        public const byte XCMP_MSG_PUI_TYPE_ABSOLUTE_STATIC_SWITCH = 0x03;

        /// <summary>
        /// Input ids are 16-bit and occupy bytes 4–5 of the frame.
        /// </summary>
        public const ushort PUI_ID_PTT_BUTTON = 0x0001;
        public const ushort PUI_ID_ROTATORY_VOLUME = 0x0002;
        public const ushort PUI_ID_ROTARY_CHANNEL = 0x0004;
        public const ushort PUI_ID_PORTABLE_SIDE_TOP = 0x0060;
        public const ushort PUI_ID_PORTABLE_SIDE_MIDDLE = 0x0061;
        public const ushort PUI_ID_PORTABLE_SIDE_BUTTON = 0x0062;
        public const ushort PUI_ID_ACCY_NO_DOT = 0x0090;
        public const ushort PUI_ID_ACCY_1_DOT = 0x0091;
        public const ushort PUI_ID_ACCY_2_DOT = 0x0092;
        public const ushort PUI_ID_PORTABLE_ORANGE = 0x0094;
        public const ushort PUI_ID_ACCY_ORANGE = 0x0097;
        public const ushort PUI_ID_SAI_RX_CAPABILITY = 0x00DA;
        public const ushort PUI_ID_SAI_TX_CAPABILITY = 0x00DB;
        public const ushort PUI_ID_VOL_UP = 0x0050;
        public const ushort PUI_ID_VOL_DOWN = 0x0051;

        /// <summary>
        /// Momentary buttons span states 0 to 1, matching release 0 and press 1 below. Absolute
        /// static switches span the full byte, from 0 to 255.
        /// </summary>
        public const byte XCMP_MSG_PUI_BUTTON_STATE_MAX = 0x01;
        public const byte XCMP_MSG_PUI_BUTTON_STATE_MIN = 0x00;

        public const byte XCMP_MSG_PUI_ABS_STATIC_SWITCH_STATE_MIN = 0x00;
        public const byte XCMP_MSG_PUI_ABS_STATIC_SWITCH_STATE_MAX = 0xFF;

        public const byte XCMP_MSG_PUI_STATE_MOMENTARY_BUTTON_RELEASE = 0x00;
        public const byte XCMP_MSG_PUI_STATE_MOMENTARY_BUTTON_PRESS = 0x01;

        /// <summary>
        /// Here zero means capable and one means not capable, the reverse of a true/false flag.
        /// </summary>
        public const byte SAI_FEATURE_CAPABLE = 0x00;
        public const byte SAI_FEATURE_NOT_CAPABLE = 0x01;

        public const byte XCMP_MSG_PUI_BCAST_SIZE = 9;
      
        /// <summary>
        /// Returns FAILURE if serialization or sending throws, and otherwise the sender's result.
        /// state_max is passed through unchecked, while state_min is always
        /// XCMP_MSG_PUI_BUTTON_STATE_MIN.
        /// </summary>
        public success_failure_t xcmp_msg_tx_physical_user_input_broadcast( ushort puInputID, button_types_t type, byte puInputState,byte state_max)
        {
            success_failure_t status = success_failure_t.FAILURE;
            try
            {
                xcmp_msg_pui_broadcast_t tx_pui_broadcast = new xcmp_msg_pui_broadcast_t();

                byte size = XCMP_MSG_PUI_BCAST_SIZE;

                tx_pui_broadcast.opcode = XCMP_MSG_OPCODE_BROADCAST_PU_INPUT;
                tx_pui_broadcast.source = XCMP_MSG_PUI_SOURCE_CONTROL_HEAD;
                // The enum value is narrowed to one byte for the type field.
                tx_pui_broadcast.type = (byte)type;
                tx_pui_broadcast.id = puInputID;
                tx_pui_broadcast.state = puInputState;
                tx_pui_broadcast.state_min = XCMP_MSG_PUI_BUTTON_STATE_MIN;
                tx_pui_broadcast.state_max =state_max;

                // The frame has no variable part, so the full nine bytes are always sent.
                status = xnl_msg_data_msg.xnl_tx_data_msg(0, (byte[])tx_pui_broadcast.ToByteArray(), size);

                
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
            return status;
        }

        /// <summary>
        /// Returns SUCCESS after delivering a parsed broadcast, and FAILURE for a payload shorter
        /// than nine bytes or a caught exception.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_physical_user_input_bcast(ushort xcmp_payload)
        {
            
            success_failure_t status = success_failure_t.SUCCESS;

            try
            {
                xcmp_msg_pui_broadcast_t rx_pu_input = new xcmp_msg_pui_broadcast_t();
                // Nine counts the two opcode bytes plus the seven bytes read below: source, type,
                // the 2-byte id, state, min and max.
                if (xcmp_payload >= XCMP_MSG_PUI_BCAST_SIZE)
                {
                    rx_pu_input.source = xcmp_config.xcmp_get_1byte();
                    rx_pu_input.type = xcmp_config.xcmp_get_1byte();
                    // The id takes two bytes, so the state, min and max reads stay aligned only
                    // because it is read in this position.
                    rx_pu_input.id = xcmp_config.xcmp_get_2bytes();
                    rx_pu_input.state = xcmp_config.xcmp_get_1byte();
                    rx_pu_input.state_min = xcmp_config.xcmp_get_1byte();
                    rx_pu_input.state_max = xcmp_config.xcmp_get_1byte();
                    xcmp_config.received_xcmp_pui_bcast(rx_pu_input);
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
