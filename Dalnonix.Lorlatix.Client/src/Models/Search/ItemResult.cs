/*
 * One search hit, holding its score, pin flag and the document deserialized as T.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class ItemResult<T>
    {
        public string DocId { get; set; }
        public decimal Score { get; set; }
        public T Document { get; set; }
        public string BestFragment { get; set; }
        public bool IsPin { get; set; }
    }
}
