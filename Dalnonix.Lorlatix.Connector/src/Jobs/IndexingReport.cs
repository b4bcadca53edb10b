/*
 * Holds a tree of report messages: each node has a message and child nodes. Details starts as an
 * empty list, so recursive formatting needs no null check.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Connector.Jobs
{
    public class IndexingReport
    {
        public string Message { get; set; }
        public List<IndexingReport> Details { get; set; } = new List<IndexingReport>();

        public IndexingReport()
        {
        }
        public IndexingReport(string message)
        {
            Message = message;
        }
    }
}
