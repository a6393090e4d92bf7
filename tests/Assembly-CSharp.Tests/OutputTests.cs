/*
 * Checks the files the NeoGeo build writes: the program ROM's header and bank directory, the name,
 * size, CRC-32 and SHA-1 recorded for a ROM file, the CD cue sheet, the software list from a
 * command-line build, and the file set and program header of a CD build. ProgramRom reverses each
 * byte pair of scorpion.p1, and Long reads big-endian 32-bit values from the result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.XML.MameNeoGeo;
using Xunit;
using static TestScene;

public class OutputTests
{
    /// <summary>
    /// Big-endian: the bytes 0x12 0x34 0x56 0x78 give 0x12345678.
    /// </summary>
    static int Long(byte[] rom, int at) => (rom[at] << 24) | (rom[at + 1] << 16) | (rom[at + 2] << 8) | rom[at + 3];

    /// <summary>The cartridge's program ROM, its words swapped back.</summary>
    static byte[] ProgramRom() => File.ReadAllBytes(SaveData.ProjectOutputPath + "scorpion.p1").Chunk(2).SelectMany(w => w.Reverse()).ToArray();

    [Fact]
    public void TheProgramHeaderPointsAtEveryBank()
    {
        Project("\"Maps\": [ { \"File\": \"assets/level1.tmx\" } ]");
        // Sets the NGH property so its two bytes appear at 0x108 and 0x109.
        Properties.PropertyPlatforms["neogeo"].Properties["neogeo_ngh_hex"] = "1234";
        var compiler = new Compiler_NeoGeo(false, false);
        byte[] rom = ProgramRom();

        Assert.Equal("NEO-GEO", System.Text.Encoding.ASCII.GetString(rom, 0x100, 7));
        Assert.Equal(0x12, rom[0x108]);
        Assert.Equal(0x34, rom[0x109]);
        Assert.Equal(0x244, Long(rom, 0x21C));

        // The directory: each bank's name and address, then four zero bytes, where the program ends.
        int directory = Long(rom, 0x17E);
        var banks = compiler.Cartridge.Banks;
        // Each directory entry is eight bytes: the bank name padded with zero bytes to four, then
        // its address, at which the bank's bytes must be found.
        for (int i = 0; i < banks.Count; i++)
        {
            Assert.Equal(banks[i].Name.PadRight(4, '\0'), System.Text.Encoding.ASCII.GetString(rom, directory + i * 8, 4));
            Assert.Equal(banks[i].Address, Long(rom, directory + i * 8 + 4));
            Assert.Equal(banks[i].Bytes, rom.Skip(banks[i].Address).Take(banks[i].Bytes.Length));
        }
        // 0x10A holds where the program ends: the directory start plus 8 bytes per bank plus the 4
        // zero bytes.
        Assert.Equal(directory + banks.Count * 8 + 4, Long(rom, 0x10A));

        int Address(string name) => banks.First(b => b.Name == name).Address;
        // Seven longs from 0x200 hold the addresses of BI, a zero, then AF, AC, AN, BF and BA.
        Assert.Equal(new[] { Address("BI"), 0, Address("AF"), Address("AC"), Address("AN"), Address("BF"), Address("BA") },
            Enumerable.Range(0, 7).Select(i => Long(rom, 0x200 + i * 4)));

        var bytes = new List<byte>(new byte[6]);
        // Both write big-endian at the given index of the list, and -2 as a word becomes FF FE.
        compiler.PatchRom_L(bytes, 0x12345678, 0);
        compiler.PatchRom_W(bytes, -2, 4);
        Assert.Equal("12345678FFFE", Hex(bytes));
    }

    [Fact]
    public void RomEntriesDescribeTheirFiles()
    {
        string file = Path.Combine(Path.GetTempPath(), "check.bin");
        // 123456789 is the standard CRC-32 check input, whose CRC is cbf43926; size is written in
        // hex with 0x and six digits.
        File.WriteAllText(file, "123456789");
        var rom = new NeoGeoRom();
        rom.Configure(file);
        Assert.Equal(("check.bin", "0x000009", "cbf43926", "f7c3bc1d808e04732adf679965ccc34ca7ae3441"), (rom.name, rom.size, rom.crc, rom.sha1));

        File.WriteAllBytes(file, new byte[] { 34 });
        // Configuring again recomputes the fields from the file's new contents.
        rom.Configure(file);
        Assert.Equal("0762ae69", rom.crc);

        string cue = Path.Combine(Path.GetTempPath(), "game.cue");
        ProjectManager.GenerateCUE(cue);
        // The cue sheet has CRLF line endings and a single MODE1/2048 data track indexed at
        // 00:00:00.
        Assert.Equal("FILE \"game.iso\" BINARY\r\n  TRACK 01 MODE1/2048\r\n    INDEX 01 00:00:00\r\n", File.ReadAllText(cue));
    }

    [Fact]
    public void TheStartBuildsTheExampleCartridgeAndItsSoftwareList()
    {
        string project = Path.Combine(CopyOfExample(), "game.json");
        // Main builds the project given on the command line and returns 0 on success.
        Assert.Equal(0, Program.Main(new[] { project }));

        XElement list = XDocument.Load(SaveData.ProjectOutputNeoHashPath).Root;
        Assert.Equal(("softwarelist", "neogeo"), (list.Name.LocalName, (string)list.Attribute("name")));
        XElement software = list.Element("software");
        Assert.Equal(new[] { "example", "Scorpion Engine game for NeoGeo", "unknown" },
            new[] { (string)software.Attribute("name"), (string)software.Element("description"), (string)software.Element("publisher") });
        Assert.Equal(2, software.Elements("sharedfeat").Count());
        XElement part = software.Element("part");
        Assert.Equal(("cart", "neo_cart"), ((string)part.Attribute("name"), (string)part.Attribute("interface")));
        Assert.Equal(new[] { "maincpu", "fixed", "sprites", "audiocpu", "ymsnd" }, part.Elements("dataarea").Select(d => (string)d.Attribute("name")));
        Assert.Null(part.Elements("dataarea").ElementAt(1).Attribute("width"));

        // Every rom entry gives its file's size in hex and its CRC and SHA-1 in lowercase hex, and
        // each must match the file in the output folder.
        foreach (XElement rom in part.Descendants("rom"))
        {
            byte[] bytes = File.ReadAllBytes(SaveData.ProjectOutputPath + (string)rom.Attribute("name"));
            Assert.Equal(bytes.Length, System.Convert.ToInt32((string)rom.Attribute("size"), 16));
            Assert.Equal(BigGustave.Crc32.Calculate(bytes).ToString("x8"), (string)rom.Attribute("crc"));
            Assert.Equal(Hex(SHA1.HashData(bytes)).ToLowerInvariant(), (string)rom.Attribute("sha1"));
        }
        Assert.Contains("CO ", File.ReadAllText(SaveData.BuildLogPath));
    }

    [Fact]
    public void TheCdBuildWritesItsFilesAndImages()
    {
        Open(Path.Combine(CopyOfExample(), "game-cd.json"));
        // Build(true) runs the CD build; if it fails, the assertion message is the modal window's
        // description.
        Assert.True(Manager.Instance.Build(true), OverlayManager.Instance.ModalWindowManager.descriptionText);

        string output = SaveData.ProjectOutputPath;
        foreach (string file in new[] { "SCORPION.PRG", "SCORPION.FIX", "SCORPION.SPR", "SCORPION.Z80", "SCORPION.PCM", "IPL.TXT", "example.iso", "example.cue", "example.chd" })
        {
            Assert.True(File.Exists(output + file), file);
        }
        byte[] program = File.ReadAllBytes(output + "SCORPION.PRG");
        Assert.Equal(2, program[0x107]);
        // IPL.TXT starts with the fix file's line: the name, two zero fields and CRLF.
        Assert.Equal("SCORPION.FIX,0,0\r\n", File.ReadAllText(output + "IPL.TXT").Substring(0, 18));
        Assert.Contains("\"Codeblock\": \"main\"", File.ReadAllText(SaveData.DebugLogPath));
    }
}
