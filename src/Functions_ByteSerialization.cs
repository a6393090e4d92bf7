using System;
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

    public static void AddStringEncodedLong(List<byte> bytes, int value)
    {
        throw new NotImplementedException("issue 4: script compiler");
    }

    public static void AddCompareOp(List<byte> bytes, CompareOp compareOp, int displacement, bool branchIfFalse)
    {
        throw new NotImplementedException("issue 4: script compiler");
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
