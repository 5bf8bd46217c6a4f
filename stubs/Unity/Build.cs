// Stand-in for Unity's build API: the active build target (kept in Library), asset bundles (a
// bundle here is a zip of its assets' bytes) and player script compilation, which compiles each
// .asmdef's folder of .cs files with Roslyn against this stand-in into <output>/<asmdef name>.dll.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UnityEditor
{
    public enum BuildTarget { StandaloneWindows64, WebGL }

    public enum BuildTargetGroup { Standalone, WebGL }

    public enum BuildAssetBundleOptions { None = 0 }

    public static class EditorUserBuildSettings
    {
        const string FilePath = "Library/ActiveBuildTarget.txt";

        public static BuildTarget activeBuildTarget =>
            File.Exists(FilePath) ? Enum.Parse<BuildTarget>(File.ReadAllText(FilePath)) : BuildTarget.StandaloneWindows64;

        /// <summary>
        /// This stub always returns true and ignores targetGroup; Unity returns false when build
        /// support for the target is not installed.
        /// </summary>
        public static bool SwitchActiveBuildTarget(BuildTargetGroup targetGroup, BuildTarget target)
        {
            Directory.CreateDirectory("Library");
            File.WriteAllText(FilePath, target.ToString());
            Console.WriteLine("[Build] active target: " + target);
            return true;
        }
    }

    public struct AssetBundleBuild
    {
        public string assetBundleName;
        public string[] assetNames;
    }

    public static class BuildPipeline
    {
        public static BuildTargetGroup GetBuildTargetGroup(BuildTarget platform) =>
            platform == BuildTarget.WebGL ? BuildTargetGroup.WebGL : BuildTargetGroup.Standalone;

        /// <summary>
        /// This stub ignores options and targetPlatform and returns nothing; Unity returns an
        /// AssetBundleManifest and writes a .manifest file beside each bundle.
        /// </summary>
        public static void BuildAssetBundles(string outputPath, AssetBundleBuild[] builds, BuildAssetBundleOptions options, BuildTarget targetPlatform)
        {
            Directory.CreateDirectory(outputPath);
            foreach (var build in builds)
            {
                string bundle = Path.Combine(outputPath, build.assetBundleName);
                File.Delete(bundle);
                using var zip = ZipFile.Open(bundle, ZipArchiveMode.Create);
                foreach (var asset in build.assetNames) zip.CreateEntryFromFile(asset, asset);
                Console.WriteLine("[Build] bundle " + bundle);
            }
        }
    }
}

namespace UnityEditor.Build.Player
{
    public enum ScriptCompilationOptions { None = 0, DevelopmentBuild = 1 }

    public struct ScriptCompilationSettings
    {
        public BuildTarget target;
        public BuildTargetGroup group;
        public ScriptCompilationOptions options;
    }

    public struct ScriptCompilationResult
    {
        /// <summary>The file names of the DLLs that compiled.</summary>
        public ReadOnlyCollection<string> assemblies;
    }

    public static class PlayerBuildInterface
    {
        /// <summary>Compiles each .asmdef under Assets; compiler errors are logged and leave no DLL.</summary>
        public static ScriptCompilationResult CompilePlayerScripts(ScriptCompilationSettings input, string outputFolder)
        {
            var compiled = new List<string>();
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Append(typeof(UnityEngine.Object).Assembly.Location)
                .Select(p => MetadataReference.CreateFromFile(p)).ToList();
            foreach (var asmdef in Directory.GetFiles("Assets", "*.asmdef", SearchOption.AllDirectories))
            {
                string name = (string)JObject.Parse(File.ReadAllText(asmdef))["name"];
                var trees = Directory.GetFiles(Path.GetDirectoryName(asmdef), "*.cs", SearchOption.AllDirectories)
                    .Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), path: f.Replace('\\', '/')));
                var compilation = CSharpCompilation.Create(name, trees, references,
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                        optimizationLevel: input.options == ScriptCompilationOptions.DevelopmentBuild ? OptimizationLevel.Debug : OptimizationLevel.Release));
                string dll = Path.Combine(outputFolder, name + ".dll");
                var result = compilation.Emit(dll);
                if (!result.Success)
                {
                    File.Delete(dll);
                    foreach (var error in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
                    {
                        Debug.LogError(error.ToString());
                    }
                }
                else
                {
                    Console.WriteLine($"[Compile] {name} -> {dll}");
                    compiled.Add(name + ".dll");
                }
            }
            return new ScriptCompilationResult { assemblies = compiled.AsReadOnly() };
        }
    }
}
