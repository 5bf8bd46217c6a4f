/*
 * Menu-style entry points that chain the SDK's editor steps and show a note when each chain
 * finishes. The build chain reimports every VRM model, calls GetDllBytesHelper.CompileDll,
 * rebuilds the template's Addressables group with release addresses and then builds the bundles.
 * Export and import move content through a package. Two further methods change the asmdef name
 * from a command-line argument and compile the DLL bundle.
 */
using System;
using UnityEngine;
using UnityEditor;
using UnityEngine.SceneManagement;
using UnityEditor.AddressableAssets;
using UnityEditor.AddressableAssets.Settings;
using IxmeZa.SDK;
using System.Security.Cryptography;
using UnityEditor.AddressableAssets.Build;
using IxmeZa.SDK.Editor;

// ReSharper disable once CheckNamespace
public class AddressableTestManager
{
    public static void AddressableExportProcess()
    {
        // Step1: Export Package
        Debug.Log("Start Export Package...");
        ExportPackageHelper.Export();
        
        WarningLogEditor.ShowNote("Export Package done!");
    }

    public static void AddressableImportProcess()
    {
        // Step1: Import Package
        Debug.Log("Start Import Package...");
        // Imports the package from this fixed path without showing the import dialog, then saves
        // and refreshes so the new assets are picked up.
        AssetDatabase.ImportPackage("Assets/IxmeZaExportPackage.unitypackage", false);
        AssetDatabase.SaveAssets();
        AssetDatabase.Refresh();
        
        WarningLogEditor.ShowNote("Import Package done!");
    }

    public static void AddressableBuildProcess()
    {
        // Step2: Build bundle
        Debug.Log("Start Reimport VRM Process...");
        ReimportVRMProcess();
        Debug.Log("Start Build Process...");
        GetDllBytesHelper.CompileDll();
        AddressableSettingManager.SetGroup(false); 
        AddressableBuild.build();
        // The note is shown whatever AddressableBuild.build() returned; a failure only shows up in
        // the Console.
        WarningLogEditor.ShowNote("Run Build Process done!");
    }
    public static void ReimportVRMProcess()
    {
        string[] allAssets = AssetDatabase.GetAllAssetPaths();

        int total = allAssets.Length; 
        int processedCount = 0;


        foreach (string assetPath in allAssets)
        {
            // 确保只处理 Assets 文件夹下的资产
            if (assetPath.StartsWith("Assets/") && assetPath.EndsWith(".vrm"))
            {
                // Progress is measured against all project assets, not just VRM files, so the bar
                // moves with the position in the full list; an empty list never enters the loop,
                // so this line never divides by a zero total.
                EditorUtility.DisplayProgressBar($"Reimporting VRM Files", assetPath, (float)processedCount / total);
                AssetDatabase.ImportAsset(assetPath);
                Debug.Log("VRM 資產重新導入: " + assetPath);

            }

            processedCount++;
        }
        EditorUtility.ClearProgressBar();

        Debug.Log("所有 VRM 資產重新導入完成！");
    }

    public static void ChangeAsmdefName()
    {
        string targetName = null;

        // 获取命令行参数
        string[] args = Environment.GetCommandLineArgs();

        // 遍历所有命令行参数
        for (int i = 0; i < args.Length; i++)
        {
            // Takes the value that follows --targetName; a later --targetName overrides an earlier
            // one, and a flag that is the last argument is ignored.
            if (args[i] == "--targetName" && i + 1 < args.Length)
            {
                targetName = args[i + 1];
                Debug.Log($"Received myArg: {targetName}");
            }
        }

        if (targetName == null)
            Debug.LogError("No target name provided.");
        else
        {
            Debug.Log($"Changing asmdef name to: {targetName}");
            GetDllBytesHelper.ChangeAsmdefName(targetName);
        }
    }
    
    public static void CompileDllBundle()
    {
        Debug.Log("Compiling DLL Bundle...");
        GetDllBytesHelper.CompileDllBundle();
        Debug.Log("Compile DLL Bundle done!");
    }
}
