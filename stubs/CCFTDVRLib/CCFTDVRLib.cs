// Stand-in for the host console's interop library CCFTDVRLib: the interfaces a viewer control
// implements (IDVRLive, IDVRStored, IDVRConfig, IDVRConfig2, IDVRInitialise) and the host objects
// it is handed (IDVRLicense, IDVRConfigWriter). Only the members the viewer has for them are
// declared. The host itself is not part of this tree.
using System;

namespace CCFTDVRLib
{
    /// <summary>A live viewer: the host sets the connection properties, then calls viewLive.</summary>
    public interface IDVRLive
    {
        /// <summary>Privilege bits: 1 record, 2 PTZ, 4 hide controls.</summary>
        int LivePrivilege { get; set; }
        string LiveDVRAddress { get; set; }
        string LiveDVRUsername { get; set; }
        string LiveDVRPassword { get; set; }
        string LiveCameraIdentity { get; set; }
        int LiveMinWidth { get; }
        int LiveMinHeight { get; }
        int LiveMaxWidth { get; }
        int LiveMaxHeight { get; }
        void viewLive();
    }

    /// <summary>A stored (event) viewer: the host sets the connection and event properties, then calls viewStored.</summary>
    public interface IDVRStored
    {
        int StoredPrivilege { get; set; }
        string StoredDVRAddress { get; set; }
        string StoredDVRUsername { get; set; }
        string StoredDVRPassword { get; set; }
        string StoredCameraIdentity { get; set; }
        DateTime StoredDateAndTime { get; set; }
        string StoredGUID { get; set; }
        int StoredPreTime { get; set; }
        int StoredPostTime { get; set; }
        int StoredMinWidth { get; }
        int StoredMinHeight { get; }
        int StoredMaxWidth { get; }
        int StoredMaxHeight { get; }
        void viewStored();
    }

    /// <summary>Gives the viewer the object it saves configuration XML through.</summary>
    public interface IDVRConfig
    {
        void InitialiseConfigWriter(IDVRConfigWriter configWriter);
    }

    /// <summary>The DVR and camera identities and their configuration XML.</summary>
    public interface IDVRConfig2
    {
        string DVRIdentity { get; set; }
        string DVRType { get; set; }
        string DVRConfiguration { get; set; }
        string CameraIdentity { get; set; }
        string CameraConfiguration { get; set; }
    }

    /// <summary>Hands the viewer the host's licence object.</summary>
    public interface IDVRInitialise
    {
        void DVRInitialise(IDVRLicense dvrLicense);
    }

    /// <summary>The host's licence check.</summary>
    public interface IDVRLicense
    {
        /// <summary>1 when the named licence is held; any other value means not licensed.</summary>
        int isDVRLicensed(string licenseText);
    }

    /// <summary>Saves configuration XML into the host's database. May throw FaultException.</summary>
    public interface IDVRConfigWriter
    {
        void SaveDVRConfig(string xml);
        void SaveCameraConfig(string xml);
    }
}
