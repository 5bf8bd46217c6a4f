/*
 * Tests the CodeInspection library directly, without the Unity host. InspectionService sends .cs
 * files to the Roslyn inspector and, when asked, matches other content with plain regex;
 * RoslynInspector matches rules only against real code, skipping comments and strings.
 * RuleLoaderService reads a rules file or gives six default rules, CodeInspectionServiceImpl keeps
 * registered rules keyed by Id, and CodeInspectionServer refuses to start. LoggerTests capture
 * Console.Out and set environment variables, both of which are shared by the whole process, so
 * they share the "Console" collection with the inspection tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeInspection.Library.Models;
using CodeInspection.Library.Services;
using CodeInspection.Library.Utils;
using Xunit;

namespace IxmeZa.Tests
{
    /// <summary>
    /// Joining the "Console" collection keeps these tests from running at the same time as
    /// LoggerTests, which swap Console.Out.
    /// </summary>
    [Collection("Console")]
    public class CodeInspectionLibraryTests
    {
        /// <summary>
        /// Builds a rule whose Name equals its Id and which has no Message.
        /// </summary>
        static InspectionRule Rule(string id, string pattern, string type) =>
            new InspectionRule { Id = id, Name = id, Pattern = pattern, RuleType = type };

        /// <summary>
        /// Gives each test its own folder under the system temp path, so file names never clash
        /// between tests.
        /// </summary>
        static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixz-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InspectFiles_UsesRoslynForCsAndRegexForJs()
        {
            string dir = TempFolder();
            string cs = Path.Combine(dir, "A.cs");
            string js = Path.Combine(dir, "b.js");
            File.WriteAllText(cs, "class A {\n  // Console.WriteLine(\"x\");\n  void M() { System.Threading.Thread.Sleep(10); }\n}\n");
            File.WriteAllText(js, "function f() {\n  Console.WriteLine(\"x\")\n}\n");
            // none.json does not exist, so the six default rules are loaded, and CS002 is the
            // default expected to catch Thread.Sleep.
            var rules = new RuleLoaderService().LoadRules(Path.Combine(dir, "none.json"));

            var results = new InspectionService().InspectFiles(new List<string> { cs, js }, rules, true);

            var csViolation = Assert.Single(results[0].Violations);
            Assert.Equal(3, csViolation.LineNumber);
            Assert.Equal("CS002", csViolation.Rule.Id);
            Assert.Equal(cs, results[0].FilePath);
            var jsViolation = Assert.Single(results[1].Violations);
            Assert.Equal(2, jsViolation.LineNumber);
            // LineContent drops the two spaces of indentation the .js line has.
            Assert.Equal("Console.WriteLine(\"x\")", jsViolation.LineContent);
        }

        [Fact]
        public void InspectContent_FallsBackToRegexOnlyWhenAsked()
        {
            var rules = new List<InspectionRule> { Rule("R1", @"Console\.WriteLine\(", "Method") };
            // The pattern appears only inside a comment: Roslyn ignores it, while the regex
            // fallback matches the raw text and reports it.
            string content = "// Console.WriteLine(\nclass A {}";
            var service = new InspectionService();

            Assert.Empty(service.InspectContent(content, rules, false).Violations);
            Assert.Single(service.InspectContent(content, rules, true).Violations);
        }

        [Fact]
        public void Roslyn_MatchesEachRuleTypeAgainstCodeOnly()
        {
            var rules = new List<InspectionRule>
            {
                Rule("NS", @"using\s+System\.IO", "Namespace"),
                Rule("ME", @"UnityWebRequest\(", "Method"),
                Rule("CL", @"^(\s+|\n)PlayerPrefs\.", "Classname"),
                new InspectionRule { Id = "PATH", Pattern = @"System\.IO\.Path", RuleType = "Classname", Message = "no Path" },
                Rule("SLEEP", @"Thread\.Sleep\(", "Method"),
                Rule("GET", @"UnityWebRequest\.Get\(", "Method"),
            };
            string content = string.Join("\n",
                "using System.IO;",
                "class A {",
                "  void M() {",
                "    var r = new UnityWebRequest(url);",
                "    PlayerPrefs.Save();",
                "    var s = \"System.IO.Path PlayerPrefs.\"; /* using System.IO; */",
                "    var p = System.IO.Path.Combine(\"a\", \"b\");",
                "    /* UnityWebRequest( */ x = y; var i = $\"{q} UnityWebRequest(\";",
                "    var b = \"System.IO.Path\"u8; // System.IO.Path",
                "    var t = \"wait: Thread.Sleep(1)\".Trim();",
                "    var n = list // Thread.Sleep(",
                "        .Count();",
                "    var op = client",
                "        .Send(UnityWebRequest.Get(url));",
                "    using System.IO.Stream f = Open();",
                "    UnityWebRequest MakeUnityWebRequest(string u) => null;",
                "  }",
                "}");
            var inspector = new CodeInspection.Library.Inspectors.RoslynInspector();

            var violations = inspector.InspectContent(content, rules).Violations;

            var expected = new[] { (1, "NS"), (4, "ME"), (5, "CL"), (7, "PATH"), (14, "GET") };
            Assert.Equal(expected, violations.Select(v => (v.LineNumber, v.Rule.Id)).ToArray());
            // Using lone carriage returns as separators gives the same line numbers, so \r alone
            // counts as a line break.
            Assert.Equal(expected, inspector.InspectContent(content.Replace("\n", "\r"), rules).Violations.Select(v => (v.LineNumber, v.Rule.Id)).ToArray());
            Assert.Equal("var r = new UnityWebRequest(url);", violations[1].LineContent);
            // Without a Message the rule gets a default text ending in ME, which is both its Id
            // and its Name here.
            Assert.Equal("違反規則 ME", violations[1].Message);
            // A rule's own Message is used as given.
            Assert.Equal("no Path", violations[3].Message);
        }

        [Fact]
        public void Roslyn_IgnoresFilesThatAreNotCSharp()
        {
            string dir = TempFolder();
            string js = Path.Combine(dir, "a.js");
            File.WriteAllText(js, "Thread.Sleep(1);");
            var rules = new List<InspectionRule> { Rule("R", @"Thread\.Sleep\(", "Method") };
            var inspector = new CodeInspection.Library.Inspectors.RoslynInspector();

            // A .js file gives no violations even though it contains the pattern, and a .cs path
            // that does not exist gives an empty result instead of an exception.
            Assert.Empty(inspector.InspectFile(js, rules).Violations);
            Assert.Empty(inspector.InspectFile(Path.Combine(dir, "missing.cs"), rules).Violations);
        }

        [Fact]
        public void LoadRules_ReadsTheFileOrGivesTheSixDefaults()
        {
            string dir = TempFolder();
            string path = Path.Combine(dir, "rules.json");
            // The doubled escaping leaves the JSON value Foo\( , a regex for a literal "Foo(".
            File.WriteAllText(path, "[{\"Id\":\"MY1\",\"Pattern\":\"Foo\\\\(\",\"RuleType\":\"Method\"}]");
            var loader = new RuleLoaderService();

            // A file that exists gives only its own rules, with no defaults mixed in; a missing
            // file gives the six defaults CS001 to CS006 in that order.
            Assert.Equal("MY1", Assert.Single(loader.LoadRules(path)).Id);
            Assert.Equal(new[] { "CS001", "CS002", "CS003", "CS004", "CS005", "CS006" },
                loader.LoadRules(Path.Combine(dir, "missing.json")).Select(r => r.Id).ToArray());
        }

        [Fact]
        public void RegisterRulesDirectly_ReplacesARuleWithTheSameId()
        {
            // Registering a rule whose Id is already present replaces it in place, so A keeps its
            // place ahead of B with the new pattern. The call returns only the Ids passed in that
            // call.
            var service = new CodeInspectionServiceImpl();
            service.RegisterRulesDirectly(new[] { Rule("A", "a", "Method"), Rule("B", "b", "Method") });

            var ids = service.RegisterRulesDirectly(new[] { Rule("A", "a2", "Method") });

            Assert.Equal(new[] { "A" }, ids);
            Assert.Equal(new[] { "a2", "b" }, service.GetRegisteredRules().Select(r => r.Pattern).ToArray());
        }

        [Fact]
        public void Server_CannotStart()
        {
            // Building the server with rules succeeds; only Start throws.
            var server = new CodeInspectionServer(initialRules: new List<InspectionRule> { Rule("A", "a", "Method") });

            Assert.Throws<NotSupportedException>(() => server.Start());
        }
    }

    /// <summary>
    /// Tests in one collection run one at a time, and DisableParallelization also keeps this
    /// collection from running alongside other collections, because Console.Out and environment
    /// variables are process-wide.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection { }

    [Collection("Console")]
    public class LoggerTests
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter while log runs and restores the previous writer in
        /// finally, even if log throws, then returns what was written.
        /// </summary>
        static string Capture(Action log)
        {
            var writer = new StringWriter();
            var old = Console.Out;
            Console.SetOut(writer);
            try { log(); } finally { Console.SetOut(old); }
            return writer.ToString();
        }

        [Fact]
        public void Logger_FollowsLogLevelAndPerLevelSwitches()
        {
            // LOG_LEVEL=warning hides Info and lets Warning through. LOG_INFO=true then forces
            // Info on, and LOG_ERROR=false turns Error off, even though Error ranks above warning.
            // The switches are set after Logger has already logged, so the test relies on Logger
            // reading the variables on each call.
            try
            {
                Environment.SetEnvironmentVariable("LOG_LEVEL", "warning");
                Assert.Equal("", Capture(() => Logger.Info("hidden")));
                Assert.Contains("WARNING: shown", Capture(() => Logger.Warning("shown")));

                Environment.SetEnvironmentVariable("LOG_INFO", "true");
                Environment.SetEnvironmentVariable("LOG_ERROR", "false");
                Assert.Contains("INFO: forced", Capture(() => Logger.Info("forced")));
                Assert.Equal("", Capture(() => Logger.Error("off")));
            }
            finally
            {
                // Setting null removes each variable, so later tests see Logger's defaults.
                Environment.SetEnvironmentVariable("LOG_LEVEL", null);
                Environment.SetEnvironmentVariable("LOG_INFO", null);
                Environment.SetEnvironmentVariable("LOG_ERROR", null);
            }
        }
    }
}
