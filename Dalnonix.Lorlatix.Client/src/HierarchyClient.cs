/*
 * Sends hierarchy rebuild, upsert and delete calls to the indexing environment. The caller passes
 * settings on every call. Each method gets a fresh RestClient for its endpoint from the base,
 * builds a JSON POST with the API key through GetRequest and runs it synchronously. Any
 * non-success response becomes a LorlatixException that carries the response body. No state is
 * kept between calls, so the methods can be called in any order.
 */
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    /// <summary>
    /// Sends category tree changes to the indexing environment. Each call throws LorlatixException on
    /// any non-success status and returns nothing otherwise.
    /// </summary>
    public class HierarchyClient : BaseIndexingClient
    {
        /// <summary>
        /// Each path is added to settings.IndexingEnvironment by plain string joining, so it must
        /// start with the separator the environment string lacks.
        /// </summary>
        private const string RebuildEndpoint = "/api/hierarchy/rebuild";
        private const string UpsertEndpoint = "/api/hierarchy/upsert";
        private const string DeleteEndpoint = "/api/hierarchy/delete-items";

        public void HierarchyUpsert(HierarchyIndexRequest request, LorlatixSettings settings)
        {
            var client = GetClient(settings, UpsertEndpoint);
            var restRequest = GetRequest(request, settings);

            // act
            var response = client.Execute(restRequest);
            // IsSuccessful is false for a non-2xx status and also when the transport did not
            // complete, so a timeout or a refused connection lands here too, with whatever Content
            // was received.
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Hierarchy Upsert` API call failed with the following message {response.Content}");
            }
        }

        /// <summary>
        /// Unlike upsert and delete, this takes the plain base request type, so it sends only what
        /// LorlatixBaseRequest holds.
        /// </summary>
        public void HierarchyRebuild(LorlatixBaseRequest request, LorlatixSettings settings)
        {
            var client = GetClient(settings, RebuildEndpoint);
            var restRequest = GetRequest(request, settings);

            // act
            var response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Hierarchy Rebuild` API call failed with the following message {response.Content}");
            }
        }

        public void HierarchyDelete(HierarchyDeleteRequest request, LorlatixSettings settings)
        {
            var client = GetClient(settings, DeleteEndpoint);
            var restRequest = GetRequest(request, settings);

            // act
            var response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Hierarchy Delete` API call failed with the following message {response.Content}");
            }
        }
    }
}
