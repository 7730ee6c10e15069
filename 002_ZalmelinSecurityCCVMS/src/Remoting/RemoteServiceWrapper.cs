using System;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.Remoting
{
	/// <summary>
	/// Our wrapper to instantiate and run our WCF service on a non Primary Thread
	/// </summary>
	internal class RemoteServiceWrapper
	{
		//  A reference to our actual WCF service
		private VMSRemoteService service;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="service">Our WCF service we are wrapping</param>
		public RemoteServiceWrapper(VMSRemoteService service) { this.service = service; }

		/// <summary>
		/// How we start our WCF service and keep the process alive until it shuts down.
		/// </summary>
		public void DoMain(string configFileName, bool isDebug, VideoProxyMode proxyMode, string uniqueIdentifier)
		{
			VideoProxyLaunchOptions launchOptions = null;
			switch(proxyMode)
			{
				case VideoProxyMode.PerWindowsSession:
					launchOptions = VideoProxyLaunchOptions.PerWindowsSession(service.Name);
					break;
				case VideoProxyMode.PerServerAddress:
					launchOptions = VideoProxyLaunchOptions.PerServerAddress(service.Name, uniqueIdentifier);
					break;
				case VideoProxyMode.PerExternalSystem:
					launchOptions = VideoProxyLaunchOptions.PerExternalSystem(service.Name, uniqueIdentifier);
					break;
				default:
					throw new NotImplementedException();
			}

			//Make sure to only start one actual VideoProxy listening at a time. All others should exit.
			using(var mutex = new Mutex(false, launchOptions.GetProxyFirstOpenMutexName()))
			{
				// Waits up to 5 seconds, which is 5000 ms, for the per-integration mutex; any
				// process that cannot take it returns here and exits.
				bool isFirstInstance = mutex.WaitOne((int)TimeSpan.FromSeconds(5).TotalMilliseconds, false);
				if(!isFirstInstance)
					return;

				// The working directory is set to the executable's folder so that relative config
				// and SDK paths resolve the same way however the process was started.
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

				try
				{
					// Start our service
					this.service.Start(launchOptions, configFileName);
				}
				catch(AddressAlreadyInUseException)
				{
					// if this exception occurs, it means that the service is already running, so exit,
					// releasing the mutex so that it is not left abandoned for the next proxy.
					mutex.ReleaseMutex();
					return;
				}

				// The launcher waits on this same named event, so it must be set only after the
				// service has started listening.
				using(var eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, launchOptions.GetProxyWaitHandleName()))
				{
					eventHandle.Set();

					bool showConsole = false;
					object openConsoleValue = null;
					try
					{
						//Show Command Centre's video proxy console if the registry key exists and is non-zero.
						openConsoleValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Seltenor\Command Centre FT", "VideoProxyConsole", 0);
					}
					finally
					{
						// GetValue returns null when the key is missing; a value that is present
						// but not a DWORD would make this cast throw.
						if(openConsoleValue != null)
							showConsole = (int)openConsoleValue != 0;
					}

					if(isDebug)
						showConsole = true;

					if(showConsole)
					{
						ConsoleHelper.Create();
						VMSLogger.EnableConsole();

						// Used to keep the program alive, if the software starts to close show the console.
						Application.Run(new HiddenForm());

						ConsoleHelper.Destroy();
					}
					else
						Application.Run();

					// The event is reset on exit so a later launcher waits for a new proxy instead
					// of connecting to a dead pipe.
					eventHandle.Reset();
				}

				// Released on exit, so the next proxy's wait takes it instead of finding it abandoned.
				mutex.ReleaseMutex();
			}
		}
	}
}
