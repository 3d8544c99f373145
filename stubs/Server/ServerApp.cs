// Stand-in for the game's backend and its sign-in service: one small local HTTP program on 127.0.0.1 that answers
// the sign-in calls of ManagerLogin and ApiManager (sign-in with password, password reset, token refresh) and the
// backend calls of ApiManager and GameDataSaveLoaderController (save, telemetry, account delete), from what was
// sent to it; nothing is canned. See ServerOptions for the command line, SignInEndpoints and BackendEndpoints for
// the routes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class ServerApp
    {
        /// <summary>Builds the server from command-line arguments (see ServerOptions); run it with Run/StartAsync.</summary>
        public static WebApplication Build(string[] args)
        {
            return Build(ServerOptions.Parse(args));
        }

        public static WebApplication Build(ServerOptions options)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                // The arguments are ours, not configuration; the content root is the program's folder, not the caller's.
                Args = Array.Empty<string>(),
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, options.Port));
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(console =>
            {
                console.SingleLine = true;
                console.TimestampFormat = "HH:mm:ss ";
            });
            builder.Logging.SetMinimumLevel(options.Quiet ? LogLevel.Warning : LogLevel.Information);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(new ServerState(options.TokenLifetimeSeconds, options.Accounts));

            WebApplication app = builder.Build();
            ILogger logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Server");
            app.Use(async (context, next) =>
            {
                var watch = Stopwatch.StartNew();
                await next(context);
                logger.LogInformation("{Method} {Path}{Query} -> {Status} ({Ms} ms)", context.Request.Method,
                    context.Request.Path, context.Request.QueryString, context.Response.StatusCode, watch.ElapsedMilliseconds);
            });
            SignInEndpoints.Map(app);
            BackendEndpoints.Map(app);
            app.MapFallback((HttpContext context) =>
                JsonAnswers.BackendError(StatusCodes.Status404NotFound, "No route for " + context.Request.Method + " " + context.Request.Path));
            return app;
        }

        /// <summary>Builds and starts the server in this process (same arguments as the command line).</summary>
        public static RunningServer Start(string[] args)
        {
            return Start(ServerOptions.Parse(args));
        }

        /// <summary>
        /// Starts the server in this process on 127.0.0.1:port (0 picks a free port) with only the given accounts
        /// ("email:password"), no accounts file, warnings-only logging. Dispose stops it.
        /// </summary>
        public static RunningServer Start(int port, params string[] accounts)
        {
            var options = new ServerOptions { Port = port, Quiet = true };
            foreach (string account in accounts)
            {
                options.AddAccount(account);
            }
            return Start(options);
        }

        public static RunningServer Start(ServerOptions options)
        {
            WebApplication app = Build(options);
            app.StartAsync().GetAwaiter().GetResult();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()
                             ?? "http://127.0.0.1:" + options.Port;
            return new RunningServer(app, address.TrimEnd('/'), app.Services.GetRequiredService<ServerState>());
        }
    }
}
