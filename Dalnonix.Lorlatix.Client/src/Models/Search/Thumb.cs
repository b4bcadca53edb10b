/*
 * Thumbnail URL and alt text for an autocomplete entry.
 */
namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class Thumb
    {
        public string Url { get; set; }
        public string AltText { get; set; }
    }
}
