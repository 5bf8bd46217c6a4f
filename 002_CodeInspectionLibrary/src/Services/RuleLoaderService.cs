/*
 * Loads inspection rules from a JSON array on disk. If the file does not exist, it falls back to a
 * built-in set of six rules. Each call builds new rule objects, so callers may change the returned
 * list and its rules freely.
 */
using CodeInspection.Library.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace CodeInspection.Library.Services
{
    /// <summary>
    /// 規則加載服務，負責從檔案載入檢查規則
    /// </summary>
    public class RuleLoaderService
    {
        /// <summary>
        /// 從JSON檔案載入規則
        /// </summary>
        /// <param name="rulesPath">規則檔案路徑</param>
        /// <returns>規則列表</returns>
        public List<InspectionRule> LoadRules(string rulesPath)
        {
            // Only a missing file brings in the defaults. An existing file that holds an empty
            // array gives no rules at all.
            if (!File.Exists(rulesPath))
            {
                // 沒有規則檔案時返回預設規則
                return GetDefaultRules();
            }

            var jsonContent = File.ReadAllText(rulesPath);
            // Deserialization goes through the parameterless constructor, so properties absent
            // from the JSON keep their initial values, such as Severity Error and RuleType Method.
            // Malformed JSON throws a Newtonsoft.Json exception to the caller.
            var rules = JsonConvert.DeserializeObject<List<InspectionRule>>(jsonContent);
            // A file whose content is the JSON literal null deserializes to null, which becomes an
            // empty list here.
            return rules ?? new List<InspectionRule>();
        }

        /// <summary>
        /// 獲取預設檢查規則
        /// </summary>
        /// <returns>預設規則列表</returns>
        private List<InspectionRule> GetDefaultRules()
        {
            // 預設規則
            var defaultRules = new List<InspectionRule>
            {
                new InspectionRule {
                    // The patterns have no word boundaries or end anchors. So CS003 also matches a
                    // using line for System.Reflection.Emit, and CS005 matches any line that
                    // contains that text, including comments and longer names.
                    Id = "CS001",
                    Name = "禁用Console.WriteLine",
                    Description = "生產環境代碼中不應使用Console.WriteLine",
                    Pattern = @"Console\.WriteLine\(",
                    Message = "禁止使用Console.WriteLine，請使用日誌系統",
                    Severity = "Warning",
                    RuleType = "Method"
                },
                new InspectionRule {
                    Id = "CS002",
                    Name = "禁用Thread.Sleep",
                    Description = "不應使用Thread.Sleep阻塞執行緒",
                    Pattern = @"Thread\.Sleep\(",
                    Message = "禁止使用Thread.Sleep，請使用非阻塞延遲方法",
                    Severity = "Error",
                    RuleType = "Method"
                },
                new InspectionRule {
                    Id = "CS003",
                    Name = "禁用System.Reflection命名空間",
                    Description = "不建議在生產代碼中直接使用System.Reflection命名空間",
                    Pattern = @"using\s+System\.Reflection",
                    Message = "禁止直接使用System.Reflection命名空間，請使用安全的替代方案",
                    Severity = "Warning",
                    RuleType = "Namespace"
                },
                new InspectionRule {
                    Id = "CS004",
                    Name = "禁用System.Runtime.InteropServices命名空間",
                    Description = "不建議在生產代碼中直接使用System.Runtime.InteropServices命名空間",
                    Pattern = @"using\s+System\.Runtime\.InteropServices",
                    Message = "禁止直接使用System.Runtime.InteropServices命名空間，存在潛在安全風險",
                    Severity = "Error",
                    RuleType = "Namespace"
                },
                new InspectionRule {
                    Id = "CS005",
                    Name = "禁用ForbiddenClass類別名稱",
                    Description = "不允許使用ForbiddenClass作為類別名稱",
                    Pattern = @"ForbiddenClass",
                    Message = "禁止使用類別名稱 ForbiddenClass，請選擇其他名稱",
                    Severity = "Error",
                    RuleType = "Classname"
                },
                new InspectionRule {
                    Id = "CS006",
                    Name = "禁用System.IO.Path類別",
                    Description = "不允許使用System.IO.Path類別",
                    Pattern = @"System\.IO\.Path",
                    Message = "禁止使用System.IO.Path類別，請使用安全的替代方案",
                    Severity = "Warning",
                    RuleType = "Classname"
                }
            };
            
            // A fresh list is built on every call, so no two callers share it.
            return defaultRules;
        }
    }
} 
