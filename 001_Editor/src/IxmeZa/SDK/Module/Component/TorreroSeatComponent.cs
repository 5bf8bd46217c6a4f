/*
 * Inherits the ObjectID from TorreroBaseComponent and adds no fields or methods of its own.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroSeatComponent : TorreroBaseComponent
    {
    }
}
