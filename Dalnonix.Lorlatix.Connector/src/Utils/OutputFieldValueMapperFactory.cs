using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dalnonix.Lorlatix.Connector.Utils
{
    /// <summary>
    /// Picks, from every registered mapper, the host-type mapper that can map the property, else
    /// the plain one.
    /// </summary>
    public class OutputFieldValueMapperFactory : IOutputFieldValueMapperFactory
    {
        private readonly List<IOutputFieldValueMapper> _mappers;

        public OutputFieldValueMapperFactory(IEnumerable<IOutputFieldValueMapper> mappers)
        {
            _mappers = mappers.ToList();
        }

        public IOutputFieldValueMapper GetMapper(PropertyInfo property)
        {
            return _mappers.FirstOrDefault(x => !(x is OutputFieldValueMapper) && x.CanMap(property))
                   ?? _mappers.OfType<OutputFieldValueMapper>().First();
        }
    }
}
