namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// The chain the incremental indexing job runs; the site composes it.
    /// </summary>
    public interface IIncrementalIndexingChain : IBaseIndexingChain
    {
    }
}
