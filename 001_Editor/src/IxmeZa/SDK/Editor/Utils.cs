/*
 * Runs the editor side of a creator workflow: logging in with an API key, loading a template menu
 * from a GraphQL endpoint, and running test and publish pipelines that check a scene, build
 * Addressables bundles for WebGL and upload them. Login stores the token, user id and expiry in
 * PlayerPrefs, and later requests read them back from there. The chosen template id is kept in
 * SessionState so it survives script reloads. Both pipelines run a fixed chain of checks, clear
 * ServerData/WebGL and the Addressables groups, build, collect output names into the static files
 * array, then post them. The static request field is then polled by CheckRequestProgress on each
 * editor update, and a formal publish chains a bundle upload and then a package upload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using IxmeZa.SDK.Module.Component;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEditor;
using UnityEditor.AddressableAssets;
using UnityEditor.AddressableAssets.Settings;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace IxmeZa.SDK.Editor
{
    /// <summary>
    /// All state sits in static fields, so values such as templateConfig, files, token and request
    /// carry over between menu actions until a domain reload resets them.
    /// </summary>
    public static class Utils
    {
        private static string creatorLink;
        private static string authLink;
        /// <summary>
        /// Loaded lazily by getMenuRequest and OnOptionSelected and reassigned at the start of each
        /// pipeline; CheckSceneThumbnail and StartUploadPackage read it without a null check, so a
        /// pipeline has to set it first.
        /// </summary>
        private static TemplateConfig templateConfig;
        /// <summary>
        /// Source of the room settings sent as form fields; only TestProcess and UploadProcess
        /// assign it, so the upload methods depend on one of them having run.
        /// </summary>
        private static EnvConfig envConfig;
        /// <summary>
        /// Re-read from GlobalConfig at each public entry point; the three Upload methods do not
        /// refresh it and use whatever value an earlier pipeline step left here.
        /// </summary>
        private static string API_DOMAIN_URL;

        /// <summary>
        /// GraphQL query body: it asks for creator templates whose name does not end in
        /// "scene-test", with each template's id, name, scene names and preview image url.
        /// </summary>
        private static string query =
                                        @"
                                        query {
                                        templates(
                                            filters: {
                                              isCreator: { eq: true } 
                                              name: { not: { endsWith: ""scene-test"" } }
                                              }) {
                                            data {
                                            id
                                            attributes {
                                                name
                                                scenes {
                                                data {
                                                    attributes {
                                                    name
                                                    }
                                                }
                                                }
                                                previewImage {
                                                data {
                                                    attributes {
                                                    url
                                                    }
                                                }
                                                }
                                            }
                                            }
                                        }
                                        }";

        /// <summary>
        /// Exchanges the API key for a login token; it contains no await, so it returns at once and
        /// all work happens in the completion callback.
        /// </summary>
        public static async void GetTokenRequest(string apiKey)
        {
            API_DOMAIN_URL = GlobalConfig.API_DOMAIN_URL;
            authLink = API_DOMAIN_URL + "/vr/api/v1/cms/creator-auths";
            UnityWebRequest request = UnityWebRequest.Get(authLink);
            request.SetRequestHeader("X-API-KEY", apiKey);
            // The callback runs on the editor main thread once the GET finishes, whether it
            // succeeded or failed; a failed response simply makes both parsers return null.
            request.SendWebRequest().completed += obj =>
                {
                    string token = ParseToken(request.downloadHandler.text);


                    // The id is parsed and written before the token check, so it is stored even
                    // when login fails or the token is expired.
                    string id = ParseId(request.downloadHandler.text);

                    PlayerPrefs.SetString("userId", id);

                    if (string.IsNullOrEmpty(token))
                    {
                        WarningLogEditor.ShowWarning();
                    }
                    else
                    {
                        // The key is saved only on success; StartUpload and StartUploadPackage
                        // later send it as the X-API-Key header.
                        PlayerPrefs.SetString("api-key", apiKey);
                        LoginFunc(token);
                    }
                    // Safe to dispose here because both parsers have already read the downloaded
                    // text.
                    request.Dispose();
                };
        }

        /// <summary>
        /// Marks the editor as logged in and immediately fetches the template menu, which needs the
        /// token saved on the first step.
        /// </summary>
        public static void LoginFunc(string token)
        {
            PlayerPrefs.SetString("login-token", token);

            WarningLogEditor.ShowPass();

            PlayerPrefs.SetInt("isLogin", 1);

            // Flushes PlayerPrefs to disk so the login survives an editor restart.
            PlayerPrefs.Save();

            getMenuRequest();
        }

        /// <summary>
        /// Undoes LoginFunc's flags and replaces the template menu with an empty one.
        /// </summary>
        public static void LogoutFunc()
        {
            // getMenuRequest treats an empty token as logged out and returns before sending
            // anything.
            PlayerPrefs.SetString("login-token", null);
            PlayerPrefs.SetInt("isLogin", 0);
            PlayerPrefs.Save();
            ClearMenu();
        }

        /// <summary>
        /// Expects a body shaped like {"data":[{"attributes":{"expiredTime":…,"jwt":…}}]} and reads
        /// only the first array element; a missing key, a non-array data value or invalid JSON
        /// throws and ends in the catch, returning null.
        /// </summary>
        public static string ParseToken(string request)
        {
            try
            {
                var json = JObject.Parse(request);
                JArray jsonArray = (JArray)json["data"];

                // An expired token yields null, which GetTokenRequest treats the same as a wrong
                // key after this note is shown.
                var expired = IsExpired(jsonArray[0]["attributes"]["expiredTime"].ToString());
                if (expired)
                {
                    Debug.Log("Token is expired");

                    WarningLogEditor.ShowNote("Token is expired");
                    return null;
                }
                
                var expireTime = jsonArray[0]["attributes"]["expiredTime"].ToString();
                
                // The expiry is stored only for tokens that passed the check; getMenuRequest
                // checks it again on each menu fetch.
                PlayerPrefs.SetString("ExpiredTime", expireTime);
                
                return jsonArray[0]["attributes"]["jwt"].ToString();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return null;
            }
        }

        /// <summary>
        /// Reads attributes.userId from the first element of the same data array as ParseToken; any
        /// parse or lookup failure returns null.
        /// </summary>
        public static string ParseId(string request)
        {
            try
            {
                JObject json = JObject.Parse(request);
                JArray jsonArray = (JArray)json["data"];

                return jsonArray[0]["attributes"]["userId"].ToString();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return null;
            }
        }


        public static string PasteFromClipboard()
        {
            return GUIUtility.systemCopyBuffer;
        }

        /// <summary>
        /// Opens the web login page for creators in the system browser, built from the current API
        /// domain.
        /// </summary>
        public static void LinkCreator()
        {
            API_DOMAIN_URL = GlobalConfig.API_DOMAIN_URL;
            creatorLink = API_DOMAIN_URL + "/vr/html/login/?appType=Creator";
            Application.OpenURL(creatorLink);
        }


        
        /// <summary>
        /// Returns true only when a date string in month/day/year order, followed by three time
        /// fields, lies before the current local time. Any string it cannot read counts as not
        /// expired.
        /// </summary>
        public static bool IsExpired(string dateTimeString)
        {
            DateTime expirationTime;
            try
            {
                Debug.Log(dateTimeString);
                // Splitting on slash, comma, colon and space turns "month/day/year,
                // hour:minute:second" into six numeric parts; an extra AM/PM token makes seven and
                // a missing seconds field makes five, and either way the string is treated as not
                // expired.
                var parts = dateTimeString.Split(new[] { '/', ',', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 6)
                {
                    Debug.Log("日期格式錯誤");
                    return false;
                }

                int month = int.Parse(parts[0]);
                int day = int.Parse(parts[1]);
                int year = int.Parse(parts[2]);

                // The three time parts only count toward the six; the expiry is midnight at the
                // start of the given day, compared with local DateTime.Now.
                expirationTime = new DateTime(year, month, day);
            }
            catch (Exception)
            {
                Debug.Log("日期格式錯誤");
                return false;
            }

            return DateTime.Now > expirationTime;
        }
        
        
        /// <summary>
        /// Rebuilds the template dropdown from the GraphQL endpoint when a stored, unexpired token
        /// exists. It also restores the saved selection from templateConfig.
        /// </summary>
        public static async void getMenuRequest()
        {
            API_DOMAIN_URL = GlobalConfig.API_DOMAIN_URL;
            string menuLink = API_DOMAIN_URL + "/vr/api/v1/cms/graphql";

            // The body is a JSON object with one "query" field holding the query string.
            string jsonPayload = JsonConvert.SerializeObject(new { query = query });
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
            // PostWwwForm only creates the POST; the upload handler is replaced so the raw JSON
            // bytes are sent with a JSON content type instead of a form body.
            UnityWebRequest request = UnityWebRequest.PostWwwForm(menuLink, string.Empty);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.SetRequestHeader("Content-Type", "application/json");

            token = PlayerPrefs.GetString("login-token");
            string expireTime = PlayerPrefs.GetString("ExpiredTime");

            if (string.IsNullOrEmpty(token))
            {
                return;
            }
            else
            {
                // An expired token logs the user out, which also clears the menu, so no request is
                // sent.
                if (IsExpired(expireTime))
                {
                    WarningLogEditor.ShowNote("Token is expired");
                    LogoutFunc();
                    return;
                }
            }

            request.SetRequestHeader("Authorization", "Bearer " + token);
            
            // Each response builds a new GenericMenu, replacing the public menu field. The
            // response is parsed without a try block, so it must carry data.templates.data as an
            // array.
            request.SendWebRequest().completed += obj =>
            {
                menu = new GenericMenu();
                var json = JObject.Parse(request.downloadHandler.text);
                JArray jsonArray = (JArray)json["data"]["templates"]["data"];
                for (int i = 0; i < jsonArray.Count; i++)
                {

                    var templateName = jsonArray[i]["attributes"]["name"].ToString();
                    var templateId = jsonArray[i]["id"].ToString();
                    // The null-conditional chain reads the first scene's name; sceneName is both
                    // the visible item label and the value stored when the item is picked.
                    var sceneName = jsonArray[i]["attributes"]["scenes"]?["data"]?[0]?["attributes"]?["name"]?.ToString();

                    // templateName, templateId and sceneName are declared inside the loop, so each
                    // lambda captures the values of its own item.
                    menu.AddItem(new GUIContent(sceneName), false, () => OnOptionSelected(templateName, templateId, sceneName));
                    
                }
                request.Dispose();

            };

            // This runs right after the request is sent, before any response, so the label and id
            // come from the saved config, not from the server.
            if (templateConfig == null)
            {
                templateConfig = ConfigWindow.GetTemplateConfig();
            }

            selectedOption = templateConfig.sceneName;
            tid = templateConfig.tid;
            // Logs the current ConfigWindow room settings.
            Debug.Log(ConfigWindow.userPerRoom);
            Debug.Log(ConfigWindow.passCode);
            Debug.Log(ConfigWindow.spawnPosition);
            Debug.Log(ConfigWindow.mute.ToString().ToLower());
        }


        /// <summary>
        /// Holds the upload in progress; StartUpload or StartUploadPackage sets it and
        /// CheckRequestProgress polls, disposes and clears it.
        /// </summary>
        private static UnityWebRequest request;

        /// <summary>
        /// Replaced on each menu fetch and on logout; the callers show it.
        /// </summary>
        public static GenericMenu menu = new GenericMenu();


        /// <summary>
        /// Five output file names filled by FindFiles: 0 scenes bundle, 1 built-in shaders bundle,
        /// 2 catalog json, 3 catalog hash, 4 optional assets bundle.
        /// </summary>
        private static string[] files;

        /// <summary>
        /// Tells CheckRequestProgress that the upload is a test bundle, whose success opens the
        /// sandbox url.
        /// </summary>
        private static bool isTest;

        /// <summary>
        /// Tells CheckRequestProgress that a formal bundle upload is running and that a package
        /// upload has to follow it.
        /// </summary>
        private static bool isBundleFormal;

        /// <summary>
        /// Passes the token as a query parameter; the field holds whatever getMenuRequest or an
        /// upload last read from PlayerPrefs, and nothing before either runs.
        /// </summary>
        public static void LinkTemplateEdit()
        {
            API_DOMAIN_URL = GlobalConfig.API_DOMAIN_URL;
            Application.OpenURL(API_DOMAIN_URL + "/creator/index.html?token=" + token);
        }

        /// <summary>
        /// Replaces the menu with an empty one and shows it at the mouse position.
        /// </summary>
        public static void ClearMenu()
        {
            menu = new GenericMenu();
            menu.ShowAsContext();
        }

        /// <summary>
        /// Label of the current template choice; getMenuRequest and OnOptionSelected overwrite the
        /// default.
        /// </summary>
        public static string selectedOption = "Click Select";

        /// <summary>
        /// Zero means no template is selected; CheckTemplate relies on that value.
        /// </summary>
        private static int tid = 0;

        /// <summary>
        /// Menu callback that records the picked template in three places: the static fields, the
        /// templateConfig asset and SessionState.
        /// </summary>
        public static void OnOptionSelected(string templateName, string id, string sceneName)
        {
            selectedOption = sceneName;

            if (templateConfig == null)
            {
                templateConfig = ConfigWindow.GetTemplateConfig();
            }

            // A non-numeric id leaves tid at 0, so CheckTemplate later reports that no template is
            // selected.
            int.TryParse(id, out tid);

            templateConfig.templateName = templateName;
            templateConfig.tid = tid;
            templateConfig.sceneName = sceneName;
            // Marks the config asset as changed so Unity saves the new values with the project.
            EditorUtility.SetDirty(templateConfig);
            Debug.Log("Selected: " + tid);
            Debug.Log("Selected: " + templateName);
            Debug.Log("Selected: " + sceneName);

            // SessionState keeps these values across script reloads within one editor session;
            // CheckTemplate, ScriptableSetting and the upload URLs read them back.
            SessionState.SetInt(ScriptReloadTracker.HoldTemplateId, tid);
            SessionState.SetString(ScriptReloadTracker.HoldTemplateName, templateName);
        }


        /// <summary>
        /// Passes only when the config has both a scene asset and a thumbnail texture; Unity's
        /// object-to-bool conversion is false for unassigned references.
        /// </summary>
        public static bool CheckSceneThumbnail()
        {
            if (templateConfig.sceneAsset && templateConfig.textureAsset)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reloads tid from SessionState so a selection made before a script reload still counts; 0
        /// is the default when nothing was stored.
        /// </summary>
        public static bool CheckTemplate()
        {
            tid = SessionState.GetInt(ScriptReloadTracker.HoldTemplateId, 0);

            if (tid != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inside the Editor, Application.platform reports the editor's own OS, so the switch is
        /// attempted in practice, and success is judged by the active build target afterwards.
        /// </summary>
        public static bool CheckPlatform()
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return true;
            }

            // Switch to WebGL platform
            EditorUserBuildSettings.SwitchActiveBuildTarget(BuildTargetGroup.WebGL, BuildTarget.WebGL);

            if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.WebGL)
            {
                Debug.Log("Successfully switched to WebGL platform.");

                return true;
            }

            return false;
        }


        /// <summary>
        /// Configures the Addressables groups for a test or formal build, then returns the build
        /// result.
        /// </summary>
        public static bool BuildBundle(bool isTest)
        {
            AddressableSettingManager.SetGroup(isTest);
            return AddressableBuild.build();
        }

        /// <summary>
        /// Removes all Addressables groups except the one named "Default Local Group", then saves
        /// the settings asset.
        /// </summary>
        public static void ClearAllAddressablesGroups()
        {
            Debug.Log("ClearAllAddressablesGroups");
            AddressableAssetSettings settings = AddressableAssetSettingsDefaultObject.Settings;
            if (settings == null)
            {
                Debug.LogError("AddressableAssetSettings not found. Please make sure Addressables are configured properly.");
                return;
            }
        
            // A copy of the list is iterated because RemoveGroup changes settings.groups, and
            // changing a collection inside its own foreach would throw.
            var groups = new List<AddressableAssetGroup>(settings.groups);
        
            foreach (var group in groups)
            {
                // 保留默認的 Group
                if (group != null && group.Name != "Default Local Group") // 假設你想保留"Default Local Group"
                {
                    settings.RemoveGroup(group);
                    Debug.Log("Deleted group: " + group.Name);
                }
            }
        
            EditorUtility.SetDirty(settings);
            AssetDatabase.SaveAssets();
        
            Debug.Log("All Addressables groups have been cleared.");
        }

        /// <summary>
        /// Test upload: the template id goes in the tid query parameter, and isTest makes a
        /// successful response open the sandbox scene.
        /// </summary>
        public static void UploadBundle()
        {
            isTest = true;
            string url = API_DOMAIN_URL + "/vr/api/v1/cms/upload";

            var uploadUrl = $"{url}?tid={SessionState.GetInt(ScriptReloadTracker.HoldTemplateId, 0)}&platform=Web";
            StartUpload(uploadUrl);

            Debug.Log("Upload Bundle");
        }

        /// <summary>
        /// Formal bundle upload: the same id is sent as pid, and isBundleFormal makes
        /// CheckRequestProgress start UploadPackage when this upload succeeds.
        /// </summary>
        public static void UploadBundleFormal()
        {
            isTest = false;
            isBundleFormal = true;
            string url = API_DOMAIN_URL + "/vr/api/v1/cms/upload";

            var uploadUrl = $"{url}?pid={SessionState.GetInt(ScriptReloadTracker.HoldTemplateId, 0)}&platform=Web";

            StartUpload(uploadUrl);

            Debug.Log("Upload Bundle");
        }

        /// <summary>
        /// Second stage of a formal publish; clearing isBundleFormal makes its completion end with
        /// the success dialog instead of chaining again.
        /// </summary>
        public static void UploadPackage()
        {
            isTest = false;
            isBundleFormal = false;
            string url = API_DOMAIN_URL + "/vr/api/v1/cms/upload";
            var uploadUrl = $"{url}?pid={SessionState.GetInt(ScriptReloadTracker.HoldTemplateId, 0)}";

            StartUploadPackage(uploadUrl);
            Debug.Log("Upload Package");
        }

        private static string token;

        /// <summary>
        /// Builds the current scene as a test bundle and uploads it for a sandbox preview. Every
        /// check stops the chain with a dialog and an error log, and the steps run in a set order:
        /// old output and groups are cleared and the settings object written before the build, and
        /// files are collected after it.
        /// </summary>
        public static void TestProcess()
        {
            API_DOMAIN_URL = GlobalConfig.API_DOMAIN_URL;

            templateConfig = ConfigWindow.GetTemplateConfig();
            envConfig = ConfigWindow.GetEnvConfig();

            // 檢查 Unity 版本
            if (!CheckUnityVersion())
            {
                return; // 若版本不符，直接停止執行
            }

            if (!CheckSceneThumbnail())
            {
                WarningLogEditor.ShowNote("Scene or Thumbnail isn't filled");
                Debug.LogError("Scene or Thumbnail isn't filled");
                return;
            }

            if (!CheckTemplate())
            {
                WarningLogEditor.ShowNote("You have to select a template");
                Debug.LogError("You have to select a template");
                return;
            }

            if (!CheckPlatform())
            {
                WarningLogEditor.ShowNote("You have to install WebGL platform to use IxmeZaSDK");
                Debug.LogError("You have to install WebGL platform to use IxmeZaSDK");
                return;
            }

            // OpenScene in its default single mode replaces the open scenes with the configured
            // one before it is validated.
            var scene = EditorSceneManager.OpenScene(AssetDatabase.GetAssetPath(templateConfig.sceneAsset));
            
            var isSceneAssetCorrect = SceneAssetMonitor.ValidateSceneAssets(scene);
           
            if (!isSceneAssetCorrect)
            {
                WarningLogEditor.ShowNote("Your scene does not meet the specifications");
                Debug.LogError("Your scene does not meet the specifications");
                return;
            }

            var isUpdate = PackageUpdater.DoCheckForUpdates(false);
            if (!isUpdate)
            {
                WarningLogEditor.ShowNote("You have to update IxmeZa SDK");
                Debug.LogError("You have to update IxmeZa SDK");
                return;
            }

            // Old output is cleared first so FindFiles cannot match files from an earlier build.
            DeleteFolder();

            ClearAllAddressablesGroups();

            ScriptableSetting();

            // A custom DLL is compiled only when the config names a script asset; failure is
            // reported as a wrong asmdef name.
            if (templateConfig.scriptAsset != null && !GetDllBytesHelper.CompileDll())
            {
                WarningLogEditor.ShowNote("Please change your asmdef name to IxmeZaCustomScripts");
                Debug.LogError("Please change the asmdef name to IxmeZaCustomScripts");
                return;
            }
            // setting the group
            var isBuild = BuildBundle(true);
            // The true argument selects the test group setup in
            // AddressableSettingManager.SetGroup.
            if (!isBuild)
            {
                WarningLogEditor.ShowNote("Build Fail");
                Debug.LogError("Build Fail");
                return;
            }
            
          

            // Fills the files array that StartUpload reads; without it the upload would have no
            // file names.
            var find = FindFiles();
            if (!find)
            {
                WarningLogEditor.ShowNote("File isn't found");
                Debug.LogError("File isn't found");
                return;
            }



            UploadBundle();
        }

        /// <summary>
        /// Builds a style whose background is a 1×1 texture tinted dark grey (0.3) under the dark
        /// editor skin or light grey (0.7) under the light skin.
        /// </summary>
        public static GUIStyle GetSkinModeBackgroundColor()
        {
            Color bgColor;

            if (EditorGUIUtility.isProSkin)
            {
                // Pro skin (dark mode)
                bgColor = new Color(0.3f, 0.3f, 0.3f);
            }
            else
            {
                // Light skin
                bgColor = new Color(0.7f, 0.7f, 0.7f);
            }

            // A new texture is created on each call; Apply uploads the single pixel so the style
            // can draw it.
            Texture2D backgroundTexture = new Texture2D(1, 1);
            backgroundTexture.SetPixel(0, 0, bgColor);
            backgroundTexture.Apply();

            GUIStyle customStyle = new GUIStyle();
            customStyle.normal.background = backgroundTexture;

            return customStyle;
        }

        /// <summary>
        /// Deletes only the top-level files in ServerData/WebGL; subfolders stay. A file that fails
        /// with an IOException is logged and skipped.
        /// </summary>
        private static void DeleteFolder()
        {
            string path = "ServerData/WebGL";
            if (System.IO.Directory.Exists(path))
            {
                string[] files = System.IO.Directory.GetFiles(path);
                foreach (var file in files)
                {
                    try
                    {
                        System.IO.File.Delete(file);
                        Debug.Log("Deleted File: " + file);
                    }
                    catch (System.IO.IOException e)
                    {
                        Debug.LogError("Error deleting file: " + file + "\n" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Matches build output by name fragments into the five files slots and returns false if
        /// the folder is missing or a required slot stays empty.
        /// </summary>
        private static bool FindFiles()
        {
            string path = "ServerData/WebGL";
            // A fresh array each call, so no name from an earlier build carries over.
            files = new string[5];
            if (!System.IO.Directory.Exists(path))
            {
                return false;
            }

            string[] filePaths = System.IO.Directory.GetFiles(path);
            foreach (var file in filePaths)
            {
                var name = System.IO.Path.GetFileName(file);
                // Each check is independent; when several files contain the same fragment, the
                // last one listed wins that slot.
                if (name.Contains("scenes_all"))
                {
                    files[0] = name;
                }

                if (name.Contains("unitybuiltinshaders"))
                {
                    files[1] = name;
                }

                if (name.Contains("catalog") && name.Contains("json"))
                {
                    files[2] = name;
                }

                if (name.Contains("catalog") && name.Contains("hash"))
                {
                    files[3] = name;
                }

                if (name.Contains("assets_all"))
                {
                    files[4] = name;
                }
            }

            // The bound Length - 1 checks only slots 0 to 3, so a missing assets_all bundle (slot
            // 4) still passes.
            for (int i = 0; i < files.Length - 1; i++)
            {
                if (files[i] == null)
                {
                    Debug.LogError("File not found for index: " + i);
                    return false;
                }
            }

            return true;
        }
        
        
        /// <summary>
        /// Formal publish: the same chain as TestProcess plus a code inspection and a package
        /// export, building with the formal group setup, then uploading the bundle and, through
        /// CheckRequestProgress, the package.
        /// </summary>
        public static void UploadProcess()
        {
            API_DOMAIN_URL = GlobalConfig.API_DOMAIN_URL;
            // Logs the asset path of ConfigWindow's thumbnail texture.
            Debug.LogWarning(AssetDatabase.GetAssetPath(ConfigWindow.textureAsset));
            templateConfig = ConfigWindow.GetTemplateConfig();
            envConfig = ConfigWindow.GetEnvConfig();

            // 檢查 Unity 版本
            if (!CheckUnityVersion())
            {
                return; // 若版本不符，直接停止執行
            }
            
            if (!CheckSceneThumbnail())
            {
                WarningLogEditor.ShowNote("Scene or Thumbnail isn't filled");
                Debug.LogError("Scene or Thumbnail isn't filled");
                return;
            }

            if (!CheckTemplate())
            {
                WarningLogEditor.ShowNote("You have to select a template");
                Debug.LogError("You have to select a template");
                return;
            }

            if (!CheckPlatform())
            {
                WarningLogEditor.ShowNote("You have to install WebGL platform to use IxmeZaSDK");
                Debug.LogError("You have to install WebGL platform to use IxmeZaSDK");
                return;
            }

            var scene = EditorSceneManager.OpenScene(AssetDatabase.GetAssetPath(templateConfig.sceneAsset));
            
            var isSceneAssetCorrect = SceneAssetMonitor.ValidateSceneAssets(scene);
            if (!isSceneAssetCorrect)
            {
                WarningLogEditor.ShowNote("Your scene does not meet the specifications");
                Debug.LogError("Your scene does not meet the specifications");
                return;
            }
            
            // The bar is shown before the inspection because RunInspection runs synchronously and
            // blocks the editor until it returns.
            EditorUtility.ClearProgressBar();
            EditorUtility.DisplayProgressBar("Code Inspection", "Running code inspection...", 0.5f);

            bool isCodeInspectionPassed = CodeInspectionManager.RunInspection();
        
            EditorUtility.ClearProgressBar();

            if (!isCodeInspectionPassed)
            {
                WarningLogEditor.ShowNote("Code inspection failed, please check error log");
                Debug.LogError("Code inspection failed");
                return;
            }

            var isUpdate = PackageUpdater.DoCheckForUpdates(false);
            if (!isUpdate)
            {
                WarningLogEditor.ShowNote("You have to update IxmeZa SDK");
                Debug.LogError("You have to update IxmeZa SDK");
                return;
            }

            DeleteFolder();

            ClearAllAddressablesGroups();

            ScriptableSetting();

            if (templateConfig.scriptAsset != null && !GetDllBytesHelper.CompileDll())
            {
                WarningLogEditor.ShowNote("Please change your asmdef name to IxmeZaCustomScripts");
                Debug.LogError("Please change the asmdef name to IxmeZaCustomScripts");
                return;
            }

            // The export runs before the bundle build; StartUploadPackage later reads the exported
            // package from the Assets folder.
            ExportPackageHelper.Export();

            // 進行 Addressables 的群組設置
            var isBuild = BuildBundle(false);
            // The false argument selects the formal group setup in
            // AddressableSettingManager.SetGroup.
            if (!isBuild)
            {
                WarningLogEditor.ShowNote("Build Fail");
                Debug.LogError("Build Fail");
                return;
            }


            var find = FindFiles();
            if (!find)
            {
                WarningLogEditor.ShowNote("File isn't found");
                Debug.LogError("File isn't found");
                return;
            }


            // package 在 bundle 上傳成功後才上傳（見 CheckRequestProgress）
            UploadBundleFormal();
        }


        /// <summary>
        /// Writes the current selection into the AddressableSettingObject asset, creating it first
        /// through GenerateAddressableSettingObject, and saves it so the bundle build sees fresh
        /// values.
        /// </summary>
        public static void ScriptableSetting()
        {
            AddressableSettingManager.GenerateAddressableSettingObject();
            AddressableSettingObject obj = AssetDatabase.LoadAssetAtPath<AddressableSettingObject>(AddressableSettingManager.AddressableSettingObjectDefaultPath);

            
            // An empty name is stored when no template name is held in SessionState.
            obj.templateName = SessionState.GetString(ScriptReloadTracker.HoldTemplateName, "");
            obj.scene = templateConfig.sceneAsset;
            obj.asmdef = templateConfig.scriptAsset;
            obj.animationClips = templateConfig.animationClipAssets;

            EditorUtility.SetDirty(obj);
            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();
        }

        /// <summary>
        /// Posts the collected bundle files plus the room settings as a multipart form, then hands
        /// the request to CheckRequestProgress for polling.
        /// </summary>
        private static void StartUpload(string url)
        {
            // Slots 0 to 3 are required; this repeats FindFiles' check in case the array changed.
            if (files[0] == null || files[1] == null || files[2] == null || files[3] == null)
            {
                Debug.LogError("File can't be found");
                return;
            }

            var filePath = "ServerData/WebGL/";

            token = PlayerPrefs.GetString("login-token");
            string apikey = PlayerPrefs.GetString("api-key");

            WWWForm formData = new WWWForm();

            // All files share the form field name "files"; each part keeps its build file name.
            formData.AddBinaryData("files", System.IO.File.ReadAllBytes(filePath + files[0]), files[0]);
            formData.AddBinaryData("files", System.IO.File.ReadAllBytes(filePath + files[1]), files[1]);
            formData.AddBinaryData("files", System.IO.File.ReadAllBytes(filePath + files[2]), files[2]);
            formData.AddBinaryData("files", System.IO.File.ReadAllBytes(filePath + files[3]), files[3]);

            if (files[4] != null)
            {
                formData.AddBinaryData("files", System.IO.File.ReadAllBytes(filePath + files[4]), files[4]);
            }
            
            // A SceneComponentManager is created on demand so the spawn position and rotation can
            // be read.
            if(SceneComponentManager.ins == null)
                SceneComponentManager.ins = new SceneComponentManager();
            Vector3 spawnPosition = SceneComponentManager.ins.GetEntryPosition();
            float rotationY = SceneComponentManager.ins.GetRotateAngleY();

            
            // A true userLimit flag is sent as -1 and false as 0.
            int limit = envConfig.userLimit ? -1 : 0;
            
            Debug.Log("[Test]: " + spawnPosition +"+"+ rotationY);
            // Boolean settings are sent as lower-case "true" or "false"; the spawn position is
            // sent as "x,y,z".
            formData.AddField("userPerRoom", envConfig.userPerRoom);
            formData.AddField("passCode", envConfig.passCode);
            formData.AddField("userLimit", limit.ToString());
            formData.AddField("spawnPosition", $"{spawnPosition.x},{spawnPosition.y},{spawnPosition.z}");
            formData.AddField("mute", envConfig.mute.ToString().ToLower());
            formData.AddField("enableTeleport", envConfig.enableTeleport.ToString().ToLower());
            formData.AddField("enableMatchMode", envConfig.enableMatchMode.ToString().ToLower());
            formData.AddField("hideEmotionGUI", envConfig.hideEmotionGUI.ToString().ToLower());
            formData.AddField("hideAnimationGUI", envConfig.hideAnimationGUI.ToString().ToLower());
            formData.AddField("hideAddImageGUI", envConfig.hideAddImageGUI.ToString().ToLower());
            formData.AddField("spawnRotation", rotationY.ToString());
            formData.AddField("platform", envConfig.platformType.ToString());

            // The request is stored in the shared field, which CheckRequestProgress reads.
            request = UnityWebRequest.Post(url, formData);
            request.SetRequestHeader("Authorization", "Bearer " + token);
            request.SetRequestHeader("X-API-Key", apikey);
            request.SendWebRequest();

            Debug.Log("Send Web Request");

            // Polls once per editor tick; CheckRequestProgress removes the subscription when the
            // request is done or null.
            EditorApplication.update += CheckRequestProgress;
        }

        /// <summary>
        /// Uploads the exported package from Assets/IxmeZaExportPackage.unitypackage together with
        /// the thumbnail image and the same room settings, then polls like StartUpload.
        /// </summary>
        private static void StartUploadPackage(string url)
        {
            var filePath = "Assets/";

            token = PlayerPrefs.GetString("login-token");
            string apikey = PlayerPrefs.GetString("api-key");

            string exportName = "IxmeZaExportPackage.unitypackage";

            string previewImagePath = AssetDatabase.GetAssetPath(templateConfig.textureAsset);

            WWWForm formData = new WWWForm();

            formData.AddBinaryData("files", System.IO.File.ReadAllBytes(filePath + exportName), exportName);

            // A thumbnail whose file name contains a CJK ideograph is sent under the name
            // "chinese" plus its extension, e.g. 圖.png becomes chinese.png; other names are kept.
            if (!ContainsChineseCharacters(System.IO.Path.GetFileName(previewImagePath)))
            {
                formData.AddBinaryData("files", System.IO.File.ReadAllBytes(previewImagePath), System.IO.Path.GetFileName(previewImagePath));
            }
            else
            {
                formData.AddBinaryData("files", System.IO.File.ReadAllBytes(previewImagePath), "chinese" + System.IO.Path.GetExtension(previewImagePath));
            }
            
            if(SceneComponentManager.ins == null)
                SceneComponentManager.ins = new SceneComponentManager();
            Vector3 spawnPosition = SceneComponentManager.ins.GetEntryPosition();
            float rotationY = SceneComponentManager.ins.GetRotateAngleY();

            Debug.Log("[Test]: " + spawnPosition +"+"+ rotationY);
            formData.AddField("userPerRoom", envConfig.userPerRoom);
            formData.AddField("passCode", envConfig.passCode);
            formData.AddField("spawnPosition", $"{spawnPosition.x},{spawnPosition.y},{spawnPosition.z}");
            formData.AddField("mute", envConfig.mute.ToString().ToLower());
            formData.AddField("enableTeleport", envConfig.enableTeleport.ToString().ToLower());
            formData.AddField("enableMatchMode", envConfig.enableMatchMode.ToString().ToLower());
            formData.AddField("hideEmotionGUI", envConfig.hideEmotionGUI.ToString().ToLower());
            formData.AddField("hideAnimationGUI", envConfig.hideAnimationGUI.ToString().ToLower());
            formData.AddField("hideAddImageGUI", envConfig.hideAddImageGUI.ToString().ToLower());
            formData.AddField("spawnRotation", rotationY.ToString());
            formData.AddField("platform", envConfig.platformType.ToString());


            request = UnityWebRequest.Post(url, formData);
            request.SetRequestHeader("Authorization", "Bearer " + token);
            request.SetRequestHeader("X-API-Key", apikey);
            request.SendWebRequest();

            Debug.Log("Send Web Request");

            EditorApplication.update += CheckRequestProgress;
        }


        /// <summary>
        /// Runs on each editor update while an upload is active. It updates the progress bar and,
        /// once done, shows the result and removes itself, except after a formal bundle success,
        /// where it hands over to UploadPackage.
        /// </summary>
        private static void CheckRequestProgress()
        {
            // With no request, the method unsubscribes so it stops running on later ticks.
            if (request == null)
            {
                EditorApplication.update -= CheckRequestProgress;
                return;
            }

            float progress = request.uploadProgress;
            ulong uploadedBytes = request.uploadedBytes;
            // The total is the size of the encoded form body held by the upload handler.
            long totalBytes = request.uploadHandler.data.Length;

            // 將進度格式化為 mb/byte
            string uploadedFormatted = FormatBytes(uploadedBytes);
            string totalFormatted = FormatBytes((ulong)totalBytes);

            EditorUtility.DisplayProgressBar("File Upload", uploadedFormatted + " / " + totalFormatted + " Uploading files...", progress);

            if (request.isDone)
            {
                EditorUtility.ClearProgressBar();
                // On a connection or HTTP error, the message comes from error.message in a JSON
                // body, or else the raw body text.
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    var error = request.downloadHandler.text;
                    string message;
                    try
                    {
                        var json = JObject.Parse(error);
                        message = json["error"]?["message"]?.ToString() ?? error;
                    }
                    catch
                    {
                        message = error;
                    }
                    // A failed test upload gets the bundle failure dialog; any other failed upload
                    // gets the package failure dialog with the server message.
                    if (isTest)
                    {
                        WarningLogEditor.ShowUploadBundleFail();
                    }
                    else
                    {
                        WarningLogEditor.ShowUploadFail("Upload Package Fail\n" + message);
                    }
                }
                else
                {
                    if (isTest)
                    {
                        Debug.Log("Form upload complete! " + request.downloadHandler.text);
                        OpenTestScene(request.downloadHandler.text);
                    }
                    else if (isBundleFormal)
                    {
                        // 正式上傳的 bundle 成功後，接著上傳 package
                        request.Dispose();
                        EditorApplication.update -= CheckRequestProgress;
                        // UploadPackage replaces the request field and subscribes the method
                        // again, so this early return skips the cleanup below.
                        UploadPackage();
                        return;
                    }
                    else
                    {
                        WarningLogEditor.ShowUploadSuccess();
                    }
                }

                // Disposing and clearing the field, then unsubscribing, ends the polling for this
                // upload.
                request.Dispose();
                request = null; // 清除 UnityWebRequest 物件
                EditorApplication.update -= CheckRequestProgress;
            }
        }

        /// <summary>
        /// Scales a byte count by 1024 until it fits a unit, e.g. 1536 becomes "1.5 KB" and 1048576
        /// becomes "1 MB".
        /// </summary>
        private static string FormatBytes(ulong bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            double len = bytes;
            // The order guard stops at TB, so larger counts stay as a TB number above 1024.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            // The 0.## format drops trailing zeros and keeps at most two decimals.
            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        /// <summary>
        /// Reads the "url" field from the test upload's response and opens it in the browser with
        /// the login token attached.
        /// </summary>
        private static void OpenTestScene(string jsonUrl)
        {
            var json = JObject.Parse(jsonUrl);
            var url = json["url"].ToString();
            Debug.Log("Sandbox test: " + url);
            // The token is joined with "&", so the returned url is expected to already have a
            // query string.
            url = url + "&token=" + PlayerPrefs.GetString("login-token");
            Application.OpenURL(url);
        }

        /// <summary>
        /// Returns the digits of a subjectid query parameter, e.g. "…?a=1&amp;subjectid=42" gives
        /// "42"; null when the parameter is absent or not numeric.
        /// </summary>
        private static string GetSubject(string url)
        {
            // 使用正則表達式匹配subjectid
            string pattern = @"[?&]subjectid=(\d+)";
            Match match = Regex.Match(url, pattern);

            if (match.Success)
            {
                string subjectId = match.Groups[1].Value;
                Debug.Log("subjectid = " + subjectId);
                return subjectId;
            }

            return null;
        }

        /// <summary>
        /// True if the text contains any character in the CJK Unified Ideographs range U+4E00 to
        /// U+9FA5.
        /// </summary>
        static bool ContainsChineseCharacters(string input)
        {
            string pattern = @"[\u4e00-\u9fa5]";
            return Regex.IsMatch(input, pattern);
        }
        
        /// <summary>
        /// Requires an exact match with one editor version string, so any other patch release, such
        /// as 2022.3.21f1, stops both pipelines.
        /// </summary>
        static bool CheckUnityVersion()
        {
            string expectedVersion = "2022.3.20f1";
            string currentVersion = Application.unityVersion;

            if (currentVersion != expectedVersion)
            {
                WarningLogEditor.ShowNote("Unity version mismatch. Required: " + expectedVersion + ", Current: " + currentVersion);
                Debug.LogWarning("Unity version mismatch. Required: " + expectedVersion + ", Current: " + currentVersion);
                return false;
            }

            return true; // 版本相符
        }
    }
}
