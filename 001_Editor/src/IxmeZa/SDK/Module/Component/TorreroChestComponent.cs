/*
 * Adds no members to TorreroBaseComponent, so it carries only the inherited ObjectID.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroChestComponent : TorreroBaseComponent
    {
    }
}
