using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dalnonix.Lorlatix.Client.Models
{
    /// <summary>
    /// Variant data for a product, serialized under the parent's "hawk_child_attributes" array.
    /// Every field is a free-form attribute.
    /// </summary>
    public class LorlatixChildAttribute
    {
        /// <summary>
        /// Unlike LorlatixBaseItem.Attributes, keys here compare case-insensitively, so "Color" and
        /// "color" are the same slot. If Json.NET replaces this instance during deserialization,
        /// that comparer is lost.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Helper method to more easily retrieve attributes in such a way as parsing the raw data yields no results.
        /// </summary>
        /// <typeparam name="T">The object type to convert this attribute to. Will return <code>default(T)</code>
        /// depending on the conversion process.</typeparam>
        /// <param name="attributeName">The name of the attribute you wish to have converted to another type.</param>
        /// <returns>Returns the attribute as its converted type or returns the default value for that type depending on the conversion process.
        /// In cases of reference types, this means <code>null</code> will be returned.</returns>
        public T GetValue<T>(string attributeName)
        {
            // Behaves exactly like LorlatixBaseItem.GetValue. A missing key, a non-array value or an
            // empty array all give default(T).
            if (Attributes.ContainsKey(attributeName) == false)
                return default(T);

            if (Attributes[attributeName] is JArray array)
            {
                // For ["S","M"] with T as string this returns "S". The remaining values are
                // dropped.
                return array.ToObject<List<T>>().FirstOrDefault();
            }
            else
            {
                return default(T); 
            }
        }
    }

}
