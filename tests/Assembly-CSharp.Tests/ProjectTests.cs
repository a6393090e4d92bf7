/*
 * Checks opening projects and their settings. It covers loading the example, writing its
 * properties file and recording it in the settings save data, and property lookup falling back
 * from neogeocd to neogeo. It also covers how failures to open or build are shown in the overlay's
 * modal window, the version check, and the resource templates and error bitmap. Each project test
 * works on a fresh copy of the example made by TestScene.
 */
using System;
using System.IO;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using UnityEngine;
using Xunit;

public class ProjectTests
{
    [Fact]
    public void OpeningTheExampleLoadsItAndWritesItsProperties()
    {
        string folder = TestScene.CopyOfExample();
        // Starts with no platform properties, so those checked below come from opening the
        // project.
        Properties.PropertyPlatforms.Clear();
        TestScene.Open(Path.Combine(folder, "game-cd.json"));

        Assert.Equal("neogeocd", Manager.Instance.ProjectBase.Data.TargetPlatform);
        // The neogeocd target is built by the neogeo compiler.
        Assert.Equal(Compilers.neogeo, Manager.Compiler);
        Assert.Equal(256, Manager.Instance.FontDictionary["main"].AsPNG.Width);
        Assert.Equal(80, Manager.Instance.NumberFontDictionary["digits"].AsPNG.Width);
        // The properties file written beside the project has an neogeo_ngh_hex line with an empty
        // value.
        Assert.Contains("neogeo_ngh_hex=", File.ReadAllLines(Path.Combine(folder, "game-cd.properties.txt")));
        // The settings save data next to the program records the opened project as ProjectFile.
        Assert.Equal(Path.Combine(folder, "game-cd.json"), new SaveDataContainer { FilePath = SaveData.ExePath + "settings.savedata" }.Data.Values["ProjectFile"]);
        Assert.Equal("example", SaveData.ProjectName);
    }

    [Fact]
    public void PropertiesFallBackToTheParentPlatform()
    {
        string folder = TestScene.CopyOfExample();
        File.WriteAllLines(Path.Combine(folder, "game-cd.properties.txt"), new[]
        {
            "[neogeo]", "publisher=Parent", "description=a=b", "project_name=Mine",
            "[neogeocd]", "publisher=", "project_name=Child"
        });
        TestScene.Open(Path.Combine(folder, "game-cd.json"));

        // An empty child value falls back to the parent's publisher, while a child value wins for
        // project_name; only the first = splits a line, so description reads a=b.
        Assert.Equal("Parent", Properties.Get("publisher"));
        Assert.Equal("Child", Properties.Get("project_name"));
        Assert.Equal("a=b", Properties.Get("description"));
        Assert.Equal("fallback", Properties.Get("missing", "fallback"));
        // neogeo_ngh_hex has no value in the written file, so the default given to Get comes back.
        Assert.Equal("5345", Properties.Get("neogeo_ngh_hex", "5345"));

        // Repair added the missing defaults and kept what was there.
        Properties.Load();
        Assert.Equal("Parent", Properties.PropertyPlatforms["neogeo"].Properties["publisher"]);
        Assert.Equal("", Properties.PropertyPlatforms["neogeo"].Properties["neogeo_ngh_hex"]);
        // Repair returns false here because nothing is left to add.
        Assert.False(Properties.Repair(Manager.Instance.ProjectBase.TargetPlatformContainer));
    }

    [Fact]
    public void OpeningFailuresAreShownToTheUser()
    {
        TestScene.Ensure();
        // A missing file makes Open return false, and after frames run the modal window names the
        // path.
        Assert.False(ProjectManager.Open("/nowhere/game.json"));
        TestScene.RunFrames();
        Assert.Contains("/nowhere/game.json", OverlayManager.Instance.ModalWindowManager.descriptionText);

        string folder = TestScene.CopyOfExample();
        File.WriteAllText(Path.Combine(folder, "odd.json"), "{ \"TargetPlatform\": \"spectrum\" }");
        // A target platform that cannot be opened is named in the message.
        Assert.False(ProjectManager.Open(Path.Combine(folder, "odd.json")));
        TestScene.RunFrames();
        Assert.Contains("spectrum", OverlayManager.Instance.ModalWindowManager.descriptionText);
    }

