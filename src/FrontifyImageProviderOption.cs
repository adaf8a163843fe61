/*
 * Frontify browse node that carries the brand, library, collection or folder IDs a search is
 * scoped to. Each new instance allows child and folder browsing with page size 20.
 */
using AdaptiveImages.Providers;

namespace AdaptiveImages.Frontify
{
    public class FrontifyImageProviderOption : ImageProviderOption
    {
        public FrontifyImageProviderOption() : base()
        {
            Capabilities = ImageProviderOptionCapability.BrowseChildItems | ImageProviderOptionCapability.BrowseFilesInFolder;
            SearchResultPageSize = 20;
        }
        public string BrandId { get; set; }
        public string LibraryId { get; set; }
        public string CollectionId { get; set; }
        public string FolderId { get; set; }
    }
}
