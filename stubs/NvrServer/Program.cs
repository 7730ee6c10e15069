// Console host of the NVR stand-in: NvrServer [--data nvr-data.json] [--address 127.0.0.1] [--port 33104]
using System;
using System.IO;
using System.Threading;

namespace NvrStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nvr-data.json");
            string address = "127.0.0.1";
            int port = NvrServer.DefaultPort;
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 < args.Length && args[i] == "--data")
                    dataFile = args[i + 1];
                else if (i + 1 < args.Length && args[i] == "--address")
                    address = args[i + 1];
                else if (i + 1 < args.Length && args[i] == "--port" && Int32.TryParse(args[i + 1], out port))
                    continue;
                else
                {
                    Console.Error.WriteLine("Usage: NvrServer [--data FILE] [--address 127.0.0.1] [--port 33104]");
                    return 2;
                }
            }

            using (NvrServer server = new NvrServer(dataFile, address, port) { Log = Console.Out })
            {
                server.Start();
                Console.WriteLine("NVR stand-in listening on {0} with {1}; Ctrl+C stops it", server.Prefix, dataFile);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
