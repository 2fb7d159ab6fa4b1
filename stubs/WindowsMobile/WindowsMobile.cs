// Stand-in for the phone (Windows Mobile API): Microsoft.WindowsMobile's ApplicationLauncherEnableException,
// and the
