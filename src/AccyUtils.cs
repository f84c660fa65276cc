using System;

namespace accyUtils
{
    /// <summary>
    /// Writes message fields into a byte buffer at a given offset. Multi-byte fields go out high
    /// byte first, the order in which the receive side reads them.
    /// </summary>
    public class AccyUtils
    {
        public static void writeByte(byte[] buffer, int offset, byte value)
        {
            buffer[offset] = value;
        }

        public static void writeUInt16(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        public static void writeUInt32(byte[] buffer, int offset, uint value)
        {
            writeUInt16(buffer, offset, (ushort)(value >> 16));
            writeUInt16(buffer, offset + 2, (ushort)value);
        }
    }
}
