/*
 * Entry and exit directions as integers, Entry being 0 and Exit 1.
 */
namespace AccessLogic.AccessUtils
{
    public enum InOutMovement
    {
        Entry,
        Exit
    }
}
