/*
 * Builds a Neo Geo cartridge or CD image from the project, with the constructor running the whole
 * pipeline. It patches a template program ROM and compiles code. It exports panels, blocks,
 * images, actors, maps and animations, and these exporters call back into RequestFont,
 * RequestFixPattern and the RequestSprite family to fill the shared FixTiles and SpriteTiles
 * caches. It then encodes sounds into ADPCM_Collection's VROM and writes the program, fix, sprite,
 * Z80 and sound ROMs. Every PushRom attaches its file to the data area most recently opened by
 * DefineDataArea, so each DefineDataArea must come before that area's pushes. For cartridges the
 * collected data areas are written out as a software list XML; for CD, disc images are built with
 * external tools instead.
 */
using Assets.Scripts.ScorpionImage;
using Scorpion.Import.Tiled;
using Assets.Scripts.Export;
using Assets.Scripts.Export.GameBlock;
using Assets.Scripts.Export.GameImage;
using Assets.Scripts.Export.GameMap;
using Assets.Scripts.Export.GamePanel;
using Assets.Scripts.StringHelpers;
using Assets.Scripts.XML.MameNeoGeo;
using Scorpion;
using Scorpion.Colours;
using Scorpion.Data;
using Scorpion.Entities;
using BlitzTool;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

namespace Assets.Scripts.Compiler
{    
    public class Compiler_NeoGeo : Compiler_MegaNeo
    {
        // Lookup table for sprite flips, how far to move i to get the corresponding flipped pixel
        // ie. pixel 0 is index 15; 15 + -15 = 0, pixel 15 is index 0; 0 + 15 = 15, etc.
        public static int[] xFlipTable = new int[16]
        {
            15, 13, 11, 9, 7, 5, 3, 1, // 15 - 0
            -1, -3, -5, -7, -9, -11, -13, -15 // 1 - 15
        };

        /// <summary>
        /// Fix-layer tile cache: each tile is 64 pixel indices in the order GetFixPattern reads
        /// them, and the constructor packs each consecutive pair into one byte.
        /// </summary>
        internal List<List<int>> FixTiles = Functions_MegaDrive.CreatePatternList(64, true);
        /// <summary>
        /// Sprite tile cache: each entry is 256 pixel indices for a 16x16 tile in row-major order,
        /// or null for a padding slot that RequestSprite may fill later or that is exported blank.
        /// </summary>
        internal List<List<int>> SpriteTiles = Functions_MegaDrive.CreatePatternList(256, false);

        /// <summary>
        /// Collects encoded ADPCM sample data into one VROM image plus a table of where each sample
        /// sits, in 256-byte blocks.
        /// </summary>
        public class ADPCM_Collection
        {
            public List<byte> VROM = new List<byte>();
            public List<LookupTableData> LookupTable = new List<LookupTableData>();

            // 0x00: number of ym2610 table entries
            // per element:
            // 0x00-0x01: sample start
            // 0x02-0x03: sample end
            public void ExportLookupTable(List<byte> bytes)
            {
                // The count is stored in a single byte, so only the low eight bits of the count
                // are written; each Start and End then follows low byte first.
                bytes.Add((byte)LookupTable.Count);
                foreach (LookupTableData lup in LookupTable)
                {
                    bytes.Add((byte)lup.Start);
                    bytes.Add((byte)(lup.Start >> 8));
                    bytes.Add((byte)(lup.End));
                    bytes.Add((byte)(lup.End >> 8));
                }
            }

