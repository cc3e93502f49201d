/*
 * Internal event that records the start of a session under the action name "sessionInitialized"
 * and carries the new session id. The JSON constructor also restores the desktop context.
 */
using JalvaRo.Configuration;
using Newtonsoft.Json;

namespace JalvaRo.Model
{
    internal class SessionInit : BaseAction
    {
        [JsonIgnore]
        internal override bool IsInternal => true;
        public SessionInit(string visitorId, string newSession) : base("sessionInitialized", visitorId)
        {
            this.SessionId = newSession;
        }

        [JsonConstructor]
        internal SessionInit(string visitorId, string newSession, OSInfo oSInfo, AppInfo appInfo, LibraryInfo libraryInfo, WindowInfo windowInfo) : base("sessionInitialized", visitorId)
        {
            this.SessionId = newSession;
            this.SetContext(oSInfo, appInfo, libraryInfo, windowInfo);
        }

    }
}
