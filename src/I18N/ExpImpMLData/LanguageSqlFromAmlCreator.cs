/*
 * Builds a SQL update script directly from AML files, turning every element under an Item whose
 * xml:lang matches the configured language into a SET clause on that item's table. Create scans
 * the folder recursively, keeps properties of the configured item types, groups them by their
 * parent Item into TranslatedItem objects and sorts them by item type. It then renders one UPDATE
 * per item, with its WHERE clause from GenerateWhereCondition. Statements are wrapped in IF EXISTS
 * blocks that hold at most ten statements and never mix tables, and the script is written to the
 * output path in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Aras.Tools.I18N.ExpImpMLData.Extensions;

namespace Aras.Tools.I18N.ExpImpMLData
{
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Aml")]
  public class LanguageSqlFromAmlCreator
  {
    /// <summary>
    /// Holds the identifying attributes and child values of one Item element, together with its
    /// translated property elements. The id, where, source_id and name values are null when absent.
    /// </summary>
    class TranslatedItem
    {
      public TranslatedItem(XElement item, IEnumerable<XElement> properties)
      {
        this.ItemType = item.Attribute("type").Value;
        this.Id = item.Attribute("id")?.Value;
        this.Where = item.Attribute("where")?.Value;
        this.SourceId = item.Element("source_id")?.Value;
        this.Name = item.Element("name")?.Value;
        this.Properties = properties;
      }

      public string ItemType { get; }
      public string Where { get; }
      public string Id { get; }

      public string SourceId { get; set; }

      public string Name { get; set; }
      public IEnumerable<XElement> Properties { get; }

      public string TableName
      {
        get
        {
          return this.ItemType.Replace(' ', '_');
        }
      }
    }

    /// <summary>
    /// SET values carry the N prefix for Unicode literals while WHERE values do not. Callers double
    /// single quotes before formatting.
    /// </summary>
    private const string UPDATE_FORMAT = "UPDATE [innovator].[{0}] SET ";
    private const string SET_PROPERTY_FORMAT = "[{0}] = N'{1}'";
    private const string EQUALS_CONDITION_FORMAT = "[{0}] = '{1}'";
    private const string TABLE_EXISTS_FORMAT = "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'{0}')";


    private readonly string[] itemTypes;
    private readonly string languageCode;
    private readonly string languageSuffix;

    private readonly string folderWithAmlsPath;
    private readonly string outputPath;

    private readonly XmlNamespaceManager namespaceMngr;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
    public LanguageSqlFromAmlCreator(XmlElement config) : this(
        LanguageToolMutualMethods.GetItemTypes(config).Keys.ToArray(),
        Properties.Settings.Default.language_code,
        Properties.Settings.Default.folder,
        Properties.Settings.Default.PathForSqlFile)
    { }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Aml")]
    public LanguageSqlFromAmlCreator(string[] itemTypes, string languageCode, string folderWithAmlFilesPath, string outputPath)
    {
      this.itemTypes = itemTypes ?? throw new ArgumentNullException(nameof(itemTypes));
      this.languageCode = languageCode ?? throw new ArgumentNullException(nameof(languageCode));
      this.folderWithAmlsPath = folderWithAmlFilesPath ?? throw new ArgumentNullException(nameof(folderWithAmlFilesPath));
      this.outputPath = outputPath ?? throw new ArgumentNullException(nameof(outputPath));

      this.languageSuffix = "_{0}".FormatWith(languageCode);

      // The xml prefix must be registered here for the XPath in Create to resolve @xml:lang.
      this.namespaceMngr = new XmlNamespaceManager(new NameTable());
      this.namespaceMngr.AddNamespace("xml", "http://www.w3.org/XML/1998/namespace");
      this.namespaceMngr.AddNamespace("i18n", "http://www.aras.com/I18N");
    }

    public void Create()
    {
      var xpath = "//Item/*[@xml:lang='{0}']".FormatWith(languageCode);
      // OrderBy is stable, so items of one type keep their file order and all items of one table
      // end up adjacent, which the block logic below relies on.
      var requests = GetAmlFiles().Select(path => XDocument.Load(path))
                    .SelectMany(doc => doc.XPathSelectElements(xpath, this.namespaceMngr))
                    .Where(prop => itemTypes.Contains(prop.Parent.Attribute("type").Value))
                    .GroupBy(prop => prop.Parent)
                    .Select(g => new TranslatedItem(g.Key, g))
                    .OrderBy(i => i.ItemType)
                    .Select(i =>
                    {
                var request = new StringBuilder();

                request.AppendLine(UPDATE_FORMAT.FormatWith(i.TableName));
                // The column name is the element's local name plus the language suffix, e.g.
                // element name with suffix _de gives [name_de].
                request.Append(string.Join(", ", i.Properties.Select(prop => SET_PROPERTY_FORMAT.FormatWith(prop.Name.LocalName + languageSuffix, prop.Value.Replace("'", "''")))));
                request.Append(GenerateWhereCondition(i));
                return new { Table = i.TableName, Request = request.ToString() };
              });

      var rowCount = 0;
      var setTable = "";
      var result = new StringBuilder();
      foreach(var i in requests)
      {
        // A block is closed when the table changes or after ten statements, and setTable starts
        // empty so the first item closes nothing. For example, 12 Form items followed by 3
        // Property items give blocks of 10 and 2 for Form, then 3 for Property.
        var changedTable = !string.IsNullOrEmpty(setTable) && setTable != i.Table;
        if(changedTable || rowCount == 10)
        {
          rowCount = 0;
          result.AppendLine("END");
          result.AppendLine("GO");
          result.AppendLine();
        }

        if(rowCount == 0)
        {
          result.AppendLine(TABLE_EXISTS_FORMAT.FormatWith(i.Table.ToUpperInvariant()));
          result.AppendLine("BEGIN");
        }

        result.AppendLine(i.Request);
        rowCount++;
        setTable = i.Table;
      }

      var directory = Path.GetDirectoryName(outputPath);

      // A bare file name has no directory part, so nothing is created and the file is written
      // relative to the current directory.
      if(!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }

      // Closes the last open block. With no translated items, no block was opened and the output
      // is empty.
      if(rowCount > 0)
      {
        result.AppendLine("END");
        result.AppendLine("GO");
      }
      File.WriteAllText(outputPath, result.ToString());
    }

    private string[] GetAmlFiles()
    {
      return Directory.GetFiles(folderWithAmlsPath, "*.xml", SearchOption.AllDirectories);
    }

    private static string GenerateWhereCondition(TranslatedItem item)
    {
      var conditions = new Dictionary<string, string>();

      // Property rows are matched by name and source_id. Every other item type is matched by
      // config_id, taken from the id attribute.
      if(item.ItemType == "Property")
      {
        // For example, where="source_id='ABC' and name='cost'" yields source_id ABC and name cost.
        // Any other where text falls back to the child elements.
        var regEx = new Regex("^source_id='(?'source_id'.*?)' and name='(?'name'.*?)'$");

        if(!string.IsNullOrEmpty(item.Where) && regEx.IsMatch(item.Where))
        {
          var match = regEx.Match(item.Where);

          var source_id = match.Groups["source_id"].Value;
          var name = match.Groups["name"].Value;
          conditions.Add("name", name);
          conditions.Add("source_id", source_id);
        }
        else if(string.IsNullOrEmpty(item.Name))
        {
          // Without a name element, the id attribute is used as config_id together with source_id.
          conditions.Add("config_id", item.Id);
          conditions.Add("source_id", item.SourceId);
        }
        else
        {
          conditions.Add("name", item.Name);
          conditions.Add("source_id", item.SourceId);
        }
      }
      else
      {
        conditions.Add("config_id", item.Id);
      }
      // The is_current test is added to every condition set, and each value has its single quotes
      // doubled before formatting.
      conditions.Add("is_current", "1");

      return " WHERE " + string.Join(" AND ", conditions.Select(c => EQUALS_CONDITION_FORMAT.FormatWith(c.Key, c.Value.Replace("'", "''"))));
    }
  }
}
