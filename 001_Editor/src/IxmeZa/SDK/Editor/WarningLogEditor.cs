/*
 * Small wrappers that show fixed modal editor dialogs, each with a single OK button, for login
 * results, upload outcomes and free-form notes. Each call blocks the editor until the dialog is
 * closed.
 */
using UnityEditor;

namespace IxmeZa.SDK.Editor
{
    public static class WarningLogEditor
    {
        public static void ShowWarning()
        {
            EditorUtility.DisplayDialog("Warning", "Your api-key is incorrect. Please check again.", "OK");
        }

        public static void ShowPass()
        {
            EditorUtility.DisplayDialog("Notification", "Login successful", "OK");
        }

        public static void ShowUploadSuccess()
        {
            EditorUtility.DisplayDialog("Notification", "Upload Package successful", "OK");
        }

        /// <summary>
        /// Callers can pass a server error message; without one, the default text asks the user to
        /// check the connection.
        /// </summary>
        public static void ShowUploadFail(string message = "Upload Package Fail, please check your internet connection")
        {
            EditorUtility.DisplayDialog("Notification", message, "OK");
        }

        public static void ShowUploadBundleFail()
        {
            EditorUtility.DisplayDialog("Notification", "Upload Asset Bundle Fail, please check your internet connection", "OK");
        }

        public static void ShowNote(string note)
        {
            EditorUtility.DisplayDialog("Notification", note, "OK");
        }
    }
}
