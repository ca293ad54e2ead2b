/*
 * Opens a help page by combining a fixed base address with the given file name and asking the
 * shell to start it. If the shell fails with the generic 0x80004005 error, it falls back to
 * starting iexplore.exe by name, and then to the path registered under App Paths. Any other
 * failure is shown to the user in a message box.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

namespace Tool.Helpers
{
    public static class HelpUtilities
    {
        public static void LaunchHelp(string helpFile)
        {
            string helpFileUrl = Path.Combine(@"http://help.example/v110", helpFile);

            try
            {
                System.Diagnostics.Process.Start(helpFileUrl);
            }
            catch (Win32Exception e)
            {
                // ErrorCode holds the HRESULT, and the unchecked cast is needed because 0x80004005
                // is larger than int.MaxValue.
                if (e.ErrorCode == unchecked((int)0x80004005))
                {
                    runHelpWithIE(helpFileUrl);
                }
                else
                {
                    MessageBox.Show(e.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private static void runHelpWithIE(string helpFileUrl)
        {
            try
            {
                System.Diagnostics.Process.Start("iexplore.exe", helpFileUrl);
            }
            catch (FileNotFoundException)
            {
                // The bare executable name could not be resolved, so the registry lookup supplies
                // a full path.
                runHelpWithIEFromRegistry(helpFileUrl);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private static void runHelpWithIEFromRegistry(string helpFileUrl)
        {
            try
            {
                string ieExePath = string.Empty;
                using (RegistryKey ieExeKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE"))
                {
                    if (ieExeKey != null)
                    {
                        // The key's unnamed default value holds the executable's path.
                        ieExePath = ieExeKey.GetValue("").ToString();
                    }
                    else
                    {
                        // Without the key, the bare name is tried again.
                        ieExePath = "iexplore.exe";
                    }
                }
                System.Diagnostics.Process.Start(ieExePath, helpFileUrl);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }

}
