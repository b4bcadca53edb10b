/*
 * Base for the indexing clients. GetClient makes a fresh RestClient aimed at IndexingEnvironment
 * plus an endpoint path, and GetRequest builds a POST that carries the API key header and the
 * request object as a JSON body.
 */
using System;
using RestSharp;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Utils;

namespace Dalnonix.Lorlatix.Client
{
    public abstract class BaseIndexingClient
    {
        protected RestClient GetClient(LorlatixSettings settings, string endpoint)
        {
            // With redirects off, a 3xx answer comes back as the response itself, and the callers'
            // IsSuccessful checks treat it as a failure.
            return new RestClient(settings.IndexingEnvironment + endpoint) { Timeout = -1, FollowRedirects = false };
        }

        protected RestRequest GetRequest(LorlatixBaseRequest request, LorlatixSettings settings)
        {
            var restRequest = new RestRequest(Method.POST);
            restRequest.AddHeader("X-LorlaTix-ApiKey", settings.ApiKey);
            restRequest.AddHeader("Content-Type", "application/json");
            restRequest.AddJsonBody(request);

            return restRequest;
        }
    }
}
