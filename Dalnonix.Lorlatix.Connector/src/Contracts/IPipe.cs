namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// One step of an indexing pipeline. Handlers run their pipes in ascending Order. TCommand is
    /// contravariant, so a pipe written for a command interface can be registered for every
    /// command class that implements it.
    /// </summary>
    public interface IPipe<in TCommand>
    {
        int Order { get; }
        string Name { get; }
        void Execute(TCommand command);
    }
}
