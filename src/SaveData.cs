using Assets.Scripts.Containers;
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using static ProjectManager;

public static class SaveData
{

    internal static string ProjectName
    {
        get
        {
            // Falls back to the project folder's name: ProjectPath ends in a separator, so
            // GetDirectoryName strips only that separator and GetFileName returns the last folder,
            // giving Foo for a project inside a folder named Foo.
            return Properties.Get("project_name", Path.GetFileName(Path.GetDirectoryName(ProjectPath)));
        }
    }

    internal static string ProjectNameInternational
    {
        get
        {
            return Properties.Get("project_name_international", ProjectName);
        }
    }

    internal static string Publisher
    {
        get
        {
            return Properties.Get("publisher", "unknown");
        }
    }

    internal static string CopyrightYear
    {
        get
        {
            // An unset year defaults to the current date at each read, so two builds on either
            // side of a year change can differ.
            return Properties.Get("copyright_year", DateTime.Now.Year.ToString());
        }
    }

    internal static string CopyrightMonth
    {
        get
        {
            // MMM gives the abbreviated month name in the current culture, taken at the time of
            // each read.
            return Properties.Get("copyright_month", DateTime.Now.ToString("MMM"));
        }
    }

    internal static string ProjectNameSafe
    {
        get
        {
            // Every character outside a-z and 0-9 left after Functions.TrimToLowerInvariant
            // becomes an underscore, so "ab c!" turns into "ab_c_".
            return Regex.Replace(Functions.TrimToLowerInvariant(ProjectName), "[^a-z0-9]", "_");
        }
    }

    internal static string ProjectNameSafeShort
    {
        get
        {
            string text = ProjectNameSafe;
            // Names longer than eight characters are cut, so "space_race_2" becomes "space_ra";
            // shorter ones are returned unchanged.
            if (text.Length > 8)
                return text.Substring(0, 8);

            return text;
        }
    }

    /// <summary>
    /// Settings live in a single file next to the executable, shared by every project.
    /// </summary>
    static SaveDataContainer Instance = new SaveDataContainer { FilePath = SaveData.ExePath + "settings.savedata" };

    internal static string GetValue(string key, string defaultValue = null)
    {
        // A missing key yields defaultValue, which is null when none is given; a stored empty
        // string is still returned as is.
        if (!Instance.Data.Values.ContainsKey(key))
        {
            return defaultValue;
        }

        return Instance.Data.Values[key];
    }

    internal static void SetValue(string key, string value)
    {
        Instance.Data.Values[key] = value;
        // Only marks the container dirty; nothing in this class writes the file.
        Instance.IsDirty = true;
    }

    /// <summary>
    /// Returns true only on the first call for a given ext and records that call, so a caller warns
    /// once per extension; ext ".wav" uses key "extWarning.wav".
    /// </summary>
    internal static bool HasNotBeenWarnedAboutExt(string ext)
    {
        var key = "extWarning" + ext;
        if (Instance.Data.Values.ContainsKey(key))
        {
            return false;
        }
        SaveData.SetValue(key, true.ToString());
        return true;
    }

    public static string WorkbenchExportPath
    {
        get => GetValue("WorkbenchExportPath", "game.lha");
        set => SetValue("WorkbenchExportPath", value);
    }

    public static string ProjectPath
    {
        get
        {
            // Always ends with a separator; paths built from it rely on that trailing separator.
            return Functions.FixPath(Path.GetDirectoryName(ProjectFile) + "\\");
        }
    }

    public static string SafeProjectPath
    {
        get
        {
            // Callers get null instead of a path when the project folder does not exist.
            if (Directory.Exists(ProjectPath))
            {
                return ProjectPath;
            }
            return null;
        }
    }

