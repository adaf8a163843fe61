/*
 * Frontify brand whose library list starts empty rather than null.
 */
using System.Collections.Generic;

namespace AdaptiveImages.Frontify.Api
{
    internal class Brand(string id, string name) : FrontifyItem(id, name)
    {
        public IList<Library> Libraries { get; set; } = [];
    }
}
