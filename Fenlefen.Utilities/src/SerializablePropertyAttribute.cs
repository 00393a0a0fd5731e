using System;

namespace Fenlefen.Utilities
{
    /// <summary>
    /// Marks properties that XmlPropertySerializer reads and writes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializablePropertyAttribute : Attribute
    {
        public SerializablePropertyAttribute()
        {

        }
    }
}
