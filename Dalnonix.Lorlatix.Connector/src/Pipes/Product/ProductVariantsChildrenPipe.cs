/*
 * Execute walks each command entry and loads every variation of the product in the context
 * language as type V. Each loaded variation becomes one child record: general name, code and URL
 * fields go in first, then the decorated properties, which may overwrite a general key of the same
 * name. Reflection over V runs once per pipe instance, and the resulting property list is reused
 * on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Web.Routing;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using Dalnonix.Lorlatix.Connector.Utils;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Adds one child record per product variant that loads as V, each holding the variant's name,
    /// code, URL and its IncludeInLorlatix properties under "Child_" keys.
    /// </summary>
    public class ProductVariantsChildrenPipe<T, V> : IPipe<IEntryIndexingCommand<T>>
        where T : ProductContent
        where V : VariationContent
    {
        private readonly IContentLoader _contentLoader;
        private readonly IOutputFieldValueMapperFactory _mapperFactory;
        private readonly IUrlResolver _urlResolver;
        private List<PropertyInfo> _decoratedProperties;
        public int Order => 250;
        public string Name => "Variant as child of Product";

        /// <summary>
        /// Public properties of V carrying IncludeInLorlatixAttribute directly (inherit is false).
        /// They are collected by reflection on first read and kept for this instance's lifetime.
        /// </summary>
        private List<PropertyInfo> DecoratedProperties
        {
            get
            {
                if (_decoratedProperties == null)
                {
                    var type = typeof(V);
                    _decoratedProperties = type.GetProperties().Where(prop =>
                        prop.IsDefined(typeof(IncludeInLorlatixAttribute), false)).ToList();
                }

                return _decoratedProperties;
            }
        }

        public ProductVariantsChildrenPipe(IContentLoader contentLoader,
            IOutputFieldValueMapperFactory mapperFactory, IUrlResolver urlResolver)
        {
            _contentLoader = contentLoader;
            _mapperFactory = mapperFactory;
            _urlResolver = urlResolver;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            // If V has no decorated property, the pipe returns at once and no child record is
            // added, not even the one holding name, code and URL.
            if (DecoratedProperties.Count == 0)
                return;

            foreach (var contentToIndex in command.Entries)
            {
                var product = contentToIndex.InputEntry;
                var productItem = contentToIndex.OutputEntry;

                foreach (var variant in product.GetVariants())
                {
                    // Variations that do not load as V in the context language, for example
                    // another variation type, are skipped without error.
                    if(_contentLoader.TryGet(variant, command.Context.Language, out V variantContent))
                    {
                        var childAttribute = ProcessGeneralVariantProperties(variantContent, command.Context);
                        childAttribute = ProcessDecoratedVariantProperties(variantContent, DecoratedProperties, childAttribute);

                        productItem.ChildAttributes.Add(childAttribute);
                    }
                }
            }
        }

        private LorlatixChildAttribute ProcessGeneralVariantProperties(V variant, IIndexingContext context)
        {
            // Every value sits in a one-element list, and the URL is resolved using the context
            // language's name.
            var childAttribute = new LorlatixChildAttribute
            {
                Attributes = new Dictionary<string, object>
                {
                    { "Child_DisplayName", new List<string>() { variant.DisplayName } },
                    { "Child_Code", new List<string>() { variant.Code } },
                    { "Child_Url", new List<string>() { _urlResolver.GetUrl(variant.ContentLink, context.Language.Name) } }
                }
            };

            return childAttribute;
        }

        private LorlatixChildAttribute ProcessDecoratedVariantProperties(V variant, List<PropertyInfo> properties,
            LorlatixChildAttribute childAttribute)
        {
            foreach (var propertyInfo in properties)
            {
                var propertyName = propertyInfo.Name;
                var mappedValues = _mapperFactory.GetMapper(propertyInfo).Map(variant, propertyInfo);

                // Assigned through the indexer, so a decorated property named DisplayName, say,
                // overwrites the general Child_DisplayName value. A property named Size ends up
                // under Child_Size.
                childAttribute.Attributes[GetChildAttributeKey(propertyName)] = mappedValues;
            }

            return childAttribute;
        }

        private string GetChildAttributeKey(string propertyName)
        {
            return $"Child_{propertyName}";
        }
    }
}
