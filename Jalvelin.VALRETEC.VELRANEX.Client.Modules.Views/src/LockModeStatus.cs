/*
 * String values naming the two lock mode states, Locked and Unlocked.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public static class LockModeStatus
    {
        public static string Locked = "Locked";
        public static string Unlocked = "Unlocked";
    }
}
