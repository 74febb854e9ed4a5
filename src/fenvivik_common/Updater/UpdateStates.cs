/*
 * Lists seven update states, valued 0 to 6 by declaration order.
 */
namespace fenvivik_common.Updater
{
    public enum UpdateStates
    {
        Idle,
        Downloading,
        Updating,
        Ready,
        Completed,
        Error,
        Aborted
    }
}
