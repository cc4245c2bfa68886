using System;

namespace Draroro.XML
{
    /// <summary>
    /// Base class to extend to include serialization functionality
    /// </summary>
    public abstract class SerializableObject
    {
        /// <summary>
        /// Object to ToString
        /// </summary>
        /// <param name="objectInstance">Object instance</param>
        /// <returns></returns>
        protected string XmlSerializeToString(object objectInstance)
        {
            return Serialisation.XmlSerializeToString(objectInstance);
        }
        
        /// <summary>
        /// Object from string
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="objectData">Object as string</param>
        /// <returns></returns>
        protected T XmlDeserializeFromString<T>(string objectData)
        {
            return Serialisation.XmlDeserializeFromString<T>(objectData);
        }
    }
}
