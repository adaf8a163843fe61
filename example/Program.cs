/*
 * Does the host's part for the Frontify provider, which is a plug-in: builds the services, hands
 * them to the service locator, resolves the provider by name and runs one command through it.
 * Host and token come from FRONTIFY_HOST and FRONTIFY_TOKEN, or from --host and --token.
 */
using System.Globalization;
using AdaptiveImages.Configuration;
using AdaptiveImages.Frontify;
using AdaptiveImages.Providers;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

var arguments = args.ToList();
// Takes a flag's value from the arguments, or else from the environment variable, which may be
// null. A flag that is found is removed together with the word after it, so Arg sees only the
// words that are left: "search --host h opt" leaves ["search", "opt"].
string Setting(string name, string variable)
{
    var index = arguments.IndexOf(name);
    if (index < 0) return Environment.GetEnvironmentVariable(variable);
    var value = arguments[index + 1];
    arguments.RemoveRange(index, 2);
    return value;
}
var host = Setting("--host", "FRONTIFY_HOST");
var token = Setting("--token", "FRONTIFY_TOKEN");

var services = new ServiceCollection()
    .AddLogging(logging => logging.AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace))
    .AddSingleton<IAddonSettings>(new AddonSettings())
    .AddSingleton<ISynchronizedObjectInstanceCache, MemoryObjectInstanceCache>()
    .AddFrontify(new FrontifySettings(host, token));
// Disposed when the program ends; the service locator refers to it until then.
using var serviceProvider = services.BuildServiceProvider();
ServiceLocator.SetServiceProvider(serviceProvider);

// Looked up only after the locator has been given the services. Resolve gives null when no
// provider named frontify has been registered.
var provider = ImageProviderFactory.Instance.Resolve("frontify");
// Reads the positional words left once the flags are removed. When there are too few words it
// gives the fallback, which is null unless one is passed.
string Arg(int index, string fallback = null) => arguments.Count > index ? arguments[index] : fallback;

switch (Arg(0))
{
    case "options":
        // Prints the option tree depth first, each level indented two spaces more than its parent.
        void Print(IEnumerable<IImageProviderOption> options, string indent)
        {
            foreach (var option in options)
            {
                Console.WriteLine($"{indent}{option.Id}  {option.DisplayName}");
                Print(option.Children, indent + "  ");
            }
        }
        Print(provider.Options, "");
        break;
    case "search":
        // Depth-first search for the option with this ID. It gives the path from the top-level
        // option down to that option, or null if there is none. The first match in tree order
        // wins, and the whole path, not only the match, is passed to SearchAsync.
        List<IImageProviderOption> PathTo(IEnumerable<IImageProviderOption> options, string id)
        {
            foreach (var option in options)
            {
                if (option.Id == id) return [option];
                if (PathTo(option.Children, id) is { } path) return [option, .. path];
            }
            return null;
        }
        var found = PathTo(provider.Options, Arg(1)) ?? throw new ArgumentException($"No option with ID {Arg(1)}.");
        // A missing or non-numeric page gives a null page, and missing words give an empty search
        // text.
        foreach (var asset in await provider.SearchAsync(Arg(2, ""), found, int.TryParse(Arg(3), out var page) ? page : null))
            Console.WriteLine($"{asset.Id}  {asset.Name}");
        break;
    case "get":
        var got = (FrontifyImageProviderAsset)await provider.GetAsync(Arg(1));
        Console.WriteLine($"{got.Id}  {got.Name}  {got.Filename}  {got.Description}");
        break;
    case "url":
        Console.WriteLine(await provider.GetUrlAsync(Arg(1)));
        break;
    case "download":
        var data = await provider.DownloadAsync(Arg(1));
        await File.WriteAllBytesAsync(Arg(2), data.Bytes);
        Console.WriteLine($"{data.MimeType}, {data.Bytes.Length} bytes written to {Arg(2)}");
        break;
    case "alt":
        // The provider's own Name is passed as the provider argument. A null answer prints a
        // placeholder.
        Console.WriteLine(await provider.AlternateTextGenerator.GenerateAsync(Arg(1), provider.Name, CultureInfo.CurrentCulture) ?? "(no alternate text)");
        break;
    default:
        // Also reached when no command is given, because Arg(0) is then null.
        Console.WriteLine("Commands: options | search <optionId> [words] [page] | get <id> | url <id> | download <id> <file> | alt <id>");
        break;
}
