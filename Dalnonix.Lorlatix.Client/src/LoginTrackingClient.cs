/*
 * Reports a login to the identify endpoint on the tracking environment, in blocking or awaitable
 * form. Both forms resolve settings for the request's language through the injected provider. They
 * build a fresh RestClient with the Json.NET serializer and POST the request as JSON with the API
 * key header. A non-success response becomes a LorlatixException. Unlike the indexing clients,
 * settings come from the provider and not from the caller.
 */
using System;
using System.Threading.Tasks;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    public class LoginTrackingClient
    {
        private const string IdentifyEndpoint = "/api/identify";

        /// <summary>
        /// Held for the life of the client and asked for settings on every call.
        /// </summary>
        private readonly ILorlatixSettingsProvider _settingsProvider;

        public LoginTrackingClient(ILorlatixSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }
        
        /// <summary>
        /// Throws LorlatixException on any non-success status.
        /// </summary>
        public void TrackLogin(LoginTrackingRequest loginTrackingRequest)
        {
            // Settings are picked per call from the request's Language, so one instance can serve
            // every language the provider can resolve.
            var settings = _settingsProvider.GetSettings(loginTrackingRequest.Language);
            var restClient = GetClient(settings, IdentifyEndpoint);
            var restRequest = BuildRestRequest(loginTrackingRequest, settings);

            var response = restClient.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Tracking Identify Endpoint` API call failed with the following message {response.Content}");
            }
        }
        
        public async Task TrackLoginAsync(LoginTrackingRequest loginTrackingRequest)
        {
            var settings = _settingsProvider.GetSettings(loginTrackingRequest.Language);
            var restClient = GetClient(settings, IdentifyEndpoint);
            var restRequest = BuildRestRequest(loginTrackingRequest, settings);

            // Awaiting ExecuteAsync frees the calling thread. The failure check then runs on the
            // continuation, the same way as in the sync path.
            var response = await restClient.ExecuteAsync(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Tracking Identify Endpoint` API call failed with the following message {response.Content}");
            }
        }
        
        private RestClient GetClient(LorlatixSettings settings, string endpoint)
        {
            // Uses TrackingEnvironment instead of the IndexingEnvironment used by
            // BaseIndexingClient.
            var client = new RestClient(settings.TrackingEnvironment + endpoint) { Timeout = -1, FollowRedirects = false };
            client.UseSerializer<JsonNetSerializer>();
            return client;
        }

        private RestRequest BuildRestRequest(LoginTrackingRequest request, LorlatixSettings settings)
        {
            var restRequest = new RestRequest(Method.POST);
            restRequest.AddHeader("X-LorlaTix-ApiKey", settings.ApiKey);
            restRequest.AddHeader("Content-Type", "application/json");
            restRequest.AddJsonBody(request);

            return restRequest;
        }
    }
}
