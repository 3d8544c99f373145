// Stand-in for the game's backend and its sign-in service: the sign-in side. POST /v1/accounts:signInWithPassword,
// /v1/accounts:sendOobCode and /v1/token (form fields grant_type=refresh_token&refresh_token=...), each with ?key=.
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Server
{
    internal static class SignInEndpoints
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            // One route for the three operations: the segment after /v1/ holds a ':' ("accounts:signInWithPassword").
            app.MapPost("/v1/{operation}", (string operation, HttpRequest request, ServerState state) =>
            {
                if (string.IsNullOrEmpty(request.Query["key"]))
                {
                    return Task.FromResult(JsonAnswers.SignInError("API key not valid. Please pass a valid API key."));
                }
                switch (operation)
                {
                    case "accounts:signInWithPassword":
                        return SignInWithPassword(request, state);
                    case "accounts:sendOobCode":
                        return SendOobCode(request, state);
                    case "token":
                        return RefreshToken(request, state);
                    default:
                        return Task.FromResult(JsonAnswers.SignInError("Unknown operation " + operation, StatusCodes.Status404NotFound));
                }
            });
        }

        private static async Task<IResult> SignInWithPassword(HttpRequest request, ServerState state)
        {
            JsonObject body = await JsonAnswers.ReadJsonObject(request);
            if (body == null)
            {
                return JsonAnswers.SignInError("INVALID_JSON_PAYLOAD");
            }
            string email = JsonAnswers.Text(body, "email");
            string password = JsonAnswers.Text(body, "password");
            if (string.IsNullOrWhiteSpace(email))
            {
                return JsonAnswers.SignInError("INVALID_EMAIL");
            }
            if (!IsEmailShaped(email))
            {
                return JsonAnswers.SignInError("INVALID_EMAIL");
            }
            if (string.IsNullOrEmpty(password))
            {
                return JsonAnswers.SignInError("MISSING_PASSWORD");
            }

            Account account = state.FindAccount(email);
            if (account == null)
            {
                return JsonAnswers.SignInError("EMAIL_NOT_FOUND");
            }
            if (account.Password != password)
            {
                return JsonAnswers.SignInError("INVALID_PASSWORD");
            }

            IssuedTokens tokens = state.SignIn(account);
            return JsonAnswers.Json(new JsonObject
            {
                ["kind"] = "identitytoolkit#VerifyPasswordResponse",
                ["localId"] = account.UserId,
                ["email"] = account.Email,
                ["displayName"] = "",
                ["idToken"] = tokens.IdToken,
                ["registered"] = true,
                ["refreshToken"] = tokens.RefreshToken,
                ["expiresIn"] = tokens.ExpiresInSeconds.ToString()
            });
        }

        private static async Task<IResult> SendOobCode(HttpRequest request, ServerState state)
        {
            JsonObject body = await JsonAnswers.ReadJsonObject(request);
            if (body == null)
            {
                return JsonAnswers.SignInError("INVALID_JSON_PAYLOAD");
            }
            string requestType = JsonAnswers.Text(body, "requestType");
            string email = JsonAnswers.Text(body, "email");
            if (requestType != "PASSWORD_RESET")
            {
                return JsonAnswers.SignInError("INVALID_REQ_TYPE : " + (requestType ?? ""));
            }
            if (string.IsNullOrWhiteSpace(email))
            {
                return JsonAnswers.SignInError("MISSING_EMAIL");
            }
            if (!IsEmailShaped(email))
            {
                return JsonAnswers.SignInError("INVALID_EMAIL");
            }
            Account account = state.FindAccount(email);
            if (account == null)
            {
                return JsonAnswers.SignInError("EMAIL_NOT_FOUND");
            }

            // No mail goes out: the request is kept where a test can see it (GET /debug/received/password-reset).
            state.Record("password-reset", "POST", account, JsonAnswers.QueryPairs(request), body);
            return JsonAnswers.Json(new JsonObject
            {
                ["kind"] = "identitytoolkit#GetOobConfirmationCodeResponse",
                ["email"] = account.Email
            });
        }

        private static async Task<IResult> RefreshToken(HttpRequest request, ServerState state)
        {
            // Read as url-encoded text whatever the Content-Type says.
            string text = await JsonAnswers.ReadBodyText(request);
            var form = QueryHelpers.ParseQuery(text);
            form.TryGetValue("grant_type", out StringValues grantType);
            form.TryGetValue("refresh_token", out StringValues refreshToken);
            if (string.IsNullOrEmpty(grantType))
            {
                return JsonAnswers.TokenError("MISSING_GRANT_TYPE");
            }
            if (grantType != "refresh_token")
            {
                return JsonAnswers.TokenError("INVALID_GRANT_TYPE");
            }
            if (string.IsNullOrEmpty(refreshToken))
            {
                return JsonAnswers.TokenError("MISSING_REFRESH_TOKEN");
            }

            IssuedTokens tokens = state.Refresh(refreshToken, out string error);
            if (tokens == null)
            {
                return JsonAnswers.TokenError(error);
            }
            return JsonAnswers.Json(new JsonObject
            {
                ["access_token"] = tokens.IdToken,
                ["expires_in"] = tokens.ExpiresInSeconds.ToString(),
                ["token_type"] = "Bearer",
                ["refresh_token"] = tokens.RefreshToken,
                ["id_token"] = tokens.IdToken,
                ["user_id"] = tokens.Account.UserId
            });
        }

        private static bool IsEmailShaped(string email)
        {
            int at = email.IndexOf('@');
            return at > 0 && at == email.LastIndexOf('@') && at < email.Length - 1 && !email.Contains(' ');
        }
    }
}
