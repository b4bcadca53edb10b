using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dalnonix.Lorlatix.Connector.Utils
{
    /// <summary>
    /// Maps plain values: null gives an empty list, a string or a scalar one value, and a collection
    /// its items.
    /// </summary>
    public class OutputFieldValueMapper : IOutputFieldValueMapper
    {
        public bool CanMap(PropertyInfo property)
        {
            return true;
        }

        public List<object> Map(object content, PropertyInfo property)
        {
            var value = property.GetValue(content);
            switch (value)
            {
                case null:
                    return new List<object>();
                case string _:
                    return new List<object> { value };
                case IEnumerable values:
                    return values.Cast<object>().ToList();
                default:
                    return new List<object> { value };
            }
        }
    }
}
