/*
 * Stand-in for the Frontify GraphQL API, which is a service on the internet. It serves HTTPS on
 * localhost with the development certificate and answers, from a JSON data file, the operations
 * that FrontifyService sends, reading their arguments from the query text. Settings: Port, Token
 * and Data (the data file; by default data/data.json beside the server). Image files lie beside
 * the data file and are served at each image's downloadUrl.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace FrontifyApi;

public static class StandInServer
{
    private const string Quoted = "\"((?:[^\"\\\\]|\\\\.)*)\"";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var token = builder.Configuration["Token"] ?? throw new ArgumentException("The Token setting must be given.");
        var dataFile = Path.GetFullPath(builder.Configuration["Data"] ?? Path.Combine(AppContext.BaseDirectory, "data", "data.json"));
        builder.WebHost.UseUrls($"https://localhost:{builder.Configuration.GetValue("Port", 5443)}");
        var app = builder.Build();
        var data = JsonNode.Parse(File.ReadAllText(dataFile))!;
        var images = data["images"]!.AsArray().Select(image => image!.AsObject()).ToList();

        app.MapPost("/graphql", async (HttpRequest request) =>
        {
            if (request.Headers.Authorization.ToString() != $"Bearer {token}") return Results.Unauthorized();
            var query = (await JsonNode.ParseAsync(request.Body))?["query"]?.GetValue<string>() ?? "";
            var baseUrl = $"{request.Scheme}://{request.Host}";
            // This stub picks the answer by the operation's name alone and reads arguments from
            // the query text with regular expressions. It ignores GraphQL variables and the
            // query's selection set, and sends back every field the data holds. A GraphQL server,
            // by the language's rules, takes variables and returns only the selected fields.
            JsonNode answer = Match(query, @"query\s+(\w+)") switch
            {
                "BrandLibraries" => new JsonObject { ["brands"] = new JsonArray(data["brands"]!.AsArray().Select(Brand).ToArray()) },
                "Collections" => new JsonObject
                {
                    ["library"] = FindLibrary(Argument(query, @"library\(id:\s*")) is JsonObject library
                        ? new JsonObject { ["collections"] = Items(library["collections"]!.AsArray()) }
                        : null
                },
                "SearchImages" => new JsonObject
                {
                    ["library"] = FindLibrary(Argument(query, @"library\(id:\s*")) is JsonObject library
                        ? new JsonObject { ["assets"] = SearchImages(library["id"]!.GetValue<string>(), query, baseUrl) }
                        : null
                },
                "ImagesInCollection" => new JsonObject { ["library"] = ImagesInCollection(query, baseUrl) },
                "GetAsset" => new JsonObject
                {
                    ["asset"] = images.FirstOrDefault(image => Text(image, "id") == Argument(query, @"asset\(id:\s*")) is JsonObject image
                        ? Output(image, baseUrl)
                        : null
                },
                _ => null
            };
            return answer is null
                ? Results.BadRequest(new { errors = new[] { new { message = "Unknown operation." } } })
                : Results.Json(new JsonObject { ["data"] = answer });
        });

        app.MapGet("/files/{id}", (string id) => images.FirstOrDefault(image => Text(image, "id") == id) is JsonObject image
            ? Results.File(Path.Combine(Path.GetDirectoryName(dataFile)!, Text(image, "file")), $"image/{Text(image, "extension")}")
            : Results.NotFound());

        return app;

        IEnumerable<JsonNode> Libraries() => data["brands"]!.AsArray().SelectMany(brand => brand!["libraries"]!.AsArray())!;

        JsonObject FindLibrary(string id) => Libraries().FirstOrDefault(library => Text(library, "id") == id)?.AsObject();

        JsonNode Brand(JsonNode brand) => new JsonObject
        {
            ["id"] = Text(brand, "id"),
            ["name"] = Text(brand, "name"),
            ["libraries"] = Items(brand["libraries"]!.AsArray().Select(library =>
            {
                var copy = library!.DeepClone().AsObject();
                copy["collections"] = Items(library["collections"]!.AsArray());
                return copy;
            }))
        };

        // Every word must be found, ignoring case, in the title, filename, description or a tag.
        JsonObject Page(IEnumerable<JsonObject> found, string query, string[] words, string baseUrl)
        {
            var matching = found.Where(image => words.All(word =>
                new[] { Text(image, "title"), Text(image, "filename"), Text(image, "description") }
                    .Concat(image["tags"]!.AsArray().Select(tag => Text(tag!, "value")))
                    .Any(field => field.Contains(word, StringComparison.OrdinalIgnoreCase)))).ToList();
            var page = int.Parse(Match(query, @"page:\s*(\d+)"));
            var limit = int.Parse(Match(query, @"limit:\s*(\d+)"));
            return new JsonObject
            {
                ["total"] = matching.Count,
                ["page"] = page,
                ["limit"] = limit,
                ["hasNextPage"] = page * limit < matching.Count,
                ["images"] = new JsonArray(matching.Skip((page - 1) * limit).Take(limit).Select(image => Output(image, baseUrl)).ToArray())
            };
        }

        JsonObject SearchImages(string libraryId, string query, string baseUrl)
        {
            var folderId = Argument(query, @"inFolder:\s*\{\s*id:\s*");
            var extensions = Regex.Matches(query, @"value:\s*" + Quoted).Select(match => Unescape(match.Groups[1].Value)).ToList();
            var words = Argument(query, @"search:\s*").Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(word => word != "AND").ToArray();
            return Page(images.Where(image => Text(image, "library") == libraryId
                && (folderId.Length == 0 || Text(image["location"]!["folder"]!, "id") == folderId)
                && (extensions.Count == 0 || extensions.Contains(Text(image, "extension")))), query, words, baseUrl);
        }

        JsonObject ImagesInCollection(string query, string baseUrl)
        {
            var collectionId = Argument(query, @"node\(id:\s*");
            var collection = Libraries().SelectMany(library => library["collections"]!.AsArray())
                .FirstOrDefault(collection => Text(collection!, "id") == collectionId);
            if (collection is null) return null;
            var words = Argument(query, @"term:\s*").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return new JsonObject
            {
                ["collectionId"] = collectionId,
                ["collectionName"] = Text(collection, "name"),
                ["assets"] = Page(images.Where(image => image["collections"]!.AsArray().Any(id => id!.GetValue<string>() == collectionId)), query, words, baseUrl)
            };
        }
    }

    private static JsonObject Items(IEnumerable<JsonNode> items) => new() { ["items"] = new JsonArray(items.Select(item => item!.DeepClone()).ToArray()) };

    // The image as the API shows it: the data file's own fields, and its URLs on this server.
    private static JsonObject Output(JsonObject image, string baseUrl)
    {
        var copy = image.DeepClone().AsObject();
        foreach (var field in new[] { "library", "collections", "file" }) copy.Remove(field);
        copy["downloadUrl"] = $"{baseUrl}/files/{Text(image, "id")}";
        copy["thumbnailUrl"] = $"{baseUrl}/files/{Text(image, "id")}";
        return copy;
    }

    private static string Text(JsonNode node, string field) => node[field]?.GetValue<string>() ?? "";

    private static string Match(string text, string pattern) => Regex.Match(text, pattern).Groups[1].Value;

    // The quoted string after the prefix, with the string's escapes undone; "" when there is none.
    private static string Argument(string query, string prefix) => Unescape(Match(query, prefix + Quoted));

    private static string Unescape(string value) => JsonSerializer.Deserialize<string>($"\"{value}\"")!;
}
