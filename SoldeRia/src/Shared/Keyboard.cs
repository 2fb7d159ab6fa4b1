/*
 * Simulates one press of the phone's end-call key through the native keybd_event function, so
 * Hangup acts as if the user had pressed that key.
 */
using System.Runtime.InteropServices;

namespace Shared
{
    public class Keyboard
    {
        private const byte KEYEVENTF_KEYUP = 0x2;
        private const byte KEYEVENTF_SILENT = 0x4;

        private const byte VK_CONTROL = 0x11;
        private const byte VK_Z = (byte)'Z';
        private const byte VK_X = (byte)'X';
        private const byte VK_C = (byte)'C';
        private const byte VK_V = (byte)'V';

        public const int KEYEVENTF_KEYDOWN = 0x0;
        private const byte VK_INSERT = 0x2D;
        private const byte VK_SHIFT = 0x10;
        private const byte VK_DELETE = 0x2E;

        private const byte VK_TEND = 0x73; //end call, hangup

        [DllImport("coredll.dll", EntryPoint="keybd_event")]
        private static extern void keybd_event( byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        public static void Hangup()
        {
            // The key-up event that follows completes the press; sending only the down event would
            // leave the key held.
            keybd_event(VK_TEND, 0, KEYEVENTF_KEYDOWN, 0);
            keybd_event(VK_TEND, 0, KEYEVENTF_KEYUP, 0);
        }

    }
}
