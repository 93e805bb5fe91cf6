/*
 * Declares the user32 functions that return the foreground window handle and the id of the process
 * owning a window.
 */
using System;
using System.Runtime.InteropServices;

namespace PowersavingTray
{
    public class User32Interop
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
