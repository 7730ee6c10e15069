using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.ThirdParty;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using VxSdkNet;

namespace CCVMSVxSDKIntegration
{
    /// <summary>
    /// VxSDKProcessor class.
    /// SimpleSDKProcessor class for ZalmelinCCVMS.dll.
    /// Implements SimpleSDKProcessor interface, giving each method self contained functionality.
    /// The major advantage of using the SimpleSDKProcessor is that the class can be consumed 
    /// with least possible coding since most implementation is taken care of. 
    /// This would assist vendors to get off the ground quickly when integrating their 
    /// VMS system into CCVMS. However the class can be overridden for customisation.
    /// If you want more flexibility of implementing each function, then use the IModuleSDKProcessor interface.
    /// </summary>
    public class VxSDKProcessor : SimpleSDKProcessor
    {
        /// <summary>
        /// Holds the camera from the latest successful CreateCamera; each call replaces it.
        /// </summary>
        private CameraBase _camera = null;

        public CameraBase Camera
        {
            get { return _camera; }
            private set { _camera = value; }
        }

        public VxSDKProcessor() : base()
        {
            Trace.WriteLine("CCVMSVxSDK: VxSDKProcessor created");
        }

        /// <summary>
        /// Creates camera, this method is called when CCVMS media player requests a new
        /// video player associated with VxCamera. User may decide whether they would 
        /// wish to play it via CCVMS video platform or by using the specified DVRMediaPlayer.
        /// </summary>
        /// <param name="sessionInfo"></param>
        /// <returns></returns>
        public override CameraBase CreateCamera(SessionInfo sessionInfo)
        {
            // Any failure, including VxCamera's camera-not-found exception, sets LastError to the
            // message, shows the full exception in a message box and returns null.
            try
            {
                Trace.WriteLine("CCVMSVxSDK: CreateCamera DVR address: " + sessionInfo.DVRServerAddress +
                " User: " + sessionInfo.Username);
                VXSystem dvrSystem = ConnectionManager.ConnectToDVR(
                    sessionInfo.DVRServerAddress, sessionInfo.Username, sessionInfo.Password);

                if (dvrSystem != null)
                {
                    Trace.WriteLine("CCVMSVxSDK: " + sessionInfo.Username + "  Connected to DVR at " + sessionInfo.DVRServerAddress);
                }
                else
                {
                    Trace.WriteLine("CCVMSVxSDK: " + sessionInfo.Username + "  Connection FAILED to DVR at " + sessionInfo.DVRServerAddress);
                    // A failed connection returns null without setting LastError.
                    return null;
                }
                Camera = new VxCamera(sessionInfo, dvrSystem);
                
                return Camera;
            }
            catch (Exception e)
            {
                sessionInfo.LastError = e.Message;
                MessageBox.Show(e.ToString());
            }
            return null;
        }

        /// <summary>
        /// This method is called when _sdkProcessor.Initialize()
        /// was called from within Constructor
        /// </summary>
        /// <returns></returns>
        public override ActionResult Initialize()
        {
            var result = ActionResult.Succeeded;
            try
            {
                // An exception from the base initialisation is reported and turned into Failed
                // instead of propagating.
                result = base.Initialize();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception " + e.ToString());
                MessageBox.Show(e.ToString());
                result = ActionResult.Failed;
            }
            Trace.WriteLine("Initialize result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Reports every feature as supported, including PTZ on cameras whose IsPTZSupported is
        /// false.
        /// </summary>
        public override ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
        {
            isSupported = true;
            return ActionResult.Succeeded;
        }
    }

}
