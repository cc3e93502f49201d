/*
 * Describes the running machine from Environment at construction. Client sends it with every
 * action, and Config.GetDefaultUserAgent takes Platform and Version from a fresh instance.
 */
using Newtonsoft.Json;
using System;

namespace JalvaRo.Model
{
    /// <summary>
    /// Read from the running machine when created.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OSInfo
    {
        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; } = Environment.OSVersion.Platform.ToString();
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; } = Environment.OSVersion.Version.ToString();
        [JsonProperty(PropertyName = "servicePack")]
        public string ServicePack { get; set; } = Environment.OSVersion.ServicePack;
        [JsonProperty(PropertyName = "processors")]
        public int Processors { get; set; } = Environment.ProcessorCount;
        /// <summary>
        /// Whether the operating system is 64-bit, regardless of the process.
        /// </summary>
        [JsonProperty(PropertyName = "bit64")]
        public bool Bit64 { get; set; } = Environment.Is64BitOperatingSystem;
    }
}
