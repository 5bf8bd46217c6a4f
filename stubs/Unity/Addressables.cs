// Stand-in for Unity's Addressables editor package (UnityEditor.AddressableAssets): the settings
// asset with profiles, groups (kept inside the settings asset), group templates and data builders.
// BuildPlayerContent runs the active builder; the packed-mode builder writes, into the active
// profile's RemoteBuildPath, per group <group>_assets_all_<hash>.bundle and
// <group>_scenes_all_<hash>.bundle (zips of the entries' bytes by address), one
// <default group>_unitybuiltinshaders_<hash>.bundle and catalog_<version>.json/.hash.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEditor.AddressableAssets.Build;
using UnityEditor.AddressableAssets.Settings;
using UnityEngine;

namespace UnityEditor.AddressableAssets
{
    public static class AddressableAssetSettingsDefaultObject
    {
        /// <summary>
        /// Reads only the default asset path, whereas Addressables first uses the settings
        /// registered as an EditorBuildSettings config object.
        /// </summary>
        public static AddressableAssetSettings Settings =>
            AssetDatabase.LoadAssetAtPath<AddressableAssetSettings>("Assets/AddressableAssetsData/AddressableAssetSettings.asset");
    }
}

namespace UnityEditor.AddressableAssets.Settings
{
    public class AddressableAssetProfileSettings
    {
        public class Profile
        {
            public string id;
            public string profileName;
            public List<string> variables = new List<string>();
        }

        public List<Profile> profiles = new List<Profile>();

        public string GetProfileId(string profileName) => profiles.FirstOrDefault(p => p.profileName == profileName)?.id;

        /// <summary>A variable is stored as "Name=Value".</summary>
        internal string GetValue(string profileId, string variable) =>
            profiles.FirstOrDefault(p => p.id == profileId)?.variables
                .Where(v => v.StartsWith(variable + "=")).Select(v => v.Substring(variable.Length + 1)).FirstOrDefault();
    }

    public class AddressableAssetEntry
    {
        public string guid;
        public string address;

        public string AssetPath => AssetDatabase.GUIDToAssetPath(guid);

        /// <summary>
        /// This stub ignores postEvent and marks nothing dirty; Addressables also flags the entry
        /// as modified in its settings.
        /// </summary>
        public void SetAddress(string addr, bool postEvent = true) => address = addr;
    }

    public class AddressableAssetGroupSchema : ScriptableObject
    {
    }

    public class AddressableAssetGroup : ScriptableObject
    {
        public List<string> schemaTypes = new List<string>();
        public List<AddressableAssetEntry> entries = new List<AddressableAssetEntry>();

        public string Name => name;

        /// <summary>
        /// Empty in this stub; in Addressables it marks the group dirty and passes the event on to
        /// the settings.
        /// </summary>
        public void SetDirty(AddressableAssetSettings.ModificationEvent modificationEvent, object eventData, bool postEvent, bool groupModified = false) { }
    }

    public class AddressableAssetGroupTemplate : ScriptableObject
    {
        public List<string> schemaTypes = new List<string>();

        public Type[] GetTypes() => schemaTypes.Select(AssetDatabase.FindType).ToArray();

        public void ApplyToAddressableAssetGroup(AddressableAssetGroup group) => group.schemaTypes = schemaTypes.ToList();
    }

    public static class ProjectConfigData
    {
        public static bool GenerateBuildLayout;
    }

    public class AddressableAssetSettings : ScriptableObject
    {
        public enum ModificationEvent { EntryMoved }

        public AddressableAssetProfileSettings profileSettings = new AddressableAssetProfileSettings();
        public string activeProfileId;
        public int ActivePlayerDataBuilderIndex;
        public List<ScriptableObject> DataBuilders = new List<ScriptableObject>();
        public List<ScriptableObject> GroupTemplateObjects = new List<ScriptableObject>();
        /// <summary>The first group is the default one.</summary>
        public List<AddressableAssetGroup> groups = new List<AddressableAssetGroup>();

        public AddressableAssetGroup FindGroup(string name) => groups.FirstOrDefault(g => g.Name == name);

        public void RemoveGroup(AddressableAssetGroup g)
        {
            groups.Remove(g);
            EditorUtility.SetDirty(this);
        }

        /// <summary>
        /// This stub ignores setAsDefaultGroup, readOnly, postEvent and schemasToCopy and keeps
        /// only the schema type names; Addressables saves the group as an asset of its own, with
        /// schema instances.
        /// </summary>
        public AddressableAssetGroup CreateGroup(string groupName, bool setAsDefaultGroup, bool readOnly, bool postEvent,
            List<AddressableAssetGroupSchema> schemasToCopy, params Type[] types)
        {
            var group = CreateInstance<AddressableAssetGroup>();
            group.name = groupName;
            group.schemaTypes = types.Select(t => t.FullName).ToList();
            groups.Add(group);
            EditorUtility.SetDirty(this);
            return group;
        }

