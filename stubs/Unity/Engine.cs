// Stand-in for UnityEngine's core: objects, game objects and transforms, math types, Debug,
// Application, Resources, Screen, PlayerPrefs and JsonUtility, as the SDK's editor files call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.SceneManagement;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UnityHost")]

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// This is true for any non-null reference, including one that Unity would report as
        /// destroyed. This stub also lacks Unity's == overload, so comparisons are by reference.
        /// </summary>
        public static implicit operator bool(Object obj) => obj is not null;

        public static T FindObjectOfType<T>() where T : Object
        {
            return SceneManager.GetActiveScene().GetRootGameObjects()
                .SelectMany(go => go.GetComponentsInChildren<T>(true)).FirstOrDefault();
        }

        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Forward direction of the Euler rotation (Y, then X), as Unity's.</summary>
        public Vector3 forward
        {
            get
            {
                double x = eulerAngles.x * Math.PI / 180, y = eulerAngles.y * Math.PI / 180;
                return new Vector3((float)(Math.Sin(y) * Math.Cos(x)), (float)-Math.Sin(x), (float)(Math.Cos(y) * Math.Cos(x)));
            }
        }
    }

    public class Camera : Behaviour
    {
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, null)
        {
            SceneManager.GetActiveScene().data.roots.Add(this);
        }

        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            parent?.children.Add(transform);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = components.OfType<T>().ToList();
            foreach (var child in transform.children)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector2 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 size => new Vector2(width, height);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color green => new Color(0, 1, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    public static class Mathf
    {
        /// <summary>
        /// When min exceeds max, this always gives max. Unity's Clamp gives min for any value below
        /// min.
        /// </summary>
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);

        public static void LogError(object message) => Console.WriteLine("[Error] " + message);

        public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
    }

    public enum RuntimePlatform
    {
        LinuxEditor,
        WebGLPlayer
    }

    public static class Application
    {
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');

        /// <summary>
        /// A fixed version here. Unity reports the editor that is running.
        /// </summary>
        public static string unityVersion => "2022.3.20f1";

        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        /// <summary>productName from ProjectSettings/ProjectSettings.asset ("productName: NAME").</summary>
        public static string productName
        {
            get
            {
                string settings = "ProjectSettings/ProjectSettings.asset";
                var line = File.Exists(settings) ? File.ReadAllLines(settings).FirstOrDefault(l => l.Trim().StartsWith("productName:")) : null;
                return line == null ? "" : line.Substring(line.IndexOf(':') + 1).Trim();
            }
        }

        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);
    }

    /// <summary>The objects that it finds here are the open editor windows.</summary>
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => UnityEditor.EditorWindow.open.OfType<T>().ToArray();
    }

    public static class Screen
    {
        /// <summary>
        /// Always 600 here, unlike Unity, which reports the current screen or view width.
        /// </summary>
        public static int width => 600;
    }

    /// <summary>Kept in Library/PlayerPrefs.json of the project.</summary>
    public static class PlayerPrefs
    {
        const string FilePath = "Library/PlayerPrefs.json";
        static Dictionary<string, JToken> prefs;

        static Dictionary<string, JToken> Prefs => prefs ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath))
            : new Dictionary<string, JToken>();

        public static string GetString(string key) => Prefs.TryGetValue(key, out var v) ? (string)v : "";
        public static int GetInt(string key) => Prefs.TryGetValue(key, out var v) ? (int)v : 0;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static void SetInt(string key, int value) => Prefs[key] = value;

        /// <summary>
        /// Prefs are written only when this is called. Unity also saves preferences on its own when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory("Library");
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
        }
    }

    /// <summary>Serializes public fields, as Unity's JsonUtility does.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft's default resolver also handles public properties of types not marked
        /// Serializable. Unity's JsonUtility never serializes properties.
        /// </summary>
        static readonly JsonSerializerSettings FieldsOnly = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false }
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, FieldsOnly);

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, FieldsOnly);
    }
}

namespace UnityStandIn
{
    /// <summary>Every type of the loaded assemblies: the engine's, the editor code's and the project's.</summary>
    internal static class LoadedTypes
    {
        public static IEnumerable<Type> All => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes());
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public interface IResourceProvider
    {
    }
}
