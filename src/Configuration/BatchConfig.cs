/*
 * Holds the batch settings from the remote configuration. Each number is kept as a nullable
 * private value read from JSON, and a public getter returns it with a default and a fixed range
 * applied on every read.
 */
using Newtonsoft.Json;
using System;

namespace JalvaRo.Configuration
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class BatchConfig
    {
        [JsonProperty(PropertyName = "size")]
        private int? SizeInternal { get; set; }
        [JsonProperty(PropertyName = "sleep")]
        private int? SleepInternal { get; set; }
        [JsonProperty(PropertyName = "threshold")]
        private int? ThresholdInternal { get; set; }
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Example: a size of 20000 gives Min(5000, 20000) = 5000, a size of 3 gives Max(10, 3) =
        /// 10, and a missing size gives the default 1000.
        /// </summary>
        public int Size => Math.Max(SizeLB,
                                    Math.Min(SizeUB, SizeInternal ?? SizeDefault));
        public int Sleep => Math.Max(SleepLB,
                                    Math.Min(SleepUB, SleepInternal ?? SleepDefault));
        public int Threshold => Math.Max(ThresholdLB,
                                         Math.Min(ThresholdUB, ThresholdInternal ?? ThresholdDefault));
        [JsonConstructor]
        internal BatchConfig() { }
        /// <summary>
        /// These statics are shared by every instance and read on each property access, so changing
        /// one changes all batch configs at once.
        /// </summary>
        internal static int SizeDefault = 1000;
        internal static int SleepDefault = 3000;
        internal static int ThresholdDefault = 20;
        internal static int SizeLB = 10;
        internal static int SizeUB = 5000;
        internal static int SleepLB = 1000;
        internal static int SleepUB = 300000;
        internal static int ThresholdLB = 10;
        internal static int ThresholdUB = 100;
    }
}
