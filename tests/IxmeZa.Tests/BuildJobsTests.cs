/*
 * Drives the build methods of the example project through UnityHostRunner. Each test writes assets
 * as JSON text, runs editor methods by name with -executeMethod, then checks the console text and
 * the files the run leaves behind. ProjectWithSettingObject writes the setting object that the
 * build methods read, and GroupNames reads the Addressables group names back from the settings
 * asset, so a test can compare the groups before and after a build. Writes and runs on the same
 * host see what earlier runs produced, which the first and last tests rely on.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxmeZa.Tests
{
    /// <summary>The build chain (the Addressables build, the DLL compile and bundle, package export and import) through the Unity host on the example project.</summary>
    public class BuildJobsTests
    {
        /// <summary>
        /// Settings asset that GroupNames reads and the first test edits by hand.
        /// </summary>
        const string SettingsAsset = "Assets/AddressableAssetsData/AddressableAssetSettings.asset";

        /// <summary>
        /// Writes the setting object the build reads; the defaults give an empty lastBuildTime and
        /// the DemoPark scene, and the clip list holds Wave plus a null entry. Passing an existing
        /// host overwrites the asset in that same project, which is how the first test rebuilds
        /// without a scene.
        /// </summary>
        static UnityHostRunner ProjectWithSettingObject(string lastBuildTime = "", UnityHostRunner host = null, string scene = "Assets/Scenes/DemoPark.unity")
        {
            host ??= new UnityHostRunner();
            host.Write("Assets/IxmeZaLibrary/AddressableSettingObject.asset", new JObject
            {
                ["type"] = "AddressableSettingObject",
                ["fields"] = new JObject
                {
                    ["templateName"] = "Park", ["scene"] = scene,
                    ["asmdef"] = "Assets/CustomScripts/IxmeZaCustomScripts.asmdef",
                    ["animationClips"] = new JArray("Assets/Animations/Wave.anim", null), ["lastBuildTime"] = lastBuildTime
                }
            }.ToString());
            return host;
        }

        /// <summary>
        /// Parses the settings asset and returns the name of each entry in fields.groups, in stored
        /// order.
        /// </summary>
        static string[] GroupNames(UnityHostRunner host) =>
            JObject.Parse(host.Read(SettingsAsset))["fields"]["groups"].Select(g => (string)g["name"]).ToArray();

        [Fact]
        public void BuildProcess_ReplacesTheGroupAndBuildsBundlesAndCatalog()
        {
            // The stamp makes the setting object point at an earlier build whose group,
            // Park19990101000, is added to the settings next, so the test can check that the build
            // removes it.
            var host = ProjectWithSettingObject("19990101000");
            var settings = JObject.Parse(host.Read(SettingsAsset));
            ((JArray)settings["fields"]["groups"]).Add(new JObject
            {
                ["type"] = "UnityEditor.AddressableAssets.Settings.AddressableAssetGroup", ["name"] = "Park19990101000"
            });
            host.Write(SettingsAsset, settings.ToString());

            string output = host.Run("-executeMethod", "AddressableTestManager.AddressableBuildProcess");

            Assert.Contains("Build Succeeded.", output);
            Assert.Contains("[Dialog] Notification: Run Build Process done!", output);
            Assert.True(File.Exists(host.PathOf("Assets/TempData/IxmeZaCustomScripts.dll.bytes")));
            var groups = GroupNames(host);
            // The old group must be gone and exactly one Park group left; its name, lowercased, is
            // the prefix of the scene and asset bundle files.
            Assert.DoesNotContain("Park19990101000", groups);
            string group = Assert.Single(groups, g => g.StartsWith("Park"));
            var files = Directory.GetFiles(host.PathOf("ServerData/StandaloneWindows64")).Select(Path.GetFileName).ToArray();
            Assert.Contains(files, f => f.StartsWith(group.ToLower() + "_scenes_all_"));
            Assert.Contains(files, f => f.StartsWith(group.ToLower() + "_assets_all_"));
            // Exactly one catalog_*.json is expected; its sorted top-level keys are the DLL, the
            // template and the Wave clip, so the null clip entry adds no key.
            var catalog = JObject.Parse(File.ReadAllText(Directory.GetFiles(host.PathOf("ServerData/StandaloneWindows64"), "catalog_*.json").Single()));
            Assert.Equal(new[] { "IxmeZaCustomScripts", "template_Park", "Wave" }, catalog.Properties().Select(p => p.Name).OrderBy(n => n).ToArray());
            // The new group is Park plus the lastBuildTime written back into the setting object,
            // so the stamp differs from 19990101000 after the build.
            Assert.Equal(group, "Park" + (string)JObject.Parse(host.Read("Assets/IxmeZaLibrary/AddressableSettingObject.asset"))["fields"]["lastBuildTime"]);

            // a setting object without a scene still builds
            ProjectWithSettingObject(host: host, scene: null);
            Assert.Contains("Build Succeeded.", host.Run("-executeMethod", "AddressableTestManager.AddressableBuildProcess"));
        }

        [Fact]
        public void CompileDll_NeedsTheFixedAsmdefName()
        {
            var host = ProjectWithSettingObject();
            // With the asmdef renamed, the process stops before compiling: no "compile finish"
            // line and no DLL bytes asset.
            host.Write("Assets/CustomScripts/IxmeZaCustomScripts.asmdef", "{\"name\":\"OtherScripts\"}");
            string output = host.Run("-executeMethod", "AddressableTestManager.AddressableBuildProcess");
            Assert.DoesNotContain("compile finish", output);
            Assert.False(File.Exists(host.PathOf("Assets/TempData/IxmeZaCustomScripts.dll.bytes")));

            // a script that does not compile gives no DLL bundle
            host.Write("Assets/CustomScripts/IxmeZaCustomScripts.asmdef", "{\"name\":\"IxmeZaCustomScripts\"}");
            host.Write("Assets/CustomScripts/Broken.cs", "class Broken {");
            host.Run("-executeMethod", "AddressableTestManager.CompileDllBundle");
            // Searches every platform folder under ServerData for any bundle ending in
            // -IxmeZaCustomScripts.bundle.
            Assert.Empty(Directory.GetFiles(host.PathOf("ServerData"), "*-IxmeZaCustomScripts.bundle", SearchOption.AllDirectories));
        }

        [Fact]
        public void CompileDllBundle_PacksTheCompiledDll()
        {
            var host = ProjectWithSettingObject();

            host.Run("-executeMethod", "AddressableTestManager.CompileDllBundle");

            // The bundle is read as a zip archive whose single entry is the DLL bytes asset path.
            string bundle = Directory.GetFiles(host.PathOf("ServerData/StandaloneWindows64"), "Park*-IxmeZaCustomScripts.bundle").Single();
            using var zip = ZipFile.OpenRead(bundle);
            var entry = zip.Entries.Single();
            Assert.Equal("Assets/TempData/IxmeZaCustomScripts.dll.bytes", entry.FullName);
            // The entry is copied into a MemoryStream because PEReader needs a seekable stream;
            // Position is reset since CopyTo leaves it at the end.
            var dll = new MemoryStream();
            using (var stream = entry.Open()) stream.CopyTo(dll);
            dll.Position = 0;
            using var pe = new PEReader(dll);
            var metadata = pe.GetMetadataReader();
            // Reads every type definition name from the DLL metadata; Spinner from CustomScripts
            // must be compiled into it.
            Assert.Contains("Spinner", metadata.TypeDefinitions.Select(t => metadata.GetString(metadata.GetTypeDefinition(t).Name)));
        }

        [Fact]
        public void ExportAndImport_MoveTheTemplateToAnotherProject()
        {
            // Export writes Assets/IxmeZaExportPackage.unitypackage in the source project.
            var source = ProjectWithSettingObject();
            source.Run("-executeMethod", "AddressableTestManager.AddressableExportProcess");
            // A fresh target project loses its CustomScripts and Animations folders, so the checks
            // after import can pass only if the package brings these files back.
            var target = new UnityHostRunner();
            Directory.Delete(target.PathOf("Assets/CustomScripts"), true);
            Directory.Delete(target.PathOf("Assets/Animations"), true);
            File.Copy(source.PathOf("Assets/IxmeZaExportPackage.unitypackage"), target.PathOf("Assets/IxmeZaExportPackage.unitypackage"));

            string output = target.Run("-executeMethod", "AddressableTestManager.AddressableImportProcess");

            Assert.Contains("[Dialog] Notification: Import Package done!", output);
            Assert.True(File.Exists(target.PathOf("Assets/CustomScripts/Spinner.cs")));
            Assert.True(File.Exists(target.PathOf("Assets/Animations/Wave.anim")));
            // The setting object arrives with the package, keeping the template name Park.
            Assert.Equal("Park", (string)JObject.Parse(target.Read("Assets/IxmeZaLibrary/AddressableSettingObject.asset"))["fields"]["templateName"]);
        }
    }
}
