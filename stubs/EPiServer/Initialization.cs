// Stands in for the CMS host's start-up API (EPiServer.Framework, .Framework.Initialization, .ServiceLocation):
// finds and runs the initializable modules and builds their StructureMap container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.Order;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.Scheduler;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Navigation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Events;
using Mediachase.Commerce.Engine.Events;
using Mediachase.Commerce.InventoryService;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using StructureMap;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute(params Type[] dependencies) : Attribute
    {
        public Type[] Dependencies { get; } = dependencies;
    }

    public interface IInitializableModule
    {
        void Initialize(Initialization.InitializationEngine context);
        void Uninitialize(Initialization.InitializationEngine context);
    }
}

namespace EPiServer.ServiceLocation
{
    public interface IConfigurableModule : Framework.IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    public interface IServiceLocator
    {
        T GetInstance<T>();
        object GetInstance(Type serviceType);
        IEnumerable<T> GetAllInstances<T>();
    }

    public class StructureMapServiceLocator(IContainer container) : IServiceLocator
    {
        public T GetInstance<T>() => container.GetInstance<T>();
        public object GetInstance(Type serviceType) => container.GetInstance(serviceType);
        public IEnumerable<T> GetAllInstances<T>() => container.GetAllInstances<T>();
    }

    /// <summary>The locator of the last InitializationEngine made.</summary>
    public static class ServiceLocator
    {
        public static IServiceLocator Current { get; private set; }
        public static void SetLocator(IServiceLocator locator) => Current = locator;
    }

    public class ServiceLocationHelper(IServiceLocator advanced)
    {
        public IServiceLocator Advanced { get; } = advanced;
    }

    /// <summary>
    /// Registrations in the StructureMap container: singleton = one per container; scoped = StructureMap's default
    /// (one per resolve, shared by everything that resolve builds); transient = a new one every time.
    /// The last registration of a service is the one resolved; all of them are resolved as a list or array.
    /// </summary>
    public class ServiceConfigurationProvider
    {
        internal Registry Registry { get; } = new();

        public ServiceConfigurationProvider AddSingleton<TService, TImplementation>() where TImplementation : TService
        { Registry.For<TService>().Use<TImplementation>().Singleton(); return this; }
        public ServiceConfigurationProvider AddSingleton<TService>(TService instance) where TService : class
        { Registry.For<TService>().Use(instance); return this; }
        public ServiceConfigurationProvider AddScoped<TService, TImplementation>() where TImplementation : TService
        { Registry.For<TService>().Use<TImplementation>(); return this; }
        public ServiceConfigurationProvider AddScoped<TService>() where TService : class
        { Registry.For<TService>().Use<TService>(); return this; }
        public ServiceConfigurationProvider AddTransient<TService, TImplementation>() where TImplementation : TService
        { Registry.For<TService>().Use<TImplementation>().AlwaysUnique(); return this; }
    }

    public class ServiceConfigurationEventArgs(IContainer container) : EventArgs
    {
        public IContainer Container { get; } = container;
    }

    public static class ServiceConfigurationEventArgsExtensions
    {
        public static IContainer StructureMap(this ServiceConfigurationEventArgs e) => e.Container;
    }

    public class ServiceConfigurationContext(IContainer container)
    {
        public ServiceConfigurationProvider Services { get; } = new();
        public event EventHandler<ServiceConfigurationEventArgs> ConfigurationComplete;

        internal void Complete()
        {
            container.Configure(x => x.AddRegistry(Services.Registry));
            ConfigurationComplete?.Invoke(this, new ServiceConfigurationEventArgs(container));
        }
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>
    /// The host's start-up. The constructor makes the container with the host's own in-memory services (usable at once,
    /// e.g. to load data before any module listens); Initialize finds the [InitializableModule] types in the given
    /// assemblies, orders them by [ModuleDependency], runs ConfigureContainer, raises ConfigurationComplete, then Initialize.
    /// </summary>
    public class InitializationEngine
    {
        private readonly List<Assembly> _assemblies;
        private readonly List<IInitializableModule> _modules = new();

