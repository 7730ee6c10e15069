using System.Threading;
using Zalmelin.Security.CCVMS.Core;


namespace Zalmelin.Security.CCVMS.Remoting
{
    /// <summary>
    /// A callback handler for our WCF instances
    /// </summary>
    internal class RemoteServerCallbackHandler<T> : IRemoteServerCallbackInterface where T : class, IRemoteServerWebInterface
    {
        /// <summary>
        /// The viewer and settings file are owned by the caller; this handler only keeps references
        /// to them.
        /// </summary>
        private VMSViewerBaseGeneric<T> _vmsViewer;
        private string _settingsFileName;

        private VMSDelegates.SaveXMLConfig _saveDVRSysConfigDel;
        private VMSDelegates.SaveXMLConfig _saveCameraConfigDel;

        public RemoteServerCallbackHandler(VMSViewerBaseGeneric<T> vmsViewer, string settingsFileName, VMSDelegates.SaveXMLConfig saveDVRSysConfigDel, VMSDelegates.SaveXMLConfig saveCameraConfigDel)
        {
            _vmsViewer = vmsViewer;
            _settingsFileName = settingsFileName;
            _saveDVRSysConfigDel = saveDVRSysConfigDel;
            _saveCameraConfigDel = saveCameraConfigDel;
        }

        // Pull pre time from settings file
        public int GetPreTime() { return VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "PreTime", VMSViewerBaseGeneric<T>.PRE_POST_DEFAULT); }

        // Pull post time from settings file
        public int GetPostTime() { return VMSConfigAccess.ReadSettingFromConfigFile(_settingsFileName, "PostTime", VMSViewerBaseGeneric<T>.PRE_POST_DEFAULT); }
        
        /// <summary>
        /// The save runs on a pool thread so that the WCF callback returns at once and the service
        /// is not blocked waiting on disk I/O.
        /// </summary>
        private void PerformSaveAsync(VMSDelegates.SaveXMLConfig saveDel, string newConfig)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // Any exception is swallowed here because it cannot be sent back to the
                    // caller, and an unhandled exception on a pool thread would end the process.
                    saveDel(newConfig);
                }
                catch
                {
                    // Dont care if an exception is thrown,
                    // we dont return it back to ccVMS as this action is now
                    // an async action.
                }
            });
        }
        
        /// <summary>
        /// Returns before the save has finished, so the caller cannot know whether it succeeded.
        /// </summary>
        public void SaveDVRSystemConfiguration(string newConfig) { 
            PerformSaveAsync(this._saveDVRSysConfigDel, newConfig);
        }
        
        public void SaveCameraConfiguration(string newConfig) { 
            PerformSaveAsync(this._saveCameraConfigDel, newConfig);
        }
    }
}
