/*
 * Queues entry updates when prices or inventory change, by listening to the catalog key
 * broadcaster. Each event is subscribed only if its setting enables it. Uninitialize reads the
 * settings again and unsubscribes the same way.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using Mediachase.Commerce.Engine.Events;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Initialization
{
    [InitializableModule]
    [ModuleDependency(typeof(BasicLorlatixInitialization))]
    public class LorlatixExtendedEventListener : IInitializableModule
    {
        private ILorlatixSettingsProvider _settingsProvider;
        private IIndexingQueueClient _indexingQueueClient;
        private CatalogKeyEventBroadcaster _broadcaster;

        public void Initialize(InitializationEngine context)
        {
            _settingsProvider = context.Locate.Advanced.GetInstance<ILorlatixSettingsProvider>();
            _indexingQueueClient = context.Locate.Advanced.GetInstance<IIndexingQueueClient>();
            _broadcaster = context.Locate.Advanced.GetInstance<CatalogKeyEventBroadcaster>();

            // Settings are read once at startup, so switching price or inventory indexing on or
            // off takes effect only after the module initializes again.
            var lorlatixSettings = _settingsProvider.GetSettings();
            if (lorlatixSettings.EnablePriceIndexing)
            {
                _broadcaster.PriceUpdated += OnPriceUpdated;
            }

            if (lorlatixSettings.EnableInventoryIndexing)
            {
                _broadcaster.InventoryUpdated += OnInventoryUpdated;
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
            var lorlatixSettings = _settingsProvider.GetSettings();
            if (lorlatixSettings.EnablePriceIndexing)
            {
                _broadcaster.PriceUpdated -= OnPriceUpdated;
            }

            if (lorlatixSettings.EnableInventoryIndexing)
            {
                _broadcaster.InventoryUpdated -= OnInventoryUpdated;
            }
        }

        private void OnInventoryUpdated(object sender, InventoryUpdateEventArgs e)
        {
            // The codes are projected lazily and passed to the code-based queue overload; repeated
            // codes within one event are not removed here.
            var entryCodes = e.CatalogKeys.Select(x => x.CatalogEntryCode);
            _indexingQueueClient.AddEntryChangesToQueue(entryCodes);
        }

        private void OnPriceUpdated(object sender, PriceUpdateEventArgs e)
        {
            var entryCodes = e.CatalogKeys.Select(x => x.CatalogEntryCode);
            // Price changes are handled the same way as inventory: each changed catalog key
            // becomes an entry change keyed by its entry code.
            _indexingQueueClient.AddEntryChangesToQueue(entryCodes);
        }
    }
}
