// Stand-in for the game's backend and its sign-in service: the sign-in side. POST /v1/accounts:signInWithPassword,
// /v1/accounts:sendOobCode and /v1/token (form fields grant_type=refresh_token&refresh_token=...).
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;

namespace Server
{
    internal static class SignInEndpoints
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            // One route for the three operations: the segment after /v1/ holds a ':' ("accounts:signInWithPassword").
            app.MapPost("/v1/{operation}", (string operation, HttpRequest request, ServerState state) =>
            {
                switch (operation)
                {
                    case "accounts:signInWithPassword":
                        return SignInWithPassword(request, state);
                    case "accounts:sendOobCode":
                        return SendOobCode(request, state);
                    case "token":
                        return RefreshToken(request, state);
                    default:
                        return Task.FromResult(JsonAnswers.Error(StatusCodes.Status404NotFound, "Unknown operation " + operation));
                }
            });
        }

        private static async Task<IResult> SignInWithPassword(HttpRequest request, ServerState state)
        {
            JsonObject body = await JsonAnswers.ReadJsonObject(request);
            string email = (string)body["email"];
            if (!IsEmailShaped(email))
            {
                return JsonAnswers.Error(StatusCodes.Status400BadRequest, "INVALID_EMAIL");
            }
            Account account = state.FindAccount(email);
            if (account == null)
            {
                return JsonAnswers.Error(StatusCodes.Status400BadRequest, "EMAIL_NOT_FOUND");
            }
            if (account.Password != (string)body["password"])
            {
                return JsonAnswers.Error(StatusCodes.Status400BadRequest, "INVALID_PASSWORD");
            }

            IssuedTokens tokens = state.SignIn(account);
            return JsonAnswers.Json(new JsonObject
            {
                ["email"] = account.Email,
                ["idToken"] = tokens.IdToken,
                ["refreshToken"] = tokens.RefreshToken
            });
        }

        private static async Task<IResult> SendOobCode(HttpRequest request, ServerState state)
        {
            JsonObject body = await JsonAnswers.ReadJsonObject(request);
            string email = (string)body["email"];
            if (!IsEmailShaped(email))
            {
                return JsonAnswers.Error(StatusCodes.Status400BadRequest, "INVALID_EMAIL");
            }
            Account account = state.FindAccount(email);
            if (account == null)
            {
                return JsonAnswers.Error(StatusCodes.Status400BadRequest, "EMAIL_NOT_FOUND");
            }

            // No mail goes out: the request is kept where a test can see it (Received("password-reset")).
            state.Record("password-reset", request.Method, account, JsonAnswers.Query(request), body);
            return JsonAnswers.Json(new JsonObject { ["email"] = account.Email });
        }

        private static async Task<IResult> RefreshToken(HttpRequest request, ServerState state)
        {
            // Read as url-encoded text whatever the Content-Type says.
            var form = QueryHelpers.ParseQuery(await JsonAnswers.ReadBodyText(request));
            IssuedTokens tokens = state.Refresh(form["refresh_token"], out string error);
            if (tokens == null)
            {
                return JsonAnswers.Error(StatusCodes.Status400BadRequest, error);
            }
            return JsonAnswers.Json(new JsonObject
            {
                ["id_token"] = tokens.IdToken,
                ["refresh_token"] = tokens.RefreshToken
            });
        }

        private static bool IsEmailShaped(string email)
        {
            int at = email.IndexOf('@');
            return at > 0 && at == email.LastIndexOf('@') && at < email.Length - 1 && !email.Contains(' ');
        }
    }
}
