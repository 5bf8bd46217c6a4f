/*
 * Exercises the editor side of the SDK through UnityHostRunner, whose command-line style arguments
 * act on the simulated editor: -menu opens a menu item, -click presses a button by its label, -set
 * fills a field as "Label=value", -answer replies to a confirmation, and -openScene and -inspect
 * open a scene or an asset inspector. The host prints what the editor draws as tagged lines such
 * as [Label:red], [Field], [Dialog], [OpenURL] and [Selection], and the tests match that text.
 * They also read back the JSON files the run writes, such as the config assets and
 * Library/PlayerPrefs.json, which holds the player preferences.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxmeZa.Tests
{
    /// <summary>Loading the editor, the Login and Config windows, the component menus, the scene monitor, the setting object inspector and the batch methods, through the Unity host on the example project.</summary>
    public class EditorJobsTests
    {
        [Fact]
        public void EditorLoad_CreatesConfigsAndPicksTheEnvironment()
        {
            var host = new UnityHostRunner();

            // A run with no arguments only loads the editor, which is enough to create both config
            // assets and report the environment.
            string output = host.Run();

            Assert.True(File.Exists(host.PathOf("Assets/TempData/EnvConfig.asset")));
            Assert.True(File.Exists(host.PathOf("Assets/TempData/TemplateConfig.asset")));
            // With no PROD package in the manifest, the environment is QA with this request URL,
            // and the scene monitor offers its Test in Sandbox button.
            Assert.Contains("Your environment is QA, the request url is http://127.0.0.1:9", output);
            Assert.Contains("[Button] Test in Sandbox", output);

            // A dependency on the .prod package in Packages/manifest.json switches the next load
            // to PROD.
            host.Write("Packages/manifest.json", "{\"dependencies\":{\"com.torrero.torrero-land.prod\":\"1.0.0\"}}");
            Assert.Contains("Your environment is PROD", host.Run());
        }

        [Fact]
        public void LoginWindow_ShowsTheLoginStateAndLogsOut()
        {
            var host = new UnityHostRunner();
            // With no saved login, the label is red, and Get Login Token opens the login page for
            // the Creator app type.
            string output = host.Run("-menu", "IxmeZa/Login", "-click", "Get Login Token");
            Assert.Contains("[Label:red]  Not Logged in", output);
            Assert.Contains("[OpenURL] http://127.0.0.1:9/vr/html/login/?appType=Creator", output);

            // The status label is drawn before Log Out runs, so the output still says Logged in,
            // while the file afterwards holds isLogin 0 and an empty token.
            host.Write("Library/PlayerPrefs.json", "{\"isLogin\":1,\"login-token\":\"t1\"}");
            output = host.Run("-menu", "IxmeZa/Login", "-click", "Log Out");

            Assert.Contains("[Label:green]  Logged in", output);
            var prefs = JObject.Parse(host.Read("Library/PlayerPrefs.json"));
            Assert.Equal(0, (int)prefs["isLogin"]);
            Assert.Equal("", (string)prefs["login-token"]);
        }

        [Fact]
        public void ConfigWindow_SavesTheFieldsAndDrawsThemAgain()
        {
            var host = new UnityHostRunner();
            // Marks the user as logged in before the Config window opens.
            host.Write("Library/PlayerPrefs.json", "{\"isLogin\":1}");

            // Add animation clip creates the field "Animation Clip 1", which the next -set fills;
            // the labels map to sceneAsset, textureAsset and animationClipAssets[0] in
            // TemplateConfig, and User Per Room and Mute to EnvConfig.
            host.Run("-menu", "IxmeZa/Config", "-set", "Scene=Assets/Scenes/DemoPark.unity",
                "-set", "Assembly Definition=Assets/CustomScripts/IxmeZaCustomScripts.asmdef",
                "-set", "Preview Image=Assets/Images/Preview.png", "-click", "Add animation clip",
                "-set", "Animation Clip 1=Assets/Animations/Wave.anim", "-set", "User Per Room=45", "-set", "Mute=true");

            var template = JObject.Parse(host.Read("Assets/TempData/TemplateConfig.asset"))["fields"];
            Assert.Equal("Assets/Scenes/DemoPark.unity", (string)template["sceneAsset"]);
            Assert.Equal("Assets/Images/Preview.png", (string)template["textureAsset"]);
            Assert.Equal("Assets/Animations/Wave.anim", (string)template["animationClipAssets"][0]);
            var env = JObject.Parse(host.Read("Assets/TempData/EnvConfig.asset"))["fields"];
            // The 45 typed into User Per Room is stored as 30.
            Assert.Equal(30, (int)env["userPerRoom"]);
            Assert.True((bool)env["mute"]);

            // A second run with no inputs draws the stored values again, including the asmdef
            // path, which the template fields above are not checked for.
            string output = host.Run("-menu", "IxmeZa/Config");
            Assert.Contains("[Field] Assembly Definition = Assets/CustomScripts/IxmeZaCustomScripts.asmdef", output);
            Assert.Contains("[Field] User Per Room = 30", output);
        }

        [Fact]
        public void ConfigWindow_RefusesOtherImagesAndAnEleventhClip()
        {
            var host = new UnityHostRunner();
            host.Write("Library/PlayerPrefs.json", "{\"isLogin\":1}");
            host.Write("Assets/Images/Preview.tga", "tga");
            // Preview.tga is written so the path exists, then Add animation clip is clicked eleven
            // times.
            var args = new[] { "-menu", "IxmeZa/Config", "-set", "Preview Image=Assets/Images/Preview.tga" }
                .Concat(Enumerable.Range(0, 11).SelectMany(_ => new[] { "-click", "Add animation clip" })).ToArray();

            string output = host.Run(args);

            // The .tga image is refused with a dialog, and the field stays None.
            Assert.Contains("[Dialog] Notification: Only .jpg or .png images are allowed.", output);
            Assert.Contains("[Field] Preview Image = None", output);
            // Only the eleventh click warns, exactly once, and the fields stop at clip 10.
            Assert.Single(Regex.Matches(output, "The maximum number of animation clips is 10."));
            Assert.Contains("Animation Clip 10 =", output);
            Assert.DoesNotContain("Animation Clip 11 =", output);
        }

        [Fact]
        public void ComponentMenus_CreateSelectedObjectsInFrontOfTheCamera()
        {
            var host = new UnityHostRunner();
            // Pairs each menu path under IxmeZa/Component/ with the component type expected on the
            // created object.
            var kinds = new[] { ("Frame", "TorreroFrameComponent"), ("Model", "TorreroModelComponent"), ("Teleport", "TorreroTeleportComponent"),
                ("NPC/CustomNPC", "TorreroDialogComponentWithCustomNPC"), ("NPC/AvatarNPC", "TorreroDialogComponentWithAvatarNPC"),
                ("Seat", "TorreroSeatComponent"), ("Entry", "TorreroEntryComponent"), ("Portal", "TorreroPortalComponent") };
            // All eight menus run first and the answers follow, so the host hands queued answers
            // in order to the confirmations: eight yes for the eight kinds, then no for the Dialog
            // menu, which cancels it.
            var args = kinds.SelectMany(k => new[] { "-menu", "IxmeZa/Component/" + k.Item1 })
                .Concat(new[] { "-answer", "yes", "-answer", "yes", "-answer", "yes", "-answer", "yes", "-answer", "yes", "-answer", "yes",
                    "-answer", "yes", "-answer", "yes", "-answer", "no", "-menu", "IxmeZa/Component/Dialog" }).ToArray();

            string output = host.Run(args);

            foreach (var (_, component) in kinds)
            {
                // Each created object's name ends in an underscore and 32 lowercase hex digits.
                Assert.Matches($"_[0-9a-f]{{32}} created with {component} attached!", output);
            }
            // The Frame object is selected and placed at (0, 1, -3).
            Assert.Matches(@"\[Selection\] Torrero_Frame__[0-9a-f]{32} at \(0\.00, 1\.00, -3\.00\)", output);
            Assert.Contains("Cancel Create Torrero_Dialog_", output);
        }

        [Fact]
        public void SceneMonitor_ShowsTheSceneAgainstItsLimitsAndTestRefusesItOverThem()
        {
            var host = new UnityHostRunner();
            // Heavy scene: a root with a 300000-triangle mesh, a 700-second audio clip and a video
            // player, and a child with a 50-second streaming clip.
            host.Write("Assets/Scenes/Heavy.unity", "{\"objects\":[{\"name\":\"Big\",\"components\":[" +
                "{\"type\":\"MeshFilter\",\"triangles\":300000},{\"type\":\"AudioSource\",\"clip\":{\"length\":700}}," +
                "{\"type\":\"VideoPlayer\"}],\"children\":[{\"name\":\"Stream\",\"components\":[{\"type\":\"AudioSource\"," +
                "\"clip\":{\"length\":50,\"loadType\":\"Streaming\"}}]}]}]}");

            string output = host.Run("-openScene", "Assets/Scenes/Heavy.unity");

            // Triangles 300000 against the 200000 limit and audio 700.0 are red; the streaming 50
            // seconds are not added to the 700. The video shows as a red Yes, and a green 0
            // follows.
            Assert.Contains("[Label:red] 300000", output);
            Assert.Contains("[Label:red]  / 200000", output);
            Assert.Contains("[Label:red] 700.0", output);
            Assert.Contains("[Label:red] Yes", output);
            Assert.Contains("[Label:green] 0", output);

            // One 8192 by 8192 RGBA32 texture with 14 mip levels; the 341.3 checked below equals
            // 256 MiB (8192 × 8192 × 4 bytes) plus about a third for the mip chain.
            host.Write("Assets/Scenes/Big.unity", "{\"objects\":[{\"name\":\"Wall\",\"components\":[{\"type\":\"MeshRenderer\",\"materials\":[{\"name\":\"Huge\"," +
                "\"textures\":{\"_MainTex\":{\"name\":\"huge\",\"width\":8192,\"height\":8192,\"format\":\"RGBA32\",\"mipmapCount\":14}}}]}]}]}");
            // The TemplateConfig names the Big scene, a preview image and tid 7, so Test in
            // Sandbox passes its input checks and reaches the scene limits.
            host.Write("Assets/TempData/TemplateConfig.asset", "{\"type\":\"IxmeZa.SDK.Editor.TemplateConfig\",\"fields\":{" +
                "\"sceneAsset\":\"Assets/Scenes/Big.unity\",\"textureAsset\":\"Assets/Images/Preview.png\",\"tid\":7}}");
            output = host.Run("-openScene", "Assets/Scenes/Big.unity", "-click", "Test in Sandbox");
            Assert.Contains("[Label:red] 341.3", output);
            Assert.Contains("[Dialog] Notification: Your scene does not meet the specifications", output);
        }

        [Fact]
        public void SettingObjectInspector_EditsAndSavesTheTemplateName()
        {
            var host = new UnityHostRunner();

            // GenerateAddressableSettingObject creates the asset that -inspect then opens, so the
            // -set lines edit it in the inspector.
            string output = host.Run("-executeMethod", "AddressableSettingManager.GenerateAddressableSettingObject",
                "-inspect", "Assets/IxmeZaLibrary/AddressableSettingObject.asset", "-set", "Template Name=Park", "-set", "Animation Clip=Assets/Animations/Wave.anim");

            var fields = JObject.Parse(host.Read("Assets/IxmeZaLibrary/AddressableSettingObject.asset"))["fields"];
            Assert.Equal("Park", (string)fields["templateName"]);
            Assert.Equal("Assets/Animations/Wave.anim", (string)fields["animationClips"][0]);
            // The unset scene draws as None, and Last Build Time is drawn as a label, empty before
            // any build.
            Assert.Contains("[Field] Build Scene = None", output);
            Assert.Contains("[Label] Last Build Time = ", output);
        }

        [Fact]
        public void BatchMethods_RenameAsmdefReimportVrmAndCopyTheEditorDll()
        {
            var host = new UnityHostRunner();
            // ChangeAsmdefName without --targetName only logs an error.
            Assert.Contains("[Error] No target name provided.", host.Run("-executeMethod", "AddressableTestManager.ChangeAsmdefName"));

            // One run chains the steps: the asmdef set in the setting object is the file
            // ChangeAsmdefName rewrites to Renamed. The VRM reimport and the editor DLL build
            // follow in the same run.
            string output = host.Run("-executeMethod", "AddressableSettingManager.GenerateAddressableSettingObject",
                "-inspect", "Assets/IxmeZaLibrary/AddressableSettingObject.asset",
                "-set", "Assembly Definition=Assets/CustomScripts/IxmeZaCustomScripts.asmdef",
                "-executeMethod", "AddressableTestManager.ChangeAsmdefName", "--targetName", "Renamed",
                "-executeMethod", "AddressableTestManager.ReimportVRMProcess", "-executeMethod", "EditorDllBuilder.BuildEditorDll");

            Assert.Equal("Renamed", (string)JObject.Parse(host.Read("Assets/CustomScripts/IxmeZaCustomScripts.asmdef"))["name"]);
            // The reimport logs each VRM asset; the example project has Avatar.vrm.
            Assert.Contains("VRM 資產重新導入: Assets/Models/Avatar.vrm", output);
            Assert.True(File.Exists(host.PathOf("Assets/Editor/Plugins/IxmeZa.SDK.Editor.dll")));
        }
    }
}
