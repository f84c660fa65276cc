/*
 * Holds the fields of a location-info broadcast and serializes them into a fixed 9-byte frame:
 * opcode at 0–1, unit id at 2, response type at 3, payload type at 4 and four payload bytes at
 * 5–8.
 */
using System;
using System.Collections.Generic;

namespace XnlXcmpDevice
{
    public class xcmp_msg_loc_info_broadcast_t
    {
        public const byte message_size = 9;
        private ushort _opcode;
        private byte _id;
        private byte _loc_response_type;
        private byte _payload_type;

        public ushort opcode
        {
            get { return _opcode; }
            set { _opcode = value; }
        }
        public byte unit_id
        {
            get { return _id; }
            set { _id = value; }
        }
        public byte loc_response_type
        {
            get { return _loc_response_type; }
            set { _loc_response_type = value; }
        }
        public byte payload_type
        {
            get { return _payload_type; }
            set { _payload_type = value; }
        }
        /// <summary>
        /// Must stay at most four bytes long, because CopyTo into the 9-byte buffer throws if a
        /// longer array is assigned here.
        /// </summary>
        public byte[] payload = new byte[4];
        public byte[] ToByteArray()
        {
            byte[] buffer = new byte[9];
            accyUtils.AccyUtils.writeUInt16(buffer, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(buffer, 2, this.unit_id);
            accyUtils.AccyUtils.writeByte(buffer, 3, this.loc_response_type);
            accyUtils.AccyUtils.writeByte(buffer, 4, this.payload_type);
            this.payload.CopyTo(buffer, 5);
            return buffer;
        }
    }
}
