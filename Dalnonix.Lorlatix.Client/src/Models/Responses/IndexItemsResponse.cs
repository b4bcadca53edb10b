/*
 * Models the outcome of an indexing call: a status, a count summary and one ItemResponse per item.
 * Ignored fields arrive as JSON text in string properties, and read-only properties that Json.NET
 * skips parse that text on demand. Summaries can be added to merge counts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalnonix.Lorlatix.Client.Models.Responses
{
    public class IndexItemsResponse
    {
        public string Status { get; set; }
        public IndexItemsSummary Summary { get; set; }
        public List<ItemResponse> Items { get; set; }
    }

    public class IndexItemsSummary
    {
        public int Total { get; set; }

        public int Succeeded { get; set; }

        public int Failed { get; set; }

        public int Warnings { get; set; }

        /// <summary>
        /// Adds the two summaries field by field into a new object and leaves neither operand
        /// changed. For example, totals of 10 and 5 give 15. A null operand throws
        /// NullReferenceException.
        /// </summary>
        public static IndexItemsSummary operator +(IndexItemsSummary a, IndexItemsSummary b)
            => new IndexItemsSummary
            {
                Total = a.Total + b.Total,
                Succeeded = a.Succeeded + b.Succeeded,
                Failed = a.Failed + b.Failed,
                Warnings = a.Warnings + b.Warnings
            };
    }

    public class ItemResponse
    {
        public string Item { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Binds the JSON key "IgnoredFields" to this raw string, so a parsed property of that name
        /// can sit beside it.
        /// </summary>
        [JsonProperty(nameof(IgnoredFields))]
        public string IgnoredFieldsString { get; set; }
        [JsonProperty(nameof(IgnoredChildItems))]
        public string IgnoredChildItemsString { get; set; }

        [JsonIgnore]
        public IgnoredFields IgnoredFields
        {
            get
            {
                // Parses the text again on every read, so each access returns a new object and
                // edits to it are lost. Null or empty text gives an empty instance.
                if (!string.IsNullOrEmpty(IgnoredFieldsString))
                {
                    return JsonConvert.DeserializeObject<IgnoredFields>(IgnoredFieldsString);
                }

                return new IgnoredFields();
            }
        }

        [JsonIgnore]
        public List<IgnoredFields> IgnoredChildItems
        {
            get
            {
                if (!string.IsNullOrEmpty(IgnoredChildItemsString))
                {
                    return JsonConvert.DeserializeObject<List<IgnoredFields>>(IgnoredChildItemsString);
                }

                return new List<IgnoredFields>();
            }
        }
    }

    public class IgnoredFields
    {
        /// <summary>
        /// JsonExtensionData gathers every JSON property of the object into Fields, keyed by name.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();
    }
}
