// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile's ApplicationLauncherEnableException,
// and the namespace InTheHand.WindowsMobile.Devices (a third-party device library) that the code
// names in a using but takes nothing from.
using System;

namespace Microsoft.WindowsMobile
{
    /// <summary>
    /// Reports that the phone could not set up an application to be started for a message.
    /// These interceptors start no applications, so nothing here throws it.
    /// </summary>
    public class ApplicationLauncherEnableException : Exception
    {
    }
}

namespace InTheHand.WindowsMobile.Devices
{
    /// <summary>
    /// Nothing from this library is called. A namespace holding no public type does not exist for
    /// the assemblies that reference this one, so this empty class makes the using compile.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
