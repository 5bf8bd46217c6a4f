using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CodeInspection.Library.Models;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CodeInspection.Library.Inspectors
{
    /// <summary>
    /// Roslyn 檢查器，解析 C# 語法樹，只檢查程式碼本身（不含註解與字串內容）
    /// </summary>
    public class RoslynInspector : ICodeInspector
    {
        /// <summary>
        /// 檢查指定檔案，只處理存在的 .cs 檔案
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        /// <param name="rules">檢查規則列表</param>
        /// <returns>檢查結果</returns>
        public InspectionResult InspectFile(string filePath, List<InspectionRule> rules)
        {
            var result = new InspectionResult { FilePath = filePath };

            if (!File.Exists(filePath) || !string.Equals(Path.GetExtension(filePath), ".cs", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            result.Violations = InspectContent(File.ReadAllText(filePath), rules).Violations;
            return result;
        }

        /// <summary>
        /// 依規則類型檢查 C# 內容：Namespace 對 using 指示詞，Method 對方法呼叫與建構，其他對去除註解與字串後的每一行
        /// </summary>
        /// <param name="content">代碼內容</param>
        /// <param name="rules">檢查規則列表</param>
        /// <returns>檢查結果</returns>
        public InspectionResult InspectContent(string content, List<InspectionRule> rules)
        {
            var result = new InspectionResult();

            if (string.IsNullOrEmpty(content))
            {
                return result;
            }

            SyntaxTree tree = CSharpSyntaxTree.ParseText(content);
            SyntaxNode root = tree.GetRoot();
            var sourceLines = tree.GetText().Lines;
            int LineOf(SyntaxNode node) => tree.GetLineSpan(node.Span).StartLinePosition.Line;

            // 每種規則類型要比對的 (行號, 程式碼文字)
            var usings = root.DescendantNodes().OfType<UsingDirectiveSyntax>()
                .Select(u => (LineOf(u), u.ToString())).ToList();
            var calls = new List<(int, string)>();
            foreach (var node in root.DescendantNodes())
            {
                if (node is InvocationExpressionSyntax call) calls.Add((LineOf(node), call.Expression + "("));
                if (node is ObjectCreationExpressionSyntax creation) calls.Add((LineOf(node), creation.Type + "("));
            }
            var lines = BlankCommentsAndStrings(root, content).Split('\n').Select((line, index) => (index, line)).ToList();

            var found = new SortedSet<(int line, int rule)>();
            for (int r = 0; r < rules.Count; r++)
            {
                var targets = rules[r].RuleType == "Namespace" ? usings : rules[r].RuleType == "Method" ? calls : lines;
                foreach (var (line, code) in targets)
                {
                    if (Regex.IsMatch(code, rules[r].Pattern))
                    {
                        found.Add((line, r));
                    }
                }
            }

            foreach (var (line, r) in found)
            {
                var rule = rules[r];
                result.Violations.Add(new InspectionResult.Violation
                {
                    Rule = rule,
                    LineNumber = line + 1, // 因為從0開始，所以+1
                    LineContent = sourceLines[line].ToString().Trim(),
                    Message = string.IsNullOrEmpty(rule.Message) ? $"違反規則 {rule.Name}" : rule.Message
                });
            }

            return result;
        }

        /// <summary>
        /// 將註解與字串內容換成空白，保留換行，使行號不變
        /// </summary>
        private static string BlankCommentsAndStrings(SyntaxNode root, string content)
        {
            var chars = new StringBuilder(content);
            void Blank(Microsoft.CodeAnalysis.Text.TextSpan span)
            {
                for (int i = span.Start; i < span.End; i++)
                {
                    if (chars[i] != '\n' && chars[i] != '\r') chars[i] = ' ';
                }
            }

            foreach (var trivia in root.DescendantTrivia(descendIntoTrivia: true))
            {
                if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineCommentTrivia)
                    || trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
                {
                    Blank(trivia.FullSpan);
                }
            }

            foreach (var token in root.DescendantTokens())
            {
                if (token.IsKind(SyntaxKind.StringLiteralToken) || token.IsKind(SyntaxKind.CharacterLiteralToken)
                    || token.IsKind(SyntaxKind.InterpolatedStringTextToken) || token.IsKind(SyntaxKind.SingleLineRawStringLiteralToken)
                    || token.IsKind(SyntaxKind.MultiLineRawStringLiteralToken))
                {
                    Blank(token.Span);
                }
            }

            return chars.ToString().Replace("\r", "");
        }
    }
}
