using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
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

        [IgnoreDataMember]
        BigGustave.Png png;

        public string FullPath => Functions.FixPath(SaveData.ProjectPath + File);

        /// <summary>
        /// The file read as a PNG image, once.
        /// </summary>
        [IgnoreDataMember]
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

    public class ProjectData
    {
        public string TargetPlatform;
        public List<ProjectAsset> Fonts = new List<ProjectAsset>();
        public List<ProjectAsset> NumberFonts = new List<ProjectAsset>();
    }

    /// <summary>
    /// The open project: the project file's data and the platform it targets.
    /// </summary>
    public class ProjectBase
    {
        public ProjectData Data;

        [IgnoreDataMember]
        public TargetPlatformContainer TargetPlatformContainer;

        public static ProjectBase Load(string file)
        {
            ProjectData data;
            try
            {
                using (var stream = System.IO.File.OpenRead(file))
                {
                    data = (ProjectData)new DataContractJsonSerializer(typeof(ProjectData),
                        new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true }).ReadObject(stream);
                }
            }
            catch (SerializationException e)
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
