/*
 * Registers the connector's services with the container: a singleton settings provider,
 * request-scoped API clients and catalog service, and the queue, event, mapping, order-export and
 * sitemap services, plus a menu assembler. Once every module has configured the container, it
 * wraps each IPipe<> implementation with MonitoringPipe<>. Initialize and Uninitialize do nothing.
 */
using EPiServer.Framework;
using EPiServer.ServiceLocation;
using Dalnonix.Lorlatix.Client;
using Dalnonix.Lorlatix.Client.Utils;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes;
using Dalnonix.Lorlatix.Connector.Configuration;
using Dalnonix.Lorlatix.Connector.Utils;
using StructureMap;

namespace Dalnonix.Lorlatix.Connector.Initialization
{
    [InitializableModule]
    public class BasicLorlatixInitialization : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var services = context.Services;

            //Settings Provider
            services.AddSingleton<ILorlatixSettingsProvider, LorlatixSettingsProvider>();

            //Core
            services.AddScoped<LorlatixDbContext>();
            services.AddScoped<IndexClient>();
            services.AddScoped<HierarchyClient>();
            services.AddScoped<ItemClient>();
            services.AddScoped<SearchClient>();
            services.AddScoped<RecommendationsClient>();
            services.AddScoped<LoginTrackingClient>();
            services.AddScoped<SitemapClient>();
            services.AddScoped<CatalogService>();

            //Queue infrastructure
            services.AddScoped<QueueItemRepository>();
            // Transient, so each resolution gets a new queue client and indexing context. The
            // listener modules in this document resolve IIndexingQueueClient once at startup and
            // keep that instance for their whole lifetime.
            services.AddTransient<IIndexingContext, IndexingContext>();
            services.AddTransient<IIndexingQueueClient, IndexingQueueClient>();

            //Event infrastructure
            services.AddTransient<Mediachase.Commerce.Catalog.Events.CatalogEventListenerBase, LorlatixCatalogEventListener>();

            //Mapping
            services.AddSingleton<IOutputFieldValueMapper, OutputFieldValueMapper>();
            // Two mappers share this interface, so resolving all IOutputFieldValueMapper instances
            // yields both of them.
            services.AddSingleton<IOutputFieldValueMapper, OptiOutputFieldValueMapper>();
            services.AddSingleton<IOutputFieldValueMapperFactory, OutputFieldValueMapperFactory>();
            //Data exporting infrastructure
            services.AddScoped<IOrderDataWriter, OrderDataWriter>();
            services.AddScoped<IOrderDataMediaRepository, OrderDataMediaRepository>();
            services.AddScoped<IOrderDataExporter, OrderDataExporter>();

            //Sitemap refresh infrastructure
            services.AddScoped<ISitemapFetchService, SitemapFetchService>();
            services.AddScoped<ISitemapMediaRepository, SitemapMediaRepository>();

            //Hide find from menu
            services.AddSingleton<EPiServer.Shell.Navigation.MenuAssembler, RemoveEpiFindMenuAssembler>();

            // The decorator step waits for ConfigurationComplete, which fires after all
            // configurable modules have added their registrations. That way pipes registered
            // elsewhere are wrapped too.
            context.ConfigurationComplete += ContextOnConfigurationComplete;
        }

        private void ContextOnConfigurationComplete(object sender, ServiceConfigurationEventArgs e)
        {
            // DecorateAllWith takes the open generic type, so a registration of IPipe<T> for any T
            // resolves as MonitoringPipe<T> wrapping the registered implementation.
            e.StructureMap().Configure(config => config.For(typeof(IPipe<>)).DecorateAllWith(typeof(MonitoringPipe<>)));
        }

        /// <summary>
        /// These are required by the module interface; all setup happens in ConfigureContainer.
        /// </summary>
        public void Initialize(EPiServer.Framework.Initialization.InitializationEngine context)
        {
        }

        public void Uninitialize(EPiServer.Framework.Initialization.InitializationEngine context)
        {
        }
    }
}
