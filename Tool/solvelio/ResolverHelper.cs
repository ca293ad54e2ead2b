using Microsoft.Win32;
namespace solvelio
{
    public class ResolverHelper
    {
        private const string RegParamsPath =
           @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";

        /// <summary>
        /// Reads the flag from HKLM. A missing key or value means enabled.
        /// </summary>
        public static bool IsDTLResolverEnabled()
        {
            int flag;
            var regValue = Registry.GetValue(
                string.Concat(
                    "HKEY_LOCAL_MACHINE\\",
                    RegParamsPath), "IsDTLResolverEnabled", null);

            if (regValue == null)
            {
                // this key is optional, and if not exist, we'll
                // suppose default behavior (use DTL resolver) is employed.
                return true;
            }

            // A value that is not an integer leaves flag at 0, which disables the resolver. Any
            // nonzero integer enables it.
            int.TryParse(regValue.ToString(), out flag);
            return flag != 0;
        }
    }
}
