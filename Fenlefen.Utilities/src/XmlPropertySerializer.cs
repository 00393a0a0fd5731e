using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Fenlefen.Utilities
{
    public class XmlPropertySerializer
    {
        private Type type;

        public XmlPropertySerializer(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Expects a root named after the type's short name, with one child per marked property.
        /// Every marked property must be present and writable, and its type must convert from a
        /// string; otherwise this throws. Settings ignore DTDs and disable external resolution.
        /// CloseInput closes the stream.
        /// </summary>
        public void Deserialize(Stream stream, object o)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.CloseInput = true;
            XPathDocument xPathDocument;
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                xPathDocument = new XPathDocument(reader);
            }
            XPathNavigator nav = xPathDocument.CreateNavigator();

            // Check root element
            XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("/" + this.type.Name);
            if (!iterator.MoveNext())
            {
                throw new InvalidDataException("XML root is incorrect.");
            }

            foreach (PropertyInfo info in this.type.GetProperties())
            {
                if (info.GetCustomAttributes(typeof(SerializablePropertyAttribute), false).Length > 0)
                {
                    if (!info.CanWrite)
                    {
                        throw new InvalidOperationException("Cannot write to property " + info.Name);
                    }

                    // Only the first matching element is used if there are several.
                    iterator = (XPathNodeIterator)nav.Evaluate("/" + this.type.Name + "/" + info.Name);
                    if (!iterator.MoveNext())
                    {
                        throw new InvalidDataException(info.Name + " is not defined in the XML document.");
                    }

                    Type t = info.PropertyType;
                    System.ComponentModel.TypeConverter c = System.ComponentModel.TypeDescriptor.GetConverter(t);
                    if (c.CanConvertFrom(typeof(string)))
                    {
                        info.SetValue(o, c.ConvertFromString(iterator.Current.Value), null);
                    }
                    else
                    {
                        throw new NotSupportedException("Cannot parse properties of type " + t.Name + " from XML.");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the marked properties as strings using ToString, so a null value throws. The
        /// matching Deserialize relies on the type converter to parse the same text back. Close
        /// also closes the stream.
        /// </summary>
        public void Serialize(Stream stream, object o)
        {
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';

            writer.WriteStartDocument();
            {
                writer.WriteStartElement(this.type.Name);
                {
                    foreach (PropertyInfo info in this.type.GetProperties())
                    {
                        if (info.GetCustomAttributes(typeof(SerializablePropertyAttribute), false).Length > 0)
                        {
                            writer.WriteElementString(info.Name, info.GetValue(o, null).ToString());
                        }
                    }
                }
                writer.WriteEndDocument();
            }
            writer.Close();
        }
    }
}
