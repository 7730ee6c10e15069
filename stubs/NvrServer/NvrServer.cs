// Stand-in for the NVR's HTTP API (port 33104) that the NVR plug-in (003) calls: it asks for
// Basic credentials and checks them against the users in its data file, serves "cameras" and
// "sitedetails" from that file, records every "ptz" request, and answers "licenses" without any
// licence of type 7123, because it also stands for the licence source, which always refuses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace NvrStandIn
{
    /// <summary>
    /// One PTZ request as the NVR received it, and the status it answered.
    /// </summary>
    public class PtzRequest
    {
        public DateTime Time { get; set; }
        public string CameraId { get; set; }
        public string GoPreset { get; set; }
        public string Move { get; set; }
        public int Status { get; set; }
    }

    public class NvrServer : IDisposable
    {
        public const int DefaultPort = 33104;

        /// <summary>
        /// The plug-in's own licence type, which this NVR never holds.
        /// </summary>
        private const string PluginLicenseType = "7123";

        private readonly JObject d_data;
        private readonly HttpListener d_listener = new HttpListener();
        private readonly List<PtzRequest> d_ptzRequests = new List<PtzRequest>();
        private Thread d_thread;

        public NvrServer(string dataFile, string address, int port)
        {
            d_data = JObject.Parse(File.ReadAllText(dataFile));
            Prefix = String.Format("http://{0}:{1}/", address, port);
            d_listener.Prefixes.Add(Prefix);
        }

        public string Prefix { get; private set; }

        /// <summary>
        /// Where each request is logged, if anywhere.
        /// </summary>
        public TextWriter Log { get; set; }

        /// <summary>
        /// Every PTZ request received so far, oldest first.
        /// </summary>
        public PtzRequest[] PtzRequests
        {
            get { lock (d_ptzRequests) return d_ptzRequests.ToArray(); }
        }

        public void Start()
        {
            d_listener.Start();
            d_thread = new Thread(Listen) { IsBackground = true, Name = "NVR stand-in" };
            d_thread.Start();
        }

        public void Dispose()
        {
            if (d_listener.IsListening)
                d_listener.Stop();
            d_listener.Close();
        }

        private void Listen()
        {
            while (d_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = d_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status;
            string body;
            try
            {
                if (!IsAuthorised(request.Headers["Authorization"]))
                {
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"NVR\"");
                    status = 401;
                    body = "{\"error\":\"unauthorised\"}";
                }
                else
                {
                    status = Answer(request.Url.AbsolutePath.Trim('/'), request.QueryString, out body);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = new JObject(new JProperty("error", ex.Message)).ToString();
            }

            if (Log != null)
                Log.WriteLine("{0:HH:mm:ss.fff} {1} {2} -> {3}", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, status);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away, or the server was stopped meanwhile.
            }
        }

        private bool IsAuthorised(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;

            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }

            int colon = pair.IndexOf(':');
            if (colon < 0)
                return false;

            string username = pair.Substring(0, colon);
            string password = pair.Substring(colon + 1);
            return d_data["users"].Any(u => (string)u["username"] == username && (string)u["password"] == password);
        }

        private int Answer(string path, NameValueCollection query, out string body)
        {
            switch (path)
            {
                case "cameras":
                    body = new JObject(new JProperty("cameras", d_data["cameras"])).ToString();
                    return 200;

                case "sitedetails":
                    JObject site = (JObject)d_data["sitedetails"].DeepClone();
                    site["time"] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                    body = site.ToString();
                    return 200;

                case "licenses":
                    body = new JObject(new JProperty("licenses",
                        new JArray(d_data["licenses"].Where(l => (string)l["type"] != PluginLicenseType)))).ToString();
                    return 200;

                case "ptz":
                    return Ptz(query, out body);

                default:
                    body = "{\"error\":\"not found\"}";
                    return 404;
            }
        }

        /// <summary>
        /// ptz?camera_id=ID&amp;go_preset=N (N from 1 to the camera's num_presets) or
        /// ptz?camera_id=ID&amp;move=PAN.TILT.ZOOM (whole numbers); the camera must have basic PTZ
        /// access.
        /// </summary>
        private int Ptz(NameValueCollection query, out string body)
        {
            PtzRequest record = new PtzRequest
            {
                Time = DateTime.Now,
                CameraId = query["camera_id"],
                GoPreset = query["go_preset"],
                Move = query["move"],
            };

            JToken camera = d_data["cameras"].FirstOrDefault(c => (string)c["id"] == record.CameraId);
            JToken ptz = camera == null ? null : camera["ptz"];
            int preset;
            int axis;
            if (camera == null)
                record.Status = 404;
            else if (ptz == null || ptz.Type == JTokenType.Null || (string)ptz["basic_access"] != "1")
                record.Status = 403;
            else if (record.GoPreset != null && record.Move == null)
                record.Status = Int32.TryParse(record.GoPreset, out preset) && preset >= 1 && preset <= (int)ptz["num_presets"] ? 200 : 400;
            else if (record.Move != null && record.GoPreset == null)
            {
                string[] axes = record.Move.Split('.');
                record.Status = axes.Length == 3 && axes.All(a => Int32.TryParse(a, out axis)) ? 200 : 400;
            }
            else
                record.Status = 400;

            lock (d_ptzRequests)
                d_ptzRequests.Add(record);

            body = record.Status == 200 ? "{}" : "{\"error\":\"ptz request refused\"}";
            return record.Status;
        }
    }
}
