// Stands in for the e-commerce host's order API (EPiServer.Commerce.Order): purchase orders kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Mediachase.Commerce;
using Mediachase.Commerce.Markets;

namespace EPiServer.Commerce.Order
{
    public class LineItem
    {
        public string Code { get; set; }
        public decimal Quantity { get; set; }
        public decimal PlacedPrice { get; set; }
    }

    public class PurchaseOrder
    {
        public int OrderGroupId { get; set; }
        public Guid CustomerId { get; set; }
        public DateTime Created { get; set; }
        public MarketId MarketId { get; set; }
        public string Currency { get; set; }
        public List<LineItem> LineItems { get; set; } = new();
    }

    public interface IOrderRepository
    {
        /// <summary>The ids of the purchase orders created at or after the given time, oldest first.</summary>
        IEnumerable<int> FindPurchaseOrderIds(DateTime createdSince);
        /// <summary>Loads an order; an order whose market is not (or no longer) defined fails to load.</summary>
        PurchaseOrder Load(int orderGroupId);
        int Save(PurchaseOrder order);
    }

    public class OrderRepository(IMarketService markets) : IOrderRepository
    {
        private readonly Dictionary<int, PurchaseOrder> _orders = new();

        public IEnumerable<int> FindPurchaseOrderIds(DateTime createdSince)
        {
            lock (_orders)
                return _orders.Values.Where(o => o.Created.ToUniversalTime() >= createdSince.ToUniversalTime())
                    .OrderBy(o => o.Created).Select(o => o.OrderGroupId).ToList();
        }

        public PurchaseOrder Load(int orderGroupId)
        {
            PurchaseOrder order;
            lock (_orders)
                if (!_orders.TryGetValue(orderGroupId, out order)) throw new KeyNotFoundException($"No purchase order {orderGroupId}.");
            if (markets.GetMarket(order.MarketId) == null)
                throw new InvalidOperationException($"Purchase order {orderGroupId} belongs to the unknown market '{order.MarketId.Value}'.");
            return order;
        }

        public int Save(PurchaseOrder order)
        {
            lock (_orders)
            {
                // New orders (id 0) get the highest stored id plus one, so the first is 1; the
                // real order system has its database assign the id when the order is saved.
                if (order.OrderGroupId == 0) order.OrderGroupId = _orders.Keys.DefaultIfEmpty(0).Max() + 1;
                _orders[order.OrderGroupId] = order;
            }
            return order.OrderGroupId;
        }
    }
}
