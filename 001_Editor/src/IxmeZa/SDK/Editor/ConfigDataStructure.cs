/*
 * Declares editor configuration assets, a selector for the API base address, and a Scene view
 * overlay that measures the open scene against fixed budgets. The monitor starts when the editor
 * loads: its static constructor derives the triangle budget from the room's user count and hooks
 * every Scene view repaint. On each repaint it targets the active scene and recounts triangles,
 * unique materials, estimated texture memory, non-streamed audio length and video players over all
 * objects, inactive ones included. Each value is drawn green when within its budget and red
 * otherwise. ValidateSceneAssets runs the same counters as a pass/fail check, and every counter
 * reads the shared targetScene field, so that field must be set before they run.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxmeZa.SDK.Editor
{
    /// <summary>
    /// Serialized per-environment settings asset; of its fields, only userPerRoom is read in this
    /// file, by UpdateSpecfications to shrink the triangle budget.
    /// </summary>
    public class EnvConfig : ScriptableObject
    {
        public int userPerRoom;
        public bool userLimit;
        public string scriptAsset;
        public string passCode;
        public bool mute;
        public bool enableTeleport;
        public bool hideEmotionGUI;
        public bool hideAnimationGUI;
        public bool hideAddImageGUI;
        public bool enableMatchMode;
        public string platformType;
    }

    /// <summary>
    /// Serialized template asset holding references to a scene, an assembly definition, a texture
    /// and animation clips, plus a name and numeric id.
    /// </summary>
    public class TemplateConfig : ScriptableObject
    {
        public SceneAsset sceneAsset;
        public AssemblyDefinitionAsset scriptAsset;
        public Texture2D textureAsset;
        public string templateName;
        public int tid;
        public AnimationClip[] animationClipAssets;
        public string sceneName;
    }

    public static class GlobalConfig
    {
        /// <summary>
        /// Mutable at runtime; API_DOMAIN_URL reads it on every access, so changing it takes effect
        /// on the next read.
        /// </summary>
        public static ApiEnvironment ENV = ApiEnvironment.QA;
        public static string API_DOMAIN_URL
        {
            get
            {
                // An environment variable, when set and non-empty, takes precedence over ENV
                // entirely.
                string overrideUrl = Environment.GetEnvironmentVariable("IXMEZA_API_DOMAIN_URL");
                if (!string.IsNullOrEmpty(overrideUrl))
                {
                    return overrideUrl;
                }
                // Starts with the same address as the QA case, so an enum value not listed in the
                // switch still yields a usable address.
                string domainUrl = "https://qa.platform.example";
                switch (ENV)
                {
                    case ApiEnvironment.QA:
                        domainUrl = "https://qa.platform.example";
                        break;
                    case ApiEnvironment.PROD:
                        domainUrl = "https://platform.example";
                        break;

                }
                return domainUrl;
            }
        }
    }
    public enum ApiEnvironment
    {
        QA,
        PROD
    }

    [InitializeOnLoad]
    public class SceneAssetMonitor
    {
        /// <summary>
        /// Reserved per user, so each expected user lowers the scene's triangle budget by this
        /// amount.
        /// </summary>
        static private int trianglesPerAvatar = 12000; // 每位使用者(Avatar)預留的三角面數
        static private int maxTrianglesInitial = 560000; // 放置所有配置文件應符合的最大三角面數
        /// <summary>
        /// Stays 0 until UpdateSpecfications runs; the static constructor calls it before any
        /// drawing, so the overlay never compares against 0.
        /// </summary>
        static private int maxTriangles = 0; // 由 UpdateSpecfications 計算
        static private int maxMaterials = 80; // 放置所有配置文件應符合的最大材料數
        /// <summary>
        /// Compared against texture totals in megabytes, not pixels.
        /// </summary>
        static private float maxTextureSize = 256f; // 放置所有配置文件應符合的最大紋理大小
        static private float maxAudioLength = 600f; // 放置所有配置文件應符合的最大音頻長度 (秒)

        static private float padding = 20f; // 視窗邊緣與視窗間的距離
        static private float titleHeight = 25f; // Scene視窗的標題欄高度
        /// <summary>
        /// Only x and y are recomputed by UpdateWindowPosition; width and height stay fixed at 220
        /// by 160.
        /// </summary>
        static private Rect windowRect = new Rect(0, 0, 220, 160); // Scene視窗向內偏移

        /// <summary>
        /// Shared by every counter through GetSceneObjects; both OnSceneGUI and ValidateSceneAssets
        /// overwrite it before counting.
        /// </summary>
        static private Scene targetScene;
        static private Vector2 lastEditorWindowSize = new Vector2(0f, 0f);
        /// <summary>
        /// Forces the first repaint to place the window even though the stored size already matches
        /// a zero-size comparison.
        /// </summary>
        static private bool initialized = false;
        static private string tagEditorOnly = "EditorOnly";

        static SceneAssetMonitor()
        {
            // Must run before the handler is attached so the first repaint already has a nonzero
            // triangle budget.
            UpdateSpecfications();
            // Subscribe to the SceneView's OnSceneGUI event.
            SceneView.duringSceneGui += OnSceneGUI;
        }

        /// <summary>
        /// A negative argument (the default) means the user count is read from the environment
        /// config; pass a value to preview a budget without reading it. Example: 10 users gives
        /// 560000 - 10 * 12000 = 440000 triangles.
        /// </summary>
        static public void UpdateSpecfications(int userPerRoom = -1)
        {
            int _userPerRoom = userPerRoom;
            if (userPerRoom < 0)
            {
                _userPerRoom = ConfigWindow.GetEnvConfig().userPerRoom;
            }

            // 每增加一位使用者，可用的三角面數扣除 trianglesPerAvatar
            maxTriangles = maxTrianglesInitial - _userPerRoom * trianglesPerAvatar;
        }

        /// <summary>
        /// Called for each Scene view on every GUI event, so all counters below rerun on each
        /// repaint; their cost grows with scene size.
        /// </summary>
        static void OnSceneGUI(SceneView sceneView)
        {
            // This function should work on the Active Scene
            targetScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

            Vector2 currentEditorSize = sceneView.position.size;
            // Repositions only on the first call or when the Scene view is resized, so a window
            // the user dragged stays put until the next resize.
            if (lastEditorWindowSize != currentEditorSize || !initialized)
            {
                UpdateWindowPosition(sceneView);
                lastEditorWindowSize = currentEditorSize;
                initialized = true;
            }

            Handles.BeginGUI();

            GUI.backgroundColor = EditorGUIUtility.isProSkin ?
                new Color(0f, 0f, 0f, 0.5f) : new Color(1f, 1f, 1f, 0.8f);
            // The returned rectangle is stored back, which is what keeps a drag applied on later
            // repaints; the id is a fixed constant shared by every Scene view.
            windowRect = GUILayout.Window(123456, windowRect, DrawWindow, "Scene Asset Monitor",
                GUILayout.Width(windowRect.width), GUILayout.Height(windowRect.height));

            Handles.EndGUI();
        }

        static void UpdateWindowPosition(SceneView sceneView)
        {
            // Anchors the window to the bottom-right corner. Example: a 1000 by 600 view gives x =
            // 1000 - 220 - 20 = 760 and y = 600 - 160 - 20 - 25 = 395.
            windowRect.x = sceneView.position.width - windowRect.width - padding;
            windowRect.y = sceneView.position.height - windowRect.height - padding - titleHeight;
        }

        // Helper function to check if VideoPlayer exists
        static bool HasVideoPlayer()
        {
            // Returns true on the first VideoPlayer whose object is not tagged EditorOnly,
            // including disabled or inactive ones.
            var videoPlayers = GetSceneObjects<UnityEngine.Video.VideoPlayer>();
            foreach (var videoPlayer in videoPlayers)
            {
                // VideoPlayers tagged EditorOnly are ignored
                if (!videoPlayer.gameObject.CompareTag(tagEditorOnly))
                    return true;
            }
            return false;
        }

        static void DrawWindow(int windowID)
        {
            // Guards every counter below, since they all enumerate the root objects of
            // targetScene.
            if (!targetScene.isLoaded)
            {
                GUILayout.Label("Scene is not loaded.", EditorStyles.boldLabel);
                return;
            }

            DrawMonitorItem("Triangles", GetTotalTriangles(), maxTriangles, isInteger: true, showMaxValue: true);
            DrawMonitorItem("Materials", GetMaterialCount(), maxMaterials, isInteger: true, showMaxValue: true);
            DrawMonitorItem("Texture Size (MB)", GetTotalTextureSize(), maxTextureSize, isInteger: false, showMaxValue: true);
            // The indented rows break the texture total into its three parts; with showMaxValue
            // false no limit is printed, but their colour is still judged against the full texture
            // budget.
            DrawMonitorItem("  Materials", GetMaterialTextureSize(), maxTextureSize, isInteger: false, showMaxValue: false); // Does not compare with maxTextureSize
            DrawMonitorItem("  Lightmaps", GetLightmapTextureSize(), maxTextureSize, isInteger: false, showMaxValue: false);
            DrawMonitorItem("  UI & Sprites", GetUIAndSpriteTextureSize(), maxTextureSize, isInteger: false, showMaxValue: false);
            DrawMonitorItem("Audio Length (Sec)", GetAudioLength(), maxAudioLength, isInteger: false, showMaxValue: true);

            string hasVideoPlayerValue = HasVideoPlayer() ? "Yes" : "No";
            // Good only when the answer is exactly "No", matching the rule that
            // ValidateSceneAssets fails when any video player is present.
            DrawMonitorItemString("Has Video Player", hasVideoPlayerValue, "No");

            GUI.DragWindow();
        }

        // isInteger = false shows 1 decimal
        static void DrawMonitorItem(string label, float currentValue, float maxValue,
            bool isInteger, bool showMaxValue)
        {
            GUILayout.BeginHorizontal();

            GUIStyle labelStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold
            };
            GUILayout.Label(label + ": ", labelStyle);

            GUIStyle valueStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleRight
            };
            // A value equal to the limit is still green, matching the <= checks in
            // ValidateSceneAssets.
            valueStyle.normal.textColor = currentValue <= maxValue ? Color.green : Color.red;
            // Integers are truncated by the cast; other values are rounded to one decimal, so
            // 5.333 shows as 5.3.
            GUILayout.Label(isInteger ? $"{(int)currentValue}" : $"{currentValue:F1}", valueStyle);

            GUI.contentColor = Color.white;
            // Display a slash and the max value only if needed
            if (showMaxValue)
            {
                GUILayout.Label($" / {maxValue}", valueStyle);
            }
            GUILayout.EndHorizontal();
        }

        static void DrawMonitorItemString(string label, string currentValue, string goodValue)
        {
            GUILayout.BeginHorizontal();

            GUIStyle labelStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold
            };
            GUILayout.Label(label + ": ", labelStyle);

            GUIStyle valueStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleRight
            };
            // Plain string equality decides the colour; any value other than goodValue is red.
            valueStyle.normal.textColor = currentValue == goodValue ? Color.green : Color.red;
            GUILayout.Label(currentValue, valueStyle);

            GUI.contentColor = Color.white;
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Counts per component, not per unique mesh, so a mesh used by three MeshFilters is
        /// counted three times; objects tagged EditorOnly and components without a mesh are
        /// skipped.
        /// </summary>
        static float GetTotalTriangles()
        {
            int totalTriangles = 0;

            // Count triangles from MeshFilter components
            var meshFilters = GetSceneObjects<MeshFilter>();
            foreach (var meshFilter in meshFilters)
            {
                if (meshFilter.sharedMesh != null && !meshFilter.gameObject.CompareTag(tagEditorOnly))
                {
                    // The index array holds three indices per triangle, so a 36-index cube adds
                    // 12.
                    totalTriangles += meshFilter.sharedMesh.triangles.Length / 3;
                }
            }

            // Count triangles from SkinnedMeshRenderer components
            var skinnedMeshRenderers = GetSceneObjects<SkinnedMeshRenderer>();
            foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
            {
                if (skinnedMeshRenderer.sharedMesh != null && !skinnedMeshRenderer.gameObject.CompareTag(tagEditorOnly))
                {
                    totalTriangles += skinnedMeshRenderer.sharedMesh.triangles.Length / 3;
                }
            }

            return totalTriangles;
        }

        static float GetMaterialCount()
        {
            // The set collapses a material shared by many renderers into one count; null slots and
            // EditorOnly renderers add nothing.
            var uniqueMaterials = new HashSet<Material>();

            var renderers = GetSceneObjects<Renderer>();
            foreach (var renderer in renderers)
            {
                foreach (var material in renderer.sharedMaterials)
                {
                    if (material != null && !renderer.gameObject.CompareTag(tagEditorOnly))
                    {
                        uniqueMaterials.Add(material);
                    }
                }
            }

            return uniqueMaterials.Count;
        }

        // 計算紋理的大小
        static long CalculateTextureSizeBytes(Texture texture)
        {
            // Width and height are halved per mip level with integer division, so small sizes
            // reach 0 and further levels add nothing.
            int width = texture.width;
            int height = texture.height;

            // Handle 2D textures
            if (texture is Texture2D)
            {
                Texture2D texture2D = texture as Texture2D;
                int bitsPerPixel = GetBitsPerPixel(texture2D.format);
                int mipMapCount = texture2D.mipmapCount;
                int mipLevel = 1;
                long totalSizeBytes = 0;

                while (mipLevel <= mipMapCount)
                {
                    // Bytes per level are width times height times bits per pixel over 8. Example:
                    // a 1024 by 1024 RGBA32 texture with 11 mips adds 4194304 + 1048576 + ... + 4
                    // = 5592404 bytes, about 5.33 MB.
                    totalSizeBytes += (long)width * height * bitsPerPixel / 8;
                    width = width / 2;
                    height = height / 2;
                    mipLevel++;
                }

                return totalSizeBytes;
            }

            // Handle Texture2DArray
            if (texture is Texture2DArray)
            {
                Texture2DArray textureArray = texture as Texture2DArray;
                int bitsPerPixel = GetBitsPerPixel(textureArray.format);
                // Unlike the 2D case, the mip count here is fixed rather than read from the
                // texture.
                int mipMapCount = 10; // Assuming a constant value for Texture2DArray
                int mipLevel = 1;
                long singleTextureSize = 0;

                while (mipLevel <= mipMapCount)
                {
                    singleTextureSize += ((long)width * height * bitsPerPixel) / 8;
                    width = width / 2;
                    height = height / 2;
                    mipLevel++;
                }

                // One slice's mip chain times the number of slices.
                return singleTextureSize * textureArray.depth;
            }

            // Handle Cubemap
            if (texture is Cubemap)
            {
                Cubemap cubemap = texture as Cubemap;
                int bitsPerPixel = GetBitsPerPixel(cubemap.format);
                // Six faces of the top level only; no mip levels are added for cubemaps.
                return ((long)width * height * 6 * bitsPerPixel) / 8;
            }

            // For other texture types like RenderTexture
            return 0;
        }

        /// <summary>
        /// Block-compressed formats return their average bits per pixel; any format not listed
        /// returns 0, so its textures add nothing to the totals.
        /// </summary>
        static int GetBitsPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8: return 8;
                case TextureFormat.ARGB4444: return 16;
                case TextureFormat.RGBA4444: return 16;
                case TextureFormat.RGB24: return 24;
                case TextureFormat.RGBA32: return 32;
                case TextureFormat.ARGB32: return 32;
                case TextureFormat.RGB565: return 16;
                case TextureFormat.DXT1: return 4;
                case TextureFormat.DXT5: return 8;
                case TextureFormat.PVRTC_RGB2: return 2;
                case TextureFormat.PVRTC_RGBA2: return 2;
                case TextureFormat.PVRTC_RGB4: return 4;
                case TextureFormat.PVRTC_RGBA4: return 4;
                case TextureFormat.ETC_RGB4: return 4;
                case TextureFormat.ETC2_RGBA8: return 8;
                case TextureFormat.EAC_R: return 4;
                case TextureFormat.BGRA32: return 32;
                case TextureFormat.BC6H: return 8;
                default: return 0; // Unknown or unsupported format
            }
        }

        /// <summary>
        /// The three parts keep separate sets of seen textures, so a texture reached both through a
        /// material and through a sprite is added in both parts.
        /// </summary>
        static float GetTotalTextureSize()
        {
            // 同時增加材料、Lightmap與UI紋理資產
            return GetMaterialTextureSize() + GetLightmapTextureSize() + GetUIAndSpriteTextureSize();
        }


        static float GetMaterialTextureSize()
        {
            float totalSizeBytes = 0f;

            // A texture referenced by several materials or properties is counted once per call;
            // the EditorOnly tag is not checked in this sum.
            var addedTextures = new HashSet<Texture>();

            var renderers = GetSceneObjects<Renderer>();
            foreach (var renderer in renderers)
            {
                foreach (var material in renderer.sharedMaterials)
                {
                    if (material != null)
                    {
                        // Every texture slot the material's shader declares is inspected, not just
                        // the main texture.
                        string[] texturePropertyNames = material.GetTexturePropertyNames();

                        foreach (string propertyName in texturePropertyNames)
                        {
                            Texture texture = material.GetTexture(propertyName);
                            if (texture != null && !addedTextures.Contains(texture))
                            {
                                // Calculate the texture size based on its format and texture settings
                                addedTextures.Add(texture);
                                totalSizeBytes += CalculateTextureSizeBytes(texture);
                            }
                        }
                    }
                }
            }

            // Converts bytes to megabytes using 1024 * 1024 bytes per megabyte.
            float textureSizeMB = totalSizeBytes / (1024f * 1024f);

            return textureSizeMB;
        }

        static float GetLightmapTextureSize()
        {
            float totalSizeBytes = 0f;
            // 取得場景的光照圖數據
            LightmapData[] lightmaps = LightmapSettings.lightmaps;

            // Colour, directional and shadow-mask textures of each lightmap slot are summed; empty
            // slots contribute nothing.
            foreach (LightmapData lightmap in lightmaps)
            {
                // Light map Color
                if (lightmap.lightmapColor != null)
                {
                    totalSizeBytes += CalculateTextureSizeBytes(lightmap.lightmapColor);
                }

                // 方向光照圖
                if (lightmap.lightmapDir != null)
                {
                    // Count the direction texture size
                    totalSizeBytes += CalculateTextureSizeBytes(lightmap.lightmapDir);
                }


                // ShadowMask
                if (lightmap.shadowMask != null)
                {
                    totalSizeBytes += CalculateTextureSizeBytes(lightmap.shadowMask);
                }
            }

            

            float textureSizeMB = totalSizeBytes / (1024f * 1024f);

            return textureSizeMB;
        }

        static float GetUIAndSpriteTextureSize()
        {
            float totalSizeBytes = 0f;

            // One set covers both SpriteRenderers and UI Images, so an atlas shared by both is
            // counted once.
            var addedTextures = new HashSet<Texture>();

            // Calculate the sprites
            var spriteRenderers = GetSceneObjects<SpriteRenderer>();
            foreach (var spriteRenderer in spriteRenderers)
            {
                if (spriteRenderer.sprite != null && spriteRenderer.sprite.texture != null && !addedTextures.Contains(spriteRenderer.sprite.texture))
                {
                    addedTextures.Add(spriteRenderer.sprite.texture);
                    totalSizeBytes += CalculateTextureSizeBytes(spriteRenderer.sprite.texture);
                }
            }

            var uiImages = GetSceneObjects<UnityEngine.UI.Image>();
            foreach (var uiImage in uiImages)
            {
                if (uiImage.sprite != null && uiImage.sprite.texture != null && !addedTextures.Contains(uiImage.sprite.texture))
                {
                    addedTextures.Add(uiImage.sprite.texture);
                    totalSizeBytes += CalculateTextureSizeBytes(uiImage.sprite.texture);
                }
            }

            float textureSizeMB = totalSizeBytes / (1024f * 1024f);

            return textureSizeMB;
        }

        /// <summary>
        /// Sums per AudioSource without de-duplicating clips, so one clip on two sources counts
        /// twice; the result is in seconds.
        /// </summary>
        static float GetAudioLength()
        {
            float totalAudioLength = 0f;

            var audioSources = GetSceneObjects<AudioSource>();
            foreach (var audioSource in audioSources)
            {
                if (audioSource.clip != null)
                {
                    // Get the full audio length only if it's not streamed
                    AudioClip clip = audioSource.clip;
                    // Streaming clips are left out of the total entirely.
                    if (clip.loadType != AudioClipLoadType.Streaming)
                    {
                        totalAudioLength += clip.length;
                    }
                }
            }

            return totalAudioLength;
        }

        static public bool ValidateSceneAssets(Scene? scene = null)
        {
            // Omitting the argument checks the active scene; the chosen scene stays in targetScene
            // until the next Scene view repaint replaces it with the active scene.
            targetScene = scene ?? UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            // The && chain stops at the first failed budget, so later counters do not run; the
            // three texture sub-rows are covered only through their total.
            return GetTotalTriangles() <= maxTriangles &&
                GetMaterialCount() <= maxMaterials &&
                GetTotalTextureSize() <= maxTextureSize &&
                GetAudioLength() <= maxAudioLength &&
                !HasVideoPlayer();
        }

        static T[] GetSceneObjects<T>() where T : UnityEngine.Object
        {
            var objects = new List<T>();
            foreach (GameObject rootObject in targetScene.GetRootGameObjects())
            {
                // Passing true includes inactive objects and disabled components, so switching an
                // object off does not remove it from any count.
                objects.AddRange(rootObject.GetComponentsInChildren<T>(true));
            }
            return objects.ToArray();
        }
    }
}
