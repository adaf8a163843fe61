/*
 * Internal model of one Frontify image. It is built from an ImageDto, and ToImageProviderAsset
 * converts it into the FrontifyImageProviderAsset the image module works with.
 */
using System.Linq;
using AdaptiveImages.Frontify.Api.Dto;

namespace AdaptiveImages.Frontify.Api
{
    internal class Asset : FrontifyItem
    {
        public Asset(string id, string name) : base(id, name)
        {
        }

        internal Asset(ImageDto dto) : base(dto.Id, dto.Title)
        {
            Width = dto.Width;
            Height = dto.Height;
            Filesize = dto.Size;
            Description = dto.Description;
            Keywords = dto.Tags.Select(x => x.Value).ToArray();
            AlternateText = dto.AlternativeText;
            Filename = dto.Filename;
            FileExtension = dto.Extension;
            Copyright = dto.Copyright.Notice;
            Url = dto.DownloadUrl;
            // Appends a width query so previews ask Frontify for a 260-pixel-wide thumbnail.
            ThumbnailUrl = $"{dto.ThumbnailUrl}?width=260";
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public long Filesize { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Filename { get; set; }
        public string FileExtension { get; set; }
        public string[] Keywords { get; set; }
        public string Description { get; set; }
        public string AlternateText { get; set; }
        public string Copyright { get; set; }

        /// <summary>
        /// Copies every field one-to-one, except that ThumbnailUrl becomes Thumbnail and the
        /// caller's provider name is stamped on the result so the asset can be traced back to its
        /// provider.
        /// </summary>
        public FrontifyImageProviderAsset ToImageProviderAsset(string provider)
        {
            return new FrontifyImageProviderAsset
            {
                Id = Id,
                Name = Name,
                Width = Width,
                Height = Height,
                Filesize = Filesize,
                Copyright = Copyright,
                Description = Description,
                AlternateText = AlternateText,
                Filename = Filename,
                FileExtension = FileExtension,
                Keywords = Keywords,
                Thumbnail = ThumbnailUrl,
                Url = Url,
                Provider = provider
            };
        }
    }
}
