using System.Collections.Generic;

namespace Scorpion.Import.Tiled
{
    /// <summary>
    /// The custom properties Tiled gives a tile.
    /// </summary>
    public class TiledData
    {
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public string Get(string name) => Properties.TryGetValue(name, out string value) ? value : null;

        /// <summary>The palette line the tile asks for.</summary>
        public int? Palette => int.TryParse(Get("palette"), out int line) ? line : null;
    }
}
