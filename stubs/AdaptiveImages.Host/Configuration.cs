/*
 * Stand-in for the image module's add-on settings, with a plain class for the host to register.
 */
namespace AdaptiveImages.Configuration;

public interface IAddonSettings
{
    int MaxSearchResultSize { get; }
}

public class AddonSettings : IAddonSettings
{
    public int MaxSearchResultSize { get; set; } = 20;
}
