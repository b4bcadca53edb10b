namespace Dalnonix.Lorlatix.Client.Models.Search
{
    /// <summary>
    /// Represents any additional data that could be pertinent when being sent to the APIs related to Dalnonix.
    /// </summary>
    public class ClientData
    {
        /// <summary>
        /// The name of the tracking cookie on a customers page that will vary by implementation of any tracking tools you may have installed.
        /// </summary>
        public string VisitorId { get; set; }

        /// <summary>
        /// The IP address of the visitor hitting your site, specifically designed for the Analytics tracking.
        /// </summary>
        public string HttpTrueClientIp { get; set; }

        /// <summary>
        /// The user agent of the visitor hitting your site.
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// The source API of this method call - only set on search calls
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Any additional data that could be pertinent when being sent to the APIs related to Dalnonix.
        /// </summary>
        public string Custom { get; set; }
    }
}
