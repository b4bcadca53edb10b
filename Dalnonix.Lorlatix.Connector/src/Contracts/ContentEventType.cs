namespace Dalnonix.Lorlatix.Connector.Contracts
{
    /// <summary>
    /// The kind of CMS content change queued for indexing.
    /// </summary>
    public enum ContentEventType
    {
        Publish,
        Move,
        Delete
    }
}