            /// <summary>
            /// Writes the raw WAV bytes to a temp file, runs the external encoder chosen by adpcmb,
            /// and appends the result to VROM. It adds one lookup entry, or two when adpcmb is set.
            /// </summary>
            public void RequestSample(bool adpcmb, string id, List<byte> bytes, long hz)
            {
                // save wav bytes
                string path = Application.temporaryCachePath + "/" + id + ".wav";
                File.WriteAllBytes(path, bytes.ToArray());

                if (adpcmb)
                {
                    // The encoder output replaces the caller's list reference here, so the
                    // caller's own list keeps the unencoded WAV bytes.
                    bytes = Functions.ConvertFileToBytes("plugins/adpcm/ADPCMb_Encode.exe", "-e \"" + path +"\"", id);
                }
                else
                {
                    bytes = Functions.ConvertFileToBytes("plugins/adpcm/adpcma_32.exe", "\"" + path + "\"", id);
                }

                // align rom sample to 256 bytes
                while (bytes.Count() % 256 != 0) { bytes.Add(0x80); }

                if (!adpcmb)
                {
                    int count = bytes.Count;
                    // Size is checked after padding; a sample of exactly 1048576 bytes is still
                    // accepted.
                    if(count > 1048576)
                    {
                        throw new SimpleException("ADPCM-A samples must be less than 1mb when encoded, check " + id);
                    }

                    // ensure that samples don't cross the 1mb boundary
                    while ((VROM.Count >> 20) != ((VROM.Count + count - 1) >> 20))
                    {
                        VROM.Add(0);
                    }
                }

                // VROM only ever grows by 256-byte padded samples or pads up to a 1 MB boundary,
                // so its length stays a multiple of 256 and this division is exact.
                LookupTableData lup = new LookupTableData { Start = VROM.Count / 256 };
                LookupTable.Add(lup);
                VROM.AddRange(bytes);
                // End is the index of the last 256-byte block; a single 256-byte sample at block 4
                // gives Start 4, End 4.
                lup.End = (VROM.Count / 256) - 1;

                if (adpcmb)
                {
                    // A second entry for ADPCM-B samples carries playback rate and fadeout instead
                    // of addresses. Example: a 22050 Hz clip gives 22050 * 65535 / 55555 = 26011.
                    lup = new LookupTableData
                    {
                        // 65535 ticks/s, sample rate / base sample rate
                        Start = (int)(hz * 65535 / 55555),
                        // fadeout after 30 seconds
                        End = 65488
                    };
                    LookupTable.Add(lup);
                }
            }
            public class LookupTableData
            {
                public int Start;
                public int End;
            }
        }
        public ADPCM_Collection ADPCM = new ADPCM_Collection();

        private Assets.Scripts.XML.MameNeoGeo.NeoGeoXML xml;

        private int ErrorFontId;

        private int dataAreaSize;

        /// <summary>
        /// Next value handed out by RequestSubframeIndex; ranges start at the lowest short plus one
        /// and count upward.
        /// </summary>
        private short subframeIndex = -32767;

