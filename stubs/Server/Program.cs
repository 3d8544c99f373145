// Stand-in for the game's backend and its sign-in service: the command-line start
// (dotnet run --project stubs/Server -- [--port 3000] [--accounts file] [--account email:password] [--token-lifetime s]).
using System;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServerOptions options;
            try
            {
                options = ServerOptions.Parse(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is System.IO.IOException || e is System.Text.Json.JsonException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            Console.WriteLine($"Backend and sign-in stand-in on http://127.0.0.1:{options.Port} ({options.Accounts.Count} account(s), tokens last {options.TokenLifetimeSeconds} s)");
            ServerApp.Build(options).Run();
            return 0;
        }
    }
}
