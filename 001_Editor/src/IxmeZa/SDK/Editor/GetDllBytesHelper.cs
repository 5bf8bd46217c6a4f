/*
 * Compiles the player scripts and copies the assembly named by the settings asset's asmdef into
 * Assets/TempData as a .dll.bytes text asset. CompileDll accepts only the fixed assembly name and
 * stores the copied asset back on the settings object. CompileDllBundle takes whatever name the
 * asmdef declares and also packs the copy into an AssetBundle under ServerData/<platform>. Both
 * use the private CompileDll overload and return false when no asmdef is assigned or the wanted
 * assembly is missing from the compile output. ChangeAsmdefName renames the asmdef through
 * AsmdefEditor.
 */
using System;
using System.IO;
using IxmeZa.SDK;
using UnityEngine;
using UnityEditor;
using UnityEngine.Scripting;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace IxmeZa.SDK.Editor
{
    public class GetDllBytesHelper
    {
        /// <summary>
        /// Project-relative path from which all three public methods load the settings asset; the
        /// asset must exist, because each method reads its asmdef field right away.
        /// </summary>
        public static string AddressableSettingObjectDefaultPath = "Assets/IxmeZaLibrary/AddressableSettingObject.asset";

        // replace 以 asmdefName or scriptName + .dll.bytes path 寫回 dllBytes
        private static string BuildFolder = "HotUpdateDll";
        private static string FixedAsmdefName = "IxmeZaCustomScripts";

        /// <summary>
        /// Minimal view of an asmdef: JsonUtility fills only name and ignores the other keys.
        /// </summary>
        [Serializable]
        public class AssemblyDefinition
        {
            public string name;
        }

        /// <summary>
        /// Returns false when no asmdef is assigned; otherwise returns the result of the rewrite.
        /// </summary>
        public static bool ChangeAsmdefName(string newName)
        {
            AddressableSettingObject addressableSettingObject =
                AssetDatabase.LoadAssetAtPath<AddressableSettingObject>(AddressableSettingObjectDefaultPath);

            if (addressableSettingObject.asmdef == null)
            {
                return false;
            }

            string asmdefAssetPath = AssetDatabase.GetAssetPath(addressableSettingObject.asmdef);
            return AsmdefEditor.WriteSceneAsmdef(asmdefAssetPath, newName);
        }


        public static bool CompileDll()
        {
            AddressableSettingObject addressableSettingObject =
                AssetDatabase.LoadAssetAtPath<AddressableSettingObject>(AddressableSettingObjectDefaultPath);

            if (addressableSettingObject.asmdef == null)
            {
                return false;
            }

            string dllPath = $"Assets/TempData/{FixedAsmdefName}.dll.bytes";

            // 讀取 asmdef 檔案
            TextAsset asmdefFile = AssetDatabase.LoadAssetAtPath<TextAsset>(AssetDatabase.GetAssetPath(addressableSettingObject.asmdef));

            // 使用 JsonUtility 來解析 asmdef 檔案內容
            AssemblyDefinition assemblyDef = JsonUtility.FromJson<AssemblyDefinition>(asmdefFile.text);

            // Only an asmdef whose name equals FixedAsmdefName is compiled here; ChangeAsmdefName
            // can set that name beforehand.
            if (!string.Equals(assemblyDef.name, FixedAsmdefName))
            {
                return false;
            }

            // 編譯失敗時沒有這個組件，不複製舊的 dll
            if (!CompileDll(BuildFolder, EditorUserBuildSettings.activeBuildTarget).assemblies.Contains($"{FixedAsmdefName}.dll"))
            {
                return false;
            }
            Directory.CreateDirectory("Assets/TempData");
            // ReplaceFile overwrites the destination, so the copy reflects the latest successful
            // compile; the .bytes extension makes Unity import it as a TextAsset.
            FileUtil.ReplaceFile($"{BuildFolder}/{FixedAsmdefName}.dll", dllPath);
            AssetDatabase.ImportAsset(dllPath, ImportAssetOptions.ForceUpdate);
            AssetDatabase.Refresh(ImportAssetOptions.ForceUpdate);
            // The copy has to be imported before it can be loaded and assigned; SetDirty followed
            // by SaveAssets persists the new reference on the settings asset.
            addressableSettingObject.asmdefDllBytes = AssetDatabase.LoadAssetAtPath<TextAsset>(dllPath);
            EditorUtility.SetDirty(addressableSettingObject);
            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();

            // 回傳成功 YY
            return true;
        }

        public static bool CompileDllBundle()
        {
            AddressableSettingObject addressableSettingObject =
                AssetDatabase.LoadAssetAtPath<AddressableSettingObject>(AddressableSettingObjectDefaultPath);

            if (addressableSettingObject.asmdef == null)
            {
                return false;
            }

            // 讀取 asmdef 檔案
            string asmdefPath = AssetDatabase.GetAssetPath(addressableSettingObject.asmdef);
            TextAsset asmdefFile = AssetDatabase.LoadAssetAtPath<TextAsset>(asmdefPath);

            // 使用 JsonUtility 來解析 asmdef 檔案內容
            AssemblyDefinition assemblyDef = JsonUtility.FromJson<AssemblyDefinition>(asmdefFile.text);
            // Unlike CompileDll, this uses the asmdef's own name, so an asmdef named Foo gives
            // Assets/TempData/Foo.dll.bytes.
            string dllPath = $"Assets/TempData/{assemblyDef.name}.dll.bytes";

            if (!CompileDll(BuildFolder, EditorUserBuildSettings.activeBuildTarget).assemblies.Contains($"{assemblyDef.name}.dll"))
            {
                return false;
            }
            Directory.CreateDirectory("Assets/TempData");
            FileUtil.ReplaceFile($"{BuildFolder}/{assemblyDef.name}.dll", dllPath);
            AssetDatabase.ImportAsset(dllPath, ImportAssetOptions.ForceUpdate);
            AssetDatabase.Refresh(ImportAssetOptions.ForceUpdate);

            BuildTarget activeBuildTarget = EditorUserBuildSettings.activeBuildTarget;
            string platform = activeBuildTarget.ToString();
            // Bundles go into a per-platform folder named after the BuildTarget value, so
            // StandaloneWindows64 gives ServerData/StandaloneWindows64.
            string outputPath = "ServerData/" + platform;
            Directory.CreateDirectory(outputPath);

            AssetBundleBuild[] builds = new AssetBundleBuild[1];
            // The bundle name joins templateName, the string from
            // AddressableSettingManager.gettime() and the assembly name, and ends in .bundle; the
            // copied .dll.bytes file is its only asset.
            builds[0] = new AssetBundleBuild
            {
                assetBundleName = $"{addressableSettingObject.templateName}{AddressableSettingManager.gettime()}-{assemblyDef.name}.bundle",
                assetNames = new[] { dllPath }
            };

            BuildPipeline.BuildAssetBundles(outputPath, builds, BuildAssetBundleOptions.None, EditorUserBuildSettings.activeBuildTarget);
            Debug.Log($"DLL bundle created at: {outputPath}/{assemblyDef.name}");

            return true;
        }

        /// <summary>
        /// Compiles all player scripts for the target's build target group into buildDir and
        /// returns the result whose assemblies list the callers check; both callers leave
        /// developmentBuild at false.
        /// </summary>
        private static UnityEditor.Build.Player.ScriptCompilationResult CompileDll(string buildDir, BuildTarget target, bool developmentBuild = false)
        {
            var group = BuildPipeline.GetBuildTargetGroup(target);
            var options = new UnityEditor.Build.Player.ScriptCompilationSettings
            {
                group = group,
                target = target,
                options = developmentBuild
                    ? UnityEditor.Build.Player.ScriptCompilationOptions.DevelopmentBuild
                    : UnityEditor.Build.Player.ScriptCompilationOptions.None,
            };
            Directory.CreateDirectory(buildDir);
            var result = UnityEditor.Build.Player.PlayerBuildInterface.CompilePlayerScripts(options, buildDir);
            Debug.Log("compile finish!!!");
            return result;
        }
    }
}
