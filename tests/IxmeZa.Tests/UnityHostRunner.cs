/*
 * Gives each test a fresh temporary copy of the stub Unity project and runs the UnityHost stub
 * against it as a dotnet child process. The solution root is found once by walking up from the
 * test binaries. PathOf, Read and Write resolve paths inside the copy, and Run passes the project
 * path, the given steps and ApiUrl to the host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IxmeZa.Tests
{
    /// <summary>Runs stubs/UnityHost as a child process on a temporary copy of stubs/UnityProject.</summary>
    public class UnityHostRunner
    {
        public static readonly string Root = FindRoot();

        public readonly string Project;
        /// <summary>
        /// This is the API address handed to the host through an environment variable in Run;
        /// assign another URL before calling Run to change it.
        /// </summary>
        public string ApiUrl = "http://127.0.0.1:9";

        public UnityHostRunner()
        {
            Project = Path.Combine(Path.GetTempPath(), "ixz-project-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, "stubs", "UnityProject"), Project);
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "IxmeZa.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Copies the example project as a checkout holds it, without what runs wrote into it.</summary>
        static void Copy(string from, string to)
        {
            // Directories with these names are skipped at every depth of the recursive copy, not
            // only at the top.
            var generated = new[] { "Library", "ServerData", "HotUpdateDll", "IxmeZaLibrary", "Editor" };
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                // Because && binds tighter than ||, only .gitkeep files are copied from a folder
                // whose path ends in TempData, and .unitypackage files are skipped everywhere.
                if (from.EndsWith("TempData") && !file.EndsWith(".gitkeep") || file.EndsWith(".unitypackage")) continue;
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (var dir in Directory.GetDirectories(from).Where(d => !generated.Contains(Path.GetFileName(d))))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        public string PathOf(string relative) => Path.Combine(Project, relative);

        public string Read(string relative) => File.ReadAllText(PathOf(relative));

        public void Write(string relative, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relative)));
            File.WriteAllText(PathOf(relative), text);
        }

        /// <summary>Runs the host with these steps; fails unless it exits 0. Returns what it printed.</summary>
        public string Run(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "UnityHost.dll"));
            info.ArgumentList.Add("-projectPath");
            info.ArgumentList.Add(Project);
            foreach (var arg in args) info.ArgumentList.Add(arg);
            info.Environment["IXMEZA_API_DOMAIN_URL"] = ApiUrl;
            using var process = Process.Start(info);
            // Reading stderr asynchronously while stdout is read to the end keeps either pipe from
            // filling and deadlocking the child.
            var stderr = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // Waits at most 180000 ms, three minutes, before killing the host's whole process
            // tree.
            if (!process.WaitForExit(180000)) process.Kill(true);
            if (process.ExitCode != 0) throw new Exception($"UnityHost exited {process.ExitCode}:\n{output}\n{stderr.Result}");
            return output;
        }
    }
}
