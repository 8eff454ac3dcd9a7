namespace PELLERIX.Maps
{
    /// <summary>
    /// Tile source description of one imagery style. ImageryProviders is only filled when it was
    /// requested.
    /// </summary>
    public class ImageryMetadata
    {
        public string BrandLogoUri { get; set; }
        public string ImageUrl { get; set; }
        public string[] ImageUrlSubdomains { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public int ZoomMin { get; set; }
        public int ZoomMax { get; set; }
        public ImageryProvider[] ImageryProviders { get; set; }
    }
}
