using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The start's scene, built once for all tests, and projects made in a temporary folder.
/// </summary>
static class TestScene
{
    static TestScene()
    {
        Scene.Build();
    }

    public static void Ensure() { }

    public static string ExampleFolder
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "example")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "example");
        }
    }

    /// <summary>
    /// A copy of the example in a new folder, so a build writes nothing into the repository.
    /// </summary>
    public static string CopyOfExample()
    {
        string target = Path.Combine(Path.GetTempPath(), "scorpion-test-" + Guid.NewGuid().ToString("N"), "example");
        foreach (string file in Directory.GetFiles(ExampleFolder, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(ExampleFolder, file);
            if (relative.StartsWith("output") || relative.EndsWith(".properties.txt")) { continue; }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(target, relative)));
            File.Copy(file, Path.Combine(target, relative));
        }
        return target;
    }

    /// <summary>
    /// Opens a project, failing the test with what the user was shown when it can't be.
    /// </summary>
    public static void Open(string projectFile)
    {
        Ensure();
        Assert.True(ProjectManager.Open(projectFile), OverlayManager.Instance.ModalWindowManager.descriptionText);
    }

    public static void RunFrames() => Scene.RunFrames();
}
