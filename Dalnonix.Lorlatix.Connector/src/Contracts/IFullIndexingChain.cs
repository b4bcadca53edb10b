namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// The chain the full indexing job runs; the site composes it.
    /// </summary>
    public interface IFullIndexingChain : IBaseIndexingChain
    {
    }
}
