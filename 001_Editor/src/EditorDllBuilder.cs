/*
 * Copies the compiled SDK editor assembly from Library/ScriptAssemblies into
 * Assets/Editor/Plugins. It refreshes the AssetDatabase before the copy and again after it. Any
 * exception is logged rather than thrown.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

public class EditorDllBuilder
{
    public static void BuildEditorDll()
    {
        Debug.Log("開始建置Editor DLL...");
        
        try
        {
            // 確保目錄存在
            string pluginsPath = Path.Combine(Application.dataPath, "Editor/Plugins");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(pluginsPath);
            
            // 重新編譯
            AssetDatabase.Refresh();
            EditorApplication.ExecuteMenuItem("Assets/Refresh");
            
            // 複製DLL到指定位置
            string sourcePath = Path.Combine(Application.dataPath, "../Library/ScriptAssemblies/IxmeZa.SDK.Editor.dll");
            string targetPath = Path.Combine(pluginsPath, "IxmeZa.SDK.Editor.dll");
            
            // If the DLL is missing, only an error is logged, and the completion message is still
            // printed afterwards.
            if (File.Exists(sourcePath))
            {
                File.Copy(sourcePath, targetPath, true);
                Debug.Log($"已複製DLL: {targetPath}");
                
                // 重新導入以確保Unity識別
                AssetDatabase.Refresh();
                EditorApplication.ExecuteMenuItem("Assets/Refresh");
            }
            else
            {
                Debug.LogError($"無法找到DLL: {sourcePath}");
            }
            
            Debug.Log("Editor DLL建置完成!");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"建置過程發生錯誤: {e.Message}\n{e.StackTrace}");
        }
    }
}
