using Zalmelin.Security.CCVMS.Core;
using Zalmelin.Security.CCVMS.Remoting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
	public static class DALRONEXProxyHelper
	{
		/// <summary>
		/// This is set only after the service is built, so the shutdown thread treats null as not
		/// yet timed out.
		/// </summary>
		public static IVMSRemoteService WCFService { get; private set; }

		public static void Launch(string licenseString, VMSLogger logger, string processName, string settingsFileName, IRemoteServerWebInterface sdkImpl, string[] processArgs, Type interfaceType = null)
		{
			InternalLaunch(licenseString, logger, processName, settingsFileName, null, null, sdkImpl, processArgs, interfaceType);
		}

		public static void Launch(string licenseString, VMSLogger logger, string processName, string settingsFileName, Action initSDK, IRemoteServerWebInterface sdkImpl, string[] processArgs, Type interfaceType = null)
		{
			InternalLaunch(licenseString, logger, processName, settingsFileName, initSDK, null, sdkImpl, processArgs, interfaceType);
		}

		public static void Launch(string licenseString, VMSLogger logger, string processName, string settingsFileName, Action initSDK, Action shutdownSDK, IRemoteServerWebInterface sdkImpl, string[] processArgs, Type interfaceType = null)
		{
			InternalLaunch(licenseString, logger, processName, settingsFileName, initSDK, shutdownSDK, sdkImpl, processArgs, interfaceType);
		}

		public static void LaunchThirdParty(string licenseString, VMSLogger logger, string processName, string settingsFileName, SimpleSDKProcessor sdkProcessor, string[] processArgs)
		{
			Launch(licenseString,
				logger, 
				processName,
				settingsFileName,
				() =>
				{
					ThirdParty.VideoSessionManager.Instance.Startup(sdkProcessor, true);
				},
				() =>
				{
					ThirdParty.VideoSessionManager.Instance.Shutdown();
					logger.Info("Pelco.SDK.Application.Shutdown Ended");
				},
				new VideoRemoteProxyImpl(),
				processArgs);
		}

		/// <summary>
		/// Entry point to all proxy processes and HOST processes.
		/// </summary>
		private static void InternalLaunch(string licenseString, VMSLogger logger, string processName, string settingsFileName, Action initSDK, Action shutdownSDK, IRemoteServerWebInterface sdkImpl, string[] processArgs, Type interfaceType = null)
		{
			//This is the first point in e.g. the Fusion DVR Host process startup where we know the log filename (process name)
			//and settings filename (DVR config path).
			VMSLogger.LogFileName = processName;
			VMSLogger.SettingFileName = settingsFileName;
			logger.Identity = processName;

			logger.WriteInformation("Starting up...");
			
			bool isDebug = true;
			VideoProxyMode proxyMode = VideoProxyMode.PerWindowsSession;
			string uniqueIdentifier = "";

			//processArgs is just the string array of the "{0} {1} {2}" args that RemoteServerLauncher constructs when starting the process.
			if(processArgs.Length > 0)
			{
				//This _should_ always be set, however keep this belt and braces approach if for some reason we lose the flag we can still log everything.
				if(!bool.TryParse(processArgs[0], out isDebug))
					isDebug = true;
			}

			if(processArgs.Length > 1)
			{
				if(!Enum.TryParse<VideoProxyMode>(processArgs[1], out proxyMode))
					proxyMode = VideoProxyMode.PerWindowsSession;
			}

			if(processArgs.Length > 2)
			{
				uniqueIdentifier = processArgs[2];
				if(uniqueIdentifier == null)
					uniqueIdentifier = "";
			}

			// Set once the shutdown thread has shut the SDK down, so it is not shut down again below.
			bool sdkShutDown = false;

			Thread thread = new Thread(() =>
			{
				int sessionId = Process.GetCurrentProcess().SessionId;
				// The client process IDs are taken at startup; if there are none and the proxy is
				// not in debug mode, it shuts down at the first 2-second check.
				var processIds = Process.GetProcessesByName("CommandCentreClient")
					.Where(x => x.SessionId == sessionId).Select(x => x.Id).ToList();

				while(true)
				{
					Thread.Sleep(2000);
					try
					{
						IEnumerable<Process> procs = Process.GetProcessesByName("CommandCentreClient").Where(x => x.SessionId == sessionId);
						// Only IDs present both before and now are kept, so a client that restarts
						// between checks still counts as lost for that pass.
						processIds = processIds.Where(x => procs.Any(p => p.Id == x)).ToList();

						bool shouldShutdown = WCFService != null && WCFService.IsTimedOut();
						if(!isDebug && processIds.Count == 0)
							shouldShutdown = true;
						if(shouldShutdown)
							break;

						// The current set becomes the baseline for the next check, so newly
						// started clients are watched from then on.
						processIds = procs.Select(x => x.Id).ToList();
					}
					catch(Exception ex)
					{
						// Any failure while polling also leads to shutdown, so the proxy does not
						// keep running unwatched.
						logger.WriteError(ex);
						break;
					}
				}

				if(shutdownSDK != null)
					DALRONEXThreadingHelper.SDKDispatch(() => { shutdownSDK(); });
				sdkShutDown = true;

				// Ends the Application.Run loop in DoMain, which lets InternalLaunch return.
				Application.Exit();
			})
			{ IsBackground = true, Name = string.Format("{0} Proxy Shutdown Thread", licenseString) };
			// STA is set because the thread may dispatch SDK shutdown work and call into Windows
			// Forms.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			//Async initialisation so the screen remains responsive and Dispatch queue can progress.
			if(initSDK != null)
				DALRONEXThreadingHelper.SDKDispatch(() => { initSDK(); });

			VMSRemoteService service = new VMSRemoteService(licenseString, sdkImpl,
				sdkImpl.GetType(),
				interfaceType ?? typeof(IRemoteServerWebInterface)
			);
			WCFService = service;

			var wrapper = new RemoteServiceWrapper(service);
			// Blocks until the message loop ends or another instance already holds the mutex.
			wrapper.DoMain(settingsFileName, isDebug, proxyMode, uniqueIdentifier);

			//Shutdown the SDK when the process is closing - just for standalone.
			if(isDebug && (shutdownSDK != null) && !sdkShutDown)
				DALRONEXThreadingHelper.SDKDispatch(() => { shutdownSDK(); });
		}
	}

	class DefaultRemoteSDKImpl : RemotingSDKImplBase<IRemoteServerWebInterface>
	{
		internal DefaultRemoteSDKImpl(VmsPlaySpeed[] supportedPlaySpeeds)
			: base(supportedPlaySpeeds)
		{ 
		}
	}
}
