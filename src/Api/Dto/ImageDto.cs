/*
 * Image fields shared by the search and single-asset queries, with ToAsset building the Asset that
 * GetAssetAsync returns.
 */
namespace AdaptiveImages.Frontify.Api.Dto;

internal class ImageDto
{
    public string Id { get; set; } = default!;
    public string Title { get; set; } = default!;
    public string Filename { get; set; } = default!;
    public string Extension { get; set; } = default!;
    public int Width { get; set; }
    public int Height { get; set; }
    public long Size { get; set; }
    public string FocalPoint { get; set; } = default!;
    public string Description { get; set; } = default!;
    public string AlternativeText { get; set; } = default!;
    public List<TagDto> Tags { get; set; } = default!;
    public CopyrightDto Copyright { get; set; } = default!;
    public ImageLocationDto Location { get; set; } = default!;
    public string Status { get; set; } = default!;
    /// <summary>
    /// Null when the image has no workflow task, which FilterByWorkflowState treats as approved.
    /// </summary>
    public WorkflowTaskWrapperDto WorkflowTask { get; set; } = default !;

    public string DownloadUrl { get; set; } = default !;
    public string ThumbnailUrl { get; set; } = default !;
    
    public Asset ToAsset() => new Asset(Id, Title) {
        Width = Width,
        Height = Height,
        Filesize = Size,
        Description = Description,
        AlternateText = AlternativeText,
        Filename = Filename,
        Copyright = Copyright.Notice,
        Url = DownloadUrl,
        FileExtension = Extension,
        Keywords = Tags.Select(x => x.Value).ToArray(),
        ThumbnailUrl = ThumbnailUrl,
    };
}

internal class TagDto
{
    public string Value { get; set; } = default!;
}

internal class CopyrightDto
{
    public string Notice { get; set; } = default!;
}

internal class ImageLocationDto
{
    public FolderDto Folder { get; set; } = default!;
}

internal class FolderDto
{
    public string Name { get; set; } = default!;
}
