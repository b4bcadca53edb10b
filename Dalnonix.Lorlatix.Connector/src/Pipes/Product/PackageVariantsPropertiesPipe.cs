/*
 * Rolls the decorated properties of every package entry that loads as variant type V up into the
 * package's own output attributes. Within each package, variants are merged in turn, and then
 * every decorated key is deduplicated once after all its variants are merged. Keys are the bare
 * property names, so they share one namespace with any attribute the output item already holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Logging;
using Dalnonix.Lorlatix.Client.Models;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Product.Commands;
using Dalnonix.Lorlatix.Connector.Utils;


namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    public class PackageVariantsPropertiesPipe<T, V> : IPipe<IEntryIndexingCommand<T>>
        where T : PackageContent
        where V : VariationContent
    {
        private readonly IContentLoader _contentLoader;
        private readonly IOutputFieldValueMapperFactory _mapperFactory;
        private List<PropertyInfo> _decoratedProperties;
        public int Order => 250;
        public string Name => "Variant Properties (from Package)";

        /// <summary>
        /// Found once by reflection: the public properties of V that carry
        /// IncludeInLorlatixAttribute directly, cached per pipe instance.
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

        public PackageVariantsPropertiesPipe(IContentLoader contentLoader, IOutputFieldValueMapperFactory mapperFactory)
        {
            _contentLoader = contentLoader;
            _mapperFactory = mapperFactory;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            // No decorated properties means nothing to roll up, so the entries are left untouched.
            if (DecoratedProperties.Count == 0)
                return;

            foreach (var contentToIndex in command.Entries)
            {
                var package = contentToIndex.InputEntry;
                var productItem = contentToIndex.OutputEntry;

                foreach (var entry in package.GetEntries())
                {
                    if(_contentLoader.TryGet(entry, command.Context.Language, out V variant))
                    {
                        ProcessVariant(variant, DecoratedProperties, productItem);
                    }
                }
                // Runs after all variants of this package, so each merged list is reduced once.
                RemoveDuplicatedRolledUpValues(DecoratedProperties, productItem);
            }
        }

        private void ProcessVariant(V variant, List<PropertyInfo> properties, LorlatixProductItem productItem)
        {
            foreach (var propertyInfo in properties)
            {
                var propertyName = propertyInfo.Name;
                var mapper = _mapperFactory.GetMapper(propertyInfo);
                // A missing key takes this variant's mapped value as is; later variants, and any
                // value already present before this pipe ran, go through the append path below.
                if (!productItem.Attributes.ContainsKey(propertyName))
                {
                    productItem.Attributes[propertyName] = mapper.Map(variant, propertyInfo);
                    continue;
                }

                // Appending only happens when the stored value is a List<object>; for any other
                // type, this variant's values for the key are dropped. Example: variant A maps
                // Color to [Red] and variant B to [Red, Blue], giving [Red, Red, Blue] before
                // deduplication.
                var foundValues = productItem.Attributes[propertyName] as List<object>;
                if (foundValues != null)
                {
                    var mappedValues = mapper.Map(variant, propertyInfo);
                    foundValues.AddRange(mappedValues);
                }
            }
        }

        private void RemoveDuplicatedRolledUpValues(List<PropertyInfo> properties, LorlatixProductItem productItem)
        {
            foreach (var propertyInfo in properties)
            {
                var propertyName = propertyInfo.Name;
                if (productItem.Attributes.ContainsKey(propertyName))
                {
                    var foundValues = productItem.Attributes[propertyName] as List<object>;
                    if (foundValues != null)
                    {
                        // Distinct compares values with their Equals, turning [Red, Red, Blue]
                        // into [Red, Blue], and the stored list is replaced by a new one.
                        productItem.Attributes[propertyName] = foundValues.Distinct().ToList();
                    }
                }
            }
        }
    }
}
