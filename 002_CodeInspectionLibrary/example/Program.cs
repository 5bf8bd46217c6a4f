/*
 * Checks every .cs and .js file under the given folder and its subfolders against rules read from
 * a JSON file (rules.json when no second argument is given). It prints each violation as
 * path:line: message and then a total. The exit code is 2 when the folder argument is missing or
 * does not exist, 1 when any violation was found, and 0 otherwise. The rules are registered with
 * CodeInspectionServiceImpl and read back from it before InspectionService runs.
 */
using System;
using System.IO;
using System.Linq;
using CodeInspection.Library.Services;

namespace CodeInspection.Example
{
    /// <summary>
    /// 範例：檢查資料夾內所有 .cs 與 .js 檔案
    /// 用法: dotnet run --project 002_CodeInspectionLibrary/example -- FOLDER [RULES.json]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("用法: CodeInspection.Example FOLDER [RULES.json]");
                return 2;
            }

            // 載入規則（沒有規則檔案時使用預設規則）並註冊
            var rules = new RuleLoaderService().LoadRules(args.Length > 1 ? args[1] : "rules.json");
            var service = new CodeInspectionServiceImpl();
            service.RegisterRulesDirectly(rules);

            var files = Directory.GetFiles(args[0], "*.cs", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(args[0], "*.js", SearchOption.AllDirectories))
                .ToList();
            var results = new InspectionService().InspectFiles(files, service.GetRegisteredRules(), true);

            foreach (var result in results)
            {
                foreach (var v in result.Violations)
                {
                    Console.WriteLine($"{result.FilePath}:{v.LineNumber}: {v.Message}");
                }
            }

            int violations = results.Sum(r => r.Violations.Count);
            Console.WriteLine($"檢測完成。共檢測 {results.Count} 個檔案，發現 {violations} 個違規");
            return violations > 0 ? 1 : 0;
        }
    }
}
