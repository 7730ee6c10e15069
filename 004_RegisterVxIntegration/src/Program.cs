/*
 * Registers a COM integration DLL with a desktop application by writing a display name and GUID
 * pair under two registry subkeys, then registering the DLL's assembly for COM. Main first checks
 * that the application's base registry key exists and adds the value to each subkey, creating any
 * subkey that is missing. Only if at least one write succeeds does it choose a build folder from
 * the arguments and extend the process PATH through SetPath. It then loads the assembly and
 * registers it, or unregisters it when /uninstall is passed. Writing under HKEY_LOCAL_MACHINE and
 * setting a machine-wide variable both need administrator rights.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RegisterVxIntegration
{
    class Program
    {
        /// <summary>
        /// Win32 imports used only by RegisterUnmanagedDLL; strings are passed as ANSI because of
        /// LPStr, and GetProcAddress only accepts ANSI export names.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string strLibraryName);

        [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern int FreeLibrary(IntPtr hModule);

        [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        /// <summary>
        /// Matches the signature of the DllRegisterServer and DllUnregisterServer exports: stdcall,
        /// no arguments, returning an HRESULT read as uint, so 0 means success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint DllRegAPI();
        /// <summary>
        /// File name only; Main joins it to the chosen build folder to form the relative path
        /// passed to RegisterAssembly.
        /// </summary>
        static readonly string integrationDllName = "CCVMSVxSDKIntegration.dll";


        /// <summary>
        /// The 32-bit registry view is named explicitly in the path, so the two subkeys below are
        /// reached through Wow6432Node.
        /// </summary>
        static readonly string registryPathBase = @"SOFTWARE\Wow6432Node\Cardax\Command Centre FT";
        static readonly string registryPathLive = registryPathBase + @"\DVRLive";
        static readonly string registryPathStored = registryPathBase + @"\DVRStored";
        /// <summary>
        /// Written as the data of a value whose name is the display string below, so each subkey
        /// lists the integration by name and COM class id.
        /// </summary>
        static readonly string integrationDllGUID = "{ED93C8E1-6456-424F-9A67-632075FB894B}";
        static readonly string integrationNameToDisplay = "VxSDK CCVMS Integration";

        /// <summary>
        /// Each path is tried on its own, so a failure on the first does not stop the second.
        /// </summary>
        static readonly List<string> registriesToUpdate = new List<string>{registryPathLive, registryPathStored};

        static void Main(string[] args)
        {
            // Becomes true as soon as one subkey receives the value; Main registers the DLL only
            // when this is true.
            bool bZalmelinInstalled = false;

            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(registryPathBase))
            {
                // With no base key, neither subkey is touched and the flag stays false, so
                // registration is skipped.
                if(baseKey == null)
                {
                    Console.WriteLine("Specified key:{0} not found in registry", registryPathBase);
                }
               
                else
                {
                    foreach (string path in registriesToUpdate)
                    {
                        try
                        {
                            // The handles of the existence test and of the new key are closed at
                            // once.
                            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(path))
                            {
                                if (null == existing)
                                {
                                    // CreateSubKey also creates any missing parent keys in the
                                    // path.
                                    Registry.LocalMachine.CreateSubKey(path).Close();
                                }
                            }

                            // Reopened writable because CreateSubKey's key is closed at once; a null
                            // here throws and is caught as a failure for this path only.
                            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                            {
                                // SetValue replaces any value that already has this name, so
                                // running again leaves the same single entry.
                                key.SetValue(integrationNameToDisplay, integrationDllGUID);
                                Console.WriteLine("{0} added in registry path:{1}", integrationNameToDisplay, path);
                                bZalmelinInstalled = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Failed to add {0} in registry {1}!", integrationNameToDisplay, path);
                            Console.WriteLine("Exception details: {0}", ex.Message);
                        }
                    }
                }
            }
           
            if (bZalmelinInstalled)
            {
                // Release is the default. Because /Release is tested first, passing both /Release
                // and /Debug still selects Release.
                string dllBuildPath = "Release";
                if (args.Contains("/Release"))
                {
                    dllBuildPath = "Release";
                }
                else if (args.Contains("/Debug"))
                {
                    dllBuildPath = "Debug";
                }

                // In case the registration exe is not started from the VS envrionment,
                // it can still find GSTREAMER_BIN (required by the CCVMS VxSDK Integration) env variable if dependent exe's are invoked from that path.
                // Further specify the lookup directory to be the CCVMS VxSDK SDK exe directory.
                string PROCESSOR_ARCHITECTURE = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

                // concat architecture + release to dll path
                PROCESSOR_ARCHITECTURE = "x86";
                // The directory is relative; SetPath and the LoadFrom below both resolve it against
                // the exe folder, whatever the working directory.
                var integrationDir = @".\CCVMSVxSDKIntegration\bin\" + PROCESSOR_ARCHITECTURE + @"\" + dllBuildPath + @"\";

                // Must come before RegisterAssembly: loading and registering the integration needs
                // its dependent DLLs, which are found through the PATH set here.
                SetPath(integrationDir);

                string strDLLFullPath = integrationDir + integrationDllName;
                // The returned success flag is not used; the outcome is shown only by the console
                // messages.
                RegisterAssembly(args, integrationDllName, strDLLFullPath);

            }
            else
            {
                Console.WriteLine("Skipped registering dll because of missing registry entry. \nMake sure Zalmelin is installed or any other exception messages can be fixed.");
            }

            Console.WriteLine("Press Enter to exit...");
            Console.ReadLine();
        }

        /// <summary>
        /// Only the current process's PATH is changed. The new value is the integration folder,
        /// then the GStreamer folder, then the old PATH. For example, with an exe in C:\Tools, the
        /// first entry is C:\Tools\CCVMSVxSDKIntegration\bin\x86\Release. If GStreamer is not
        /// found, its entry is an empty string between two semicolons.
        /// </summary>
        static void SetPath(string path)
        {
            // gstreamer environment must be set up first!
            var gstreamerPath = GetGStreamerPath();

            // get current PATH var and append to avoid overwrite
            string prevPath = System.Environment.GetEnvironmentVariable("PATH");

            // get current CCVMS VxSDK CCVMS VxSDK build folder for loading dependent dll's
            var di = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), path));

            // concat 
            var newPath = di.FullName + ";" + gstreamerPath + ";" + prevPath;
            System.Environment.SetEnvironmentVariable("PATH", newPath);
        }

        /// <summary>
        /// Looks for a bin folder under the x86 Release build next to the exe, whichever build
        /// folder Main chose. If the folder exists, it stores its path in GSTREAMER_BIN at machine
        /// scope and returns it. Otherwise it returns an empty string and changes nothing.
        /// </summary>
        static string GetGStreamerPath()
        {
            var path = string.Empty;
            var dirInfo = new DirectoryInfo(Path.GetDirectoryName(new DirectoryInfo(Assembly.GetExecutingAssembly().Location).FullName) + @"\CCVMSVxSDKIntegration\bin\x86\Release\bin");
            if (dirInfo.Exists)
            {
                path = dirInfo.FullName;
                // The Machine target writes the variable to the system environment for processes
                // started later. It needs administrator rights and does not change this process's
                // own environment.
                System.Environment.SetEnvironmentVariable("GSTREAMER_BIN", path, EnvironmentVariableTarget.Machine);
                Console.WriteLine("GSTREAMER_BIN set to " + path);
            }
            else
            {
                Console.WriteLine($"Error: Unable to locate GStreamer");
            }

            return path;
        }
        static bool RegisterAssembly(string[] options, string dllName, string dllFullPath)
        {
            try
            {
                // The relative path is combined with the exe folder, so the load does not depend
                // on the working directory.
                Assembly integrationAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dllFullPath));
                RegistrationServices regSvc = new RegistrationServices();
                // The same /uninstall switch drives both registration paths, so one run either
                // adds or removes the COM entries.
                if (options.Contains("/uninstall"))
                {
                    regSvc.UnregisterAssembly(integrationAssembly);
                    Console.WriteLine("{0} uninstalled succesfully!", dllFullPath);
                }
                else
                {
                    // SetCodeBase records the DLL's file location in the COM registration, so COM
                    // clients can load the assembly from its build folder.
                    regSvc.RegisterAssembly(integrationAssembly, AssemblyRegistrationFlags.SetCodeBase);
                    Console.WriteLine("{0} registered succesfully!", dllFullPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("RegisterAssembly Failed: {0} {1}", dllName, dllFullPath);
                Console.WriteLine("Exception details: {0}", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Loads a native DLL, looks up DllRegisterServer (or DllUnregisterServer with /uninstall),
        /// and calls it. A load or lookup failure returns false. Any result from the export returns
        /// true, but a success message is printed only for 0.
        /// </summary>
        static bool RegisterUnmanagedDLL(string[] options, string dllName, string dllFullPath)
        {
            try
            {

                IntPtr pDll = LoadLibrary(dllFullPath);
                if (pDll == IntPtr.Zero)
                {
                    Console.WriteLine("Unable to load DLL : {0}.", dllFullPath);
                    return false;
                }
                IntPtr procAddress = IntPtr.Zero;
                if (options.Contains("/uninstall"))
                {
                    procAddress = GetProcAddress(pDll, "DllUnregisterServer");
                }
                else
                {
                    procAddress = GetProcAddress(pDll, "DllRegisterServer");
                }

                if (procAddress == IntPtr.Zero)
                {
                    Console.WriteLine("Unable to get required API from DLL.");
                    return false;
                }

                DllRegAPI dllregAPI = (DllRegAPI)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllRegAPI));
                // A nonzero HRESULT prints nothing but still reaches the return true below.
                if (dllregAPI() == 0)
                {
                    if (options.Contains("/uninstall"))
                    {
                        Console.WriteLine("{0} uninstalled succesfully!", dllName);
                    }
                    else
                    {
                        Console.WriteLine("{0} registered succesfully!", dllName);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("RegisterUnmanagedDLL Failed: {0} {1}", dllName, dllFullPath);
                Console.WriteLine("Exception details: {0}", ex.Message);
                return false;
            }
        }
    }
}
