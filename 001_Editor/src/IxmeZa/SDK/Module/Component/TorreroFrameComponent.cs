/*
 * Carries only the ObjectID from TorreroBaseComponent and declares no members of its own.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroFrameComponent : TorreroBaseComponent
    {
    }
}
