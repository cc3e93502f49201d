using System;

namespace JalvaRo.Network
{
    /// <summary>
    /// Tells after each batch that the service took how many actions are left to send.
    /// </summary>
    internal interface IFlushHandler
    {
        event EventHandler<FlushEventArgs> DidFinishFlushEvents;
    }

    internal class FlushEventArgs : EventArgs
    {
        internal FlushEventArgs(int eventsCount)
        {
            EventsCount = eventsCount;
        }

        public int EventsCount { get; }
    }
}
