/*
 * Provides static XML serialization for a type T through XmlSerializer: writing to a string,
 * TextWriter, XmlWriter or file, and reading back from the same kinds of sources.
 * ParseXml(string), LoadXml and SaveXml catch failures, with the first two returning default(T).
 * The other overloads let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace FileCopier.Data
{
    public class DataSerializer<T>
    {
        /// <summary>
        /// Maps the empty prefix to the empty namespace so that the serialized root carries no xsi
        /// and xsd namespace declarations.
        /// </summary>
        protected static XmlSerializerNamespaces NS
        {
            get
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                return ns;
            }
        }
        protected static XmlSerializer XmlSerializer
        {
            get { return new XmlSerializer(typeof(T)); }
        }

        public static string ToXml(T data)
        {
            string xmlResponse = string.Empty;
            using (StringWriter sw = new StringWriter())
            {
                ToXml(data, sw);
                sw.Flush();
                xmlResponse = sw.ToString();
            }
            return xmlResponse;
        }


        public static void ToXml(T data, TextWriter tw)
        {
            XmlSerializer.Serialize(tw, data, NS);
        }

        public static void ToXml(T data, XmlWriter xw)
        {
            XmlSerializer.Serialize(xw, data, NS);
        }


        /// <summary>
        /// Any failure, including null input or malformed XML, yields default(T), which is null for
        /// a reference type.
        /// </summary>
        public static T ParseXml(string xml)
        {
            T object_ = default(T);
            try
            {
                using (StringReader sr = new StringReader(xml))
                {
                    object_ = ParseXml(sr);
                }
            }
            catch
            {
                object_ = default(T);
            }
            return object_;
        }

        public static T ParseXml(TextReader sr)
        {
            // Input containing a DTD makes the reader throw, and with no resolver nothing external
            // is fetched.
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.DtdProcessing = DtdProcessing.Prohibit;
            xrs.XmlResolver = null;
            using (XmlReader xr = XmlReader.Create(sr, xrs))
            {
                return (T)XmlSerializer.Deserialize(xr);
            }
        }

        public static T ParseXml(XmlReader xr)
        {
            return (T)XmlSerializer.Deserialize(xr);
        }


        /// <summary>
        /// Creates or truncates the file and writes indented UTF-8. Errors are only printed to
        /// standard error, so the caller cannot tell whether the save happened.
        /// </summary>
        public static void SaveXml(string fileName, T data)
        {
            try
            {
                using (FileStream fs = File.Open(fileName, FileMode.Create))
                {
                    XmlWriterSettings xws = new XmlWriterSettings();
                    xws.Encoding = System.Text.Encoding.UTF8;
                    xws.Indent = true;
                    using (XmlWriter xw = XmlWriter.Create(fs, xws))
                    {
                        ToXml(data, xw);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0}", e.Message);
            }
        }

        /// <summary>
        /// Returns default(T) when the file cannot be opened or parsed. It reads through
        /// XmlReader.Create with default settings rather than through the TextReader overload
        /// above.
        /// </summary>
        public static T LoadXml(string fileName)
        {
            try
            {
                using (FileStream fs = File.OpenRead(fileName))
                {
                    using (XmlReader xr = XmlReader.Create(fs))
                    {
                        return ParseXml(xr);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0}", e.Message);
            }
            return default(T);
        }
    }
}
