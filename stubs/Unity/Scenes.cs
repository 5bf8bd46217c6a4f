// Stand-in for Unity's scenes (UnityEngine.SceneManagement, UnityEditor.SceneManagement). A .unity
// file here is the stand-in's JSON: {"objects":[{name, tag, position, rotation, components,
// children}], "lightmaps":[...]}. A component is {"type": NAME, ...}: a project component gets its
// fields by name; engine components take "triangles", "materials", "sprite" and "clip".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public class SceneData
    {
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal SceneData data;

        public bool isLoaded => data != null;

        public GameObject[] GetRootGameObjects() => data?.roots.ToArray() ?? new GameObject[0];
    }

    public static class SceneManager
    {
        static SceneData active = new SceneData();

        public static Scene GetActiveScene() => new Scene { data = active };

        internal static void SetActive(SceneData data) => active = data;
    }
}

namespace UnityEditor.SceneManagement
{
    public static class EditorSceneManager
    {
        /// <summary>Loads the scene file and makes it the active scene.</summary>
        public static Scene OpenScene(string scenePath)
        {
            // Only single-mode opening exists: the new scene replaces the active one, as with
            // Unity's default OpenSceneMode.Single, and there is no additive mode.
            var data = new SceneData();
            SceneManager.SetActive(data);
            string text = File.ReadAllText(scenePath);
            var json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            var textures = new Dictionary<string, Texture2D>();
            var materials = new Dictionary<string, Material>();

            Texture2D Tex(JToken t)
            {
                if (t == null) return null;
                string key = (string)t["name"] ?? t.ToString();
                if (!textures.TryGetValue(key, out var texture))
                {
                    texture = new Texture2D((int)t["width"], (int)t["height"]) { name = key };
                    texture.format = Enum.Parse<TextureFormat>((string)t["format"] ?? "RGBA32");
                    texture.mipmapCount = (int?)t["mipmapCount"] ?? 1;
                    textures[key] = texture;
                }
                return texture;
            }

            Material Mat(JToken m)
            {
                string key = (string)m["name"];
                if (!materials.TryGetValue(key, out var material))
                {
                    material = new Material { name = key };
                    foreach (var p in (JObject)m["textures"] ?? new JObject())
                    {
                        material.textures[p.Key] = Tex(p.Value);
                    }
                    materials[key] = material;
                }
                return material;
            }

            void Load(JToken o, GameObject go)
            {
                go.tag = (string)o["tag"] ?? "Untagged";
                go.transform.position = Vec((JArray)o["position"]);
                go.transform.eulerAngles = Vec((JArray)o["rotation"]);
                foreach (JObject c in o["components"] ?? new JArray())
                {
                    var type = UnityStandIn.LoadedTypes.All.First(t => t.Name == (string)c["type"] && typeof(Component).IsAssignableFrom(t));
                    var component = go.AddComponent(type);
                    foreach (var p in c)
                    {
                        switch (p.Key)
                        {
                            case "type": break;
                            case "triangles":
                                // The value is a triangle count, so the mesh gets that many zeroed
                                // index triples and no vertices: for 4 it holds 12 indices, and
                                // only its size matches a real Unity mesh.
                                var mesh = new Mesh { triangles = new int[3 * (int)p.Value] };
                                if (component is MeshFilter mf) mf.sharedMesh = mesh;
                                if (component is SkinnedMeshRenderer smr) smr.sharedMesh = mesh;
                                break;
                            case "materials": ((Renderer)component).sharedMaterials = p.Value.Select(Mat).ToArray(); break;
                            case "sprite":
                                var sprite = new Sprite { texture = Tex(p.Value) };
                                if (component is SpriteRenderer sr) sr.sprite = sprite;
                                if (component is UnityEngine.UI.Image image) image.sprite = sprite;
                                break;
                            case "clip": ((AudioSource)component).clip = p.Value.ToObject<AudioClip>(); break;
                            default:
                                var field = type.GetField(p.Key);
                                field.SetValue(component, p.Value.ToObject(field.FieldType));
                                break;
                        }
                    }
                }
                foreach (var child in o["children"] ?? new JArray())
                {
                    Load(child, new GameObject((string)child["name"], go.transform));
                }
            }

            foreach (var o in json["objects"] ?? new JArray())
            {
                Load(o, new GameObject((string)o["name"]));
            }
            LightmapSettings.lightmaps = (json["lightmaps"] ?? new JArray()).Select(l => new LightmapData
            {
                lightmapColor = Tex(l["color"]),
                lightmapDir = Tex(l["dir"]),
                shadowMask = Tex(l["shadowMask"])
            }).ToArray();
            return SceneManager.GetActiveScene();
        }

        static Vector3 Vec(JArray a) => a == null ? Vector3.zero : new Vector3((float)a[0], (float)a[1], (float)a[2]);
    }
}
