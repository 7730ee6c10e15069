// Stand-in for NS_CLI.Streamer of the native RTSP client library. No RTSP server stands behind
// it: from the moment it is made it produces frames on its own background thread, each a fresh
// picture drawn from the stream URI and the frame time (a shade per stream, a bar moving with the
// time, a green mark for live and an orange one for recorded), until stop() is called or the streamer
// is dropped. A URI with from=YYYYMMDDTHHMMSS is a recorded stream starting at that (recorder
// local) time; any other is live, timed at now.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace NS_CLI
{
    public class Streamer
    {
        private readonly FrameSource d_source;

        public Streamer(string uri, string username, string password)
        {
            d_source = new FrameSource(uri);
            Thread thread = new Thread(d_source.Run);
            thread.IsBackground = true;
            thread.Name = "NS_CLI " + uri;
            thread.Start();
            Utils.Log("Streamer started [" + uri + "]");
        }

        /// <summary>
        /// A dropped streamer stops its thread once collected; the thread holds only the source.
        /// </summary>
        ~Streamer()
        {
            d_source.Stop();
        }

        /// <summary>
        /// The newest frame not yet taken, or null when none arrived since the last call.
        /// </summary>
        public Frame GetLatestFrame()
        {
            return d_source.Take();
        }

        public void stop()
        {
            d_source.Stop();
            Utils.Log("Streamer stopped [" + d_source.Uri + "]");
        }

        private class FrameSource
        {
            private const int FrameInterval = 100;
            private const int Width = 640;
            private const int Height = 360;

            private readonly object d_lock = new object();
            private readonly Stopwatch d_clock = new Stopwatch();
            private readonly DateTime? d_from;
            private readonly Color d_background;
            private readonly string d_path;
            private Frame d_pending = null;
            private bool d_stopped = false;

            public FrameSource(string uri)
            {
                Uri parsed = new Uri(uri);
                if (parsed.Scheme != "rtsp")
                    throw new ArgumentException("Not an rtsp URI: " + uri, "uri");

                Uri = uri;
                d_path = parsed.PathAndQuery;
                Match from = Regex.Match(parsed.Query, @"[?&]from=(\d{8}T\d{6})");
                if (from.Success)
                    d_from = DateTime.ParseExact(from.Groups[1].Value, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

                // Each stream gets its own shade so streams can be told apart on screen.
                int hash = StringComparer.Ordinal.GetHashCode(parsed.AbsolutePath + parsed.Query.Split('&')[0]);
                d_background = Color.FromArgb(40 + (hash & 0x3F), 40 + ((hash >> 6) & 0x3F), 40 + ((hash >> 12) & 0x3F));
            }

            public string Uri { get; private set; }

            public void Run()
            {
                d_clock.Start();
                while (true)
                {
                    DateTime time = d_from.HasValue ? d_from.Value + d_clock.Elapsed : DateTime.Now;
                    Image image = Draw(time);
                    lock (d_lock)
                    {
                        // A frame nobody took is replaced by the newer one, and dropped on stop.
                        if (d_pending != null)
                            d_pending.image.Dispose();
                        d_pending = null;

                        if (d_stopped)
                        {
                            image.Dispose();
                            return;
                        }

                        d_pending = new Frame(image, time);
                        Monitor.Wait(d_lock, FrameInterval);
                    }
                }
            }

            public Frame Take()
            {
                lock (d_lock)
                {
                    Frame frame = d_pending;
                    d_pending = null;
                    return frame;
                }
            }

            public void Stop()
            {
                lock (d_lock)
                {
                    d_stopped = true;
                    Monitor.PulseAll(d_lock);
                }
            }

            private Image Draw(DateTime time)
            {
                // Shapes only: libgdiplus's text drawing is not safe on more than one thread, and
                // the viewers draw text on theirs.
                Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(d_background);
                    // A bar sweeps across once every ten seconds, so movement shows.
                    int x = (int)(time.TimeOfDay.TotalMilliseconds % 10000 * Width / 10000);
                    g.FillRectangle(Brushes.LightGray, x, Height - 40, 24, 24);
                    // Green marks a live stream, orange a recorded one.
                    g.FillRectangle(d_from.HasValue ? Brushes.Orange : Brushes.LimeGreen, 16, 16, 32, 32);
                }
                return bitmap;
            }
        }
    }
}
