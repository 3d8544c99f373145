// Stand-in for the game's backend and its sign-in service: what the service knows (accounts, issued tokens, saves
// per user, requests received), in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Server
{
    /// <summary>Thread-safe: every member takes one lock. Accounts, tokens and saves are keyed by the lower-case email.</summary>
    public sealed class ServerState
    {
        /// <summary>Seconds an idToken stays valid.</summary>
        private const int TokenLifetimeSeconds = 3600;

        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accountsByKey = new Dictionary<string, Account>();
        private readonly Dictionary<string, Session> _sessionsByIdToken = new Dictionary<string, Session>();
        private readonly Dictionary<string, string> _keyByRefreshToken = new Dictionary<string, string>();
        private readonly Dictionary<string, JsonObject> _saveByKey = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, List<JsonObject>> _receivedByKind = new Dictionary<string, List<JsonObject>>();

        public ServerState(IEnumerable<Account> accounts)
        {
            foreach (Account account in accounts)
            {
                _accountsByKey[Key(account.Email)] = account;
            }
        }

        /// <summary>Clock of token expiry; a test may replace it.</summary>
        public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

        public bool HasAccount(string email)
        {
            lock (_lock)
            {
                return _accountsByKey.ContainsKey(Key(email));
            }
        }

        /// <summary>Null when the email is unknown; the account otherwise (the caller compares the password).</summary>
        public Account FindAccount(string email)
        {
            lock (_lock)
            {
                return _accountsByKey.TryGetValue(Key(email), out Account account) ? account : null;
            }
        }

        /// <summary>Issues a new idToken (valid for TokenLifetimeSeconds) and a new refresh token.</summary>
        public IssuedTokens SignIn(Account account)
        {
            lock (_lock)
            {
                string refreshToken = NewToken("rt");
                _keyByRefreshToken[refreshToken] = Key(account.Email);
                return IssueIdToken(account, refreshToken);
            }
        }

        /// <summary>New idToken for a known refresh token; null when the token is unknown or its account is gone.</summary>
        public IssuedTokens Refresh(string refreshToken, out string error)
        {
            lock (_lock)
            {
                if (!_keyByRefreshToken.TryGetValue(refreshToken, out string key))
                {
                    error = "INVALID_REFRESH_TOKEN";
                    return null;
                }
                if (!_accountsByKey.TryGetValue(key, out Account account))
                {
                    error = "USER_NOT_FOUND";
                    return null;
                }
                error = null;
                return IssueIdToken(account, refreshToken);
            }
        }

        /// <summary>The account an unexpired idToken belongs to; null for unknown, expired or deleted.</summary>
        public Account Authenticate(string idToken, out string error)
        {
            lock (_lock)
            {
                if (!_sessionsByIdToken.TryGetValue(idToken, out Session session))
                {
                    error = "unknown token";
                    return null;
                }
                if (UtcNow() >= session.ExpiresAt)
                {
                    error = "token expired";
                    return null;
                }
                _accountsByKey.TryGetValue(session.Key, out Account account);
                error = account == null ? "account deleted" : null;
                return account;
            }
        }

        /// <summary>Removes the account with its tokens and save; signing in with it fails afterwards.</summary>
        public void DeleteAccount(Account account)
        {
            lock (_lock)
            {
                string key = Key(account.Email);
                _accountsByKey.Remove(key);
                foreach (string token in _sessionsByIdToken.Where(p => p.Value.Key == key).Select(p => p.Key).ToList())
                {
                    _sessionsByIdToken.Remove(token);
                }
                foreach (string token in _keyByRefreshToken.Where(p => p.Value == key).Select(p => p.Key).ToList())
                {
                    _keyByRefreshToken.Remove(token);
                }
                _saveByKey.Remove(key);
            }
        }

        /// <summary>
        /// Keeps an uploaded save (scene, save_id, device, game_save as sent) as the user's save. created_at stays
        /// from the first upload of the same save_id; updated_at is the game_save.dateTime sent, or now.
        /// </summary>
        public JsonObject StoreSave(Account account, JsonObject upload)
        {
            lock (_lock)
            {
                string key = Key(account.Email);
                string updatedAt = (string)upload["game_save"]["dateTime"];
                if (string.IsNullOrWhiteSpace(updatedAt))
                {
                    updatedAt = UtcNow().ToString("o");
                }
                string saveId = (string)upload["save_id"];
                _saveByKey.TryGetValue(key, out JsonObject previous);
                bool sameSave = previous != null && (string)previous["save_id"] == saveId;
                var stored = new JsonObject
                {
                    ["created_at"] = sameSave ? (string)previous["created_at"] : updatedAt,
                    ["updated_at"] = updatedAt,
                    ["scene"] = upload["scene"]?.DeepClone(),
                    ["save_id"] = saveId,
                    ["device"] = upload["device"]?.DeepClone(),
                    ["game_save"] = upload["game_save"].DeepClone()
                };
                _saveByKey[key] = stored;
                return (JsonObject)stored.DeepClone();
            }
        }

        /// <summary>A copy of the user's stored save, or null.</summary>
        public JsonObject GetSave(Account account)
        {
            lock (_lock)
            {
                return _saveByKey.TryGetValue(Key(account.Email), out JsonObject save) ? (JsonObject)save.DeepClone() : null;
            }
        }

        /// <summary>Appends one received request to the list of its kind and returns the entry kept.</summary>
        public JsonObject Record(string kind, string method, Account account, JsonObject query, JsonNode body)
        {
            lock (_lock)
            {
                var entry = new JsonObject
                {
                    ["method"] = method,
                    ["email"] = account.Email,
                    ["query"] = query,
                    ["body"] = body?.DeepClone()
                };
                if (!_receivedByKind.TryGetValue(kind, out List<JsonObject> list))
                {
                    list = new List<JsonObject>();
                    _receivedByKind[kind] = list;
                }
                list.Add(entry);
                return (JsonObject)entry.DeepClone();
            }
        }

        /// <summary>Copies of everything received of one kind, oldest first (empty when none).</summary>
        public JsonArray Received(string kind)
        {
            lock (_lock)
            {
                var array = new JsonArray();
                if (_receivedByKind.TryGetValue(kind, out List<JsonObject> list))
                {
                    foreach (JsonObject entry in list)
                    {
                        array.Add(entry.DeepClone());
                    }
                }
                return array;
            }
        }

        private static string Key(string email)
        {
            return email.Trim().ToLowerInvariant();
        }

        private IssuedTokens IssueIdToken(Account account, string refreshToken)
        {
            string idToken = NewToken("id");
            _sessionsByIdToken[idToken] = new Session(Key(account.Email), UtcNow().AddSeconds(TokenLifetimeSeconds));
            return new IssuedTokens(idToken, refreshToken);
        }

        private static string NewToken(string prefix)
        {
            return prefix + "." + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        private sealed record Session(string Key, DateTime ExpiresAt);
    }
}
