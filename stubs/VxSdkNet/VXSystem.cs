// Stand-in for the VMS vendor's SDK (VxSdkNet): a session with a VMS system. The system it
// serves (devices, data sources, PTZ presets and patterns, recorded clips) is read from the XML
// file named by the VXSDK_SYSTEM_FILE environment variable (VxSystem.xml beside this dll when
// unset). It holds no licences: Login refuses every licence key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VxSdkNet
{
    public class VXSystem
    {
        public const string SystemFileVariable = "VXSDK_SYSTEM_FILE";

        public VXSystem(string ip, string licenseKey)
        {
            var path = Environment.GetEnvironmentVariable(SystemFileVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(VXSystem).Assembly.Location), "VxSystem.xml");
            }
            var root = XDocument.Load(path).Root;
            User = (string)root.Attribute("user");
            Password = (string)root.Attribute("password");
            Devices = root.Elements("Device").Select(e => new Device(e, this)).ToList();
        }

        internal string User { get; }
        internal string Password { get; }

        public List<Device> Devices { get; }

        /// <summary>Every data source of every device.</summary>
        public List<DataSource> DataSources => Devices.SelectMany(d => d.DataSources).ToList();

        /// <summary>This system grants no grace period, so there is no expiry time.</summary>
        public DateTime GraceLicenseExpirationTime => DateTime.MinValue;

        /// <summary>
        /// Checks the credentials; with the right ones the licence is still refused, because the
        /// system holds no licence for any integration key.
        /// </summary>
        public Results.Results.Value Login(string username, string password)
        {
            if (username != User || password != Password)
            {
                return Results.Results.Value.Unauthorized;
            }
            return Results.Results.Value.LicenseRequired;
        }

        /// <summary>
        /// Address of an MJPEG file (JPEG frames one recorded second apart) holding the source's
        /// recorded video between the two times.
        /// </summary>
        public string GetExportEndpoint(DataSource dataSource, DateTime startTimeUtc, DateTime endTimeUtc)
        {
            return SnapshotServer.UriFor(dataSource, "export",
                "start=" + Uri.EscapeDataString(startTimeUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)) +
                "&end=" + Uri.EscapeDataString(endTimeUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
        }
    }

    public class Device
    {
        public enum Types { Camera, Encoder }

        internal Device(XElement element, VXSystem system)
        {
            System = system;
            Name = (string)element.Attribute("name");
            Type = (Types)Enum.Parse(typeof(Types), (string)element.Attribute("type"));
            DataSources = element.Elements("DataSource").Select(e => new DataSource(e, this)).ToList();
        }

        internal VXSystem System { get; }

        public string Name { get; }

        public Types Type { get; }

        public List<DataSource> DataSources { get; }
    }
}
