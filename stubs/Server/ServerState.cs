// Stand-in for the game's backend and its sign-in service: what the service knows (accounts, issued tokens, saves
// per user, telemetry received), in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    /// <summary>
    /// Thread-safe: every member takes one lock. Accounts are keyed by the lower-case email; a user's id (localId)
    /// is derived from the email, so it stays the same across runs.
    /// </summary>
    public sealed class ServerState
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accountsByEmail = new Dictionary<string, Account>();
        private readonly Dictionary<string, Session> _sessionsByIdToken = new Dictionary<string, Session>();
        private readonly Dictionary<string, string> _userIdByRefreshToken = new Dictionary<string, string>();
        private readonly Dictionary<string, JsonObject> _saveByUserId = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, List<JsonObject>> _receivedByKind = new Dictionary<string, List<JsonObject>>();
        private int _nextReceivedId = 1;

        public ServerState(int tokenLifetimeSeconds, IEnumerable<KeyValuePair<string, string>> accounts)
        {
            TokenLifetimeSeconds = tokenLifetimeSeconds;
            foreach (KeyValuePair<string, string> account in accounts)
            {
                AddAccount(account.Key, account.Value);
            }
        }

        public int TokenLifetimeSeconds { get; }

        /// <summary>Clock of token expiry; a test may replace it.</summary>
        public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

        public void AddAccount(string email, string password)
        {
            lock (_lock)
            {
                string key = NormalizeEmail(email);
                _accountsByEmail[key] = new Account(email.Trim(), password, UserIdFor(key));
            }
        }

        public bool HasAccount(string email)
        {
            lock (_lock)
            {
                return _accountsByEmail.ContainsKey(NormalizeEmail(email));
            }
        }

        /// <summary>Null when the email is unknown; the account otherwise (the caller compares the password).</summary>
        public Account FindAccount(string email)
        {
            lock (_lock)
            {
                return _accountsByEmail.TryGetValue(NormalizeEmail(email), out Account account) ? account : null;
            }
        }

        /// <summary>Issues a new idToken (valid for TokenLifetimeSeconds) and a new refresh token.</summary>
        public IssuedTokens SignIn(Account account)
        {
            lock (_lock)
            {
                string refreshToken = NewToken("rt");
                _userIdByRefreshToken[refreshToken] = account.UserId;
                return IssueIdToken(account, refreshToken);
            }
        }

        /// <summary>New idToken for a known refresh token; null when the token is unknown or its account is gone.</summary>
        public IssuedTokens Refresh(string refreshToken, out string error)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(refreshToken) || !_userIdByRefreshToken.TryGetValue(refreshToken, out string userId))
                {
                    error = "INVALID_REFRESH_TOKEN";
                    return null;
                }
                Account account = _accountsByEmail.Values.FirstOrDefault(a => a.UserId == userId);
                if (account == null)
                {
                    _userIdByRefreshToken.Remove(refreshToken);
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
                if (string.IsNullOrEmpty(idToken) || !_sessionsByIdToken.TryGetValue(idToken, out Session session))
                {
                    error = "unknown token";
                    return null;
                }
                if (UtcNow() >= session.ExpiresAt)
                {
                    _sessionsByIdToken.Remove(idToken);
                    error = "token expired";
                    return null;
                }
                Account account = _accountsByEmail.Values.FirstOrDefault(a => a.UserId == session.UserId);
                error = account == null ? "account deleted" : null;
                return account;
            }
        }

        /// <summary>Removes the account with its tokens and save; signing in with it fails afterwards.</summary>
        public void DeleteAccount(Account account)
        {
            lock (_lock)
            {
                _accountsByEmail.Remove(NormalizeEmail(account.Email));
                foreach (string token in _sessionsByIdToken.Where(p => p.Value.UserId == account.UserId).Select(p => p.Key).ToList())
                {
                    _sessionsByIdToken.Remove(token);
                }
                foreach (string token in _userIdByRefreshToken.Where(p => p.Value == account.UserId).Select(p => p.Key).ToList())
                {
                    _userIdByRefreshToken.Remove(token);
                }
                _saveByUserId.Remove(account.UserId);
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
                string nowText = UtcNow().ToString("o");
                JsonObject gameSave = upload["game_save"] as JsonObject;
                string updatedAt = gameSave?["dateTime"] is JsonValue dateValue && dateValue.TryGetValue(out string dateText) && !string.IsNullOrWhiteSpace(dateText)
                    ? dateText
                    : nowText;
                string saveId = TextOf(upload["save_id"]);

                _saveByUserId.TryGetValue(account.UserId, out JsonObject previous);
                bool sameSave = previous != null && TextOf(previous["save_id"]) == saveId;
                var stored = new JsonObject
                {
                    ["id"] = sameSave ? TextOf(previous["id"]) : NewToken("save"),
                    ["created_at"] = sameSave ? TextOf(previous["created_at"]) : updatedAt,
                    ["updated_at"] = updatedAt,
                    ["send_zoho"] = false,
                    ["scene"] = upload["scene"]?.DeepClone(),
                    ["save_id"] = saveId,
                    ["device"] = upload["device"]?.DeepClone(),
                    ["game_save"] = gameSave?.DeepClone()
                };
                _saveByUserId[account.UserId] = stored;
                return (JsonObject)stored.DeepClone();
            }
        }

        /// <summary>A copy of the user's stored save, or null.</summary>
        public JsonObject GetSave(Account account)
        {
            lock (_lock)
            {
                return _saveByUserId.TryGetValue(account.UserId, out JsonObject save) ? (JsonObject)save.DeepClone() : null;
            }
        }

        /// <summary>Appends one received request to the list of its kind and returns the entry kept.</summary>
        public JsonObject Record(string kind, string method, Account account, IEnumerable<KeyValuePair<string, string>> query, JsonNode body)
        {
            lock (_lock)
            {
                var queryObject = new JsonObject();
                foreach (KeyValuePair<string, string> pair in query)
                {
                    queryObject[pair.Key] = pair.Value;
                }
                var entry = new JsonObject
                {
                    ["id"] = _nextReceivedId++,
                    ["kind"] = kind,
                    ["method"] = method,
                    ["email"] = account?.Email,
                    ["userId"] = account?.UserId,
                    ["query"] = queryObject,
                    ["body"] = body?.DeepClone(),
                    ["receivedAt"] = UtcNow().ToString("o")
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

        /// <summary>Every kind received so far with its count.</summary>
        public JsonObject ReceivedCounts()
        {
            lock (_lock)
            {
                var counts = new JsonObject();
                foreach (KeyValuePair<string, List<JsonObject>> pair in _receivedByKind.OrderBy(p => p.Key, StringComparer.Ordinal))
                {
                    counts[pair.Key] = pair.Value.Count;
                }
                return counts;
            }
        }

        public static string NormalizeEmail(string email)
        {
            return (email ?? string.Empty).Trim().ToLowerInvariant();
        }

        private IssuedTokens IssueIdToken(Account account, string refreshToken)
        {
            string idToken = NewToken("id");
            _sessionsByIdToken[idToken] = new Session(account.UserId, UtcNow().AddSeconds(TokenLifetimeSeconds));
            return new IssuedTokens(account, idToken, refreshToken, TokenLifetimeSeconds);
        }

        private static string TextOf(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out string text) ? text : node?.ToJsonString();
        }

        private static string NewToken(string prefix)
        {
            return prefix + "." + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        private static string UserIdFor(string normalizedEmail)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(normalizedEmail));
            return Convert.ToHexString(hash, 0, 14).ToLowerInvariant();
        }

        private sealed record Session(string UserId, DateTime ExpiresAt);
    }
}
