using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Draroro;

namespace Draroro.XML
{
    /// <summary>
    /// Class used for working with serialisation
    /// </summary>
    public class Serialisation
    {
        /// <summary>
        /// The XmlSerializer constructor taking an XmlRootAttribute builds a new dynamic assembly
        /// on every call, and that assembly is never unloaded. The key covers every root field that
        /// changes the serializer, so each distinct root reuses one instance.
        /// </summary>
        private static readonly Dictionary<Tuple<Type, string, string, string, bool>, XmlSerializer> _rootSerializers =
            new Dictionary<Tuple<Type, string, string, string, bool>, XmlSerializer>();

        /// <summary>
        /// Converts an object instance to string based on the object's
        /// XML Serialization attributes.
        /// </summary>
        /// <param name="objectInstance">Object instance</param>
        /// <returns></returns>
        public static string XmlSerializeToString(object objectInstance)
        {
            string outXml = null;

            var settings = new XmlWriterSettings()
            {
                CloseOutput = false, // no need 
                Encoding = Encoding.UTF8, // or UTF8,Unicode etc
                OmitXmlDeclaration = false,
                Indent = true,
            };

            using (var ms = new MemoryStream())
            {
                using (var xw = XmlWriter.Create(ms, settings))
                {
                    var xs = new XmlSerializer(objectInstance.GetType());
                    xs.Serialize(xw, objectInstance);
                    // if you used  for example UTF8 encoding above, use same to get the  string
                    ms.Position = 0;
                    outXml = new StreamReader(ms).ReadToEnd();
                }
            }

            return outXml;
        }

        /// <summary>
        /// Converts an object instance to string based on the object's
        /// XML Serialization attributes.
        /// </summary>
        /// <param name="objectInstance">    Object instance</param>
        /// <param name="settings">Resulting XMLSettings</param>
        /// <param name="RemoveNamespaces">Remove all namespaces from the resulting xml</param>
        /// <returns></returns>
        public static string XmlSerializeToString(object objectInstance, XmlWriterSettings settings, bool RemoveNamespaces)
        {
            return XmlSerializeToString(objectInstance, settings, null, RemoveNamespaces);
        }

        /// <summary>
        /// Converts an object instance to string based on the object's
        /// XML Serialization attributes.
        /// </summary>
        /// <param name="objectInstance">    Object instance</param>
        /// <param name="settings">Resulting XMLSettings</param>
        /// <returns></returns>
        public static string XmlSerializeToString(object objectInstance, XmlWriterSettings settings)
        {
            return XmlSerializeToString(objectInstance, settings, null, false);
        }
        /// <summary>
        /// Converts an object instance to string based on the object's
        /// XML Serialization attributes.
        /// </summary>
        /// <param name="objectInstance">Object instance</param>
        /// <param name="settings">Resulting XMLSettings</param>
        /// <param name="docType">Resulting XMLDocType</param>
        /// <returns></returns>
        public static string XmlSerializeToString(object objectInstance, XmlWriterSettings settings, 
                                                    SerializationDocType docType)
        {
            return XmlSerializeToString(objectInstance, settings, docType, false);
        }

        /// <summary>
        /// Converts an object instance to string based on the object's
        /// XML Serialization attributes.
        /// </summary>
        /// <param name="objectInstance">    Object instance</param>
        /// <param name="settings">Resulting XMLSettings</param>
        /// <param name="docType">Resulting XMLDocType</param>
        /// <param name="RemoveNamespaces">Remove all namespaces from the resulting xml</param>
        /// <returns></returns>
        public static string XmlSerializeToString(object objectInstance, XmlWriterSettings settings, 
                                                    SerializationDocType docType, bool RemoveNamespaces)
        {
            string outXml = null;
            using (var ms = new MemoryStream())
            {
                using (var xw = XmlWriter.Create(ms, settings))
                {
                    // The DOCTYPE has to come before the root element, so it is written before
                    // Serialize.
                    if (docType != null)
                    {
                        xw.WriteDocType(docType.name, docType.pubid, docType.sysid, docType.subset);
                    }
                    
                    var xs = new XmlSerializer(objectInstance.GetType());
                    if (!RemoveNamespaces)
                    {
                        xs.Serialize(xw, objectInstance);
                    }
                    else
                    {
                        // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                        // adding its default xsi and xsd declarations to the root.
                        var ns = new XmlSerializerNamespaces();
                        ns.Add(string.Empty,string.Empty);
                        xs.Serialize(xw, objectInstance, ns);
                    }
                    
                    ms.Position = 0;
                    outXml = new StreamReader(ms).ReadToEnd();
                }
            }

            return outXml;
        }

