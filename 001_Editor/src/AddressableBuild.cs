/*
 * Runs an Addressables player-content build from code. build() loads the settings asset from a
 * fixed path into the static settings field, switches the active profile to QA, selects the
 * packed-mode data builder and then builds. The loading step must come first because the profile
 * and builder steps read that field; without a settings object it returns false. It returns true
 * only when the build reports no error.
 */
using UnityEditor;
using UnityEditor.AddressableAssets;
using UnityEditor.AddressableAssets.Build;
using UnityEditor.AddressableAssets.Settings;
using UnityEngine;

public class AddressableBuild
{
    private static AddressableAssetSettings settings;
    private static IDataBuilder dataBuilder;

    public static string build_script = "Assets/AddressableAssetsData/DataBuilders/BuildScriptPackedMode.asset";

    public static string setting_assets = "Assets/AddressableAssetsData/AddressableAssetSettings.asset";
    static void getSettingsObject()
    {
        settings = AssetDatabase.LoadAssetAtPath<ScriptableObject>(setting_assets) as AddressableAssetSettings;
        if (settings == null)
        {
            Debug.LogError($"{setting_assets} couldn't be found or isn't a settings object.");
        }
    }

    /// <summary>
    /// If no profile is named QA, only an error is logged and the active profile stays as it was.
    /// </summary>
    static void setProfile(string profile)
    {
        string profileId = settings.profileSettings.GetProfileId(profile);
        if (string.IsNullOrEmpty(profileId))
            Debug.LogError($"Could not find a profile named, {profile}.");
        else
            settings.activeProfileId = profileId;
    }

    /// <summary>
    /// The builder becomes active when it is in DataBuilders; otherwise a warning is logged and the
    /// builder already active is used. GenerateBuildLayout makes the build also write a layout
    /// report.
    /// </summary>
    static void setBuilder()
    {
        dataBuilder = AssetDatabase.LoadAssetAtPath<ScriptableObject>(build_script) as IDataBuilder;

        int index = settings.DataBuilders.IndexOf((ScriptableObject)dataBuilder);

        if (index >= 0)
            settings.ActivePlayerDataBuilderIndex = index;
        else
            Debug.LogWarning($"{dataBuilder} must be added to the DataBuilders list before it can be made " +
                $"active. Using last run builder instead.");
        ProjectConfigData.GenerateBuildLayout = true;
    }

    static bool buildAddressableContent()
    {
        AddressableAssetSettings.BuildPlayerContent(out AddressablesPlayerBuildResult result);

        bool success = string.IsNullOrEmpty(result.Error);

        if (!success)
        {
            Debug.LogError("Addressables build error encountered: \n" + result.Error);
            return false;
        }

        Debug.Log("Build Succeeded.");
        return true;
    }

    public static bool build()
    {
        getSettingsObject();
        if (settings == null)
        {
            return false;
        }
        setProfile("QA");
        setBuilder();
        bool success = buildAddressableContent();
        
        // Only the Build Report window is closed; GetWindow(typeof(EditorWindow)) would take any
        // open window, or open a new one.
        foreach (var window in Resources.FindObjectsOfTypeAll<EditorWindow>())
        {
            if (window.titleContent.text == "Build Report")
            {
                window.Close();
            }
        }
        
        return success;
    }
}
