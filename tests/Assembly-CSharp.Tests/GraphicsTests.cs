/*
 * Checks how the NeoGeo compiler turns images into tile data. Fix tiles are built from palette
 * colours and reused when repeated; sprite tiles are shared with their mirrored and flipped
 * copies; map blocks carry animation and foreground flags; and an animation frame takes the
 * colours of its own palette line. Build and Bank come from TestScene, Bank gives a bank's bytes
 * by name, and Word reads one of its 16-bit entries. The last test builds the example project and
 * checks the layout of its panel and animation tables.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Scorpion.Colours;
using Xunit;
using static TestScene;

public class GraphicsTests
{
    /// <summary>
    /// Creates a PNG with an alpha channel, sets only the listed pixels and leaves the rest at
    /// their defaults, then reopens the saved bytes as a loaded image.
    /// </summary>
    static BigGustave.Png Png(int width, int height, params (int x, int y, BigGustave.Pixel colour)[] pixels)
    {
        var builder = BigGustave.PngBuilder.Create(width, height, true);
        foreach (var (x, y, colour) in pixels) { builder.SetPixel(colour, x, y); }
        return BigGustave.Png.Open(builder.Save());
    }

    /// <summary>
    /// Reads entry index big-endian and casts to short, so entries of 0x8000 and above come back
    /// negative; for example, 0x80 0x01 gives -32767.
    /// </summary>
    static int Word(byte[] bytes, int index) => (short)((bytes[index * 2] << 8) | bytes[index * 2 + 1]);

    [Fact]
    public void FixTilesTakeTheirColoursFromThePaletteAndAreShared()
    {
        Compiler_NeoGeo compiler = Build("");
        BigGustave.Png palette = compiler.ProjectPalette;
        // The fix requests look up pixel colours in this dictionary, built from the project
        // palette in BP8 mode.
        var pd = Functions_Drawing.GetPaletteDict(palette, GraphicModes.BP8, false);
        // (0,0) the transparent key colour, (1,0) colour 2 of palette line 1, (4,7) colour 5 of line 0
        BigGustave.Png png = Png(16, 8, (0, 0, palette.GetPixel(0, 0)), (1, 0, palette.GetPixel(2, 1)), (4, 7, palette.GetPixel(5, 0)),
            (12, 0, palette.GetPixel(3, 0)));

        int attribute = compiler.RequestFixPattern(png, pd, 0, 0, 2);
        // The top four bits of the attribute hold 3, and the low twelve bits index FixTiles.
        Assert.Equal(3 << 12, attribute & 0xF000);
        List<int> tile = compiler.FixTiles[attribute & 0xFFF];
        // Strips two pixels wide, x 4-5 first: (4,7) ends the first strip's rows; (0,0) and (1,0) start the third.
        Assert.Equal(new[] { 5, 0 }, tile.Skip(14).Take(2));
        Assert.Equal(new[] { 0, 2 }, tile.Skip(32).Take(2));
        // Asking again for the same image returns the same attribute instead of storing the tile
        // twice.
        Assert.Equal(attribute, compiler.RequestFixPattern(png, pd, 0, 0, 2));

        // Two columns of one tile each: the left one is the tile above, the range is found again.
        int range = compiler.RequestFixPatternDataTable(png, pd, 2);
        Assert.Equal(tile, compiler.FixTiles[range]);
        Assert.Equal(range + 2, compiler.FixTiles.Count);
        Assert.Equal(range, compiler.RequestFixPatternDataTable(png, pd, 2));
    }

    [Fact]
    public void SpritesAreSharedWithTheirFlips()
    {
        Compiler_NeoGeo compiler = Build("");
        // Draws a 3x5 block with values 1 to 7 in the top-left corner, so every flip of it differs
        // from the plain sprite; Sprite lists the 256 pixels row by row, 16 to a row.
        int Pixel(int x, int y) => x < 3 && y < 5 ? 1 + x + y : 0;
        List<int> Sprite(System.Func<int, int, int> pixel) => Enumerable.Range(0, 256).Select(i => pixel(i % 16, i / 16)).ToList();

        int plain = compiler.RequestSprite(Sprite(Pixel), 1);
        int count = compiler.SpriteTiles.Count;
        // Flipped copies return the plain tile with bit 0 set for a horizontal flip, bit 1 for a
        // vertical flip and both for the two together, and they add no tiles. With the second
        // argument 1, the plain result's high byte reads 0x100.
        Assert.Equal(plain | 1, compiler.RequestSprite(Sprite((x, y) => Pixel(15 - x, y)), 1));
        Assert.Equal(plain | 2, compiler.RequestSprite(Sprite((x, y) => Pixel(x, 15 - y)), 1));
        Assert.Equal(plain | 3, compiler.RequestSprite(Sprite((x, y) => Pixel(15 - x, 15 - y)), 1));
        Assert.Equal(count, compiler.SpriteTiles.Count);
        Assert.Equal(0x100, plain & 0xFF00);
    }

    [Fact]
    public void MapTilesBecomeAnimatedAndForegroundBlocks()
    {
        Compiler_NeoGeo compiler = Build("\"Maps\": [ { \"File\": \"assets/level1.tmx\" } ], \"Actors\": [ { \"ID\": \"hero\" } ]");

        // Blocks: empty, the animated tile, the palette-1 tile, it with a foreground, the actor tile, it with a foreground.
        byte[] map = Bank(compiler, "MP");
        Assert.Equal(new[] { 4, 3, 1, 2, 3, 4, 2, 1, 1, 2, 4, 5, 2, 2 }, Enumerable.Range(0, 14).Select(i => Word(map, i)));
        byte[] images = Bank(compiler, "BI");
        // BI holds two words per block, the tile and then the attribute, both read unsigned.
        int Tile(int block) => (ushort)Word(images, block * 2);
        int Attribute(int block) => (ushort)Word(images, block * 2 + 1);

        // For block 1, bits 2-3 of the attribute hold 4, the tile starts on a multiple of four,
        // and the four tiles from there all differ.
        Assert.Equal(4, Attribute(1) & 0x0C);
        Assert.Equal(0, Tile(1) % 4);
        Assert.Equal(4, compiler.SpriteTiles.Skip(Tile(1)).Take(4).Distinct().Count());

        // Blocks 2 and 3 start on equal tiles, but block 3's next tile differs from its first, and
        // block 3 has no animation bits.
        Assert.Equal(0x100, Attribute(2));
        Assert.Equal(0, Attribute(3) & 0x0C);
        Assert.Equal(compiler.SpriteTiles[Tile(2)], compiler.SpriteTiles[Tile(3)]);
        Assert.NotEqual(compiler.SpriteTiles[Tile(3)], compiler.SpriteTiles[Tile(3) + 1]);

        // BF marks blocks 2 and 3, and BA marks blocks 4 and 5.
        Assert.Equal(new[] { 0, 0, 1, 1, 0, 0 }, Enumerable.Range(0, 6).Select(i => Word(Bank(compiler, "BF"), i)));
        Assert.Equal(new[] { 0, 0, 0, 0, 1, 1 }, Enumerable.Range(0, 6).Select(i => Word(Bank(compiler, "BA"), i)));
    }

    [Fact]
    public void OnlyATrueForegroundPropertyMakesAForegroundLayer()
    {
        string level = System.IO.File.ReadAllText(System.IO.Path.Combine(ExampleFolder, "assets/level1.tmx"));
        string Blocks(string map)
        {
            // In the temporary folder, two levels above the project's folder.
            string file = System.Guid.NewGuid() + ".tmx";
            // The copy lives in the temporary folder, so its tileset reference is rewritten to the
            // example's tiles.tsx.
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), file), map.Replace("tiles.tsx", System.IO.Path.Combine(ExampleFolder, "assets/tiles.tsx")));
            Compiler_NeoGeo compiler = Build($"\"Maps\": [ {{ \"File\": \"../../{file}\" }} ]");
            // Joins the map bank, the block image bank and the sprite tile count, so any
            // difference shows up in one string comparison.
            return Hex(Bank(compiler, "MP")) + Hex(Bank(compiler, "BI")) + compiler.SpriteTiles.Count;
        }

        string background = Blocks(level.Replace("<property name=\"foreground\" type=\"bool\" value=\"true\"/>", ""));
        // Removing the property and setting it to false give the same output; only the value true
        // changes it.
        Assert.Equal(background, Blocks(level.Replace("value=\"true\"", "value=\"false\"")));
        Assert.NotEqual(background, Blocks(level));
    }

    [Fact]
    public void AnimationFramesTakeTheColoursOfTheirOwnPaletteLine()
    {
        // Line 1 holds line 0's colours 1 and 2 the other way round; the frame's top row uses both.
        var white = new BigGustave.Pixel(255, 255, 255);
        var black = new BigGustave.Pixel(0, 0, 0);
        string folder = System.IO.Directory.CreateTempSubdirectory().FullName, relative = "../../" + System.IO.Path.GetFileName(folder);
        var palette = BigGustave.PngBuilder.Create(16, 2, false).SetPixel(white, 1, 0).SetPixel(black, 2, 0).SetPixel(black, 1, 1).SetPixel(white, 2, 1);
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "palette.png"), palette.Save());
        var frame = BigGustave.PngBuilder.Create(16, 16, true);
        // The frame's top row is white in its left eight pixels and black in its right eight.
        for (int x = 0; x < 16; x++) { frame.SetPixel(x < 8 ? white : black, x, 0); }
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "frame.png"), frame.Save());

        Compiler_NeoGeo compiler = Build($"\"Palette\": {{ \"File\": \"{relative}/palette.png\" }}, \"Images\": [ {{ \"ID\": \"frame\", \"File\": \"{relative}/frame.png\" }} ], " +
            "\"Animations\": [ { \"ID\": \"walk\", \"Frames\": [ \"frame\" ], \"Palette\": 1 } ]");
        byte[] frames = Bank(compiler, "AF");
        // In AF, word 4 holds the frame's first sprite tile and word 5 its attribute, which is
        // 0x100 for palette 1.
        Assert.Equal(0x100, Word(frames, 5));
        Assert.Equal(Enumerable.Repeat(2, 8).Concat(Enumerable.Repeat(1, 8)), compiler.SpriteTiles[(ushort)Word(frames, 4)].Take(16).Select(i => i & 15));
    }

    [Fact]
    public void TheExampleFillsEveryGraphicsBank()
    {
        Open(System.IO.Path.Combine(CopyOfExample(), "game.json"));
        var compiler = new Compiler_NeoGeo(false, false);

        // Panels: 4x2 tiles, the font after the error font, the number font (its digits' tiles are
        // glyphs 36-45 of the font), 1 column, then 8 tiles; the second panel shares the fonts and
        // holds its two columns as one run of new tiles.
        byte[] panels = Bank(compiler, "PN");
        // 102 is 66 + 36, so the number font starts at glyph 36 of the font. The first panel's 8
        // tiles start at 130, so the second panel's 8 start at 138 and end FixTiles at 146.
        Assert.Equal(new[] { 4, 2, 66, 102, 1, 130 }, Enumerable.Range(0, 6).Select(i => Word(panels, i)));
        Assert.Equal(new[] { 4, 2, 66, 102, 2, 138 }, Enumerable.Range(13, 6).Select(i => Word(panels, i)));
        Assert.Equal(146, compiler.FixTiles.Count);

        Assert.Equal(new[] { 0 }, Enumerable.Range(0, 1).Select(i => Word(Bank(compiler, "AC"), i)));
        Assert.Equal(new[] { 0, 2, 8 }, Enumerable.Range(0, 3).Select(i => Word(Bank(compiler, "AN"), i)));

        // Frames: 4 sprites, subframe index, 2x2, then the sprites; the mirrored frame costs no new
        // tiles, only flips.
        byte[] frames = Bank(compiler, "AF");
        // Word reads the subframe entry as signed, so 0x8001 appears as -32767 and 0x8005 as
        // -32763.
        Assert.Equal(new[] { 4, -32767, 2, 2 }, Enumerable.Range(0, 4).Select(i => Word(frames, i)));
        Assert.Equal(new[] { 4, -32763, 2, 2 }, Enumerable.Range(12, 4).Select(i => Word(frames, i)));
        // A frame takes 12 words, a 4-word header and then two words per sprite, so the sprites
        // start at word 4 for the first frame and word 16 for the second.
        var tiles = Enumerable.Range(0, 4).Select(i => Word(frames, 4 + i * 2)).ToList();
        var mirrored = Enumerable.Range(0, 4).Select(i => Word(frames, 16 + i * 2)).ToList();
        Assert.Equal(tiles.OrderBy(t => t), mirrored.OrderBy(t => t));
        // Word 19 is the attribute of the mirrored frame's second sprite, which reuses the first
        // sprite's tile with bit 0 set.
        Assert.Equal(tiles[0], mirrored[1]);
        Assert.Equal(1, Word(frames, 17 + 2) & 1);
    }
}
