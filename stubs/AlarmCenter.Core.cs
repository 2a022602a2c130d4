// Stand-in for the host program's core library (AlarmCenter.Core): its theme and its helpers.
// The host's theme is not rebuilt: its dictionary is empty.
using System;
using System.Windows;

namespace AlarmCenter.Core
{
    /// <summary>
    /// The host's theme settings.
    /// </summary>
    public static class AlarmCenterTheme
    {
        /// <summary>
        /// The host's animation frame rate setting.
        /// </summary>
        public static int DesiredFrameRate = 30;

        /// <summary>
        /// The host's theme resources.
        /// </summary>
        public static ResourceDictionary ThemeResources = new ResourceDictionary();
    }

    public static class General
    {
        public static string GetExceptionInfo(Exception e)
        {
            return e.ToString();
        }
    }
}
