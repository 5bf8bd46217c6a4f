/*
 * An empty subclass of TorreroBaseComponent that holds nothing but the inherited ObjectID.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroDialogComponentWithCustomNPC : TorreroBaseComponent
    {
    }
}
