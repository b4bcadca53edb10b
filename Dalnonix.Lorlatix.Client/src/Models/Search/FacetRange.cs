/*
 * One range choice of a facet. LBound and UBound are strings, so numeric use needs parsing.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class FacetRange
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsNumeric { get; set; }
        public string LBound { get; set; }
        public string UBound { get; set; }
    }
}
