using global::System;
using global::System.Runtime.InteropServices;
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// Native method helpers, not to be used outside of the Undocked RegFree WinRT CS powered library
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Windows app runtime ensure is loaded function
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
