/*
 * Draws the editor login window with immediate-mode GUI, so DrawLoginWindow is meant to run on
 * every GUI pass. The lazily built textures and the section rectangles are shared static state.
 * DrawLayouts recomputes the rectangles from Screen.width and paints their backgrounds before the
 * field drawers place their areas inside them. The stored login flag selects a green "Logged in"
 * strip with a log-out button or a red "Not Logged in" strip. Below it, two step sections offer
 * getting a token and pasting it from the clipboard.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    /// <summary>
    /// Class used to place draw the fields inside the login window.
    /// </summary>
    public static class LoginWindow
    {
        /*==============================================================================
        Private Variables
        ==============================================================================*/
        static Color notLoginColor = new Color(76f / 255f, 50f / 255f, 50f / 255f); // Dark red
        /// <summary>
        /// Flat colours for the status strip and the two step sections, each turned into a
        /// one-pixel texture by InitTextures.
        /// </summary>
        static Color loginColor = new Color(50f / 255f, 77f / 255f, 51f / 255f); // Dark green
        static Color firstSectionColor = new Color(76f / 255f, 76f / 255f, 76f / 255f);

        private static Rect switchSection; 
        private static Rect indicatorSection;
        private static Rect projectConfigSection;
        private static Rect templateConfigSection;
     
        static Texture2D loginSectionTexture;
        static Texture2D notLoginSectionTexture;
        static Texture2D firstSectionTexture; // used to color first config section.
        
   
        
        /// <summary>
        /// Vertical offset applied to everything below the header. It puts the strip at y 50, the
        /// step sections at 120 and 280, and their buttons at 200 and 350.
        /// </summary>
        static readonly int switchSpace = 50;

        /// <summary>
        /// Only logs. The textures are built later, on the first draw call, by InitTextures.
        /// </summary>
        static LoginWindow()
        {
            Debug.Log("LoginWindow");

        }


        private static void InitTextures()
        {
            // Only loginSectionTexture is tested, because all three textures are created together
            // in this method. Once the first exists, the rest were made on the same pass.
            if (loginSectionTexture != null)
            {
                return;
            }

            // Sets background for each section.
            loginSectionTexture = new Texture2D(1, 1);
            // A single pixel is enough because GUI.DrawTexture stretches it over the whole
            // rectangle. Apply uploads the pixel so the colour actually shows.
            loginSectionTexture.SetPixel(0, 0, loginColor);
            loginSectionTexture.Apply();

            // Sets background for each section.
            notLoginSectionTexture = new Texture2D(1, 1);
            notLoginSectionTexture.SetPixel(0, 0, notLoginColor);
            notLoginSectionTexture.Apply();

            // First section transparent background.
            firstSectionTexture = new Texture2D(1, 1);
            firstSectionTexture.SetPixel(0, 0, firstSectionColor);
            firstSectionTexture.Apply();
        }

        
        /*==============================================================================
        Drawer
        ==============================================================================*/
        public static void DrawLoginWindow()
        {
            // Order matters here. DrawLayouts draws the textures made by InitTextures, and the
            // field drawers use the rectangles that DrawLayouts sets.
            InitTextures();
            DrawLayouts();
            // A missing "isLogin" key reads as 0, so a fresh project counts as logged out.
            if (PlayerPrefs.GetInt("isLogin") == 1)
            {
                DrawIndicatorFieldLogin();
            } else
            {
                DrawIndicatorField();
            }
            DrawLoginField();
            DrawTemplateField();
        }


        /// <summary>
        /// Initializes all section backgrounds.
        /// </summary>
        private static void DrawLayouts()
        {
            // First draws header
            switchSection.x = 0;
            switchSection.y = 0;
            // Recomputed on every draw from Screen.width, so the sections follow window resizes.
            switchSection.width = Screen.width;
            switchSection.height = 60;


            indicatorSection.x = 0;
            indicatorSection.y = switchSpace;
            indicatorSection.width = Screen.width;
            indicatorSection.height = 60;


            // Same login test as DrawLoginWindow, so the strip colour matches the indicator text
            // drawn over it.
            if (PlayerPrefs.GetInt("isLogin") == 1 )
            {
                GUI.DrawTexture(indicatorSection, loginSectionTexture);
            } else
            {
                GUI.DrawTexture(indicatorSection, notLoginSectionTexture);
            }
            

            // Second draws project config
            projectConfigSection.x = 0;
            // 70 + 50 = 120. With a height of 150 this section ends at 270, leaving a 10-pixel gap
            // before the template section at 280.
            projectConfigSection.y = 70 + switchSpace;
            projectConfigSection.width = Screen.width;
            projectConfigSection.height = 150;
            GUI.DrawTexture(projectConfigSection, firstSectionTexture);


            // Then draws template info.
            templateConfigSection.x = 0;
            templateConfigSection.y = 230 + switchSpace;
            templateConfigSection.width = Screen.width;
            templateConfigSection.height = 150;
            GUI.DrawTexture(templateConfigSection, firstSectionTexture);

        }

        /// <summary>
        /// Draws text indicating login status.
        /// </summary>
        private static void DrawIndicatorField()
        {
            // Sets normal font color, sets font.
            GUIStyle titleStyle = new GUIStyle();
            titleStyle.normal.textColor = Color.red;
            titleStyle.fontSize = 25;

            GUIStyle textStyle = new GUIStyle();
            textStyle.normal.textColor = Color.red;
            textStyle.fontSize = 15;

            // No background style is given, so the red or green strip painted by DrawLayouts shows
            // through.
            GUILayout.BeginArea(indicatorSection);
            GUILayout.Label(" Not Logged in", titleStyle);

            GUILayout.Label(" Follow the steps below to link your IxmeZa account with Unity.", textStyle);

            GUILayout.EndArea();
        }


        /// <summary>
        /// Draws text indicating login status.
        /// </summary>
        private static void DrawIndicatorFieldLogin()
        {
            // Sets normal font color, sets font.
            GUIStyle titleStyle = new GUIStyle();
            titleStyle.normal.textColor = Color.green;
            titleStyle.fontSize = 25;

            GUIStyle textStyle = new GUIStyle();
            textStyle.normal.textColor = Color.green;
            textStyle.fontSize = 15;

            GUILayout.BeginArea(indicatorSection);
            GUILayout.Label(" Logged in", titleStyle);

            GUILayout.Label(" as a IxmeZa Creator.", textStyle);

            // This area is nested inside indicatorSection, so its coordinates are relative to the
            // strip. With a 600-pixel-wide screen it starts at x 180, y 10, and the 40-pixel
            // button fits within the 60-pixel strip.
            GUILayout.BeginArea(new Rect(Screen.width / 2 - 120, 10, 100, 50));
            if (GUILayout.Button("Log Out", GUILayout.Height(40)))
            {
                // Log out
                Utils.LogoutFunc();
            }
            // The first EndArea closes the nested button area, and the second closes the indicator
            // area. Both are needed to keep GUILayout's area stack balanced.
            GUILayout.EndArea();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws login creator fields.
        /// </summary>
        private static void DrawLoginField()
        {
            // Sets normal font color
            GUIStyle titleStyle = new GUIStyle();
            titleStyle.normal.textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black;
            titleStyle.fontSize = 20;

            GUIStyle textStyle = new GUIStyle();
            textStyle.normal.textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black;
            textStyle.fontSize = 15;

            GUILayout.BeginArea(projectConfigSection, Utils.GetSkinModeBackgroundColor());


            //Step 1st
            GUILayout.Label("  1st", titleStyle);
 
            GUILayout.Label("  Copy your access token from your profile by clicking the button below and\n  logging into your IxmeZa account.", textStyle);

            GUILayout.EndArea();

            // Placed in window coordinates after the label area is closed, at y 200. That keeps
            // the button inside the project section, which spans 120 to 270.
            GUILayout.BeginArea(new Rect(30, 150 + switchSpace, 150, 50), Utils.GetSkinModeBackgroundColor());
            if (GUILayout.Button("Get Login Token", GUILayout.Height(40)))
            {
                Utils.LinkCreator();
            }
            GUILayout.EndArea();
        }
        
        /// <summary>
        /// Draws the step for pasting the access token.
        /// </summary>
        private static void DrawTemplateField()
        {

            // Sets normal font color
            GUIStyle titleStyle = new GUIStyle();
            titleStyle.normal.textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black;
            titleStyle.fontSize = 20;

            GUIStyle textStyle = new GUIStyle();
            textStyle.normal.textColor = EditorGUIUtility.isProSkin ? Color.white : Color.black;
            textStyle.fontSize = 15;


            // Starting position of section

            GUILayout.BeginArea(templateConfigSection, Utils.GetSkinModeBackgroundColor());

            

            // 2nd account link
            GUILayout.Label("  2nd", titleStyle);

            GUILayout.Label("  Paste your access token into Unity by pressing the button below.", textStyle);

            GUILayout.EndArea();
            // 2nd account link
            GUILayout.BeginArea(new Rect(30, 300 + switchSpace, 150, 50), Utils.GetSkinModeBackgroundColor());
            if (GUILayout.Button("Paste Login Token", GUILayout.Height(40)))
            {
                // The clipboard text is passed on without any check here. Validation and the
                // request are left to Utils.GetTokenRequest.
                Utils.GetTokenRequest(Utils.PasteFromClipboard());
            }
            GUILayout.EndArea();

        }




    }
}
