/*
 * Two bridge states: Close is zero and Running is one.
 */
namespace LORLANIX.Bridge3M
{
    public enum eBridgeType
    {
        Close = 0,
        Running = 1,
    }
}
