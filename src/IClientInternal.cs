using JalvaRo.Configuration;
using JalvaRo.Engagements;
using System.Collections.Generic;

namespace JalvaRo
{
    /// <summary>
    /// What the managers, the queue and the server log need of the client.
    /// </summary>
    internal interface IClientInternal
    {
        Config Config { get; }
        EngagementMonitor EngagementMonitor { get; }
        IConfigurationManager RemoteConfig { get; }
        IDictionary<string, object> GlobalContext { get; }
        string VeltefenID { get; }
        string SessionId { get; }
        string WriteKey { get; }
        bool HasEngagementsHandler();
        void RaiseEngagements(string engagements);
        string GetHost();
    }
}
