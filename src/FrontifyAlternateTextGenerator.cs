/*
 * Supplies alternate text for Frontify images from the asset's description. It returns null when
 * the provider name resolves to some other provider, or when the description is blank.
 */
using System.Globalization;
using System.Threading.Tasks;
using AdaptiveImages.Providers;
using AdaptiveImages.Providers.AlternateText;

namespace AdaptiveImages.Frontify
{
    public class FrontifyAlternateTextGenerator : IAlternateTextGenerator
    {
        public async Task<string> GenerateAsync(string imageId, string provider, CultureInfo language)
        {
            if (ImageProviderFactory.Instance.Resolve(provider) is not FrontifyImageProvider frontifyProvider)
                return null;

            var asset = await frontifyProvider.GetAsync(imageId);
            return string.IsNullOrWhiteSpace(asset.Description) ? null : asset.Description;
        }
    }
}
