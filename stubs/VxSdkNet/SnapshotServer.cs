// Stand-in for the VMS vendor's SDK (VxSdkNet): the VMS's HTTP media endpoints, served on
// 127.0.0.1 (a free port) by this process. Requests must carry the system's credentials in the
// X-Serenity-User / X-Serenity-Password headers (base64). Pictures are generated JPEGs in a
// shade per source with a bar placed by the picture's time:
//   datasources/{id}/snapshot                         live JPEG
//   datasources/{id}/clips/{n}/snapshot?start=        multipart/mixed, up to 3 JPEGs one second
//                                                     apart from start within clip n, each part
//                                                     with an Image-Time header
//   datasources/{id}/export?start=&end=               MJPEG file: the recorded seconds in range
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VxSdkNet
{
    internal static class SnapshotServer
    {
        private const int ImagesPerClipSnapshot = 3;

        private static readonly object _lock = new object();
        private static readonly Dictionary<DataSource, string> _ids = new Dictionary<DataSource, string>();
        private static readonly Dictionary<string, DataSource> _sources = new Dictionary<string, DataSource>();
        private static HttpListener _listener;
        private static string _prefix;

        internal static string UriFor(DataSource source, string path, string query)
        {
            lock (_lock)
            {
                if (_listener == null)
                {
                    Start();
                }
                string id;
                if (!_ids.TryGetValue(source, out id))
                {
                    id = Guid.NewGuid().ToString("N");
                    _ids[source] = id;
                    _sources[id] = source;
                }
                return _prefix + "datasources/" + id + "/" + path + (query == null ? "" : "?" + query);
            }
        }

        private static void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _prefix = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "VxSdkNet HTTP" }.Start();
        }

        private static void Listen()
        {
            while (true)
            {
                var context = _listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                DataSource source = null;
                if (segments.Length >= 3 && segments[0] == "datasources")
                {
                    lock (_lock)
                    {
                        _sources.TryGetValue(segments[1], out source);
                    }
                }
                if (source == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                var system = source.HostDevice.System;
                if (Decode(context.Request.Headers["X-Serenity-User"]) != system.User ||
                    Decode(context.Request.Headers["X-Serenity-Password"]) != system.Password)
                {
                    response.StatusCode = 401;
                    return;
                }
                var query = context.Request.QueryString;
                if (segments.Length == 3 && segments[2] == "snapshot")
                {
                    Send(response, "image/jpeg", Picture(source, DateTime.UtcNow));
                }
                else if (segments.Length == 5 && segments[2] == "clips" && segments[4] == "snapshot")
                {
                    var clip = source.Clips[int.Parse(segments[3], CultureInfo.InvariantCulture)];
                    var start = Clip.ParseUtc(query["start"]);
                    if (start < clip.StartTime || start > clip.EndTime)
                    {
                        response.StatusCode = 404;
                        return;
                    }
                    SendMultipart(response, source, Enumerable.Range(0, ImagesPerClipSnapshot)
                        .Select(i => start.AddSeconds(i)).Where(t => t <= clip.EndTime));
                }
                else if (segments.Length == 3 && segments[2] == "export")
                {
                    var start = Clip.ParseUtc(query["start"]);
                    var end = Clip.ParseUtc(query["end"]);
                    var video = new MemoryStream();
                    for (var t = start; t < end; t = t.AddSeconds(1))
                    {
                        if (source.Clips.Any(c => t >= c.StartTime && t <= c.EndTime))
                        {
                            var picture = Picture(source, t);
                            video.Write(picture, 0, picture.Length);
                        }
                    }
                    if (video.Length == 0)
                    {
                        response.StatusCode = 404;
                        return;
                    }
                    Send(response, "video/x-motion-jpeg", video.ToArray());
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception)
            {
                response.StatusCode = 400;
            }
            finally
            {
                response.Close();
            }
        }

        private static string Decode(string base64)
        {
            try
            {
                return base64 == null ? null : Encoding.ASCII.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static void Send(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static void SendMultipart(HttpListenerResponse response, DataSource source, IEnumerable<DateTime> times)
        {
            var boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            foreach (var time in times)
            {
                var head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Type: image/jpeg\r\nImage-Time: " +
                    time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\r\n\r\n");
                var picture = Picture(source, time);
                body.Write(head, 0, head.Length);
                body.Write(picture, 0, picture.Length);
                body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
            }
            var tail = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            Send(response, "multipart/mixed; boundary=" + boundary, body.ToArray());
        }

        /// <summary>
        /// A 320x240 JPEG in the source's shade with a bar placed by the picture's second. Shapes
        /// only: libgdiplus's text drawing is not safe on more than one thread.
        /// </summary>
        private static byte[] Picture(DataSource source, DateTime timeUtc)
        {
            using (var bitmap = new Bitmap(320, 240))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(255, 40, 60, (source.Name.Length * 37) % 200 + 40));
                graphics.FillRectangle(Brushes.White, 10 + timeUtc.Second * 5, 200, 10, 30);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
