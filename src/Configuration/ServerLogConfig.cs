using Newtonsoft.Json;

namespace JalvaRo.Configuration
{
    /// <summary>
    /// Whether the library's errors are also posted to the service's log.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class ServerLogConfig
    {
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; } = true;

        [JsonConstructor]
        internal ServerLogConfig() { }
    }
}
