/*
 * For each entry in the command, writes the value of every property of T that carries
 * IncludeInLorlatixAttribute into the output item's Attributes, converted by whichever mapper the
 * factory picks for that property. The list of marked properties is found by reflection once per
 * pipe instance and then reused for every entry of every command.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;
using Dalnonix.Lorlatix.Connector.Utils;

namespace Dalnonix.Lorlatix.Connector.Pipes.Product
{
    /// <summary>
    /// Copies every public property of T marked with IncludeInLorlatixAttribute into the item's
    /// Attributes, keyed by property name; runs after the transformer, which creates the output
    /// entries.
    /// </summary>
    public class EntriesDecoratedPropertiesPipe<T> : IPipe<IEntryIndexingCommand<T>> where T : EntryContentBase
    {
        private readonly IOutputFieldValueMapperFactory _mapperFactory;

        private List<System.Reflection.PropertyInfo> _decoratedProperties;

        public int Order => 300;

        public string Name => "Decorated Properties (Entries)";

        /// <summary>
        /// Built on first access and kept for the pipe's lifetime. The attribute must be declared
        /// on the property itself (inherit is false). A public property without the attribute is
        /// never copied.
        /// </summary>
        private List<System.Reflection.PropertyInfo> DecoratedProperties =>
            _decoratedProperties ?? (_decoratedProperties = typeof(T).GetProperties()
                .Where(prop => prop.IsDefined(typeof(IncludeInLorlatixAttribute), false))
                .ToList());

        public EntriesDecoratedPropertiesPipe(IOutputFieldValueMapperFactory mapperFactory)
        {
            _mapperFactory = mapperFactory;
        }

        public void Execute(IEntryIndexingCommand<T> command)
        {
            foreach (var entry in command.Entries)
            {
                foreach (var property in DecoratedProperties)
                {
                    // The key is the property name, and the mapper is picked per property for each
                    // entry. Example: a Variant with Color "red" ends with Attributes["Color"]
                    // holding a one-item list containing "red".
                    entry.OutputEntry.Attributes[property.Name] = _mapperFactory.GetMapper(property).Map(entry.InputEntry, property);
                }
            }
        }
    }
}