        public Compiler_NeoGeo(bool debugMode, bool isCD) : base(debugMode)
        {
            ErrorFontId = RequestFont(ErrorFont, Functions_Drawing.GetPaletteDict(ProjectPalette, GraphicModes.BP8, false));
            // The error font has to land at fix tile 2. RequestFont falls back to ErrorFontId, and
            // RequestNumberFont falls back to 16 tiles into the same range.
            if (ErrorFontId != 2) { throw new SimpleException("Font error"); }

            NeoGeoSoftware software = new NeoGeoSoftware
            {
                name = SaveData.ProjectNameSafe,
                description = Properties.Get("description", "Scorpion Engine game for NeoGeo"),
                year = SaveData.CopyrightYear,
                publisher = SaveData.Publisher,
                sharedfeats = new List<NeoGeoSharedFeat>()
                {
                    new NeoGeoSharedFeat { name="release", value="MVS,AES" },
                    new NeoGeoSharedFeat { name="compatibility", value="MVS,AES" }
                }
            };

            NeoGeoPart part = new NeoGeoPart
            {
                name = "cart",
                @interface = "neo_cart"
            };
            software.parts.Add(part);

            xml = new NeoGeoXML();
            xml.software.Add(software);

            List<byte> programBytes = new List<byte>(Singleton<ResourceManager>.Instance.neogeorom.bytes);

            // set game NGH before we do anything else
            DefineDataArea("maincpu", 16, "big");
            // The NGH property is parsed as hex, so the default "5345" becomes 0x5345 before being
            // patched in as a word.
            PatchRom_W(programBytes, Convert.ToInt16(Properties.Get("neogeo_ngh_hex", "5345"), 16), 0x108);

            // HACK: allocmem $234 + 16 bytes to account for the added joy ports
            SetFakeAllocmem(programBytes, 0x234 + 0x10);

            PrecompileCode(Compilers.neogeo);
            CompileCode(CrunchMode.NoCrunch);

            GamePanel<Compiler_MegaNeo>.ExportAll(this);
            GameBlock.ExportAll(this, true);
            CartridgeBank blockImages = GameImage.ExportAll(this, true);
            CartridgeBank actors = Scorpion.Export.GameActor.ExportAll(this, null);
            GameMap<Compiler_NeoGeo>.ExportAll(this);
            CartridgeBank animations = Scorpion.Export.GameAnimation.ExportAll(this, null);
            CartridgeBank animationFrames = Scorpion.Export.GameAnimationFrame.ExportAll(this, null);
            
            // Add sound header
            BlitzTool.Scorpion_Project_Sound scorpion_project_sound = new BlitzTool.Scorpion_Project_Sound();
            SoundBytes.AddRange(Functions.GetBytes(scorpion_project_sound, 0x1C));

            foreach (GameSound sound in Sound)
            {
                if (sound.Clip == null) { continue; }
                // Channel records the index of this sound's first lookup entry. A music sound
                // takes two entries, so the next sound's index skips one.
                sound.Channel = ADPCM.LookupTable.Count;
                List<byte> bytes = new List<byte>();

                SoundBytes.AddRange(sound.ConvertToBytes(bytes, Compilers.neogeo, MDSoundDrivers.MDSDRV));
                // The list passed to ConvertToBytes is then handed on as the sample data. IsMusic
                // chooses ADPCM-B encoding over ADPCM-A.
                ADPCM.RequestSample(sound.IsMusic, sound.ID, bytes, sound.Clip.frequency);
            }
            Cartridge.AddBank("PS", 0, SoundBytes.ToArray(), CrunchMode.NoCrunch, "Project sound");

            AddProjectHeader(Compilers.neogeo, CrunchMode.NoCrunch);
            var (blockFlags, blockActorFlags) = AddMiscData();

            PatchCartridgeToROM(programBytes, 0, 0x17E);
            PatchRedirects(programBytes);

            PostFixROM(programBytes, blockImages, null, animationFrames, actors, animations, blockFlags, blockActorFlags);

            // This runs after PostFixROM and before any alignment padding, so the long written at
            // 0x10a is the program length at that point.
            PatchRom_L(programBytes, programBytes.Count, 0x10a);

            if(isCD)
            {
                // swap words around (CD configuration)
                for(int i = 0; i < 4; i++)
                {
                    byte b = programBytes[i + 0x64];
                    programBytes[i + 0x64] = programBytes[i + 0x64 + 4];
                    programBytes[i + 0x64 + 4] = b;
                }
                // In the CD build the bytes are not word-swapped and no alignment is applied,
                // since PushRom gets alignment 0.
                programBytes[0x106 + 1] = 0x02;

                PushRom("SCORPION.PRG", 0, "load16_word_swap", programBytes, 0);
            }
            else
            {
                // Swaps every byte pair in place, to match the "load16_word_swap" flag given to
                // PushRom.
                SwapWords(programBytes);
                PushRom("scorpion.p1", 0, "load16_word_swap", programBytes, 0x200);
            }

            // Any tile count from 0x1000 upward aborts the build, so the fix ROM holds at most
            // 0xFFF tiles.
            if(FixTiles.Count >= 0x1000)
            {
                throw new SimpleException("Fix tiles limit exceeded");
            }

            List<byte> fixTileBytes = new List<byte>();
            foreach (List<int> Tile in FixTiles) 
            { 
                // Each byte holds two adjacent pixels, with the first index in the low nibble and
                // the second in the high nibble. The variable named palette is simply the second
                // pixel shifted up.
                for (int i = 0; i < (Tile.Count - 1); i += 2) 
                { 
                    int value = Tile[i];
                    int palette = Tile[i + 1] << 4;

                    fixTileBytes.Add((byte)(palette | value));
                } 
            }
            DefineDataArea("fixed");
            if (isCD) { PushRom("SCORPION.FIX", 0, null, fixTileBytes, 0); }
            else { PushRom("scorpion.s1", 0, null, fixTileBytes, 0x80); }

            List<byte>[] spriteTileBytes = new List<byte>[2];
            spriteTileBytes[0] = new List<byte>();
            spriteTileBytes[1] = new List<byte>();

            foreach (List<int> tile in SpriteTiles) 
            { 
                // A null padding tile is written blank, as 64 bytes of 0 into c1 and 64 into
                // c2.
                if(tile == null)
                {
                    for(int j = 0; j < 64; j++)
                    {
                        spriteTileBytes[0].Add(0);
                        spriteTileBytes[1].Add(0);
                    }
                }
                else
                {
                    // quads, lower8/upper8 * top8/top16
                    for (int per = 0; per < 4; per++)
                    {
                        // Quads are emitted in the order right-top, right-bottom, left-top,
                        // left-bottom, since per 0 and 1 use x offset 8 and per 1 and 3 use y
                        // offset 8.
                        int xoffset = (per < 2) ? 8 : 0;
                        int yoffset = ((per % 2) == 1) ? 8 : 0;

                        // 8 rows, also redone for sprite per quad above (16 each = 32)
                        for (int y = 0; y < 8; y++)
                        {
                            for (int plane = 0; plane < 4; plane++)
                            {
                                int xor = (1 << plane);
                                byte b = 0x00;

                                for (int x = 0; x < 8; x++)
                                {
                                    // Bit x of the byte takes plane bit `plane` of pixel x, so the
                                    // leftmost pixel of the row lands in bit 0. Only bits 0 to 3
                                    // of each index ever reach the ROM.
                                    if ((tile[xoffset + x + ((yoffset + y) * 16)] & xor) == xor) { b |= (byte)(1 << x); }
                                }
                                // Planes 0 and 1 go to the c1 list and planes 2 and 3 to c2, so
                                // each list gets 2 bytes per row: 8 rows × 4 quads × 2 = 64 bytes
                                // per tile, the same as a blank padding tile.
                                spriteTileBytes[plane >> 1].Add(b);
                            }
                        }
                    }
                }
            }
            DefineDataArea("sprites");
            if (isCD)
            {
                List<byte> cdBytes = new List<byte>();
                // c1.low
                for (int i = 0; i < spriteTileBytes[0].Count; i += 2)
                {
                    // Both lists hold 64 bytes per tile, so they are always the same even length.
                    // Each step writes a swapped byte pair from c1 and then a swapped pair from
                    // c2.
                    cdBytes.Add(spriteTileBytes[0][i + 1]);
                    cdBytes.Add(spriteTileBytes[0][i]);
                    cdBytes.Add(spriteTileBytes[1][i + 1]);
                    cdBytes.Add(spriteTileBytes[1][i]);
                }

                PushRom("SCORPION.SPR", 0, "load16_byte", cdBytes, 0);
            }
            else
            {
                for (int i = 0; i < 2; i++)
                {
                    PushRom($"scorpion.c{i + 1}", i, "load16_byte", spriteTileBytes[i], 0x80);
                }
            }

            string z80 = "mzs_driver.m1";
            List<byte> Z80_Bytes = File.ReadAllBytes(Application.streamingAssetsPath + "/plugins/mzs/" + z80).ToList();
            DefineDataArea("audiocpu");
            // Three bytes are appended right after the driver image and before the sample lookup
            // table.
            Z80_Bytes.Add(3);
            Z80_Bytes.Add(0);
            Z80_Bytes.Add(0);
            ADPCM.ExportLookupTable(Z80_Bytes);

            if (isCD)
            {
                PushRom("SCORPION.Z80", 0, null, Z80_Bytes, 0);
            }
            else
            {
                PushRom(z80, 0, null, Z80_Bytes, 0x100);
            }
            DefineDataArea("ymsnd");
            if (isCD)
            {
                PushRom("SCORPION.PCM", 0, null, ADPCM.VROM, 0);
            }
            else
            {
                PushRom("scorpion.v1", 0, null, ADPCM.VROM, 0x100);
            }

            if (isCD)
            {
                StringBuilder program = new StringBuilder();
                program.Append("SCORPION.FIX,0,0\r\n");
                program.Append("SCORPION.Z80,0,0\r\n");
                program.Append("SCORPION.PCM,0,0\r\n");
                program.Append("SCORPION.SPR,0,0\r\n");
                program.Append("SCORPION.PRG,0,0\r\n");

                // encode IPL.TXT
                GenerateSecurity("IPL.TXT", program.ToString());

                // encode ABS.TXT
                GenerateSecurity("ABS.TXT", "Abstracted by SNK corporation");

                // encode BIB.TXT
                GenerateSecurity("BIB.TXT", "Bibliographiced by SNK corporation");

                // encode CPY.TXT
                GenerateSecurity("CPY.TXT", "Copyright by SNK corporation");

                // Old CUE, ISO and CHD outputs are removed before the tools regenerate them from
                // the files written above.
                Functions.SafeDelete(SaveData.CUEPath);
                Functions.SafeDelete(SaveData.ISOPath);
                Functions.SafeDelete(SaveData.CHDPath);

                // generate ISO
                Functions.ConvertFile("ExportPlatforms/NeoGeoCD/mkisofs",

                    "-iso-level 1" +
                        $" -o {SaveData.ProjectNameSafe}.iso" +
                        " -pad" +
                        " -N" +
                        $" -V \"{SaveData.ProjectNameSafeShort.ToUpperInvariant()}\"" +
                        " *.*",

                    SaveData.ProjectOutputPath);

                // generate CUE
                ProjectManager.GenerateCUE(SaveData.CUEPath);

                // generate CHD, cuebin
                Functions.ConvertFile("ExportPlatforms/NeoGeoCD/chdman",
                    $"createcd -i {SaveData.ProjectNameSafe}.cue -o {SaveData.ProjectNameSafe}.chd",
                    SaveData.ProjectOutputPath);
            }
            else
            {
                // Write the XML here
                XmlSerializer serializer = new XmlSerializer(typeof(NeoGeoXML));
                using (var stringWriter = new UTF8StringWriter())
                {
                    var settings = new System.Xml.XmlWriterSettings
                    {
                        Indent = true,
                        Encoding = System.Text.Encoding.UTF8
                    };

                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps XmlSerializer from
                    // adding its default xmlns attributes to the root element.
                    ns.Add("", "");

                    byte[] output;
                    using (var writer = System.Xml.XmlWriter.Create(stringWriter, settings))
                    {
                        // add doc type
                        writer.WriteDocType("softwarelist", null, "softwarelist.dtd", null);

                        serializer.Serialize(writer, xml, ns);
                        output = System.Text.Encoding.UTF8.GetBytes(stringWriter.ToString());
                    }
                    File.WriteAllBytes(SaveData.ProjectOutputNeoHashPath, output);
                }
            }

            Finished();
        }

