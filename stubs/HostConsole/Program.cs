// Stand-in for the host console that starts a viewer (the console itself is not rebuilt). It
// creates the viewer class by name or class id from a plug-in assembly, as the console does
// through COM, gives it its IDVRLive/IDVRStored properties from the command line, its licence
// object (which stands for the console's licensing and always refuses) and a config writer that
// keeps the XML in files, then shows it in a window and calls viewLive() or viewStored().
//
// HostConsole --plugin <assembly> --viewer <class name | class id> [--mode live|stored]
//             --dvr <address> --user <name> --password <password> --camera <identity>
//             --privilege <bits: 1 record, 2 PTZ, 4 hide controls> [--event <UTC time>]
//             [--dvr-identity <identity>] [--config-dir <folder>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CCFTDVRLib;

namespace HostConsole
{
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Form window;
            try
            {
                window = CreateHostWindow(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("Usage: HostConsole --plugin <assembly> --viewer <class> [--mode live|stored] --dvr <address> --user <name> --password <password> --camera <identity> --privilege <bits> [--event <UTC time>] [--dvr-identity <identity>] [--config-dir <folder>]");
                return 1;
            }
            Application.Run(window);
            return 0;
        }

        /// <summary>
        /// Builds the window with the viewer set up as the console does it; the viewer is told to
        /// view once the window is shown.
        /// </summary>
        public static Form CreateHostWindow(string[] args)
        {
            Dictionary<string, string> options = ParseOptions(args);
            string mode = Option(options, "mode", "live");
            if (mode != "live" && mode != "stored")
                throw new ArgumentException("--mode must be live or stored");

            Control viewer = CreateViewer(Option(options, "plugin", null), Option(options, "viewer", null));
            string address = Option(options, "dvr", null);
            string user = Option(options, "user", "");
            string password = Option(options, "password", "");
            string camera = Option(options, "camera", null);
            int privilege = int.Parse(Option(options, "privilege", null), CultureInfo.InvariantCulture);

            var config = (IDVRConfig2)viewer;
            string configDir = Option(options, "config-dir", Directory.GetCurrentDirectory());
            var writer = new FileConfigWriter(configDir);
            config.DVRIdentity = Option(options, "dvr-identity", address);
            config.CameraIdentity = camera;
            config.DVRConfiguration = writer.LoadDVRConfig();
            config.CameraConfiguration = writer.LoadCameraConfig();

            if (mode == "live")
            {
                var live = (IDVRLive)viewer;
                live.LiveDVRAddress = address;
                live.LiveDVRUsername = user;
                live.LiveDVRPassword = password;
                live.LiveCameraIdentity = camera;
                live.LivePrivilege = privilege;
            }
            else
            {
                var stored = (IDVRStored)viewer;
                stored.StoredDVRAddress = address;
                stored.StoredDVRUsername = user;
                stored.StoredDVRPassword = password;
                stored.StoredCameraIdentity = camera;
                stored.StoredPrivilege = privilege;
                stored.StoredDateAndTime = DateTime.Parse(Option(options, "event", null), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }

            ((IDVRInitialise)viewer).DVRInitialise(new HostLicense());
            ((IDVRConfig)viewer).InitialiseConfigWriter(writer);

            var window = new Form();
            window.Text = "Host console stand-in - " + viewer.GetType().Name + " (" + mode + ")";
            window.ClientSize = new System.Drawing.Size(800, 600);
            viewer.Dock = DockStyle.Fill;
            window.Controls.Add(viewer);
            window.Shown += (s, e) =>
            {
                if (mode == "live")
                    ((IDVRLive)viewer).viewLive();
                else
                    ((IDVRStored)viewer).viewStored();
            };
            return window;
        }

        /// <summary>
        /// The console knows a viewer by its COM class; here the class is found in the plug-in
        /// assembly by full name, short name or class id.
        /// </summary>
        static Control CreateViewer(string assemblyPath, string viewerName)
        {
            Assembly plugin = Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
            Type type = plugin.GetType(viewerName) ?? plugin.GetExportedTypes().FirstOrDefault(t =>
                t.Name == viewerName || string.Equals(t.GUID.ToString(), viewerName.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            if (type == null || !typeof(IDVRLive).IsAssignableFrom(type))
                throw new ArgumentException("No viewer class " + viewerName + " in " + assemblyPath);
            return (Control)Activator.CreateInstance(type);
        }

        static Dictionary<string, string> ParseOptions(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!args[i].StartsWith("--") || i + 1 >= args.Length)
                    throw new ArgumentException("Unexpected argument " + args[i]);
                options[args[i].Substring(2)] = args[i + 1];
            }
            return options;
        }

        static string Option(Dictionary<string, string> options, string name, string defaultValue)
        {
            string value;
            if (options.TryGetValue(name, out value))
                return value;
            if (defaultValue == null)
                throw new ArgumentException("--" + name + " is required");
            return defaultValue;
        }
    }

    /// <summary>
    /// Stands for the console's licensing. This stand-in has no licence source, so every check is
    /// refused.
    /// </summary>
    public class HostLicense : IDVRLicense
    {
        public int isDVRLicensed(string licenseText)
        {
            Console.WriteLine("Licence check for \"" + licenseText + "\": refused (no licence source in the host stand-in)");
            return 0;
        }
    }

    /// <summary>
    /// Keeps the configuration XML a viewer hands over in files, and gives it back on the next
    /// start, as the console keeps it in its database.
    /// </summary>
    public class FileConfigWriter : IDVRConfigWriter
    {
        readonly string _dvrFile;
        readonly string _cameraFile;

        public FileConfigWriter(string folder)
        {
            _dvrFile = Path.Combine(folder, "dvr-config.xml");
            _cameraFile = Path.Combine(folder, "camera-config.xml");
        }

        public void SaveDVRConfig(string newConfig)
        {
            File.WriteAllText(_dvrFile, newConfig);
        }

        public void SaveCameraConfig(string newConfig)
        {
            File.WriteAllText(_cameraFile, newConfig);
        }

        public string LoadDVRConfig()
        {
            return File.Exists(_dvrFile) ? File.ReadAllText(_dvrFile) : null;
        }

        public string LoadCameraConfig()
        {
            return File.Exists(_cameraFile) ? File.ReadAllText(_cameraFile) : null;
        }
    }
}
