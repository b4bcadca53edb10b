using System.Collections.Generic;
using EPiServer.Commerce.Order;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public interface IOrderDataWriter
    {
        /// <summary>
        /// The export files for the orders, by file name.
        /// </summary>
        Dictionary<string, string> Write(IEnumerable<PurchaseOrder> orders);
    }
}
