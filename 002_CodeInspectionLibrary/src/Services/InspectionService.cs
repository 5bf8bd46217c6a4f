/*
 * Runs the Roslyn inspector first and falls back to the regex line matcher only when the first
 * pass reports nothing and useRegex is true. The two results are not merged: the caller gets
 * whichever inspector's result came last. InspectFiles applies the same rule list to each path and
 * returns one result per path, in input order.
 */
using CodeInspection.Library.Inspectors;
using CodeInspection.Library.Models;
using System.Collections.Generic;

namespace CodeInspection.Library.Services
{
    /// <summary>
    /// 檢查服務，負責協調不同檢查器的工作
    /// </summary>
    public class InspectionService
    {
        private readonly ICodeInspector _fileInspector;
        private readonly ICodeInspector _roslynInspector;

        /// <summary>
        /// 初始化InspectionService的新實例
        /// </summary>
        public InspectionService()
        {
            // Both inspectors are created once here and shared by all calls on this instance.
            _fileInspector = new FileInspector();
            _roslynInspector = new RoslynInspector();
        }

        /// <summary>
        /// 檢查多個文件
        /// </summary>
        /// <param name="filePaths">文件路徑列表</param>
        /// <param name="rules">檢查規則列表</param>
        /// <param name="useRegex">是否使用正則表達式（文件檢查器）</param>
        /// <returns>檢查結果列表</returns>
        public List<InspectionResult> InspectFiles(List<string> filePaths, List<InspectionRule> rules, bool useRegex = true)
        {
            var results = new List<InspectionResult>();

            foreach (var filePath in filePaths)
            {
                // Files are inspected one after another. An exception from one file stops the
                // loop, and the results gathered so far are not returned.
                results.Add(InspectFile(filePath, rules, useRegex));
            }

            return results;
        }

        /// <summary>
        /// 檢查單個文件
        /// </summary>
        /// <param name="filePath">文件路徑</param>
        /// <param name="rules">檢查規則列表</param>
        /// <param name="useRegex">是否使用正則表達式（文件檢查器）</param>
        /// <returns>檢查結果</returns>
        public InspectionResult InspectFile(string filePath, List<InspectionRule> rules, bool useRegex = true)
        {
            // 首先嘗試使用Roslyn分析C#文件
            var result = _roslynInspector.InspectFile(filePath, rules);

            // 如果沒有結果且用戶要求使用正則表達式，則使用文件檢查器
            if (result.Violations.Count == 0 && useRegex)
            {
                // The regex result replaces the Roslyn result entirely. With useRegex false, a
                // result with zero violations is returned as it is.
                result = _fileInspector.InspectFile(filePath, rules);
            }

            return result;
        }

        /// <summary>
        /// 檢查代碼內容
        /// </summary>
        /// <param name="content">代碼內容</param>
        /// <param name="rules">檢查規則列表</param>
        /// <param name="useRegex">是否使用正則表達式（文件檢查器）</param>
        /// <returns>檢查結果</returns>
        public InspectionResult InspectContent(string content, List<InspectionRule> rules, bool useRegex = true)
        {
            // 首先嘗試使用Roslyn分析C#代碼
            var result = _roslynInspector.InspectContent(content, rules);

            // 如果沒有結果且用戶要求使用正則表達式，則使用文件檢查器
            if (result.Violations.Count == 0 && useRegex)
            {
                // Same fallback rule as InspectFile, applied to text held in memory instead of a
                // file.
                result = _fileInspector.InspectContent(content, rules);
            }

            return result;
        }
    }
} 
