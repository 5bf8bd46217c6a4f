/*
 * Holds two public static strings, each equal to its own field name.
 */
using UnityEditor;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    [InitializeOnLoad]
    public static class ScriptReloadTracker
    {
        public static string HoldTemplateId = "HoldTemplateId";
        public static string HoldTemplateName = "HoldTemplateName";
    }
}
