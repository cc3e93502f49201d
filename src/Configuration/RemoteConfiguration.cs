/*
 * Root of the server's configuration JSON, with one object per section. Any section missing from
 * the response stays null, so readers reach sections through null-conditional chains and fall back
 * to each class's defaults.
 */
using Newtonsoft.Json;

namespace JalvaRo.Configuration
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class RemoteConfiguration
    {
        [JsonProperty(PropertyName = "connection")]
        public ConnectionConfig Connection { get; set; }
        [JsonProperty(PropertyName = "client")]
        public ClientConfig Client { get; set; }
        [JsonProperty(PropertyName = "engagement")]
        public EngagementConfig Engagement { get; set; }
        [JsonProperty(PropertyName = "batch")]
        public BatchConfig Batch { get; set; }
        [JsonProperty(PropertyName = "serverLog")]
        public ServerLogConfig ServerLog { get; set; }

        [JsonConstructor]
        internal RemoteConfiguration() { }
    }
}
