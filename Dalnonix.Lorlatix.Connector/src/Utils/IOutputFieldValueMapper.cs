using System.Collections.Generic;
using System.Reflection;

namespace Dalnonix.Lorlatix.Connector.Utils
{
    /// <summary>
    /// Turns the value of a content property into the list of values sent to the index.
    /// </summary>
    public interface IOutputFieldValueMapper
    {
        bool CanMap(PropertyInfo property);

        /// <summary>
        /// Always a List of object, so the roll-up pipes can append the values of other variants.
        /// </summary>
        List<object> Map(object content, PropertyInfo property);
    }
}
