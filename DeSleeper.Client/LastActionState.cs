/*
 * Three states for the most recent action; Error is zero, so it is the default value.
 */
namespace DeSleeper.Client
{
    public enum LastActionState
    {
        Error,
        InProgress,
        Ready,
    }
}
