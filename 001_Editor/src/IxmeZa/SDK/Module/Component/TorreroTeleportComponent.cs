/*
 * An empty subclass of TorreroBaseComponent whose only data is the inherited ObjectID.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroTeleportComponent : TorreroBaseComponent
    {
    }
}
