/*
 * Marker attribute with no data, allowed only on properties.
 */
using System;

namespace Dalnonix.Lorlatix.Connector.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IncludeInLorlatixAttribute : Attribute
    {
        public IncludeInLorlatixAttribute()
        {
        }
    }
}
