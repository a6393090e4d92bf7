using System.Collections.Generic;
using Assets.Scripts.Compiler;
using Assets.Scripts.ScorpionImage;
using Scorpion.Import.Tiled;

namespace Scorpion.Colours
{
    public enum GraphicModes
    {
        BP8
    }

    /// <summary>
    /// Maps a pixel's colour to its index in the project palette, 16 colours a palette line.
    /// </summary>
    public class PaletteDictionary
    {
        readonly Dictionary<int, byte> indices = new Dictionary<int, byte>();

        /// <summary>
        /// The colours of the palette image, of every line or of one; the first colour of a line
        /// is its transparent one and only matches when matchFirstColour is set.
        /// </summary>
        public PaletteDictionary(BigGustave.Png palette, bool matchFirstColour, int line = -1)
        {
            for (int y = 0; y < palette.Height; y++)
                for (int x = 0; x < 16 && x < palette.Width; x++)
                {
                    int key = Key(palette.GetPixel(x, y));
                    if ((line == -1 || line == y) && (x > 0 || matchFirstColour) && !indices.ContainsKey(key))
                    {
                        indices[key] = (byte)(y * 16 + x);
                    }
                }
        }

        static int Key(BigGustave.Pixel pixel) => (pixel.R << 16) | (pixel.G << 8) | pixel.B;

        /// <summary>
        /// False, with index 0, for a transparent pixel or a colour not in the palette.
        /// </summary>
        bool TryGetIndex(BigGustave.Pixel pixel, out byte index)
        {
            index = 0;
            return pixel.A != 0 && indices.TryGetValue(Key(pixel), out index);
        }

        /// <summary>
        /// xFlipped reads the pixel mirrored within its block of width pixels.
        /// </summary>
        static int Mirror(int x, int width, bool xFlipped) => xFlipped ? x - x % width + width - 1 - x % width : x;

        public bool TryGetIndex(BigGustave.Png image, int x, int y, int width, out byte index, bool xFlipped)
        {
            return TryGetIndex(image.GetPixel(Mirror(x, width, xFlipped), y), out index);
        }

        public bool TryGetIndex(IScorpionImage image, int x, int y, int width, out byte index, bool xFlipped)
        {
            return TryGetIndex(image.GetPixel(Mirror(x, width, xFlipped), y), out index);
        }

        /// <summary>
        /// The dictionary of the palette line a Tiled tile asks for with its palette property,
        /// moved by lineOffset, else the base dictionary; paletteLine becomes that line, and is
        /// never below minimumLine.
        /// </summary>
        public static PaletteDictionary GetDictionaryForPaletteLines(Compilers compiler, TiledData tileData, PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, ref int paletteLine, int lineOffset, int minimumLine)
        {
            paletteLine = System.Math.Max(paletteLine, minimumLine);
            if (tileData?.Palette == null || subPaletteDictionaries == null)
            {
                return basePaletteDictionary;
            }
            int line = tileData.Palette.Value + lineOffset;
            if (line < 0 || line >= subPaletteDictionaries.Length)
            {
                throw new SimpleException($"Palette line {line} is not in the project palette");
            }
            paletteLine = System.Math.Max(line, minimumLine);
            return subPaletteDictionaries[line];
        }
    }
}
