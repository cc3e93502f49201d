/*
 * A response reduced to its status, body text and the requested Uri, which error messages print.
 */
using System;

namespace JalvaRo.Network
{
    internal interface INetworkResponse
    {
        int StatusCode { get; }
        string Response { get; }
        Uri Uri { get; }
    }

    internal class NetworkResponse : INetworkResponse
    {
        public int StatusCode { get; set; }
        public string Response { get; set; }
        public Uri Uri { get; set; }
    }
}
