/*
 * Adds mapped values of marked page properties to each transformed item. The property list is
 * found by reflection on first use and cached on the instance, so later Execute calls reuse it.
 * Each value comes from a mapper that the injected factory picks for that property.
 */
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;
using Dalnonix.Lorlatix.Connector.Utils;

namespace Dalnonix.Lorlatix.Connector.Pipes.Page
{
    /// <summary>
    /// Copies every public property of T marked with IncludeInLorlatixAttribute into the item's
    /// Attributes, keyed by property name; runs after the transformer (order 300 vs 200), which
    /// creates the output entries.
    /// </summary>
    public class PagesDecoratedPropertiesPipe<T> : IPipe<IPageIndexingCommand<T>> where T : global::EPiServer.Core.PageData
    {
        private readonly IOutputFieldValueMapperFactory _mapperFactory;

        /// <summary>
        /// Null until the first read of DecoratedProperties fills it.
        /// </summary>
        private List<System.Reflection.PropertyInfo> _decoratedProperties;

        public int Order => 300;

        public string Name => "Decorated Properties (Pages)";

        private List<System.Reflection.PropertyInfo> DecoratedProperties
        {
            get
            {
                if (_decoratedProperties == null)
                {
                    var type = typeof(T);
                    // GetProperties() with no flags returns public properties, inherited ones
                    // included.
                    _decoratedProperties = type.GetProperties()
                        .Where(prop => prop.IsDefined(typeof(IncludeInLorlatixAttribute), false))
                        .ToList();
                }

                return _decoratedProperties;
            }
        }

        public PagesDecoratedPropertiesPipe(IOutputFieldValueMapperFactory mapperFactory)
        {
            _mapperFactory = mapperFactory;
        }

        public void Execute(IPageIndexingCommand<T> command)
        {
            // With no marked properties there is nothing to map, so the entries are left as they
            // are.
            if (DecoratedProperties.Count == 0)
            {
                return;
            }

            foreach (var entry in command.Entries)
            {
                var inputEntry = entry.InputEntry;
                // OutputEntry is non-null here because the transformer pipe removes entries whose
                // output is null.
                var outputEntry = entry.OutputEntry;

                foreach (var property in DecoratedProperties)
                {
                    var key = property.Name;
                    var mapper = _mapperFactory.GetMapper(property);

                    // Assigning through the indexer replaces any value already stored under that
                    // property name.
                    outputEntry.Attributes[key] = mapper.Map(inputEntry, property);
                }
            }
        }
    }
}
