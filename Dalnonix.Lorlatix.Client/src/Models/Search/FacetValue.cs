/*
 * One facet entry with a label, value, hit count and selection state. Range bounds are strings.
 * Children makes the type recursive, so nested entries form a tree of FacetValue.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class FacetValue
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public int Count { get; set; }
        public bool Selected { get; set; }
        public string RangeStart { get; set; }
        public string RangeEnd { get; set; }
        public string RangeMin { get; set; }
        public string RangeMax { get; set; }
        public string Path { get; set; }
        public string Level { get; set; }
        public List<FacetValue> Children { get; set; }
        public bool NoFollow { get; set; }
    }
}
