/*
 * Decides when to ask the server for engagements and passes any result to the client. A check
 * starts when a flush leaves fewer than two queued events. It must pass the local flags, the
 * remote engagement section, a backlog threshold and a busy flag, then it sleeps briefly and sends
 * a GET whose body goes to RaiseEngagements. Three engagement monitor callbacks and a display
 * timer keep the busy flag in step with the screen, so no request is made while an engagement is
 * shown.
 */
using JalvaRo.Configuration;
using JalvaRo.Model;
using JalvaRo.Network;
using JalvaRo.ServerLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaRo.Engagements
{
    internal class EngagementManager : IEngagementManager
    {
        /// <summary>
        /// Sent as the user agent on engagement requests, unlike the default agent used by the
        /// configuration fetch.
        /// </summary>
        private const string USER_AGENT = "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_14_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/76.0.3809.100 Safari/537.36";
        private const int SECONDS_TO_DISPLAY = 5;
        internal readonly IClientInternal _client;
        internal readonly INetworkPerformer _networkPerformer;
        /// <summary>
        /// _engagementShown blocks new requests, and _engagementRendered records whether the shown
        /// engagement confirmed rendering. _engagementCount numbers each received engagement so
        /// that stale timers can be told apart.
        /// </summary>
        private bool _engagementShown = false;
        private bool _engagementRendered = false;
        private int _engagementCount = 0;
        internal EngagementManager(IClientInternal client, INetworkPerformerFactory networkFactory, IFlushHandler flushHandler = null)
        {
            _client = client;
            // A null factory falls back to a new NetworkFactory. The performer lives until
            // Dispose.
            _networkPerformer = (networkFactory ?? new NetworkFactory()).GetNetworkPerformer(_client.Config.Timeout, USER_AGENT);
            if (flushHandler != null)
            {
                flushHandler.DidFinishFlushEvents += (s, eventArgs) =>
                {
                    Logger.Debug($"Number of events on queue after flush: {eventArgs.EventsCount}");
                    // Example: a flush that leaves 1 event triggers a check with size 1, and one
                    // that leaves 3 triggers none. Since the threshold floor is 1, sizes coming
                    // from this path always pass the threshold test.
                    if (eventArgs.EventsCount < 2)
                    {
                        CheckForEngagements(eventArgs.EventsCount);
                    }
                };
            }

            // Receiving an engagement marks it shown but not yet rendered and starts the display
            // timer. Without a later render report, the timer clears the busy flag.
            _client.EngagementMonitor.OnEngagementRecieved += () =>
            {
                Logger.Debug("Engagement received. waiting for rendering");
                _engagementShown = true;
                _engagementRendered = false;
                StartDisplayTimer();
            };

            _client.EngagementMonitor.OnEngagementShown += () =>
            {
                Logger.Debug("Engagement rendered");
                _engagementRendered = true;
            };

            // Closing clears the busy flag so the next check can request again. The rendered flag
            // is left as it is until the next receipt resets it.
            _client.EngagementMonitor.OnEngagementClosed += () =>
            {
                Logger.Debug("Engagement dimissed. ready for other engagements");
                _engagementShown = false;
            };

        }

        /// <summary>
        /// If the engagement has not reported being rendered within SECONDS_TO_DISPLAY (5 s), the
        /// flag is cleared so later checks are not blocked forever. A timer left from an earlier
        /// engagement does nothing.
        /// </summary>
        private void StartDisplayTimer()
        {
            // Example: engagements 1 and 2 arrive two seconds apart. Timer 1 fires holding 1 while
            // the count is 2, so it leaves the flags alone.
            int engagement = ++_engagementCount;
            Task.Delay(TimeSpan.FromSeconds(SECONDS_TO_DISPLAY))
                .ContinueWith(t =>
                {
                    if (!_engagementRendered && engagement == _engagementCount)
                    {
                        Logger.Debug("Engagement failed to rendered. aborting it");
                        _engagementShown = false;
                    }
                });

        }

        /// <summary>
        /// Callers cannot await this async void method, so every failure, including network errors,
        /// is caught and logged below. Everything before the first await, including the sleep, runs
        /// on the caller's thread.
        /// </summary>
        public async void CheckForEngagements(int size)
        {
            try {
                Logger.Debug($"Checking for engagments:\n"
                    + $"enabled: {_client?.Config.Enabled}\n"
                    + $"eng enabled: {_client?.Config.EngagementsEnabled}\n"
                    + $"eng handler: {_client?.HasEngagementsHandler()}");
                if (
                        _client != null
                        && _client.Config.Enabled
                        && _client.Config.EngagementsEnabled
                        && _client.HasEngagementsHandler()
                   )
                {

                    Logger.Debug($"Checking for engagements:\n"
                        + $"Remote eng enabled: {_client?.RemoteConfig?.Configuration?.Engagement?.Enabled}\n"
                        + $"threshold: {_client?.RemoteConfig?.Configuration?.Engagement?.BacklogThreshold ?? EngagementConfig.BacklogThresholdDefault}");


                    // The remote engagement section must exist with Enabled true, so nothing is
                    // requested before a configuration with that section has been fetched.
                    // Example: size 4 against the default threshold 5 passes, while size 6 does
                    // not.
                    if (_client?.RemoteConfig?.Configuration?.Engagement?.Enabled == true
                        && size <= (_client?.RemoteConfig?.Configuration?.Engagement?.BacklogThreshold ?? EngagementConfig.BacklogThresholdDefault))
                    {
                        Logger.Debug($"Checking for engagements:\n"
                            + $"other eng is sho is shown: {_engagementShown}");


                        if (!_engagementShown)
                        {
                            // Blocks the current thread for the remote sleep, or 500 ms when no
                            // section is known. Example: a configured value of 3 is clamped to 10
                            // ms.
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(_client?.RemoteConfig?.Configuration?.Engagement?.SleepMilliSec ?? EngagementConfig.SleepDefault));
                            Logger.Debug("Requesting for engagements");
                            INetworkResponse res = await _networkPerformer?.PerformRequest(HTTPMethod.GET, GetUri());

                            // A 200 response means engagements are available, and the raw body is
                            // passed on. 4xx and 5xx responses are logged, and other statuses are
                            // ignored.
                            if (res.StatusCode == 200)
                            {
                                Logger.Debug("There are engagements for display");
                                _client?.RaiseEngagements(res.Response);
                            }
                            else if (res.StatusCode >= 400)
                            {
                                Logger.Debug($"HTTP status for fetching engagements: { res.StatusCode }");
                                InternalLogger.LogError(InternalLogger.ErrorType.NETWORK_ERROR, $"Network HTTP Status Code {res.StatusCode} - fetching engagement: {res.Uri}");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Check engagements failed Error: {e.Message}");
            }
        }

        /// <summary>
        /// See Engagements' API documentation
        /// </summary>
        private Uri GetUri()
        {
            UriBuilder uri = new UriBuilder(_client.GetHost() + "/rte/v1/desktop/engagements/fetch")
            {
                Port = _client.Config.Port
            };

            // The global context is sent as a single JSON string parameter, and only when it has
            // entries. DateTime values in it are formatted with the given pattern.
            IDictionary<string, object> context = _client.GlobalContext;
            string globalContext = null;
            if (context.Count > 0)
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ"
                };
                globalContext = JsonConvert.SerializeObject(context, settings);
            }

            // The first six parameters are always present and are sent empty when their source is
            // null. The rest are appended by AddQueryParam only when they carry a value. Every
            // string value is percent-escaped.
            uri.Query = string.Concat(
                            "ai=", Uri.EscapeDataString(_client.VeltefenID ?? string.Empty),
                            "&s=", Uri.EscapeDataString(_client.SessionId ?? string.Empty),
                            "&p=", Uri.EscapeDataString(_client.WriteKey ?? string.Empty),
                            "&pl=", Uri.EscapeDataString(_client.Config?.DesktopContext?.OSInfo?.Platform ?? string.Empty),
                            "&pv=", Uri.EscapeDataString(_client.Config?.DesktopContext?.OSInfo?.Version ?? string.Empty),
                            "&sdk=", Uri.EscapeDataString(_client.Config?.DesktopContext?.LibraryInfo?.Version ?? string.Empty),
                            AddQueryParam("ain", _client.Config?.DesktopContext?.AppInfo?.Name),
                            AddQueryParam("aiv", _client.Config?.DesktopContext?.AppInfo?.Version),
                            AddQueryParam("ait", _client.Config?.DesktopContext?.AppInfo?.Type.ToString()),
                            AddQueryParam("aif", _client.Config?.DesktopContext?.AppInfo?.Framework),
                            AddQueryParam("aic", _client.Config?.DesktopContext?.AppInfo?.Configuration),
                            AddQueryParam("oip", _client.Config?.DesktopContext?.OSInfo?.Platform),
                            AddQueryParam("oiv", _client.Config?.DesktopContext?.OSInfo?.Version),
                            AddQueryParam("oisp", _client.Config?.DesktopContext?.OSInfo?.ServicePack),
                            AddQueryParam("oipc", _client.Config?.DesktopContext?.OSInfo?.Processors),
                            AddQueryParam("oib", _client.Config?.DesktopContext?.OSInfo?.Bit64),
                            AddQueryParam("lin", _client.Config?.DesktopContext?.LibraryInfo?.Name),
                            AddQueryParam("liv", _client.Config?.DesktopContext?.LibraryInfo?.Version),
                            AddQueryParam("gcx", globalContext)
                        );
            return uri.Uri;
        }

        public void Dispose()
        {
            _networkPerformer?.Dispose();
        }

        /// <summary>
        /// Example: key "x" with true yields "&amp;x=True", because bool formats with a capital
        /// letter. Null yields an empty string.
        /// </summary>
        private string AddQueryParam(string key, bool? value)
        {
            return value.HasValue ? $"&{key}={ value }" : string.Empty;
        }
        /// <summary>
        /// Example: key "x" with 8 yields "&amp;x=8", and null yields an empty string.
        /// </summary>
        private string AddQueryParam(string key, int? value)
        {
            return value.HasValue ? $"&{key}={ value }" : string.Empty;
        }
        /// <summary>
        /// Null and empty strings are both dropped, unlike the fixed parameters, which are sent
        /// empty. Example: "a b" is sent as "a%20b".
        /// </summary>
        private string AddQueryParam(string key, string value)
        {
            return !String.IsNullOrEmpty(value) ? $"&{key}={ Uri.EscapeDataString(value) }" : string.Empty;
        }
    }
}
