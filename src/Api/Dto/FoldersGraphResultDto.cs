/*
 * Deserialization target for GetFoldersAsync, with one class for each level of the folder
 * response; property names follow the aliases used in the query.
 */
namespace AdaptiveImages.Frontify.Api.Dto;

/// <summary>
/// Type hierarchy representation for the folders GRAPH API query response. 
/// </summary>
internal class FoldersGraphResultDto
{
    public LibraryWrapperDto Data { get; set; } = default!;
}

internal class LibraryWrapperDto
{
    public LibraryFoldersDto Library { get; set; } = default!;
}

internal class LibraryFoldersDto
{
    /// <summary>
    /// Filled from the folderTree alias that the query gives to browse.
    /// </summary>
    public FolderTreeDto FolderTree { get; set; } = default!;
}

internal class FolderTreeDto
{
    public FolderListDto Folders { get; set; } = default!;
}

internal class FolderListDto
{
    public List<FolderItemDto> Items { get; set; } = default!;
}

internal class FolderItemDto
{
    public string Name { get; set; } = default!;
    public string Id { get; set; } = default!;
    /// <summary>
    /// Filled from the subfolders alias. Only one nested level is requested, so SubfolderItemDto
    /// has no children of its own.
    /// </summary>
    public SubfolderListDto Subfolders { get; set; } = default!;
}

internal class SubfolderListDto
{
    public List<SubfolderItemDto> Items { get; set; } = default!;
}

internal class SubfolderItemDto
{
    public string Id { get; set; } = default!;
    public string Name { get; set; } = default!;
}
