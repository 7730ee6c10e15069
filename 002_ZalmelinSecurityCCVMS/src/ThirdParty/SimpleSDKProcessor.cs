using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// Base class for SDK processor
    /// </summary>
    public abstract class SimpleSDKProcessor : ISDKProcessor
    {
        /// <summary>
        /// Initialize the SDK
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult Initialize()
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Destroy the SDK
        /// </summary>
        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Check if a supported feature is supported by the SDK
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="isSupported"> True if the feature is supported</param>
        /// <returns></returns>
        public virtual ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
        {
            // By default no feature is reported as supported, even though the call succeeds.
            isSupported = false;
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Login to the DVR server
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public virtual ActionResult LoginDVRServer(string ipAddress, string username, string password)
        {
            // Accepts any login without contacting a server; override to connect to a real DVR.
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Get notification when a video session is created
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public virtual ActionResult OnSessionCreate(SessionInfo info)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Get notification when a video session is closed
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public virtual ActionResult OnSessionEnd(SessionInfo info)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// This how to create a new camera session.
        /// </summary>
        /// <param name="sessionInfo">session information used to create the new camera</param>
        /// <returns>the camera that was created</returns>
        public abstract CameraBase CreateCamera(SessionInfo sessionInfo);
    }
}