        /// <summary>Moves the asset's entry (made with its path as address) into the group; null for an unknown GUID.</summary>
        public AddressableAssetEntry CreateOrMoveEntry(string guid, AddressableAssetGroup targetParent, bool readOnly = false, bool postEvent = true)
        {
            string path = AssetDatabase.GUIDToAssetPath(guid);
            if (path == "") return null;
            foreach (var g in groups) g.entries.RemoveAll(e => e.guid == guid);
            var entry = new AddressableAssetEntry { guid = guid, address = path };
            targetParent.entries.Add(entry);
            EditorUtility.SetDirty(this);
            return entry;
        }

        public void SetDirty(ModificationEvent modificationEvent, object eventData, bool postEvent, bool settingsModified = false) =>
            EditorUtility.SetDirty(this);

        public static void BuildPlayerContent(out AddressablesPlayerBuildResult result)
        {
            var settings = AddressableAssetSettingsDefaultObject.Settings;
            try
            {
                result = ((IDataBuilder)settings.DataBuilders[settings.ActivePlayerDataBuilderIndex]).BuildData(settings);
            }
            catch (Exception e)
            {
                result = new AddressablesPlayerBuildResult { Error = e.Message };
            }
        }
    }
}

namespace UnityEditor.AddressableAssets.Settings.GroupSchemas
{
    public class BundledAssetGroupSchema : AddressableAssetGroupSchema
    {
    }

    public class ContentUpdateGroupSchema : AddressableAssetGroupSchema
    {
    }
}

namespace UnityEditor.AddressableAssets.Build
{
    public class AddressablesPlayerBuildResult
    {
        public string Error;
    }

    public interface IDataBuilder
    {
        AddressablesPlayerBuildResult BuildData(AddressableAssetSettings settings);
    }
}

namespace UnityEditor.AddressableAssets.Build.DataBuilders
{
    /// <summary>Fast mode plays from the AssetDatabase and builds no content.</summary>
    public class BuildScriptFastMode : ScriptableObject, IDataBuilder
    {
        public AddressablesPlayerBuildResult BuildData(AddressableAssetSettings settings) =>
            new AddressablesPlayerBuildResult { Error = "Use Asset Database (fast mode) builds no content." };
    }

    public class BuildScriptPackedMode : ScriptableObject, IDataBuilder
    {
        public AddressablesPlayerBuildResult BuildData(AddressableAssetSettings settings)
        {
            string remote = settings.profileSettings.GetValue(settings.activeProfileId, "RemoteBuildPath");
            if (remote == null) return new AddressablesPlayerBuildResult { Error = "The active profile has no RemoteBuildPath." };
            // Only [BuildTarget] is replaced here, whereas Addressables evaluates every [ ] and {
            // } reference in a profile path.
            string output = remote.Replace("[BuildTarget]", EditorUserBuildSettings.activeBuildTarget.ToString());
            Directory.CreateDirectory(output);
            var catalog = new JObject();
            var layout = new StringBuilder();

            string Write(string group, string kind, IEnumerable<(string address, byte[] bytes)> contents)
            {
                var stream = new MemoryStream();
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var (address, bytes) in contents)
                    {
                        using var entry = zip.CreateEntry(address).Open();
                        entry.Write(bytes);
                    }
                }
                byte[] data = stream.ToArray();
                string bundle = $"{group.ToLowerInvariant().Replace(" ", "")}_{kind}_{Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant()}.bundle";
                File.WriteAllBytes(Path.Combine(output, bundle), data);
                layout.AppendLine($"{bundle} ({data.Length} bytes)");
                return bundle;
            }

            foreach (var group in settings.groups)
            {
                foreach (bool scenes in new[] { false, true })
                {
                    var entries = group.entries.Where(e => e.AssetPath.EndsWith(".unity") == scenes).ToList();
                    if (entries.Count == 0) continue;
                    var missing = entries.FirstOrDefault(e => !File.Exists(e.AssetPath));
                    if (missing != null) return new AddressablesPlayerBuildResult { Error = $"Asset {missing.guid} of {missing.address} is missing." };
                    string bundle = Write(group.Name, scenes ? "scenes_all" : "assets_all",
                        entries.Select(e => (e.address, File.ReadAllBytes(e.AssetPath))));
                    foreach (var e in entries)
                    {
                        // The catalog here is a plain map from address to bundle name;
                        // Addressables writes content catalog data with internal IDs and encoded
                        // keys.
                        catalog[e.address] = bundle;
                        layout.AppendLine($"  {e.address} <- {e.AssetPath}");
                    }
                }
            }
            Write(settings.groups[0].Name, "unitybuiltinshaders", new[] { ("unitybuiltinshaders", Encoding.UTF8.GetBytes("built-in shaders")) });

            string version = DateTime.UtcNow.ToString("yyyy.MM.dd.HH.mm.ss");
            string json = catalog.ToString(Formatting.Indented);
            File.WriteAllText(Path.Combine(output, $"catalog_{version}.json"), json);
            File.WriteAllText(Path.Combine(output, $"catalog_{version}.hash"), Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(json))).ToLowerInvariant());
            if (ProjectConfigData.GenerateBuildLayout)
            {
                Directory.CreateDirectory("Library/com.unity.addressables");
                File.WriteAllText("Library/com.unity.addressables/buildlayout.txt", layout.ToString());
            }
            return new AddressablesPlayerBuildResult();
        }
    }
}
