/*
 * Fixed-size value types that each write their value into, or read it from, a byte list at a given
 * offset in big-endian order, with implicit conversions from int and bool. A true value becomes
 * all bits set (-1), and any nonzero value converts back to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BlitzTool
{
    #region Types
    public struct BlitzByte : BlitzType
    {
        public byte value;
        public const int SizeOf = 1;
        public void ToByteArray(IList<byte> array, int offset)
        {
            array[offset] = value;
        }

        public void FromByteArray(IList<byte> array, int offset)
        {
            this.value = array[offset];
        }

        /// <summary>
        /// Only the low byte of the int is kept, e.g. 300 becomes 44.
        /// </summary>
        public static implicit operator BlitzByte(int d) => new BlitzByte { value = (byte)d };
        public static implicit operator int(BlitzByte d) => d.value;

        public static implicit operator BlitzByte(bool d) => new BlitzByte { value = (byte)(d ? -1 : 0) };
        public static implicit operator bool(BlitzByte d) => d.value != 0x00;
    }

    public struct BlitzWord : BlitzType
    {
        public short value;
        /// <summary>
        /// unsignedValue is set only by FromByteArray. Example: bytes FF FE give value −2 and
        /// unsignedValue 65534. ToByteArray writes only value.
        /// </summary>
        public ushort unsignedValue;
        public const int SizeOf = 2;

        public void FromByteArray(IList<byte> array, int offset)
        {
            // The bytes are reversed before BitConverter, which reads in host order; on a
            // little-endian host this turns big-endian input into the right value.
            this.value = BitConverter.ToInt16(new byte[] { array[1 + offset], array[offset] }, 0);
            this.unsignedValue = BitConverter.ToUInt16(new byte[] { array[1 + offset], array[offset] }, 0);
        }

        public void ToByteArray(IList<byte> array, int offset)
        {
            array[offset] = (byte)(this.value >> 8);
            array[1 + offset] = (byte)this.value;
        }

        public static implicit operator BlitzWord(int d) => new BlitzWord { value = (short)d };
        public static implicit operator int(BlitzWord d) => d.value;

        public static implicit operator BlitzWord(bool d) => new BlitzWord { value = (short)(d ? -1 : 0) };
        public static implicit operator bool(BlitzWord d) => d.value != 0x00;
    }

    public struct BlitzLong : BlitzType
    {
        public int value;
        public const int SizeOf = 4;

        public void FromByteArray(IList<byte> array, int offset)
        {
            // All four bytes are reversed so that BitConverter, on a little-endian host, decodes
            // the big-endian input.
            this.value = BitConverter.ToInt32(new byte[] { array[3 + offset], array[2 + offset], array[1 + offset], array[offset] }, 0);
        }

        public void ToByteArray(IList<byte> array, int offset)
        {
            array[offset] = (byte)(this.value >> 24);
            array[1 + offset] = (byte)(this.value >> 16);
            array[2 + offset] = (byte)(this.value >> 8);
            array[3 + offset] = (byte)this.value;
        }

        public static implicit operator BlitzLong(int d) => new BlitzLong { value = d };
        public static implicit operator int(BlitzLong d) => d.value;

        public static implicit operator BlitzLong(bool d) => new BlitzLong { value = d ? -1 : 0 };
        public static implicit operator bool(BlitzLong d) => d.value != 0x0;
    }
    #endregion
}
