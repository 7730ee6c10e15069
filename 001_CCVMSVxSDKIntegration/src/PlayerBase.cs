/*
 * Plays one camera's video in a WinForms panel through a VxSdk MediaControl. Initialize must run
 * first: it builds the panel, picks the first video data source that offers the requested stream
 * protocol, and binds a media control to the panel's window. Play, Pause, Stop and Seek then pass
 * through to that control and do nothing if it was never created or has been disposed. Timestamp
 * events from the control keep TimeStamp current. Snapshot URLs come from the same chosen data
 * source, either its live snapshot or a recorded clip that covers the requested time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VxSdkNet;

namespace CCVMSVxSDKIntegration
{
    internal abstract class PlayerBase : IVideoPlayer
    {
        private readonly Device _camera;
        private MediaControl _mediaControl;
        private StreamProtocol _protocol;
        /// <summary>
        /// The SDK protocol that a data interface must match for Initialize to select it.
        /// </summary>
        private DataInterface.StreamProtocols _diProtocol;
        private DataSource _currentDataSource;
        private DataInterface _currentDataInterface;

        public PlayerBase(Device camera, StreamProtocol protocol)
        {
            _camera = camera;
            _protocol = protocol;
            // Any protocol other than RtspRtp or MJPEG falls through to HTTP MPEG-2 TS.
            _diProtocol = _protocol == StreamProtocol.RtspRtp
                ? DataInterface.StreamProtocols.RTP_RTSP_UDP
                : _protocol == StreamProtocol.MJPEG
                    ? DataInterface.StreamProtocols.HTTP_MJPG
                    : DataInterface.StreamProtocols.HTTP_MPEG2_TS;
        }

        public Panel VideoPane { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public DataSource DataSource => _currentDataSource;

        public bool Initialize()
        {
            VideoPane = new Panel();
            VideoPane.Width = 800;
            VideoPane.Height = 600;
            VideoPane.Dock = DockStyle.Fill;
            // The panel's handle must exist before it is passed to SetVideoWindow below.
            VideoPane.CreateControl();
            VideoPane.BackColor = Color.Black;

            List<DataSource> dataSources = _camera.DataSources;
            if (dataSources.Count == 0) {
                Trace.WriteLine("PlayerBase.Initialize: dataSources.Count = 0");
                return false;
            }

            // Requires both a video-type source and an interface whose protocol matches. A camera
            // whose only match is a non-video source fails here.
            _currentDataSource = dataSources.FirstOrDefault(ds => ds.DataInterfaces.Exists(i => i.Protocol == _diProtocol && ds.Type == DataSource.Types.Video));
            if (_currentDataSource != null) {
                // This cannot be null, because the source was chosen by the same protocol test.
                _currentDataInterface = _currentDataSource.DataInterfaces.FirstOrDefault(i => i.Protocol == _diProtocol);
            } else {
                Trace.WriteLine("PlayerBase.Initialize: _currentDataSource == null");
                return false;
            }

            Trace.WriteLine("_currentDataInterface");
            Trace.WriteLine("   Protocol          : " + _currentDataInterface.Protocol);
            Trace.WriteLine("   Format            : " + _currentDataInterface.Format);
            Trace.WriteLine("   Encoding Id       : " + _currentDataInterface.DataEncodingId);
            Trace.WriteLine("   Supports Multicast: " + _currentDataInterface.SupportsMulticast.ToString());

            // The media control is created only after a source and an interface are found. Until
            // then, every playback call is a no-op.
            _mediaControl = new MediaControl(_currentDataSource, _currentDataInterface, null, null);
            _mediaControl.SetVideoWindow(VideoPane.Handle);
            _mediaControl.TimestampEvent += TimestampEvent;
            return true;

        }

        private void TimestampEvent(MediaEvent mediaEvent)
        {
            // Stored in local time, while Seek and snapshot lookups work in UTC.
            TimeStamp = mediaEvent.Timestamp.ToLocalTime();
        }

        /// <summary>
        /// The time each subclass reports as its playback position, in UTC.
        /// </summary>
        protected abstract DateTime PlayTimeUTC
        {
            get;
        }

        /// <summary>
        /// Stops and lets go of the media control and its timestamp events, and releases the pane
        /// with its window.
        /// </summary>
        public void Dispose()
        {
            if (_mediaControl != null)
            {
                // Unsubscribing before Stop means no late timestamp event updates TimeStamp during
                // teardown.
                _mediaControl.TimestampEvent -= TimestampEvent;
                _mediaControl.Stop();
                _mediaControl = null;
            }
            if (VideoPane != null)
            {
                // VideoPane is disposed but not set to null, so a disposed panel stays reachable
                // through the property.
                VideoPane.Dispose();
            }
        }

        public void Play(int speed)
        {
            if (_mediaControl != null)
            {
                _mediaControl.Play(speed);
            }
        }

        public void Pause()
        {
            if (_mediaControl != null)
            {
                _mediaControl.Pause();
            }
        }

        public void Stop()
        {
            if (_mediaControl != null)
            {
                _mediaControl.Stop();
            }
        }

        public void Seek(DateTime timeUtc, int speed)
        {
            if (_mediaControl != null)
            {
                // The current stream is stopped, then playback restarts at timeUtc with the given
                // speed.
                _mediaControl.Stop();
                _mediaControl.Seek(timeUtc, speed);
            }
        }

        string IVideoPlayer.GetSnapshotUrl(DateTime time)
        {
            // DateTime.MinValue requests the source's live snapshot instead of a recorded one.
            if (time == DateTime.MinValue)
                return _currentDataSource.SnapshotUri;

            List<Clip> clips = _currentDataSource.Clips;

            SnapshotFilter filter = new SnapshotFilter {StartTime = time.ToUniversalTime()};
            Clip clip = null;
            if (clips != null && clips.Count > 0)
            {
                DateTime cameraTimeUtc = time.ToUniversalTime();
                foreach (var currentClip in clips)
                {
                    // The bounds are strict, so a time exactly at a clip's start or end matches
                    // nothing. With overlapping clips, the last match wins: for clips 10:00–10:30
                    // and 10:20–11:00, 10:25 selects the second.
                    if (cameraTimeUtc > currentClip.StartTime && cameraTimeUtc < currentClip.EndTime)
                    {
                        clip = currentClip;
                    }
                }
            }

            if (clip != null)
            {
                return clip.GetSnapshotEndpoint(filter);
            }
            Trace.WriteLine("PlayerBase.GetSnapshotUrl, unable to find clip for time " + time.ToString());
            // An empty string, not null, signals that no covering clip was found.
            return string.Empty;
        }
    }
}
