/*
 * Pushes items into the index and deletes items, both through the indexing environment. Each call
 * takes caller-supplied settings, builds a fresh client and JSON POST through the base, and throws
 * LorlatixException on a non-success status. Indexing returns the deserialized IndexItemsResponse,
 * while deletion returns nothing.
 */
using System;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Models.Requests;
using Dalnonix.Lorlatix.Client.Models.Responses;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    public class ItemClient : BaseIndexingClient
    {
        private const string IndexItemsEndpoint = "/api/v2/indexing/index-items";
        private const string DeleteItemsEndpoint = "/api/v2/indexing/delete-items";

        public IndexItemsResponse IndexItems(ItemIndexRequest request, LorlatixSettings settings) 
        {
            var client = GetClient(settings, IndexItemsEndpoint);
            // Switching this client to JsonNetSerializer before the request runs makes this call's
            // JSON handling, including reading IndexItemsResponse, go through Json.NET.
            // DeleteItems does not set it.
            client.UseSerializer<JsonNetSerializer>();
            var restRequest = GetRequest(request, settings);
        
            // act
            var response = client.Execute<IndexItemsResponse>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Index Items` API call failed with the following message {response.Content}");
            }
        
            return response.Data;
        }

        public void DeleteItems(DeleteItemsRequest request, LorlatixSettings settings) 
        {
            var client = GetClient(settings, DeleteItemsEndpoint);
            var restRequest = GetRequest(request, settings);
        
            // act
            var response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Delete Items` API call failed with the following message {response.Content}");
            }
        }
    }
}
