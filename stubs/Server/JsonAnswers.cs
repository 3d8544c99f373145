// Stand-in for the game's backend and its sign-in service: reading request bodies and writing JSON answers.
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    internal static class JsonAnswers
    {
        public static IResult Json(JsonNode body, int statusCode = StatusCodes.Status200OK)
        {
            return Results.Text(body.ToJsonString(), "application/json", Encoding.UTF8, statusCode);
        }

        /// <summary>Error body of both services, the shape ManagerLogin reads: {"error":{"code":400,"message":"EMAIL_NOT_FOUND"}}.</summary>
        public static IResult Error(int statusCode, string message)
        {
            return Json(new JsonObject { ["error"] = new JsonObject { ["code"] = statusCode, ["message"] = message } }, statusCode);
        }

        public static async Task<string> ReadBodyText(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }

        public static async Task<JsonObject> ReadJsonObject(HttpRequest request)
        {
            return (JsonObject)JsonNode.Parse(await ReadBodyText(request));
        }

        /// <summary>The query string as a JSON object of texts.</summary>
        public static JsonObject Query(HttpRequest request)
        {
            var query = new JsonObject();
            foreach (var pair in request.Query)
            {
                query[pair.Key] = pair.Value.ToString();
            }
            return query;
        }
    }
}
