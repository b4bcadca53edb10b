/*
 * Writes each variant's purchasable quantity per warehouse into its output attributes. Inventory
 * for the whole batch is fetched in one service call, and the records are then matched back to
 * entries by code.
 */
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.InventoryService;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    public class VariantInventoryIndexingPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : VariationContent
    {
        private readonly IInventoryService _inventoryService;

        public int Order => 500;

        public string Name => "Variant Inventory Indexing";

        public VariantInventoryIndexingPipe(IInventoryService inventoryService)
        {
            _inventoryService = inventoryService;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            var codes = command.Entries.Select(x => x.InputEntry.Code).ToList();
                
            // One query covers all codes; each entry then scans the full result, so cost grows
            // with entries times records.
            var inventories = _inventoryService.QueryByEntry(codes);
            foreach (var entry in command.Entries)
            {
                foreach (var inventory in inventories.Where(x => x.CatalogEntryCode == entry.InputEntry.Code))
                {
                    var attributeKey = GetInventoryKey(inventory);
                    // One key per warehouse: for example, warehouse code Main gives
                    // Inventory_Main. A second record with the same entry code and warehouse
                    // overwrites the first.
                    entry.OutputEntry.Attributes[attributeKey] = new System.Collections.Generic.List<decimal>()
                        { inventory.PurchaseAvailableQuantity};
                }
            }
            
        }

        private string GetInventoryKey(InventoryRecord inventory)
        {
            return $"Inventory_{inventory.WarehouseCode}";
        }
    }
}