    public static string PlatformAssetsPath
    {
        get
        {
            var path = ProjectPath + "\\platform_assets\\";
            // Reading this property creates the folder when it is missing.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }

    public static string ProjectFile
    {
        // Stays null from GetValue until a project file has been set.
        get => GetValue(nameof(ProjectFile));
        set => SetValue(nameof(ProjectFile), value);
    }

    /// <summary>
    /// ChangeExtension replaces only the last extension: foo.proj becomes foo.properties.txt.
    /// </summary>
    public static string PropertiesFile => Path.ChangeExtension(ProjectFile, ".properties.txt");

    public static string TiledProjectPath => ProjectPath + "\\" + Path.GetFileNameWithoutExtension(ProjectFile) + ".tiled-project";


    public static string WebExportPath
    {
        get {
            var path = GetValue("WebExportPath");
            // An unset or whitespace-only setting falls back to the project folder.
            if (string.IsNullOrWhiteSpace(path))
            {
                return ProjectPath;
            }
            return path;
        }
        set => SetValue("WebExportPath", value);
    }

    public static string WinUAE
    {
        get => GetValue("WinUAE");
        set => SetValue("WinUAE", value);
    }

    public static string FSUAE
    {
        get => GetValue("FSUAE");
        set => SetValue("FSUAE", value);
    }

    public static string Pico8Path
    {
        get => GetValue("Pico8Path");
        set => SetValue("Pico8Path", value);
    }

    public static string Win64Export
    {
        get => GetValue("Win64Export");
        set => SetValue("Win64Export", value);
    }

    public static string BackbonePath
    {
        get => GetValue("BackbonePath");
        set => SetValue("BackbonePath", value);
    }

    public static ExportOption LastExport
    {
        // The key includes the compiler, so amiga uses "amigaExport" and each compiler remembers
        // its own last choice; an unset key means CompileOnly.
        get => Functions.ToEnum<ExportOption>(GetValue($"{Manager.Compiler}Export", ExportOption.CompileOnly.ToString()));
        set => SetValue($"{Manager.Compiler}Export", value.ToString());
    }

    public static string ProjectOutputBasePath => Functions.FixPath(ProjectPath + "output\\");
    /// <summary>
    /// Each target platform gets its own subfolder under output, named by TargetPlatform.
    /// </summary>
    public static string ProjectOutputPath => Functions.FixPath(ProjectOutputBasePath + Manager.Instance.ProjectBase.Data.TargetPlatform + "\\");
    public static string ProjectOutputNeoHashPath => ProjectOutputPath + "NeoGeo.xml";
    public static string StartupSequencePath => ProjectOutputPath + @"\S\Startup-Sequence";
    public static string ADFPath => ProjectOutputPath + ProjectNameSafe + ".adf";

    public static bool Is32X => Manager.Instance.ProjectBase.TargetPlatformContainer.HasFeature(Scorpion.Entities.TargetPlatformFeatures.megadrive_32x);

    public static string ProjectMegaDriveFile
    {
        get
        {
            // 32X builds use the .32x extension and other Mega Drive builds use .bin.
            if (Is32X)
            {
                return ProjectNameSafe + ".32x";
            }

            return (ProjectNameSafe + ".bin");
        }
    }

    public static string ProjectMegaDrivePath => ProjectOutputPath + ProjectMegaDriveFile;
    /// <summary>
    /// In a standalone build Application.dataPath is the data folder next to the executable, so one
    /// level up is the executable's folder; the trailing slash lets file names be appended
    /// directly.
    /// </summary>
    public static string ExePath => Application.dataPath + "/../";
    public static double Scale
    {
        get
        {
            // An unset scale reads as "0"; the parse result flag is ignored and scale is whatever
            // ParseToDouble writes out.
            Functions.ParseToDouble(GetValue("Scale", "0"), out var scale);
            return scale;
        }
        set => SetValue("Scale", value.ToString());
    }
    /// <summary>
    /// Build and debug logs are named per platform inside output, so switching platforms keeps
    /// separate logs.
    /// </summary>
    public static string BuildLogPath => Functions.FixPath(ProjectPath + "output\\build." + Manager.Instance.ProjectBase.Data.TargetPlatform + ".log");
    public static string DebugLogPath => Functions.FixPath(ProjectPath + "output\\debug." + Manager.Instance.ProjectBase.Data.TargetPlatform + ".json");

    public static string ISOPath => ProjectOutputPath + ProjectNameSafe + ".iso";
    public static string CUEPath => ProjectOutputPath + ProjectNameSafe + ".cue";
    public static string CHDPath => ProjectOutputPath + ProjectNameSafe + ".chd";
}
