// Stand-in for the OpenNETCF library: MarshalEx, handing on to System.Runtime.InteropServices.Marshal.
using System;
using System.Runtime.InteropServices;

namespace OpenNETCF.Runtime.InteropServices
{
    public static class MarshalEx
    {
        /// <summary>
        /// Reads len UTF-16 characters starting offset bytes into the buffer.
        /// </summary>
        public static string PtrToStringUni(IntPtr ptr, int offset, int len)
        {
            return Marshal.PtrToStringUni(new IntPtr(ptr.ToInt64() + offset), len);
        }

        public static void FreeHGlobal(IntPtr hMem)
        {
            Marshal.FreeHGlobal(hMem);
        }
    }
}
