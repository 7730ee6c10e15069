using System;
using CCVMSVxSDKIntegration;
using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty;

namespace dalronexMockSDKProxy
{
    /// <summary>
    /// Video proxy process for the remote video mode: runs a plug-in's SDK processor outside the
    /// viewer's process and serves its sessions to the viewers over WCF. RemoteServerLauncher
    /// starts it as "&lt;isDebug&gt; &lt;VideoProxyMode&gt; &quot;&lt;identifier&gt;&quot;".
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The licence text names the pipe, mutex and event, so it must be the viewer's own;
            // the settings file is the viewer's, which holds ProxyIdleShutdownTime.
            DALRONEXProxyHelper.LaunchThirdParty(LicensingInfo.ThirdPartyInfo.LicenseText,
                new VMSLogger(),
                "dalronexMockSDKProxy",
                "MockThirdPartyCCVMSSettings",
                new VxSDKProcessor(),
                args);
        }
    }
}
