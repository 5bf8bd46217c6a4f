using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    /// <summary>
    /// Class used to place draw the fields inside the config window.
    /// </summary>
    public static class ConfigWindow
    {
        /*==============================================================================
        Private Variables
        ==============================================================================*/

        /// <summary>
        /// First darkest section background color.
        /// </summary>
        static Color firstSectionColor = new Color(76f / 255f, 76f / 255f, 76f / 255f);

        /// <summary>
        /// Rect for creator project parameter section.
        /// </summary>
        private static Rect projectConfigSection;

        /// <summary>
        /// Rect for template parameter section.
        /// </summary>
        private static Rect templateConfigSection;

        /// <summary>
        /// Rect for environment variables parameter section.
        /// </summary>
        private static Rect envConfigSection;

        /// <summary>
        /// Texture for the project config, after login.
        /// </summary>
        static Texture2D loginSectionTexture;

        /// <summary>
        /// Script assetfile needed for the scene.
        /// </summary>
        public static AssemblyDefinitionAsset scriptAsset; // Assembly definition file, this needs to be included in scene asset bundle.

        /// <summary>
        /// Asset bundle for this scene.
        /// </summary>
        public static SceneAsset sceneAsset; // Scene file assetbundle

        /// <summary>
        /// Serialized object for our template config, allows us to iterateively draw directories.
        /// </summary>
        public static SerializedObject templateConfigSerializedObject;

        /// <summary>
        /// Serialized property from our template config, the animation clip directory.
        /// </summary>
        public static SerializedProperty animationClipProperty;

        /// <summary>
        /// Preview Image button updater.
        /// </summary>
        public static Texture2D textureAsset;

        /// <summary>
        /// Allowed user per room, cannot go above 30;
        /// </summary>
        static public int userPerRoom;

        /// <summary>
        /// Ask for creator to enable password.
        /// </summary>
        static public string passCode;

        /// <summary>
        /// Should the room spawn with mute.
        /// </summary>
        static public bool mute;

        /// <summary>
        /// Should the template allow teleportation.
        /// </summary>
        static public bool enableTeleport;

        /// <summary>
        /// Should the room hide the emotion GUI.
        /// </summary>
        static public bool hideEmotionGUI;

        /// <summary>
        /// Should the room hide the animation GUI.
        /// </summary>
        static public bool hideAnimationGUI;

        /// <summary>
        /// Should the room hide the add image GUI.
        /// </summary>
        static public bool hideAddImageGUI;

        /// <summary>
        /// Should the room allow team match.
        /// </summary>
        static public bool enableMatchMode;

        /// <summary>
        /// Spawn position is used to create a group of spawn positions
        /// </summary>
        static public Vector3 spawnPosition;

        /// <summary>
        /// Template config class instance.
        /// </summary>
        static public TemplateConfig config;

        /// <summary>
        /// Environment config class instance.
        /// </summary>
        private static EnvConfig envConfig;

        /// <summary>
        /// Handle scroll view.
        /// </summary>
        private static Vector2 myTemplateConfigAreaScrollPosition;

        static bool isApp = true;

        static bool isVR = true;

        static bool isWeb = true;

        /*==============================================================================
        Initialization
        ==============================================================================*/

        /// <summary>
        /// Static constructor called by unity when the variable is initialized.
        /// </summary>
        static ConfigWindow() => Init();

        /// <summary>
        /// Initializes variables.
        /// </summary>
        static void Init()
        {
            // Initialize textures
            InitTextures();

            // Initialize environment config
            InitEnvConfig();

            // Initialize template config
            InitTemplateConfig();

            // Initialize template menu
            Utils.getMenuRequest();

            Debug.Log("ConfigWindow Initialized");
        }


        /// <summary>
        /// Initializes texture2ds.
        /// </summary>
        private static void InitTextures()
        {
            if (loginSectionTexture == null)
            {
                // Sets background for each section.
                loginSectionTexture = new Texture2D(1, 1);



                loginSectionTexture.SetPixel(0, 0, firstSectionColor);
                loginSectionTexture.Apply();
            }
        }

        /// <summary>
        /// Initializes Environment Config .
        /// </summary>
        private static void InitEnvConfig()
        {
            if (envConfig == null)
            {
                envConfig = GetEnvConfig();

            }
        }

        /// <summary>
        /// Initializes Template Config .
        /// </summary>
        private static void InitTemplateConfig()
        {
            if (config == null)
            {
                config = GetTemplateConfig();
            }

            SessionState.SetInt(ScriptReloadTracker.HoldTemplateId, config.tid);
            SessionState.SetString(ScriptReloadTracker.HoldTemplateName, config.templateName);
        }


        /*==============================================================================
        Drawer
        ==============================================================================*/

        public static void DrawConfigWindow()
        {
            InitTextures();
            DrawLayouts();
            DrawLoginField();
            if (PlayerPrefs.GetInt("isLogin") == 1)
            {
                DrawTemplateField();
            }
            DrawEnvironmentVariableField();
        }

        /// <summary>
        /// Initializes all section background
        /// </summary>
        private static void DrawLayouts()
        {
            projectConfigSection = new Rect(0, 50, Screen.width, 200);
            templateConfigSection = new Rect(0, 260, Screen.width, 250);
            envConfigSection = new Rect(0, 520, Screen.width, 350);


            GUI.DrawTexture(projectConfigSection, loginSectionTexture);

            if (PlayerPrefs.GetInt("isLogin") == 1)
            {
                GUI.DrawTexture(templateConfigSection, loginSectionTexture);
                GUI.DrawTexture(envConfigSection, loginSectionTexture);
            }

        }


        /// <summary>
        /// Draws login creator fields.
        /// </summary>
        private static void DrawLoginField()
        {
            // Sets normal font color
            GUIStyle titleStyle = new GUIStyle { normal = { textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black }, fontSize = 20 };
            GUIStyle textStyle = new GUIStyle { normal = { textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black }, fontSize = 15 };

            GUILayout.BeginArea(projectConfigSection, Utils.GetSkinModeBackgroundColor());



            // PROJECT SECTION
            GUILayout.Label("  Project Configuration", titleStyle);
            GUILayout.Space(50);

            GUILayout.BeginHorizontal();


            GUILayout.Label("   Create New", textStyle);
            GUILayout.EndHorizontal();



            GUILayout.EndArea();


            GUILayout.BeginArea(new Rect(160, 115, 70, 50), Utils.GetSkinModeBackgroundColor());
            if (GUILayout.Button("Create", GUILayout.Height(40)))
            {
                // Button to make a new project
                Utils.LinkTemplateEdit();
            }

            GUILayout.EndArea();


            // Template Section
            GUILayout.BeginArea(new Rect(0, 180, 500, 50), Utils.GetSkinModeBackgroundColor());

            GUILayout.BeginHorizontal();

            GUILayout.Label("   Active Template", textStyle);
            var position = EditorGUILayout.GetControlRect();
            position.x = 160;
            if (EditorGUI.DropdownButton(position, new GUIContent(Utils.selectedOption), FocusType.Keyboard))
            {
                Utils.menu.DropDown(position);
            }

            if (GUILayout.Button("Refresh", GUILayout.Height(40)))
            {
                Utils.getMenuRequest();
            }

            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws fields for serializing prefab and assembly definition and scene.
        /// </summary>
        private static void DrawTemplateField()
        {

            templateConfigSerializedObject = new SerializedObject(config);
            // Get the animation clip lists, to running inside unity, not code sensitive
            animationClipProperty = templateConfigSerializedObject.FindProperty("animationClipAssets");

            // Sets normal font color
            GUIStyle titleStyle = new GUIStyle { normal = { textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black }, fontSize = 20 };
            // Starting position of section

            GUILayout.BeginArea(templateConfigSection, Utils.GetSkinModeBackgroundColor());


            GUILayout.BeginHorizontal();

            GUILayout.Label("  Template Configuration", titleStyle);

            // 2nd step button.
            GUILayout.BeginArea(new Rect(440, 10, 70, 50), Utils.GetSkinModeBackgroundColor());
            if (GUILayout.Button("Test", GUILayout.Height(40)))
            {
                Utils.TestProcess();
            }

            GUILayout.EndArea();



            // Create template if does not exist, update project if it does
            GUILayout.BeginArea(new Rect(520, 10, 70, 50), Utils.GetSkinModeBackgroundColor());
            if (GUILayout.Button("Publish", GUILayout.Height(40)))
            {
                Utils.UploadProcess();


            }

            GUILayout.EndArea();
            GUILayout.EndHorizontal();



            // Update fields based on values in serialized asset
            templateConfigSerializedObject.Update();

            EditorGUI.BeginChangeCheck();

            // Draws each animation clip serializable slot
            myTemplateConfigAreaScrollPosition = GUI.BeginScrollView(new Rect(30, 60, 560, 180), myTemplateConfigAreaScrollPosition, new Rect(30, 60, 510, (180 + animationClipProperty.arraySize * 20)));


            GUILayout.BeginArea(new Rect(30, 30, 500, 400), Utils.GetSkinModeBackgroundColor());
            // Assembly definition

            GUILayout.Space(30);

            sceneAsset = config.sceneAsset = EditorGUILayout.ObjectField("Scene", config.sceneAsset, typeof(SceneAsset), false) as SceneAsset;

            GUILayout.Space(10);

            scriptAsset = config.scriptAsset = EditorGUILayout.ObjectField("Assembly Definition", config.scriptAsset, typeof(AssemblyDefinitionAsset), false) as AssemblyDefinitionAsset;
            GUILayout.Space(10);



            // Preview Image

            Texture2D texture = EditorGUILayout.ObjectField("Preview Image", config.textureAsset, typeof(Texture2D), false) as Texture2D;
            if (texture != null)
            {
                // Get the selected previewImage by asset path

                string fileExtension = Path.GetExtension(AssetDatabase.GetAssetPath(texture)).ToLower();
                // Check if the extension is .jpg, .jpeg or .png
                if (fileExtension == ".jpg" || fileExtension == ".jpeg" || fileExtension == ".png")
                {
                    textureAsset = config.textureAsset = texture;
                }
                else
                {
                    WarningLogEditor.ShowNote("Only .jpg or .png images are allowed.");
                    config.textureAsset = null;
                    textureAsset = null;
                }

            }
            else
            {
                config.textureAsset = null;
                textureAsset = null;
            }
            GUILayout.Space(10);



            for (int i = 0; i < animationClipProperty.arraySize; i++)
            {

                EditorGUILayout.BeginHorizontal();

                // Get the categoryname property of tag data
                EditorGUILayout.PropertyField(animationClipProperty.GetArrayElementAtIndex(i), new GUIContent("Animation Clip " + (i + 1).ToString()));

                if (GUILayout.Button("X", GUILayout.Width(20)))
                {
                    EditorGUILayout.EndHorizontal();
                    // Deletes the selected element
                    animationClipProperty.DeleteArrayElementAtIndex(i);

                    break;

                }
                EditorGUILayout.EndHorizontal();


            }



            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Add animation clip", GUILayout.Width(200)))
            {
                // Max number of animation clip is 10
                if (animationClipProperty.arraySize > 9)
                {

                    WarningLogEditor.ShowNote("The maximum number of animation clips is 10.");


                }
                else
                {
                    animationClipProperty.InsertArrayElementAtIndex(animationClipProperty.arraySize);

                }



            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();


            GUILayout.EndArea();

            GUI.EndScrollView();





            /// End serializable draw area


            GUILayout.EndArea();

            if (EditorGUI.EndChangeCheck())
            {
                templateConfigSerializedObject.ApplyModifiedProperties();
                EditorUtility.SetDirty(config);
            }
        }

        /// <summary>
        /// Draws fields for environment variable.
        /// </summary>
        private static void DrawEnvironmentVariableField()
        {

            EditorGUI.BeginChangeCheck();
            GUIStyle titleStyle = new GUIStyle { normal = { textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black }, fontSize = 20 };

            // Starting position of section
            GUILayout.BeginArea(envConfigSection, Utils.GetSkinModeBackgroundColor());
            GUILayout.Label("  Environment Variable Configuration", titleStyle);

            GUILayout.BeginArea(new Rect(30, 30, 500, 250), Utils.GetSkinModeBackgroundColor());

            // Get the environment details.
            envConfig.userPerRoom = EditorGUILayout.IntField("User Per Room", envConfig.userPerRoom);
            userPerRoom = envConfig.userPerRoom = Mathf.Clamp(envConfig.userPerRoom, 1, 30);

            envConfig.userLimit = EditorGUILayout.Toggle("Enable Mult-Room", envConfig.userLimit);

            // update scene spec map
            SceneAssetMonitor.UpdateSpecfications(userPerRoom);

            mute = envConfig.mute = EditorGUILayout.Toggle("Mute", envConfig.mute);


            hideEmotionGUI = envConfig.hideEmotionGUI = EditorGUILayout.Toggle("Hide Emotion GUI", envConfig.hideEmotionGUI);


            hideAnimationGUI = envConfig.hideAnimationGUI = EditorGUILayout.Toggle("Hide Can Animation GUI", envConfig.hideAnimationGUI);


            hideAddImageGUI = envConfig.hideAddImageGUI = EditorGUILayout.Toggle("Hide Add Image GUI", envConfig.hideAddImageGUI);

            List<string> platformList = new List<string>();
            platformList.Add("App");
            platformList.Add("VR");
            platformList.Add("Web");
            envConfig.platformType = "[\"" + string.Join("\", \"", platformList) + "\"]";
            GUILayout.EndArea();




            GUILayout.EndArea();

            if (EditorGUI.EndChangeCheck())
            {

                EditorUtility.SetDirty(envConfig);
            }
        }

        /// <summary>
        /// View handler for environment variables.
        /// </summary>
        /// <returns></returns>
        public static EnvConfig GetEnvConfig()
        {
            // Load environment config.
            EnvConfig envConfig = AssetDatabase.LoadAssetAtPath<EnvConfig>("Assets/TempData/EnvConfig.asset");

            // If it doesn't exist, create a new one.
            if (envConfig == null)
            {


                // Create the ScriptableObject asset, using config defaults.
                envConfig = ScriptableObject.CreateInstance<EnvConfig>();
                envConfig.userPerRoom = 30;
                envConfig.userLimit = false;
                envConfig.passCode = "";
                AssetDatabase.CreateAsset(envConfig, "Assets/TempData/EnvConfig.asset");

                AssetDatabase.SaveAssets();
            }

            return envConfig;
        }

        /// <summary>
        /// View handler for template variables.
        /// </summary>
        /// <returns></returns>
        public static TemplateConfig GetTemplateConfig()
        {
            TemplateConfig templateConfig = AssetDatabase.LoadAssetAtPath<TemplateConfig>("Assets/TempData/TemplateConfig.asset");
            // If it doesn't exist, create a new one.
            if (templateConfig == null)
            {
                // Create the ScriptableObject asset
                templateConfig = ScriptableObject.CreateInstance<TemplateConfig>();
                AssetDatabase.CreateAsset(templateConfig, "Assets/TempData/TemplateConfig.asset");
                AssetDatabase.SaveAssets();



            }


            return templateConfig;
        }

    }
}
