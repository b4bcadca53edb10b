/*
 * Builds the outgoing content item for each page entry and drops the entries that fail. ProcessOne
 * fills ID, content link, name, UTC index time, type "page", URL in the run's language and site
 * ID. If anything throws, it logs the error, notes it in the run report and returns null. Execute
 * then keeps only the non-null results. At order 200 it must run before the pipes that read
 * OutputEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core.Extensions;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page
{
    public class PagesTransformerPipe<T> : IPipe<IPageIndexingCommand<T>> where T : global::EPiServer.Core.PageData
    {
        private readonly IUrlResolver _urlResolver;
        private readonly ISiteDefinitionResolver _siteDefinitionResolver;

        public int Order => 200;

        public string Name => "Transformer (Pages)";
        private readonly ILogger _logger = LogManager.GetLogger();

        public PagesTransformerPipe(IUrlResolver urlResolver,
            ISiteDefinitionResolver siteDefinitionResolver)
        {
            _urlResolver = urlResolver;
            _siteDefinitionResolver = siteDefinitionResolver;
        }

        public void Execute(IPageIndexingCommand<T> command)
        {
            var context = command.Context;

            foreach (var entry in command.Entries)
            {
                var inputEntry = entry.InputEntry;
                entry.OutputEntry = ProcessOne(context, inputEntry);
            }

            // Filtering builds a new list, so a page that failed here is neither decorated nor
            // sent; 10 entries with 1 failure leave 9.
            command.Entries = command.Entries.Where(x => x.OutputEntry != null).ToList();
        }

        private LorlatixContentItem ProcessOne(IIndexingContext context, T inputEntry)
        {
            try
            {
                // Each field is a single-element list.
                var outputEntry = new LorlatixContentItem
                {
                    Id = new List<string> { inputEntry.ContentLink.GetLorlatixID() },
                    ContentLink = new List<string> { inputEntry.ContentLink.ToString() },
                    Name = new List<string> { inputEntry.PageName },
                    IndexedOn = new List<DateTime> { DateTime.UtcNow },
                    ItemType = new List<string> { "page" },
                    Url = new List<string> { _urlResolver.GetUrl(inputEntry.ContentLink,context.Language.Name) },
                    SiteId = new List<string>() {
                        _siteDefinitionResolver.GetByContent(inputEntry.ContentLink, fallbackToStartPageDefinition: true)?.Id.ToString()
                    }
                };

                // StartPublish stays empty when the page has none, while a missing StopPublish
                // becomes DateTime.MaxValue, so every item carries a stop date.
                if (inputEntry.StartPublish != null)
                    outputEntry.StartPublish.Add(inputEntry.StartPublish.Value.ToUniversalTime());

                outputEntry.StopPublish.Add(inputEntry.StopPublish?.ToUniversalTime() ?? DateTime.MaxValue.ToUniversalTime());

                // ParentLink is set only for a non-empty parent reference; otherwise it keeps the
                // item's default.
                if (!ContentReference.IsNullOrEmpty(inputEntry.ParentLink))
                {
                    outputEntry.ParentLink = new List<string> { inputEntry.ParentLink.ToString() };
                }

                return outputEntry;
            }
            catch (Exception exc)
            {
                // The message names the page and goes into the run report, while the exception
                // goes only to the log.
                var s = $"Error occurred while processing: `{inputEntry.Name}`.";
                context.AddDetailsToReport(s);
                _logger.Error(s, exc);
            }

            return null;
        }
    }
}
