/*
 * Converts objects to and from XML text, always getting the XmlSerializer from XmlSerializerCache
 * by the target type plus a known-types array. Message.Text is treated as XML: GetElementName
 * reports its root element name and GetMessage deserializes it into T. Every entry point turns a
 * null known-types array into an empty one before the cache lookup.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Ixledex.CashRegister.Interfaces
{
    public class MessageTransformer
    {
        public static string GetElementName(Message message)
        {
            return GetRootElementName(message.Text);
        }

        public static T GetMessage<T>(Message message) where T: class, new()
        {
            return FromXml<T>(message.Text);
        }

        public static string ToXml(object obj, Type[] knownTypes = null)
        {
            if (knownTypes == null)
                knownTypes = new Type[0];
            XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            xmlns.Add(string.Empty, XmlQualifiedName.Empty.Name);
            // The output has no XML declaration, and because NewLineChars is empty the indented
            // output contains no line breaks.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                OmitXmlDeclaration = true,
                NewLineOnAttributes = false,
                NewLineHandling = NewLineHandling.None,
                NewLineChars = String.Empty
            };
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    XmlSerializerCache.GetSerializer(obj.GetType(), knownTypes).Serialize(xmlWriter, obj, xmlns);
                    return textWriter.ToString();
                }
            }
        }

        public static T FromXml<T>(string data)
        {
            return FromXml<T>(data, null);
        }

        public static T FromXml<T>(string data, Type[] knownTypes)
        {
            if (knownTypes == null)
                knownTypes = new Type[0];
            using (StringReader reader = new StringReader(data))
            {
                return (T)XmlSerializerCache.GetSerializer(typeof(T), knownTypes).Deserialize(reader);
            }
        }

        public static object FromXml(string data, Type objectType, Type[] knownTypes = null)
        {
            if (knownTypes == null)
                knownTypes = new Type[0];
            using (StringReader reader = new StringReader(data))
            {
                return XmlSerializerCache.GetSerializer(objectType, knownTypes).Deserialize(reader);
            }
        }

        public static string GetRootElementName(string xml)
        {
            using (StringReader strreader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(strreader))
                {
                    // MoveToContent skips a declaration, comments, whitespace and processing
                    // instructions, and the loop body returns on its first pass, so it acts as an
                    // if. For "<?xml version="1.0"?><status/>" it returns "status"; if the first
                    // content node is not an element, the method returns empty.
                    while (xmlReader.MoveToContent() == XmlNodeType.Element)
                    {
                        return xmlReader.Name.Trim();
                    }
                }
            }
            return string.Empty;
        }
    }

}
