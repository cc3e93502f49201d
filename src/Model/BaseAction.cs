/*
 * The action record that Client stamps with the session id and context, and that EventQueue stores
 * and sends as JSON. Type and VisitorId are fixed at construction; everything else an action
 * carries sits in the string-keyed payload. Null members are left out of the JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalvaRo.Model
{
    /// <summary>
    /// An action sent to the service in a batch; what it carries beyond its context goes in the
    /// payload.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BaseAction
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; }
        [JsonProperty(PropertyName = "visitorId")]
        public string VisitorId { get; }
        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; internal set; }
        /// <summary>
        /// The property is internal, yet its JsonProperty attribute makes Json.NET write it and
        /// read it back as "payload".
        /// </summary>
        [JsonProperty(PropertyName = "payload")]
        internal IDictionary<string, object> Payload { get; private set; } = new Dictionary<string, object>();
        [JsonProperty(PropertyName = "osInfo")]
        public OSInfo OSInfo { get; private set; }
        [JsonProperty(PropertyName = "appInfo")]
        public AppInfo AppInfo { get; private set; }
        [JsonProperty(PropertyName = "libraryInfo")]
        public LibraryInfo LibraryInfo { get; private set; }
        [JsonProperty(PropertyName = "windowInfo")]
        public WindowInfo WindowInfo { get; private set; }

        [JsonIgnore]
        internal virtual bool IsInternal => false;

        /// <summary>
        /// Json.NET uses this constructor when the queue file is read back, filling the get-only
        /// Type and VisitorId from the type and visitorId keys.
        /// </summary>
        [JsonConstructor]
        internal BaseAction(string type, string visitorId)
        {
            this.Type = type;
            this.VisitorId = visitorId;
        }

        internal void SetContext(OSInfo osInfo, AppInfo appInfo, LibraryInfo libraryInfo, WindowInfo windowInfo)
        {
            this.OSInfo = osInfo;
            this.AppInfo = appInfo;
            this.LibraryInfo = libraryInfo;
            this.WindowInfo = windowInfo;
        }

        /// <summary>
        /// The default of T when the key is absent or holds another type.
        /// </summary>
        internal T GetPayloadProperty<T>(string key)
        {
            // Example: with "user" holding a User, asking for a string gives null, and an absent
            // key also gives null.
            return Payload.TryGetValue(key, out object value) && value is T typed ? typed : default(T);
        }

        internal void AddPayloadProperty(string key, object value)
        {
            // Replaces any value already under the key.
            Payload[key] = value;
        }
    }
}
