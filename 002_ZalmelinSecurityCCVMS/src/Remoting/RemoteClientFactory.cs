/*
 * Builds named-pipe WCF clients for a video proxy service and forwards every contract call through
 * them. CreateNewClient forms the endpoint address from the launch options' pipe name plus a base
 * address. It passes the callback context so the service can call back into this process, and it
 * gives each operation a five-minute timeout. RemoteClient<T> implements IRemoteServerWebInterface
 * by handing each call and its arguments to the typed channel and returning the channel's result.
 * A proxy must already be listening on that pipe, which RemoteServerLauncher arranges, before
 * calls succeed.
 */
using System;
using System.ServiceModel;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.Remoting
{
	public static class RemoteClientFactory
	{
		/// <summary>
		/// This will instatiate a new connection to our WCF service.
		/// </summary>
		/// <param name="callbackContext">The calling instance of our WCF callback handler</param>
		/// <returns>An instance of our WCF client</returns>
		public static RemoteClient<T> CreateNewClient<T>(InstanceContext callbackContext, string baseAddress, VideoProxyLaunchOptions proxyOptions) where T : class, IRemoteServerWebInterface
		{
			NetNamedPipeBinding newBinding = new NetNamedPipeBinding();

			// Set our timeout to be 5 minutes for any call to our service.
			newBinding.SendTimeout = TimeSpan.FromMinutes(5);
			newBinding.ReceiveTimeout = TimeSpan.FromMinutes(5);

			// return our client instance
			return new RemoteClient<T>(callbackContext,
																 new NetNamedPipeBinding(),
																 new EndpointAddress(proxyOptions.GetServicePipeName() + "/" + baseAddress))
																 {
																	 // Each operation on this client waits up to five
																	 // minutes for a reply before WCF raises a
																	 // TimeoutException.
																	 InnerChannel =
																	 {
																		 OperationTimeout = TimeSpan.FromMinutes(5)
																	 }
																 };
		}
	}

	/// <summary>
	/// Our WCF client object that communicates with our WCF service.
	/// </summary>
	public class RemoteClient<T> : ClientBase<T>, IRemoteServerWebInterface where T : class, IRemoteServerWebInterface
	{
		/// <summary>
		/// The callback context goes to the base class, so callbacks sent by the service are
		/// dispatched to the handler object it wraps.
		/// </summary>
		public RemoteClient(InstanceContext callbackContext, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
			: base(callbackContext, binding, remoteAddress) { }

		/// <summary>
		/// The WCF channel (only the contract not the whole ClientBase)
		/// </summary>
		public T WCFChannel { get { return this.Channel; } }

		/// <summary>
		/// Like the other members, this passes its arguments to the channel unchanged; a fault or
		/// communication error from the service reaches the caller as an exception, since nothing
		/// here catches it.
		/// </summary>
		public string GetLastError(string sessionToken) { return Channel.GetLastError(sessionToken); }
	   
		public void CCVMSTileShutdown(string sessionToken) { Channel.CCVMSTileShutdown(sessionToken); }

		public DateTime GetVideoTimestampUTC(string sessionToken) { return this.Channel.GetVideoTimestampUTC(sessionToken); }

		public bool IsPTZ(string sessionToken) { return Channel.IsPTZ(sessionToken); }

		public bool PtzEnabled(string sessionToken) { return Channel.PtzEnabled(sessionToken); }

		public ActionResult UpdateDVRConfiguration(string sessionToken, string newConfig) { return Channel.UpdateDVRConfiguration(sessionToken, newConfig); }
 
		public ActionResult UpdateCameraConfiguration(string sessionToken, string newConfig) { return Channel.UpdateCameraConfiguration(sessionToken, newConfig); }

		public ActionResult IsFeatureSupported(SupportedFeature feature, out bool isSupported)
		{
			// The false written first is replaced by whatever value the service call returns
			// through the out argument.
			isSupported = false;
			return Channel.IsFeatureSupported(feature, out isSupported);
		}

		public int GetLivehWnd(string sessionToken) { return Channel.GetLivehWnd(sessionToken); }

		public int GetStoredhWnd(string sessionToken) { return Channel.GetStoredhWnd(sessionToken); }

		public bool IsVideoLost(string sessionToken) { return Channel.IsVideoLost(sessionToken); }

		public ActionResult LoginDVRServer(string ipAddress, string username, string password)
		{
			return Channel.LoginDVRServer(ipAddress, username, password);
		}

		/// <summary>
		/// Both out values come from the service; the token it yields is the kind of value the
		/// session-based members here take as their first argument.
		/// </summary>
		public ActionResult Initialize(DVRConfiguration config, out string sessionToken, out string error)
		{
			return Channel.Initialize(config, out sessionToken, out error);
		}

		public ActionResult PlayLive(string sessionToken) { return Channel.PlayLive(sessionToken); }

		public ActionResult PlayStored(string sessionToken, DateTime timeUTC) { return Channel.PlayStored(sessionToken, timeUTC); }

		public ActionResult SetPlaySpeed(string sessionToken, VmsPlaySpeed speed) { return Channel.SetPlaySpeed(sessionToken, speed); }

		public ActionResult TakeSnapshot(string sessionToken) { return Channel.TakeSnapshot(sessionToken); }

		public ActionResult PerformMouseWheelZoom(string sessionToken, int clicks) { return Channel.PerformMouseWheelZoom(sessionToken, clicks); }

		public ActionResult StepForward(string sessionToken) { return Channel.StepForward(sessionToken); }

		public ActionResult StepBackward(string sessionToken) { return Channel.StepBackward(sessionToken); }
		   
		public ActionResult GetPTZPresets(string sessionToken, out string[] presetNames)
		{
			// The empty array is replaced by the names the service returns.
			presetNames = new string[0];
			return Channel.GetPTZPresets(sessionToken, out presetNames);
		}

		public ActionResult GotoPreset(string sessionToken, string presetName) { return Channel.GotoPreset(sessionToken, presetName); }

		public ActionResult ChangePanTiltZoomSpeed(string sessionToken, int panSpeed, int tiltSpeed, int zoomSpeed) { return Channel.ChangePanTiltZoomSpeed(sessionToken, panSpeed, tiltSpeed, zoomSpeed); }

		public ActionResult GetCustomSetting(string sessionToken, string settingName, out string[] options)
		{
			options = new string[0];
			// As with the presets, the options array that the caller sees comes from the service,
			// not from the empty placeholder.
			return Channel.GetCustomSetting(sessionToken, settingName, out options);
		}
		public ActionResult AdjustPTZPreset(string sessionToken, AdjustPTZAction action, string presetName, out string presetData)
		{
			presetData = "";
			return Channel.AdjustPTZPreset(sessionToken, action, presetName, out presetData);
		}
		
		public ActionResult CustomAction(string sessionToken, string action, object[] args)
		{
			return Channel.CustomAction(sessionToken, action, args);
		}
		
		/// <summary>
		/// Takes no session token, so it asks about the service as a whole rather than one session.
		/// </summary>
		public bool IsShuttingDown() { return Channel.IsShuttingDown(); }
	}
}
