/*
 * Writes each variant's unit prices into its output attributes, one key per market and currency,
 * after loading prices for the whole batch in one call.
 */
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Pricing;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    public class VariantPriceIndexingPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : VariationContent
    {
        private readonly IPriceService _priceService;
        public int Order => 400;
        public string Name => "Variant Price Indexing";

        public VariantPriceIndexingPipe(IPriceService priceService)
        {
            _priceService = priceService;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            var entryCodes = command.Entries.Select(x => new CatalogKey(x.InputEntry.Code));
            // ToList materializes the prices once, so the per-entry filtering below reads a fixed
            // list.
            var prices = _priceService.GetCatalogEntryPrices(entryCodes).ToList();
            foreach (var entry in command.Entries)
            {
                foreach (var variantPrice in prices.Where(x => x.CatalogKey.CatalogEntryCode == entry.InputEntry.Code))
                {
                    var key = GetPriceKey(variantPrice);
                    // Several prices sharing market and currency overwrite one another, and the
                    // last one enumerated stays.
                    entry.OutputEntry.Attributes[key] = new System.Collections.Generic.List<decimal>()
                        { variantPrice.UnitPrice.Amount };
                }
            }
        }
        private string GetPriceKey(IPriceValue variantPrice)
        {
            // A market id of US gives keys starting with Price_US_, one per currency.
            return $"Price_{variantPrice.MarketId}_{variantPrice.UnitPrice.Currency}";
        }
    }
}
