/*
 * Writes the purchasable quantity of every package entry in the command into its output
 * attributes, one attribute per warehouse. The inventory service is queried once with all entry
 * codes, and the records are then matched back to entries by catalog entry code. An entry with no
 * records gets no inventory attributes.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Mediachase.Commerce.InventoryService;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Indexes package inventory to attributes.
    /// </summary>
    public class PackageInventoryIndexingPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : PackageContent
    {
        private readonly IInventoryService _inventoryService;
        public int Order => 500;
        public string Name => "Package Inventory Indexing";

        public PackageInventoryIndexingPipe(IInventoryService inventoryService)
        {
            _inventoryService = inventoryService;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            var entryCodes = command.Entries.Select(x => x.InputEntry.Code).ToList();
            IList<InventoryRecord> warehouseInventories = _inventoryService.QueryByEntry(entryCodes);
            foreach (var entry in command.Entries)
            {
                // If two records share a code and a warehouse, the later one overwrites the
                // earlier under the same key.
                foreach (InventoryRecord inventory in warehouseInventories.Where(x => x.CatalogEntryCode == entry.InputEntry.Code))
                {
                    entry.OutputEntry.Attributes[GetInventoryKey(inventory)] = new List<decimal> { inventory.PurchaseAvailableQuantity };
                }
            }
        }

        private string GetInventoryKey(InventoryRecord inventory)
        {
            // For example, warehouse code "Main" gives the key "Inventory_Main".
            return $"Inventory_{inventory.WarehouseCode}";
        }
    }
}
