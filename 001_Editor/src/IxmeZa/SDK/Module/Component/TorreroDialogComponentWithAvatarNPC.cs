/*
 * Inherits the ObjectID from TorreroBaseComponent and adds no fields or methods.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroDialogComponentWithAvatarNPC : TorreroBaseComponent
    {
    }
}
