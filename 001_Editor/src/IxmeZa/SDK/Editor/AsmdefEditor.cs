/*
 * Renames an assembly definition file in place. It reads the JSON, deserializes it into a private
 * mirror of the asmdef fields and replaces the name. It then writes the file back pretty-printed
 * and forces the editor to reimport, save and refresh so the new assembly name takes effect. The
 * method returns false only when the file is not found.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    public class AsmdefEditor
    {
        /// <summary>
        /// asmdefPath serves both as a file-system path and as an AssetDatabase path, so it has to
        /// be project-relative, for example under Assets/.
        /// </summary>
        public static bool WriteSceneAsmdef(string asmdefPath, string newAsmdefName)
        {
            if (!File.Exists(asmdefPath))
            {
                Debug.LogError("Asmdef file not found at path: " + asmdefPath);
                return false;
            }

            string asmdefContent = File.ReadAllText(asmdefPath);
            AsmdefData asmdefData = JsonUtility.FromJson<AsmdefData>(asmdefContent);

            // Update asmdef name
            asmdefData.name = newAsmdefName;
            // JsonUtility round-trips only the fields declared on AsmdefData, so any asmdef keys
            // not listed there are dropped when the file is rewritten; true pretty-prints the
            // output.
            asmdefContent = JsonUtility.ToJson(asmdefData, true);
            File.WriteAllText(asmdefPath, asmdefContent);
            EditorUtility.SetDirty(AssetDatabase.LoadAssetAtPath<Object>(asmdefPath));
            AssetDatabase.ImportAsset(asmdefPath, ImportAssetOptions.ForceUpdate);
            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh(ImportAssetOptions.ForceUpdate);
            return true;
        }

        /// <summary>
        /// Field names must match the asmdef JSON keys exactly, because JsonUtility maps by field
        /// name.
        /// </summary>
        [System.Serializable]
        private class AsmdefData
        {
            public string name;
            public string rootNamespace;
            public string[] references;
            public string[] includePlatforms;
            public string[] excludePlatforms;
            public bool allowUnsafeCode;
            public bool overrideReferences;
            public string[] precompiledReferences;
            public bool autoReferenced;
            public string[] defineConstraints;
            public VersionDefine[] versionDefines;
            public bool noEngineReferences;
        }

        [System.Serializable]
        private class VersionDefine
        {
            public string name;
            public string expression;
            public string define;
        }
    }
}
