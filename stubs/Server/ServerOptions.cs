// Stand-in for the game's backend and its sign-in service: the settings of one run (port, token lifetime, accounts),
// read from the command line and from an accounts file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Server
{
    /// <summary>
    /// Command line:
    ///   --port &lt;n&gt;               port on 127.0.0.1 (default 3000; 0 picks a free one)
    ///   --accounts &lt;file&gt;        accounts file (default: accounts.json next to the program, if there)
    ///   --no-accounts-file       read no accounts file
    ///   --account &lt;email:password&gt; one more account (repeatable)
    ///   --token-lifetime &lt;s&gt;     seconds an idToken stays valid (default 3600)
    ///   --quiet                  log warnings only
    /// Accounts file: {"accounts":[{"email":"...","password":"..."}]}
    /// </summary>
    public sealed class ServerOptions
    {
        public const int DefaultPort = 3000;
        public const int DefaultTokenLifetimeSeconds = 3600;
        public const string DefaultAccountsFileName = "accounts.json";

        public int Port { get; set; } = DefaultPort;
        public int TokenLifetimeSeconds { get; set; } = DefaultTokenLifetimeSeconds;
        public bool Quiet { get; set; }
        public List<KeyValuePair<string, string>> Accounts { get; } = new List<KeyValuePair<string, string>>();

        public static ServerOptions Parse(string[] args)
        {
            var options = new ServerOptions();
            string accountsFile = null;
            bool readAccountsFile = true;
            args ??= Array.Empty<string>();

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                switch (arg)
                {
                    case "--port":
                        options.Port = ParseInt(arg, NextValue(args, ref i));
                        break;
                    case "--token-lifetime":
                        options.TokenLifetimeSeconds = ParseInt(arg, NextValue(args, ref i));
                        break;
                    case "--accounts":
                        accountsFile = NextValue(args, ref i);
                        break;
                    case "--no-accounts-file":
                        readAccountsFile = false;
                        break;
                    case "--account":
                        options.AddAccount(NextValue(args, ref i));
                        break;
                    case "--quiet":
                        options.Quiet = true;
                        break;
                    default:
                        throw new ArgumentException("Unknown argument '" + arg + "'. Known: --port, --accounts, --no-accounts-file, --account, --token-lifetime, --quiet.");
                }
            }

            if (options.Port < 0 || options.Port > 65535)
            {
                throw new ArgumentException("--port must be between 0 and 65535.");
            }
            if (options.TokenLifetimeSeconds <= 0)
            {
                throw new ArgumentException("--token-lifetime must be a positive number of seconds.");
            }

            if (readAccountsFile)
            {
                if (accountsFile != null)
                {
                    options.LoadAccountsFile(accountsFile);
                }
                else
                {
                    string defaultFile = Path.Combine(AppContext.BaseDirectory, DefaultAccountsFileName);
                    if (File.Exists(defaultFile))
                    {
                        options.LoadAccountsFile(defaultFile);
                    }
                }
            }
            return options;
        }

        /// <summary>Adds an account written as "email:password" (the password may itself hold ':').</summary>
        public void AddAccount(string emailColonPassword)
        {
            int colon = emailColonPassword.IndexOf(':');
            if (colon <= 0 || colon == emailColonPassword.Length - 1)
            {
                throw new ArgumentException("An account is written email:password, got '" + emailColonPassword + "'.");
            }
            Accounts.Add(new KeyValuePair<string, string>(emailColonPassword.Substring(0, colon), emailColonPassword.Substring(colon + 1)));
        }

        public void LoadAccountsFile(string path)
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
            if (!document.RootElement.TryGetProperty("accounts", out JsonElement list) || list.ValueKind != JsonValueKind.Array)
            {
                throw new FormatException(path + ": expected {\"accounts\":[{\"email\":...,\"password\":...}]}.");
            }
            foreach (JsonElement entry in list.EnumerateArray())
            {
                string email = entry.TryGetProperty("email", out JsonElement e) ? e.GetString() : null;
                string password = entry.TryGetProperty("password", out JsonElement p) ? p.GetString() : null;
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                {
                    throw new FormatException(path + ": every account needs an email and a password.");
                }
                Accounts.Add(new KeyValuePair<string, string>(email, password));
            }
        }

        private static string NextValue(string[] args, ref int i)
        {
            if (i + 1 >= args.Length)
            {
                throw new ArgumentException(args[i] + " needs a value.");
            }
            i++;
            return args[i];
        }

        private static int ParseInt(string name, string value)
        {
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
            {
                throw new ArgumentException(name + " needs a whole number, got '" + value + "'.");
            }
            return result;
        }
    }
}
