using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities.Project;
using Scorpion.Colours;
using Scorpion.Data;
using Scorpion.Import.Tiled;

namespace Assets.Scripts.Export
{
    /// <summary>
    /// One unique stack of map tiles, drawn as one 16x16 sprite (two for a foreground block).
    /// </summary>
    public class MapBlock
    {
        public int Sprite;
        public List<TiledData> Tiles = new List<TiledData>();
    }
}

namespace Assets.Scripts.Export.GameBlock
{
    public class GameBlock
    {
        /// <summary>
        /// Turns every unique stack of tiles in the maps into a block; block 0 is the empty one.
        /// A tile animated with 4 or 8 frames makes an auto-animated block whose frames follow each
        /// other (aligned to the frame count when alignAnimations is set); tiles of foreground
        /// layers give the block its foreground sprite.
        /// </summary>
        public static void ExportAll(Compiler_NeoGeo compiler, bool alignAnimations)
        {
            PaletteDictionary basePalette = Functions_Drawing.GetPaletteDict(compiler.ProjectPalette, GraphicModes.BP8, false);
            PaletteDictionary[] lines = Enumerable.Range(0, compiler.ProjectPalette.Height).Select(line => new PaletteDictionary(compiler.ProjectPalette, false, line)).ToArray();
            var keys = new Dictionary<string, int> { [""] = 0 };
            compiler.Blocks.Add(new MapBlock());

            foreach (ProjectAsset map in Manager.Instance.ProjectBase.Data.Maps)
            {
                TiledMap tiled = TiledMap.Load(map.FullPath);
                var indices = new int[tiled.Width * tiled.Height];
                for (int i = 0; i < indices.Length; i++)
                {
                    var stack = tiled.Layers.Where(l => l.Gids[i] != 0).OrderBy(l => l.Foreground).Select(l => (gid: l.Gids[i], l.Foreground)).ToList();
                    string key = string.Join(",", stack.Select(t => t.Foreground ? "f" + t.gid : t.gid.ToString()));
                    if (!keys.TryGetValue(key, out indices[i]))
                    {
                        indices[i] = keys[key] = compiler.Blocks.Count;
                        compiler.Blocks.Add(CreateBlock(compiler, tiled, stack.Select(t => t.gid).ToList(), stack.Count(t => t.Foreground), basePalette, lines, alignAnimations));
                    }
                }
                compiler.MapBlocks.Add((tiled.Width, tiled.Height, indices));
            }
        }

        static MapBlock CreateBlock(Compiler_NeoGeo compiler, TiledMap tiled, List<int> gids, int foregroundCount, PaletteDictionary basePalette, PaletteDictionary[] lines, bool alignAnimations)
        {
            var resolved = gids.Select(tiled.Resolve).ToList();
            var block = new MapBlock { Tiles = resolved.Select(t => t.tileset.Tiles.TryGetValue(t.id, out TiledData data) ? data : null).ToList() };
            List<BigGustave.Png> pngs = resolved.Select(t => t.tileset.Image).ToList();
            List<int> tiles = resolved.Select(t => t.id).ToList();

            int animated = resolved.FindIndex(t => t.tileset.Animations.TryGetValue(t.id, out List<int> frames) && (frames.Count == 4 || frames.Count == 8));
            if (animated == -1)
            {
                block.Sprite = compiler.RequestTileSprite(basePalette, lines, pngs, tiles, block.Tiles, 0, foregroundCount);
                return block;
            }

            List<int> animation = resolved[animated].tileset.Animations[resolved[animated].id];
            if (alignAnimations)
            {
                compiler.AlignSprites(animation.Count);
            }
            for (int frame = 0; frame < animation.Count; frame++)
            {
                tiles[animated] = animation[frame];
                int sprite = compiler.RequestTileSprite(basePalette, lines, pngs, tiles, block.Tiles, animation.Count, 0);
                block.Sprite = frame == 0 ? sprite : block.Sprite;
            }
            return block;
        }
    }
}

namespace Assets.Scripts.Export.GameImage
{
    public class GameImage
    {
        /// <summary>
        /// "BI": per block its sprite as a long (tile word, then attribute word).
        /// </summary>
        public static CartridgeBank ExportAll(Compiler_NeoGeo compiler, bool longEntries)
        {
            var bytes = new List<byte>();
            foreach (MapBlock block in compiler.Blocks)
            {
                Functions_ByteSerialization.AddLong(bytes, block.Sprite);
            }
            return compiler.Cartridge.AddBank("BI", 0, bytes.ToArray(), CrunchMode.NoCrunch, "Block images");
        }
    }
}

namespace Assets.Scripts.Export.GameMap
{
    public class GameMap<T> where T : Compiler_MegaNeo
    {
        /// <summary>
        /// "MP": per map its width and height in blocks (words), then its block indices (words),
        /// row by row.
        /// </summary>
        public static void ExportAll(T compiler)
        {
            var bytes = new List<byte>();
            foreach (var (width, height, blocks) in compiler.MapBlocks)
            {
                Functions_ByteSerialization.AddWord(bytes, width);
                Functions_ByteSerialization.AddWord(bytes, height);
                foreach (int block in blocks)
                {
                    Functions_ByteSerialization.AddWord(bytes, block);
                }
            }
            compiler.Cartridge.AddBank("MP", 0, bytes.ToArray(), CrunchMode.NoCrunch, "Maps");
        }
    }
}

namespace Assets.Scripts.Export.GamePanel
{
    public class GamePanel<T> where T : Compiler_MegaNeo
    {
        /// <summary>
        /// "PN": per panel its width and height in fix tiles, the first fix tile of its font and of
        /// its number font, its column count (words); then one fix attribute word per tile, row by
        /// row, or with several columns the first tile of its data table (word), whose tiles run
        /// column by column, each row by row.
        /// </summary>
        public static void ExportAll(T compiler)
        {
            var neoGeo = compiler as Compiler_NeoGeo;
            PaletteDictionary palette = Functions_Drawing.GetPaletteDict(compiler.ProjectPalette, GraphicModes.BP8, false);
            var bytes = new List<byte>();
            foreach (ProjectPanel panel in Manager.Instance.ProjectBase.Data.Panels)
            {
                BigGustave.Png background = panel.Background.AsPNG;
                int columns = System.Math.Max(1, panel.Columns);
                Functions_ByteSerialization.AddWord(bytes, background.Width / 8);
                Functions_ByteSerialization.AddWord(bytes, background.Height / 8);
                Functions_ByteSerialization.AddWord(bytes, neoGeo.RequestFont(panel.Font, palette));
                Functions_ByteSerialization.AddWord(bytes, neoGeo.RequestNumberFont(panel.NumberFont, palette));
                Functions_ByteSerialization.AddWord(bytes, columns);
                if (columns > 1)
                {
                    Functions_ByteSerialization.AddWord(bytes, neoGeo.RequestFixPatternDataTable(background, palette, columns));
                    continue;
                }
                for (int y = 0; y < background.Height; y += 8)
                    for (int x = 0; x < background.Width; x += 8)
                    {
                        Functions_ByteSerialization.AddWord(bytes, neoGeo.RequestFixPattern(background, palette, x, y, panel.PaletteLine));
                    }
            }
            compiler.Cartridge.AddBank("PN", 0, bytes.ToArray(), CrunchMode.NoCrunch, "Panels");
        }
    }
}