        /// <summary>
        /// Opens a new data area in the last part of the last software entry and resets the running
        /// size that PushRom accumulates. The width attribute is only written when width is
        /// positive.
        /// </summary>
        private void DefineDataArea(string name, int width = 0, string endianness = null)
        {
            NeoGeoDataArea dataArea = new NeoGeoDataArea
            {
                name = name,
                endianness = endianness,
                size = FormatHex(0)
            };
            if (width > 0) { dataArea.width = width.ToString(); }

            dataAreaSize = 0;

            xml.software.Last().parts.Last().dataareas.Add(dataArea);
        }

        private static void GenerateSecurity(string title, string text)
        {
            List<byte> b = System.Text.Encoding.ASCII.GetBytes(text).ToList();
            // Each security text file is the ASCII text followed by a single 0x1A byte.
            b.Add(0x1a);

            File.WriteAllBytes(SaveData.ProjectOutputPath + title, b.ToArray());
        }

        /// <summary>
        /// Splits the image into `columns` equal vertical strips and reads each strip row by row in
        /// 8x8 tiles. Example: width 64 with 2 columns gives 32-pixel strips, 4 tiles across each.
        /// The whole list is added as one range.
        /// </summary>
        internal int RequestFixPatternDataTable(BigGustave.Png bm, PaletteDictionary paletteDictionary, int columns)
        {
            int width = bm.Width;
            int widthOff = width / columns;
            int height = bm.Height;

            List<List<int>> patterns = new List<List<int>>();
            for (int l = 0; l < columns; l++)
                for (int y = 0; y < height; y += 8)
                    for (int x = 0; x < widthOff; x += 8)
                    {
                        patterns.Add(GetFixPattern(bm, paletteDictionary, x + (l * widthOff), y, out _));
                    }

            return Functions_NeoGeo.FindOrAddFixTileRange(FixTiles, patterns);
        }

