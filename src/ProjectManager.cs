using System.IO;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Entities.Project;
using Assets.Scripts.Export;

public static class ProjectManager
{
    public enum ExportOption
    {
        CompileOnly
    }

    /// <summary>
    /// Opens a project file: its properties, the project itself and what it loads. A failure is
    /// shown to the user.
    /// </summary>
    public static bool Open(string file)
    {
        try
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new SimpleException($"Project file not found: {file}");
            }
            file = Path.GetFullPath(file);
            ProjectBase project = ProjectBase.Load(file);

            SaveData.ProjectFile = file;
            Manager manager = Manager.Instance;
            manager.ProjectBase = project;
            Properties.Load();
            if (Properties.Repair(project.TargetPlatformContainer))
            {
                Properties.Save();
            }

            manager.FontDictionary.Clear();
            project.Data.Fonts.ForEach(font => manager.FontDictionary[font.ID] = font);
            manager.NumberFontDictionary.Clear();
            project.Data.NumberFonts.ForEach(font => manager.NumberFontDictionary[font.ID] = font);
            manager.SoundDictionary.Clear();
            project.Data.Sounds.ForEach(sound => manager.SoundDictionary[sound.ID.TrimToLowerInvariant()] = GameSound.Load(sound));

            manager.CommandViewModels = project.Data.Codeblocks.SelectMany(c => c.Commands).Select(c => new CodeblockCommandViewModel(c)).ToList();

            TargetPlatformContainer root = project.TargetPlatformContainer;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            Manager.Compiler = Functions.ToEnum<Compilers>(root.ID);
            return true;
        }
        catch (SimpleException e)
        {
            Manager.ShowError("Could not open the project", e);
            return false;
        }
    }

    /// <summary>
    /// Writes the open project back to its file.
    /// </summary>
    public static void Save()
    {
        File.WriteAllText(SaveData.ProjectFile, System.Text.Json.JsonSerializer.Serialize(Manager.Instance.ProjectBase.Data, ProjectBase.JsonOptions));
    }

    /// <summary>
    /// A cue sheet of one data track: the ISO of the same name, in 2048-byte sectors.
    /// </summary>
    public static void GenerateCUE(string path)
    {
        File.WriteAllText(path, $"FILE \"{Path.GetFileNameWithoutExtension(path)}.iso\" BINARY\r\n  TRACK 01 MODE1/2048\r\n    INDEX 01 00:00:00\r\n");
    }
}
