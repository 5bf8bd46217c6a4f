/*
 * Runs the SDK's online features against a local PlatformServerRunner, with each host's ApiUrl
 * pointed at server.Url; using disposes the server when the test ends. LoggedIn pastes a creator
 * key and asserts success, and Configured builds on it by choosing the DemoPark template and the
 * inputs needed for Test and Publish. The server keeps uploads as folders under server.Uploads,
 * with names ending in tid or pid and the id, and reads its data from DataFile, which a test can
 * edit between runs. The tests check PlayerPrefs, config assets, uploaded files and the host's
 * output text.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxmeZa.Tests
{
    /// <summary>Login, the template list, SDK updates, Test in the sandbox and Publish, through the Unity host against the platform stand-in.</summary>
    public class PlatformJobsTests
    {
        /// <summary>
        /// Puts the key on the clipboard and clicks Paste Login Token; the returned host keeps the
        /// login in its PlayerPrefs for later runs.
        /// </summary>
        static UnityHostRunner LoggedIn(PlatformServerRunner server)
        {
            var host = new UnityHostRunner { ApiUrl = server.Url };
            Assert.Contains("[Dialog] Notification: Login successful",
                host.Run("-menu", "IxmeZa/Login", "-clipboard", "demo-creator-key", "-click", "Paste Login Token"));
            return host;
        }

        /// <summary>Logged in, template DemoPark chosen, scene, asmdef and preview set in the Config window.</summary>
        static UnityHostRunner Configured(PlatformServerRunner server)
        {
            var host = LoggedIn(server);
            // The button with an empty label opens the template menu that -select picks DemoPark
            // from.
            host.Run("-menu", "IxmeZa/Config", "-click", "", "-select", "DemoPark", "-set", "Scene=Assets/Scenes/DemoPark.unity",
                "-set", "Assembly Definition=Assets/CustomScripts/IxmeZaCustomScripts.asmdef", "-set", "Preview Image=Assets/Images/Preview.png");
            return host;
        }

        [Fact]
        public void Login_StoresTheCreatorOrRefusesWrongAndExpiredKeys()
        {
            using var server = new PlatformServerRunner();
            var host = LoggedIn(server);

            // Login stores the flag, the user id 42, the key, the expiry as formatted text and a
            // 32-hex-digit token.
            var prefs = JObject.Parse(host.Read("Library/PlayerPrefs.json"));
            Assert.Equal(1, (int)prefs["isLogin"]);
            Assert.Equal("42", (string)prefs["userId"]);
            Assert.Equal("demo-creator-key", (string)prefs["api-key"]);
            Assert.Equal("12/31/2099, 23:59:59", (string)prefs["ExpiredTime"]);
            Assert.Matches("^[0-9a-f]{32}$", (string)prefs["login-token"]);
            Assert.Contains("[Label:green]  Logged in", host.Run("-menu", "IxmeZa/Login"));

            // A fresh project: a key the server does not know gets a warning, an expired key a
            // notice, and neither sets isLogin; ?? 0 covers a missing key.
            var other = new UnityHostRunner { ApiUrl = server.Url };
            Assert.Contains("[Dialog] Warning: Your api-key is incorrect. Please check again.",
                other.Run("-menu", "IxmeZa/Login", "-clipboard", "unknown-key", "-click", "Paste Login Token"));
            Assert.Contains("[Dialog] Notification: Token is expired",
                other.Run("-menu", "IxmeZa/Login", "-clipboard", "expired-creator-key", "-click", "Paste Login Token"));
            Assert.Equal(0, (int?)JObject.Parse(other.Read("Library/PlayerPrefs.json"))["isLogin"] ?? 0);
        }

        [Fact]
        public void ConfigWindow_ListsTemplatesAndStoresTheChoice()
        {
            using var server = new PlatformServerRunner();
            var host = LoggedIn(server);
            // The token saved at login must appear in the creator page URL.
            string token = (string)JObject.Parse(host.Read("Library/PlayerPrefs.json"))["login-token"];

            // One run opens the template menu, picks DemoPark, refreshes, then clicks DemoPark and
            // Create.
            string output = host.Run("-menu", "IxmeZa/Config", "-click", "", "-select", "DemoPark", "-click", "Refresh", "-click", "DemoPark", "-click", "Create");

            Assert.Contains("[Menu] MuseumHall", output);
            // Looks only at the output after the host's "== -click Refresh" marker; the refreshed
            // menu lists DemoPark exactly once.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output.Split("== -click Refresh")[1], @"\[Menu\] DemoPark"));
            // Picking DemoPark stores tid 7.
            Assert.Equal(7, (int)JObject.Parse(host.Read("Assets/TempData/TemplateConfig.asset"))["fields"]["tid"]);
            // The selection logs the tid, then Park, then DemoPark; carriage returns are removed
            // so line endings do not matter.
            Assert.Contains("Selected: 7\nSelected: Park\nSelected: DemoPark", output.Replace("\r", ""));
            Assert.Contains($"[OpenURL] {server.Url}/creator/index.html?token={token}", output);
            // After the "== result" marker, the dropdown shows DemoPark.
            Assert.Contains("[Dropdown] DemoPark", output.Split("== result")[1]);
        }

        [Fact]
        public void CheckForUpdates_InstallsANewerSdkOrSaysWhy()
        {
            using var server = new PlatformServerRunner();
            var host = new UnityHostRunner { ApiUrl = server.Url };
            // No login is needed; the server's sdkVersion of 1.0.0 gives No Updates.
            Assert.Contains("[Dialog] No Updates", host.Run("-menu", "IxmeZa/Check for Updates"));

            // Raising sdkVersion in the server's data file is picked up by the running server on
            // the next check.
            File.WriteAllText(server.DataFile, File.ReadAllText(server.DataFile).Replace("\"sdkVersion\": \"1.0.0\"", "\"sdkVersion\": \"1.2.0\""));
            Assert.Contains("[Dialog] Update Available: A new version (1.2.0)", host.Run("-menu", "IxmeZa/Check for Updates"));
            // The update writes 1.2.0 into the manifest dependency, so the next check finds
            // nothing newer.
            Assert.Equal("1.2.0", (string)JObject.Parse(host.Read("Packages/manifest.json"))["dependencies"]["com.torrero.torrero-land"]);
            Assert.Contains("[Dialog] No Updates", host.Run("-menu", "IxmeZa/Check for Updates"));

            // An unreachable URL gives the download error dialog.
            host.ApiUrl = "http://127.0.0.1:9";
            Assert.Contains("[Dialog] Error: Failed to download version information.", host.Run("-menu", "IxmeZa/Check for Updates"));

            // With productName torrero-land-sdk the check shows no dialog at all.
            host.Write("ProjectSettings/ProjectSettings.asset", "PlayerSettings:\n  productName: torrero-land-sdk\n");
            Assert.DoesNotContain("[Dialog]", host.Run("-menu", "IxmeZa/Check for Updates"));
        }

        [Fact]
        public void Test_UploadsTheTestBuildAndOpensTheSandbox()
        {
            using var server = new PlatformServerRunner();
            var host = LoggedIn(server);
            // Test first complains about the missing scene and thumbnail, then, with both set,
            // about the missing template.
            Assert.Contains("[Dialog] Notification: Scene or Thumbnail isn't filled", host.Run("-menu", "IxmeZa/Config", "-click", "Test"));
            Assert.Contains("[Dialog] Notification: You have to select a template", host.Run("-menu", "IxmeZa/Config",
                "-set", "Scene=Assets/Scenes/DemoPark.unity", "-set", "Preview Image=Assets/Images/Preview.png", "-click", "Test"));

            string output = host.Run("-menu", "IxmeZa/Config", "-click", "", "-select", "DemoPark", "-click", "Test", "-click", "Test in Sandbox");
            // After the "== result" marker the SDK window is still open.
            Assert.Contains("[EditorWindow] IxmeZa SDK", output.Split("== result")[1]);

            string token = (string)JObject.Parse(host.Read("Library/PlayerPrefs.json"))["login-token"];
            // The sandbox URL carries tid 7 and the token; splitting on [OpenURL] gives one piece
            // more than the number of URLs opened, so exactly two were opened.
            Assert.Contains($"[OpenURL] {server.Url}/vr/html/sandbox/?tid=7&token={token}", output);
            Assert.Equal(2, output.Split("[OpenURL]").Length - 1);
            // Upload folders are sorted by name and the first one is read; its fields.json holds
            // the form values sent with the build.
            string upload = Directory.GetDirectories(server.Uploads).OrderBy(d => d).First();
            var fields = JObject.Parse(File.ReadAllText(Path.Combine(upload, "fields.json")));
            Assert.Equal("2,0,5", (string)fields["spawnPosition"]);
            Assert.Equal("90", (string)fields["spawnRotation"]);
            Assert.Equal("30", (string)fields["userPerRoom"]);
            Assert.Equal("?tid=7&platform=Web", (string)fields["query"]);
            var catalog = JObject.Parse(File.ReadAllText(Directory.GetFiles(upload, "catalog_*.json").Single()));
            // The catalog key template_42-scene-test includes the user id 42 from login; its
            // bundle is a zip whose single entry has the same name.
            string sceneBundle = (string)catalog["template_42-scene-test"];
            Assert.True(File.Exists(Path.Combine(upload, sceneBundle)));
            using (var zip = ZipFile.OpenRead(Path.Combine(upload, sceneBundle)))
            {
                Assert.Equal("template_42-scene-test", zip.Entries.Single().FullName);
            }
            // The run leaves exactly two upload folders ending in tid7.
            Assert.Equal(2, Directory.GetDirectories(server.Uploads).Count(d => d.EndsWith("tid7")));
        }

        [Fact]
        public void Publish_InspectsTheCodeAndUploadsThePackage()
        {
            using var server = new PlatformServerRunner();
            var host = Configured(server);
            // Appending code that calls Thread.Sleep and System.IO.File makes Publish fail
            // inspection, log the rule messages, and upload nothing.
            File.AppendAllText(host.PathOf("Assets/CustomScripts/Spinner.cs"), "class Waiter { void W() { System.Threading.Thread.Sleep(10); } }\n" +
                "class Reader { string R() => System.IO.File.ReadAllText(\"a\"); }\n");
            string output = host.Run("-menu", "IxmeZa/Config", "-click", "Publish");
            Assert.Contains("[Dialog] Notification: Code inspection failed, please check error log", output);
            Assert.Contains("禁止以完整名稱使用System.Reflection", output);
            Assert.False(Directory.Exists(server.Uploads));

            // Restores Spinner.cs from its copy under UnityHostRunner.Root so the second Publish
            // passes inspection.
            File.WriteAllText(host.PathOf("Assets/CustomScripts/Spinner.cs"), File.ReadAllText(Path.Combine(UnityHostRunner.Root, "stubs/UnityProject/Assets/CustomScripts/Spinner.cs")));
            output = host.Run("-menu", "IxmeZa/Config", "-click", "Publish");

            Assert.Contains("[Dialog] Notification: Upload Package successful", output);
            // A Publish makes two pid7 folders: one holds the package with Preview.png, and the
            // other holds the bundles and a catalog with template_Park.
            var package = Directory.GetDirectories(server.Uploads).Where(d => d.EndsWith("pid7"))
                .Single(d => File.Exists(Path.Combine(d, "IxmeZaExportPackage.unitypackage")));
            Assert.True(File.Exists(Path.Combine(package, "Preview.png")));
            string bundles = Directory.GetDirectories(server.Uploads).Single(d => d.EndsWith("pid7") && d != package);
            var catalog = JObject.Parse(File.ReadAllText(Directory.GetFiles(bundles, "catalog_*.json").Single()));
            Assert.NotNull(catalog["template_Park"]);

            // The text replace expects the asset written with a space after the colon; the server
            // does not know tid 99, and its reason appears after a newline in the dialog.
            host.Write("Assets/TempData/TemplateConfig.asset", host.Read("Assets/TempData/TemplateConfig.asset").Replace("\"tid\": 7", "\"tid\": 99"));
            Assert.Contains("[Dialog] Notification: Upload Package Fail\nTemplate 99 not found", host.Run("-menu", "IxmeZa/Config", "-click", "Publish").Replace("\r", ""));
        }
    }
}
