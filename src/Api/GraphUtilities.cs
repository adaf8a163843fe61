/*
 * Sends GraphQL queries for FrontifyService and escapes values spliced into them. Query posts the
 * text as JSON, throws on a failed status, and deserializes the body into the caller's DTO type.
 */
using System.Text;
using System.Text.Json;

namespace AdaptiveImages.Frontify.Api;

// ReSharper disable once InconsistentNaming
internal static class GraphUtilities
{
    //Generics are the only sane way to do this :/
    public static async Task<T?> Query<T>(string query, HttpClient httpClient) where T : new()
    {
        // Serializes to {"query": "..."}, the usual GraphQL-over-HTTP request body.
        var body = new { query };

        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        var response = await httpClient.PostAsync("", content);

        // Throws HttpRequestException for non-2xx responses, so callers only see successful
        // bodies.
        response.EnsureSuccessStatusCode();
        
        var resultString = await response.Content.ReadAsStringAsync();

        // Case-insensitive matching lets camelCase GraphQL fields fill PascalCase DTO properties.
        var jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };

        // Returns null for a JSON null body; properties that are missing from the body keep their
        // defaults.
        return JsonSerializer.Deserialize<T>(resultString, jsonSerializerOptions);
    }

    /// <summary>
    /// Escapes a value for use inside a quoted GraphQL string literal.
    /// </summary>
    public static string? Escape(string? value) => value?
        .Replace("\\", "\\\\")
        .Replace("\"", "\\\"")
        .Replace("\r", "\\r")
        .Replace("\n", "\\n");
}
