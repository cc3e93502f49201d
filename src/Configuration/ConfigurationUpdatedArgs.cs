using JalvaRo.Configuration;
using System;

namespace JalvaRo.Configuration
{
    /// <summary>
    /// Class used for the callback of a change in the configuration.
    /// It contains the new and the old <see cref="RemoteConfiguration"/>.
    /// </summary>
    internal class ConfigurationUpdatedArgs : System.EventArgs
    {
        /// <summary>
        /// The old configuration is null after the first successful fetch.
        /// </summary>
        public ConfigurationUpdatedArgs(RemoteConfiguration configuration, RemoteConfiguration oldConfiguration)
        {
            NewConfiguration = configuration;
            OldConfiguration = oldConfiguration;
        }
        /// <summary>
        /// Gets the new remote configuration.
        /// </summary>
        public RemoteConfiguration NewConfiguration { get; }
        /// <summary>
        /// Gets the old remote configuration.
        /// </summary>
        public RemoteConfiguration OldConfiguration { get; }
    }
}
