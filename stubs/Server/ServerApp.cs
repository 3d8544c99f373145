// Stand-in for the game's backend and its sign-in service: one small local HTTP program on 127.0.0.1 that answers
// the sign-in calls of ManagerLogin and ApiManager (sign-in with password, password reset, token refresh) and the
// backend calls of ApiManager and GameDataSaveLoaderController (save, telemetry, account delete), from what was
// sent to it; nothing is canned. See Program for the command line, SignInEndpoints and BackendEndpoints for the
// routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class ServerApp
    {
        public static WebApplication Build(int port, IEnumerable<Account> accounts)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                // The arguments are ours, not configuration; the content root is the program's folder, not the caller's.
                Args = Array.Empty<string>(),
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton(new ServerState(accounts));

            WebApplication app = builder.Build();
            SignInEndpoints.Map(app);
            BackendEndpoints.Map(app);
            return app;
        }

        /// <summary>
        /// Starts the server in this process on 127.0.0.1:port (0 picks a free port) with only the given accounts
        /// ("email:password"). Dispose stops it.
        /// </summary>
        public static RunningServer Start(int port, params string[] accounts)
        {
            WebApplication app = Build(port, accounts.Select(ParseAccount));
            app.StartAsync().GetAwaiter().GetResult();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new RunningServer(app, address.TrimEnd('/'), app.Services.GetRequiredService<ServerState>());
        }

        /// <summary>An account written as "email:password" (the password may itself hold ':').</summary>
        internal static Account ParseAccount(string emailColonPassword)
        {
            int colon = emailColonPassword.IndexOf(':');
            return new Account(emailColonPassword.Substring(0, colon), emailColonPassword.Substring(colon + 1));
        }
    }
}
