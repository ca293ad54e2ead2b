using System.Runtime.InteropServices;

namespace talridor.UserPicker
{
    /// <summary>
    /// Platform Invoke Provider.
    /// Provides access to the unmanaged dll and their functions.
    /// </summary>
    internal class PInvoke
    {
        /// <summary>
        /// Locks the global data associated with the global handle and returns
        /// a pointer to the first byte of the data
        /// </summary>
        /// <param name="hMem"></param>
        /// <returns></returns>
        [DllImport("Kernel32.dll")]
        public static extern System.IntPtr GlobalLock(System.IntPtr hMem);

        /// <summary>
        /// Decrements the lock count associated with the global handle, and locked
        /// memory
        /// </summary>
        /// <param name="hMem"></param>
        /// <returns></returns>
        [DllImport("Kernel32.dll")]
        public static extern bool GlobalUnlock(System.IntPtr hMem);
    }
}
