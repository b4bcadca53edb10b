namespace Dalnonix.Lorlatix.Connector.Pipes
{
    /// <summary>
    /// Pairs a content item read from the host with the item the pipes build from it for the index.
    /// </summary>
    public class ContentToIndex<TInput, TOutput>
    {
        public TInput InputEntry { get; }
        public TOutput OutputEntry { get; set; }

        public ContentToIndex(TInput input)
        {
            InputEntry = input;
        }
    }
}
