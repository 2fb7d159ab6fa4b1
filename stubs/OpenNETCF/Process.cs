// Stand-in for the OpenNETCF library: Diagnostics.Process.Start, handing on to System.Diagnostics.Process.
using System.ComponentModel;
using System.Diagnostics;

namespace OpenNETCF.Diagnostics
{
    public static class Process
    {
        /// <summary>
        /// Runs the program directly (no shell). The callers (help menu items) do not catch, so a
        /// program that cannot be started gives null instead of an exception.
        /// </summary>
        public static System.Diagnostics.Process Start(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.UseShellExecute = false;
            try
            {
                return System.Diagnostics.Process.Start(info);
            }
            catch (Win32Exception)
            {
                return null;
            }
        }
    }
}
