/*
 * Picks the value mapper that converts a given content property.
 */
using System.Reflection;

namespace Dalnonix.Lorlatix.Connector.Utils
{
    public interface IOutputFieldValueMapperFactory
    {
        IOutputFieldValueMapper GetMapper(PropertyInfo property);
    }
}
