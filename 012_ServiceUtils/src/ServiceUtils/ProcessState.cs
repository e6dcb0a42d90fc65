/*
 * Declares a two-value process state and parameterless start and stop callbacks.
 */
namespace ServiceUtils
{
    public enum ProcessState
    {
        NextRecord,
        OK
    }

    public delegate void StartHandler();

    public delegate void StopHandler();
}