        public int RequestFixPattern(BigGustave.Png Bitmap, PaletteDictionary palette, int x, int y, int startingPaletteLine, bool alwaysAdd = false)
        {
            List<int> request = GetFixPattern(Bitmap, palette, x, y, out int MaxColor);
            if (alwaysAdd) { FixTiles.Add(request); return FixTiles.Count - 1; }

            return (MaxColor >> 4) + startingPaletteLine << 12 | Functions_NeoGeo.FindOrAddFixTile(FixTiles, request);
        }

        private static List<int> GetFixPattern(BigGustave.Png Bitmap, PaletteDictionary palette, int x, int y, out int maxColor)
        {
            List<int> request = new List<int>();

            maxColor = 0;

            // y1 is added to the x coordinate, not y. The tile is read as two-pixel columns in the
            // order 4–5, 6–7, 0–1, 2–3, each column top to bottom with two pixels per row, which
            // gives 64 entries.
            for (int y1 = 4; y1 >= 0; y1 -= 4)
                for (int x1 = 0; x1 < 4; x1 += 2)
                    for (int i = 0; i < 8; i++)
                        for (int i2= 0; i2 < 2; i2++)
                        {
                            palette.TryGetIndex(Bitmap, x + x1 + y1 + i2, y + i, 16, out byte index, false);
                            // maxColor tracks the unmasked index, so its upper nibble tells
                            // RequestFixPattern which palette line the tile uses; only the low
                            // nibble is stored.
                            maxColor = Math.Max(maxColor, index); 
                            request.Add(index & 15);
                        }
            return request;
        }

