/*
 * Keeps per-platform key/value settings in memory and stores them in a file of [platform] sections
 * and key=value lines. Load fills the table from that file, and Save writes it back in sorted key
 * order. Get resolves a key by walking from a platform up through its parents, and Repair adds
 * missing keys from each container's declared properties.
 */
using Assets.Scripts.Containers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Properties {
    public static SortedDictionary<String, PropertiesPlatform> PropertyPlatforms = new SortedDictionary<String, PropertiesPlatform>();

    public class PropertiesPlatform {
        public SortedDictionary<String, String> Properties = new SortedDictionary<String, String>();
    }

    public static void Load() {
        // A missing file leaves the current table untouched rather than clearing it.
        if (!File.Exists(SaveData.PropertiesFile)) {
            return;
        }

        PropertyPlatforms.Clear();
        PropertiesPlatform currentPropertiesPlatform = null;

        foreach (String line in File.ReadAllLines(SaveData.PropertiesFile)) {
            if (line.StartsWith("[") && line.Contains("]")) {
                int endIndex = line.IndexOf(']');
                // Takes the text between the opening bracket and the first ']', so "[pc]" gives
                // "pc"; lines before the first section header are skipped because no platform is
                // current yet.
                string platform = line.Substring(1, endIndex - 1);
                if (!PropertyPlatforms.ContainsKey(platform)) {
                    PropertyPlatforms[platform] = new PropertiesPlatform();
                }
                currentPropertiesPlatform = PropertyPlatforms[platform];
            } else if (currentPropertiesPlatform != null) {
                // Splitting at the first '=' lets values contain '='; a repeated key keeps the
                // last value read.
                int splitIndex = line.IndexOf('=');
                if (splitIndex != -1) {
                    string key = line.Substring(0, splitIndex);
                    string value = line.Substring(splitIndex + 1);
                    currentPropertiesPlatform.Properties[key] = value;
                }
            }
        }
    }

    public static void Save() {
        List<String> lines = new List<string>();

        foreach (String platform in PropertyPlatforms.Keys) {
            // A blank line separates sections, but none is written before the first.
            if (lines.Count > 0) {
                lines.Add("");
            }

            lines.Add("[" + platform + "]");
            PropertiesPlatform propertiesPlatform = PropertyPlatforms[platform];

            foreach (String key in propertiesPlatform.Properties.Keys) {
                lines.Add(key + "=" + propertiesPlatform.Properties[key]);
            }
        }

        File.WriteAllLines(SaveData.PropertiesFile, lines);
    }

    public static String Get(String key, String defaultValue = "", TargetPlatformContainer targetPlatform = null) {
        key = key.ToLowerInvariant();

        // When not specified, system platform filter is default
        if (targetPlatform == null) {
            targetPlatform = Singleton<Manager>.Instance.ProjectBase.TargetPlatformContainer;
        }

        // A missing or empty value falls back to the parent platform: looking up "Name" on a child
        // whose value is empty, with a parent holding "x", uses the key "name" and returns "x";
        // past the root, defaultValue is returned.
        if (!PropertyPlatforms.ContainsKey(targetPlatform.ID) || !PropertyPlatforms[targetPlatform.ID].Properties.ContainsKey(key) || string.IsNullOrEmpty(PropertyPlatforms[targetPlatform.ID].Properties[key])) {
            if (targetPlatform.Parent != null) {
                return Get(key, defaultValue, targetPlatform.Parent);
            }

            return defaultValue;
        } else {
            // Property is found
            return PropertyPlatforms[targetPlatform.ID].Properties[key];
        }
    }

    // When using defaults in JSON, they may not be picked up here without creating some placeholders
    public static bool Repair(TargetPlatformContainer container) {
        bool repaired = false;

        if (container.Data.Properties != null) {
            foreach (String pair in container.Data.Properties) {
                string key = pair;
                string value = "";

                // Entries without '=' become keys with an empty value; existing keys are never
                // overwritten, so only placeholders are added, and the result is true if any
                // section or key was added anywhere up the parent chain.
                int splitIndex = pair.IndexOf("=");
                if (splitIndex > -1) {
                    key = pair.Substring(0, splitIndex);
                    value = pair.Substring(splitIndex + 1);
                }

                if (!PropertyPlatforms.ContainsKey(container.ID)) {
                    PropertyPlatforms.Add(container.ID, new PropertiesPlatform());
                    repaired = true;
                }

                if (!PropertyPlatforms[container.ID].Properties.ContainsKey(key)) {
                    PropertyPlatforms[container.ID].Properties[key] = value;
                    repaired = true;
                }
            }
        }

        if (container.Parent != null) {
            repaired |= Repair(container.Parent);
        }

        return repaired;
    }
}
