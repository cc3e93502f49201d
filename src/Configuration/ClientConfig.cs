/*
 * Holds the client section of the remote configuration: the API key, an enabled flag that is true
 * when omitted, and a refresh interval in seconds, clamped on read to 60 to 3600 with 600 when
 * absent.
 */
using Newtonsoft.Json;
using System;

namespace JalvaRo.Configuration
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class ClientConfig
    {
        [JsonProperty(PropertyName = "apiKey")]
        public string ApiKey { get; set; }
        [JsonProperty(PropertyName = "remoteRefresh")]
        private int? RefreshInternal { get; set; }
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Example: 30 becomes 60, and 7200 becomes 3600.
        /// </summary>
        public int Refresh => Math.Max(RemoteRefreshLB,
                                       Math.Min(RemoteRefreshUB, RefreshInternal ?? RemoteRefreshDefault));
        [JsonConstructor]
        internal ClientConfig() { }
        internal static int RemoteRefreshDefault = 600;
        internal static int RemoteRefreshLB = 60;
        internal static int RemoteRefreshUB = 3600;
    }
}
