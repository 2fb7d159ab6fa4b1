// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile's ApplicationLauncherEnableException.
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
