using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Assets.Scripts.Entities.Project;
using Assets.Scripts.Export;
using Scorpion.Data;

namespace Assets.Scripts.Compiler
{
    /// <summary>
    /// The parts of a 68000 build: the program image, its banks and the project's data.
    /// </summary>
    public abstract partial class Compiler_MegaNeo : Compiler_Base
    {
        /// <summary>Where PostFixROM writes its seven bank addresses in the program image.</summary>
        const int PostFixTableOffset = 0x200;
        /// <summary>Where the runtime reads how much RAM to allocate for itself.</summary>
        const int AllocmemOffset = 0x21C;

        public Cartridge Cartridge = new Cartridge();
        public BigGustave.Png ErrorFont;
        public BigGustave.Png ProjectPalette;
        public List<byte> SoundBytes = new List<byte>();
        public List<GameSound> Sound;
        protected ProjectData Project;
        internal List<MapBlock> Blocks = new List<MapBlock>();
        /// <summary>Each map's size and block indices, as GameBlock found them.</summary>
        internal List<(int width, int height, int[] blocks)> MapBlocks = new List<(int, int, int[])>();
        int romBase;

        /// <summary>How many bytes one entry of a table of bank addresses takes.</summary>
        internal abstract int NameTableLookupSizeBytes { get; }

        protected Compiler_MegaNeo(bool debugMode) : base(debugMode)
        {
            Project = Manager.Instance.ProjectBase.Data;
            if (Project.Palette == null)
            {
                throw new SimpleException("The project has no palette");
            }
            ProjectPalette = Project.Palette.AsPNG;
            ErrorFont = BigGustave.Png.Open(ResourceManager.Instance.errorFont.bytes);
            Sound = Manager.Instance.SoundDictionary.Values.ToList();
            Directory.CreateDirectory(SaveData.ProjectOutputPath);
        }

        /// <summary>Writes a big-endian word at the offset.</summary>
        internal void PatchRom_W(List<byte> rom, short value, int offset)
        {
            ((BlitzTool.BlitzWord)value).ToByteArray(rom, offset);
        }

        /// <summary>Writes a big-endian long at the offset.</summary>
        internal void PatchRom_L(List<byte> rom, int value, int offset)
        {
            ((BlitzTool.BlitzLong)value).ToByteArray(rom, offset);
        }

        internal void SetFakeAllocmem(List<byte> rom, int size)
        {
            PatchRom_L(rom, size, AllocmemOffset);
        }

        /// <summary>
        /// "PH": variable RAM size in bytes (long), the codeblock count (word) and each codeblock's
        /// offset in the code bank (long). "LT": the lookup tables' values. "PA": the palette, 16
        /// colours a line, in the Neo Geo's colour words.
        /// </summary>
        internal void AddProjectHeader(Compilers compiler, CrunchMode crunchMode)
        {
            var header = new List<byte>();
            Functions_ByteSerialization.AddLong(header, VariableWords * 2);
            Functions_ByteSerialization.AddWord(header, CodeblockOffsets.Count);
            CodeblockOffsets.ForEach(offset => Functions_ByteSerialization.AddLong(header, offset));
            Cartridge.AddBank("PH", 0, header.ToArray(), crunchMode, "Project header");
            Cartridge.AddBank("LT", 0, LookupTableBytes.ToArray(), crunchMode, "Lookup tables");

            if (compiler == Compilers.neogeo)
            {
                var palette = new List<byte>();
                for (int y = 0; y < ProjectPalette.Height; y++)
                    for (int x = 0; x < 16; x++)
                    {
                        BigGustave.Pixel p = x < ProjectPalette.Width ? ProjectPalette.GetPixel(x, y) : new BigGustave.Pixel(0, 0, 0);
                        Functions_ByteSerialization.AddWord(palette, NeoGeoColour(p.R, p.G, p.B));
                    }
                Cartridge.AddBank("PA", 0, palette.ToArray(), crunchMode, "Palette");
            }
        }

        /// <summary>
        /// 5 bits a channel: the lowest bits of red, green and blue in bits 14-12, the upper four in
        /// bits 11-8, 7-4 and 3-0; bit 15 (dark) stays clear.
        /// </summary>
        internal static int NeoGeoColour(byte r, byte g, byte b)
        {
            int r5 = r >> 3, g5 = g >> 3, b5 = b >> 3;
            return ((r5 & 1) << 14) | ((g5 & 1) << 13) | ((b5 & 1) << 12) | ((r5 >> 1) << 8) | ((g5 >> 1) << 4) | (b5 >> 1);
        }

