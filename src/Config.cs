using JalvaRo.Model;
using System;

namespace JalvaRo
{
    /// <summary>
    /// The caller's settings for a <see cref="Client"/>.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Scheme and host of the service, e.g. "http://127.0.0.1"; the port is set apart.
        /// </summary>
        public string Host { get; set; }
        public int Port { get; set; } = 443;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        public bool Enabled { get; set; } = true;
        public bool EngagementsEnabled { get; set; } = true;
        public DesktopContext DesktopContext { get; set; } = new DesktopContext();

        /// <summary>
        /// "JalvaRo/&lt;library version&gt; (&lt;platform&gt; &lt;OS version&gt;)".
        /// </summary>
        public static string GetDefaultUserAgent()
        {
            OSInfo os = new OSInfo();
            LibraryInfo library = new LibraryInfo();
            return $"{library.Name}/{library.Version} ({os.Platform} {os.Version})";
        }
    }
}
