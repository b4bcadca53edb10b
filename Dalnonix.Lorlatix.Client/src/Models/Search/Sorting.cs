/*
 * Sort options for a search result, each carrying a label, a value, and default and selected
 * flags.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class Sorting
    {
        public List<SortingOption> Items { get; set; }
    }

    public class SortingOption
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsDefault { get; set; }
        public bool Selected { get; set; }
    }
}
