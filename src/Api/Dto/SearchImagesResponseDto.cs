/*
 * Deserialization target shared by both search queries. The nesting follows the data, library and
 * assets levels of the response, and Images receives the items aliased as images.
 */
namespace AdaptiveImages.Frontify.Api.Dto;

/// <summary>
/// DTO for Frontify search image GraphQL API query result. Wrapper class.
/// </summary>
internal class SearchImagesResponseWrapperDto
{
    public SearchImagesResponseDto Data { get; set; } = default!;
}
    
/// <summary>
/// DTO for Frontify search image GraphQL API query result.
/// </summary>
internal class SearchImagesResponseDto
{
    public LibraryDto Library { get; set; } = default!;
}

/// <summary>
/// DTO for Frontify search image GraphQL API query result, starting with images.
/// </summary>
internal class LibraryDto
{
    public AssetsDto Assets { get; set; } = default!;
}

internal class AssetsDto
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// Only the collection search requests hasNextPage; after the folder search it stays false.
    /// </summary>
    public bool HasNextPage { get; set; }
    public List<ImageDto> Images { get; set; } = default!;
}
