/*
 * Gets a sitemap archive in two steps. GetSitemapUrl asks the dashboard environment, with the API
 * key, for a URL for a language. GetSitemapZipFile then downloads the bytes from whatever URL it
 * is given. Both steps have blocking and awaitable forms. The download goes straight to the passed
 * URL with no API key header and asks for a zip with compressed transfer. A failed URL lookup
 * throws LorlatixException.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Client.Utils;
using RestSharp;

namespace Dalnonix.Lorlatix.Client
{
    public class SitemapClient
    {
        private const string SitemapEndpoint = "/api/v9/sitemap/url";

        private readonly ILorlatixSettingsProvider _settingsProvider;

        public SitemapClient(ILorlatixSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// The caller supplies the whole URL, such as one returned by GetSitemapUrl. No settings or
        /// key are involved in the download.
        /// </summary>
        public byte[] GetSitemapZipFile(string sitemapUrl)
        {
            var restClient = new RestClient(sitemapUrl) { Timeout = -1, FollowRedirects = false };
            restClient.UseSerializer<JsonNetSerializer>();
            var restRequest = BuildDownloadRestRequest();

            // Returns the raw response body as a byte array.
            return restClient.DownloadData(restRequest);
        }
        
        public async Task<byte[]> GetSitemapZipFileAsync(string sitemapUrl)
        {
            var restClient = new RestClient(sitemapUrl) { Timeout = -1, FollowRedirects = false };
            restClient.UseSerializer<JsonNetSerializer>();
            var restRequest = BuildDownloadRestRequest();

            // DownloadData blocks, so it is moved to a thread-pool thread with Task.Run. The
            // caller awaits that task, not a native async download.
            return await Task.Run(() => restClient.DownloadData(restRequest));
        }

        private RestRequest BuildDownloadRestRequest()
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.AddHeader("Accept", "application/x-zip-compressed");
            // Compressed transfer encodings are requested on top of the zip archive itself; only
            // those the client decodes (gzip and deflate) are offered.
            restRequest.AddHeader("Accept-Encoding", "gzip, deflate");

            return restRequest;
        }
        
        /// <summary>
        /// Resolves settings for the given culture, so the returned URL belongs to that language's
        /// configuration.
        /// </summary>
        public string GetSitemapUrl(CultureInfo language)
        {
            var settings = _settingsProvider.GetSettings(language);
            var restClient = GetClient(settings, SitemapEndpoint);
            var restRequest = BuildRestRequest(settings);

            // The body is deserialized as a string and returned as the sitemap URL.
            var response = restClient.Execute<string>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Sitemap Url Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        public async Task<string> GetSitemapUrlAsync(CultureInfo language)
        {
            var settings = _settingsProvider.GetSettings(language);
            var restClient = GetClient(settings, SitemapEndpoint);
            var restRequest = BuildRestRequest(settings);

            var response = await restClient.ExecuteAsync<string>(restRequest);
            if (!response.IsSuccessful)
            {
                throw new LorlatixException($"`Sitemap Url Endpoint` API call failed with the following message {response.Content}");
            }

            return response.Data;
        }
        
        private RestClient GetClient(LorlatixSettings settings, string endpoint)
        {
            // DashboardEnvironment is used only by this lookup. The download itself uses the
            // caller's URL as it stands.
            var client = new RestClient(settings.DashboardEnvironment + endpoint) { Timeout = -1, FollowRedirects = false };
            client.UseSerializer<JsonNetSerializer>();
            return client;
        }

        private RestRequest BuildRestRequest(LorlatixSettings settings)
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.AddHeader("X-LorlaTix-ApiKey", settings.ApiKey);
            restRequest.AddHeader("Content-Type", "text/html");
            
            return restRequest;
        }
    }
}
