namespace JalvaRo.ServerLog
{
    /// <summary>
    /// The library's errors.
    /// </summary>
    internal static class InternalLogger
    {
        internal enum ErrorType { NETWORK_ERROR }

        internal static IClientInternal Client { get; set; }

        internal static void LogError(ErrorType type, string message)
        {
            Logger.Error($"{type}: {message}");
        }
    }
}
