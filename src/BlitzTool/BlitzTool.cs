using System.Collections.Generic;

namespace BlitzTool
{
    /// <summary>
    /// A field the runtime reads, written big-endian in its SizeOf bytes.
    /// </summary>
    public interface BlitzType
    {
        void FromByteArray(IList<byte> array, int offset);
        void ToByteArray(IList<byte> array, int offset);
    }

    public class BlitzTool
    {
        /// <summary>
        /// How the runtime prints a variable into dialogue text.
        /// </summary>
        public static class PrintValueType
        {
            public const int String = 0;
            public const int Byte = 1;
            public const int Word = 2;
            public const int Long = 3;
            public const int Fraction = 4;
        }
    }

    /// <summary>
    /// A variable printed into dialogue: where in the text, which variable (word offset from A0) and
    /// how it is printed.
    /// </summary>
    public struct VariableOverride
    {
        public BlitzWord CharOffset;
        public BlitzWord VariableOffset;
        public BlitzWord OverrideType;
    }

    /// <summary>
    /// The 0x1C bytes before the project's sound entries, where the runtime keeps its playing
    /// state; a build writes them zeroed.
    /// </summary>
    public struct Scorpion_Project_Sound
    {
    }
}
