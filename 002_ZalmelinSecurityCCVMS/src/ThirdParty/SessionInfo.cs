using System;
using System.Collections.Generic;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// State of one video session (one viewer tile), created from the viewer's DVRConfiguration.
    /// </summary>
    public class SessionInfo
    {
        /// <summary>Unique key of the session.</summary>
        public string Token { get; private set; }
        public string SystemId { get; private set; }
        public string CameraId { get; private set; }
        public string DVRServerAddress { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string DVRSystemConfigurationXML { get; private set; }
        public string CameraConfigurationXML { get; private set; }
        public List<VMSPrivilege> Privileges { get; private set; }
        public PTZSpeed PTZSpeed { get; private set; }

        public VideoPlayMode PlayMode { get; set; }
        public VmsPlaySpeed PlaySpeed { get; set; }
        public string LastError { get; set; }
        public bool HasSessionError { get; set; }
        public DateTime LastHeartbeatTimeUTC { get; set; }
        /// <summary>Set by a camera that wants the session restarted when video is lost.</summary>
        public bool ReconnectWhenTimeout { get; set; }

        public SessionInfo(DVRConfiguration config)
        {
            // A new GUID for each session, so two tiles on the same camera still get different
            // tokens.
            Token = Guid.NewGuid().ToString();
            SystemId = config.DVRIdentity;
            CameraId = config.CameraIdentity;
            DVRServerAddress = config.DVRServerAddress;
            Username = config.Username;
            Password = config.Password;
            DVRSystemConfigurationXML = config.DVRConfigurationXML;
            CameraConfigurationXML = config.CameraConfigurationXML;
            PTZSpeed = new PTZSpeed();
            // The heartbeat clock starts when the session is created.
            LastHeartbeatTimeUTC = DateTime.UtcNow;

            // The privileges are fixed here. Updating the configuration XML later does not change
            // them, nor the credentials.
            Privileges = new List<VMSPrivilege>();
            if ((config.ViewerFlags & (int)VMSPrivilege.Record) != 0)
                Privileges.Add(VMSPrivilege.Record);
            // PTZ comes only from HasPTZPrivilege, and ViewerFlags is not read for it.
            if (config.HasPTZPrivilege)
                Privileges.Add(VMSPrivilege.PTZ);
            if ((config.ViewerFlags & (int)VMSPrivilege.Controls) != 0)
                Privileges.Add(VMSPrivilege.Controls);
        }

        /// <summary>
        /// Only the stored XML is replaced. The session keeps its token, credentials and
        /// privileges.
        /// </summary>
        public void UpdateDVRConfiguration(string newConfig)
        {
            DVRSystemConfigurationXML = newConfig;
        }

        public void UpdateCameraConfiguration(string newConfig)
        {
            CameraConfigurationXML = newConfig;
        }
    }
}
