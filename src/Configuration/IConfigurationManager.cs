using System;
using System.Threading.Tasks;

namespace JalvaRo.Configuration
{
    internal interface IConfigurationManager : IDisposable
    {
        /// <summary>
        /// Null until the first fetch succeeds.
        /// </summary>
        RemoteConfiguration Configuration { get; }
        event EventHandler<ConfigurationUpdatedArgs> ConfigurationUpdated;
        Task FetchConfiguration();
    }
}
