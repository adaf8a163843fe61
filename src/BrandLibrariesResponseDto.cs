/*
 * Shapes of a brand lookup response for System.Text.Json, nesting each brand's libraries and each
 * library's collections under Data.
 */
using System.Collections.Generic;

internal class BrandLibrariesResponseDto
{
    public DataDto Data { get; set; }
}

internal class DataDto
{
    public List<BrandDto> Brands { get; set; }
}

internal class BrandDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public LibrariesDto Libraries { get; set; }
}

internal class LibrariesDto
{
    public List<LibraryItemDto> Items { get; set; }
}

internal class LibraryItemDto
{
    /// <summary>
    /// Binds the JSON property "__typename" to Type, telling which kind of item the library entry
    /// is.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("__typename")]
    public string Type { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }
    public CollectionsDto Collections { get; set; }
}

internal class CollectionsDto
{
    public List<CollectionItemDto> Items { get; set; }
}

internal class CollectionItemDto
{
    public string Id { get; set; }
    public string Name { get; set; }
}
