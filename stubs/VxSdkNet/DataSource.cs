// Stand-in for the VMS vendor's SDK (VxSdkNet): a device's data sources, their stream
// interfaces and recorded clips. Snapshot addresses point at this stand-in's HTTP server on
// 127.0.0.1 (SnapshotServer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace VxSdkNet
{
    public class DataSource
    {
        public enum Types { Video, Audio }

        internal DataSource(XElement element, Device host)
        {
            HostDevice = host;
            Name = (string)element.Attribute("name");
            Type = (Types)Enum.Parse(typeof(Types), (string)element.Attribute("type"));
            DataInterfaces = element.Elements("Interface").Select(e => new DataInterface(e)).ToList();
            var ptz = element.Element("Ptz");
            PTZController = ptz == null ? null : new PtzController(ptz);
            Clips = element.Elements("Clip").Select(e => new Clip(e, this)).ToList();
        }

        public string Name { get; }

        public Types Type { get; }

        public Device HostDevice { get; }

        public List<DataInterface> DataInterfaces { get; }

        /// <summary>Null when the source has no PTZ.</summary>
        public PtzController PTZController { get; }

        public List<Clip> Clips { get; }

        /// <summary>Address of a JPEG of the source's live picture.</summary>
        public string SnapshotUri => SnapshotServer.UriFor(this, "snapshot", null);
    }

    public class DataInterface
    {
        /// <summary>Rtsp and MJpegAsdps are other names of the RTSP and MJPEG protocols.</summary>
        public enum StreamProtocols
        {
            RTP_RTSP_UDP,
            HTTP_MJPG,
            HTTP_MPEG2_TS,
            Rtsp = RTP_RTSP_UDP,
            MJpegAsdps = HTTP_MJPG
        }

        internal DataInterface(XElement element)
        {
            Protocol = (StreamProtocols)Enum.Parse(typeof(StreamProtocols), (string)element.Attribute("protocol"));
            Format = (string)element.Attribute("format");
            DataEncodingId = (string)element.Attribute("encoding");
            SupportsMulticast = (bool?)element.Attribute("multicast") ?? false;
        }

        public StreamProtocols Protocol { get; }

        public string Format { get; }

        public string DataEncodingId { get; }

        public bool SupportsMulticast { get; }
    }

    public class Clip
    {
        internal Clip(XElement element, DataSource source)
        {
            Source = source;
            StartTime = ParseUtc((string)element.Attribute("start"));
            EndTime = ParseUtc((string)element.Attribute("end"));
        }

        internal DataSource Source { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        /// <summary>
        /// Address of a multipart/mixed reply holding JPEGs of this clip from the filter's start
        /// time, each part with its Image-Time header.
        /// </summary>
        public string GetSnapshotEndpoint(SnapshotFilter filter)
        {
            return SnapshotServer.UriFor(Source, "clips/" + Source.Clips.IndexOf(this) + "/snapshot",
                "start=" + Uri.EscapeDataString(filter.StartTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
        }

        internal static DateTime ParseUtc(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }

    public class SnapshotFilter
    {
        public DateTime StartTime { get; set; }
    }
}
