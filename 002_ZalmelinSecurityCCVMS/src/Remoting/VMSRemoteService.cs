using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Zalmelin.Security.CCVMS.Core;

namespace Zalmelin.Security.CCVMS.Remoting
{
    /// <summary>
    /// The video proxy's WCF host. It serves the proxy's single service object (for the third
    /// party helper, VideoRemoteProxyImpl over VideoSessionManager) on the named pipe the viewers
    /// connect to, notes every incoming call for the idle shutdown, and calls the viewers back
    /// through IRemoteServerCallbackInterface.
    /// </summary>
    internal class VMSRemoteService : IVMSRemoteService, IServiceBehavior, IDispatchMessageInspector
    {
        private static readonly VMSLogger _logger = new VMSLogger();

        private readonly IRemoteServerWebInterface _sdkImpl;
        private readonly Type _implType;
        private readonly Type _contractType;
        private ServiceHost _host;

        /// <summary>
        /// Seconds without a call after which the proxy counts as idle; 0 never.
        /// </summary>
        private int _idleShutdownSeconds;
        private long _lastActivityTicks = DateTime.UtcNow.Ticks;
        private IRemoteServerCallbackInterface _lastViewer;
        private volatile bool _shuttingDown;

        /// <summary>
        /// The integration name the launch options (pipe, mutex and event names) are built from.
        /// It is the licence text, as on the viewer's side.
        /// </summary>
        public string Name { get; private set; }

        public bool IsShuttingDown { get { return _shuttingDown; } }

        public VMSRemoteService(string licenseString, IRemoteServerWebInterface sdkImpl, Type implType, Type contractType)
        {
            Name = licenseString;
            _sdkImpl = sdkImpl;
            _implType = implType;
            _contractType = contractType;
        }

        /// <summary>
        /// Opens the service on options' pipe plus the integration name, the address
        /// RemotingSDKImplBase connects to. Throws AddressAlreadyInUseException when another
        /// proxy already listens there.
        /// </summary>
        public void Start(VideoProxyLaunchOptions options, string configFileName)
        {
            _idleShutdownSeconds = VMSConfigAccess.ReadSettingFromConfigFile(configFileName, VMSConfigAccess.PROXY_IDLE_SHUTDOWN_NODE, 0);
            Interlocked.Exchange(ref _lastActivityTicks, DateTime.UtcNow.Ticks);

            string address = options.GetServicePipeName() + "/" + Name;
            ServiceHost host = new ServiceHost(_sdkImpl);
            // One service object serves every viewer, whatever its own attributes say.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            host.Description.Behaviors.Add(this);
            host.AddServiceEndpoint(_contractType, new NetNamedPipeBinding(), address);
            host.Open();
            _host = host;

            _logger.Info("Serving {0} as {1} at {2}, idle shutdown {3} s", _implType.Name, _contractType.Name, address, _idleShutdownSeconds);
        }

        public bool IsTimedOut()
        {
            if (!_shuttingDown && _idleShutdownSeconds > 0)
            {
                TimeSpan idle = DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastActivityTicks), DateTimeKind.Utc);
                if (idle.TotalSeconds >= _idleShutdownSeconds)
                {
                    _logger.Info("No viewer call for {0:0} s, shutting down", idle.TotalSeconds);
                    _shuttingDown = true;
                }
            }
            return _shuttingDown;
        }

        #region Calls back to the viewer

        public int GetPreTime() { return Viewer.GetPreTime(); }

        public int GetPostTime() { return Viewer.GetPostTime(); }

        public void SaveDVRSystemConfiguration(string newConfig) { Viewer.SaveDVRSystemConfiguration(newConfig); }

        public void SaveCameraConfiguration(string newConfig) { Viewer.SaveCameraConfiguration(newConfig); }

        /// <summary>
        /// Inside an operation the viewer that made the call answers; elsewhere the viewer whose
        /// call came in last.
        /// </summary>
        private IRemoteServerCallbackInterface Viewer
        {
            get
            {
                OperationContext context = OperationContext.Current;
                IRemoteServerCallbackInterface viewer = context != null ? context.GetCallbackChannel<IRemoteServerCallbackInterface>() : _lastViewer;
                if (viewer == null)
                    throw new InvalidOperationException("No viewer is connected to the video proxy");
                return viewer;
            }
        }

        #endregion

        #region Call tracking (IServiceBehavior, IDispatchMessageInspector)

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher == null)
                    continue;
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                    endpoint.DispatchRuntime.MessageInspectors.Add(this);
            }
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        void IServiceBehavior.Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        /// <summary>
        /// Every viewer call, the session poll included, restarts the idle time.
        /// </summary>
        object IDispatchMessageInspector.AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            Interlocked.Exchange(ref _lastActivityTicks, DateTime.UtcNow.Ticks);
            if (OperationContext.Current != null)
                _lastViewer = OperationContext.Current.GetCallbackChannel<IRemoteServerCallbackInterface>();
            return null;
        }

        void IDispatchMessageInspector.BeforeSendReply(ref Message reply, object correlationState) { }

        #endregion
    }
}
