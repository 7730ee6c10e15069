// Stand-in for the VMS vendor's SDK (VxSdkNet): the media player of a data source. The native
// decoder and renderer are not rebuilt: this keeps the play, pause and seek state and raises
// TimestampEvent, every 100 ms while playing, with the time of the frame being shown. Live play
// shows the current time; after Seek the stored time moves at the given speed (32 = 1x,
// negative = reverse).
using System;
using System.Threading;

namespace VxSdkNet
{
    public class MediaControl
    {
        public delegate void TimestampEventDelegate(MediaEvent e);

        public event TimestampEventDelegate TimestampEvent;

        private const int NormalSpeed = 32;
        private const int TickMilliseconds = 100;

        private readonly object _lock = new object();
        private readonly Timer _timer;
        private IntPtr _videoWindow;
        private bool _live = true;
        private bool _playing;
        private int _speed;
        private DateTime _position;
        private DateTime _positionTakenAt;

        /// <summary>The audio source and interface may be null (video only).</summary>
        public MediaControl(DataSource videoSource, DataInterface videoInterface, DataSource audioSource, DataInterface audioInterface)
        {
            if (videoSource == null || videoInterface == null || !videoSource.DataInterfaces.Contains(videoInterface))
            {
                throw new ArgumentException("The video interface must belong to the video source.");
            }
            _timer = new Timer(state => Tick());
        }

        /// <summary>The window the video is rendered into.</summary>
        public void SetVideoWindow(IntPtr hwnd)
        {
            lock (_lock)
            {
                _videoWindow = hwnd;
            }
        }

        /// <summary>Plays on from the current position; a speed of 0 pauses.</summary>
        public void Play(int speed)
        {
            lock (_lock)
            {
                _position = Position();
                _positionTakenAt = DateTime.UtcNow;
                _speed = speed;
                _playing = speed != 0;
                _timer.Change(_playing ? 0 : Timeout.Infinite, TickMilliseconds);
            }
        }

        public void Pause()
        {
            Play(0);
        }

        /// <summary>Stops playing; the position is kept for a later Play or Seek.</summary>
        public void Stop()
        {
            Play(0);
        }

        /// <summary>Moves to the recorded time and plays from it at the speed (0 = paused there).</summary>
        public void Seek(DateTime timeUtc, int speed)
        {
            lock (_lock)
            {
                _live = false;
                _position = timeUtc.ToUniversalTime();
                _positionTakenAt = DateTime.UtcNow;
            }
            Raise(timeUtc.ToUniversalTime());
            Play(speed);
        }

        private DateTime Position()
        {
            if (_live)
            {
                return DateTime.UtcNow;
            }
            if (!_playing)
            {
                return _position;
            }
            var elapsed = DateTime.UtcNow - _positionTakenAt;
            return _position + TimeSpan.FromTicks(elapsed.Ticks * _speed / NormalSpeed);
        }

        private void Tick()
        {
            DateTime time;
            lock (_lock)
            {
                if (!_playing || _videoWindow == IntPtr.Zero)
                {
                    return;
                }
                time = Position();
            }
            Raise(time);
        }

        private void Raise(DateTime timeUtc)
        {
            TimestampEvent?.Invoke(new MediaEvent(timeUtc));
        }
    }

    public class MediaEvent
    {
        internal MediaEvent(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        /// <summary>UTC time of the frame.</summary>
        public DateTime Timestamp { get; }
    }
}
