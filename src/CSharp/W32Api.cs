/*
 * Imports User32 PostMessage, which queues a message to a window and returns without waiting.
 */
using System;
using System.Runtime.InteropServices;

namespace CSharp
{
    public static class W32Api
    {
        //------------------------------
        // 送訊息 Native API PostMessage
        //------------------------------
        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
