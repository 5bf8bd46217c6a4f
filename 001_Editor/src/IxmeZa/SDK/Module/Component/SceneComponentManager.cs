using UnityEngine;

namespace IxmeZa.SDK.Module.Component
{
    /// <summary>
    /// Reads the spawn point of the active scene from its TorreroEntryComponent: the position and
    /// the Y rotation in degrees, or Vector3.zero and 0 when the scene has none.
    /// </summary>
    public class SceneComponentManager
    {
        public static SceneComponentManager ins;

        public Vector3 GetEntryPosition()
        {
            var entry = Object.FindObjectOfType<TorreroEntryComponent>();
            return entry != null ? entry.transform.position : Vector3.zero;
        }

        public float GetRotateAngleY()
        {
            var entry = Object.FindObjectOfType<TorreroEntryComponent>();
            return entry != null ? entry.transform.eulerAngles.y : 0f;
        }
    }
}
