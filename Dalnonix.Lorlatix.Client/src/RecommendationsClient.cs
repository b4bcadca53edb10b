/*
 * Fetches recommendation widget items, for one widget request or a bulk request, each in blocking
 * and awaitable form. Every call resolves settings from the request's Language and builds a fresh
 * RestClient on RecommendationsEnvironment with the Json.NET serializer. It then POSTs the request
 * as JSON. Both the single and the bulk calls deserialize the body into RecommendationResponse. A
 * non-success status throws LorlatixException with the response body. The request object is
 * changed in place before sending.
 */
using System.Threading.Tasks;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Models.Responses;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    public class RecommendationsClient
    {
        private const string WidgetItemsEndpoint = "/api/recommendation/v2/getwidgetitems";
        private const string BulkWidgetItemsEndpoint = "/api/recommendation/v2/getbulkwidgetitems";

        /// <summary>
        /// Resolves LorlatixSettings per language. It is queried on every call, so no settings are
        /// cached here.
        /// </summary>
        private readonly ILorlatixSettingsProvider _settingsProvider;
        
        public RecommendationsClient(ILorlatixSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public RecommendationResponse GetWidgetItems(RecommendationWidgetsRequest request)
        {
            var settings = _settingsProvider.GetSettings(request.Language);
            var restClient = GetClient(settings, WidgetItemsEndpoint);
            var restRequest = BuildRestRequest(request, settings);

            // Data is whatever the serializer made of the body and is returned without further
            // checks.
            var response = restClient.Execute<RecommendationResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Recommendation Widgets Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        public async Task<RecommendationResponse> GetWidgetItemsAsync(RecommendationWidgetsRequest request)
        {
            var settings = _settingsProvider.GetSettings(request.Language);
            var restClient = GetClient(settings, WidgetItemsEndpoint);
            var restRequest = BuildRestRequest(request, settings);

            var response = await restClient.ExecuteAsync<RecommendationResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Recommendation Widgets Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }

        /// <summary>
        /// The bulk variant follows the same flow with a different endpoint and request type, and
        /// returns the same RecommendationResponse shape.
        /// </summary>
        public RecommendationResponse GetBulkWidgetItems(RecommendationBulkWidgetsRequest request)
        {
            var settings = _settingsProvider.GetSettings(request.Language);
            var restClient = GetClient(settings, BulkWidgetItemsEndpoint);
            var restRequest = BuildRestRequest(request, settings);

            var response = restClient.Execute<RecommendationResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Multiple Recommendation Widgets Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        public async Task<RecommendationResponse> GetBulkWidgetItemsAsync(RecommendationBulkWidgetsRequest request)
        {
            var settings = _settingsProvider.GetSettings(request.Language);
            var restClient = GetClient(settings, BulkWidgetItemsEndpoint);
            var restRequest = BuildRestRequest(request, settings);

            var response = await restClient.ExecuteAsync<RecommendationResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Multiple Recommendation Widgets Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }

        private RestRequest BuildRestRequest(BaseRecommendationRequest request, LorlatixSettings settings)
        {
            // Writes TrackingKey into the caller's request object as ClientGuid. If a request is
            // reused with settings for another language, the field is overwritten on each call.
            request.ClientGuid = settings.TrackingKey;
            var restRequest = new RestRequest(Method.POST);
            // No X-LorlaTix-ApiKey header is added, unlike the indexing, login tracking and
            // sitemap URL calls. The ClientGuid in the body is what ties this call to the
            // settings.
            restRequest.AddHeader("Content-Type", "application/json");
            restRequest.AddJsonBody(request);

            return restRequest;
        }

        private RestClient GetClient(LorlatixSettings settings, string endpoint)
        {
            // RecommendationsEnvironment must be filled by the provider for every language this
            // client is used with, or the URL is only the endpoint path.
            var client = new RestClient(settings.RecommendationsEnvironment + endpoint) { Timeout = -1, FollowRedirects = false };
            client.UseSerializer<JsonNetSerializer>();
            return client;
        }
    }
}
