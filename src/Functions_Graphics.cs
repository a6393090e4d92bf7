using System.Collections.Generic;
using System.Linq;
using Scorpion.Colours;

public static class Functions_MegaDrive
{
    /// <summary>
    /// A list of tiles of size pixels, starting with the blank tiles the hardware reserves: two
    /// for the fix layer, one for sprites.
    /// </summary>
    public static List<List<int>> CreatePatternList(int size, bool fix)
    {
        return Enumerable.Range(0, fix ? 2 : 1).Select(i => new List<int>(new int[size])).ToList();
    }
}

public static class Functions_Drawing
{
    public static PaletteDictionary GetPaletteDict(BigGustave.Png palette, GraphicModes mode, bool matchFirstColour)
    {
        return new PaletteDictionary(palette, matchFirstColour);
    }
}

public static class Functions_NeoGeo
{
    /// <summary>
    /// The index of the first run of tiles equal to range, appended when there is none.
    /// </summary>
    public static int FindOrAddFixTileRange(List<List<int>> tiles, List<List<int>> range)
    {
        for (int i = 0; i + range.Count <= tiles.Count; i++)
        {
            if (Enumerable.Range(0, range.Count).All(j => tiles[i + j] != null && tiles[i + j].SequenceEqual(range[j])))
            {
                return i;
            }
        }
        tiles.AddRange(range);
        return tiles.Count - range.Count;
    }

    public static int FindOrAddFixTile(List<List<int>> tiles, List<int> tile)
    {
        return FindOrAddFixTileRange(tiles, new List<List<int>> { tile });
    }
}
