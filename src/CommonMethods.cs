/*
 * Writes an XmlDocument to a file as UTF-8 with a byte order mark, replacing any existing content,
 * indented by one space per level and without an XML declaration.
 */
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;

namespace Aras.Tools
{
  internal class CommonMethods
  {
    private CommonMethods()
    {
    }
    
    [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
    internal static void SaveToFile(string filePath, XmlDocument xmlDoc)
    {
      using (StreamWriter streamWriter = new StreamWriter(filePath, false, new UTF8Encoding(true)))
      {
        XmlWriterSettings writerSettings = new XmlWriterSettings
        {
          Indent = true,
          OmitXmlDeclaration = true,
          IndentChars = " "
        };

        // The XmlWriter wraps the StreamWriter and is disposed first, so its buffered output is
        // flushed before the stream closes.
        using (XmlWriter writer = XmlWriter.Create(streamWriter, writerSettings))
        {
          xmlDoc.Save(writer);
        }
      }
    }
  }
}
