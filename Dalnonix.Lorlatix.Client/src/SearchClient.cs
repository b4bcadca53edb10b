/*
 * Runs searches and autocomplete against SearchEnvironment, each in blocking and awaitable form.
 * Every call resolves settings from the request's Language and builds a fresh RestClient with the
 * Json.NET serializer. It POSTs the request as JSON, with the tracking key written into the
 * request and a header that says whether tracking is ignored. The body is deserialized into a
 * generic response whose item types the caller picks, limited to the Lorlatix item base types. A
 * non-success status throws LorlatixException.
 */
using System.Threading.Tasks;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Models.Responses;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    public class SearchClient
    {
        private const string SearchEndpoint = "/api/v2/search";
        private const string AutocompleteEndpoint = "/api/v2/autocomplete";

        private readonly ILorlatixSettingsProvider _settingsProvider;

        public SearchClient(ILorlatixSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// T must derive from LorlatixBaseItem, and the items come back typed as T via Json.NET.
        /// </summary>
        public SearchResponse<T> Search<T>(SearchRequest searchRequest) where T: LorlatixBaseItem
        {
            // Settings are chosen per call by language. The same SearchRequest also supplies the
            // tracking preference that BuildRestRequest reads.
            var settings = _settingsProvider.GetSettings(searchRequest.Language);
            var restClient = GetClient(settings, SearchEndpoint);
            var restRequest = BuildRestRequest(searchRequest, settings);

            var response = restClient.Execute<SearchResponse<T>>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Search Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        public async Task<SearchResponse<T>> SearchAsync<T>(SearchRequest searchRequest) where T: LorlatixBaseItem
        {
            var settings = _settingsProvider.GetSettings(searchRequest.Language);
            var restClient = GetClient(settings, SearchEndpoint);
            var restRequest = BuildRestRequest(searchRequest, settings);

            var response = await restClient.ExecuteAsync<SearchResponse<T>>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Search Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }

        /// <summary>
        /// Two type parameters let product and content suggestions deserialize into separate caller
        /// types. The AutocompleteRequest reaches BuildRestRequest through its BaseSearchRequest
        /// type.
        /// </summary>
        public AutocompleteResponse<TProduct, TContent> Autocomplete<TProduct, TContent>(AutocompleteRequest searchRequest)
            where TProduct: LorlatixProductItem
            where TContent: LorlatixContentItem
        {
            var settings = _settingsProvider.GetSettings(searchRequest.Language);
            var restClient = GetClient(settings, AutocompleteEndpoint);
            var restRequest = BuildRestRequest(searchRequest, settings);

            var response = restClient.Execute<AutocompleteResponse<TProduct, TContent>>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Autocomplete Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        public async Task<AutocompleteResponse<TProduct, TContent>> AutocompleteAsync<TProduct, TContent>(AutocompleteRequest searchRequest)
            where TProduct: LorlatixProductItem
            where TContent: LorlatixContentItem
        {
            var settings = _settingsProvider.GetSettings(searchRequest.Language);
            var restClient = GetClient(settings, AutocompleteEndpoint);
            var restRequest = BuildRestRequest(searchRequest, settings);

            var response = await restClient.ExecuteAsync<AutocompleteResponse<TProduct, TContent>>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Autocomplete Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        /// <summary>
        /// Shared by search and autocomplete. It changes the caller's request object before
        /// serializing it.
        /// </summary>
        private RestRequest BuildRestRequest(BaseSearchRequest searchRequest, LorlatixSettings settings)
        {
            // Overwrites any ClientGuid already on the request with this language's TrackingKey.
            searchRequest.ClientGuid = settings.TrackingKey;
            // IsTrackingEnabled is a nullable bool, and negating null gives null, so ?? falls back
            // to the settings. Some examples: true gives False, false gives True, and null with
            // IgnoreTracking true gives True.
            var ignoreTracking = !searchRequest.IsTrackingEnabled ?? settings.IgnoreTracking;
            var restRequest = new RestRequest(Method.POST);
            // bool.ToString yields "True" or "False" with a capital letter, which is the exact
            // header value sent.
            restRequest.AddHeader("X-LorlaTix-IgnoreTracking", ignoreTracking.ToString());
            restRequest.AddHeader("Content-Type", "application/json");
            restRequest.AddJsonBody(searchRequest);
            
            return restRequest;
        }
        
        private RestClient GetClient(LorlatixSettings settings, string endpoint)
        {
            // Uses SearchEnvironment, and Json.NET for both the body and the generic response
            // types.
            var client = new RestClient(settings.SearchEnvironment + endpoint) { Timeout = -1, FollowRedirects = false };
            client.UseSerializer<JsonNetSerializer>();
            return client;
        }
    }
}
