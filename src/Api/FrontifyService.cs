/*
 * Wraps the asset service's GraphQL API for the image picker. Each lookup builds query text, sends
 * it through GraphUtilities.Query over the injected HttpClient, and maps the DTO tree it gets back
 * onto Brand, Library, Collection, Folder and Asset objects. Caller-supplied IDs and search text
 * go through GraphUtilities.Escape before being spliced into that text. Both search methods fetch
 * one page, drop images with an unapproved workflow task in FilterByWorkflowState, and then cut
 * the result down to the page size. Image bytes come separately from Download on a second
 * HttpClient, and all fields are readonly, so calls need no particular order.
 */
using AdaptiveImages.Frontify.Api.Dto;
using Microsoft.Extensions.Logging;

namespace AdaptiveImages.Frontify.Api;

/// <summary>
/// Frontify asset handling service class. 
/// </summary>
internal class FrontifyService
{
    /// <summary>
    /// Client that GraphQL queries are posted to; GraphUtilities.Query posts to an empty relative
    /// URI, so this client's BaseAddress has to be the API endpoint.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly FrontifySettings _settings;
    private readonly ILogger<FrontifyService> _logger;
    private readonly HttpClient _downloadClient;

    public FrontifyService(HttpClient httpClient, FrontifySettings settings, ILogger<FrontifyService> logger)
    {
        _httpClient = httpClient;
        // Kept apart from _httpClient because Download requests full asset URLs rather than the
        // GraphQL endpoint; it is created here and used only by Download.
        _downloadClient = new HttpClient();
        _settings = settings;
        _logger = logger;
    }

