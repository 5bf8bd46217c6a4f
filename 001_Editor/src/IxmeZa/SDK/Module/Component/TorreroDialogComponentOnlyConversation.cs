/*
 * Declares nothing of its own beyond what TorreroBaseComponent gives it, the ObjectID.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroDialogComponentOnlyConversation : TorreroBaseComponent
    {
    }
}
