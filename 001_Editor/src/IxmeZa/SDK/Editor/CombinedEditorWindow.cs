/*
 * Hosts the login and config panels in one editor window with a tab toolbar. Both menu entries
 * open the same window instance and differ only in which tab they preselect, and OnGUI draws
 * whichever panel the toolbar currently selects.
 */
using UnityEditor;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    public class CombinedEditorWindow : EditorWindow
    {
        private int selectedTab = 0;
        private string[] tabs = new string[] { "Login", "Config" };

        [MenuItem("IxmeZa/Login", false, 1)]
        public static void ShowLoginWindow()
        {
            CombinedEditorWindow window = GetWindow<CombinedEditorWindow>("IxmeZa SDK");
            window.minSize = new Vector2(600, 450);
            window.selectedTab = 0;
            window.Show();
        }

        [MenuItem("IxmeZa/Config", false, 2)]
        public static void ShowConfigWindow()
        {
            CombinedEditorWindow window = GetWindow<CombinedEditorWindow>("IxmeZa SDK");
            window.minSize = new Vector2(600, 450);
            window.selectedTab = 1;
            window.Show();
        }

        private void OnGUI()
        {
            // Toolbar returns the clicked index, and storing it back keeps the selection across
            // repaints; index 0 is Login and 1 is Config, matching the order in tabs.
            selectedTab = GUILayout.Toolbar(selectedTab, tabs);

            switch (selectedTab)
            {
                case 0:
                    LoginWindow.DrawLoginWindow();
                    break;
                case 1:
                    ConfigWindow.DrawConfigWindow();
                    break;
            }
        }
    }
}