        /// <summary>
        /// Converts an object instance to string based on the object's
        /// XML Serialization attributes.
        /// </summary>
        /// <param name="objectInstance">    Object instance</param>
        /// <param name="settings">Resulting XMLSettings</param>
        /// <param name="docType">Resulting XMLDocType</param>
        /// <param name="nameSpaces">Custom XML namespace</param>
        /// <returns></returns>
        public static string XmlSerializeToString(object objectInstance, XmlWriterSettings settings,
                                                    SerializationDocType docType, XmlSerializerNamespaces nameSpaces)
        {
            string outXml = null;
            using (var ms = new MemoryStream())
            {
                using (var xw = XmlWriter.Create(ms, settings))
                {
                    if (docType != null)
                    {
                        xw.WriteDocType(docType.name, docType.pubid, docType.sysid, docType.subset);
                    }

                    var xs = new XmlSerializer(objectInstance.GetType());
                    xs.Serialize(xw, objectInstance, nameSpaces);

                    ms.Position = 0;
                    outXml = new StreamReader(ms).ReadToEnd();
                }
            }

            return outXml;
        }


        /// <summary>
        /// Reads an object instance from an XML string
        /// </summary>
        /// <param name="objectData">XML as string to convert</param>
        /// <param name="objectType">Type of the object</param>
        /// <returns></returns>
        private static object XmlDeserializeFromString(string objectData, Type objectType)
        {
            return XmlDeserializeFromString(objectData, objectType, null);
        }

        /// <summary>
        /// Reads an object instance from an XML string
        /// </summary>
        /// <param name="objectData">string to convert</param>
        /// <returns></returns>
        public static T XmlDeserializeFromString<T>(string objectData)
        {
            return (T)XmlDeserializeFromString(objectData, typeof(T));
        }

        /// <summary>
        /// Reads an object instance from an XML string
        /// </summary>
        /// <param name="objectData">string to convert</param>
        /// <param name="Root">XmlRootAttribute for parsing</param>
        /// <returns></returns>
        public static T XmlDeserializeFromString<T>(string objectData, XmlRootAttribute Root)
        {
            return (T)XmlDeserializeFromString(objectData, typeof(T), Root);
        }

        /// <summary>
        /// Reads an object instance from an XML string
        /// </summary>
        /// <param name="objectData">XML as string to convert</param>
        /// <param name="objectType">Type of the object</param>
        /// <param name="root">Container for the information required to serialize an object or its members to, or deserialize an XML stream to, an object or its members.</param>
        /// <returns></returns>
        private static object XmlDeserializeFromString(string objectData, Type objectType, XmlRootAttribute root)
        {
            object result;
            // An empty string yields null instead of a parse error. A null string throws when
            // Length is read.
            if (objectData.Length > 0)
            {
                XmlSerializer serializer;
                if (root == null)
                {
                    serializer = new XmlSerializer(objectType);
                }
                else
                {
                    var key = Tuple.Create(objectType, root.ElementName, root.Namespace, root.DataType, root.IsNullable);
                    // Dictionary is not thread-safe, so the lookup and the insert happen together
                    // under the lock.
                    lock (_rootSerializers)
                    {
                        if (!_rootSerializers.TryGetValue(key, out serializer))
                            _rootSerializers[key] = serializer = new XmlSerializer(objectType, root);
                    }
                }

                using (TextReader reader = new StringReader(objectData))
                {
                    result = serializer.Deserialize(reader);
                }
            }
            else
            {
                result = null;
            }

