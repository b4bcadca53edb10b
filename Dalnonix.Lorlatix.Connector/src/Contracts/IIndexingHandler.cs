namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// A link of the indexing chain: it handles the context, then hands it to NextHandler.
    /// </summary>
    public interface IIndexingHandler
    {
        IIndexingHandler NextHandler { get; set; }
        void Handle(IIndexingContext context);
    }
}
