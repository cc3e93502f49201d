/*
 * The engagement manager as Client holds it, disposed with the client.
 */
using System;

namespace JalvaRo.Engagements
{
    internal interface IEngagementManager : IDisposable
    {
        void CheckForEngagements(int size);
    }
}
