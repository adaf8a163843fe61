/*
 * Frontify asset that adds alternate text, the download URL and the file extension, all required
 * when created.
 */
using AdaptiveImages.Providers;

namespace AdaptiveImages.Frontify
{
    public class FrontifyImageProviderAsset : ImageProviderAsset
    {
        public required string AlternateText { get; set; }

        public required string Url { get; set; }

        public required string FileExtension { get; set; }
    }
}
