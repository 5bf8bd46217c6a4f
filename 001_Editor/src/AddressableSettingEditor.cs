/*
 * Custom Inspector for AddressableSettingObject, the asset that holds the template name, the
 * scene, the assembly definition, the compiled DLL bytes and the animation clips to pack. OnEnable
 * binds each field by its serialized name. OnInspectorGUI draws the fields between Update and
 * ApplyModifiedProperties, so edits are written back to the asset with undo support.
 */
using UnityEngine;
using UnityEditor;

[CustomEditor(typeof(AddressableSettingObject))]
public class AddressableSettingEditor : Editor
{
    private AddressableSettingObject m_Target; // use this instead of "target"
    private SerializedProperty m_templateName; // object folder name //
    private SerializedProperty m_scene; // scene reference //
    private SerializedProperty m_asmdef; // asmdef reference //
    private SerializedProperty m_asmdefDllBytes; // compiled dll bytes //
    private SerializedProperty m_animationClip; // animation clips //

    private SerializedProperty m_lastBuildTime; // last build time //

    void OnEnable()
    {
        m_Target = target as AddressableSettingObject;

        // every serialized object property need to be found here,
        // and link with the original object's name
        m_templateName = serializedObject.FindProperty("templateName");
        // Each string must match a field name in AddressableSettingObject; a renamed field makes
        // FindProperty return null, and drawing that property then fails.
        m_scene = serializedObject.FindProperty("scene");
        m_asmdef = serializedObject.FindProperty("asmdef");
        m_asmdefDllBytes = serializedObject.FindProperty("asmdefDllBytes");
        m_animationClip = serializedObject.FindProperty("animationClips");
        m_lastBuildTime = serializedObject.FindProperty("lastBuildTime");
    }

    public override void OnInspectorGUI()
    {
        serializedObject.Update();

        EditorGUILayout.LabelField("IxmeZa Addressable Settings", GUILayout.MaxWidth(200));

        m_templateName.stringValue = EditorGUILayout.TextField(new GUIContent("Template Name"), m_templateName.stringValue);
        EditorGUILayout.ObjectField(m_scene, new GUIContent("Build Scene"));
        EditorGUILayout.ObjectField(m_asmdef, new GUIContent("Assembly Definition"));
        EditorGUILayout.ObjectField(m_asmdefDllBytes, new GUIContent("Dll Bytes"));
        EditorGUILayout.PropertyField(m_animationClip, new GUIContent("Animation Clip"), true);
        // Read-only here: the value is written by AddressableSettingManager.SetGroup and only
        // shown in this Inspector.
        EditorGUILayout.LabelField(new GUIContent("Last Build Time"), new GUIContent(m_lastBuildTime.stringValue));
        
        serializedObject.ApplyModifiedProperties();
    }
}
