/*
 * Keeps the editor's settings as a string dictionary in a JSON file at FilePath, loaded lazily and
 * saved by setting IsDirty.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Assets.Scripts.Entities.Project;

namespace Assets.Scripts.Containers
{
    /// <summary>
    /// The editor's settings file: read on first use, written whenever IsDirty is set.
    /// </summary>
    public class SaveDataContainer
    {
        public class SaveDataValues
        {
            public Dictionary<string, string> Values = new Dictionary<string, string>();
        }

        public string FilePath;

        SaveDataValues data;

        public SaveDataValues Data
        {
            get
            {
                if (data == null)
                {
                    // A missing file gives empty values; once loaded, later changes to the file
                    // are not read again.
                    data = File.Exists(FilePath) ? JsonSerializer.Deserialize<SaveDataValues>(File.ReadAllText(FilePath), ProjectBase.JsonOptions) : new SaveDataValues();
                }
                return data;
            }
        }

        public bool IsDirty
        {
            // Always reads false; setting it to true rewrites the whole file.
            get => false;
            set
            {
                if (value)
                {
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, ProjectBase.JsonOptions));
                }
            }
        }
    }
}
