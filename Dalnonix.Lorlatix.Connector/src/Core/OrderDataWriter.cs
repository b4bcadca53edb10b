/*
 * Builds both files in one pass over the orders, appending to two StringBuilders, and returns them
 * keyed by file name. Every field goes through Line, which formats with the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using EPiServer.Commerce.Order;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Core
{
    /// <summary>
    /// Writes orders.txt (one line per order) and order_items.txt (one line per line item),
    /// tab-separated, each with a header line.
    /// </summary>
    public class OrderDataWriter : IOrderDataWriter
    {
        public Dictionary<string, string> Write(IEnumerable<PurchaseOrder> orders)
        {
            var ordersFile = new StringBuilder("order_id\tcustomer_id\tdate_utc\tcurrency\ttotal\n");
            var itemsFile = new StringBuilder("order_id\tcode\tquantity\tprice\n");
            foreach (var order in orders)
            {
                // The total is summed from the line items, not read from the order: 2 × 10.50 plus
                // 1 × 4 gives 25.00.
                var total = order.LineItems.Sum(x => x.Quantity * x.PlacedPrice);
                // Created is converted to UTC first, so date_utc does not depend on the server's
                // time zone.
                ordersFile.Append(Line(order.OrderGroupId, order.CustomerId, order.Created.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), order.Currency, total));
                foreach (var lineItem in order.LineItems)
                {
                    itemsFile.Append(Line(order.OrderGroupId, lineItem.Code, lineItem.Quantity, lineItem.PlacedPrice));
                }
            }

            return new Dictionary<string, string>
            {
                { "orders.txt", ordersFile.ToString() },
                { "order_items.txt", itemsFile.ToString() }
            };
        }

        private static string Line(params object[] values)
        {
            // A null value becomes an empty field, and decimals always use a point.
            return string.Join("\t", values.Select(x => string.Format(CultureInfo.InvariantCulture, "{0}", x))) + "\n";
        }
    }
}
