/*
 * Matches each rule's regular expression against source text one line at a time and turns every
 * hit into a violation record. InspectFile reads the whole file and hands its text to
 * InspectContent, which does the splitting and matching. Only the result that InspectFile builds
 * carries the file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using CodeInspection.Library.Models;

namespace CodeInspection.Library.Inspectors
{
    /// <summary>
    /// 文件檢查器，負責使用正則表達式檢查文件內容
    /// </summary>
    public class FileInspector : ICodeInspector
    {
        /// <summary>
        /// 檢查指定檔案
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        /// <param name="rules">檢查規則列表</param>
        /// <returns>檢查結果</returns>
        public InspectionResult InspectFile(string filePath, List<InspectionRule> rules)
        {
            var result = new InspectionResult { FilePath = filePath };

            // A missing file is not an error: the result keeps the path and has an empty violation
            // list.
            if (!File.Exists(filePath))
            {
                return result;
            }

            string fileContent = File.ReadAllText(filePath);
            var contentInspectionResult = InspectContent(fileContent, rules);

            // 複製結果
            result.Violations = contentInspectionResult.Violations;

            return result;
        }

        /// <summary>
        /// 檢查提供的內容
        /// </summary>
        /// <param name="content">代碼內容</param>
        /// <param name="rules">檢查規則列表</param>
        /// <returns>檢查結果</returns>
        public InspectionResult InspectContent(string content, List<InspectionRule> rules)
        {
            var result = new InspectionResult();
            
            // Null or empty text gives an empty result without the rules being read.
            if (string.IsNullOrEmpty(content))
            {
                return result;
            }
            
            // 按行分割內容進行逐行檢查
            string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            
            // The split keeps empty lines, so the array index plus one stays equal to the source
            // line number. "\r\n" is listed first so that a CRLF pair counts as one break, not
            // two.
            for (int lineNumber = 0; lineNumber < lines.Length; lineNumber++)
            {
                string line = lines[lineNumber];
                
                // Each rule is tested once per line, so a line gives at most one violation per
                // rule even when the pattern matches several times. Violations come out ordered by
                // line, then by rule order.
                foreach (var rule in rules)
                {
                    // 使用正則表達式檢查這一行
                    Match match = Regex.Match(line, rule.Pattern);
                    
                    if (match.Success)
                    {
                        // 記錄違規
                        result.Violations.Add(new InspectionResult.Violation
                        {
                            Rule = rule,
                            LineNumber = lineNumber + 1, // 因為從0開始，所以+1
                            LineContent = line.Trim(),
                            Message = string.IsNullOrEmpty(rule.Message) ? 
                                $"違反規則 {rule.Name}" : 
                                rule.Message
                        });
                    }
                }
            }
            
            return result;
        }
    }
} 
