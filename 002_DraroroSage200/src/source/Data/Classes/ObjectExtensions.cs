using System.Linq;
using System.Reflection;

namespace Draroro.Sage200
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The value of the object's named property, or null when it has none
        /// </summary>
        public static object GetPropertyValue(this object Target, string PropertyName)
        {
            PropertyInfo Property = Target?.GetType().GetProperties().FirstOrDefault(p => p.Name == PropertyName && p.GetIndexParameters().Length == 0);
            return Property == null ? null : Property.GetValue(Target, null);
        }
    }
}
