/*
 * Deserialization target for GetCollectionsAsync, with one class for each level of the collections
 * response down to the item list.
 */
namespace AdaptiveImages.Frontify.Api.Dto;
    
/// <summary>
/// Representation type.
/// </summary>
/// <remarks>JSON path: "Data.Library.Collections.Items"</remarks>
internal class CollectionsGraphResultDto
{
    public LibraryCollectionsWrapperDto Data { get; set; } = default!;
}

internal class LibraryCollectionsWrapperDto
{
    public LibraryCollectionsDto Library { get; set; } = default!;
}

internal class LibraryCollectionsDto
{
    public CollectionsDto Collections { get; set; } = default!;
}

internal class CollectionsDto
{
    /// <summary>
    /// GetCollectionsAsync turns each item into one Collection.
    /// </summary>
    public List<CollectionItemDto> Items { get; set; } = default!;
}
