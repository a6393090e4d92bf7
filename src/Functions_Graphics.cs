using System;
using System.Collections.Generic;
using Scorpion.Colours;

public static class Functions_MegaDrive
{
    public static List<List<int>> CreatePatternList(int size, bool fix) => throw new NotImplementedException("issue 5: graphics");
}

public static class Functions_Drawing
{
    public static PaletteDictionary GetPaletteDict(BigGustave.Png palette, GraphicModes mode, bool b) => throw new NotImplementedException("issue 5: graphics");
}

public static class Functions_NeoGeo
{
    public static int FindOrAddFixTileRange(List<List<int>> tiles, List<List<int>> range) => throw new NotImplementedException("issue 5: graphics");
    public static int FindOrAddFixTile(List<List<int>> tiles, List<int> tile) => throw new NotImplementedException("issue 5: graphics");
}
