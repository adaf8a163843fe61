/*
 * Stand-in for the image module's alternate text contract.
 */
using System.Globalization;

namespace AdaptiveImages.Providers.AlternateText;

public interface IAlternateTextGenerator
{
    Task<string> GenerateAsync(string imageId, string provider, CultureInfo language);
}
