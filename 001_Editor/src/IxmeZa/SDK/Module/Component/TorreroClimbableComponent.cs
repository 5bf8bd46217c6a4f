/*
 * An empty TorreroBaseComponent subclass whose only data is the inherited ObjectID.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroClimbableComponent : TorreroBaseComponent
    {
    }
}
