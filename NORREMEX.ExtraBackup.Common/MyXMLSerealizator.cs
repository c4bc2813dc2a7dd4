namespace NORREMEX.ExtraBackup.Common
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using System.Xml;
    using System.Threading;

    /// <summary>
    /// Serializes and DeSerializes own objects to XML format. Thread safe.
    /// </summary>
    /// <typeparam name="T">Object which name we want to serialize</typeparam>
    public static class MyXMLSerealizator<T>
    {
        /// <summary>
        /// Serializes any object ot string
        /// </summary>
        /// <param name="obj">XML-serializeblae object to serialize</param>
        /// <returns>serialized object</returns>
        public static string Serialize(T obj)
        {
            // One serializer instance per type T is shared by all threads, so each call holds its
            // lock.
            lock (Serializer)
            {
                using (var writer = new StringWriter())
                {
                    Serializer.Serialize(writer, obj);
                    return writer.ToString();
                }
            }
        }

        /// <summary>
        /// Deserialize string of any object
        /// </summary>
        /// <param name="xmlString">string with xml </param>
        /// <returns>deserialized object</returns>
        public static T DeSerialize(string xmlString)
        {
            lock (Serializer)
            {
                using (var reader = new StringReader(xmlString))
                {
                    // DTDs are ignored and no resolver is set, so the input cannot pull in
                    // external entities or files.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    using (var xmlReader = XmlReader.Create(reader, settings))
                    {
                        // The cast always matches because the serializer was built for typeof(T);
                        // malformed XML throws InvalidOperationException.
                        return (T)Serializer.Deserialize(xmlReader);
                    }
                }
            }
        }

        /// <summary>
        /// Created once per closed generic type, since building an XmlSerializer is expensive.
        /// </summary>
        private static XmlSerializer Serializer = new XmlSerializer(typeof(T));
    }
}
