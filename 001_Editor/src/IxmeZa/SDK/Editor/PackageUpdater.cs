/*
 * Compares the installed SDK package with the version published under the configured API domain
 * and offers to download and install a newer tarball. InitializeOnLoad runs the static constructor
 * on each editor load; it fills the endpoint and package-name fields and switches GlobalConfig.ENV
 * to PROD when the prod package is registered. DoCheckForUpdates downloads the version JSON,
 * extracts the version with a regex and compares it with the package that matches the environment.
 * A newer version leads to a confirmation dialog, an async download with a progress bar and a
 * Package Manager add from the local file.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.Requests;
using UnityEngine;

namespace IxmeZa.SDK.Editor
{
    [InitializeOnLoad]
    public class PackageUpdater : EditorWindow
    {
        private static string devProductName;

        private static string jsonUrl;

        private static string packageNameQa;
        private static string packageNameProd;
        private static string packageFileUrl;
        private static string packageFilename;
        
        /// <summary>
        /// The fields must be set before SetCmsEnvironment reads packageNameProd, so
        /// SetCmsEnvironment has to stay last.
        /// </summary>
        static PackageUpdater()
        {
            devProductName = "torrero-land-sdk";
            jsonUrl = "/vr/pus/sdk-version.json";

            packageNameQa = "com.torrero.torrero-land";
            packageNameProd = "com.torrero.torrero-land.prod";
            packageFileUrl = "/vr/pus/sdk/";
            packageFilename = "torrero-land-sdk";

            
            SetCmsEnvironment();
        }

        [MenuItem("IxmeZa/Check for Updates", false, 4)]
        public static void CheckForUpdates()
        {
            DoCheckForUpdates(true);
        }

        /// <summary>
        /// Returns true in the development project or when the installed version is current;
        /// returns false on a download or parse failure, a missing package, or whenever an update
        /// is offered, whatever the user answers.
        /// </summary>
        public static bool DoCheckForUpdates(bool showNoUpdateDialog)
        {
            if (IsDevEnv()) // For Developer
            {
                return true;
            }

            // A null result covers every failure, because DownloadJson swallows all exceptions.
            string json = DownloadJson(GlobalConfig.API_DOMAIN_URL + jsonUrl);
            if (json == null)
            {
                EditorUtility.DisplayDialog("Error", "Failed to download version information.", "OK");
                return false;
            }

            string latestVersion = ParseJsonForVersion(json);
            if (latestVersion == null)
            {
                EditorUtility.DisplayDialog("Error", "Failed to parse version information.", "OK");
                return false;
            }

            // The QA environment checks the QA package name; any other environment checks the prod
            // name.
            return CheckPackageVersion((GlobalConfig.ENV == ApiEnvironment.QA) ? packageNameQa : packageNameProd, latestVersion, showNoUpdateDialog);
        }

        /// <summary>
        /// Downloads synchronously on the calling thread; any exception, such as a network or HTTP
        /// error, becomes null.
        /// </summary>
        private static string DownloadJson(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception)
            {
                
                return null;
            }
        }

        private static string ParseJsonForVersion(string json)
        {
            // Takes the first "version" value, matched non-greedily up to the next quote, so
            // {"version": "1.2.3"} gives 1.2.3; nesting is ignored because this is not a JSON
            // parser.
            Match match = Regex.Match(json, "\\\"version\\\":\\s*\\\"(.*?)\\\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Stops at the first registered package with this name; the not-found dialog appears only
        /// when the loop ends without a match.
        /// </summary>
        private static bool CheckPackageVersion(string packageName, string latestVersion, bool showNoUpdateDialog)
        {
            bool packageFound = false;
            foreach (var package in UnityEditor.PackageManager.PackageInfo.GetAllRegisteredPackages())
            {
                if (package.name == packageName)
                {
                    packageFound = true;
                    if (IsNewerVersion(package.version, latestVersion))
                    {
                        PromptForUpdate(latestVersion);
                        return false;
                    }
                    else
                    {
                        if (showNoUpdateDialog)
                        {
                            EditorUtility.DisplayDialog("No Updates", "You have the latest version installed.", "OK");
                        }
                        return true;
                    }
                }
            }
            if (!packageFound)
            {
                EditorUtility.DisplayDialog("Error", "Package '" + packageName + "' not found.", "OK");
            }
            return false;
        }

        /// <summary>
        /// System.Version compares parts numerically, so 1.2.10 is newer than 1.2.9; only a
        /// strictly greater latest counts, and a non-numeric part makes the constructor throw.
        /// </summary>
        private static bool IsNewerVersion(string currentVersion, string latestVersion)
        {
            // Only the part before a - or + suffix is compared
            Version current = new Version(currentVersion.Split('-', '+')[0]);
            Version latest = new Version(latestVersion.Split('-', '+')[0]);
            return latest.CompareTo(current) > 0;
        }

        private static void PromptForUpdate(string latestVersion)
        {
            if (EditorUtility.DisplayDialog("Update Available", "A new version (" + latestVersion + ") is available. Do you want to update?", "Yes", "No"))
            {
                DownloadAndInstallPackage(latestVersion);
            }
        }

        private static void DownloadAndInstallPackage(string latestVersion)
        {
            // The server URL and the temp file both use packageFilename-version.tgz, so version
            // 2.0.1 is saved as ...-2.0.1.tgz in the system temp folder.
            string url = GlobalConfig.API_DOMAIN_URL + packageFileUrl + packageFilename + "-" + latestVersion + ".tgz";
            string tempPath = Path.Combine(Path.GetTempPath(), packageFilename + "-" + latestVersion + ".tgz");
            using (WebClient client = new WebClient())
            {
                // Progress is a 0 to 1 fraction, so 512 KB of 2 MB gives 0.25 and "512.00 KB /
                // 2.00 MB"; without a total size the bar stays at 0 and shows Unknown.
                client.DownloadProgressChanged += (sender, e) =>
                {
                    string downloadedSize = FormatBytes(e.BytesReceived);
                    string totalSize = e.TotalBytesToReceive > 0 ? FormatBytes(e.TotalBytesToReceive) : "Unknown";
                    float progress = e.TotalBytesToReceive > 0 ? (float)e.BytesReceived / e.TotalBytesToReceive : 0;
                    EditorUtility.DisplayProgressBar("Downloading Package", $"Downloading {downloadedSize} / {totalSize}", progress);
                };
                // The progress bar is cleared on both success and failure before any dialog, and
                // installation starts only when no error was reported.
                client.DownloadFileCompleted += (sender, e) =>
                {
                    EditorUtility.ClearProgressBar();
                    if (e.Error != null)
                    {
                        EditorUtility.DisplayDialog("Error", "Failed to download package: " + e.Error.Message, "OK");
                    }
                    else
                    {
                        InstallPackage(tempPath, latestVersion);
                    }
                };
                try
                {
                    client.DownloadFileAsync(new Uri(url), tempPath);
                }
                catch (Exception ex)
                {
                    EditorUtility.DisplayDialog("Error", "Failed to start download: " + ex.Message, "OK");
                }
            }
        }

        private static void InstallPackage(string filePath, string latestVersion)
        {
            // The file: prefix makes the Package Manager install from the local tarball; the loop
            // waits for the request before Status is read.
            AddRequest request = Client.Add("file:" + filePath);
            while (!request.IsCompleted) { }
            if (request.Status != StatusCode.Success)
            {
                EditorUtility.DisplayDialog("Error", "Failed to install package: " + request.Error.message, "OK");
            }
        }

        /// <summary>
        /// Compares the project's product name with devProductName; in that project update checks
        /// are skipped and reported as current.
        /// </summary>
        public static bool IsDevEnv()
        {
            return Application.productName.Equals(devProductName);

        }

        /// <summary>
        /// Uses 1024-based units with two decimals, so 1536 gives 1.50 KB and 3145728 gives 3.00
        /// MB.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{bytes / 1024f:0.00} KB";
            return $"{bytes / (1024f * 1024f):0.00} MB";
        }

        /// <summary>
        /// This only ever switches to PROD; when the prod package is absent, GlobalConfig.ENV keeps
        /// whatever value it already had.
        /// </summary>
        public static void SetCmsEnvironment()
        {

            foreach (var package in UnityEditor.PackageManager.PackageInfo.GetAllRegisteredPackages())
            {
                if (package.name == packageNameProd)
                {
                    GlobalConfig.ENV = ApiEnvironment.PROD;
                    break;
                }
            }

            Debug.Log(string.Format("Your environment is {0}, the request url is {1}", GlobalConfig.ENV, GlobalConfig.API_DOMAIN_URL));

        }
    }
}
