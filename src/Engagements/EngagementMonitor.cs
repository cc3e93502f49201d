using System;

namespace JalvaRo.Engagements
{
    /// <summary>
    /// Follows the engagement on screen: the app's view calls <see cref="EngagementShown"/> when it
    /// has drawn one and <see cref="EngagementClosed"/> when it is dismissed.
    /// </summary>
    public class EngagementMonitor
    {
        internal event Action OnEngagementRecieved;
        internal event Action OnEngagementShown;
        internal event Action OnEngagementClosed;

        internal void EngagementReceived()
        {
            OnEngagementRecieved?.Invoke();
        }

        public void EngagementShown()
        {
            OnEngagementShown?.Invoke();
        }

        public void EngagementClosed()
        {
            OnEngagementClosed?.Invoke();
        }
    }
}
