/*
 * Derives a connection limit from two license user-data values, userData8 as high part.
 */
using TIAPI.StrongTypes;

namespace solvelio
{
    public static class LicenseKeyUserInformationExtensions
    {
        public static int GetConnectionsLimit(this LicenseKeyUserInformation licenseInfo)
        {
            // For example, userData8 = 2 and userData9 = 10 give 522.
            return licenseInfo.userData9 + 256 * licenseInfo.userData8;
        }
    }
}
