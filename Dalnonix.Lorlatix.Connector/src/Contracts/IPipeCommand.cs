namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// A command passed along a pipeline; every command carries the indexing context.
    /// </summary>
    public interface IPipeCommand
    {
        IIndexingContext Context { get; }
    }
}