        // 0x400
        private void Align(List<byte> programBytes, int alignment)
        {
            // the mame emulator will segfault if the XML's values don't line up
            // with the bin file's size
            // so... files must be aligned to 400h steps
            if (alignment == 0) { return; }
            // alignment is given in units of 0x400 bytes. For example, the 0x200 used for the
            // program ROM pads to 0x80000 bytes, and 0x80 pads to 0x20000.
            alignment *= 0x400;
            while (programBytes.Count() % alignment != 0) { programBytes.Add(0); }
        }

        private void SwapWords(List<byte> bytes)
        {
            for (int i = 0; i < bytes.Count; i += 2)
            {
                byte b = bytes[i];
                bytes[i] = bytes[i + 1];
                bytes[i + 1] = b;
            }
        }

        private void PushRom(string path, long offset, string loadFlag, List<byte> bytes, int byteAlignment)
        {
            // An empty list gets one zero byte so a file and a nonzero size are always produced.
            // The caller's list is padded in place.
            if (bytes.Count == 0) { bytes.Add(0); }

            Align(bytes, byteAlignment);
            File.WriteAllBytes(SaveData.ProjectOutputPath + path, bytes.ToArray());

            NeoGeoRom data = new NeoGeoRom
            {
                offset = FormatHex(offset),
                loadflag = loadFlag
            };
            data.Configure(SaveData.ProjectOutputPath + path);

            NeoGeoDataArea dataArea = xml.software.Last().parts.Last().dataareas.Last();
            // Sizes add up within a data area, so the two sprite ROMs pushed into "sprites" report
            // their combined length.
            dataAreaSize += bytes.Count();
            dataArea.size = FormatHex(dataAreaSize);

            dataArea.roms.Add(data);
        }

        public static string FormatSize(string path)
        {
            return FormatHex(new System.IO.FileInfo(path).Length);
        }

        public static string FormatHex(long value)
        {
            // Lowercase hex padded to at least six digits, e.g. 0x80000 becomes "0x080000"; larger
            // values just get more digits.
            return "0x" + value.ToString("x6");
        }

        internal static string FormatCRC(string path)
        {
            return Functions_ByteSerialization.CountCrc(File.ReadAllBytes(path)).ToString("x8");
        }

