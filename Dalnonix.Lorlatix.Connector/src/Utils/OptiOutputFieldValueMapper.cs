/*
 * Converts properties holding a ContentReference, or any enumerable of them, into lists of their
 * string forms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Core;

namespace Dalnonix.Lorlatix.Connector.Utils
{
    /// <summary>
    /// Maps the host's property types: a content reference, or a list of them, becomes its text.
    /// </summary>
    public class OptiOutputFieldValueMapper : IOutputFieldValueMapper
    {
        public bool CanMap(PropertyInfo property)
        {
            // True for ContentReference and its subclasses, and for any type assignable to
            // IEnumerable<ContentReference>, such as List<ContentReference>.
            return typeof(ContentReference).IsAssignableFrom(property.PropertyType)
                   || typeof(IEnumerable<ContentReference>).IsAssignableFrom(property.PropertyType);
        }

        public List<object> Map(object content, PropertyInfo property)
        {
            switch (property.GetValue(content))
            {
                case ContentReference contentLink:
                    return new List<object> { contentLink.ToString() };
                case IEnumerable<ContentReference> contentLinks:
                    return contentLinks.Select(x => (object)x.ToString()).ToList();
                default:
                    // A null property value lands here and gives an empty list, not null.
                    return new List<object>();
            }
        }
    }
}
