using System;
using Assets.Scripts.Compiler;
using Assets.Scripts.ScorpionImage;
using Scorpion.Import.Tiled;

namespace Scorpion.Colours
{
    public enum GraphicModes
    {
        BP8
    }

    public class PaletteDictionary
    {
        public bool TryGetIndex(BigGustave.Png image, int x, int y, int width, out byte index, bool xFlipped) => throw new NotImplementedException("issue 5: graphics");
        public bool TryGetIndex(IScorpionImage image, int x, int y, int width, out byte index, bool xFlipped) => throw new NotImplementedException("issue 5: graphics");
        public static PaletteDictionary GetDictionaryForPaletteLines(Compilers compiler, TiledData tileData, PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, ref int paletteLine, int a, int b) => throw new NotImplementedException("issue 5: graphics");
    }
}
