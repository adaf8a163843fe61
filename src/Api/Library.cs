namespace AdaptiveImages.Frontify.Api;

/// <summary>
/// Represents a Frontify library with a name.
/// </summary>
internal class Library : FrontifyItem
{
    /// <summary>
    /// The Collections in Library.
    /// </summary>
    public IList<Collection> Collections { get; set; } = new List<Collection>();

    /// <summary>
    /// Initializes a new instance of the <see cref="Library"/> class.
    /// </summary>
    /// <param name="id">ID of the library.</param>
    /// <param name="name">Name of the library.</param>
    public Library(string id, string name) : base(id, name)
    {
    }

}
