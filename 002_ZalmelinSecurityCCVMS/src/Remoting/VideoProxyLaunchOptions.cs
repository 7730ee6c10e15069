using System;
using System.Diagnostics;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.Remoting
{
	public class VideoProxyLaunchOptions
	{
		const string INITIALISED_HANDLE_BASE_NAME = "CCVMS_Proxy";
		const string FIRST_OPEN_MUTEX_BASE_NAME = "VMS_FIRST_OPEN_MUTEX";

		//These are exposed to allow a custom solution between Client & Backend services
		internal readonly string IntegrationName;
		internal readonly int SessionID;
		internal readonly VideoProxyMode Mode;
		internal readonly string UniqueIdentifier;

		/// <summary>
		/// The pipe, mutex and event names are all built from these fields, so the client and the
		/// proxy must build them from the same values.
		/// </summary>
		private VideoProxyLaunchOptions(string integrationName, VideoProxyMode mode, string uniqueIdentifier)
		{
			//All these names must end up on a named pipe endpoint so there's some cleanup here to ensure no issues.
			//Scenarios: integrationName contains a slash despite coming from the Process object (as happens with LinqPad).
			this.IntegrationName = integrationName.Replace("\\", "_");
			// The session ID keeps proxies in different Windows sessions apart, so one user's
			// proxy never serves another session.
			this.SessionID = Process.GetCurrentProcess().SessionId;
			this.Mode = mode;

			// A null identifier becomes empty, so per-session names carry no suffix.
			if(uniqueIdentifier == null)
				uniqueIdentifier = "";
			this.UniqueIdentifier = uniqueIdentifier.Replace("\\", "_");
		}

		public static VideoProxyLaunchOptions PerWindowsSession(string integrationName)
		{
			return new VideoProxyLaunchOptions(integrationName, VideoProxyMode.PerWindowsSession, null);
		}

		/// <summary>
		/// WARNING: If IP Address changes after the integration launches the integration will not be targetting the video system.
		/// </summary>
		public static VideoProxyLaunchOptions PerServerAddress(string integrationName, string ipAddress)
		{
			return new VideoProxyLaunchOptions(integrationName, VideoProxyMode.PerServerAddress, ipAddress);
		}

		public static VideoProxyLaunchOptions PerExternalSystem(string integrationName, string dvrSystemIdentifier)
		{
			return new VideoProxyLaunchOptions(integrationName, VideoProxyMode.PerExternalSystem, dvrSystemIdentifier);
		}


		internal string GetProxyWaitHandleName()
		{
			switch(this.Mode)
			{
				case VideoProxyMode.PerWindowsSession:
					// For example, "CCVMS_Proxy_Cam_2" for integration "Cam" in session 2.
					return string.Format("{0}_{1}_{2}", INITIALISED_HANDLE_BASE_NAME, this.IntegrationName, this.SessionID);
				case VideoProxyMode.PerServerAddress:
				case VideoProxyMode.PerExternalSystem:
					// The identifier is added with an underscore here, but it is appended with no
					// separator in the pipe and mutex names.
					return string.Format("{0}_{1}_{2}_{3}", INITIALISED_HANDLE_BASE_NAME, this.IntegrationName, this.SessionID, this.UniqueIdentifier);
			}
			throw new NotImplementedException();
		}

		internal string GetServicePipeName()
		{
			if(this.Mode == VideoProxyMode.PerWindowsSession)
				return "net.pipe://localhost/" + this.IntegrationName + this.SessionID;
			else
				return "net.pipe://localhost/" + this.IntegrationName + this.SessionID + this.UniqueIdentifier;
		}

		internal string GetProxyFirstOpenMutexName()
		{
			if(this.Mode == VideoProxyMode.PerWindowsSession)
				return FIRST_OPEN_MUTEX_BASE_NAME + this.IntegrationName + this.SessionID;
			else
				return FIRST_OPEN_MUTEX_BASE_NAME + this.IntegrationName + this.SessionID + this.UniqueIdentifier;
		}
	}
}
