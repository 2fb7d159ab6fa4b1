// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsCE.Forms, the compact framework's
// MessageWindow (a window that only receives messages, handled in WndProc), its Message, and the
// InputPanel (the soft keyboard).
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public int Msg { get; set; }
        public IntPtr Result { get; set; }
    }

    public class MessageWindow : IDisposable
    {
        protected virtual void WndProc(ref Message m)
        {
        }

        // Destroys the window; here there is none.
        public void Dispose()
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
