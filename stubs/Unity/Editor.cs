// Stand-in for the UnityEditor API that the SDK calls: the AssetDatabase (a project folder whose
// files are the assets, one in-memory instance per path, ScriptableObjects stored as JSON with
// their type name and other assets referenced by path), dialogs, windows, inspectors and
// serialized properties, SessionState, EditorApplication, Selection, the Scene view and FileUtil.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEditorInternal;
using UnityEngine;
using UnityStandIn;
using Object = UnityEngine.Object;

namespace UnityEditorInternal
{
    public class AssemblyDefinitionAsset : TextAsset
    {
    }
}

namespace UnityEditor
{
    public class SceneAsset : Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        internal readonly string menuItem;

        /// <summary>
        /// The validate flag and the priority are dropped here. Unity's MenuItem keeps both: it
        /// orders the menu by priority and uses a validate method to decide whether the item is
        /// enabled.
        /// </summary>
        public MenuItem(string itemName, bool isValidateFunction = false, int priority = 0) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        internal readonly Type inspectedType;

        public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
    }

    public enum ImportAssetOptions { Default = 0, ForceUpdate = 1 }

    [Flags]
    public enum ExportPackageOptions { Default = 0, Recurse = 2, IncludeDependencies = 4 }

    public static class AssetDatabase
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<Object, string> paths = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);
        internal static readonly HashSet<Object> dirty = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => LoadAssetAtPath(assetPath, typeof(T)) as T;

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            if (!loaded.TryGetValue(assetPath, out var asset))
            {
                if (!File.Exists(assetPath)) return null;
                asset = Load(assetPath);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object Load(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            Object asset;
            if (ext == ".asset")
            {
                var json = JObject.Parse(File.ReadAllText(path));
                var so = ScriptableObject.CreateInstance(FindType((string)json["type"]));
                Register(so, path);
                AssetJson.Populate(so, json);
                return so;
            }
            if (ext == ".unity") asset = new SceneAsset();
            else if (ext == ".asmdef") asset = new AssemblyDefinitionAsset { path = path };
            else if (ext == ".anim") asset = new AnimationClip();
            else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".tga")
            {
                byte[] head = File.ReadAllBytes(path);
                bool png = ext == ".png" && head.Length >= 24;
                asset = new Texture2D(png ? ReadInt(head, 16) : 0, png ? ReadInt(head, 20) : 0);
            }
            else asset = new TextAsset { path = path };
            asset.name = Path.GetFileNameWithoutExtension(path);
            Register(asset, path);
            return asset;
        }

        static int ReadInt(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        internal static Type FindType(string fullName) => LoadedTypes.All.First(t => t.FullName == fullName);

        static void Register(Object asset, string path)
        {
            if (loaded.TryGetValue(path, out var old)) paths.Remove(old);
            loaded[path] = asset;
            paths[asset] = path;
        }

        public static string GetAssetPath(Object assetObject) =>
            assetObject != null && paths.TryGetValue(assetObject, out var path) ? path : "";

        /// <summary>
        /// The GUID here is the MD5 of the path itself, so it changes whenever a file is moved or
        /// renamed, and it exists even for a path with no file. Unity reads the GUID from the
        /// asset's .meta file, which keeps it across moves.
        /// </summary>
        public static string AssetPathToGUID(string path) =>
            string.IsNullOrEmpty(path) ? "" : Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(path))).ToLowerInvariant();

        public static string GUIDToAssetPath(string guid) =>
            loaded.Keys.Concat(GetAllAssetPaths()).FirstOrDefault(p => AssetPathToGUID(p) == guid) ?? "";

        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            Register(asset, path);
            Write((ScriptableObject)asset, path);
        }

        static void Write(ScriptableObject asset, string path)
        {
            File.WriteAllText(path, AssetJson.Serialize(asset).ToString(Formatting.Indented));
            dirty.Remove(asset);
        }

        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            string path = parentFolder + "/" + newFolderName;
            Directory.CreateDirectory(path);
            return AssetPathToGUID(path);
        }

        public static bool IsValidFolder(string path) => path.StartsWith("Assets") && Directory.Exists(path);

        /// <summary>Writes every ScriptableObject asset marked dirty.</summary>
        public static void SaveAssets()
        {
            foreach (var asset in dirty.ToList())
            {
                if (asset is ScriptableObject so && paths.TryGetValue(so, out var path)) Write(so, path);
            }
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which reimports changed files. An asset already loaded
        /// stays the same in-memory instance even after its file changes on disk.
        /// </summary>
        public static void Refresh(ImportAssetOptions options = ImportAssetOptions.Default) { }

        /// <summary>
        /// Empty here, where Unity imports the file at that path.
        /// </summary>
        public static void ImportAsset(string path, ImportAssetOptions options = ImportAssetOptions.Default) { }

        public static string[] GetAllAssetPaths() =>
            new[] { "Assets", "Packages" }.Where(Directory.Exists)
                .SelectMany(d => Directory.GetFiles(d, "*", SearchOption.AllDirectories))
                .Select(p => p.Replace('\\', '/')).OrderBy(p => p, StringComparer.Ordinal).ToArray();

        public static string[] GetSubFolders(string path) =>
            Directory.GetDirectories(path).Select(p => p.Replace('\\', '/')).OrderBy(p => p, StringComparer.Ordinal).ToArray();

        /// <summary>A package is a tar.gz of the listed assets, folders recursed with ExportPackageOptions.Recurse.</summary>
        public static void ExportPackage(string[] assetPathNames, string fileName, ExportPackageOptions flags)
        {
            // Entries are named by their asset path. A Unity .unitypackage instead holds one
            // folder per asset GUID, each with the asset, its .meta file and a pathname entry.
            var files = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var path in assetPathNames.Where(p => !string.IsNullOrEmpty(p)))
            {
                if (File.Exists(path)) files.Add(path);
                else if (Directory.Exists(path))
                {
                    var option = flags.HasFlag(ExportPackageOptions.Recurse) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                    foreach (var f in Directory.GetFiles(path, "*", option)) files.Add(f.Replace('\\', '/'));
                }
            }
            // with IncludeDependencies, also the existing assets that an exported asset's fields name by path
            var pending = new Queue<string>(flags.HasFlag(ExportPackageOptions.IncludeDependencies) ? files : Enumerable.Empty<string>());
            while (pending.Count > 0)
            {
                if (!(LoadAssetAtPath(pending.Dequeue(), typeof(ScriptableObject)) is ScriptableObject asset)) continue;
                foreach (var value in AssetJson.Serialize(asset).SelectTokens("fields..*").OfType<JValue>())
                {
                    if (value.Value is string named && File.Exists(named) && files.Add(named)) pending.Enqueue(named);
                }
            }
            using (var gzip = new GZipStream(File.Create(fileName), CompressionLevel.Optimal))
            using (var tar = new TarWriter(gzip))
            {
                foreach (var f in files) tar.WriteEntry(f, f);
            }
            Console.WriteLine($"[ExportPackage] {fileName}: {files.Count} files");
        }

        /// <summary>
        /// The interactive flag is ignored and every entry is written at once, overwriting existing
        /// files. Unity shows its import dialog first when interactive is true.
        /// </summary>
        public static void ImportPackage(string packagePath, bool interactive)
        {
            using var gzip = new GZipStream(File.OpenRead(packagePath), CompressionMode.Decompress);
            using var tar = new TarReader(gzip);
            TarEntry entry;
            while ((entry = tar.GetNextEntry()) != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(entry.Name));
                entry.ExtractToFile(entry.Name, true);
                if (loaded.Remove(entry.Name, out var old)) paths.Remove(old);
                Console.WriteLine("[ImportPackage] " + entry.Name);
            }
        }
    }

    /// <summary>ScriptableObject fields as JSON: assets by their path, other objects inline.</summary>
    internal static class AssetJson
    {
        static IEnumerable<FieldInfo> Fields(Type type) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType != typeof(Object));

        public static JObject Serialize(ScriptableObject so)
        {
            return new JObject { ["type"] = so.GetType().FullName, ["name"] = so.name, ["fields"] = FieldsOf(so) };
        }

        static JObject FieldsOf(object obj)
        {
            var fields = new JObject();
            foreach (var f in Fields(obj.GetType())) fields[f.Name] = ToJson(f.GetValue(obj));
            return fields;
        }

        static JToken ToJson(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case Object obj:
                    string path = AssetDatabase.GetAssetPath(obj);
                    if (path != "") return path;
                    return obj is ScriptableObject so ? Serialize(so) : JValue.CreateNull();
                case string or Enum: return JToken.FromObject(value);
                case IList list: return new JArray(list.Cast<object>().Select(ToJson));
                default: return value.GetType().IsPrimitive ? JToken.FromObject(value) : FieldsOf(value);
            }
        }

        public static void Populate(object target, JObject json)
        {
            if (target is Object obj && json["name"] != null) obj.name = (string)json["name"];
            var fields = (JObject)json["fields"] ?? json;
            foreach (var f in Fields(target.GetType()))
            {
                if (fields.TryGetValue(f.Name, out var token)) f.SetValue(target, FromJson(token, f.FieldType));
            }
        }

        static object FromJson(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (token.Type == JTokenType.String) return AssetDatabase.LoadAssetAtPath((string)token, type);
                var so = ScriptableObject.CreateInstance(AssetDatabase.FindType((string)token["type"]));
                Populate(so, (JObject)token);
                return so;
            }
            if (type.IsArray)
            {
                var items = token.Select(t => FromJson(t, type.GetElementType())).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var t in token) list.Add(FromJson(t, type.GetGenericArguments()[0]));
                return list;
            }
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum) return token.ToObject(type);
            var value = Activator.CreateInstance(type);
            Populate(value, (JObject)token);
            return value;
        }
    }

    public static class EditorUtility
    {
        public static bool DisplayDialog(string title, string message, string ok)
        {
            Console.WriteLine($"[Dialog] {title}: {message}");
            return true;
        }

        /// <summary>Answers Yes unless the host queued a No.</summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            bool answer = HostInput.Answers.Count == 0 || HostInput.Answers.Dequeue();
            Console.WriteLine($"[Dialog] {title}: {message} -> {(answer ? ok : cancel)}");
            return answer;
        }

        public static void DisplayProgressBar(string title, string info, float progress) =>
            Console.WriteLine($"[Progress] {title}: {info}");

        public static void ClearProgressBar() { }

        public static void SetDirty(Object target) => AssetDatabase.dirty.Add(target);
    }

    public class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> open = new List<EditorWindow>();
        internal string title;

        public GUIContent titleContent => new GUIContent(title);

        public Vector2 minSize;

        public static T GetWindow<T>(string title) where T : EditorWindow => (T)GetWindow(typeof(T), false, title, true);

        public static EditorWindow GetWindow(Type t, bool utility, string title, bool focus)
        {
            // The utility and focus arguments are ignored here, while Unity opens a utility window
            // and focuses it as asked.
            var window = open.FirstOrDefault(t.IsInstanceOfType);
            if (window == null)
            {
                window = (EditorWindow)CreateInstance(t);
                open.Add(window);
            }
            window.title = title;
            return window;
        }

        /// <summary>
        /// Does nothing here. A window counts as open as soon as GetWindow adds it.
        /// </summary>
        public void Show() { }

        public void Close() => open.Remove(this);
    }

    public class Editor : ScriptableObject
    {
        SerializedObject serialized;

        public Object target;

        public SerializedObject serializedObject => serialized ??= new SerializedObject(target);

        public virtual void OnInspectorGUI() { }
    }

    /// <summary>Properties read and write the target's fields directly; a write marks the object modified.</summary>
    public class SerializedObject
    {
        internal readonly Object target;
        internal bool modified;

        public SerializedObject(Object obj) { target = obj; }

        /// <summary>
        /// Only a public field named exactly by the path is found. Unity also finds private
        /// [SerializeField] fields and nested paths, such as a dotted child or an array element.
        /// </summary>
        public SerializedProperty FindProperty(string propertyPath)
        {
            var field = target.GetType().GetField(propertyPath);
            return field == null ? null : new SerializedProperty(this, field, -1);
        }

        /// <summary>
        /// Empty because properties read the target's fields live. Unity copies the object's state
        /// into the serialized copy here.
        /// </summary>
        public void Update() { }

        /// <summary>
        /// Values were already written to the fields when each property was set, so this only marks
        /// the target dirty. Unity writes the pending changes back here and records them for undo.
        /// </summary>
        public bool ApplyModifiedProperties()
        {
            bool was = modified;
            if (modified) EditorUtility.SetDirty(target);
            modified = false;
            return was;
        }
    }

    public class SerializedProperty
    {
        readonly SerializedObject owner;
        readonly FieldInfo member;
        readonly int index;

        internal SerializedProperty(SerializedObject owner, FieldInfo member, int index)
        {
            this.owner = owner;
            this.member = member;
            this.index = index;
        }

        object Value => member.GetValue(owner.target);

        void Set(object value)
        {
            if (Equals(Value, value)) return;
            member.SetValue(owner.target, value);
            owner.modified = true;
        }

        internal bool isArray => index < 0 && member.FieldType.IsArray;

        internal Type objectType => member.FieldType.IsArray ? member.FieldType.GetElementType() : member.FieldType;

        internal IEnumerable<Object> Elements() => ((Array)Value ?? new Object[0]).Cast<Object>();

        public string stringValue
        {
            get => (string)Value ?? "";
            set => Set(value);
        }

        public Object objectReferenceValue
        {
            get => index < 0 ? (Object)Value : Elements().ElementAt(index);
            set
            {
                if (index < 0) { Set(value); return; }
                if (Elements().ElementAt(index) == value) return;
                ((Array)Value).SetValue(value, index);
                owner.modified = true;
            }
        }

        public int arraySize => Elements().Count();

        public SerializedProperty GetArrayElementAtIndex(int i) => new SerializedProperty(owner, member, i);

        public void DeleteArrayElementAtIndex(int i) => SetElements(Elements().Where((e, n) => n != i));

        public void InsertArrayElementAtIndex(int i) => SetElements(Elements().Take(i).Append(null).Concat(Elements().Skip(i)));

        internal void SetElements(IEnumerable<Object> items)
        {
            var list = items.ToList();
            var array = Array.CreateInstance(objectType, list.Count);
            for (int n = 0; n < list.Count; n++) array.SetValue(list[n], n);
            member.SetValue(owner.target, array);
            owner.modified = true;
        }
    }

    /// <summary>Lives in memory for one host run.</summary>
    public static class SessionState
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out var v) ? (int)v : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) ? (string)v : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        /// <summary>Pumped by the host.</summary>
        public static CallbackFunction update;

        /// <summary>Runs the [MenuItem] method with that path; "Assets/Refresh" refreshes the AssetDatabase.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            if (menuItemPath == "Assets/Refresh")
            {
                AssetDatabase.Refresh();
                return true;
            }
            var method = LoadedTypes.All.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<MenuItem>()?.menuItem == menuItemPath);
            if (method == null) return false;
            method.Invoke(null, null);
            return true;
        }
    }

    public static class Selection
    {
        static GameObject active;

        public static GameObject activeGameObject
        {
            get => active;
            set
            {
                active = value;
                Console.WriteLine($"[Selection] {value?.name} at {value?.transform.position}");
            }
        }
    }

    public class SceneView
    {
        public static SceneView lastActiveSceneView;
        public static event Action<SceneView> duringSceneGui;

        public Camera camera;
        public Rect position = new Rect(0, 0, 800, 600);

        /// <summary>A Scene view whose camera stands at the given point looking along +Z.</summary>
        internal SceneView(Vector3 cameraPosition)
        {
            var go = new GameObject("SceneCamera", null);
            go.transform.position = cameraPosition;
            camera = (Camera)go.AddComponent(typeof(Camera));
            lastActiveSceneView = this;
        }

        internal void OnGUI() => duringSceneGui?.Invoke(this);
    }

    public static class FileUtil
    {
        public static void ReplaceFile(string src, string dst) => File.Copy(src, dst, true);
    }
}
