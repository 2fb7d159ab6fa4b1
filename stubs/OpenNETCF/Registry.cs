// Stand-in for the OpenNETCF library: Win32.Registry and RegistryKey, handing on to Microsoft.Win32's own registry.
using System;

namespace OpenNETCF.Win32
{
    /// <summary>
    /// Only LocalMachine and ClassesRoot are offered in this stub, while the OpenNETCF class also
    /// has CurrentUser.
    /// </summary>
    public static class Registry
    {
        public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
        public static readonly RegistryKey ClassesRoot = new RegistryKey(Microsoft.Win32.Registry.ClassesRoot);
    }

    public sealed class RegistryKey : IDisposable
    {
        private Microsoft.Win32.RegistryKey key;

        internal RegistryKey(Microsoft.Win32.RegistryKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// Read-only; null when the subkey does not exist.
        /// </summary>
        public RegistryKey OpenSubKey(string name)
        {
            Microsoft.Win32.RegistryKey sub = key.OpenSubKey(name);
            return sub == null ? null : new RegistryKey(sub);
        }

        public string[] GetSubKeyNames()
        {
            return key.GetSubKeyNames();
        }

        public object GetValue(string name, object defaultValue)
        {
            return key.GetValue(name, defaultValue);
        }

        public void Close()
        {
            key.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
