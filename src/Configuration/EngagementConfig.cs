/*
 * Holds the engagement section of the remote configuration: an enabled flag that is true when
 * omitted, a web SDK URL, and two clamped numbers that EngagementManager reads before requesting
 * engagements.
 */
using Newtonsoft.Json;
using System;

namespace JalvaRo.Configuration
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class EngagementConfig
    {
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; } = true;
        [JsonProperty(PropertyName = "webSdkUrl")]
        public string WebSdkUrl { get; set; }
        [JsonProperty(PropertyName = "sleep")]
        private int? SleepInternal { get; set; }
        [JsonProperty(PropertyName = "backlogThreshold")]
        private int? BacklogThresholdInternal { get; set; }

        /// <summary>
        /// Milliseconds to sleep before an engagement request. Example: 20000 becomes 5000, 3
        /// becomes 10, and a missing value gives 500.
        /// </summary>
        public int SleepMilliSec => Math.Max(SleepLB,
                                             Math.Min(SleepUB, SleepInternal ?? SleepDefault));

        /// <summary>
        /// The largest queue size at which a check may request engagements, kept within 1 to 100
        /// and 5 by default.
        /// </summary>
        public int BacklogThreshold => Math.Max(BacklogThresholdLB,
                                                Math.Min(BacklogThresholdUB, BacklogThresholdInternal ?? BacklogThresholdDefault));

        [JsonConstructor]
        internal EngagementConfig() { }
        internal static int SleepDefault = 500;
        internal static int BacklogThresholdDefault = 5;
        internal static int SleepLB = 10;
        internal static int SleepUB = 5000;
        internal static int BacklogThresholdLB = 1;
        internal static int BacklogThresholdUB = 100;
    }
}
