using System;

namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// A chain of indexing handlers sharing one context.
    /// </summary>
    public interface IBaseIndexingChain
    {
        IIndexingContext Context { get; }
        string ExecuteChain(Action<string> onStatusChanged, Func<bool> hasStopped);
    }
}
