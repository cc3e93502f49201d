/*
 * Holds unsent actions in a list mirrored to a JSON file per write key, so actions left from one
 * run are loaded and sent by the next. Enqueue appends and saves under a lock, and wakes the send
 * thread once the batch threshold is reached. Otherwise the thread wakes after the batch sleep, or
 * after a growing backoff once sends fail. Each flush posts the oldest actions as one JSON array
 * and removes them only after a 2xx answer. A configuration update that changes the proxy replaces
 * the network performer.
 */
using JalvaRo.Configuration;
using JalvaRo.Model;
using JalvaRo.ServerLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace JalvaRo.Network
{
    /// <summary>
    /// Keeps the unsent actions in a file of the write key, and sends them in batches from one
    /// background thread.
    /// </summary>
    internal class EventQueue : IFlushHandler, IDisposable
    {
        public event EventHandler<FlushEventArgs> DidFinishFlushEvents;
        /// <summary>
        /// Auto writes type names where the declared type differs, so subclasses of BaseAction come
        /// back as their own type.
        /// </summary>
        private static readonly JsonSerializerSettings FileSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly IClientInternal _client;
        private readonly List<BaseAction> _actions;
        private readonly string _path;
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private INetworkPerformer _networkPerformer;
        private string _proxy;
        private int _failures;
        private volatile bool _disposed;

        internal EventQueue(IClientInternal client, INetworkPerformerFactory networkFactory)
        {
            _client = client;
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalvaRo", client.WriteKey + ".json");
            _actions = File.Exists(_path)
                ? JsonConvert.DeserializeObject<List<BaseAction>>(File.ReadAllText(_path), FileSettings)
                : new List<BaseAction>();
            // Read through the Connection fallback, so while no configuration has been fetched the
            // proxy comes from a default ConnectionConfig.
            _proxy = Connection.Proxy;
            _networkPerformer = networkFactory.GetNetworkPerformer(client.Config.Timeout, Config.GetDefaultUserAgent(), _proxy);
            client.RemoteConfig.ConfigurationUpdated += (s, args) =>
            {
                string proxy = args.NewConfiguration?.Connection?.Proxy;
                // The performer is rebuilt only when the proxy changes, and the new one is in
                // place before the old one is disposed.
                if (proxy != _proxy)
                {
                    INetworkPerformer old = _networkPerformer;
                    _proxy = proxy;
                    _networkPerformer = networkFactory.GetNetworkPerformer(_client.Config.Timeout, Config.GetDefaultUserAgent(), proxy);
                    old.Dispose();
                }
            };
            // As a background thread, it doesn't keep the process alive once Main returns.
            new Thread(SendLoop) { IsBackground = true }.Start();
        }

        private BatchConfig Batch => _client.RemoteConfig.Configuration?.Batch ?? new BatchConfig();
        private ConnectionConfig Connection => _client.RemoteConfig.Configuration?.Connection ?? new ConnectionConfig();

        /// <summary>
        /// Disabled here or by the remote client section, the client neither queues nor sends.
        /// </summary>
        internal bool ClientEnabled => _client.Config.Enabled && _client.RemoteConfig.Configuration?.Client?.Enabled != false;

        /// <summary>
        /// Reaching the threshold (1 when batching is off) sends at once, unless a failed send is
        /// backing off.
        /// </summary>
        internal void Enqueue(BaseAction action)
        {
            int count;
            lock (_actions)
            {
                _actions.Add(action);
                Save();
                count = _actions.Count;
            }
            BatchConfig batch = Batch;
            // Example: with batching on and a threshold of 10, the tenth queued action wakes the
            // thread; with batching off, every action does. While _failures is above zero, no wake
            // is sent and the backoff wait runs its course.
            if (_failures == 0 && count >= (batch.Enabled ? batch.Threshold : 1))
            {
                _wake.Set();
            }
        }

        /// <summary>
        /// Example: with a retryMin of 1000, a factor of 2 and a retryMax of 60000, the waits after
        /// 1, 2 and 3 failures are 1, 2 and 4 s, and never more than 60 s.
        /// </summary>
        internal static int RetryWait(ConnectionConfig connection, int failures)
        {
            // Expects failures of at least 1; SendLoop calls it only in that case.
            return (int)Math.Min(connection.RetryMax, connection.RetryMin * Math.Pow(connection.RetryFactor, failures - 1));
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_actions, typeof(List<BaseAction>), FileSettings));
        }

        private void SendLoop()
        {
            while (!_disposed)
            {
                // Enqueue and Dispose can end this wait early through _wake.
                _wake.WaitOne(_failures == 0 ? Batch.Sleep : RetryWait(Connection, _failures));
                if (!_disposed && ClientEnabled)
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Sends the oldest actions, at most the batch size of them and the request size in bytes,
        /// but always at least one.
        /// </summary>
        private void Flush()
        {
            List<string> batch = new List<string>();
            int maxBytes = Connection.MaxRequestSizeBytes;
            lock (_actions)
            {
                // Starts at 2 for the brackets and adds 1 for each comma. Example: with a 100-byte
                // limit and 40-byte actions, the totals are 42, 83 and 124, so two actions are
                // sent. A first action over the limit is still sent on its own.
                int bytes = 2;
                foreach (BaseAction action in _actions.Take(Batch.Size))
                {
                    string json = JsonConvert.SerializeObject(action);
                    bytes += Encoding.UTF8.GetByteCount(json) + (batch.Count > 0 ? 1 : 0);
                    if (batch.Count > 0 && bytes > maxBytes)
                    {
                        break;
                    }
                    batch.Add(json);
                }
            }
            if (batch.Count == 0)
            {
                return;
            }

            try
            {
                // Blocks the send thread until the answer arrives; an exception from the request
                // or its timeout lands in the catch below.
                INetworkResponse res = _networkPerformer.PerformRequest(HTTPMethod.POST, GetUri(), "[" + string.Join(",", batch) + "]").Result;
                if (res.StatusCode < 200 || res.StatusCode >= 300)
                {
                    _failures++;
                    // Other non-2xx codes still count as a failure but are not reported to the
                    // error log.
                    if (res.StatusCode >= 400)
                    {
                        InternalLogger.LogError(InternalLogger.ErrorType.NETWORK_ERROR, $"Network HTTP Status Code {res.StatusCode} - sending events: {res.Uri}");
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                _failures++;
                Logger.Error($"Sending events failed: {e.Message}");
                return;
            }
            int left;
            lock (_actions)
            {
                // Removing from the front matches what was sent, because Enqueue only appends and
                // only this thread removes. The first batch.Count entries are therefore the ones
                // sent, even if more arrived in the meantime.
                _actions.RemoveRange(0, batch.Count);
                Save();
                left = _actions.Count;
            }
            _failures = 0;
            DidFinishFlushEvents?.Invoke(this, new FlushEventArgs(left));
        }

        private Uri GetUri()
        {
            return new UriBuilder(_client.GetHost() + "/rte/v1/desktop/events")
            {
                Port = _client.Config.Port,
                Query = "apiKey=" + _client.WriteKey
            }.Uri;
        }

        public void Dispose()
        {
            _disposed = true;
            // The flag is set before waking, so the loop sees it and ends without another flush.
            _wake.Set();
            _networkPerformer.Dispose();
        }
    }
}
