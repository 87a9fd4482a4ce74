using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mivenor.Common.Reflection
{
    /// <summary>
    /// Writes properties by name, keeping the property looked up for each type and name.
    /// </summary>
    public class DynamicAccessorCache
    {
        readonly Dictionary<KeyValuePair<Type, string>, PropertyInfo> _properties = new Dictionary<KeyValuePair<Type, string>, PropertyInfo>();

        /// <summary>
        /// Sets the named property, converting the value to the property's type when it is not already of that type.
        /// </summary>
        public void Write(object instance, string propertyName, object value)
        {
            var key = new KeyValuePair<Type, string>(instance.GetType(), propertyName);
            PropertyInfo property;
            if (!_properties.TryGetValue(key, out property))
                _properties[key] = property = Reflector.GetPropertyInfo(key.Key, propertyName, true);
            property.SetValue(instance, property.PropertyType.IsInstanceOfType(value) ? value : TypeCaster.ConvertValue(value, property.PropertyType), null);
        }
    }
}
