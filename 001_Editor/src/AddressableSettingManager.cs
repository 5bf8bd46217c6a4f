/*
 * Prepares the Addressables group that packs a creator's template.
 * GenerateAddressableSettingObject creates the settings asset at a fixed path. SetGroup reads that
 * asset and rebuilds one group per build: it deletes the previous build's group, creates a new one
 * whose name ends in a stamp from gettime, and moves the scene, the DLL bytes and every animation
 * clip into it under fixed addresses. The stamp is stored back as lastBuildTime, which is how the
 * next call finds the group to delete.
 */
using System;
using UnityEditor;
using UnityEditor.AddressableAssets;
using UnityEditor.AddressableAssets.Settings;
using UnityEditor.AddressableAssets.Settings.GroupSchemas;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.AddressableAssets.Build;
using IxmeZa.SDK;
using System.Globalization;

// ReSharper disable once CheckNamespace
public class AddressableSettingManager
{
    public static string AddressableSettingObjectDefaultPath = "Assets/IxmeZaLibrary/AddressableSettingObject.asset";

    public static void GenerateAddressableSettingObject()
    {
        var settingObject = ScriptableObject.CreateInstance<AddressableSettingObject>();
        // Splitting the path gives Assets, IxmeZaLibrary and the file name; the loop skips the
        // first and last pieces and creates each missing folder in between, here only
        // Assets/IxmeZaLibrary, so CreateAsset has a folder to write into.
        List<string> paths = new List<string>(AddressableSettingObjectDefaultPath.Split('/'));
        string currentPath = "Assets";
        for (int i = 1; i < paths.Count - 1; ++i)
        {
            Debug.Log($"Check {currentPath + "/" + paths[i]}");
            if (!AssetDatabase.IsValidFolder(currentPath + "/" + paths[i]))
            {
                Debug.Log($"Create {paths[i]}");
                AssetDatabase.CreateFolder(currentPath, paths[i]);
            }

            currentPath = currentPath + "/" + paths[i];
        }

        AssetDatabase.CreateAsset(settingObject, AddressableSettingObjectDefaultPath);
    }

