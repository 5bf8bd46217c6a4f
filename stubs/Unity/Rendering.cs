// Stand-in for UnityEngine's asset and rendering types: textures, materials, renderers, meshes,
// sprites, audio, lightmaps, animation clips, text assets, UI images and the video player. They
// hold only the values that SceneAssetMonitor and the editor files read.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8, ARGB4444, RGB24, RGBA32, ARGB32, RGB565, DXT1, DXT5, RGBA4444, BGRA32,
        PVRTC_RGB2, PVRTC_RGBA2, PVRTC_RGB4, PVRTC_RGBA4, ETC_RGB4, EAC_R, ETC2_RGBA8, BC6H
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;
        /// <summary>
        /// A new texture reports one mip level, whereas Unity's two-argument constructor builds a
        /// full mip chain.
        /// </summary>
        public int mipmapCount = 1;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// SetPixel and Apply do nothing in this stub, so pixels are discarded, unlike Unity, which
        /// stores the color and uploads it to the GPU on Apply.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public class Texture2DArray : Texture
    {
        public TextureFormat format;
        public int depth;
    }

    public class Cubemap : Texture
    {
        public TextureFormat format;
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public string[] GetTexturePropertyNames() => textures.Keys.ToArray();

        public Texture GetTexture(string name) => textures.TryGetValue(name, out var texture) ? texture : null;
    }

    public class Mesh : Object
    {
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad,
        Streaming
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClipLoadType loadType;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
    }

    public class LightmapData
    {
        public Texture2D lightmapColor;
        public Texture2D lightmapDir;
        public Texture2D shadowMask;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }

    public class AnimationClip : Object
    {
    }

    /// <summary>A file asset; its text and bytes are read from the file, so a reimport shows new content.</summary>
    public class TextAsset : Object
    {
        internal string path;

        public string text => File.ReadAllText(path);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
    }
}
