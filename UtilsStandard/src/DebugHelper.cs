namespace UtilsStandard
{
    using System;

    /// <summary>
    /// Helper for debug messages only
    /// </summary>
    public static class DebugHelper
    {
        public static void WriteLine(string message)
        {
            DateTime now = DateTime.Now;
        }

    }
}
