namespace PELLERIX.Maps
{
    /// <summary>
    /// Attribution of an imagery source and the areas it covers.
    /// </summary>
    public class ImageryProvider
    {
        public string Attribution { get; set; }
        public CoverageArea[] CoverageAreas { get; set; }
    }
}
