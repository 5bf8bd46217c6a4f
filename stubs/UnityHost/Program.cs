// Stand-in for the Unity Editor program: it loads the SDK's editor assembly into a creator project,
// runs the [InitializeOnLoad] classes, opens a scene, then runs the steps of the command line:
// batch methods, menu items, inspectors and GUI passes with queued clicks and field values. After
// each step it pumps EditorApplication.update and what was posted to the main thread.
//
//   UnityHost -projectPath DIR [-openScene PATH] [steps]
//   -executeMethod Type.Method   run a static method (as Unity's batch mode)
//   -menu "IxmeZa/Login"         run a [MenuItem], then one GUI pass
//   -inspect ASSETPATH           open that asset's [CustomEditor], then one GUI pass
//   -click "Label"               one GUI pass in which that button, toggle or dropdown is clicked
//   -set "Label=Value"           one GUI pass in which that field takes the value (an asset path for object fields)
//   -select "Item"               the item a dropdown menu picks when it opens
//   -answer no|yes               the answer of the next two-button dialog
//   -clipboard TEXT              the system clipboard
// Other arguments (such as --targetName X) stay for Environment.GetCommandLineArgs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEditor;
using UnityEngine;
using UnityStandIn;
using UnityToolbarExtender;

namespace UnityHost
{
    /// <summary>The editor's main-thread context: posted callbacks wait for the host's update loop, as in Unity.</summary>
    class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        int operations;

        public bool Idle => posted.IsEmpty && Volatile.Read(ref operations) == 0;

        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void RunPosted()
        {
            while (posted.TryDequeue(out var item)) item.Item1(item.Item2);
        }
    }

    public static class Program
    {
        static readonly List<Editor> inspectors = new List<Editor>();

        public static int Main(string[] args)
        {
            var context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Run(args, context);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("[Exception] " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
                return 1;
            }
        }

        static string Value(string[] args, ref int i) => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");

        static void Run(string[] args, MainThreadContext context)
        {
            string projectPath = null, openScene = null;
            var steps = new List<(string flag, string value)>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-projectPath": projectPath = Value(args, ref i); break;
                    case "-openScene": openScene = Value(args, ref i); break;
                    case "-clipboard": GUIUtility.systemCopyBuffer = Value(args, ref i); break;
                    case "-select": HostInput.Selects.Enqueue(Value(args, ref i)); break;
                    case "-answer": HostInput.Answers.Enqueue(Value(args, ref i) != "no"); break;
                    case "-executeMethod": case "-menu": case "-inspect": case "-click": case "-set":
                        steps.Add((args[i], Value(args, ref i)));
                        break;
                }
            }
            if (projectPath == null) throw new ArgumentException("-projectPath DIR is required");
            Directory.SetCurrentDirectory(projectPath);

            // Unity compiles the editor code into Library/ScriptAssemblies.
            Assembly editor = typeof(IxmeZa.SDK.Editor.Utils).Assembly;
            Directory.CreateDirectory("Library/ScriptAssemblies");
            File.Copy(editor.Location, "Library/ScriptAssemblies/" + Path.GetFileName(editor.Location), true);

            new SceneView(new Vector3(0, 1, -10));
            foreach (var type in editor.GetTypes().Where(t => t.GetCustomAttribute<InitializeOnLoadAttribute>() != null))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            openScene ??= Directory.Exists("Assets")
                ? Directory.GetFiles("Assets", "*.unity", SearchOption.AllDirectories).Select(p => p.Replace('\\', '/')).OrderBy(p => p, StringComparer.Ordinal).FirstOrDefault()
                : null;
            if (openScene != null) UnityEditor.SceneManagement.EditorSceneManager.OpenScene(openScene);

            foreach (var (flag, value) in steps)
            {
                Console.WriteLine($"== {flag} {value}");
                switch (flag)
                {
                    case "-executeMethod": ExecuteMethod(value); break;
                    case "-menu":
                        if (!EditorApplication.ExecuteMenuItem(value)) Console.WriteLine("[Host] no menu item " + value);
                        GuiPass(); // a window that opened is drawn before any input reaches it
                        break;
                    case "-inspect": Inspect(value); GuiPass(); break;
                    case "-click": HostInput.Click = value; GuiPass(); break;
                    case "-set":
                        int eq = value.IndexOf('=');
                        HostInput.SetLabel = value.Substring(0, eq);
                        HostInput.SetValue = value.Substring(eq + 1);
                        GuiPass();
                        break;
                }
                Pump(context);
            }
            Console.WriteLine("== result");
            GuiPass();
            Pump(context);
            AssetDatabase.SaveAssets();
            PlayerPrefs.Save();
        }

        /// <summary>Pumps EditorApplication.update and the main-thread context until nothing is pending, as the editor does between inputs.</summary>
        static void Pump(MainThreadContext context)
        {
            var deadline = DateTime.UtcNow.AddSeconds(120);
            while (DateTime.UtcNow < deadline)
            {
                foreach (EditorApplication.CallbackFunction handler in EditorApplication.update?.GetInvocationList() ?? new Delegate[0])
                {
                    try { handler(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                context.RunPosted();
                if (EditorApplication.update == null && context.Idle) break;
                Thread.Sleep(10);
            }
        }

        static void ExecuteMethod(string typeAndMethod)
        {
            int dot = typeAndMethod.LastIndexOf('.');
            string typeName = typeAndMethod.Substring(0, dot);
            var type = LoadedTypes.All.First(t => t.FullName == typeName || t.Name == typeName);
            type.GetMethod(typeAndMethod.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, null);
        }

        static void Inspect(string assetPath)
        {
            var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath)
                ?? throw new FileNotFoundException("No asset at " + assetPath);
            var editorType = LoadedTypes.All.FirstOrDefault(t => t.GetCustomAttribute<CustomEditor>()?.inspectedType == asset.GetType()) ?? typeof(Editor);
            var inspector = (Editor)ScriptableObject.CreateInstance(editorType);
            inspector.target = asset;
            editorType.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(inspector, null);
            inspectors.Add(inspector);
        }

        /// <summary>Draws the toolbar, the Scene view, each open window and each inspector once.</summary>
        static void GuiPass()
        {
            GUI.changed = false;
            foreach (var handler in ToolbarExtender.LeftToolbarGUI) handler();
            SceneView.lastActiveSceneView.OnGUI();
            foreach (var window in EditorWindow.open.ToList())
            {
                Console.WriteLine("[EditorWindow] " + window.title);
                window.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(window, null);
            }
            foreach (var inspector in inspectors)
            {
                Console.WriteLine("[Inspector] " + AssetDatabase.GetAssetPath(inspector.target));
                inspector.OnInspectorGUI();
            }
            if (HostInput.Click != null || HostInput.SetLabel != null)
            {
                Console.WriteLine($"[Host] no control took {HostInput.Click ?? HostInput.SetLabel}");
                HostInput.Click = HostInput.SetLabel = null;
            }
        }
    }
}
