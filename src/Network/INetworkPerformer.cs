/*
 * EventQueue and InternalLogger get performers from the factory and dispose them once replaced or
 * done.
 */
using System;
using System.Threading.Tasks;

namespace JalvaRo.Network
{
    internal interface INetworkPerformer : IDisposable
    {
        Task<INetworkResponse> PerformRequest(HTTPMethod method, Uri uri, string body = null);
    }

    internal interface INetworkPerformerFactory
    {
        INetworkPerformer GetNetworkPerformer(TimeSpan timeout, string userAgent, string proxy = null);
    }
}
