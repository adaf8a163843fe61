/*
 * Stand-in for the image module's provider contracts (the host program is not served by any
 * registry). Only the members that the Frontify provider and its start call are here.
 */
namespace AdaptiveImages.Providers;

public interface IImageProvider
{
    string Name { get; }
    string DisplayName { get; }
    ImageProviderMetaDataProperty MetadataProperties { get; }
    IList<IImageProviderOption> Options { get; }
    AlternateText.IAlternateTextGenerator AlternateTextGenerator { get; set; }
    Task<IImageProviderAssetData> DownloadAsync(string id);
    Task<IImageProviderAsset> GetAsync(string id);
    Task<string> GetUrlAsync(string id);
    Task<IList<IImageProviderAsset>> SearchAsync(string criteria, IEnumerable<IImageProviderOption> options = null, int? searchResultPage = default);
    Task<IImageProviderAsset> UpdateAsync(IImageProviderAsset metadata, IEnumerable<IImageProviderOption> options = null);
    Task<IImageProviderAsset> UploadAsync(IImageProviderAsset metadata, IImageProviderAssetData payload, IEnumerable<IImageProviderOption> options = null);
}

[Flags]
public enum ImageProviderMetaDataProperty
{
    ReadOnly = 1,
    WriteAlternateText = 2,
    WriteTags = 4
}

[Flags]
public enum ImageProviderOptionCapability
{
    BrowseChildItems = 1,
    BrowseFilesInFolder = 2
}

public interface IImageProviderOption
{
    string Id { get; }
    string DisplayName { get; }
    IList<IImageProviderOption> Children { get; }
}

public class ImageProviderOption : IImageProviderOption
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public IList<IImageProviderOption> Children { get; } = new List<IImageProviderOption>();
    public ImageProviderOptionCapability Capabilities { get; set; }
    public int? SearchResultPageSize { get; set; }
}

public interface IImageProviderAsset
{
    string Id { get; }
    string Name { get; }
    string Description { get; }
}

public class ImageProviderAsset : IImageProviderAsset
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public long Filesize { get; set; }
    public string Copyright { get; set; }
    public string Description { get; set; }
    public string Filename { get; set; }
    public string[] Keywords { get; set; }
    public string Thumbnail { get; set; }
    public string Provider { get; set; }
}

public interface IImageProviderAssetData
{
    string MimeType { get; }
    byte[] Bytes { get; }
}

public class ImageProviderAssetData : IImageProviderAssetData
{
    public string MimeType { get; set; }
    public byte[] Bytes { get; set; }
}

/// <summary>
/// Keeps the registered providers in order; Resolve gives the first one with the name, or null.
/// </summary>
public class ImageProviderFactory
{
    private readonly List<IImageProvider> _providers = [];

    public static ImageProviderFactory Instance { get; } = new();

    public void Register(IImageProvider provider)
    {
        lock (_providers) _providers.Add(provider);
    }

    public IImageProvider Resolve(string name)
    {
        lock (_providers) return _providers.FirstOrDefault(provider => provider.Name == name);
    }
}
