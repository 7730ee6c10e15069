/*
 * Holds the connection details a session needs: server address, credentials, identities,
 * configuration XML and privileges. The constructor stores them unchanged, and they are carried as
 * a data contract. The private setters keep code outside the class from changing values, while
 * DataContractSerializer still fills them on the receiving side without running the constructor.
 */
using System.Runtime.Serialization;

namespace Zalmelin.Security.CCVMS.Core
{
    /// <summary>
    /// Everything a session needs to connect to a camera. Sent to the video proxy on Initialize.
    /// </summary>
    [DataContract]
    public class DVRConfiguration
    {
        [DataMember] public string DVRServerAddress { get; private set; }
        [DataMember] public string Username { get; private set; }
        [DataMember] public string Password { get; private set; }
        [DataMember] public string DVRIdentity { get; private set; }
        [DataMember] public string CameraIdentity { get; private set; }
        [DataMember] public string DVRConfigurationXML { get; private set; }
        [DataMember] public string CameraConfigurationXML { get; private set; }
        /// <summary>
        /// Kept apart from the PTZ bit of ViewerFlags. The constructor stores both as given and
        /// does not check that they agree.
        /// </summary>
        [DataMember] public bool HasPTZPrivilege { get; private set; }
        /// <summary>Privilege bits: 1 record, 2 PTZ, 4 hide controls.</summary>
        [DataMember] public int ViewerFlags { get; private set; }

        /// <summary>
        /// No argument is validated, so nulls pass straight into the properties. For example,
        /// viewerFlags 3 grants record and PTZ, and 6 grants PTZ and hides controls.
        /// </summary>
        public DVRConfiguration(string dvrServerAddress, string username, string password, string dvrIdentity, string cameraIdentity,
                                string dvrConfigurationXML, string cameraConfigurationXML, bool hasPTZPrivilege, int viewerFlags)
        {
            DVRServerAddress = dvrServerAddress;
            Username = username;
            Password = password;
            DVRIdentity = dvrIdentity;
            CameraIdentity = cameraIdentity;
            DVRConfigurationXML = dvrConfigurationXML;
            CameraConfigurationXML = cameraConfigurationXML;
            HasPTZPrivilege = hasPTZPrivilege;
            ViewerFlags = viewerFlags;
        }
    }
}