    [Fact]
    public void ABuildForAPlatformWithoutCompilerIsShownToTheUser()
    {
        string folder = TestScene.CopyOfExample();
        File.WriteAllText(Path.Combine(folder, "amiga.json"), "{ \"TargetPlatform\": \"amiga\" }");
        TestScene.Open(Path.Combine(folder, "amiga.json"));

        // amiga opens as a project but has no compiler, so Build returns false.
        Assert.False(Manager.Instance.Build(false));
        TestScene.RunFrames();

        ModalWindowManagerState(out string title, out string description, out bool cancelShown);
        Assert.Equal("Build failed", title);
        Assert.Contains("amiga", description);
        Assert.False(cancelShown);
    }

    /// <summary>
    /// Reads the modal window's title and description, and whether its cancel button is active.
    /// </summary>
    static void ModalWindowManagerState(out string title, out string description, out bool cancelShown)
    {
        var modal = OverlayManager.Instance.ModalWindowManager;
        title = modal.titleText;
        description = modal.descriptionText;
        cancelShown = modal.cancelButton.gameObject.activeSelf;
    }

    [Fact]
    public void TheFreeVersionStaysFreeWhateverKeyFileIsFound()
    {
        TestScene.Ensure();
        string key = SaveData.ExePath + "ultimate.txt";
        // The empty key file is deleted in finally so later tests never find it.
        File.WriteAllText(key, "");
        try
        {
            Assert.Equal(ResourceManager.Version.free, ResourceManager.GetVersion());
        }
        finally
        {
            File.Delete(key);
        }
    }

    [Fact]
    public void ResourcesGiveTemplatesAndTheErrorBitmap()
    {
        TestScene.Ensure();
        var builder = BigGustave.PngBuilder.Create(256, 56, false);
        // SetPixel takes red, green, blue, x and y: pure red at (0,0) and (15,15), white at (9,0),
        // and 254 red at (10,0).
        builder.SetPixel(255, 0, 0, 0, 0);
        builder.SetPixel(255, 255, 255, 9, 0);
        builder.SetPixel(254, 0, 0, 10, 0);
        builder.SetPixel(255, 0, 0, 15, 15);
        ResourceManager resources = ResourceManager.Instance;
        using (var background = resources.TilesetTemplateBG)
        using (var big = resources.BigTemplateTemplateBG)
        {
            Assert.Equal((16, 32), (background.Width, big.Width));
        }
        TextAsset font = resources.errorFont;
        // Swaps in the test font and restores the previous one in finally, even if generation
        // throws.
        resources.errorFont = new TextAsset(builder.Save());
        try
        {
            resources.GenerateErrorBitmap();
        }
        finally
        {
            resources.errorFont = font;
        }

        byte[] bits = File.ReadAllBytes("QuitCharacters.bin");
        Assert.Equal(512, bits.Length);
        Assert.Equal(0x80, bits[0]);
        Assert.Equal(0x40, bits[8]);
        Assert.Equal(0x01, bits[33 * 8 + 7]);
        // 512 bytes give 64 characters of 8 rows, 32 to a bitmap row. Only pure red sets a bit:
        // (0,0) is char 0 row 0 bit 7, giving 0x80; white at (9,0) leaves bits[8] at 0x40 from the
        // red (10,0)? No—(9,0) is char 1 bit 6, giving 0x40; and (15,15) is char 33 row 7 bit 0,
        // giving 0x01. That makes 3 nonzero bytes.
        Assert.Equal(3, Array.FindAll(bits, b => b != 0).Length);
    }
}
