/*
 * Custom event sent under the action name "custom". Its event name and properties are stored in
 * the inherited payload under "customEventName" and "customEventProperties", which is why both
 * properties carry JsonIgnore instead of being JSON fields of their own.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalvaRo.Model
{
    public class Track : BaseAction
    {
        [JsonIgnore]
        public string EventName
        {
            get => GetPayloadProperty<string>("customEventName");
            set => AddPayloadProperty("customEventName", value);
        }

        [JsonIgnore]
        public IDictionary<string, object> Properties
        {
            get => GetPayloadProperty<IDictionary<string, object>>("customEventProperties");
            set => AddPayloadProperty("customEventProperties", value);
        }

        internal Track(string visitorId, string eventName, IDictionary<string, object> properties = null) : base("custom", visitorId)
        {
            this.EventName = eventName;
            // A null properties argument is replaced by an empty dictionary before it is stored.
            this.Properties = properties ?? new Dictionary<string, object>();
        }

        [JsonConstructor]
        internal Track(string visitorId, string eventName, OSInfo oSInfo, AppInfo appInfo, LibraryInfo libraryInfo, WindowInfo windowInfo, IDictionary<string, object> properties = null) : base("custom", visitorId)
        {
            this.EventName = eventName;
            this.Properties = properties ?? new Dictionary<string, object>();
            // Unlike the other constructor, this one also restores the desktop context read from
            // JSON.
            this.SetContext(oSInfo, appInfo, libraryInfo, windowInfo);
        }
    }
}
