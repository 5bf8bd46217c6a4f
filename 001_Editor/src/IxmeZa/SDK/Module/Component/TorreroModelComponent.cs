/*
 * An empty TorreroBaseComponent subclass that carries nothing beyond the inherited ObjectID.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroModelComponent : TorreroBaseComponent
    {
    }
}
