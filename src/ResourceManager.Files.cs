/*
 * Holds the binary and text assets the tool ships with, assigned in the Inspector, and turns a few
 * of them into runtime objects. GetVersion picks the highest tier whose key text matches a
 * tier-named text file, checking ultimate, then gold, then supporter, and falling back to free.
 * The bitmap properties decode embedded images on every read. GenerateErrorBitmap is an editor
 * context-menu action that converts a font image into a packed bit file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using UnityEngine;


/// <summary>
/// One asset per Version tier; the three fields below hold one group per platform.
/// </summary>
[Serializable]
public class SplashScreenGroup
{
    public TextAsset Free;
    public TextAsset Supporter;
    public TextAsset Gold;
    public TextAsset Ultimate;
}

public class ResourceManager : Singleton<ResourceManager>
{
    public TextAsset game;
    public TextAsset gamecrunched;
    public TextAsset gamecustomdisk;
    public TextAsset megadriverom;
    public TextAsset megadriverom32x;
    public TextAsset neogeorom;
    public TextAsset defaultPalette;
    public TextAsset defaultFont;
    public TextAsset errorFont;
    public TextAsset defaultNumberFont;
    public TextAsset defaultIcon;
    public TextAsset defaultFolderIcon;
    public TextAsset templateBGSource;
    public TextAsset bigTemplateBGSource;
    public TextAsset splashScreenText;
    public TextAsset splashScreenCopper;
    public TextAsset tiledProject;
    public TextAsset sega32X_header;
    public SplashScreenGroup splashScreensAmiga;
    public SplashScreenGroup splashScreensMegaDrive;
    public SplashScreenGroup splashScreensNeoGeo;

    [Header("Backbone")]
    public TextAsset hazardTileSource;

    [Header("Pico 8")]
    public TextAsset pico8Palette;

    [Header("Licence Keys")]
    public TextAsset key_Supporter;
    public TextAsset key_Gold;
    public TextAsset key_Ultimate;

    public enum Version
    {
        free,
        supporter,
        gold,
        ultimate
    }

    /// <summary>
    /// Tiers are checked from highest to lowest and the first match wins, so matching gold.txt and
    /// supporter.txt files together report gold.
    /// </summary>
    public static Version GetVersion()
    {
        if (IsVersion(Version.ultimate, Instance.key_Ultimate.text))
        {
            return Version.ultimate;
        }

        if (IsVersion(Version.gold, Instance.key_Gold.text))
        {
            return Version.gold;
        }

        if (IsVersion(Version.supporter, Instance.key_Supporter.text))
        {
            return Version.supporter;
        }

        return Version.free;
    }

    static bool IsVersion(Version version, string text)
    {
        // The enum name becomes the file name, so Version.gold looks for gold.txt.
        string file = $"{version}.txt";
        string path = SaveData.ExePath + file;
        // A file next to the executable decides alone: when it exists but its text differs, the
        // project folder is not checked.
        if (File.Exists(path))
        {
            // The string comparison is exact and ordinal, so a trailing newline or space on either
            // side makes it fail.
            return File.ReadAllText(path) == text;
        }

        path = SaveData.ProjectPath + "\\" + file;
        return File.Exists(path) && File.ReadAllText(path) == text;
    }

    public Bitmap TilesetTemplateBG
    {
        get
        {
            // Each read builds a new stream and Bitmap from the asset bytes, so every caller gets
            // a separate bitmap; the stream is left open because a Bitmap made from a stream needs
            // it for its whole lifetime.
            MemoryStream ms = new MemoryStream(templateBGSource.bytes);
            return new Bitmap(ms);
        }
    }

    public Bitmap BigTemplateTemplateBG
    {
        get
        {
            MemoryStream ms = new MemoryStream(bigTemplateBGSource.bytes);
            return new Bitmap(ms);
        }
    }

    [ContextMenu("Generate Error bitmap for Amiga")]
    public void GenerateErrorBitmap()
    {
        MemoryStream ms = new MemoryStream(errorFont.bytes);
        var charset = BigGustave.Png.Open(ms);

        // 64 characters of 8×8 pixels give 4096 bits, one per pixel, written row by row within
        // each character.
        BitArray bits = new BitArray(64 * 8 * 8);
        int bitIndex = 0;
        for (int index = 0; index < 64; index++)
        {
            // The sheet holds 32 characters per row: index 33 gives xTile 8 and yTile 8, the
            // second character of the second row.
            int xTile = (index % 32) * 8;
            int yTile = (index / 32) * 8;

            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // A pixel counts as set only when its red channel is exactly 0xFF.
                    bits[bitIndex++] = charset.GetPixel(xTile + j, yTile + i).R == 0xFF;
                }
            }
        }

        // BitArray.CopyTo puts bit 0 of each group of eight into the least significant bit of its
        // byte, and the bits pass through ReverseBitOrder before that packing; 4096 bits become
        // 512 bytes.
        Functions_ByteSerialization.ReverseBitOrder(bits);
        byte[] output = new byte[bits.Count / 8];
        bits.CopyTo(output, 0);
        // The relative path puts the file in the process's current working directory.
        File.WriteAllBytes("QuitCharacters.bin", output);
    }
}