        /// <summary>
        /// "BF": per block the "flags" properties of its tiles OR-ed (word). "BA": per block the
        /// index + 1 of the actor its tiles name with an "actor" property, 0 for none (word).
        /// </summary>
        internal (CartridgeBank blockFlags, CartridgeBank blockActorFlags) AddMiscData()
        {
            var flags = new List<byte>();
            var actors = new List<byte>();
            foreach (MapBlock block in Blocks)
            {
                var tiles = block.Tiles.Where(t => t != null).ToList();
                Functions_ByteSerialization.AddWord(flags, tiles.Aggregate(0, (all, t) => all | (int.TryParse(t.Get("flags"), out int f) ? f : 0)));
                string actor = tiles.Select(t => t.Get("actor")).FirstOrDefault(a => a != null);
                Functions_ByteSerialization.AddWord(actors, Project.Actors.FindIndex(a => a.ID == actor) + 1);
            }
            return (Cartridge.AddBank("BF", 0, flags.ToArray(), CrunchMode.NoCrunch, "Block flags"),
                Cartridge.AddBank("BA", 0, actors.ToArray(), CrunchMode.NoCrunch, "Block actors"));
        }

        /// <summary>
        /// Appends every bank, word aligned, then the bank directory: per bank its name in four
        /// bytes and its address, ending with four zero bytes. The directory's address is written at
        /// pointerOffset.
        /// </summary>
        internal void PatchCartridgeToROM(List<byte> rom, int baseAddress, int pointerOffset)
        {
            romBase = baseAddress;
            foreach (CartridgeBank bank in Cartridge.Banks)
            {
                if (rom.Count % 2 != 0) { rom.Add(0); }
                bank.Address = baseAddress + rom.Count;
                rom.AddRange(bank.Bytes);
            }
            if (rom.Count % 2 != 0) { rom.Add(0); }

            int directory = baseAddress + rom.Count;
            foreach (CartridgeBank bank in Cartridge.Banks)
            {
                rom.AddRange(Encoding.ASCII.GetBytes(bank.Name.PadRight(4, '\0').Substring(0, 4)));
                var address = new List<byte>();
                Functions_ByteSerialization.AddLong(address, bank.Address);
                rom.AddRange(address.Skip(4 - NameTableLookupSizeBytes));
            }
            rom.AddRange(new byte[4]);
            PatchRom_L(rom, directory, pointerOffset);
        }

        /// <summary>
        /// Adds the code bank's address to each long the script commands hold as an offset in it.
        /// </summary>
        internal void PatchRedirects(List<byte> rom)
        {
            CartridgeBank code = Cartridge.Banks.First(b => b.Name == CodeBankName);
            foreach (int redirect in Redirects)
            {
                int offset = code.Address - romBase + redirect;
                var value = new BlitzTool.BlitzLong();
                value.FromByteArray(rom, offset);
                PatchRom_L(rom, value + code.Address, offset);
            }
        }

        /// <summary>
        /// Writes the address of each bank the runtime reads directly, 0 for none, in this order.
        /// </summary>
        internal void PostFixROM(List<byte> rom, CartridgeBank blockImages, CartridgeBank unused, CartridgeBank animationFrames, CartridgeBank actors, CartridgeBank animations, CartridgeBank blockFlags, CartridgeBank blockActorFlags)
        {
            CartridgeBank[] banks = { blockImages, unused, animationFrames, actors, animations, blockFlags, blockActorFlags };
            for (int i = 0; i < banks.Length; i++)
            {
                PatchRom_L(rom, banks[i]?.Address ?? 0, PostFixTableOffset + i * 4);
            }
        }

        /// <summary>
        /// Writes the build log and, for a debug build, the debug database.
        /// </summary>
        internal void Finished()
        {
            var log = new StringBuilder();
            log.AppendLine($"{SaveData.ProjectName} for {Manager.Instance.ProjectBase.Data.TargetPlatform}{(DebugMode ? " (debug)" : "")}");
            log.AppendLine("Banks:");
            foreach (CartridgeBank bank in Cartridge.Banks)
            {
                log.AppendLine($"  {bank.Name,-4} 0x{bank.Address:x6} {bank.Bytes.Length,8} bytes  {bank.Description}");
            }
            log.AppendLine("Files:");
            foreach (string file in Directory.GetFiles(SaveData.ProjectOutputPath).OrderBy(f => f))
            {
                log.AppendLine($"  {Path.GetFileName(file),-20} {new FileInfo(file).Length,8} bytes");
            }
            File.WriteAllText(SaveData.BuildLogPath, log.ToString());

            if (DebugMode)
            {
                File.WriteAllText(SaveData.DebugLogPath, JsonSerializer.Serialize(DebugInfo, ProjectBase.JsonOptions));
            }
        }
    }
}
