using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Export;
using Scorpion.Entities;
using UnityEngine;
using Xunit;
using static TestScene;

public class SoundTests
{
    static List<byte> Wav(int rate, int samples)
    {
        var clip = AudioClip.Create("test", samples, 1, rate, false);
        clip.SetData(Enumerable.Range(0, samples).Select(i => (float)Math.Sin(i / 5.0) / 2).ToArray(), 0);
        var bytes = new List<byte>();
        new GameSound { Clip = clip }.ConvertToBytes(bytes, Compilers.neogeo, MDSoundDrivers.MDSDRV);
        return bytes;
    }

    [Fact]
    public void SamplesTakeWholeBlocksAndTableEntries()
    {
        Ensure();
        var adpcm = new Compiler_NeoGeo.ADPCM_Collection();
        // 600 samples at the ADPCM-A rate are 300 bytes: blocks 0-1.
        adpcm.RequestSample(false, "effect", Wav(18518, 600), 18518);
        // 300 ADPCM-B samples are one block, then the rate (65535 ticks a second / 55555 Hz) and fade slot.
        adpcm.RequestSample(true, "music", Wav(22050, 300), 22050);
        Assert.Equal(3 * 256, adpcm.VROM.Count);

        // An ADPCM-A sample does not cross a 1 MB boundary.
        adpcm.VROM.AddRange(new byte[(1 << 20) - 256 - adpcm.VROM.Count]);
        adpcm.RequestSample(false, "late", Wav(18518, 600), 18518);
        Assert.Equal((1 << 20) + 512, adpcm.VROM.Count);
        // One that ends on the next boundary stays before it.
        adpcm.VROM.AddRange(new byte[(2 << 20) - 512 - adpcm.VROM.Count]);
        adpcm.RequestSample(false, "edge", Wav(18518, 600), 18518);
        Assert.Equal(2 << 20, adpcm.VROM.Count);

        Assert.Equal(new[] { (0, 1), (2, 2), (22050 * 65535 / 55555, 65488), (4096, 4097), (8190, 8191) }, adpcm.LookupTable.Select(l => (l.Start, l.End)));
        var table = new List<byte>();
        adpcm.ExportLookupTable(table);
        Assert.Equal("05" + "00000100" + "02000200" + "9B65D0FF" + "00100110" + "FE1FFF1F", Hex(table));

        var error = Assert.Throws<SimpleException>(() => adpcm.RequestSample(false, "long", Wav(1000, 115000), 1000));
        Assert.Contains("long", error.Message);
    }

    [Fact]
    public void ABuildHoldsTheSoundsInEveryRom()
    {
        Compiler_NeoGeo compiler = Build("\"Sounds\": [ { \"ID\": \"jump\", \"File\": \"assets/jump.wav\" }, { \"ID\": \"theme\", \"File\": \"assets/music.wav\", \"IsMusic\": true } ]");

        // The zeroed header, then per sound its channel and music flag.
        Assert.Equal(new string('0', 0x1C * 2) + "00000000" + "00010001", Hex(Bank(compiler, "PS")));

        // The driver, three bytes, then the table: the effect's blocks, the music's and its rate slot.
        byte[] driver = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "plugins/mzs/mzs_driver.m1"));
        byte[] m1 = File.ReadAllBytes(SaveData.ProjectOutputPath + "mzs_driver.m1");
        Assert.Equal(Hex(driver) + "030000" + "03" + "00000300" + "04000800" + "CD32D0FF", Hex(m1.Take(driver.Length + 16)));

        byte[] v1 = File.ReadAllBytes(SaveData.ProjectOutputPath + "scorpion.v1");
        Assert.Equal(0x40000, v1.Length);
        Assert.Contains(v1.Take(9 * 256), b => b != 0);
        Assert.All(v1.Skip(9 * 256), b => Assert.Equal(0, b));
    }
}
