namespace UtilsStandard
{
    /// <summary>
    /// Helper for debug messages only
    /// </summary>
    public static class DebugHelper
    {
        public static void WriteLine(string message)
        {
        }

    }
}
