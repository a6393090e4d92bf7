/*
 * Checks how the BlitzTool value types write to and read from byte arrays. Integers are big-endian
 * two's complement, fractions are 16.16 fixed point, and true sets every bit of the integer part.
 */
using BlitzTool;
using Xunit;

public class BlitzToolTests
{
    /// <summary>
    /// Allocates exactly size bytes and writes at offset 0, so each assertion compares the whole
    /// buffer.
    /// </summary>
    static byte[] Write(BlitzType value, int size)
    {
        var bytes = new byte[size];
        value.ToByteArray(bytes, 0);
        return bytes;
    }

    [Fact]
    public void IntegerTypesRoundTripBigEndian()
    {
        Assert.Equal(new byte[] { 0xFE }, Write((BlitzByte)(-2), 1));
        Assert.Equal(new byte[] { 0xFF, 0xFE }, Write((BlitzWord)(-2), 2));
        Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, Write((BlitzLong)0x12345678, 4));

        var word = new BlitzWord();
        // Reads from offset 1, so the leading 0 is skipped: 0x8001 is -32767 signed and 0x8001
        // unsigned.
        word.FromByteArray(new byte[] { 0, 0x80, 0x01 }, 1);
        Assert.Equal(-32767, (int)word);
        Assert.Equal(0x8001, word.unsignedValue);

        var longValue = new BlitzLong();
        longValue.FromByteArray(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, 0);
        Assert.Equal(-2, (int)longValue);
    }

    [Fact]
    public void FractionsAreSixteenDotSixteen()
    {
        // 1.5 is 0x00018000, with integer 1 in the high word and 0.5 as 0x8000 in the low word;
        // -1.5 is its two's complement, 0xFFFE8000.
        Assert.Equal(new byte[] { 0x00, 0x01, 0x80, 0x00 }, Write((BlitzQuick)1.5, 4));
        Assert.Equal(new byte[] { 0xFF, 0xFE, 0x80, 0x00 }, Write((BlitzQuick)(-1.5), 4));

        var quick = new BlitzQuick();
        quick.FromByteArray(new byte[] { 0xFF, 0xFE, 0x80, 0x00 }, 0);
        Assert.Equal(-1.5, (double)quick);
    }

    [Fact]
    public void TrueIsAllBitsSet()
    {
        Assert.Equal(new byte[] { 0xFF }, Write((BlitzByte)true, 1));
        Assert.Equal(new byte[] { 0xFF, 0xFF }, Write((BlitzWord)true, 2));
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, Write((BlitzLong)true, 4));
        // For a fraction only the integer word is set, which makes it -1.0 in 16.16.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0x00, 0x00 }, Write((BlitzQuick)true, 4));
        Assert.False((bool)(BlitzWord)0);
        // Any nonzero value reads as true, including a fraction whose integer part is zero.
        Assert.True((bool)(BlitzQuick)0.25);
    }
}
