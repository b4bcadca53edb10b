/*
 * Swatch asset and colour data for a facet value, listed in FacetGroup.SwatchData.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class FacetSwatchData
    {
        public string Value { get; set; }
        public string AssetName { get; set; }
        public string AssetUrl { get; set; }
        public bool IsDefault { get; set; }
        public string Color { get; set; }
    }
}
