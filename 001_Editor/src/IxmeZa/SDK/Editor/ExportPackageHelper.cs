/*
 * Exports a Unity package containing the addressable settings asset, the scene it references and
 * every folder under the directory holding its asmdef. Export creates the shared static
 * exportedAssetList, and addAsmdefPathRecursive appends to it. The recursive helper therefore has
 * to run after Export has created the list.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    public class ExportPackageHelper
    {
        static List<string> exportedAssetList;
        public static void Export()
        {
            exportedAssetList = new List<string>();
            exportedAssetList.Add(AddressableSettingManager.AddressableSettingObjectDefaultPath);
            AddressableSettingObject addressableSettingObject = AssetDatabase.LoadAssetAtPath<AddressableSettingObject>(AddressableSettingManager.AddressableSettingObjectDefaultPath);
            string sceneObjectAssetPath = AssetDatabase.GetAssetPath(addressableSettingObject.scene);
            string asmdefAssetPath = AssetDatabase.GetAssetPath(addressableSettingObject.asmdef);
            Debug.Log(sceneObjectAssetPath);
            // The directory is the asset path minus its last segment, so
            // Assets/Game/Scripts/Game.asmdef gives Assets/Game/Scripts.
            List<string> path = new List<string>(asmdefAssetPath.Split('/'));
            path.RemoveAt(path.Count - 1);
            string asmdefAssetDir = string.Join('/', path);
            Debug.Log(asmdefAssetDir);
            exportedAssetList.Add(sceneObjectAssetPath);
            if (addressableSettingObject.asmdef != null)
            {
                addAsmdefPathRecursive(asmdefAssetDir);
            }
            // Recurse and IncludeDependencies make the package also carry folder contents and
            // referenced assets; the result is written under Assets.
            AssetDatabase.ExportPackage(exportedAssetList.ToArray(), "Assets/IxmeZaExportPackage.unitypackage", ExportPackageOptions.Recurse | ExportPackageOptions.IncludeDependencies);
        }

        /// <summary>
        /// Depth-first: each folder is added before its subfolders, so the start folder and every
        /// descendant end up in the list.
        /// </summary>
        public static void addAsmdefPathRecursive(string dir)
        {
            Debug.Log(dir);
            exportedAssetList.Add(dir);
            string[] subFolders = AssetDatabase.GetSubFolders(dir);
            foreach (string subFolder in subFolders)
            {
                addAsmdefPathRecursive(subFolder);
            }
        }
    }
}
