// Stand-in for Unity's immediate-mode GUI (UnityEngine GUI/GUILayout, UnityEditor EditorGUI,
// EditorGUILayout, GenericMenu, Handles). Nothing is drawn: each control prints one line, and the
// host's queued input (HostInput) answers a button click, a field's new value or a menu pick.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace UnityStandIn
{
    /// <summary>The input the host queued for the GUI: one click or field value per pass, menu picks and dialog answers.</summary>
    public static class HostInput
    {
        public static string Click;
        public static string SetLabel;
        public static string SetValue;
        public static readonly Queue<string> Selects = new Queue<string>();
        public static readonly Queue<bool> Answers = new Queue<bool>();

        internal static bool Clicked(string label)
        {
            if (Click == null || Click != label) return false;
            Click = null;
            GUI.changed = true;
            return true;
        }

        internal static bool TryGet(string label, out string value)
        {
            value = SetValue;
            if (SetLabel == null || SetLabel != label) return false;
            SetLabel = null;
            GUI.changed = true;
            return true;
        }

        internal static T Field<T>(string kind, string label, T current, Func<string, T> parse, Func<T, string> show = null)
        {
            if (TryGet(label, out string value)) current = parse(value);
            Console.WriteLine($"[{kind}] {label} = {(show != null ? show(current) : current?.ToString())}");
            return current;
        }

        internal static string Show(UnityEngine.Object obj)
        {
            if (obj == null) return "None";
            string path = AssetDatabase.GetAssetPath(obj);
            return path != "" ? path : obj.name;
        }
    }
}

namespace UnityEngine
{
    using UnityStandIn;

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleLeft, MiddleRight }

    public enum FocusType { Keyboard }

    public class GUIContent
    {
        public string text;

        /// <summary>
        /// The tooltip is dropped here. Unity's GUIContent keeps it in its tooltip field.
        /// </summary>
        public GUIContent(string text, string tooltip = null) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUILayoutOption
    {
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static bool changed;
        public static Color backgroundColor;
        public static Color contentColor;
        public static GUISkin skin = new GUISkin();

        public static void DrawTexture(Rect position, Texture image) { }
        /// <summary>
        /// Returns the scroll position unchanged, since nothing scrolls here.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        /// <summary>A red or green value (over or within a limit) is marked as such.</summary>
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var color = style.normal.textColor;
            string mark = color.Equals(Color.red) ? ":red" : color.Equals(Color.green) ? ":green" : "";
            Console.WriteLine($"[Label{mark}] {text}");
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Console.WriteLine("[Button] " + text);
            return HostInput.Clicked(text);
        }

        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content.text);

        public static int Toolbar(int selected, string[] texts)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (HostInput.Clicked(texts[i])) selected = i;
            }
            Console.WriteLine("[Toolbar] " + string.Join(" | ", texts.Select((t, i) => i == selected ? $"*{t}*" : t)));
            return selected;
        }

        public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            Console.WriteLine("[Window] " + text);
            func(id);
            return clientRect;
        }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();
    }
}

namespace UnityEditor
{
    using UnityStandIn;

    public static class EditorGUIUtility
    {
        /// <summary>
        /// Always true here. Unity reports whether the user's editor uses the dark skin.
        /// </summary>
        public static bool isProSkin => true;
    }

    public static class EditorStyles
    {
        public static GUIStyle boldLabel = new GUIStyle { fontStyle = FontStyle.Bold };
    }

    public static class Handles
    {
        public static void BeginGUI() { }
        public static void EndGUI() { }
    }

    public static class EditorGUI
    {
        static readonly Stack<bool> changeChecks = new Stack<bool>();

        public static void BeginChangeCheck()
        {
            changeChecks.Push(GUI.changed);
            GUI.changed = false;
        }

        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed |= changeChecks.Pop();
            return changed;
        }

        public static bool DropdownButton(Rect position, GUIContent content, FocusType focusType)
        {
            Console.WriteLine("[Dropdown] " + content.text);
            return HostInput.Clicked(content.text ?? "");
        }
    }

    public static class EditorGUILayout
    {
        public static UnityEngine.Object ObjectField(string label, UnityEngine.Object obj, Type objType, bool allowSceneObjects) =>
            HostInput.Field("Field", label, obj, v => AssetDatabase.LoadAssetAtPath(v, objType), HostInput.Show);

        /// <summary>Takes an object reference; an array property is refused with an error, as Unity refuses it.</summary>
        public static void ObjectField(SerializedProperty property, GUIContent label)
        {
            if (property.isArray)
            {
                Debug.LogError($"{label.text}: an object field cannot draw an array");
                return;
            }
            PropertyField(property, label);
        }

        public static bool PropertyField(SerializedProperty property, GUIContent label, bool includeChildren = false)
        {
            if (property.isArray)
            {
                // an array takes a comma-separated list of asset paths
                if (HostInput.TryGet(label.text, out string paths)) property.SetElements(paths.Split(',').Select(p => AssetDatabase.LoadAssetAtPath(p.Trim(), property.objectType)));
                Console.WriteLine($"[Field] {label.text} = [{string.Join(", ", property.Elements().Select(HostInput.Show))}]");
                return false;
            }
            // Always returns false here. Unity's PropertyField returns true when the property has
            // children and is expanded.
            property.objectReferenceValue = ObjectField(label.text, property.objectReferenceValue, property.objectType, false);
            return false;
        }

        public static int IntField(string label, int value) => HostInput.Field("Field", label, value, int.Parse);

        public static bool Toggle(string label, bool value) => HostInput.Field("Toggle", label, value, bool.Parse);

        public static string TextField(GUIContent label, string text) => HostInput.Field("Field", label.text, text, v => v);

        public static void LabelField(string label, params GUILayoutOption[] options) => Console.WriteLine("[Label] " + label);

        public static void LabelField(GUIContent label, GUIContent label2) => Console.WriteLine($"[Label] {label.text} = {label2.text}");

        /// <summary>
        /// A fixed rectangle, since nothing is laid out.
        /// </summary>
        public static Rect GetControlRect() => new Rect(0, 0, 200, 18);
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
    }

    /// <summary>DropDown prints the items and runs the one the host queued with -select.</summary>
    public class GenericMenu
    {
        public delegate void MenuFunction();

        readonly List<(string text, MenuFunction func)> items = new List<(string, MenuFunction)>();

        /// <summary>
        /// The on flag is ignored, so no check mark is tracked. Unity draws a check mark beside
        /// items added with on set.
        /// </summary>
        public void AddItem(GUIContent content, bool on, MenuFunction func) => items.Add((content.text, func));

        public void DropDown(Rect position)
        {
            foreach (var item in items) Console.WriteLine("[Menu] " + item.text);
            if (HostInput.Selects.Count == 0) return;
            string pick = HostInput.Selects.Dequeue();
            var chosen = items.FirstOrDefault(i => i.text == pick);
            if (chosen.func == null) Console.WriteLine("[Menu] no item " + pick);
            else chosen.func();
        }

        /// <summary>
        /// Does nothing here, so the items are never listed or run. Unity shows the menu at the
        /// mouse and runs the picked item.
        /// </summary>
        public void ShowAsContext() { }
    }
}
