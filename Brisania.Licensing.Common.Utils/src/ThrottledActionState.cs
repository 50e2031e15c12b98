/*
 * The three stages an action passes through in the throttler.
 */
namespace Brisania.Licensing.Common.Utils
{
    public enum ThrottledActionState
    {
        Queued,
        Executing,
        Executed
    }
}
