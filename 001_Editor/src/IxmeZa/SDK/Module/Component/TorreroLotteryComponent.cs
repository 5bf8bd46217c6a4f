/*
 * Adds nothing to TorreroBaseComponent, so the inherited ObjectID is its only data.
 */
namespace IxmeZa.SDK.Module.Component
{
    public class TorreroLotteryComponent : TorreroBaseComponent
    {
    }
}
