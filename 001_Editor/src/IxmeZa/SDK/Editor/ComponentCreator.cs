/*
 * Adds editor menu entries that each place a new scene object carrying one specific component
 * type. Every menu handler passes a name prefix and a type name to ShowCreateWarming, which asks
 * for confirmation and then calls CreateGameObjectWithScript. That method resolves the type name
 * through the ComponentTypes lookup and puts the object in front of the last active Scene view
 * camera. It then attaches the component, generates an ID when the component has none, renames the
 * object with that ID and selects it.
 */
using UnityEngine;
using UnityEditor;
using IxmeZa.SDK.Module.Component;
using System;
using System.Collections.Generic;

namespace IxmeZa.SDK.Editor
{
    public class ComponentCreator : Module.Component.TorreroBaseComponent
    {
        /// <summary>
        /// Priority 3 places this entry among the numbered menu items, after Login (1) and Config
        /// (2); the other component entries use the default priority.
        /// </summary>
        [MenuItem("IxmeZa/Component/Frame", false, 3)]
        public static void CreateFrameComponent()
        {
            ShowCreateWarming("Torrero_Frame_", nameof(TorreroFrameComponent));
            Debug.Log("Create Frame");
        }

        [MenuItem("IxmeZa/Component/Model")]
        public static void CreateModelComponent()
        {
            ShowCreateWarming("Torrero_Model_", nameof(TorreroModelComponent));
            Debug.Log("Create Model");
        }

        [MenuItem("IxmeZa/Component/Teleport")]
        public static void CreateTeleportComponent()
        {
            ShowCreateWarming("Torrero_Teleport_", nameof(TorreroTeleportComponent));
            Debug.Log("Create Teleport");
        }

        [MenuItem("IxmeZa/Component/NPC/CustomNPC")]
        public static void CreateCustomNpcComponent()
        {
            ShowCreateWarming("Torrero_CustomNpc_", nameof(TorreroDialogComponentWithCustomNPC));
            Debug.Log("Create CustomNPC");
        }

        [MenuItem("IxmeZa/Component/NPC/AvatarNPC")]
        public static void CreateAvatarNpcComponent()
        {
            ShowCreateWarming("Torrero_AvatarNpc_", nameof(TorreroDialogComponentWithAvatarNPC));
            Debug.Log("Create AvatarNPC");
        }

        [MenuItem("IxmeZa/Component/Seat")]
        public static void CreateSeatComponent()
        {
            ShowCreateWarming("Torrero_Seat_", nameof(TorreroSeatComponent));
            Debug.Log("Create Seat");
        }

        [MenuItem("IxmeZa/Component/Entry")]
        public static void CreateEntryComponent()
        {
            ShowCreateWarming("Torrero_Entry_", nameof(TorreroEntryComponent));
            Debug.Log("Create Chest");
        }

        [MenuItem("IxmeZa/Component/Portal")]
        public static void CreatePortalComponent()
        {
            ShowCreateWarming("Torrero_Portal_", nameof(TorreroPortalComponent));
            Debug.Log("Create Portal");
        }

        [MenuItem("IxmeZa/Component/Dialog")]
        public static void CreateDialogComponent()
        {
            ShowCreateWarming("Torrero_Dialog_", nameof(TorreroDialogComponentOnlyConversation));
            Debug.Log("Create Dialog");
        }





        /// <summary>
        /// scriptType must be a key of ComponentTypes, and objectName acts as a prefix that becomes
        /// prefix_ObjectID, so a prefix X_ with ObjectID 42 yields the name X__42.
        /// </summary>
        public static void CreateGameObjectWithScript(string objectName, string scriptType)
        {
            // Uses the Scene view that was last active, so one must exist; the object goes 7 units
            // along the camera's forward axis, so a camera at (0,1,0) looking along +Z gives
            // (0,1,7).
            var sceneView =  SceneView.lastActiveSceneView;
            Camera cam = sceneView.camera;

            Vector3 position = cam.transform.position + cam.transform.forward * 7.0f;
    
            GameObject newObject = new GameObject(objectName);
            newObject.transform.position = position;
            // Lookup is by the nameof string passed from the menu handler, so a new component type
            // needs both a menu entry and a ComponentTypes entry.
            Type type = ComponentTypes[scriptType];
            if (type != null)
            {
                var component = newObject.AddComponent(type) as TorreroBaseComponent;
                // An ID is generated only when the added component derives from the base component
                // class and has no ObjectID yet; GetMethod finds GenerateID by name among public
                // methods, and ?. skips the call when none exists.
                if (component != null && string.IsNullOrEmpty(component.ObjectID))
                {
                    // 調用 GenerateID() 方法
                    component.GetType().GetMethod("GenerateID")?.Invoke(component, null);
                }
                // 修改 GameObject 的名稱，加上 ObjectID
                string newName = objectName + "_" + component.ObjectID;
                newObject.name = newName;
                
                Debug.Log(newName + " created with " + type.Name + " attached!");
                // Selecting the new object shows it in the Inspector right away.
                Selection.activeGameObject = newObject;
            }
            else
            {
                Debug.LogError("Script type not found: " + scriptType);
            }
        }

        /// <summary>
        /// Creation runs only when the user answers Yes; No just logs the cancellation and creates
        /// nothing.
        /// </summary>
        public static void ShowCreateWarming(string objectName,string scriptName)
        {
            if (EditorUtility.DisplayDialog("Notification", "Create a " + objectName + "Object?", "Yes", "No")) {
                CreateGameObjectWithScript(objectName, scriptName);
                Debug.Log("Create " + objectName);
            } else {
                Debug.Log("Cancel Create " + objectName);
            }
        }


        /// <summary>
        /// Maps the nameof strings to the Type objects that AddComponent needs; because each key is
        /// produced by nameof, renaming a class keeps key and type in step. The chest, lottery and
        /// climbable entries have no menu handler in this class.
        /// </summary>
        static Dictionary<string, Type> ComponentTypes = new Dictionary<string, Type>()
        {
            { nameof(TorreroChestComponent), typeof(TorreroChestComponent) },
            { nameof(TorreroFrameComponent), typeof(TorreroFrameComponent) },
            { nameof(TorreroModelComponent), typeof(TorreroModelComponent) },
            { nameof(TorreroTeleportComponent), typeof(TorreroTeleportComponent) },
            { nameof(TorreroDialogComponentOnlyConversation), typeof(TorreroDialogComponentOnlyConversation) },
            { nameof(TorreroDialogComponentWithCustomNPC), typeof(TorreroDialogComponentWithCustomNPC) },
            { nameof(TorreroDialogComponentWithAvatarNPC), typeof(TorreroDialogComponentWithAvatarNPC) },
            { nameof(TorreroSeatComponent), typeof(TorreroSeatComponent) },
            { nameof(TorreroLotteryComponent), typeof(TorreroLotteryComponent) },
            { nameof(TorreroEntryComponent), typeof(TorreroEntryComponent) },
            { nameof(TorreroPortalComponent), typeof(TorreroPortalComponent) },
            { nameof(TorreroClimbableComponent), typeof(TorreroClimbableComponent) },
            // Add more scripts to the dictionary here when you create them
        };
    }
}
