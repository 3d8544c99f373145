// Stand-in for the game's backend and its sign-in service: the command-line start on http://127.0.0.1:3000
// (dotnet run --project stubs/Server -- [--account email:password]...). The accounts are those of accounts.json
// next to the program ({"accounts":[{"email":"...","password":"..."}]}) and those given with --account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Server
{
    public static class Program
    {
        private const int Port = 3000;

        public static int Main(string[] args)
        {
            var accounts = new List<Account>();
            string accountsFile = Path.Combine(AppContext.BaseDirectory, "accounts.json");
            if (File.Exists(accountsFile))
            {
                using JsonDocument document = JsonDocument.Parse(File.ReadAllText(accountsFile));
                foreach (JsonElement entry in document.RootElement.GetProperty("accounts").EnumerateArray())
                {
                    accounts.Add(new Account(entry.GetProperty("email").GetString(), entry.GetProperty("password").GetString()));
                }
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != "--account" || i + 1 == args.Length || !args[i + 1].Contains(':'))
                {
                    Console.Error.WriteLine("Usage: Server [--account email:password]...");
                    return 2;
                }
                accounts.Add(ServerApp.ParseAccount(args[++i]));
            }
            Console.WriteLine($"Backend and sign-in stand-in on http://127.0.0.1:{Port} ({accounts.Count} account(s))");
            ServerApp.Build(Port, accounts).Run();
            return 0;
        }
    }
}
