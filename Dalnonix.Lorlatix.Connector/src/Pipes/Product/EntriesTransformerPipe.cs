/*
 * Turns each catalog entry in the command into a LorlatixProductItem and stores it as that entry's
 * OutputEntry. Any entry whose conversion throws is reported, logged and then removed from
 * command.Entries. The output therefore holds only entries that were converted. Market ids are
 * read from the market service once and then cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web.Routing;
using Mediachase.Commerce.Markets;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core.Extensions;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    public class EntriesTransformerPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : EntryContentBase
    {
        private List<string> _allMarkets;
        private readonly IUrlResolver _urlResolver;
        private readonly IMarketService _marketService;
        public int Order => 200;
        public string Name => "Transformer (Entries)";

        /// <summary>
        /// Loaded on first use and kept for the life of this instance, so markets added later are
        /// not seen by it.
        /// </summary>
        private List<string> AllMarkets => _allMarkets ?? (_allMarkets = _marketService.GetAllMarkets().Select(market => market.MarketId.Value).ToList());

        private readonly ILogger _logger = LogManager.GetLogger();

        public EntriesTransformerPipe(IUrlResolver urlResolver, IMarketService marketService)
        {
            _urlResolver = urlResolver;
            _marketService = marketService;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            IIndexingContext context = command.Context;
            foreach (ContentToIndex<T, LorlatixProductItem> item in command.Entries)
            {
                T inputEntry = item.InputEntry;
                // ProcessOne returns null on failure, and the filter below drops those entries.
                item.OutputEntry = ProcessOne(context, inputEntry);
            }

            // Filter items that couldn't be processed.
            command.Entries = command.Entries
                .Where(x => x.OutputEntry != null)
                .ToList();
        }

        private LorlatixProductItem ProcessOne(IIndexingContext context, T inputEntry)
        {
            try
            {
                // Each field is a single-element list. The URL is resolved in the context
                // language, and IndexedOn records the UTC time of this conversion.
                var item = new LorlatixProductItem
                {
                    Id = new List<string> { inputEntry.ContentLink.GetLorlatixID() },
                    ContentLink = new List<string> { inputEntry.ContentLink.ToString() },
                    Name = new List<string> { inputEntry.Name },
                    DisplayName = new List<string> { inputEntry.DisplayName },
                    Code = new List<string> { inputEntry.Code },
                    Url = new List<string> { _urlResolver.GetUrl(inputEntry.ContentLink, context.Language.Name) },
                    CatalogId = new List<string> { inputEntry.CatalogId.ToString() },
                    IndexedOn = new List<DateTime> { DateTime.UtcNow },
                    ItemType = new List<string> { GetItemType(inputEntry) },
                    Markets = GetAvailableMarkets(inputEntry)
                };

                // A start date is added only when one is set, so the list stays empty otherwise.
                if (inputEntry.StartPublish.HasValue)
                {
                    item.StartPublish.Add(inputEntry.StartPublish.Value.ToUniversalTime());
                }
                // Every item gets a stop date: an entry without one is given DateTime.MaxValue.
                item.StopPublish.Add(inputEntry.StopPublish?.ToUniversalTime() ?? DateTime.MaxValue.ToUniversalTime());

                // A null or empty parent link leaves ParentLink unset.
                if (!ContentReference.IsNullOrEmpty(inputEntry.ParentLink))
                {
                    item.ParentLink = new List<string> { inputEntry.ParentLink.ToString() };
                }

                return item;
            }
            catch (Exception exception)
            {
                // Any exception while building the item lands here. The message goes both to the
                // job report and to the log, with the exception attached only to the log.
                var reportMessage =
                    $"Error occurred while processing: `{inputEntry.DisplayName}`, {inputEntry.Code}.";
                context.AddDetailsToReport(reportMessage);
                _logger.Error(reportMessage, exception);

                // The null tells Execute to drop this entry.
                return null;
            }
        }

        private string GetItemType(T inputEntry)
        {
            // Cases are tested in order and the first matching type wins.
            switch (inputEntry)
            {
                case VariationContent _:
                    return "variant";
                case ProductContent _:
                    return "product";
                case PackageContent _:
                    return "package";
                case BundleContent _:
                    return "bundle";
                // Entry types not matched above get an empty item type.
                default:
                    return string.Empty;
            }
        }

        private List<string> GetAvailableMarkets(T inputEntry)
        {
            // Every known market except those in the entry's MarketFilter, compared ignoring case.
            // For example, markets US, SE and DE with the filter "se" give US and DE.
            return AllMarkets
                .Where(marketId => !inputEntry.MarketFilter.Contains(marketId, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
