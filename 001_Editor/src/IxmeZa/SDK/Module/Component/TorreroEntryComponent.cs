/*
 * Adds no members; SceneComponentManager reads its transform for the spawn position and Y angle.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroEntryComponent : TorreroBaseComponent
    {
    }
}
