using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models
{
    /// <summary>
    /// Represents a product item to be indexed. Use the <see cref="LorlatixBaseItem.Attributes"/> property bag to store
    /// additional attributes you would like to be indexed.  This process of using the property bag will also allow you to map
    /// a <see cref="LorlatixChildAttribute"/> class to a C# class if so desired.
    /// </summary>
    /// <example>
    /// var item = new LorlatixProductItem();
    /// item.Attributes["color"] = new [] { "blue", "red", "green" };
    /// </example>
    public class LorlatixProductItem : LorlatixBaseItem
    {
        /// <summary>
        /// Fixed discriminator for product items, paired with "content" in LorlatixContentItem.
        /// </summary>
        public override string It => "product";

        /// <summary>
        /// The name of the catalog that this item belongs to. This is defined within Commerce as the Catalog Name.
        /// </summary>
        public List<string> CatalogId { get; set; }

        /// <summary>
        /// A unique identifier for the item.  Usually already provided in the CMS as a unique SKU.
        /// </summary>
        public List<string> Code { get; set; }

        /// <summary>
        /// The parent category for this item.
        /// </summary>
        public List<string> Category { get; set; }

        /// <summary>
        /// The name of the product or item.
        /// </summary>
        public List<string> DisplayName { get; set; }

        /// <summary>
        /// The markets this product can be found in.  Examples: "en-us", "en-ca", etc...
        /// </summary>
        public List<string> Markets { get; set; }

        /// <summary>
        /// The url to the product image.  The class will default this property to an empty list, so if you wish to
        /// replace it, you can use the following code snippet.
        /// </summary>
        /// <example>
        /// item.ImageUrl = new List&lt;string>();
        /// </example>
        public List<string> ImageUrl { get; set; } = new List<string>(1);

        /// <summary>
        /// the Alt text to the product image. The class will default this property to an empty list, so if you wish to
        /// replace it, you can use the following code snippet.
        /// </summary>
        /// <example>
        /// item.ImageAlt = new List&lt;string>();
        /// </example>
        public List<string> ImageAlt { get; set; } = new List<string>(1);
        
        /// <summary>
        /// This is a collection of objects that represent the same product but with slight variations based on any criteria 
        /// you wish to use. This could be something like color, size, etc... Any attributes specific to this childAttribute should be 
        /// passed through the <see cref="LorlatixBaseItem.Attributes"/> property bag.
        /// </summary>
        [JsonProperty("hawk_child_attributes")]
        public List<LorlatixChildAttribute> ChildAttributes { get; set; } = new List<LorlatixChildAttribute>();
    }
}
