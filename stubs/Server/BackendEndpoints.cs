// Stand-in for the game's backend and its sign-in service: the backend side. Every route checks the bearer token
// that sign-in issued (401 when unknown or expired). GET/POST /save, POST /transactions, /articles, /banks,
// /actions, /time, /questionnaires, DELETE /articles?id_game=&save_id=&quantity=, DELETE /user/delete.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    internal static class BackendEndpoints
    {
        /// <summary>Telemetry kinds the game POSTs (ApiManager.PostRequest endpoints).</summary>
        private static readonly string[] TelemetryKinds = { "transactions", "articles", "banks", "actions", "time", "questionnaires" };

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
                    ? JsonAnswers.Error(StatusCodes.Status404NotFound, "No save stored for " + account.Email)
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
                state.Record("save", request.Method, account, JsonAnswers.Query(request), body);
                return JsonAnswers.Json(new JsonObject { ["save"] = state.StoreSave(account, body) });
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
                    return JsonAnswers.Json(state.Record(kind, request.Method, account, JsonAnswers.Query(request), body), StatusCodes.Status201Created);
                });
            }

            // Removal of articles: InventoryEventListener sends id_game, save_id and the quantity in the query.
            app.MapDelete("/articles", (HttpRequest request, ServerState state) =>
            {
                Account account = Authenticate(request, state, out IResult denied);
                if (account == null)
                {
                    return denied;
                }
                return JsonAnswers.Json(state.Record("articles", request.Method, account, JsonAnswers.Query(request), null));
            });

            app.MapDelete("/user/delete", (HttpRequest request, ServerState state) =>
            {
                Account account = Authenticate(request, state, out IResult denied);
                if (account == null)
                {
                    return denied;
                }
                state.DeleteAccount(account);
                return JsonAnswers.Json(new JsonObject { ["deleted"] = true, ["email"] = account.Email });
            });
        }

        /// <summary>The account of the "Authorization: Bearer &lt;idToken&gt;" header; null with a 401 answer otherwise.</summary>
        private static Account Authenticate(HttpRequest request, ServerState state, out IResult denied)
        {
            string token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
            Account account = state.Authenticate(token, out string error);
            denied = account == null ? JsonAnswers.Error(StatusCodes.Status401Unauthorized, "Invalid bearer token: " + error + ".") : null;
            return account;
        }
    }
}
