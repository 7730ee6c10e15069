// Stand-in for the VMS vendor's SDK (VxSdkNet): the result codes its calls return.
// Only the codes the plug-in checks, plus the one this stand-in gives for bad credentials.
namespace VxSdkNet.Results
{
    public static class Results
    {
        public enum Value
        {
            Success,
            GracePeriodActive,
            GlobalGracePeriodActive,
            LicenseRequired,
            LicenseExpired,
            NetworkLicenseRequired,
            NetworkLicenseExpired,
            SystemLicenseRequired,
            SystemLicenseExpired,
            Unauthorized
        }
    }
}
