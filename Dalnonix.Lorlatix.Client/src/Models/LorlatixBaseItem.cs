using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Lorlatix.Client.Models
{
    /// <summary>
    /// Represents the base structure of an item with properties that all items must have, regardless of its type.
    /// Add additional attributes, such as <code>color</code>, to the <see cref="Attributes"/> property bag of a derived item
    /// without having to create a new type.
    /// </summary>
    /// <example>
    /// LorlatixBaseItem item = new LorlatixProductItem();
    /// item.Attributes["color"] = new [] { "blue", "red", "green" };
    /// </example>
    public abstract class LorlatixBaseItem
    {
        /// <summary>
        /// String indicating the type of item.
        /// </summary>
        /// <returns>Possible values: "product", "content"</returns>
        public abstract string It { get; }

        /// <summary>
        /// A unique identifier for this item.
        /// </summary>
        public List<string> Id { get; set; }

        /// <summary>
        /// The UCT date the item was indexed on. It is recommended that you use the <code>DateTime.UtcNow</code> static method to populate this field.
        /// </summary>
        public List<DateTime> IndexedOn { get; set; }

        /// <summary>
        /// The unique identifier to the visual page or block in the CMS.
        /// </summary>
        public List<string> ContentLink { get; set; }
        
        /// <summary>
        /// The unique identifier to the parent page or block in the CMS.
        /// </summary>
        public List<string> ParentLink { get; set; }
        
        /// <summary>
        /// The name of the item type being indexed. For example, a Basic Page in Dalnonix would want to use "Page". 
        /// In addition, this can be used when implementing a faceting that will allow hiding/showing specific content containers.
        /// </summary>
        public List<string> ItemType { get; set; }

        /// <summary>
        /// The url to the item.
        /// </summary>
        public List<string> Url { get; set; }

        /// <summary>
        /// The display name for the item.
        /// </summary>
        public List<string> Name { get; set; }

        /// <summary>
        /// The date in which an item is available to be viewed.  This can be set in the CMS in Dalnonix.
        /// </summary>
        public List<DateTime> StartPublish { get; set; } = new List<DateTime>(1);

        /// <summary>
        /// The date in which an item is no longer being be viewed.  This can be set in the CMS in Dalnonix.
        /// </summary>
        public List<DateTime> StopPublish { get; set; } = new List<DateTime>(1);
        
        /// <summary>
        /// A property bag to indicate additional attributes that are indexed. This is where we put any of the attributes we
        /// want to make faceted or just available for display purposes.
        /// </summary>
        /// <example>
        /// item.Attributes["brand"] = "Dalnonix"
        /// item.Attributes["color"] = new List&lt;string&gt; { "blue", "red", "green" }
        /// </example>
        [JsonExtensionData]
        public Dictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Helper method for converting the underlying attributes to the desired type.  Will return <code>default(T)</code>
        /// in the case you are requesting a string but the underlying list is empty.
        /// </summary>
        /// <typeparam name="T">The type you are expecting the property to be</typeparam>
        /// <param name="attributeName">The name of the attribute you wish to retrieve</param>
        /// <returns>The underlying data converted to the desired return type or the default value depending on the result.</returns>
        public T GetValue<T>(string attributeName)
        {
            // A missing key returns default(T), which a caller cannot tell apart from a stored
            // default or empty value.
            if (Attributes.ContainsKey(attributeName) == false) 
                return default(T);

            // Only JArray values are read, and only their first element. Values assigned directly
            // in code, such as a string or a List, are not JArrays and so return default(T); the
            // helper only helps with items that came back through JSON deserialization.
            if (Attributes[attributeName] is JArray jArray)
                return jArray.ToObject<List<T>>().FirstOrDefault();

            // Scalar JSON values (JValue) and JSON objects also land here. For example, "brand":
            // "x" yields null, not "x".
            return default(T);
        }
        
    }
}