            return result;
        }
    }

    /// <summary>
    /// (De)Serialization helpers
    /// </summary>
    public static class SerializationIgnoreOverrideCreator<T>
    {
        /// <summary>
        /// The set comparer compares contents, so the same types in any order or with duplicates
        /// map to one entry.
        /// </summary>
        static Dictionary<HashSet<Type>, XmlSerializer> _overrideSerializerByType =
            new Dictionary<HashSet<Type>, XmlSerializer>(HashSet<Type>.CreateSetComparer());

        static Dictionary<HashSet<Type>, XmlSerializer> _includeOnlySerializers =
            new Dictionary<HashSet<Type>, XmlSerializer>(HashSet<Type>.CreateSetComparer());

        /// <summary>
        /// Creates an XmlSerializer that properly skips the <paramref name="typesWithPropertiesToIgnore"/>
        /// and also creates a global Root element with a default namespace.
        /// </summary>
        public static XmlSerializer CreateOverrideSerializer(IEnumerable<Type> typesWithPropertiesToIgnore, IEnumerable<Type> typesToInclude)
        {
            var typesListWithUniquesOnly = new HashSet<Type>(typesWithPropertiesToIgnore); // hashset removes duplicates

            // With no types to ignore, a plain serializer is built and cached by the set of
            // included types. Unlike the override path, it uses no custom root element or default
            // namespace.
            if (typesListWithUniquesOnly.Count == 0)
            {
                var includeArray = typesToInclude.ToArray();
                var includeKey = new HashSet<Type>(includeArray);
                lock (_includeOnlySerializers)
                {
                    XmlSerializer includeSerializer;
                    if (!_includeOnlySerializers.TryGetValue(includeKey, out includeSerializer))
                        _includeOnlySerializers[includeKey] = includeSerializer = new XmlSerializer(typeof(T), includeArray);
                    return includeSerializer;
                }
            }

            lock (_overrideSerializerByType)
            {
                XmlSerializer overrideSerializer;

                // A hit returns the serializer an earlier call built for the same set of ignored
                // types.
                if (_overrideSerializerByType.TryGetValue(typesListWithUniquesOnly, out overrideSerializer))
                    return overrideSerializer;

                var xmlAttributeOverrides = new XmlAttributeOverrides();

                // Each listed type, together with its chain of base types, has its declared public
                // properties marked as ignored.
                foreach (var type in typesListWithUniquesOnly)
                    ApplyOverridesToTypeAndBase(type, xmlAttributeOverrides);

                // The root element name and default namespace come from resources. Extra included
                // types let derived instances serialize.
                _overrideSerializerByType[typesListWithUniquesOnly] = overrideSerializer =
                    new XmlSerializer(typeof(T), xmlAttributeOverrides, typesToInclude.ToArray(),
                        new XmlRootAttribute(ResourceStrings.GetString(35891)), ResourceStrings.GetString(35885));

                return overrideSerializer;
            }
        }

        static void ApplyOverridesToTypeAndBase(Type typeToOverride, XmlAttributeOverrides theXmlOverrides)
        {
            // Stops the recursion at object, or at null for interfaces, and skips primitives and
            // string, which have no properties to hide.
            if (typeToOverride == null || typeToOverride == typeof(object) || typeToOverride.IsPrimitive || typeToOverride == typeof(string))
                return;

            // One XmlIgnore instance is shared by every override added by this call.
            var attributesThatIgnoresProperties = new XmlAttributes { XmlIgnore = true };

            // Only care about explicitly declared types
            foreach (var propertyInfo in typeToOverride.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (theXmlOverrides[typeToOverride, propertyInfo.Name] == null)
                    theXmlOverrides.Add(typeToOverride, propertyInfo.Name, attributesThatIgnoresProperties);

            var baseType = typeToOverride.BaseType;

            if (baseType != typeToOverride)
                ApplyOverridesToTypeAndBase(baseType, theXmlOverrides);
        }
    }
}
