using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Assets.Scripts.Entities.Project;
using UnityEngine;

namespace Assets.Scripts.Containers
{
    /// <summary>
    /// A platform a project can target, read from TargetPlatforms.json in the streaming assets. A
    /// platform with a Parent falls back on the parent's properties.
    /// </summary>
    public class TargetPlatformContainer
    {
        public class TargetPlatformData
        {
            /// <summary>The default properties, as "key=value" lines.</summary>
            public List<string> Properties;
            public List<string> Features;
        }

        public string ID;
        public string ParentID;
        public TargetPlatformData Data;

        [JsonIgnore]
        public TargetPlatformContainer Parent;

        static List<TargetPlatformContainer> all;

        public bool HasFeature(Scorpion.Entities.TargetPlatformFeatures feature)
        {
            return Data.Features != null && Data.Features.Contains(feature.ToString());
        }

        /// <summary>
        /// The platform with this ID, or null for an unknown one.
        /// </summary>
        public static TargetPlatformContainer Get(string id)
        {
            if (all == null)
            {
                all = JsonSerializer.Deserialize<List<TargetPlatformContainer>>(
                    File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "TargetPlatforms.json")), ProjectBase.JsonOptions);
                foreach (TargetPlatformContainer platform in all)
                {
                    platform.Parent = all.FirstOrDefault(p => p.ID == platform.ParentID);
                }
            }
            return all.FirstOrDefault(p => p.ID == id);
        }
    }
}