    /// <summary>
    /// Retrieves the brands, libraries and, collections in preconfigured workspace.
    /// </summary>
    /// <returns>Brands in Frontify portal.</returns>
    public async Task<IEnumerable<Brand>> GetBrandsAsync()
    {
        _logger.LogInformation("Retrieving brands, libraries, and collections...");

        // Requests every brand, with only the first page of up to 100 libraries per brand, each
        // library's __typename, and its collections.
        var result = await GraphUtilities.Query<BrandLibrariesResponseDto>(@"
            query BrandLibraries {
              brands {
                id
                name
                libraries(limit: 100, page: 1) {
                  items {
                    __typename
                    name
                    id
                    collections {
                      items {
                        id
                        name
                      }
                    }
                  }
                }
                id
                name
              }
            }
        ", _httpClient);

        // Query already throws on a non-success status, so this covers a successful response whose
        // body is null or carries no data; the caller gets an empty sequence.
        if (result?.Data == null)
        {
            return Array.Empty<Brand>();
        }

        var brands = new List<Brand>();
        foreach (var brandDto in result.Data.Brands)
        {
            var brand = new Brand(brandDto.Id, brandDto.Name);

            // A brand with no libraries is still added, with an empty Libraries list.
            foreach (var libraryDto in brandDto?.Libraries?.Items.ToArray() ?? [])
            {
                if (libraryDto.Type != "MediaLibrary") continue; // skip unknown items here for now

                var library = new Library(libraryDto.Id, libraryDto.Name);

                foreach (var collectionDto in libraryDto.Collections.Items)
                {
                    library.Collections.Add(new Collection(collectionDto.Id, collectionDto.Name));
                }

                brand.Libraries.Add(library);
            }

            brands.Add(brand);
        }

        return brands;
    }

    /// <summary>
    /// Retrieves the root folders and all subfolders in the specified Frontify library.
    /// </summary>
    /// <param name="libraryId">ID of the Frontify library to get root folder for.</param>
    /// <returns>Returns all folders in Frontify portal.</returns>
    public async Task<IEnumerable<Folder>> GetFoldersAsync(string libraryId)
    {
        _logger.LogInformation("Retrieving folders...");

        // The escaped library ID is concatenated into the string literal. Only root folders and
        // their direct subfolders are selected, so the tree is at most two levels deep.
        var result = await GraphUtilities.Query<FoldersGraphResultDto>(@"
            query LibraryFolders {
              library(id: """ + GraphUtilities.Escape(libraryId) + @""") {
                folderTree: browse {
                  folders {
                    items {
                      name
                      id
                      subfolders: folders {
                        items {
                          id
                          name
                        }
                      }
                    }
                  }
                }
              }
            }
        ", _httpClient);

        // As in GetBrandsAsync, a response without data yields an empty sequence.
        if (result?.Data == null)
        {
            return Array.Empty<Folder>();
        }

        var folders = new List<Folder>();
        // FolderTree and Subfolders are filled from the folderTree and subfolders aliases in the
        // query above.
        foreach (var folderDto in result.Data.Library.FolderTree.Folders.Items)
        {
            var folder = new Folder(folderDto.Id, folderDto.Name);
            foreach (var subFolderDto in folderDto.Subfolders.Items)
            {
                folder.Subfolders.Add(new Folder(subFolderDto.Id, subFolderDto.Name));
            }
            folders.Add(folder);
        }

        return folders;
    }

    /// <summary>
    /// Retrieves the collections in the specified Frontify library.
    /// </summary>
    /// <param name="libraryId">ID of the Frontify library to get collections for.</param>
    /// <returns>Returns all collections in Frontify portal.</returns>
    public async Task<IEnumerable<Collection>> GetCollectionsAsync(string libraryId)
    {
        _logger.LogInformation("Retrieving collections...");

        // The ... on Collection fragment selects id and name for the items that are collections.
        var result = await GraphUtilities.Query<CollectionsGraphResultDto>(@"
            query Collections {
              library(id: """ + GraphUtilities.Escape(libraryId) + @""") {
                collections {
                  items {
                        ... on Collection {
                          id
                          name
                        }
                      }
                }
              }
            }
        ", _httpClient);

        if (result?.Data == null)
        {
            return Array.Empty<Collection>();
        }
                     
        // Select is deferred, so Collection objects are built when the caller enumerates, and
        // built again on every further enumeration.
        return result.Data.Library.Collections.Items.Select(x =>
        {
            return new Collection(x.Id, x.Name);
        });
    }

    /// <summary>
    /// Performs asset search in Frontify portal in given folder.
    /// </summary>
    /// <remarks>Uses Frontify Search API.</remarks>
    /// <param name="libraryId">ID of the Frontify library to search.</param>
    /// <param name="folderId">ID of the folder to search in.</param>
    /// <param name="search">The search term to search for.</param>
    /// <param name="page">Number of the page to return.</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>Returns the search result.</returns>
    public async Task<IEnumerable<Asset>> SearchInFolderAsync(string libraryId, string? folderId, string search, int page = 1, int pageSize = 50)
    {
        // Only the library ID is required; folderId and search may be null or blank.
        if (String.IsNullOrWhiteSpace(libraryId))
        {
            throw new ArgumentNullException(nameof(libraryId), "Library ID must be specified.");
        }

        // Each space-separated word becomes a term joined with AND, so "red car" turns into "red
        // AND car". A null search stays null.
        var searchExpression = search != null
            ? String.Join(" AND ", search.Split(' '))
            : null;

        // With a blank folderId this stays null and no inFolder clause appears, so the search
        // covers the whole library. Otherwise the escaped ID is inserted into the query object.
        var inFolderParameter = !String.IsNullOrWhiteSpace(folderId)
            ? @"
            inFolder: {
                        id: """ + GraphUtilities.Escape(folderId) + @"""
                    }
            "
            : null;

        _logger.LogDebug("Searching folder '{FolderId}' for: {SearchExpression}", folderId, searchExpression);

        // Fetches the page size, capped at 100, so that the server's pages follow one another
        // without gaps. For example, pageSize 30 asks for 30 and pageSize 120 asks for 100.
        var limit = Math.Min(100, pageSize);

        // In the $$ raw string, interpolation needs double braces, so single braces stay literal
        // GraphQL. The filter keeps jpg, png, tif and gif files, and items are aliased as images
        // to match AssetsDto.
        var result = await GraphUtilities.Query<SearchImagesResponseWrapperDto>(
            $$"""
                query SearchImages {
                    library(id: "{{GraphUtilities.Escape(libraryId)}}") {
                    assets(page: {{page}}, limit: {{limit}}, query: {
                        search: "{{GraphUtilities.Escape(searchExpression)}}"
                        {{inFolderParameter}}
                        filter: {
                            orConditions: [
                                {
                                    type: FILE_EXTENSION, 
                                    operator: IS
                                    value: "jpg"
                                },
                                {
                                    type: FILE_EXTENSION, 
                                    operator: IS
                                    value: "png"
                                },
                                {
                                    type: FILE_EXTENSION, 
                                    operator: IS
                                    value: "tif"
                                },
                                {
                                    type: FILE_EXTENSION, 
                                    operator: IS
                                    value: "gif"
                                }
                            ]
                        }
                        }) {
                        total
                        page
                        limit
                        images: items {
                        ... on Image {
                            id
                            title
                            filename
                            extension
                            width
                            height
                            size
                            focalPoint
                            description
                            alternativeText
                            tags {
                                value
                            }
                            copyright {
                                notice
                            }
                            location {
                                folder {
                                    name
                                }
                            }
                            status
                            workflowTask {
                                status {
                                    name
                                }
                            }
                            downloadUrl
                            thumbnailUrl
                            }
                        }
                    }
                    }
                }
        """, _httpClient);

        if (result?.Data?.Library == null)
        {
            return Array.Empty<Asset>();
        }

        // Filtering runs before the page is cut, so a page can hold fewer than pageSize assets
        // when many images are unapproved.
        var assets = FilterByWorkflowState(result.Data.Library.Assets.Images);

        // Take and Select are deferred, so Asset objects are created as the caller enumerates.
        return assets
            .Take(pageSize)
            .Select(dto => new Asset(dto));
    }

    /// <summary>
    /// Performs asset search in Frontify portal in given collection.
    /// </summary>
    /// <remarks>Uses Frontify Search API.</remarks>
    /// <param name="libraryId">ID of the Frontify library to search.</param>
    /// <param name="collectionId">ID of the collection to search in.</param>
    /// <param name="search">The search term to search for.</param>
    /// <param name="page">Number of the page to return.</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>Returns the search result.</returns>
    public async Task<IEnumerable<Asset>> SearchInCollectionAsync(string libraryId, string collectionId, string? search = null, int page = 1, int pageSize = 50)
    {
        if (String.IsNullOrWhiteSpace(libraryId))
        {
            throw new ArgumentNullException(nameof(libraryId), "Library ID must be specified.");
        }

        _logger.LogDebug("Searching collection '{CollectionId}' for: {SearchExpression}", collectionId, search);

        // Same limit rule as the folder search: the page size, capped at 100.
        var limit = Math.Min(100, pageSize);

        // Fetches the collection as a node aliased library, so the response has the same
        // Data.Library.Assets.Images shape and reuses SearchImagesResponseWrapperDto. The
        // collectionId and collectionName aliases have no matching DTO properties. Unlike the
        // folder search, the trimmed term is passed as is, no extension filter is set, and
        // hasNextPage is requested.
        var result = await GraphUtilities.Query<SearchImagesResponseWrapperDto>(
            $$"""
            query ImagesInCollection {
                library: node(id: "{{GraphUtilities.Escape(collectionId)}}") {
                    ... on Collection {
                        collectionId: id
                        collectionName: name
                        assets(page: {{page}}, limit: {{limit}}, query:{term: "{{GraphUtilities.Escape(search?.Trim())}}"}) {
                            total
                            page
                            limit
                            hasNextPage
                            images: items {
                                ... on Image {
                                id
                                title
                                width
                                height
                                size
                                filename
                                tags {
                                    value
                                }
                                description
                                alternativeText
                                copyright {
                                    notice
                                }
                                focalPoint
                                thumbnailUrl
                                downloadUrl
                                status,
                                workflowTask {
                                    status {
                                        name
                                    }
                                }
                                }
                            }
                        }
                    }
                }
            }
        """, _httpClient);

        if (result?.Data?.Library == null)
        {
            return Array.Empty<Asset>();
        }

        // Applies the same workflow filter as SearchInFolderAsync.
        var assets = FilterByWorkflowState(result.Data.Library.Assets.Images);

        return assets
            .Take(pageSize)
            .Select(dto => new Asset(dto));
    }

    /// <summary>
    /// Gets the specified asset through query.
    /// </summary>
    /// <param name="id">The ID of the asset to retrieve.</param>
    /// <returns>Returns the specified Frontify asset as <see cref="Asset"/>.</returns>
    public async Task<Asset?> GetAssetAsync(string id)
    {
        // A null or blank ID is rejected before any request is made.
        if (String.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentNullException(nameof(id), "Asset ID must be specified.");
        }

        _logger.LogInformation("Retrieving asset ID {AssetId}...", id);

        // Selects the same image fields as the folder search, which covers every property that
        // ToAsset reads.
        var result = await GraphUtilities.Query<GetAssetResponse>(@"
            query GetAsset {
              asset(id: """ + GraphUtilities.Escape(id) + @""") {
                ... on Image {
                    id
                    title
                    filename
                    extension
                    width
                    height
                    size
                    focalPoint
                    description
                    alternativeText
                    tags {
                      value
                    }
                    copyright {
                      notice
                    }
                    location {
                        folder {
                            name
                        }
                    }
                    status
                    workflowTask {
                        status {
                            name
                        }
                    }
                    downloadUrl
                    thumbnailUrl
                }
              }
            }
        ", _httpClient);

        // Yields null when the response, its data or its asset is missing; otherwise
        // ImageDto.ToAsset builds the result.
        return result?.Data?.Asset?.ToAsset();
    }

    /// <summary>
    /// Reads the whole response body for url into memory through the separate download client.
    /// GetByteArrayAsync throws HttpRequestException on a non-success status.
    /// </summary>
    public async Task<byte[]> Download(string url)
    {
        _logger.LogInformation("Downloading image provider asset: {url}", url);

        return await _downloadClient.GetByteArrayAsync(url);
    }

    /// <summary>
    /// Keeps an image when it has no workflow task, or when its task's status name is exactly
    /// "Approved" (ordinal, case-sensitive comparison).
    /// </summary>
    static IEnumerable<ImageDto> FilterByWorkflowState(IEnumerable<ImageDto> images) => images
        .Where(image => image.WorkflowTask == null || image.WorkflowTask.Status.Name == "Approved");
}
