/*
 * Keeps the remote configuration current by polling the server on a background thread.
 * FetchConfiguration replaces any earlier cycle with a new thread. Until its token is cancelled,
 * that thread fetches while the client is enabled and then sleeps for the number of seconds
 * GetRefreshWait returns. A 200 response replaces Configuration and raises ConfigurationUpdated
 * with the new and previous objects. Until a configuration with a client section arrives, waits
 * grow geometrically up to 600 seconds; after that the server's clamped refresh value is used.
 */
using JalvaRo.Network;
using JalvaRo.ServerLog;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalvaRo.Configuration
{
    internal class ConfigurationManager : IConfigurationManager
    {
        public RemoteConfiguration Configuration { get; internal set; }
        public event EventHandler<ConfigurationUpdatedArgs> ConfigurationUpdated;
        private readonly INetworkPerformer _networkClient;
        /// <summary>
        /// Backoff state, reset by each FetchConfiguration call and used only while no client
        /// refresh value is known.
        /// </summary>
        private int _currentRefreshRate = _initialRefreshRate;
        private int _refreshAttempt = 1;
        private IClientInternal Client { get; }

        /// <summary>
        /// Token source of the running cycle. Cancelling it makes that thread leave its loop at the
        /// next check, after any sleep already in progress.
        /// </summary>
        private CancellationTokenSource _continue;
        private Thread _thread;
        private const int _refreshFactor = 2;
        private const int _initialRefreshRate = 5;

        public ConfigurationManager(IClientInternal client, INetworkPerformerFactory networkFactory)
        {
            this.Client = client;
            // One network performer, built with the client's timeout and the default user agent,
            // serves every fetch until Dispose.
            this._networkClient = networkFactory
                                    .GetNetworkPerformer(client.Config.Timeout,
                                                          Config.GetDefaultUserAgent());
        }

        /// <summary>
        /// This will start a cycle to fetch from the server the client configuration.
        /// </summary>
        public async Task FetchConfiguration()
        {
            if (_thread != null)
            {
                // The old thread is not joined. It exits once it next sees its cancelled token,
                // which happens after its current sleep.
                _continue?.Cancel();
                _continue = null;
                _thread = null;
            }

            _refreshAttempt = 1;
            _currentRefreshRate = _initialRefreshRate;
            _continue = new CancellationTokenSource();
            // A background thread does not keep the process alive. The token is passed as the
            // start argument and pattern-matched in StartFetchCycle.
            _thread = new Thread(StartFetchCycle)
            {
                IsBackground = true
            };
            _thread.Start(_continue.Token);
        }

        private void StartFetchCycle(object token)
        {
            if (token is CancellationToken ctoken)
            {
                // The fetch comes before the sleep, so the first request goes out as soon as the
                // thread starts.
                while (!ctoken.IsCancellationRequested)
                {
                    // The client's enabled flag is checked on each pass. Disabling it only skips
                    // fetches; the loop and its sleeps keep running.
                    if (this.Client.Config.Enabled)
                    {
                        PerformConfigurationFetching();
                    }
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(GetRefreshWait()));
                }
            }
        }

        private int GetRefreshWait()
        {
            // Once a fetched configuration has a client section, its Refresh value (clamped 60 to
            // 3600) is returned and the backoff state is left untouched.
            var refreshRate = Configuration?.Client?.Refresh;
            if (refreshRate == null)
            {
                // Trace from rate 5 and attempt 1: 5*2 = 10, then 10*4 = 40, then 40*8 = 320, then
                // 320*16 = 5120. That last step returns 600, resets the rate to 600 and steps
                // attempt back to 4, so every later wait stays at 600 seconds.
                _currentRefreshRate = (int)(_currentRefreshRate * Math.Pow(_refreshFactor, _refreshAttempt++));
                refreshRate = Math.Min(_currentRefreshRate, ClientConfig.RemoteRefreshDefault);
                if (_currentRefreshRate > ClientConfig.RemoteRefreshDefault)
                {
                    _currentRefreshRate = ClientConfig.RemoteRefreshDefault;
                    _refreshAttempt--;
                }
            }
            return refreshRate ?? ClientConfig.RemoteRefreshDefault;
        }

        private void PerformConfigurationFetching()
        {
            try
            {
                // .Result blocks this background thread until the request completes. Any
                // exception, including one thrown while deserializing, is caught below and the
                // loop carries on.
                var response = this._networkClient.PerformRequest(HTTPMethod.GET, this.GetUri()).Result;
                // Only a 200 response updates the configuration. 4xx and 5xx responses are logged,
                // and any other status is ignored.
                if (response.StatusCode == 200)
                {
                    // The previous value is kept for subscribers to compare against; it is null on
                    // the first successful fetch.
                    RemoteConfiguration oldConfig = this.Configuration;
                    this.Configuration = JsonConvert.DeserializeObject<RemoteConfiguration>(response.Response);
                    Logger.Debug($"Fetched new configuration from server {JsonConvert.SerializeObject(this.Configuration)}");
                    Logger.Debug($"ConnectionConfig: {JsonConvert.SerializeObject(this.Configuration.Connection)}");
                    Logger.Debug($"ClientConfig: {JsonConvert.SerializeObject(this.Configuration.Client)}");
                    Logger.Debug($"EngagementConfig: {JsonConvert.SerializeObject(this.Configuration.Engagement)}");
                    Logger.Debug($"BatchConfig: {JsonConvert.SerializeObject(this.Configuration.Batch)}");
                    ConfigurationUpdated?.Invoke(this, new ConfigurationUpdatedArgs(Configuration, oldConfig));
                }
                else if (response.StatusCode >= 400)
                {
                    InternalLogger.LogError(InternalLogger.ErrorType.NETWORK_ERROR, $"Network HTTP Status Code {response.StatusCode} - fetching configuration: {response.Uri}");
                }
            }
            catch (Exception e)
            {
                Logger.Debug($"Exception in configuration fetch request: {e.Message}");
            }
        }

        private Uri GetUri()
        {
            // The endpoint is the client's host plus the config path, on the configured port. The
            // query carries the write key, the platform, the OS version and the SDK version, and
            // missing context parts interpolate as empty strings.
            UriBuilder uri = new UriBuilder(this.Client.GetHost() + "/rte/v1/desktop/config")
            {
                Port = this.Client.Config.Port
            };

            uri.Query = $"apiKey={this.Client.WriteKey}"
                        + $"&p={this.Client.Config?.DesktopContext?.OSInfo?.Platform}"
                        + $"&pv={this.Client.Config?.DesktopContext?.OSInfo?.Version}"
                        + $"&sdk={this.Client.Config?.DesktopContext?.LibraryInfo?.Version}";
            return uri.Uri;
        }

        public void Dispose()
        {
            // Cancelling stops the cycle at its next check, while the network performer is
            // disposed at once.
            _continue?.Cancel();
            _networkClient?.Dispose();
        }
    }
}
