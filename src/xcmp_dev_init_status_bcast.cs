/*
 * Defines the device init status broadcast layout and a two-byte attribute descriptor. Each is
 * serialised by ToByteArray through AccyUtils writers at fixed offsets. The broadcast packs
 * opcode, version, init type, device type, status and descriptor size into 2+4+1+1+2+1 = 11 bytes.
 * It then copies a 10-byte descriptor block after them, filling exactly the 21 bytes of
 * message_size.
 */
using System;
using System.Collections.Generic;

// Notes: XCMP Device Initialization Status Broadcast Message
//

namespace XnlXcmpDevice
{
    /// <summary>
    /// This is a struct, so assigning it copies it, and setting a field on the copy leaves the
    /// original unchanged.
    /// </summary>
    public struct device_descriptor_t
    {
        public const byte message_size = 2;
        byte _attribute_id;
        byte _attribute_value;

        public byte attribute_id { get { return this._attribute_id; } set { this._attribute_id = value; } }
        public byte attribute_value { get { return this._attribute_value; } set { this._attribute_value = value; } }

        public byte[] ToByteArray()
        {
            byte[] logicalMsgByte = new byte[message_size];

            accyUtils.AccyUtils.writeByte(logicalMsgByte, 0, attribute_id);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 1, attribute_value);

            return logicalMsgByte;
        }
    }

    public class xcmp_msg_device_init_status_broadcast_t
    {
        /* Message size in bytes, this number matches the table in the message spec. */
        public const byte message_size = 21;
        ushort _opcode;
        uint _version;
        byte _init_type;
        byte _device_type;
        ushort _device_status;
        byte _device_descriptor_size;
        
        /// <summary>
        /// Ten bytes fill offsets 11 to 20. device_descriptor_size is written separately and is not
        /// compared with this array. A longer array would make CopyTo throw, since 11 plus its
        /// length would exceed 21.
        /// </summary>
        public byte[] dev_descriptor_data = new byte[10];


        public ushort opcode { get { return this._opcode; } set { this._opcode = value; } }
        public uint version { get { return this._version; } set { this._version = value; } }
        public byte init_type { get { return this._init_type; } set { this._init_type = value; } }
        public byte device_type { get { return this._device_type; } set { this._device_type = value; } }
        public ushort device_status { get { return this._device_status; } set { this._device_status = value; } }
        public byte device_descriptor_size { get { return this._device_descriptor_size; } set { this._device_descriptor_size = value; } }

        /// <summary>
        /// Offsets: opcode 0-1, version 2-5, init type 6, device type 7, status 8-9, descriptor
        /// size 10, descriptor bytes 11-20.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] logicalMsgByte = new byte[message_size];

            accyUtils.AccyUtils.writeUInt16(logicalMsgByte, 0, this.opcode);
            accyUtils.AccyUtils.writeUInt32(logicalMsgByte, 2, this.version);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 6, this.init_type);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 7, this.device_type);
            accyUtils.AccyUtils.writeUInt16(logicalMsgByte, 8, this.device_status);
            accyUtils.AccyUtils.writeByte(logicalMsgByte, 10, this.device_descriptor_size);

            dev_descriptor_data.CopyTo(logicalMsgByte, 11);

            return logicalMsgByte;
        }
    }
}
