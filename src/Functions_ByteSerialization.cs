using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.VM;

/// <summary>
/// Big-endian writers for the 68000's data, as the runtime reads it.
/// </summary>
public static class Functions_ByteSerialization
{
    public static void AddByte(List<byte> bytes, byte value)
    {
        bytes.Add(value);
    }

    public static void AddWord(List<byte> bytes, int value)
    {
        bytes.Add((byte)(value >> 8));
        bytes.Add((byte)value);
    }

    public static void AddLong(List<byte> bytes, int value)
    {
        AddWord(bytes, value >> 16);
        AddWord(bytes, value);
    }

    /// <summary>
    /// A long inside dialogue text, where a 0 byte would end the string: five bytes of seven bits
    /// each, most significant first, each with bit 7 set.
    /// </summary>
    public static void AddStringEncodedLong(List<byte> bytes, int value)
    {
        for (int shift = 28; shift >= 0; shift -= 7)
        {
            bytes.Add((byte)(0x80 | ((value >> shift) & 0x7F)));
        }
    }

    /// <summary>
    /// The compare op's code, branching displacement bytes from its start when its condition
    /// holds, or when it fails for branchIfFalse.
    /// </summary>
    public static void AddCompareOp(List<byte> bytes, CompareOp compareOp, int displacement, bool branchIfFalse)
    {
        compareOp.Serialize(bytes, displacement, branchIfFalse);
    }

    /// <summary>
    /// CRC-32, as MAME's software lists give it.
    /// </summary>
    public static uint CountCrc(byte[] bytes)
    {
        return BigGustave.Crc32.Calculate(bytes);
    }

    /// <summary>
    /// Reverses the order of the bits within each group of eight.
    /// </summary>
    public static void ReverseBitOrder(BitArray bits)
    {
        for (int i = 0; i + 8 <= bits.Count; i += 8)
        {
            for (int j = 0; j < 4; j++)
            {
                bool b = bits[i + j];
                bits[i + j] = bits[i + 7 - j];
                bits[i + 7 - j] = b;
            }
        }
    }
}
