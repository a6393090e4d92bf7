/*
 * Reads a Tiled map file into its size, tilesets and tile layers, and refuses maps whose tiles are
 * not 16x16 or whose layers are not CSV. Load takes each tileset from the map or from its .tsx
 * file, keeping each tile's properties and animation frames. It then splits each layer into gids
 * with Tiled's flip bits masked off. Resolve later turns a gid into its tileset and local tile id,
 * which relies on Tilesets keeping the file's order, ascending by FirstGid.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Scorpion.Import.Tiled
{
    /// <summary>
    /// A tileset of a Tiled map: its image of 16x16 tiles, the tiles' properties and animations.
    /// </summary>
    public class TiledTileset
    {
        public int FirstGid;
        public BigGustave.Png Image;
        public Dictionary<int, TiledData> Tiles = new Dictionary<int, TiledData>();
        /// <summary>The frames (tile ids) of each animated tile.</summary>
        public Dictionary<int, List<int>> Animations = new Dictionary<int, List<int>>();
    }

    public class TiledLayer
    {
        public string Name;
        /// <summary>Set by a "foreground" property whose value is true: its tiles are drawn in front.</summary>
        public bool Foreground;
        public int[] Gids;
    }

    /// <summary>
    /// A Tiled .tmx map with CSV layers; tilesets embedded or in .tsx files.
    /// </summary>
    public class TiledMap
    {
        /// <summary>Tiled keeps its flip flags in the top bits of a gid.</summary>
        const uint GidMask = 0x1FFFFFFF;

        public int Width, Height;
        public List<TiledTileset> Tilesets = new List<TiledTileset>();
        public List<TiledLayer> Layers = new List<TiledLayer>();

        public static TiledMap Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new SimpleException($"Map not found: {path}");
            }
            XElement map = XDocument.Load(path).Root;
            if ((int)map.Attribute("tilewidth") != 16 || (int)map.Attribute("tileheight") != 16)
            {
                throw new SimpleException($"The tiles of {Path.GetFileName(path)} must be 16x16");
            }
            var tiled = new TiledMap { Width = (int)map.Attribute("width"), Height = (int)map.Attribute("height") };

            foreach (XElement reference in map.Elements("tileset"))
            {
                // The folder goes back to the map's folder for each tileset. An external tileset
                // switches it to the .tsx folder, because the image path inside that file is
                // relative to it.
                string folder = Path.GetDirectoryName(path);
                XElement tileset = reference;
                if (reference.Attribute("source") != null)
                {
                    string source = Path.Combine(folder, (string)reference.Attribute("source"));
                    tileset = XDocument.Load(source).Root;
                    folder = Path.GetDirectoryName(source);
                }
                // FirstGid is read from the map's reference, because an external .tsx file holds
                // no firstgid of its own.
                var set = new TiledTileset
                {
                    FirstGid = (int)reference.Attribute("firstgid"),
                    Image = BigGustave.Png.Open(File.ReadAllBytes(Path.Combine(folder, (string)tileset.Element("image").Attribute("source"))))
                };
                foreach (XElement tile in tileset.Elements("tile"))
                {
                    int id = (int)tile.Attribute("id");
                    // Only tiles that have a tile element get an entry, keyed by local id, so
                    // other tiles have no entry in Tiles.
                    set.Tiles[id] = new TiledData { Properties = Properties(tile) };
                    XElement animation = tile.Element("animation");
                    if (animation != null)
                    {
                        // Frames keep Tiled's order, and only their tile ids are kept.
                        set.Animations[id] = animation.Elements("frame").Select(f => (int)f.Attribute("tileid")).ToList();
                    }
                }
                tiled.Tilesets.Add(set);
            }

            // Only direct layer children are read, so object groups, image layers and layers
            // nested inside groups are left out.
            foreach (XElement layer in map.Elements("layer"))
            {
                XElement data = layer.Element("data");
                // Layer data with no encoding attribute (Tiled's XML form) gives null here and is
                // refused, as base64 is.
                if ((string)data.Attribute("encoding") != "csv")
                {
                    throw new SimpleException($"The layers of {Path.GetFileName(path)} must be saved as CSV");
                }
                // Gids run row by row, and Trim drops the CSV's line breaks. They are parsed as
                // uint because a flipped tile sets the top bit: 0x80000005 masks to 5, so flips
                // are lost.
                tiled.Layers.Add(new TiledLayer
                {
                    Name = (string)layer.Attribute("name"),
                    Foreground = string.Equals(Properties(layer).GetValueOrDefault("foreground"), "true", System.StringComparison.OrdinalIgnoreCase),
                    Gids = data.Value.Split(',').Select(g => (int)(uint.Parse(g.Trim()) & GidMask)).ToArray()
                });
            }
            return tiled;
        }

        static Dictionary<string, string> Properties(XElement element)
        {
            // Names are lowercased, so two properties that differ only in case make ToDictionary
            // throw. A multi-line value has no value attribute and is taken from the element text.
            // An element with no properties gives an empty dictionary.
            return element.Element("properties")?.Elements("property")
                .ToDictionary(p => ((string)p.Attribute("name")).ToLowerInvariant(), p => (string)p.Attribute("value") ?? p.Value)
                ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// The tileset of a gid and the tile's id in it.
        /// </summary>
        public (TiledTileset tileset, int id) Resolve(int gid)
        {
            // Picks the last tileset that starts at or below the gid. With FirstGids 1 and 65, gid
            // 70 gives the second tileset and id 5, and gid 64 gives the first and id 63. Gid 0,
            // an empty cell, matches none when every FirstGid is 1 or more, and Last then throws,
            // so callers must skip it.
            TiledTileset tileset = Tilesets.Last(t => t.FirstGid <= gid);
            return (tileset, gid - tileset.FirstGid);
        }
    }
}
