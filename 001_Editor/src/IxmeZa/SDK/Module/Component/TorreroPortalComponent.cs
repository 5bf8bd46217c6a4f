/*
 * Declares no members, so its only data is the ObjectID from TorreroBaseComponent.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroPortalComponent : TorreroBaseComponent
    {
    }
}
