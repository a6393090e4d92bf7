using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Assets.Scripts.Containers;

namespace Assets.Scripts.Entities.Project
{
    /// <summary>
    /// A file of the project, named by its ID; File is relative to the project file.
    /// </summary>
    public class ProjectAsset
    {
        public string ID;
        public string File;

        BigGustave.Png png;

        [JsonIgnore]
        public string FullPath => Functions.FixPath(SaveData.ProjectPath + File);

        /// <summary>
        /// The file read as a PNG image, once.
        /// </summary>
        [JsonIgnore]
        public BigGustave.Png AsPNG
        {
            get
            {
                if (png == null)
                {
                    if (!System.IO.File.Exists(FullPath))
                    {
                        throw new SimpleException($"Image '{ID}' not found: {File}");
                    }
                    png = BigGustave.Png.Open(System.IO.File.ReadAllBytes(FullPath));
                }
                return png;
            }
        }
    }

    public class ProjectSound : ProjectAsset
    {
        public bool IsMusic;
    }

    /// <summary>
    /// A variable of the codeblocks: byte, word, long, fraction (16.16) or string (Length
    /// characters); an array when ArrayLength is set, a lookup table in ROM when it has Values.
    /// </summary>
    public class ProjectVariable
    {
        public string Name;
        public string Type = "word";
        public int ArrayLength;
        public int Length;
        public List<string> Values;
    }

    /// <summary>
    /// Frames are image IDs; Palette is the palette line they are drawn with.
    /// </summary>
    public class ProjectAnimation
    {
        public string ID;
        public List<string> Frames = new List<string>();
        public int Speed = 1;
        public int Palette;
    }

    public class ProjectActor
    {
        public string ID;
        public string Animation;
    }

    /// <summary>
    /// A fix-layer panel: its background image, cut into Columns data-table columns when more
    /// than one, and the fonts its text is printed with.
    /// </summary>
    public class ProjectPanel
    {
        public string ID;
        public ProjectAsset Background;
        public string Font;
        public string NumberFont;
        public int Columns = 1;
        public int PaletteLine;
    }

    public class ProjectData
    {
        public string TargetPlatform;
        public ProjectAsset Palette;
        public List<ProjectAsset> Fonts = new List<ProjectAsset>();
        public List<ProjectAsset> NumberFonts = new List<ProjectAsset>();
        /// <summary>WAV files.</summary>
        public List<ProjectSound> Sounds = new List<ProjectSound>();
        public List<ProjectAsset> Images = new List<ProjectAsset>();
        public List<ProjectAnimation> Animations = new List<ProjectAnimation>();
        public List<ProjectActor> Actors = new List<ProjectActor>();
        /// <summary>Tiled maps (.tmx).</summary>
        public List<ProjectAsset> Maps = new List<ProjectAsset>();
        public List<ProjectPanel> Panels = new List<ProjectPanel>();
        public List<ProjectVariable> Variables = new List<ProjectVariable>();
        public List<Codeblock> Codeblocks = new List<Codeblock>();
    }

    /// <summary>
    /// The open project: the project file's data and the platform it targets.
    /// </summary>
    public class ProjectBase
    {
        public ProjectData Data;

        public TargetPlatformContainer TargetPlatformContainer;

        /// <summary>How the program's JSON files are read: fields included, enums by name.</summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() }
        };

        public static ProjectBase Load(string file)
        {
            ProjectData data;
            try
            {
                data = JsonSerializer.Deserialize<ProjectData>(System.IO.File.ReadAllText(file), JsonOptions);
            }
            catch (JsonException e)
            {
                throw new SimpleException($"The project file {Path.GetFileName(file)} could not be read: {e.Message}");
            }

            var platform = TargetPlatformContainer.Get(data.TargetPlatform);
            if (platform == null)
            {
                throw new SimpleException($"Unknown target platform '{data.TargetPlatform}'");
            }
            return new ProjectBase { Data = data, TargetPlatformContainer = platform };
        }
    }
}