        public InitializationEngine(params Assembly[] assemblies)
        {
            _assemblies = assemblies.Distinct().ToList();
            Container = new Container();
            var locator = new StructureMapServiceLocator(Container);
            Locate = new ServiceLocationHelper(locator);
            ServiceLocator.SetLocator(locator);

            var contentEvents = new ContentEvents();
            var keyEvents = new CatalogKeyEventBroadcaster();
            var contents = new ContentRepository(contentEvents, new CatalogEventBroadcaster(Container));
            var contentTypes = new ContentTypeRepository(contents);
            var runner = new ScheduledJobRunner(Container);
            var jobs = Types().Where(t => t.IsSubclassOf(typeof(ScheduledJobBase)) && t.IsDefined(typeof(PlugIn.ScheduledPlugInAttribute))).ToList();
            Container.Configure(x =>
            {
                x.For<IServiceLocator>().Use(locator);
                x.For<ContentEvents>().Use(contentEvents);
                x.For<IContentEvents>().Use(contentEvents);
                x.For<ContentRepository>().Use(contents);
                x.For<IContentRepository>().Use(contents);
                x.For<IContentLoader>().Use(contents);
                x.For<CatalogEventBroadcaster>().Use(contents.CatalogEvents);
                x.For<CatalogKeyEventBroadcaster>().Use(keyEvents);
                x.For<ReferenceConverter>().Use(new ReferenceConverter(contents));
                x.For<IRelationRepository>().Use(new RelationRepository(contents));
                x.For<IPriceService>().Use(new PriceService(keyEvents));
                x.For<IInventoryService>().Use(new InMemoryInventoryService(keyEvents));
                var markets = new MarketService();
                x.For<IMarketService>().Use(markets);
                x.For<IOrderRepository>().Use(new OrderRepository(markets));
                x.For<IUrlResolver>().Use(new UrlResolver(contents));
                x.For<ISiteDefinitionResolver>().Use(new SiteDefinitionResolver(contents));
                x.For<IContentTypeRepository>().Use(contentTypes);
                x.For<IContentModelUsage>().Use(contentTypes);
                x.For<ScheduledJobRunner>().Use(runner);
                x.For<IScheduledJobRepository>().Use(new ScheduledJobRepository(runner, jobs));
                x.For<ILogger>().Use(LogManager.GetLogger());
                x.For<MenuAssembler>().Use<MenuAssembler>().Singleton();
            });
        }

        public IContainer Container { get; }
        public ServiceLocationHelper Locate { get; }
        public IReadOnlyList<IInitializableModule> Modules => _modules;

        private IEnumerable<Type> Types() => _assemblies.SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        /// <summary>
        /// Raises no InitComplete event after the modules' Initialize calls, unlike EPiServer's
        /// InitializationEngine, which raises InitComplete once every module is initialized.
        /// </summary>
        public void Initialize()
        {
            var ordered = new List<Type>();
            var visiting = new HashSet<Type>();
            void Visit(Type t)
            {
                if (ordered.Contains(t)) return;
                if (!visiting.Add(t)) throw new InvalidOperationException($"Module dependency cycle at {t.FullName}.");
                foreach (var d in t.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies)) Visit(d);
                ordered.Add(t);
            }
            foreach (var t in Types().Where(t => !t.IsAbstract && t.IsDefined(typeof(InitializableModuleAttribute), false)).OrderBy(t => t.FullName, StringComparer.Ordinal))
                Visit(t);

            _modules.AddRange(ordered.Where(typeof(IInitializableModule).IsAssignableFrom).Select(t => (IInitializableModule)Activator.CreateInstance(t)));
            var context = new ServiceConfigurationContext(Container);
            foreach (var m in _modules.OfType<IConfigurableModule>()) m.ConfigureContainer(context);
            context.Complete();
            foreach (var m in _modules) m.Initialize(this);
        }

        /// <summary>Uninitializes the modules in reverse order.</summary>
        public void Uninitialize()
        {
            for (var i = _modules.Count - 1; i >= 0; i--) _modules[i].Uninitialize(this);
            _modules.Clear();
        }
    }
}
