/*
 * Names this library and its assembly version. Config.GetDefaultUserAgent reads a fresh instance,
 * so setting these properties doesn't change the User-Agent.
 */
using Newtonsoft.Json;

namespace JalvaRo.Model
{
    public class LibraryInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "JalvaRo";
        /// <summary>
        /// The version of this assembly.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; } = typeof(LibraryInfo).Assembly.GetName().Version.ToString();
    }
}
