using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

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

        static readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SaveDataValues),
            new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        public SaveDataValues Data
        {
            get
            {
                if (data == null)
                {
                    if (File.Exists(FilePath))
                    {
                        using (var stream = File.OpenRead(FilePath))
                        {
                            data = (SaveDataValues)serializer.ReadObject(stream);
                        }
                    }
                    else
                    {
                        data = new SaveDataValues();
                    }
                }
                return data;
            }
        }

        public bool IsDirty
        {
            get => false;
            set
            {
                if (value)
                {
                    using (var stream = File.Create(FilePath))
                    {
                        serializer.WriteObject(stream, Data);
                    }
                }
            }
        }
    }
}
