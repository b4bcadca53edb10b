/*
 * A plain settings bag with no validation. The five Environment strings are base URLs that clients
 * prefix to their endpoint paths, and ApiKey goes into the X-LorlaTix-ApiKey header.
 */
namespace Dalnonix.Lorlatix.Client.Utils
{
    /// <summary>
    /// Per-language configuration supplied by ILorlatixSettingsProvider. Each client builds URLs by
    /// joining an environment with an endpoint path.
    /// </summary>
    public class LorlatixSettings
    {
        public string EngineName { get; set; }
        public string ApiKey { get; set; }
        /// <summary>
        /// Copied into each search and recommendation request as ClientGuid.
        /// </summary>
        public string TrackingKey { get; set; }
        public string DatabaseId { get; set; }
        public string DashboardEnvironment { get; set; }
        public string SearchEnvironment { get; set; }
        public string IndexingEnvironment { get; set; }
        public string TrackingEnvironment { get; set; }
        public string RecommendationsEnvironment { get; set; }
        public bool EventedIndexingEnabled { get; set; }
        public string IndexSuffix { get; set; }
        public int ContentReadPageSize { get; set; }
        public int ItemIndexingApiLimit { get; set; }
        public int HierarchyIndexingApiLimit { get; set; }
        /// <summary>
        /// Fallback for the X-LorlaTix-IgnoreTracking search header, used only when a request
        /// leaves IsTrackingEnabled null.
        /// </summary>
        public bool IgnoreTracking { get; set; }
        public bool ShouldPrintIgnoredFields { get; set; }
        public VariantIndexingStrategy VariantIndexingStrategy { get; set; }
        public bool EnablePriceIndexing { get; set; }
        public bool EnableInventoryIndexing { get; set; }
        public bool HideFindAdminScreens { get; set; }
        public string DbConnectionStringName { get; set; }
    }
}
