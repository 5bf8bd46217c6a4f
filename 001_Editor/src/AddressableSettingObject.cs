/*
 * The asset that AddressableSettingManager, GetDllBytesHelper and ExportPackageHelper read to pack a
 * creator's template: the template name, the scene, the assembly definition, the compiled DLL
 * bytes, the animation clips and the stamp of the last build. AddressableSettingEditor binds each
 * field by these names.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;

public class AddressableSettingObject : ScriptableObject
{
    public string templateName;
    public SceneAsset scene;
    public AssemblyDefinitionAsset asmdef;
    public TextAsset asmdefDllBytes;
    public AnimationClip[] animationClips;
    public string lastBuildTime;
}
