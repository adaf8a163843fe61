/*
 * Deserialization target for the single-asset query; GetAssetAsync maps Data.Asset through
 * ToAsset.
 */
namespace AdaptiveImages.Frontify.Api.Dto;
    
/// <summary>
/// Top level
/// </summary>
internal class GetAssetResponse
{
    public AssetWrapper Data { get; set; } = default!;
}

internal class AssetWrapper
{
    public ImageDto Asset { get; set; } = default!;
}
