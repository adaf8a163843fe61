/*
 * Base for Frontify items, holding the ID and name set at construction.
 */
namespace AdaptiveImages.Frontify.Api
{
    internal abstract class FrontifyItem(string id, string name)
    {
        public string Id { get; set; } = id;
        public string Name { get; set; } = name;
    }
}
