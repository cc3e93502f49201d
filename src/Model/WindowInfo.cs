/*
 * The app window's size; sizes left unset are null and are dropped from each action's JSON.
 */
using Newtonsoft.Json;

namespace JalvaRo.Model
{
    /// <summary>
    /// Set by the app.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class WindowInfo
    {
        [JsonProperty(PropertyName = "width")]
        public int? Width { get; set; }
        [JsonProperty(PropertyName = "height")]
        public int? Height { get; set; }
    }
}
