/*
 * Selections keyed by name in SearchResponse, each listing its chosen items as label and value
 * pairs.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class Selection
    {
        public string Label { get; set; }
        public List<SelectionItem> Items { get; set; }
    }

    public class SelectionItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
