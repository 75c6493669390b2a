/*
 * Converts objects to and from XML strings with XmlSerializer, and offers checks that report
 * whether either direction would work. Each call builds a new serializer for the given type and
 * works through an in-memory stream; incoming strings are encoded as UTF-8 bytes. The generic
 * overloads use the static type T. The Type overloads let the caller pick the type at run time,
 * for example item.GetType().
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Shared.Utils
{
    public static class SerializeHelper
    {
        private static readonly Encoding _encoding = new UTF8Encoding();

        public static string Serialize<T>(T item)
            where T : class
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stream, item);
                // Rewinds so the reader starts at the XML the serializer has just written.
                stream.Position = 0;

                // StreamReader decodes the written bytes back into a string.
                using (TextReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }

        }
        public static string Serialize(object item, Type t)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new XmlSerializer(t);
                serializer.Serialize(stream, item);
                stream.Position = 0;

                using (TextReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }

        }

        public static Boolean CanSerialize<T>(T item)
            where T : class
        {
            // Serialises into a throwaway stream and returns true only if that completes. Any
            // exception during serialisation becomes false. The serializer is built outside the
            // try, though, so a type XmlSerializer cannot handle throws instead of returning
            // false.
            using (var stream = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(T));
                try
                {
                    serializer.Serialize(stream, item);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static Boolean CanSerialize(object item, Type t)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new XmlSerializer(t);
                try
                {
                    serializer.Serialize(stream, item);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static T Deserialize<T>(string str)
            where T : class
        {
            // A null string throws before any parsing; malformed XML, or a root that does not
            // match T, makes Deserialize throw InvalidOperationException.
            using (var stream = new MemoryStream(_encoding.GetBytes(str)))
            {

                stream.Position = 0;
                var serializer = new XmlSerializer(typeof(T));

                return (T)serializer.Deserialize(stream);
            }
        }
        public static object Deserialize(string str, Type t)
        {
            using (var stream = new MemoryStream(_encoding.GetBytes(str)))
            {

                stream.Position = 0;
                var serializer = new XmlSerializer(t);

                return serializer.Deserialize(stream);
            }
        }

        public static Boolean CanDeserialize<T>(string str)
            where T : class
        {
            using (var stream = new MemoryStream(_encoding.GetBytes(str)))
            {

                stream.Position = 0;

                // Checks only whether the document's root element is the one the serializer
                // expects; the rest is not read, so Deserialize can still fail on invalid content.
                using (var xmlreader = XmlReader.Create(stream))
                {

                    var serializer = new XmlSerializer(typeof(T));

                    return serializer.CanDeserialize(xmlreader);
                }
            }
        }

        public static Boolean CanDeserialize(string str, Type t)
        {
            using (var stream = new MemoryStream(_encoding.GetBytes(str)))
            {

                stream.Position = 0;

                using (var xmlreader = XmlReader.Create(stream))
                {

                    var serializer = new XmlSerializer(t);

                    return serializer.CanDeserialize(xmlreader);
                }
            }
        }
    }
}
