/*
 * Camera factory for the SDK processor; each session becomes a new SDKCamera.
 */
using System.Timers;

using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty;

namespace ZalmelinPlugin
{
    class SDKProcessor : SimpleSDKProcessor
    {
        public override CameraBase CreateCamera(SessionInfo sessionInfo)
        {
            return new SDKCamera(sessionInfo);
        }
    }
}
