using System;
using System.Runtime.InteropServices;

namespace Tool.Controls.OAuth2.Authentication
{
    /// <summary>
    /// Class to simplify Setting Internet Explorer options that affect the
    /// current instance of the internet explorer
    /// </summary>
    public static class WebBrowserHelper
    {
        /// <summary>
        /// The handle passed below is always 0, so each option applies to the whole process rather
        /// than to one internet handle.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(int hInternet, int dwOption,
            IntPtr lpBuffer, int dwBufferLength);


        /// <summary>
        /// Turns off Cookie persistence for the life of this
        /// application by suppressing the Persist cookie option
        /// which effectively forces all cookies to be session cookies.
        /// </summary>
        public static bool SupressCookiePersist()
        {
            // Every cookie this process's browser controls store afterwards is kept only for the
            // session, so none survive the application.
            return SetOption(81, 3);
        }

        /// <summary>
        /// (RE)Starts a Browser Session. Clears Session level cookies. 
        /// Requires a Browser restart
        /// </summary>    
        public static bool EndBrowserSession()
        {
            // A null option sends no buffer: a zero pointer and zero length go to the native call.
            return SetOption(42, null);
        }


        /// <summary>
        /// Set Internet Explorer options. All options are instance specific   
        /// </summary>
        /// <param name="settingCode"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        private static bool SetOption(int settingCode, int? option)
        {
            // Mono has no wininet.dll (nor the Internet Explorer engine it sets): nothing is set.
            if (Type.GetType("Mono.Runtime") != null)
            {
                return false;
            }
            IntPtr optionPtr = IntPtr.Zero;
            int optionBufferLength = 0;

            // Only options that carry a value need an unmanaged buffer, exactly four bytes holding
            // the int.
            if (option.HasValue)
            {
                optionBufferLength = sizeof(int);
                // This buffer is freed right after the native call, whatever that call returns.
                optionPtr = Marshal.AllocCoTaskMem(optionBufferLength);
                Marshal.WriteInt32(optionPtr, option.Value);
            }

            // Call the Option Setter            
            bool success = InternetSetOption(0, settingCode, optionPtr, optionBufferLength);
            // Free the allocated memory
            if (optionPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(optionPtr);
            // The native success flag is returned as is; since SetLastError is set,
            // Marshal.GetLastWin32Error gives the cause of a false result.
            return success;
        }
    }
}
