/*
 * Drives the index lifecycle on the indexing environment: it creates an index and returns its
 * name, lists names, reads or sets the current index, deletes one, or rebuilds all. Each method
 * builds a fresh RestClient per call from the base. The POST calls send the request as JSON with
 * the API key header. The two getters send a GET with no body but the same headers. Results come
 * from deserializing the body into a response model. Failed statuses become LorlatixException,
 * except for the 400 case in GetAllIndexes.
 */
using System.Collections.Generic;
using System.Net;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Models.Responses;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    /// <summary>
    /// Manages index lifecycle through the v2 indexing endpoints. Getters return names, and setters
    /// throw LorlatixException on failure.
    /// </summary>
    public class IndexClient : BaseIndexingClient
    {
        private const string CreateEndpoint = "/api/v2/indexing/create";
        private const string SetCurrentEndpoint = "/api/v2/indexing/set-current";
        private const string GetCurrentEndpoint = "/api/v2/indexing/current";
        private const string GetAllEndpoint = "/api/v2/indexing/";
        private const string DeleteEndpoint = "/api/v2/indexing/delete-index";
        private const string RebuildAllEndpoint = "/api/v2/indexing/rebuild-all";

        public string CreateIndex(CreateIndexRequest request, LorlatixSettings settings)
        {   
            var client = GetClient(settings, CreateEndpoint);
            // This builds the same POST that GetRequest would build, but inline, because
            // CreateIndexRequest is passed here. Any header change has to be made in both places.
            var restRequest = new RestRequest(Method.POST);
            restRequest.AddHeader("X-LorlaTix-ApiKey", settings.ApiKey);
            restRequest.AddHeader("Content-Type", "application/json");
            restRequest.AddJsonBody(request);

            // act
            var response = client.Execute<CreateIndexResponse>(restRequest);
            // The || short-circuits, so Data is read only after a success status. A success whose
            // IndexName is null, empty or whitespace is also treated as a failed create.
            if (!response.IsSuccessful || string.IsNullOrWhiteSpace(response.Data.IndexName))
            {
                throw new LorlatixException($"`Index create` API call failed with the following message {response.Content}");
            }

            return response.Data.IndexName;
        }

        public void SetCurrentIndex(LorlatixBaseRequest request, LorlatixSettings settings)
        {
            var client = GetClient(settings, SetCurrentEndpoint);
            var restRequest = GetRequest(request, settings);

            // act
            var response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Set Current Index` API call failed with the following message {response.Content}");
            }
        }

        public string GetCurrentIndex(LorlatixSettings settings)
        {
            var client = GetClient(settings, GetCurrentEndpoint);
            // A GET with no body. The current index name is read from the same CreateIndexResponse
            // model that CreateIndex uses, through its IndexName.
            var restRequest = new RestRequest(Method.GET);
            restRequest.AddHeader("X-LorlaTix-ApiKey", settings.ApiKey);
            restRequest.AddHeader("Content-Type", "application/json");

            // act
            var response = client.Execute<CreateIndexResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Get Current Index` API call failed with the following message {response.Content}");
            }

            // The name is returned as deserialized, with no blank check, unlike CreateIndex.
            return response.Data.IndexName;
        }

        public List<string> GetAllIndexes(LorlatixSettings settings)
        {
            var client = GetClient(settings, GetAllEndpoint);
            var restRequest = new RestRequest(Method.GET);
            restRequest.AddHeader("X-LorlaTix-ApiKey", settings.ApiKey);
            restRequest.AddHeader("Content-Type", "application/json");

            // act
            var response = client.Execute<GetAllIndexesResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                // A 400 is mapped to an empty list rather than an exception. For example, a 400
                // returns [] while a 500 or a transport failure throws.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new List<string>();
                }
                throw new LorlatixException($"`Get All Indexes` API call failed with the following message {response.Content}");
            }

            // The list comes straight from GetAllIndexesResponse.IndexNames and is passed back as
            // is.
            return response.Data.IndexNames;
        }

        public void DeleteIndex(LorlatixBaseRequest request, LorlatixSettings settings)
        {
            var client = GetClient(settings, DeleteEndpoint);
            var restRequest = GetRequest(request, settings);

            var response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Delete Index` API call failed with the following message {response.Content}");
            }
        }

        /// <summary>
        /// Posts to rebuild-all even though it takes a single request object.
        /// </summary>
        public void RebuildIndex(LorlatixBaseRequest request, LorlatixSettings settings)
        {
            var client = GetClient(settings, RebuildAllEndpoint);
            var restRequest = GetRequest(request, settings);

            var response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Rebuild Index` API call failed with the following message {response.Content}");
            }
        }
    }
}
