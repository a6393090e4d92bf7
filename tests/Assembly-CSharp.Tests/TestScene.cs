using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Assets.Scripts.Entities.Project;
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
        string target = Path.Combine(Path.GetTempPath(), "neogeo-test-" + Guid.NewGuid().ToString("N"), "example");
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

    /// <summary>
    /// Writes a project of the example's assets with these JSON members and opens it.
    /// </summary>
    public static string Project(string members, string platform = "neogeo")
    {
        string file = Path.Combine(CopyOfExample(), "test.json");
        File.WriteAllText(file, $"{{ \"TargetPlatform\": \"{platform}\", \"Palette\": {{ \"File\": \"assets/palette.png\" }}, {members} }}");
        Properties.PropertyPlatforms.Clear();
        Open(file);
        return file;
    }

    /// <summary>
    /// Builds a cartridge of the example's assets with these JSON members.
    /// </summary>
    public static Compiler_NeoGeo Build(string members)
    {
        Project(members);
        return new Compiler_NeoGeo(false, false);
    }

    public static byte[] Bank(Compiler_MegaNeo compiler, string name) => compiler.Cartridge.Banks.First(b => b.Name == name).Bytes;

    public static string Hex(IEnumerable<byte> bytes) => Convert.ToHexString(bytes.ToArray());

    /// <summary>
    /// The "Codeblocks" member: "#name" starts a codeblock, any other line is a command,
    /// "type|key=value|?left op right [Or|And]", a condition after a '?'.
    /// </summary>
    public static string Code(params string[] lines)
    {
        var blocks = new List<Codeblock>();
        foreach (string line in lines)
        {
            if (line.StartsWith("#")) { blocks.Add(new Codeblock { Name = line.Substring(1) }); continue; }
            string[] parts = line.Split('|');
            var command = new CodeblockCommand { Type = parts[0] };
            foreach (string part in parts.Skip(1))
            {
                string[] c = part.TrimStart('?').Split(' ');
                if (part.StartsWith("?"))
                {
                    command.Conditions.Add(new CodeblockCommandCondition { LeftSide = c[0], Comparison = c[1], RightSide = c[2], ComparisonNext = c.Length > 3 ? Enum.Parse<Scorpion.Entities.ComparisonNext>(c[3]) : 0 });
                }
                else
                {
                    command.Parameters[part.Substring(0, part.IndexOf('='))] = part.Substring(part.IndexOf('=') + 1);
                }
            }
            blocks.Last().Commands.Add(command);
        }
        return "\"Codeblocks\": " + JsonSerializer.Serialize(blocks, ProjectBase.JsonOptions);
    }
}
