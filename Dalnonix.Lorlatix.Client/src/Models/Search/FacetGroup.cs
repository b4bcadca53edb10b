/*
 * Describes one facet returned with search results: its identity and field mapping, its display
 * and sizing settings, and its entries in Values and Ranges.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class FacetGroup
    {
        public int FacetId { get; set; }
        public string Name { get; set; }
        public string Field { get; set; }
        public string FieldType { get; set; }
        public string FacetType { get; set; }
        public string DisplayType { get; set; }
        /// <summary>
        /// Counts, thresholds and sizes are plain integers deserialized as they are, so a value
        /// missing from the JSON reads as 0.
        /// </summary>
        public int MaxCount { get; set; }
        public int MinHitCount { get; set; }
        public string ParamName { get; set; }
        public string SortBy { get; set; }
        public bool ExpandSelection { get; set; }
        public bool IsNumeric { get; set; }
        public bool IsCurrency { get; set; }
        public bool IsSearch { get; set; }
        public int ScrollHeight { get; set; }
        public int ScrollThreshold { get; set; }
        public int TruncateThreshold { get; set; }
        public string Tooltip { get; set; }
        public int SearchThreshold { get; set; }
        public bool AlwaysVisible { get; set; }
        public int NumericPrecision { get; set; }
        public bool ShowFacetImageCount { get; set; }
        public bool IsCollapsible { get; set; }
        public bool IsCollapsedDefault { get; set; }
        public int SortOrder { get; set; }
        public bool IsVisible { get; set; }
        public int NofVisible { get; set; }
        public int Height { get; set; }
        public List<FacetSwatchData> SwatchData { get; set; }
        /// <summary>
        /// Held as a raw integer, because this type defines no enum for it.
        /// </summary>
        public int FacetRangeDisplayType { get; set; }
        public bool PreloadChildren { get; set; }
        public bool ShowSliderInputs { get; set; }
        public List<FacetRange> Ranges { get; set; }
        /// <summary>
        /// Values can nest through FacetValue.Children, so code that walks a hierarchical facet
        /// needs recursion.
        /// </summary>
        public List<FacetValue> Values { get; set; }
    }
}
