/*
 * Declares a P/Invoke binding to the Windows App Runtime native library's EnsureIsLoaded export,
 * which returns an int.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{

    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
