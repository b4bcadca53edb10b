// Stands in for the e-commerce host's API (Mediachase.Commerce): markets, prices, inventory and their change events, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Engine.Events;

namespace Mediachase.Commerce
{
    public readonly record struct MarketId(string Value)
    {
        public override string ToString() => Value;
    }

    /// <summary>
    /// Currency is a plain string here, whereas the host's Money holds a Currency value.
    /// </summary>
    public readonly record struct Money(decimal Amount, string Currency)
    {
        public override string ToString() => $"{Amount} {Currency}";
    }

    public interface IMarket
    {
        MarketId MarketId { get; }
        string MarketName { get; }
        bool IsEnabled { get; }
    }

    public class Market : IMarket
    {
        public MarketId MarketId { get; set; }
        public string MarketName { get; set; }
        public bool IsEnabled { get; set; } = true;
    }
}

namespace Mediachase.Commerce.Markets
{
    public interface IMarketService
    {
        IEnumerable<IMarket> GetAllMarkets();
        IMarket GetMarket(MarketId marketId);
        /// <summary>Adds the market, or replaces the one with its id.</summary>
        void CreateMarket(IMarket market);
    }

    public class MarketService : IMarketService
    {
        private readonly List<IMarket> _markets = new();
        public IEnumerable<IMarket> GetAllMarkets() { lock (_markets) return _markets.ToList(); }
        public IMarket GetMarket(MarketId marketId) { lock (_markets) return _markets.FirstOrDefault(m => m.MarketId == marketId); }
        public void CreateMarket(IMarket market) { lock (_markets) { _markets.RemoveAll(m => m.MarketId == market.MarketId); _markets.Add(market); } }
    }
}

namespace Mediachase.Commerce.Pricing
{
    public interface IPriceValue
    {
        CatalogKey CatalogKey { get; }
        MarketId MarketId { get; }
        Money UnitPrice { get; }
        decimal MinQuantity { get; }
    }

    public class PriceValue : IPriceValue
    {
        public CatalogKey CatalogKey { get; set; }
        public MarketId MarketId { get; set; }
        public Money UnitPrice { get; set; }
        public decimal MinQuantity { get; set; }
    }

    public interface IPriceService
    {
        IEnumerable<IPriceValue> GetCatalogEntryPrices(IEnumerable<CatalogKey> catalogKeys);
        /// <summary>Replaces the entry's prices and raises CatalogKeyEventBroadcaster.PriceUpdated.</summary>
        void SetCatalogEntryPrices(CatalogKey catalogKey, IEnumerable<IPriceValue> priceValues);
    }

    public class PriceService(CatalogKeyEventBroadcaster broadcaster) : IPriceService
    {
        private readonly Dictionary<CatalogKey, List<IPriceValue>> _prices = new();

        public IEnumerable<IPriceValue> GetCatalogEntryPrices(IEnumerable<CatalogKey> catalogKeys)
        {
            lock (_prices) return catalogKeys.Distinct().SelectMany(k => _prices.TryGetValue(k, out var p) ? p : []).ToList();
        }

        public void SetCatalogEntryPrices(CatalogKey catalogKey, IEnumerable<IPriceValue> priceValues)
        {
            lock (_prices) _prices[catalogKey] = priceValues.ToList();
            broadcaster.RaisePriceUpdated(this, [catalogKey]);
        }
    }
}

namespace Mediachase.Commerce.InventoryService
{
    public class InventoryRecord
    {
        public string CatalogEntryCode { get; set; }
        public string WarehouseCode { get; set; }
        public decimal PurchaseAvailableQuantity { get; set; }
    }

    public interface IInventoryService
    {
        IList<InventoryRecord> QueryByEntry(IEnumerable<string> entryCodes);
        /// <summary>Adds or replaces records (by entry code and warehouse) and raises CatalogKeyEventBroadcaster.InventoryUpdated.</summary>
        void Save(IEnumerable<InventoryRecord> records);
    }

    public class InMemoryInventoryService(CatalogKeyEventBroadcaster broadcaster) : IInventoryService
    {
        private readonly List<InventoryRecord> _records = new();

        public IList<InventoryRecord> QueryByEntry(IEnumerable<string> entryCodes)
        {
            var codes = entryCodes.ToHashSet();
            lock (_records) return _records.Where(r => codes.Contains(r.CatalogEntryCode)).ToList();
        }

        public void Save(IEnumerable<InventoryRecord> records)
        {
            var list = records.ToList();
            lock (_records)
                foreach (var r in list)
                {
                    _records.RemoveAll(x => x.CatalogEntryCode == r.CatalogEntryCode && x.WarehouseCode == r.WarehouseCode);
                    _records.Add(r);
                }
            broadcaster.RaiseInventoryUpdated(this, list.Select(r => new CatalogKey(r.CatalogEntryCode)).Distinct().ToList());
        }
    }
}

namespace Mediachase.Commerce.Engine.Events
{
    public class PriceUpdateEventArgs(IEnumerable<CatalogKey> catalogKeys) : EventArgs
    {
        public IEnumerable<CatalogKey> CatalogKeys { get; } = catalogKeys;
    }

    public class InventoryUpdateEventArgs(IEnumerable<CatalogKey> catalogKeys) : EventArgs
    {
        public IEnumerable<CatalogKey> CatalogKeys { get; } = catalogKeys;
    }

    public class CatalogKeyEventBroadcaster
    {
        public event EventHandler<PriceUpdateEventArgs> PriceUpdated;
        public event EventHandler<InventoryUpdateEventArgs> InventoryUpdated;
        public void RaisePriceUpdated(object sender, IEnumerable<CatalogKey> keys) => PriceUpdated?.Invoke(sender, new PriceUpdateEventArgs(keys));
        public void RaiseInventoryUpdated(object sender, IEnumerable<CatalogKey> keys) => InventoryUpdated?.Invoke(sender, new InventoryUpdateEventArgs(keys));
    }
}
