// Stand-in for the game's backend and its sign-in service: the backend side. Every route checks the bearer token
// that sign-in issued (401 when missing, unknown or expired). GET/POST /save, POST /transactions, /articles, /banks,
// /actions, /time, /questionnaires, DELETE /articles?id_game=&save_id=&quantity=, DELETE /user/delete; and, without
// a token, GET /debug/received and /debug/received/{kind} for tests.
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    internal static class BackendEndpoints
    {
        /// <summary>Telemetry kinds the game POSTs (ApiManager.PostRequest endpoints).</summary>
        public static readonly string[] TelemetryKinds = { "transactions", "articles", "banks", "actions", "time", "questionnaires" };

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/save", (HttpRequest request, ServerState state) =>
            {
                Account account = Authenticate(request, state, out IResult denied);
                if (account == null)
                {
                    return denied;
                }
                JsonObject save = state.GetSave(account);
                return save == null
                    ? JsonAnswers.BackendError(StatusCodes.Status404NotFound, "No save stored for " + account.Email)
                    : JsonAnswers.Json(new JsonObject { ["save"] = save });
            });

            app.MapPost("/save", async (HttpRequest request, ServerState state) =>
            {
                Account account = Authenticate(request, state, out IResult denied);
                if (account == null)
                {
                    return denied;
                }
                JsonObject body = await JsonAnswers.ReadJsonObject(request);
                if (body == null)
                {
                    return JsonAnswers.BackendError(StatusCodes.Status400BadRequest, "The body must be a JSON object.");
                }
                if (body["game_save"] is not JsonObject)
                {
                    return JsonAnswers.BackendError(StatusCodes.Status400BadRequest, "game_save is missing or not an object.");
                }
                state.Record("save", "POST", account, JsonAnswers.QueryPairs(request), body);
                JsonObject stored = state.StoreSave(account, body);
                return JsonAnswers.Json(new JsonObject { ["save"] = stored });
            });

            foreach (string kind in TelemetryKinds)
            {
                app.MapPost("/" + kind, async (HttpRequest request, ServerState state) =>
                {
                    Account account = Authenticate(request, state, out IResult denied);
                    if (account == null)
                    {
                        return denied;
                    }
                    JsonObject body = await JsonAnswers.ReadJsonObject(request);
                    if (body == null)
                    {
                        return JsonAnswers.BackendError(StatusCodes.Status400BadRequest, "The body must be a JSON object.");
                    }
                    JsonObject entry = state.Record(kind, "POST", account, JsonAnswers.QueryPairs(request), body);
                    return JsonAnswers.Json(entry, StatusCodes.Status201Created);
                });
            }

            // Removal of articles: InventoryEventListener sends id_game, save_id and a positive quantity in the query.
            app.MapDelete("/articles", (HttpRequest request, ServerState state) =>
            {
                Account account = Authenticate(request, state, out IResult denied);
                if (account == null)
                {
                    return denied;
                }
                string idGame = request.Query["id_game"];
                string quantityText = request.Query["quantity"];
                if (string.IsNullOrEmpty(idGame))
                {
                    return JsonAnswers.BackendError(StatusCodes.Status400BadRequest, "id_game is required.");
                }
                if (!int.TryParse(quantityText, out int quantity) || quantity <= 0)
                {
                    return JsonAnswers.BackendError(StatusCodes.Status400BadRequest, "quantity must be a positive whole number.");
                }
                JsonObject entry = state.Record("articles", "DELETE", account, JsonAnswers.QueryPairs(request), null);
                return JsonAnswers.Json(entry);
            });

            app.MapDelete("/user/delete", (HttpRequest request, ServerState state) =>
            {
                Account account = Authenticate(request, state, out IResult denied);
                if (account == null)
                {
                    return denied;
                }
                state.Record("user-delete", "DELETE", account, JsonAnswers.QueryPairs(request), null);
                state.DeleteAccount(account);
                return JsonAnswers.Json(new JsonObject
                {
                    ["deleted"] = true,
                    ["email"] = account.Email,
                    ["localId"] = account.UserId
                });
            });

            app.MapGet("/debug/received", (ServerState state) => JsonAnswers.Json(state.ReceivedCounts()));
            app.MapGet("/debug/received/{kind}", (string kind, ServerState state) => JsonAnswers.Json(state.Received(kind)));
        }

        /// <summary>The account of the "Authorization: Bearer &lt;idToken&gt;" header; null with a 401 answer otherwise.</summary>
        private static Account Authenticate(HttpRequest request, ServerState state, out IResult denied)
        {
            string header = request.Headers.Authorization.ToString();
            const string prefix = "Bearer ";
            if (!header.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
            {
                denied = JsonAnswers.BackendError(StatusCodes.Status401Unauthorized, "Missing bearer token.");
                return null;
            }
            Account account = state.Authenticate(header.Substring(prefix.Length).Trim(), out string error);
            denied = account == null ? JsonAnswers.BackendError(StatusCodes.Status401Unauthorized, "Invalid bearer token: " + error + ".") : null;
            return account;
        }
    }
}
