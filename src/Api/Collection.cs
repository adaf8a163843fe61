/*
 * Frontify collection, identified only by its ID and name.
 */
namespace AdaptiveImages.Frontify.Api
{
    internal class Collection(string id, string name) : FrontifyItem(id, name)
    {
    }
}
