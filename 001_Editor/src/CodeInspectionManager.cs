/*
 * Checks the creator's script folder for forbidden code patterns. RunInspection asks the template
 * config for its script asset and uses that asset's folder as the root. It gathers every .cs and
 * .js file below that folder and passes them, with the rule list from CodeInspectionRules, to
 * InspectionService. Results go to the Console, and to a text report when outputPath is set. It
 * returns true when no file has a violation or when there is no script asset to check, and false
 * on any violation, a missing folder or an exception.
 */
using UnityEditor;
using UnityEngine;
using System.IO;
using System.Linq;
using CodeInspection.Library.Services;
using CodeInspection.Library.Models;
using System.Collections.Generic;
using IxmeZa.SDK.Editor;

public static class CodeInspectionManager
{
    /// <summary>
    /// Comma-separated list; each entry is trimmed and turned into a search pattern, so ".cs,.js"
    /// yields *.cs and *.js.
    /// </summary>
    private static string extensions = ".cs,.js";
    /// <summary>
    /// Stays empty unless assigned, and OutputResults runs only when it is not empty, so by default
    /// no report file is written.
    /// </summary>
    private static string outputPath = "";

    public static bool RunInspection()
    {
        try
        {
            Debug.Log("程式碼檢測系統 v1.0");
            Debug.Log($"執行時間: {System.DateTime.Now}");

            // 獲取設定路徑
            string asmdefPath = GetAddressableSettingObjectAsmdefPath();

            // 處理空白路徑
            if (string.IsNullOrEmpty(asmdefPath))
            {
                Debug.Log("AddressableSettingObject中的asmdef為空，檢測視為成功。");
                return true;
            }

            // 路徑驗證
            if (!Directory.Exists(Path.GetDirectoryName(asmdefPath)))
            {
                Debug.LogError($"指定的路徑不存在: {Path.GetDirectoryName(asmdefPath)}");
                return false;
            }

            // 解析擴展名
            var extensionsList = extensions.Split(',')
                .Select(e => e.Trim())
                .ToList();
            Debug.Log($"將檢測以下副檔名的檔案: {string.Join(", ", extensionsList)}");

            // 收集檔案
            var filesToInspect = new List<string>();
            var inspectionRoot = Path.GetDirectoryName(asmdefPath);

            foreach (var ext in extensionsList)
            {
                // SearchOption.AllDirectories includes every subfolder, so scripts nested anywhere
                // under the asmdef folder are inspected too.
                filesToInspect.AddRange(Directory.GetFiles(inspectionRoot, $"*{ext}", SearchOption.AllDirectories));
            }

            Debug.Log($"找到 {filesToInspect.Count} 個檔案需要檢測");

            // 執行檢測
            var inspectionService = new InspectionService();
            var results = inspectionService.InspectFiles(filesToInspect, CodeInspectionRules.GetRules(), true);

            // 顯示結果
            bool hasIssues = DisplayResults(results);

            // 輸出檔案
            if (!string.IsNullOrEmpty(outputPath))
            {
                OutputResults(results, outputPath);
            }

            return !hasIssues;
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"執行過程中發生錯誤: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Returns the project-relative path of templateConfig.scriptAsset, or null when the asset is
    /// missing; an asset that is not in the AssetDatabase yields an empty string, which
    /// RunInspection treats the same as null. A config that cannot be loaded throws, so the
    /// inspection fails.
    /// </summary>
    private static string GetAddressableSettingObjectAsmdefPath()
    {
        IxmeZa.SDK.Editor.TemplateConfig templateConfig = ConfigWindow.GetTemplateConfig();
        if (templateConfig == null)
        {
            throw new System.InvalidOperationException("Could not get templateConfig");
        }

        // 檢查是否有引用腳本資產
        if (templateConfig.scriptAsset == null)
        {
            Debug.Log("templateConfig.scriptAsset is null - no code inspection needed");
            return null;
        }

        string currentAssetPath = AssetDatabase.GetAssetPath(templateConfig.scriptAsset);
        Debug.Log($"Inspection target path: {currentAssetPath}");

        return currentAssetPath;
    }


    /// <summary>
    /// Logs a summary and then one line per violation, grouped by file, and returns whether any
    /// file had a violation; the separator and the summary go through LogError even when nothing
    /// was found.
    /// </summary>
    private static bool DisplayResults(List<InspectionResult> results)
    {
        var issues = results.Where(r => r.Violations.Any()).ToList();
        bool hasIssues = issues.Any();

        Debug.LogError("--------------------------");
        Debug.LogError($"檢測完成。共檢測 {results.Count} 個檔案，發現 {issues.Count} 個檔案存在違規");

        if (hasIssues)
        {
            Debug.LogError("\n違規詳情:");
            foreach (var result in issues)
            {
                Debug.LogError($"\n檔案: {result.FilePath}");
                foreach (var v in result.Violations)
                {
                    Debug.LogError($"  - 第 {v.LineNumber} 行: {v.Message}");
                }
            }
        }
        else
        {
            Debug.Log("恭喜！未發現任何違規。");
        }
        return hasIssues;
    }

    /// <summary>
    /// Writes the same report that DisplayResults logs to the file at outputPath, replacing any
    /// existing content; write errors are logged and swallowed, so a failed report never changes
    /// RunInspection's result.
    /// </summary>
    private static void OutputResults(List<InspectionResult> results, string outputPath)
    {
        try
        {
            using (var writer = new StreamWriter(outputPath))
            {
                writer.WriteLine($"程式碼檢測報告 - {System.DateTime.Now}");
                writer.WriteLine("======================================");

                var issues = results.Where(r => r.Violations.Any()).ToList();
                writer.WriteLine($"檢測完成。共檢測 {results.Count} 個檔案，發現 {issues.Count} 個檔案存在違規");

                if (issues.Any())
                {
                    writer.WriteLine("\n違規詳情:");
                    foreach (var result in issues)
                    {
                        writer.WriteLine($"\n檔案: {result.FilePath}");
                        foreach (var v in result.Violations)
                        {
                            writer.WriteLine($"  - 第 {v.LineNumber} 行: {v.Message}");
                        }
                    }
                }
                else
                {
                    writer.WriteLine("恭喜！未發現任何違規。");
                }
                Debug.Log($"檢測報告已保存至 {outputPath}");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"保存報告時發生錯誤: {ex.Message}");
        }
    }
}
