/*
 * Terminal handler that does nothing and ends a chain; its NextHandler is never read.
 */
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Handlers
{
    public class NullIndexingHandler : IIndexingHandler
    {
        public IIndexingHandler NextHandler { get; set; }

        public void Handle(IIndexingContext context)
        {
        }
    }
}
