/*
 * Counts of loaded and failed orders from one export, plus one error text per failure.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public class OrderDataExportResult
    {
        public int ExportedOrdersNumber { get; set; }
        public int FailedOrdersNumber { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
    }
}
