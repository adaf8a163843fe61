/*
 * Exposes the Frontify asset library to the image module as a read-only provider. Options builds a
 * cached browse tree of brands, their libraries and each library's collections, filtered by
 * FrontifySettings. Each node carries the IDs that SearchAsync later reads from the last selected
 * option to pick a collection or folder search. GetAsync fetches and caches single assets, and
 * DownloadAsync, GetUrlAsync and the alternate text generator all go through it. Dependencies are
 * static Injected fields, so the instance that ServiceCollectionExtensions creates with new needs
 * no constructor arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdaptiveImages.Configuration;
using AdaptiveImages.Frontify.Api;
using AdaptiveImages.Providers;
using AdaptiveImages.Providers.AlternateText;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace AdaptiveImages.Frontify
{
    public class FrontifyImageProvider : IImageProvider
    {
        /// <summary>
        /// Shared by every instance and resolved through the service locator when .Service is read.
        /// </summary>
        private static readonly Injected<IAddonSettings> _addonSettings;
        private static readonly Injected<FrontifyService> _frontify;
        private static readonly Injected<FrontifySettings> _frontifySettings;
        private static readonly Injected<ISynchronizedObjectInstanceCache> _cache;
        private static readonly Injected<ILogger<FrontifyImageProvider>> _logger;

        public string Name => "frontify";
        public string DisplayName => "Frontify";
        public ImageProviderMetaDataProperty MetadataProperties => ImageProviderMetaDataProperty.WriteAlternateText | ImageProviderMetaDataProperty.ReadOnly | ImageProviderMetaDataProperty.WriteTags;
        private static FrontifySettings Settings => _frontifySettings.Service;

        /// <summary>
        /// Cached under one key per provider name with a one-hour sliding expiry, together with
        /// whether the build completed; a failed build is not cached. ReadStrategy.Wait
        /// makes concurrent readers wait for a single build rather than each one calling Frontify.
        /// The factory delegate is synchronous, so each service call is waited on with
        /// GetAwaiter().GetResult().
        /// </summary>
        public IList<IImageProviderOption> Options => _cache.Service.ReadThrough($"AdaptiveImages_{Name}_Options", () =>
        {
            var options = new List<IImageProviderOption>();
            var complete = true;

            try
            {
                int pageSize = _addonSettings.Service.MaxSearchResultSize;
                var brands = _frontify.Service.GetBrandsAsync().GetAwaiter().GetResult();
                foreach (var brand in brands)
                {
                    // A brand is kept when Settings.Brands holds no non-blank ID, or when it lists
                    // this brand's ID. For example, Brands = ["", " "] counts as empty and keeps
                    // every brand, while ["b1"] keeps only b1.
                    if ((!Settings.Brands.Any(brandId => !string.IsNullOrWhiteSpace(brandId)) ||
                        Settings.Brands.Contains(brand.Id)))
                    {
                        // LibraryId is set only for a brand with exactly one library, so searching
                        // on the brand node goes straight to that library; with zero or several
                        // libraries it stays null.
                        var brandOption = new FrontifyImageProviderOption
                        {
                            Id = $"{Name}_brand_{brand.Id}",
                            DisplayName = $"🎨 {brand.Name}",
                            BrandId = brand.Id,
                            LibraryId = brand.Libraries.Count == 1 ? brand.Libraries.First().Id : default,
                            SearchResultPageSize = pageSize
                        };
                        if (brand.Libraries.Count > 1 && Settings.Libraries.Count == 0)
                        {
                            brandOption.Children.Add(new FrontifyImageProviderOption { Id = $"{Name}_brand_{brand.Id}_everything", BrandId = brand.Id, DisplayName = "📂", SearchResultPageSize = pageSize });
                        }
                        foreach (var library in brand.Libraries)
                        {
                            // Same rule as the brand filter: libraries are kept when no non-blank
                            // library ID is configured or this ID is listed.
                            if (!Settings.Libraries.Any(libraryId => !string.IsNullOrWhiteSpace(libraryId)) ||
                            Settings.Libraries.Contains(library.Id))
                            {
                                var libraryOption = new FrontifyImageProviderOption { Id = $"{Name}_library_{library.Id}", LibraryId = library.Id, DisplayName = $"🗄️ {library.Name}", SearchResultPageSize = pageSize };
                                // Makes one collection request per kept library; a null result is
                                // treated as having no collections.
                                var collections = _frontify.Service.GetCollectionsAsync(library.Id).GetAwaiter().GetResult() ?? [];
                                // A library-wide search entry is offered only when the library has
                                // at least two collections.
                                if (collections.Count() > 1)
                                {
                                    libraryOption.Children.Add(new FrontifyImageProviderOption { Id = $"{Name}_library_{library.Id}_everything", LibraryId = library.Id, DisplayName = "🔎", SearchResultPageSize = pageSize });
                                }
                                foreach (var collection in collections)
                                {
                                    var collectionOption = new FrontifyImageProviderOption
                                    {
                                        Id = $"{Name}_collection_{collection.Id}",
                                        LibraryId = library.Id,
                                        CollectionId = collection.Id,
                                        DisplayName = $"📁 {collection.Name}",
                                        SearchResultPageSize = pageSize
                                    };
                                    libraryOption.Children.Add(collectionOption);
                                }
                                brandOption.Children.Add(libraryOption);
                            }
                        }
                        options.Add(brandOption);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure ends the build, which returns the options added so far (possibly
                // none) without caching them, so the next read builds again; the error is logged,
                // not rethrown.
                _logger.Service.LogError(exc, "Failed to retrieve Frontify brands, libraries, or collections.");
                complete = false;
            }

            return Tuple.Create(options, complete);
        }, result =>
        {
            return result.Item2 ? new CacheEvictionPolicy(TimeSpan.FromHours(1), CacheTimeoutType.Sliding) : CacheEvictionPolicy.Empty;
        }, ReadStrategy.Wait).Item1;

        /// <summary>
        /// Settable so another generator can replace the description-based default.
        /// </summary>
        public IAlternateTextGenerator AlternateTextGenerator { get; set; } = new FrontifyAlternateTextGenerator();

        /// <summary>
        /// GetAsync only produces FrontifyImageProviderAsset instances, so the cast holds. The
        /// bytes come from the asset's download URL, and the MIME type is built from the extension:
        /// "png" gives image/png, while jpg, tif and svg get image/jpeg, image/tiff and image/svg+xml.
        /// </summary>
        public async Task<IImageProviderAssetData> DownloadAsync(string id)
        {
            var asset = (FrontifyImageProviderAsset)await GetAsync(id);
            var bytes = await _frontify.Service.Download(asset.Url);
            return new ImageProviderAssetData
            {
                MimeType = asset.FileExtension switch
                {
                    "jpg" => "image/jpeg",
                    "tif" => "image/tiff",
                    "svg" => "image/svg+xml",
                    _ => $"image/{asset.FileExtension}"
                },
                Bytes = bytes
            };
        }

        /// <summary>
        /// Each asset is cached for five minutes, sliding, under a key that contains its ID, with
        /// concurrent readers waiting on one fetch. A null answer from the service becomes an
        /// exception, so callers never receive null.
        /// </summary>
        public async Task<IImageProviderAsset> GetAsync(string id) => _cache.Service.ReadThrough($"AdaptiveImages_{Name}_Asset_{id}", () =>
        {
            return _frontify.Service.GetAssetAsync(id).GetAwaiter().GetResult()?.ToImageProviderAsset(Name) ?? throw new Exception($"Failed to retrieve asset with ID {id}.");
        }, asset =>
        {
            if (asset is null) return CacheEvictionPolicy.Empty;
            return new CacheEvictionPolicy(TimeSpan.FromMinutes(5), CacheTimeoutType.Sliding);
        }, ReadStrategy.Wait);

        public async Task<string> GetUrlAsync(string id)
        {
            var asset = await GetAsync(id);

            if (asset is FrontifyImageProviderAsset frontifyAsset) return frontifyAsset.Url;
            throw new Exception("Unexpected asset type.");
        }

        /// <summary>
        /// The last option in the sequence sets the scope; a missing or non-Frontify option is
        /// rejected as a bad request.
        /// </summary>
        public async Task<IList<IImageProviderAsset>> SearchAsync(string criteria, IEnumerable<IImageProviderOption> options = null, int? searchResultPage = default)
        {
            var providerOption = options?.LastOrDefault()
                as FrontifyImageProviderOption ?? throw new BadHttpRequestException("No provider option specified");

            // The FrontifyImageProviderOption constructor always sets BrowseFilesInFolder, so
            // blank criteria still browse. Only an option whose capabilities were changed
            // afterwards returns nothing for blank criteria.
            if (!providerOption.Capabilities.HasFlag(ImageProviderOptionCapability.BrowseFilesInFolder) && string.IsNullOrWhiteSpace(criteria)) return [];

            // Options without a library, such as a brand node with several libraries, return an
            // empty list, except the brand's 📂 entry below.
            if (providerOption.LibraryId is not null)
            {
                // Collection nodes search within their collection. Library nodes search by
                // FolderId, which Options never sets. A missing page defaults to 1 and a missing
                // page size to 20.
                if (providerOption.CollectionId is not null)
                {
                    var assets = new List<IImageProviderAsset>();
                    assets.AddRange((await _frontify.Service.SearchInCollectionAsync(providerOption.LibraryId, providerOption.CollectionId, criteria, searchResultPage ?? 1, providerOption.SearchResultPageSize ?? 20)).Select(x => x.ToImageProviderAsset(Name)));
                    return assets;
                }
                else
                {
                    var assets = new List<IImageProviderAsset>();
                    assets.AddRange((await _frontify.Service.SearchInFolderAsync(providerOption.LibraryId, providerOption.FolderId, criteria, searchResultPage ?? 1, providerOption.SearchResultPageSize ?? 20)).Select(x => x.ToImageProviderAsset(Name)));
                    return assets;
                }
            }

            // The brand's 📂 entry searches each library option under its brand in the browse tree
            // for the page.
            if (providerOption.Id == $"{Name}_brand_{providerOption.BrandId}_everything")
            {
                var assets = new List<IImageProviderAsset>();
                var libraries = Options.OfType<FrontifyImageProviderOption>().Where(brand => brand.BrandId == providerOption.BrandId)
                    .SelectMany(brand => brand.Children.OfType<FrontifyImageProviderOption>()).Where(library => library.LibraryId is not null);
                foreach (var library in libraries)
                {
                    assets.AddRange(await SearchAsync(criteria, [library], searchResultPage));
                }
                return assets;
            }

            return [];
        }

        /// <summary>
        /// Writes are refused, in line with MetadataProperties marking the provider ReadOnly.
        /// </summary>
        public Task<IImageProviderAsset> UpdateAsync(IImageProviderAsset metadata, IEnumerable<IImageProviderOption> options = null)
        {
            throw new NotSupportedException("Not supported by this image provider.");
        }

        public Task<IImageProviderAsset> UploadAsync(IImageProviderAsset metadata, IImageProviderAssetData payload, IEnumerable<IImageProviderOption> options = null)
        {
            throw new NotSupportedException("Not supported by this image provider.");
        }
    }
}