    /// <summary>
    /// Does nothing unless the project has Addressables settings. The group template must be named
    /// IxmeZaPackedAssets. The setting object is loaded from AddressableSettingObjectDefaultPath.
    /// </summary>
    public static void SetGroup(bool isTest)
    {
        // ReLoad the settings object every times
        AddressableSettingObject settingAsset =
            AssetDatabase.LoadAssetAtPath<AddressableSettingObject>(AddressableSettingObjectDefaultPath);
        AddressableAssetSettings settings = AddressableAssetSettingsDefaultObject.Settings;
        if (settings)
        {
            AddressableAssetGroupTemplate template = null;
            foreach (ScriptableObject so in settings.GroupTemplateObjects)
            {
                if (so.name == "IxmeZaPackedAssets")
                {
                    template = (AddressableAssetGroupTemplate)so;
                    break;
                }
            }

            // Group names are the template name followed by a stamp, so templateName Park with a
            // lastBuildTime of 20xx0710905 names the old group Park20xx0710905; removing it first
            // means each run replaces the previous run's group.
            var previousGroup = settings.FindGroup(settingAsset.templateName + settingAsset.lastBuildTime);
            if (previousGroup)
            {
                settings.RemoveGroup(previousGroup);
            }


            string currentTime = gettime();
            var group = settings.FindGroup(settingAsset.templateName + currentTime);
            // If a group with this name already exists it is reused, and then lastBuildTime is not
            // updated and the template is not applied to it.
            if (!group)
            {
                group = settings.CreateGroup(settingAsset.templateName + currentTime, false, false, false, null,
                    template.GetTypes());

                // Saving lastBuildTime right after the group is created is what lets the next
                // SetGroup call find and remove this group.
                settingAsset.lastBuildTime = currentTime;
                EditorUtility.SetDirty(settingAsset);
                AssetDatabase.SaveAssets();

                template.ApplyToAddressableAssetGroup(group);
                
            }


            string sceneGuid = "";
            string assemblyGuid = "";

            // CreateOrMoveEntry takes asset GUIDs, not paths.
            if (AssetDatabase.GetAssetPath(settingAsset.scene)!="")
            {
                sceneGuid =
                    AssetDatabase.AssetPathToGUID(AssetDatabase.GetAssetPath(settingAsset.scene));
            }
            else
            {
                Debug.Log("Can not find the scene from setting object");
            }
            
            if (settingAsset.asmdefDllBytes!=null && AssetDatabase.GetAssetPath(settingAsset.asmdefDllBytes) != "")
            {
                assemblyGuid =
                    AssetDatabase.AssetPathToGUID(AssetDatabase.GetAssetPath(settingAsset.asmdefDllBytes));
            }
            else
            {
                Debug.Log("Can not find the asmdef from setting object");
            }

            Debug.Log(sceneGuid);
            Debug.Log(assemblyGuid);

            var entriesToAdd = new List<AddressableAssetEntry>();
            if (sceneGuid!="")
            {
                AddressableAssetEntry sceneEntry = settings.CreateOrMoveEntry(sceneGuid, group, false, false);
                if (isTest)
                {
                    // A test build gives the scene a per-user address, for example
                    // template_42-scene-test when userId is 42, while a normal build uses template_
                    // followed by the template name.
                    sceneEntry.SetAddress("template_"+PlayerPrefs.GetString("userId") + "-scene-test", true);
                }
                else
                {
                    sceneEntry.SetAddress("template_"+settingAsset.templateName, true);
                }

                entriesToAdd.Add(sceneEntry);
            }
            
            if (assemblyGuid!="")
            {
                AddressableAssetEntry assemblyEntry = settings.CreateOrMoveEntry(assemblyGuid, group, false, false);
                // The DLL bytes entry always gets this fixed address, whatever the template name
                // is.
                assemblyEntry.SetAddress("IxmeZaCustomScripts", true);
                entriesToAdd.Add(assemblyEntry);
            }

            if (settingAsset.animationClips != null)
            {
                // Each clip is addressed by its own name, so two clips with the same name end up
                // with the same address.
                for (int i = 0; i < settingAsset.animationClips.Length; i++)
                {
                    string clipGuid =
                        AssetDatabase.AssetPathToGUID(AssetDatabase.GetAssetPath(settingAsset.animationClips[i]));
                    // An empty slot has no asset, so it gets no entry
                    if (clipGuid == "")
                    {
                        continue;
                    }
                    AddressableAssetEntry clipEntry = settings.CreateOrMoveEntry(clipGuid, group, false, false);
                    clipEntry.SetAddress(settingAsset.animationClips[i].name, true);
                    entriesToAdd.Add(clipEntry);
                }
            }

            // The group is marked modified without posting an event, then the settings post one
            // EntryMoved event that carries all moved entries, and only after that are the assets
            // saved.
            group.SetDirty(
                AddressableAssetSettings.ModificationEvent.EntryMoved, entriesToAdd, false, true);
            settings.SetDirty(
                AddressableAssetSettings.ModificationEvent.EntryMoved, entriesToAdd, true, false);
            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();
        }
    }

    /// <summary>
    /// Builds an 11-digit stamp in UTC+8: a four-digit year, a two-digit week of the year, the day
    /// of the week from 0 for Sunday to 6 for Saturday, then hour and minute. For week 7, a Monday,
    /// at 09:05 the part after the year is 0710905. The stamp changes once a minute, so two builds
    /// in the same minute produce the same group name.
    /// </summary>
    public static string gettime()
    {
        DateTime currentTimeUTC = DateTime.UtcNow;
        DateTime taiwanTime = currentTimeUTC.AddHours(8);
        
        int year = taiwanTime.Year;
        int weekOfYear = GetWeekNumberOfYear(taiwanTime);
        int dayOfWeek = (int)taiwanTime.DayOfWeek;
        int hour = taiwanTime.Hour;
        int minute = taiwanTime.Minute;


        string formattedTime = $"{year:D4}{weekOfYear:D2}{dayOfWeek:D1}{hour:D2}{minute:D2}";
        Debug.Log($"Custom Time Format: {formattedTime}");
        return formattedTime;
    }
    
    /// <summary>
    /// Week numbering follows the editor's current culture, so the same moment can give a different
    /// week, and a different group name, on machines with other regional settings.
    /// </summary>
    public static int GetWeekNumberOfYear(DateTime time)
    {
        CultureInfo ci = CultureInfo.CurrentCulture;
        CalendarWeekRule rule = ci.DateTimeFormat.CalendarWeekRule;  
        DayOfWeek firstDayOfWeek = ci.DateTimeFormat.FirstDayOfWeek;  
        return ci.Calendar.GetWeekOfYear(time, rule, firstDayOfWeek);
    }
}