        internal static string FormatSHA(string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // Produces 40 lowercase hex characters by dropping the dashes from BitConverter's
                // output.
                return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(path))).ToLowerInvariant().Replace("-", "");
            }
        }

        internal void AlignSprites(int alignment)
        {
            // Adds null padding slots until the count is a multiple of alignment; RequestSprite
            // may later reuse these slots.
            while (SpriteTiles.Count % alignment != 0) { SpriteTiles.Add(null); }
        }

        internal bool SpritesMatch(List<int> newSprite, List<int> oldSprite, out int xflip, out int yflip)
        {
            xflip = yflip = 0;

            // Tries the flips in the order none, x, y, then both, and returns the first that makes
            // every pixel match. When nothing matches, the out values end at 2 and RequestSprite
            // does not read them.
            for (yflip = 0; yflip < 2; yflip++)
            {
	            for (xflip = 0; xflip < 2; xflip++)
                {
                    bool match = true;
                    for (int i = 0; i < oldSprite.Count; i++)
        	        {
		                // The loop runs over oldSprite's length, and each index is mapped through
		                // the flip to read newSprite.
		                if (oldSprite[i] != newSprite[FlipAddress(i, xflip, yflip)])
                        {
			                match = false;
			                break;
		                }
	                }
	
	                if (match) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the cache in order. The first null slot is filled with the new tile before any
        /// later entry is checked, and a match at any flip returns the existing index with flip
        /// bits. Otherwise the tile is appended.
        /// </summary>
        internal int RequestSprite(List<int> newSprite, int palette)
        {
            // look through entire sprite cache
            for (int i = 0; i < SpriteTiles.Count; i++)
            {

                // if sprite is null (padding), useful
                if (SpriteTiles[i] == null)
                {
                    SpriteTiles[i] = newSprite;
	                return SpriteRequestResult(i, palette);
                }
	
	            if (SpritesMatch(newSprite, SpriteTiles[i], out int xflip, out int yflip))
                {
		            return SpriteRequestResult(i, palette, xflip, yflip);
	            }
            }

            // if no sprite found, add it, huzzah
            int val = SpriteTiles.Count;
            SpriteTiles.Add(newSprite);
            return SpriteRequestResult(val, palette);
        }

        private int FlipAddress(int i, int xflip, int yflip)
        {
	        // xFlipTable mirrors the column: column c becomes 15 − c. Example: i = 18 (row 1,
	        // column 2) adds 11 to give 29 (row 1, column 13).
	        if(xflip == 1) { i += xFlipTable[i & 0xF]; }
	        if(yflip == 1)
            {
                int x = i & 0xF;
                int y = (byte)((i / 16) * 16);
                // Row r becomes row 15 − r with the column kept. Example: i = 29 gives x = 13 and
                // y = 16, so 13 + 240 − 16 = 237 (row 14, column 13).
                i = x + 240 - y;
        	}
	        return i;
        }

        private int SpriteRequestResult(int value, int palette, int xflip = 0, int yflip = 0, int animFrameCount = 0)
        {
            // animFrameCount is ORed into the same bits as the flips; on the path that passes it,
            // both flips are zero.
            int result = (value & 0xFFFF)
                | ((value << 4) & 0xF00000)
                | (xflip << 16)
                | (yflip << 17)
                | (animFrameCount << 16)
                | (palette << 24);

            // Swaps the two halves so the low 16 tile-index bits end up in the upper word.
            // Example: tile 0x12345, palette 3, xflip 1 builds 0x03112345 and returns 0x23450311.
            return (result >> 16) | (result << 16);
        }

        public int RequestSprite(PaletteDictionary palDictionary, IScorpionImage image, int palette, int x, int y, bool xFlipped)
        {
            List<int> sprite = new List<int>();

            for (int j = 0; j < 16; j++)
                for (int i = 0; i < 16; i++)
                {
                    palDictionary.TryGetIndex(image, x + i, y + j, 16, out byte index, xFlipped);
                    sprite.Add(index);
                }

            return RequestSprite(sprite, palette);
        }

        public int RequestTileSprite(
            PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, List<BigGustave.Png> pngs, List<int> tiles, List<TiledData> tileData, int animFrameCount = 0, int foregroundFrameCount = 0)
        {
            // With no layers there is nothing to draw, and 0 is returned without touching the
            // cache.
            if (pngs.Count == 0) { return 0; }

            int paletteLine;
            List<int> sprite = ExtractSprite(basePaletteDictionary, subPaletteDictionaries, pngs, 0, pngs.Count - foregroundFrameCount, tiles, tileData, out paletteLine);

            // in animation mode, we only add to output
            if (animFrameCount > 0)
            {
                // Animation frames are always appended without matching, so successive frames get
                // consecutive indices.
                int val = SpriteTiles.Count();
                SpriteTiles.Add(sprite);
                return SpriteRequestResult(val, paletteLine, 0, 0, animFrameCount);
            }

            // foreground/background mode
            else if (foregroundFrameCount > 0)
            {
                // keep the pair from straddling a 64k tile boundary
                if ((SpriteTiles.Count() & 0xFFFF) == 0xFFFF)
                {
                    SpriteTiles.Add(null);
                }

                // The foreground is drawn from the last foregroundFrameCount layers. Its
                // paletteLine replaces the background's and is used in the returned value.
                List<int> foreground = ExtractSprite(basePaletteDictionary, subPaletteDictionaries, pngs, pngs.Count - foregroundFrameCount, pngs.Count, tiles, tileData, out paletteLine);
                int val = SpriteTiles.Count();

                SpriteTiles.Add(sprite);
                SpriteTiles.Add(foreground);
                return SpriteRequestResult(val, paletteLine);
            }

            return RequestSprite(sprite, paletteLine);
        }

        /// <summary>
        /// Starts from 256 zeros and draws the layers from index `from` up to but not including
        /// `to`. A later layer overwrites a pixel only where TryGetIndex succeeds.
        /// </summary>
        private static List<int> ExtractSprite(PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, List<BigGustave.Png> pngs, int from, int to, List<int> tiles, List<TiledData> tileData, out int paletteLine)
        {
            List<int> sprite = new int[16 * 16].ToList();
            paletteLine = 0;

            for (int j = from; j < to; j++)
            {
                BigGustave.Png image = pngs[j];
                int sizeX = image.Width / 16;

                // tiles[j] counts 16x16 cells left to right and then top to bottom. Example: a
                // 128-pixel-wide image has 8 columns, so tile 19 starts at (48, 32).
                int xoffset = tiles[j] % sizeX * 16;
                int yoffset = tiles[j] / sizeX * 16;

                PaletteDictionary pd = PaletteDictionary.GetDictionaryForPaletteLines(Compilers.neogeo, tileData[j], basePaletteDictionary, subPaletteDictionaries, ref paletteLine, 0, 0);
                int currentMaxColor = 0;

                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                    {
                        if (pd.TryGetIndex(image, xoffset + x, yoffset + y, 16, out byte v, false))
                        {
                            // The unmasked index is stored. Only its low four bits reach the ROM,
                            // and its upper bits feed paletteLine below.
                            sprite[x + (y * 16)] = v;
                            if(v > currentMaxColor) { currentMaxColor = v; } // track maximum color used
                        }
                    }

                // set offset to largest palette overwrite
                paletteLine = Math.Max(paletteLine, currentMaxColor / 16);
            }

            return sprite;
        }

        internal override int NameTableLookupSizeBytes => 4;

        internal short RequestSubframeIndex(short sprites)
        {
            // Returns the start of a block of `sprites` consecutive values. Example: a first call
            // with 3 returns −32767, and the next call starts at −32764.
            short val = subframeIndex;
            subframeIndex += sprites;
            return val;
        }

        internal int RequestNumberFont(string font, PaletteDictionary paletteDict)
        {
            if (!string.IsNullOrEmpty(font) && Singleton<Manager>.Instance.NumberFontDictionary.ContainsKey(font))
            {
                return RequestNumberFont(Singleton<Manager>.Instance.NumberFontDictionary[font].AsPNG, paletteDict);
            }
            return ErrorFontId + 16;
        }

        internal int RequestFont(string font, PaletteDictionary paletteDict)
        {
            if (string.IsNullOrEmpty(font) || !Singleton<Manager>.Instance.FontDictionary.ContainsKey(font))
            {
                return ErrorFontId;
            }
            return RequestFont(Singleton<Manager>.Instance.FontDictionary[font].AsPNG, paletteDict);
        }

        internal int RequestFont(BigGustave.Png img, PaletteDictionary paletteDict)
        {
            // The glyph grid is 32 cells across and 7 rows down, but only the top two rows are
            // read, which gives 64 fix tiles added as one range.
            int tileSizeX = (img.Width / (16 * 2)), tileSizeY = (img.Height / 7);
            List<List<int>> arr = new List<List<int>>();
            for (int n = 0; n < 2; n++)
                for (int i = 0; i < 16 * 2; i++)
                {
                    arr.Add(GetFixPattern(img, paletteDict, tileSizeX * i, tileSizeY * n, out _));
                }
            return Functions_NeoGeo.FindOrAddFixTileRange(FixTiles, arr);
        }

        internal int RequestNumberFont(BigGustave.Png img, PaletteDictionary paletteDict)
        {
            // Reads ten digit cells across the top row, each width/10 pixels wide, and adds them
            // as one range.
            int tileSizeX = (img.Width / 10);
            List<List<int>> arr = new List<List<int>>();
            for (int i = 0; i < 10; i++)
            {
                arr.Add(GetFixPattern(img, paletteDict, tileSizeX * i, 0, out _));
            }
            return Functions_NeoGeo.FindOrAddFixTileRange(FixTiles, arr);
        }
    }
}
