/*
 * Saves an XML document to a path, replacing any existing file, as UTF-8 with a byte-order mark,
 * indented one space per level and without an XML declaration.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

namespace Aras.Tools
{
    internal class CommonMethods
    {        
        private CommonMethods() { }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        internal static void SaveToFile(string filePath, XmlDocument xmlDoc)
        {
            using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding(true)))
            {
                XmlWriterSettings writerSettings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, IndentChars = " " };

                // The XmlWriter wraps the StreamWriter, and disposing it first flushes the XML
                // before the outer using closes the stream.
                using (XmlWriter writer = XmlWriter.Create(sw, writerSettings))
                {
                    xmlDoc.Save(writer);
                }
            }
        }
    }
}
