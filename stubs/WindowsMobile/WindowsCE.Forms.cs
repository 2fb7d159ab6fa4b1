// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsCE.Forms, the compact framework's
// MessageWindow (a window that only receives messages, handled in WndProc), its Message, and the
// InputPanel (the soft keyboard).
using System;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd { get; set; }
        public int Msg { get; set; }
        public IntPtr WParam { get; set; }
        public IntPtr LParam { get; set; }
        public IntPtr Result { get; set; }
    }

    public class MessageWindow
    {
        private static int lastHandle;
        private readonly IntPtr hwnd;

        public MessageWindow()
        {
            hwnd = new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        /// <summary>
        /// A handle no other MessageWindow of this process has.
        /// </summary>
        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }
    }

    /// <summary>
    /// A desktop has no soft keyboard: enabling it shows nothing, so it stays disabled.
    /// </summary>
    public class InputPanel
    {
        public bool Enabled
        {
            get { return false; }
            set { }
        }
    }
}
