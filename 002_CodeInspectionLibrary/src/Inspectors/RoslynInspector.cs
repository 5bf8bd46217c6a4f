/*
 * Checks C# source against regex rules with Roslyn so that text inside comments and string
 * literals never matches. InspectFile lets through only existing .cs files and passes their text
 * to InspectContent. InspectContent parses the text once and builds a copy in which comment and
 * literal characters are replaced by spaces at unchanged offsets. From the tree it gathers three
 * kinds of targets, each with its start offset: using directives, call and creation heads up to
 * their open parenthesis, and whole lines. Each rule runs against one kind, chosen by its
 * RuleType, and every hit is mapped from its offset back to a source line.
 */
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
using Microsoft.CodeAnalysis.Text;

namespace CodeInspection.Library.Inspectors
{
    /// <summary>
    /// Roslyn 檢查器，解析 C# 語法樹，只檢查代碼本身（不含註解與字串內容）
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

            // The extension test ignores case, so A.CS is inspected too; a missing file or any
            // other extension gives a result with this path and no violations rather than an
            // exception.
            if (!File.Exists(filePath) || !string.Equals(Path.GetExtension(filePath), ".cs", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            // Only the violations are taken over, so the result keeps the filePath set above.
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

            // 解析語法樹，並取得去除註解與字串後的代碼（位置與原文相同）
            SyntaxTree tree = CSharpSyntaxTree.ParseText(content);
            SyntaxNode root = tree.GetRoot();
            var sourceLines = tree.GetText().Lines;
            // The blanked copy has the same length and line breaks as content, so offsets from the
            // tree index it directly in the Substring calls below; Log("File.Delete"); is matched
            // as Log( followed by 13 spaces and then );.
            string blanked = BlankCommentsAndStrings(root, content);

            // Namespace 規則比對 using 指示詞
            var usings = root.DescendantNodes().OfType<UsingDirectiveSyntax>()
                .Select(u => (u.SpanStart, u.ToString())).ToList();

            // Method 規則比對呼叫與建構：從被呼叫者開頭到其左括號的代碼
            var calls = new List<(int, string)>();
            foreach (var node in root.DescendantNodes())
            {
                if (node is InvocationExpressionSyntax call)
                {
                    // The callee expression covers the whole chain, so a.B().C(x) adds a.B().C(
                    // here and a.B( for the inner call; a pattern that hits B( in both is still
                    // kept once per line below.
                    int start = call.Expression.SpanStart;
                    calls.Add((start, blanked.Substring(start, call.ArgumentList.OpenParenToken.Span.End - start)));
                }
                if (node is ObjectCreationExpressionSyntax creation)
                {
                    int start = creation.Type.SpanStart;
                    // ArgumentList is null for new Foo { X = 1 }, so a ( is appended to the type
                    // text, which lets a pattern such as Foo\( match both creation forms.
                    if (creation.ArgumentList != null)
                    {
                        calls.Add((start, blanked.Substring(start, creation.ArgumentList.OpenParenToken.Span.End - start)));
                    }
                    else
                    {
                        calls.Add((start, blanked.Substring(start, creation.Type.Span.Length) + "("));
                    }
                }
            }

            // 其他規則比對每一行
            var lines = sourceLines.Select(line => (line.Start, blanked.Substring(line.Start, line.Span.Length))).ToList();

            // 違規記在比對到的那一行，每行每條規則只記一次
            var found = new SortedSet<(int line, int rule)>();
            for (int r = 0; r < rules.Count; r++)
            {
                var targets = lines;
                // RuleType is compared case-sensitively, and any other value, null included,
                // checks whole lines; using targets carry the directive's original text, not the
                // blanked copy.
                if (rules[r].RuleType == "Namespace")
                {
                    targets = usings;
                }
                else if (rules[r].RuleType == "Method")
                {
                    targets = calls;
                }

                foreach (var (start, code) in targets)
                {
                    // Only the first match in a target counts, and an invalid Pattern makes
                    // Regex.Match throw ArgumentException out of this method.
                    Match match = Regex.Match(code, rules[r].Pattern);
                    if (match.Success)
                    {
                        // The line is that of the match itself, not of the target's start, so in a
                        // call chain split over lines a hit on .Where( lands on the line that
                        // holds .Where(.
                        found.Add((sourceLines.GetLineFromPosition(start + match.Index).LineNumber, r));
                    }
                }
            }

            // The sorted set yields violations ordered by line, then by the rule's position in the
            // list.
            foreach (var (line, r) in found)
            {
                var rule = rules[r];
                // LineContent comes from the original source, so it still shows the comments and
                // strings that matching ignored.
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
        /// 將註解與字串內容換成空白，保留換行，使行號與位置不變
        /// </summary>
        private static string BlankCommentsAndStrings(SyntaxNode root, string content)
        {
            var chars = new StringBuilder(content);
            void Blank(TextSpan span)
            {
                for (int i = span.Start; i < span.End; i++)
                {
                    if (chars[i] != '\n' && chars[i] != '\r')
                    {
                        chars[i] = ' ';
                    }
                }
            }

            // 註解
            foreach (var trivia in root.DescendantTrivia(descendIntoTrivia: true))
            {
                if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineCommentTrivia)
                    || trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
                {
                    Blank(trivia.FullSpan);
                }
            }

            // 字串與字元（含 UTF-8 字串）
            foreach (var token in root.DescendantTokens())
            {
                if (token.IsKind(SyntaxKind.StringLiteralToken) || token.IsKind(SyntaxKind.CharacterLiteralToken)
                    || token.IsKind(SyntaxKind.InterpolatedStringTextToken) || token.IsKind(SyntaxKind.SingleLineRawStringLiteralToken)
                    || token.IsKind(SyntaxKind.MultiLineRawStringLiteralToken) || token.IsKind(SyntaxKind.Utf8StringLiteralToken)
                    || token.IsKind(SyntaxKind.Utf8SingleLineRawStringLiteralToken) || token.IsKind(SyntaxKind.Utf8MultiLineRawStringLiteralToken))
                {
                    // A literal's Span includes its quotes, prefix and u8 suffix, so all of it
                    // becomes spaces; an interpolated string gives only its text parts as these
                    // tokens, so its delimiters and the expressions in braces stay and are still
                    // checked.
                    Blank(token.Span);
                }
            }

            return chars.ToString();
        }
    }
}
