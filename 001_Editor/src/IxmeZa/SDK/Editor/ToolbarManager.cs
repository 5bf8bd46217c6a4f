/*
 * Adds a "Test in Sandbox" button to the left editor toolbar, registered once at editor load;
 * clicking runs ConfigWindow.DrawConfigWindow, then Utils.TestProcess.
 */
using UnityEditor;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    [InitializeOnLoad]
    public class ToolbarManager : MonoBehaviour
    {
        static ToolbarManager() {
            UnityToolbarExtender.ToolbarExtender.LeftToolbarGUI.Add(OnToolbarGUI);
        }
        private static void OnToolbarGUI() {
            GUILayout.FlexibleSpace();
            if(GUILayout.Button(new GUIContent("Test in Sandbox", "Test in IxmeZa Sandbox"))) {
                ConfigWindow.DrawConfigWindow();
                Utils.TestProcess();
            }
        }
    }


}
