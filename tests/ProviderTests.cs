using System.Globalization;
using System.Net;
using System.Net.Sockets;
using AdaptiveImages.Configuration;
using AdaptiveImages.Providers;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The tests share the static service locator and provider factory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdaptiveImages.Frontify.Tests;

/// <summary>
/// Runs the stand-in API server with its shipped data file on a free loopback port.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication _server;

    public string Host { get; private set; }

    public async Task InitializeAsync()
    {
        // Binding port 0 makes the system pick a free port, which is read and then released so the
        // server can bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Token and Port reach the server's configuration as command-line settings. Data is not
        // given, so the server reads data/data.json under the test output directory, the same
        // directory the download test reads sled.gif from.
        _server = FrontifyApi.StandInServer.Build(["--Token", "test-token", "--Port", port.ToString()]);
        await _server.StartAsync();
        // Host has no scheme; the URL test expects the provider to build https URLs from it.
        Host = $"localhost:{port}";
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();
}

public class ProviderTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// Kept from the last Start so tests can reach the registered FrontifySettings, either to check
    /// them or to change the token afterwards.
    /// </summary>
    private IServiceProvider _services;

    // Builds the services as the host does and resolves the provider by name.
    private IImageProvider Start(Action<FrontifySettings> configure = null, int pageSize = 20, string token = "test-token")
    {
        var settings = new FrontifySettings(server.Host, token);
        configure?.Invoke(settings);
        _services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IAddonSettings>(new AddonSettings { MaxSearchResultSize = pageSize })
            .AddSingleton<ISynchronizedObjectInstanceCache, MemoryObjectInstanceCache>()
            .AddFrontify(settings)
            .BuildServiceProvider();
        ServiceLocator.SetServiceProvider(_services);
        return ImageProviderFactory.Instance.Resolve("frontify");
    }

    /// <summary>
    /// Parent before its children, depth first: a brand, then its first library and that library's
    /// collections, then the next library.
    /// </summary>
    private static IEnumerable<IImageProviderOption> Flatten(IEnumerable<IImageProviderOption> options) =>
        options.SelectMany(option => Flatten(option.Children).Prepend(option));

    /// <summary>
    /// Single throws when the ID is missing or appears twice in the tree.
    /// </summary>
    private static IImageProviderOption Find(IImageProvider provider, string id) => Flatten(provider.Options).Single(option => option.Id == id);

    /// <summary>
    /// Passes only the one option, not the path to it as the example program does, and returns the
    /// asset IDs in the order the provider gives them.
    /// </summary>
    private static async Task<string[]> Search(IImageProvider provider, string optionId, string criteria, int? page = null) =>
        (await provider.SearchAsync(criteria, [Find(provider, optionId)], page)).Select(asset => asset.Id).ToArray();

    [Fact]
    public void AddFrontify_registers_the_settings_and_a_provider_named_frontify()
    {
        var provider = Start();

        Assert.IsType<FrontifyImageProvider>(provider);
        Assert.Equal(server.Host, _services.GetRequiredService<FrontifySettings>().Host);
    }

    [Fact]
    public void FrontifySettings_refuses_a_blank_host_or_token()
    {
        Assert.Throws<ArgumentNullException>(() => new FrontifySettings(" ", "token"));
        Assert.Throws<ArgumentNullException>(() => new FrontifySettings("host", ""));
    }

    [Fact]
    public void Options_build_the_brand_library_collection_tree()
    {
        // With a page size of 7, the Assert.All below shows that MaxSearchResultSize is copied
        // into every option at every level.
        var provider = Start(pageSize: 7);

        var acme = provider.Options[0];
        Assert.Equal(["frontify_brand_brand-acme", "frontify_brand_brand-globex"], provider.Options.Select(option => option.Id));
        Assert.Equal(["📂", "🗄️ Photos", "🗄️ Logos"], acme.Children.Select(option => option.DisplayName));
        Assert.Equal(["🔎", "📁 Summer", "📁 Winter"], acme.Children[1].Children.Select(option => option.DisplayName));
        Assert.Equal(["📁 Brand marks"], acme.Children[2].Children.Select(option => option.DisplayName));
        Assert.All(Flatten(provider.Options), option => Assert.Equal(7, ((FrontifyImageProviderOption)option).SearchResultPageSize));
    }

    [Fact]
    public void Options_keep_only_the_configured_brands_and_libraries()
    {
        Assert.Equal(["frontify_brand_brand-globex"], Start(settings => settings.Brands = ["brand-globex"]).Options.Select(option => option.Id));
        // Blank brand IDs act as no filter, so both brands come back.
        Assert.Equal(2, Start(settings => settings.Brands = ["", " "]).Options.Count);

        var acme = Start(settings => settings.Libraries = ["lib-logos"]).Options[0];
        Assert.Equal(["frontify_library_lib-logos"], acme.Children.Select(option => option.Id));
    }

    [Fact]
    public void Options_are_empty_when_the_token_is_refused_and_built_again_once_it_is_taken()
    {
        // The server answers a wrong token with 401, and the provider then shows no options.
        var provider = Start(token: "wrong-token");
        Assert.Empty(provider.Options);

        // The token is changed on the same registered settings object. Reading Options again gives
        // two brands, so the empty tree was not kept.
        _services.GetRequiredService<FrontifySettings>().Token = "test-token";
        Assert.Equal(2, provider.Options.Count);
    }

    [Fact]
    public async Task SearchAsync_in_a_collection_filters_by_term_workflow_and_page_size()
    {
        // With a page size of 1, page 1 and page 2 of the winter collection each hold one image,
        // and no page number gives the first page.
        var provider = Start(pageSize: 1);

        Assert.Equal(["img-beach"], await Search(provider, "frontify_collection_col-summer", ""));
        Assert.Equal(["img-sled"], await Search(provider, "frontify_collection_col-winter", "", 1));
        Assert.Equal(["img-ski"], await Search(provider, "frontify_collection_col-winter", "", 2));
        // Start() builds new services with the default page size of 20.
        Assert.Equal(["img-ski"], await Search(Start(), "frontify_collection_col-winter", "slope"));
    }

    [Fact]
    public async Task SearchAsync_in_a_library_joins_words_and_keeps_approved_images_of_known_extensions()
    {
        var provider = Start();

        Assert.Equal(["img-beach", "img-sled"], await Search(provider, "frontify_library_lib-photos_everything", "red"));
        // Both words must match an image, so "red snow" narrows "red" down to the sled.
        Assert.Equal(["img-sled"], await Search(provider, "frontify_library_lib-photos", "red snow"));
        Assert.Equal(["img-press"], await Search(provider, "frontify_brand_brand-globex", "team"));
        // Under Acme, the plain brand option finds nothing for "red", while its _everything option
        // with no words finds all three images.
        Assert.Empty(await Search(provider, "frontify_brand_brand-acme", "red"));
        Assert.Equal(["img-beach", "img-sled", "img-logo"], await Search(provider, "frontify_brand_brand-acme_everything", ""));
        Assert.Equal(["img-sled"], await Search(Start(pageSize: 1), "frontify_library_lib-photos", "red", 2));
        // Searching with no option at all fails with this exception type.
        await Assert.ThrowsAsync<BadHttpRequestException>(() => provider.SearchAsync("red"));
    }

    [Fact]
    public async Task GetAsync_returns_and_caches_the_asset_and_fails_for_an_unknown_id()
    {
        var provider = Start();

        var asset = (FrontifyImageProviderAsset)await provider.GetAsync("img-beach");
        Assert.Equal(("Red umbrella on the beach", "jpg", "Red umbrella", "frontify"), (asset.Name, asset.FileExtension, asset.AlternateText, asset.Provider));
        // The second call gives the same object, so it came from the cache. The memory cache keeps
        // an entry only when the eviction policy has an expiration.
        Assert.Same(asset, await provider.GetAsync("img-beach"));
        // xUnit's ThrowsAsync<T> needs exactly Exception, not a subclass.
        await Assert.ThrowsAsync<Exception>(() => provider.GetAsync("img-unknown"));
    }

    [Fact]
    public async Task GetUrlAsync_returns_the_download_url()
    {
        Assert.Equal($"https://{server.Host}/files/img-logo", await Start().GetUrlAsync("img-logo"));
    }

    [Fact]
    public async Task DownloadAsync_returns_the_bytes_and_mime_type()
    {
        var data = await Start().DownloadAsync("img-sled");

        Assert.Equal("image/gif", data.MimeType);
        // The bytes must equal the file the server serves from its data directory.
        Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory, "data", "sled.gif")), data.Bytes);
    }

    [Fact]
    public async Task AlternateText_is_the_description_or_null()
    {
        var generator = Start().AlternateTextGenerator;

        Assert.Equal("The Acme logo in black", await generator.GenerateAsync("img-logo", "frontify", CultureInfo.InvariantCulture));
        // An image without a description gives null, and so does a provider name other than
        // frontify.
        Assert.Null(await generator.GenerateAsync("img-sled", "frontify", CultureInfo.InvariantCulture));
        Assert.Null(await generator.GenerateAsync("img-logo", "other", CultureInfo.InvariantCulture));
    }

    [Fact]
    public async Task Writes_are_refused()
    {
        var provider = Start();

        // Null arguments are enough, since both methods must refuse before they use them.
        await Assert.ThrowsAsync<NotSupportedException>(() => provider.UpdateAsync(null));
        await Assert.ThrowsAsync<NotSupportedException>(() => provider.UploadAsync(null, null));
    }
}
