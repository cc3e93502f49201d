/*
 * Holds the connection settings from the remote configuration: an optional proxy override, retry
 * timing and a request size cap. Each number is a nullable private value read from JSON. A getter
 * substitutes a default when it is missing and clamps it into fixed bounds on every read.
 */
using Newtonsoft.Json;
using System;

namespace JalvaRo.Configuration
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class ConnectionConfig
    {
        [JsonProperty(PropertyName = "proxyOverride")]
        public string Proxy { get; set; }

        [JsonProperty(PropertyName = "retryMin")]
        private int? RetryMinInternal { get; set; }
        [JsonProperty(PropertyName = "retryMax")]
        private int? RetryMaxInternal { get; set; }
        [JsonProperty(PropertyName = "retryFactor")]
        private byte? RetryFactorInternal { get; set; }
        [JsonProperty(PropertyName = "maxRequestSizeBytes")]
        private int? MaxRequestSizeBytesInternal { get; set; }

        public int RetryMin => Math.Max(RetryMinLB,
                                        Math.Min(RetryMinUB, RetryMinInternal ?? RetryMinDefault));
        /// <summary>
        /// Example: a retryMax of 10000 is raised to the floor of 60000, and a missing value gives
        /// 1800000.
        /// </summary>
        public int RetryMax => Math.Max(RetryMaxLB,
                                        Math.Min(RetryMaxUB, RetryMaxInternal ?? RetryMaxDefault));
        /// <summary>
        /// The value is clamped to 2 to 16 before the cast, so converting it to byte cannot wrap.
        /// </summary>
        public byte RetryFactor => (byte)Math.Max(RetryFactorLB,
                                                  Math.Min(RetryFactorUB, RetryFactorInternal ?? RetryFactorDefault));
        /// <summary>
        /// The bounds run from 1024 to 10485760 bytes, with 1000000 when the value is absent.
        /// </summary>
        public int MaxRequestSizeBytes => Math.Max(MaxRequestSizeBytesLB,
                                                   Math.Min(MaxRequestSizeBytesUB, MaxRequestSizeBytesInternal ?? MaxRequestSizeBytesDefault));

        [JsonConstructor]
        internal ConnectionConfig() { }
        internal static int RetryMinDefault = 1000;
        internal static int RetryMaxDefault = 1800000;
        internal static int RetryFactorDefault = 2;
        internal static int MaxRequestSizeBytesDefault = 1000000;
        internal static int RetryMinLB = 100;
        internal static int RetryMinUB = 10000;
        internal static int RetryMaxLB = 60000;
        internal static int RetryMaxUB = 3600000;
        internal static int RetryFactorLB = 2;
        internal static int RetryFactorUB = 16;
        internal static int MaxRequestSizeBytesLB = 1024;
        internal static int MaxRequestSizeBytesUB = 10485760;
    }
}
