/*
 * Holds one process-wide dynamic URL and gates reads of it on a registry flag. DynamicURL returns
 * the stored value only while the local-machine DynamicURL registry value parses as 1, and an
 * empty string otherwise. The flag is re-read from the registry on every get, while the setter
 * always stores the value.
 */
using Microsoft.Win32;
namespace solvelio
{
    public class URLManager
    {
        private static string _dynamicUrl;

        public static string DynamicURL
        {
            get
            {
                if (IsDynamicURLEnabled)
                {
                    return _dynamicUrl;
                }

                return string.Empty;
            }
            set { _dynamicUrl = value; }
        }

        private const string RegParamsPath = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";

        public static bool IsDynamicURLEnabled
        {
            get
            {
                bool enabled = false;
                string TC_REGISTRY_PROVIDERS_PARAMETERS = RegParamsPath;

                using (RegistryKey params_key = Registry.LocalMachine.OpenSubKey(TC_REGISTRY_PROVIDERS_PARAMETERS))
                {
                    if (params_key != null)
                    {
                        // A missing key, a missing value (which defaults to 0), or a non-numeric
                        // value all leave the flag false, because the parse exception is caught.
                        var value = params_key.GetValue("DynamicURL", 0);

                        try
                        {
                            enabled = int.Parse(value.ToString()) == 1;
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                    return enabled;
                }
            }
        }
    }
}
