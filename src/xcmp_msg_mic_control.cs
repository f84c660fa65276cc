/*
 * Models microphone-control messages and parses the microphone-control broadcast. Two helpers
 * split a mic-type byte into its low-nibble type and its high-nibble selector. The receive method
 * checks the payload length and reads four single-byte fields from the shared xcmp_config read
 * cursor in wire order. It then passes the filled object to
 * xcmp_config.received_xcmp_mic_status_broadcast.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Pairs the two values that get_mic_type_bitfield and get_mic_selector_bitfield unpack from
    /// one mic-type byte.
    /// </summary>
    public class mic_type_t
    {
        public mic_type_bitfield_t mic_type_bitfield;
        public multi_mic_selector_t multi_mic_selector;
    }
    /// <summary>
    /// Serializes to six bytes: opcode at 0–1, then mic type, signal type, mic state and gain
    /// factor at 2–5, with the two enum fields cast to byte.
    /// </summary>
    public class xcmp_msg_mic_control_broadcast_t
    {
        public const byte message_size = 6;
        private ushort _opcode;
        private byte _mic_cntrl_mic_type;
        private sig_type_t _mic_cntrl_sig_type;
        private mic_state_t _mic_cntrl_mic_state;
        private byte _mic_cntrl_gain_factor;
        public ushort opcode
        {
            get { return _opcode; }
            set { _opcode = value; }
        }
        public byte mic_cntrl_mic_type
        {
            get { return _mic_cntrl_mic_type; }
            set { _mic_cntrl_mic_type = value; }
        }
        public sig_type_t mic_cntrl_sig_type
        {
            get { return _mic_cntrl_sig_type; }
            set { _mic_cntrl_sig_type = value; }
        }
        public mic_state_t mic_cntrl_mic_state
        {
            get { return _mic_cntrl_mic_state; }
            set { _mic_cntrl_mic_state = value; }
        }
        public byte mic_cntrl_gain_factor
        {
            get { return _mic_cntrl_gain_factor; }
            set { _mic_cntrl_gain_factor = value; }
        }



        public byte[] ToByteArray()
        {

            byte[] buffer = new byte[6];
            accyUtils.AccyUtils.writeUInt16(buffer, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(buffer, 2, this.mic_cntrl_mic_type);
            accyUtils.AccyUtils.writeByte(buffer, 3, (byte)this.mic_cntrl_sig_type);
            accyUtils.AccyUtils.writeByte(buffer, 4, (byte)this.mic_cntrl_mic_state);
            accyUtils.AccyUtils.writeByte(buffer, 5, this.mic_cntrl_gain_factor);

            return buffer;
        }


    }

    /// <summary>
    /// Two-byte message with the mic state followed by the mic type, each enum written as a single
    /// byte.
    /// </summary>
    public class radio_mic_control_msg_t
    {
        public const byte message_size = 2;
        private radio_mic_state_t _radio_mic_state;
        private radio_mic_type_t _radio_mic_type;
        public radio_mic_state_t radio_mic_state
        {
            get { return _radio_mic_state; }
            set { _radio_mic_state = value; }
        }
        public radio_mic_type_t radio_mic_type
        {
            get { return _radio_mic_type; }
            set { _radio_mic_type = value; }
        }
        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[2];
            accyUtils.AccyUtils.writeByte(buffer, 0, (byte)radio_mic_state);
            accyUtils.AccyUtils.writeByte(buffer, 1, (byte)radio_mic_type);
            return buffer;
        }
    }

    public class xcmp_msg_mic_control
    {
        public const ushort XCMP_MSG_OPCODE_REQUEST_MIC_CONTROL = 0x040E;
        public const ushort XCMP_MSG_OPCODE_REPLY_MIC_CONTROL = 0x840E;
        public const ushort XCMP_MSG_OPCODE_BROADCAST_MIC_CONTROL = 0xB40E;

        /// <summary>
        /// The two masks split a byte into nibbles and do not overlap, so every bit of the mic-type
        /// byte lands in exactly one field.
        /// </summary>
        public const byte MIC_CONTROL_BITFIELD_MASK = 0x0F;
        public const byte MULTI_MIC_SELECTOR_BITFIELD_MASK = 0xF0;
        public const byte MIC_CONTROL_BCAST_MSG_SIZE = 0x06;
        /// <summary>
        /// Keeps only the low nibble, so a data byte of 0x25 gives 5.
        /// </summary>
        public static mic_type_bitfield_t get_mic_type_bitfield(byte data)
        {
            return (mic_type_bitfield_t)(data & MIC_CONTROL_BITFIELD_MASK); ;
        }
        public static multi_mic_selector_t get_mic_selector_bitfield(byte data)
        {
            // The selector is the high nibble's value: a data byte of 0x25 gives 2.
            return (multi_mic_selector_t)((data & MULTI_MIC_SELECTOR_BITFIELD_MASK) >> 4); ;
        }

        public static success_failure_t xcmp_msg_rx_mic_control_broadcast(ushort xcmp_payload)
        {
            // Starts as SUCCESS and is switched to FAILURE only for a short payload or a caught
            // exception.
            success_failure_t status = success_failure_t.SUCCESS; 

            try
            {
                xcmp_msg_mic_control_broadcast_t rx_mic_cntrl = new xcmp_msg_mic_control_broadcast_t();

                // The length of 6 counts the two opcode bytes, which this method does not read,
                // plus the four fields read below.
                if (xcmp_payload >= MIC_CONTROL_BCAST_MSG_SIZE)
                {
                    rx_mic_cntrl.mic_cntrl_mic_type = xcmp_config.xcmp_get_1byte();
                    // The casts do not check the byte against the defined enum members, so any
                    // value from 0 to 255 is passed through.
                    rx_mic_cntrl.mic_cntrl_sig_type = (sig_type_t)xcmp_config.xcmp_get_1byte();
                    rx_mic_cntrl.mic_cntrl_mic_state = (mic_state_t)xcmp_config.xcmp_get_1byte();
                    rx_mic_cntrl.mic_cntrl_gain_factor = xcmp_config.xcmp_get_1byte();
                    xcmp_config.received_xcmp_mic_status_broadcast(rx_mic_cntrl);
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
