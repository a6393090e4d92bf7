using M68K_CSharp;

namespace Scorpion.Entities
{
    public enum TargetPlatformFeatures
    {
        megadrive_32x
    }

    /// <summary>
    /// How wide a variable or field is; Fraction is 16.16 in a long.
    /// </summary>
    public enum ExpansionModes
    {
        Byte,
        Word,
        Long,
        Fraction
    }

    public static class ExpansionModesExtensions
    {
        public static Sizes ToSize(this ExpansionModes mode)
        {
            switch (mode)
            {
                case ExpansionModes.Byte: return Sizes.B;
                case ExpansionModes.Word: return Sizes.W;
                default: return Sizes.L;
            }
        }
    }

    /// <summary>
    /// How a condition joins the next one; End closes the chain.
    /// </summary>
    public enum ComparisonNext
    {
        End,
        And,
        Or
    }

    /// <summary>
    /// The runtime's core routines, in the order of its jump table at A2. Entry 0 is the runtime's
    /// own, so every core jump has a displacement and is 4 bytes, as LEA 6(PC) counts on.
    /// </summary>
    public enum CoreTypes
    {
        Gosub = 1,
        Foreach,
        Say,
        Print,
        ReplaceString
    }

    /// <summary>
    /// Layout codes inside dialogue text, each followed by its number.
    /// </summary>
    public enum CoreOpcodes
    {
        ROW = 1,
        COLUMN,
        X,
        Y,
        PALLETE_LEFT,
        PALLETE_RIGHT,
        PERCENTAGE
    }

    public enum MDSoundDrivers
    {
        MDSDRV
    }
}
