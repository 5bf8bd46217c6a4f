// Stand-in for Unity's Package Manager (UnityEditor.PackageManager): the registered packages are
// the dependencies of Packages/manifest.json; Client.Add("file:X.tgz") reads package/package.json in
// the tarball and records that name and version in the manifest.
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEditor.PackageManager
{
    public enum StatusCode { InProgress, Success, Failure }

    public class Error
    {
        public string message;
    }

    public class PackageInfo
    {
        internal const string Manifest = "Packages/manifest.json";

        public string name { get; private set; }
        public string version { get; private set; }

        internal static JObject Dependencies() =>
            File.Exists(Manifest) ? (JObject)JObject.Parse(File.ReadAllText(Manifest))["dependencies"] ?? new JObject() : new JObject();

        public static PackageInfo[] GetAllRegisteredPackages() =>
            Dependencies().Properties().Select(p => new PackageInfo { name = p.Name, version = (string)p.Value }).ToArray();
    }

    public static class Client
    {
        public static Requests.AddRequest Add(string identifier)
        {
            // The request comes back already finished, unlike Unity, whose AddRequest completes
            // during later editor updates.
            var request = new Requests.AddRequest();
            try
            {
                // Any identifier is read as a local tarball path, so a registry name or Git URL
                // fails here, unlike Unity, which resolves those too.
                string file = identifier.StartsWith("file:") ? identifier.Substring(5) : identifier;
                using var gzip = new GZipStream(File.OpenRead(file), CompressionMode.Decompress);
                using var tar = new TarReader(gzip);
                TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null && entry.Name.TrimStart('.', '/') != "package/package.json") { }
                if (entry == null) throw new InvalidDataException("package/package.json not found in " + file);
                var package = JObject.Parse(new StreamReader(entry.DataStream).ReadToEnd());

                var manifest = File.Exists(PackageInfo.Manifest) ? JObject.Parse(File.ReadAllText(PackageInfo.Manifest)) : new JObject();
                manifest["dependencies"] ??= new JObject();
                manifest["dependencies"][(string)package["name"]] = (string)package["version"];
                File.WriteAllText(PackageInfo.Manifest, manifest.ToString(Formatting.Indented));
                Console.WriteLine($"[PackageManager] added {package["name"]}@{package["version"]}");
                request.Status = StatusCode.Success;
            }
            catch (Exception e)
            {
                request.Error = new Error { message = e.Message };
                request.Status = StatusCode.Failure;
            }
            return request;
        }
    }
}

namespace UnityEditor.PackageManager.Requests
{
    public class AddRequest
    {
        public StatusCode Status { get; internal set; } = StatusCode.InProgress;
        public Error Error { get; internal set; }
        public bool IsCompleted => Status != StatusCode.InProgress;
    }
}
