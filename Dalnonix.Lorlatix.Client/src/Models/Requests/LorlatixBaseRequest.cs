namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    /// <summary>
    /// Base for index-scoped write requests. IndexName selects the target index.
    /// </summary>
    public class LorlatixBaseRequest
    {
        /// <summary>
        /// The name of the index you are connecting to.
        /// </summary>
        public string IndexName { get; set; }
    }
}
