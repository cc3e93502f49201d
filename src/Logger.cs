using System.Diagnostics;

namespace JalvaRo
{
    /// <summary>
    /// Writes through <see cref="Trace"/>, so the app chooses where the lines go with its listeners.
    /// </summary>
    internal static class Logger
    {
        internal static void Debug(string message)
        {
            Trace.WriteLine(message, "JalvaRo Debug");
        }

        internal static void Error(string message)
        {
            Trace.WriteLine(message, "JalvaRo Error");
        }
    }
}
