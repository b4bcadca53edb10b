/*
 * Holds one recommended item from WidgetItem.RecommendationItems. Prices, sale prices, rating and
 * post date all arrive as strings, so any sorting, comparison or arithmetic on them needs parsing
 * by the caller. ItemIndex is the only integer field, and IsOnSale is the only flag.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Recommendations
{
    public class RecommendationItem
    {
        public string Brand { get; set; }
        public string Price { get; set; }
        public string ImageUrl { get; set; }
        public bool IsOnSale { get; set; }
        public string SalePrice { get; set; }
        public string BestFragment { get; set; }
        public string Color { get; set; }
        public string Url { get; set; }
        public string Id { get; set; }
        public string ImageAlt { get; set; }
        public string ImageOverAltTag { get; set; }
        public string ImageOverUrl { get; set; }
        public string ItemName { get; set; }
        public string MaxPrice { get; set; }
        public string MaxSalePrice { get; set; }
        public string MinPrice { get; set; }
        public string MinSalePrice { get; set; }
        public string PostDate { get; set; }
        public string Rating { get; set; }
        public string ShortDescription { get; set; }
        public string Sku { get; set; }
        public int ItemIndex { get; set; }
        public string ModelName { get; set; }
        public string ModelType { get; set; }
        public string ModelGuid { get; set; }

        /// <summary>
        /// Neither dictionary has an initializer, so either one is null when the response leaves it
        /// out. Check it before indexing.
        /// </summary>
        public Dictionary<string, object> Custom { get; set; }
        public Dictionary<string, object> CustomDict { get; set; }
    }
}
