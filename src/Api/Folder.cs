/*
 * Frontify folder whose subfolder list starts empty rather than null.
 */
using System.Collections.Generic;

namespace AdaptiveImages.Frontify.Api
{
    internal class Folder(string id, string name) : FrontifyItem(id, name)
    {
        public IList<Folder> Subfolders { get; set; } = [];
    }
}
