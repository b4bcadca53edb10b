/*
 * Writes the unit prices of every package entry in the command into its output attributes, one
 * attribute per market and currency. All prices are fetched in a single call using catalog keys
 * built from the entry codes, and they are then matched back to each entry by code. An entry with
 * no price gets no price attributes.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Pricing;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Indexes package prices to attributes.
    /// </summary>
    public class PackagePriceIndexingPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : PackageContent
    {
        private readonly IPriceService _priceService;
        public int Order => 400;
        public string Name => "Package Price Indexing";

        public PackagePriceIndexingPipe(IPriceService priceService)
        {
            _priceService = priceService;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            var entryCodes = command.Entries.Select(x => new CatalogKey(x.InputEntry.Code));
            var prices = _priceService.GetCatalogEntryPrices(entryCodes).ToList();
            foreach (var entry in command.Entries)
            {
                // Prices that share a market and currency but differ otherwise map to the same
                // key, and the last one returned wins.
                foreach (IPriceValue price in prices.Where(x => x.CatalogKey.CatalogEntryCode == entry.InputEntry.Code))
                {
                    entry.OutputEntry.Attributes[GetPriceKey(price)] = new List<decimal> { price.UnitPrice.Amount };
                }
            }
        }

        private string GetPriceKey(IPriceValue variantPrice)
        {
            // For example, a price in market US and currency USD gives the key "Price_US_USD".
            return $"Price_{variantPrice.MarketId}_{variantPrice.UnitPrice.Currency}";
        }
    }
}
