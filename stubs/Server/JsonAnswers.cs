// Stand-in for the game's backend and its sign-in service: reading request bodies and writing JSON answers.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    internal static class JsonAnswers
    {
        // Plain text stays plain ("+" in dates, non-ASCII letters); the answer is still valid JSON.
        private static readonly JsonSerializerOptions s_writeOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static IResult Json(JsonNode body, int statusCode = StatusCodes.Status200OK)
        {
            return Results.Text(body?.ToJsonString(s_writeOptions) ?? "null", "application/json", Encoding.UTF8, statusCode);
        }

        /// <summary>
        /// Error body of the sign-in service: {"error":{"code":400,"message":"EMAIL_NOT_FOUND","errors":[{...}]}}.
        /// </summary>
        public static IResult SignInError(string message, int statusCode = StatusCodes.Status400BadRequest)
        {
            var error = new JsonObject
            {
                ["code"] = statusCode,
                ["message"] = message,
                ["errors"] = new JsonArray
                {
                    new JsonObject { ["message"] = message, ["domain"] = "global", ["reason"] = "invalid" }
                }
            };
            return Json(new JsonObject { ["error"] = error }, statusCode);
        }

        /// <summary>Error body of the token service: {"error":{"code":400,"message":"...","status":"INVALID_ARGUMENT"}}.</summary>
        public static IResult TokenError(string message, int statusCode = StatusCodes.Status400BadRequest)
        {
            var error = new JsonObject
            {
                ["code"] = statusCode,
                ["message"] = message,
                ["status"] = "INVALID_ARGUMENT"
            };
            return Json(new JsonObject { ["error"] = error }, statusCode);
        }

        /// <summary>Error body of the backend: {"error":{"code":401,"message":"..."}}.</summary>
        public static IResult BackendError(int statusCode, string message)
        {
            return Json(new JsonObject { ["error"] = new JsonObject { ["code"] = statusCode, ["message"] = message } }, statusCode);
        }

        public static async Task<string> ReadBodyText(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }

        /// <summary>The body as a JSON object, or null when it is empty, not JSON or not an object.</summary>
        public static async Task<JsonObject> ReadJsonObject(HttpRequest request)
        {
            string text = await ReadBodyText(request);
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                return JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static IEnumerable<KeyValuePair<string, string>> QueryPairs(HttpRequest request)
        {
            return request.Query.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString())).ToList();
        }

        public static string Text(JsonObject obj, string name)
        {
            return obj != null && obj[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }
    }
}
