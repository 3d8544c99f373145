// Stand-in for the game's backend and its sign-in service: a server started in this process (ServerApp.Start);
// Dispose stops it.
using System;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public sealed class RunningServer : IDisposable
    {
        private readonly WebApplication _app;

        internal RunningServer(WebApplication app, string baseUrl, ServerState state)
        {
            _app = app;
            BaseUrl = baseUrl;
            State = state;
        }

        /// <summary>e.g. "http://127.0.0.1:3000".</summary>
        public string BaseUrl { get; }

        /// <summary>Accounts, tokens, saves and received telemetry, for a test to look at or change.</summary>
        public ServerState State { get; }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
