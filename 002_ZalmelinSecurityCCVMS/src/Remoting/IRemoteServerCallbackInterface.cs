using System.ServiceModel;

namespace Zalmelin.Security.CCVMS.Remoting
{
    /// <summary>
    /// Callback contract the viewer implements (RemoteServerCallbackHandler) for the video proxy:
    /// event pre/post times from the viewer's settings file, and configuration XML to save.
    /// </summary>
    public interface IRemoteServerCallbackInterface
    {
        [OperationContract] int GetPreTime();
        [OperationContract] int GetPostTime();
        [OperationContract] void SaveDVRSystemConfiguration(string newConfig);
        [OperationContract] void SaveCameraConfiguration(string newConfig);
    }
}
