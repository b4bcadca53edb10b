using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Page;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Deletes queued catalog entries from the index. Items are deleted by their Lorlatix id whatever
    /// the content, so the page deletion pipe does the work: batches, and one running count in the
    /// report.
    /// </summary>
    public class EntriesDeletionPipe : IPipe<EntryDeletionCommand>
    {
        private readonly PagesDeletionPipe _itemsDeletion;

        public int Order => 500;

        public string Name => "Delete Items (Entries)";

        public EntriesDeletionPipe(ItemClient client)
        {
            _itemsDeletion = new PagesDeletionPipe(client);
        }

        public void Execute(EntryDeletionCommand command)
        {
            _itemsDeletion.Execute(new PageDeletionCommand(command.Context) { QueueItems = command.QueueItems });
        }
    }
}
