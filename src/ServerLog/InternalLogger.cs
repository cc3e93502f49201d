/*
 * Every error goes to Logger. It is also posted to the service's log endpoint when the client
 * registered by Client's constructor has a fetched configuration whose serverLog section is
 * enabled. The post runs in the background with its own performer, and a failed post is only
 * written locally.
 */
using JalvaRo.Network;
using Newtonsoft.Json;
using System;

namespace JalvaRo.ServerLog
{
    /// <summary>
    /// The library's errors: always to <see cref="Logger"/>, and to the service's log when the
    /// remote serverLog section enables it.
    /// </summary>
    internal static class InternalLogger
    {
        internal enum ErrorType { NETWORK_ERROR }

        internal static IClientInternal Client { get; set; }

        internal static void LogError(ErrorType type, string message)
        {
            Logger.Error($"{type}: {message}");
            IClientInternal client = Client;
            // Any null along the way counts as disabled, while a serverLog section with no enabled
            // key counts as enabled, because ServerLogConfig defaults to true.
            if (client?.RemoteConfig?.Configuration?.ServerLog?.Enabled == true)
            {
                PostError(client, type, message);
            }
        }

        /// <summary>
        /// async void: a failure of the post goes to <see cref="Logger"/> only.
        /// </summary>
        private static async void PostError(IClientInternal client, ErrorType type, string message)
        {
            try
            {
                // Built without a proxy, unlike EventQueue's performer, and disposed after the
                // single post.
                using (INetworkPerformer performer = new NetworkFactory().GetNetworkPerformer(client.Config.Timeout, Config.GetDefaultUserAgent()))
                {
                    UriBuilder uri = new UriBuilder(client.GetHost() + "/rte/v1/desktop/log")
                    {
                        Port = client.Config.Port,
                        Query = "apiKey=" + client.WriteKey
                    };
                    // Example body: {"type":"NETWORK_ERROR","message":"..."}.
                    string body = JsonConvert.SerializeObject(new { type = type.ToString(), message });
                    INetworkResponse res = await performer.PerformRequest(HTTPMethod.POST, uri.Uri, body);
                    if (res.StatusCode >= 400)
                    {
                        // Written with Logger rather than LogError, so a failing post doesn't
                        // start another post.
                        Logger.Error($"Network HTTP Status Code {res.StatusCode} - posting the error log: {res.Uri}");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Posting the error log failed: {e.Message}");
            }
        }
    }
}
