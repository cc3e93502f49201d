/*
 * Creates a random session id and an anonymous visitor id. It then builds the remote configuration
 * manager, the event queue and the engagement manager on one network factory, each of which sees
 * the client through IClientInternal. Construction starts the configuration fetch without waiting
 * for it and queues a session-init action. Identify and Track go through Enqueue, which drops
 * actions while the client is disabled and otherwise stamps them with the session id and the
 * desktop context before queueing.
 */
using JalvaRo.Configuration;
using JalvaRo.Engagements;
using JalvaRo.Model;
using JalvaRo.Network;
using JalvaRo.ServerLog;
using System;
using System.Collections.Generic;

namespace JalvaRo
{
    /// <summary>
    /// The start: opens a session with the service, follows its remote configuration, and sends the
    /// app's actions in batches.
    /// </summary>
    public class Client : IClientInternal, IDisposable
    {
        public Config Config { get; }
        public string WriteKey { get; }
        public string SessionId { get; }
        /// <summary>
        /// The visitor's id: anonymous until <see cref="Identify"/>.
        /// </summary>
        public string VeltefenID { get; private set; }
        /// <summary>
        /// Filled by the app; sent with every engagement request.
        /// </summary>
        public IDictionary<string, object> GlobalContext { get; } = new Dictionary<string, object>();
        public EngagementMonitor EngagementMonitor { get; } = new EngagementMonitor();
        /// <summary>
        /// The engagements as the service's JSON.
        /// </summary>
        public event EventHandler<string> EngagementsReceived;
        private readonly IConfigurationManager _remoteConfig;
        private readonly EventQueue _queue;
        private readonly IEngagementManager _engagementManager;

        IConfigurationManager IClientInternal.RemoteConfig => _remoteConfig;

        public Client(string writeKey, Config config)
        {
            WriteKey = writeKey;
            Config = config;
            SessionId = Guid.NewGuid().ToString();
            VeltefenID = Guid.NewGuid().ToString();
            NetworkFactory networkFactory = new NetworkFactory();
            // Must be created before the queue, because EventQueue's constructor reads
            // RemoteConfig to subscribe to configuration updates.
            _remoteConfig = new ConfigurationManager(this, networkFactory);
            _queue = new EventQueue(this, networkFactory);
            _engagementManager = new EngagementManager(this, networkFactory, _queue);
            // The property is static, so with several clients the server log follows the last one
            // constructed.
            InternalLogger.Client = this;
            // Not awaited; until it completes, Configuration is null, which ClientEnabled counts
            // as enabled, so the session-init below is still queued.
            _remoteConfig.FetchConfiguration();
            Enqueue(new SessionInit(VeltefenID, SessionId));
        }

        public void Identify(User user)
        {
            // Actions queued earlier keep the anonymous id; this action and later ones carry the
            // user's id.
            VeltefenID = user.ClientUserId;
            BaseAction identify = new BaseAction("identify", VeltefenID);
            identify.AddPayloadProperty("user", user);
            Enqueue(identify);
        }

        public void Track(string eventName, IDictionary<string, object> properties = null)
        {
            Enqueue(new Track(VeltefenID, eventName, properties));
        }

        private void Enqueue(BaseAction action)
        {
            if (!_queue.ClientEnabled)
            {
                return;
            }
            DesktopContext context = Config.DesktopContext;
            action.SessionId = SessionId;
            // The context objects are shared, not copied, so later changes to them reach actions
            // still held in the queue's memory.
            action.SetContext(context.OSInfo, context.AppInfo, context.LibraryInfo, context.WindowInfo);
            _queue.Enqueue(action);
        }

        bool IClientInternal.HasEngagementsHandler()
        {
            return EngagementsReceived != null;
        }

        void IClientInternal.RaiseEngagements(string engagements)
        {
            EngagementsReceived?.Invoke(this, engagements);
            EngagementMonitor.EngagementReceived();
        }

        string IClientInternal.GetHost()
        {
            return Config.Host;
        }

        public void Dispose()
        {
            _queue.Dispose();
            _remoteConfig.Dispose();
            _engagementManager.Dispose();
        }
    }
}
