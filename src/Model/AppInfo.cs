/*
 * The app's description of itself, set on Config.DesktopContext and sent with each action under
 * appInfo; unset strings are left out of the JSON.
 */
using Newtonsoft.Json;

namespace JalvaRo.Model
{
    public enum AppType { Unknown, WinForms, WPF, Console }

    /// <summary>
    /// Set by the app.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AppInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        /// <summary>
        /// Json.NET writes the enum as its number, so Console is written as 3.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public AppType Type { get; set; }
        [JsonProperty(PropertyName = "framework")]
        public string Framework { get; set; }
        [JsonProperty(PropertyName = "configuration")]
        public string Configuration { get; set; }
    }
}
