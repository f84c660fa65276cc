/*
 * Holds a tone-control request and serializes it into a 14-byte frame: opcode at 0–1, tone control
 * at 2, tone id at 3–4, volume control at 5 and eight tone-spec bytes at 6–13.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace XnlXcmpDevice
{
    public class xcmp_msg_tone_control_request_t
    {
        public const byte message_size = 14;
        private ushort _opcode;
        private byte _tone_ctrl;
        private ushort _tone_id;
        private byte _tone_vol_ctrl;
        /// <summary>
        /// Must stay at most eight bytes, because CopyTo throws when a longer array would overrun
        /// the 14-byte buffer.
        /// </summary>
        public byte[] tone_specs = new byte[8];
        public ushort opcode
        {
            get { return _opcode; }
            set { _opcode = value; }
        }
        public byte tone_ctrl
        {
            get { return _tone_ctrl; }
            set { _tone_ctrl = value; }
        }
        public ushort tone_id
        {
            get { return _tone_id; }
            set { _tone_id = value; }
        }
        public byte tone_vol_ctrl
        {
            get { return _tone_vol_ctrl; }
            set { _tone_vol_ctrl = value; }
        }
        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[14];
            accyUtils.AccyUtils.writeUInt16(buffer, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(buffer, 2, this.tone_ctrl);
            accyUtils.AccyUtils.writeUInt16(buffer, 3, this.tone_id);
            accyUtils.AccyUtils.writeByte(buffer, 5, this.tone_vol_ctrl);
            this.tone_specs.CopyTo(buffer, 6);
            return buffer;
        }
    }
}
