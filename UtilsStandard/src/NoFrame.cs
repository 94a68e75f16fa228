namespace UtilsStandard
{
    internal static class NoFrame
    {
        /// <summary>
        /// Index that makes GetWindowLong and SetWindowLong read and write the window's style bits
        /// rather than another slot.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_BORDER = 0x00800000;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_FRAMECHANGED = 0x0020;
        /// <summary>
        /// coredll.dll is the Windows CE system library, so these imports resolve only on that
        /// platform.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(nint hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetWindowLong")]
        private static extern void SetWindowLong(nint hwnd, int nIndex, int dwNewLong);
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(
            nint hwnd,             // window handle
            nint hWndInsertAfter,  // placement-order handle
            int x,                      // horizontal position
            int y,                      // vertical position
            int cx,                     // width
            int cy,                     // height
            int uflags);                // window positioning flags

        /// <summary>
        /// Toggles only the WS_BORDER bit of the current style and keeps every other style bit, so
        /// repeating a call with the same flag changes nothing.
        /// </summary>
        public static void ShowBorder(nint handle, bool bShow)
        {
            int currStyle = GetWindowLong(handle, GWL_STYLE);
            // Example: a style of 0x00000000 becomes 0x00800000 when shown, and masking with
            // ~WS_BORDER turns 0x00800000 back into 0.
            if (bShow)
                currStyle = currStyle | WS_BORDER;
            else
                currStyle = currStyle & ~WS_BORDER;
            SetWindowLong(handle, GWL_STYLE, currStyle);
            // The changed style only takes effect once the frame is recalculated, which
            // SWP_FRAMECHANGED forces; NOSIZE and NOMOVE make the zero position and size arguments
            // ignored.
            SetWindowPos(handle, System.IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED);
        }
    }
}
