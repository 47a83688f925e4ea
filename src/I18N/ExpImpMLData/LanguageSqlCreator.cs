/*
 * Turns exported translation XML files into a SQL script of UPDATE statements that write
 * translated values into language-suffixed columns of item tables. Create takes an IExternalData,
 * which is the file-based ExternalData unless one was already set, opens its output writer and
 * passes every input name to ReadFilesAndWriteSql. Each input is loaded as an item type name plus
 * a document, and Excel workbook XML is converted first. WriteSql then emits UPDATE statements
 * with single quotes doubled, grouped in IF EXISTS blocks of at most ten, each block ending with
 * GO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace Aras.Tools.I18N.ExpImpMLData
{
  internal class LanguageSqlCreator
  {
    /// <summary>
    /// Maps each configured item type name to its requested properties. Input file names must match
    /// these keys, or the lookup in ReadFilesAndWriteSql throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, ArrayList> _itemTypesForUpdate;
    private Dictionary<string, string> _supportedLanguages;
    /// <summary>
    /// Source of input and output. A subclass may assign it before Create is called; otherwise
    /// Create installs an ExternalData.
    /// </summary>
    protected IExternalData externalData;

    public class ExternalData : IExternalData
    {
      [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
      public TextWriter SqlOutput
      {
        get
        {
          // The missing parent directory is created only when the target file does not exist yet.
          // Every read of this property opens a new writer that overwrites the file, and the
          // caller must dispose it.
          if(!File.Exists(Properties.Settings.Default.PathForSqlFile))
          {
            FileInfo fileInfo = new FileInfo(Properties.Settings.Default.PathForSqlFile);
            if(!Directory.Exists(fileInfo.DirectoryName))
            {
              Directory.CreateDirectory(fileInfo.DirectoryName);
            }
          }
          return new StreamWriter(Properties.Settings.Default.PathForSqlFile, false, Encoding.UTF8);
        }
      }

      public string[] NamesForProcessing
      {
        get
        {
          if(!Directory.Exists(Environment.DataFolder))
          {
            throw new DirectoryNotFoundException("Input directory doesn't exists.");
          }
          // Only .xml files directly in the data folder are returned, not those in subfolders.
          return Directory.GetFiles(Environment.DataFolder, "*.xml");
        }
      }

      public Tuple<string, XmlDocument> GetDataForProcessing(string name)
      {
        FileInfo file = new FileInfo(name);
        XmlDocument document = LanguageToolMutualMethods.CreateXmlDocument();
        document.Load(file.FullName);
        // The file name without its extension becomes the item type name, e.g. "Life Cycle.xml"
        // gives "Life Cycle".
        return new Tuple<string, XmlDocument>(Path.GetFileNameWithoutExtension(file.Name), document);
      }
    }

    public LanguageSqlCreator(XmlNode config)
    {
      _itemTypesForUpdate = LanguageToolMutualMethods.GetItemTypes(config);
      _supportedLanguages = new Dictionary<string, string>();
      // Columns for the configured language get the suffix "_<code>", e.g. "de" gives "_de".
      // English columns have no suffix. If language_code is "en", its entry keeps no suffix and
      // GetUpdateParameters skips it as the default language.
      _supportedLanguages.Add(
        Properties.Settings.Default.language_code, 
        string.Format(CultureInfo.CurrentCulture, "_{0}", Properties.Settings.Default.language_code));
      _supportedLanguages["en"] = "";
    }

    public void Create()
    {
      LanguageToolMutualMethods.Log("Creating started...");
      string errorMessage = "Creating update file is failed.\n";

      try
      {
        if(this.externalData == null) 
        {
          this.externalData = new ExternalData();
        }

        // The writer is opened first, so the output file is created and truncated even if listing
        // the input files then fails.
        using(TextWriter writer = this.externalData.SqlOutput)
        {
          string[] files = this.externalData.NamesForProcessing;

          ReadFilesAndWriteSql(files, writer);
        }
        LanguageToolMutualMethods.Log("SQL queries were successfully written to the {0}.", Properties.Settings.Default.PathForSqlFile);
      }
      catch (ArgumentNullException ex)
      {
        // Catch order is required: ArgumentNullException must come before ArgumentException, and
        // DirectoryNotFoundException and PathTooLongException before IOException, because a catch
        // for a derived type placed after its base does not compile. Exceptions of other types
        // propagate.
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.ParamName + ex.StackTrace);
      }
      catch (ArgumentException ex)
      {
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.ParamName + ex.StackTrace);
      }
      catch (DirectoryNotFoundException ex)
      {
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.StackTrace);
      }
      catch (PathTooLongException ex)
      {
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.StackTrace);
      }
      catch (SecurityException ex)
      {
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.StackTrace);
      }
      catch (UnauthorizedAccessException ex)
      {
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.StackTrace);
      }
      catch (IOException ex)
      {
        LanguageToolMutualMethods.LogException(errorMessage + ex.Message + ex.StackTrace);
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    private void ReadFilesAndWriteSql(string[] files, TextWriter sqlWriter)
    {

      foreach (string name in files)
      {
        Tuple<string, XmlDocument> tuple = this.externalData.GetDataForProcessing(name);

        ArrayList requestedProps = _itemTypesForUpdate[tuple.Item1];
        XmlDocument importXml = tuple.Item2;

        // A file saved from Excel as an XML Spreadsheet has Workbook/Worksheet/Table at its root,
        // and local-name() matches that path whatever the namespace. Such a document is replaced
        // by the one FixExcelChanges builds from the table.
        XmlNode worksheetTables = importXml.SelectSingleNode(
          "*[local-name() = 'Workbook']/*[local-name() = 'Worksheet']/*[local-name() = 'Table']");
        if (worksheetTables != null)
        {
          importXml = LanguageToolMutualMethods.FixExcelChanges(worksheetTables);
        }

        WriteSql(sqlWriter, importXml, tuple.Item1, requestedProps);
      }
    }

    private void WriteSql(TextWriter sqlWriter, XmlDocument importXml, string itemTypeName, ArrayList requestedProps)
    {
      XmlNodeList itemNodeList = importXml.SelectNodes("export/Item");
      int itemCount = itemNodeList.Count;

      if (itemCount > 0)
      {
        // Spaces become underscores, e.g. "Life Cycle" gives "Life_Cycle". The existence check
        // below uses the upper-cased name, with quotes doubled so it stays a valid literal.
        string tableName = itemTypeName.Replace(' ', '_');
        string tableExistsCondition = string.Format(
          CultureInfo.CurrentCulture,
          "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'{0}')",
          tableName.ToUpper(CultureInfo.CurrentCulture).Replace("'", "''"));

        StringBuilder writeBuilder = new StringBuilder();
        StringBuilder requestBuilder = new StringBuilder();
        List<string> sqlToWrite = new List<string>();

        for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
        {
          Dictionary<string, SqlParameter> props = LanguageToolMutualMethods.GetUpdateParameters(
            itemNodeList[itemIndex],
            requestedProps,
            _supportedLanguages);

          Dictionary<string, SqlParameter> condition = LanguageToolMutualMethods.GetWhereParameters(
            itemNodeList[itemIndex]);

          int propIndex = 0;

          // The builder is reused for every item, so it is cleared before each statement.
          requestBuilder.Length = 0;

          requestBuilder.AppendLine("UPDATE [innovator].[" + tableName.Replace("]", "]]") + "] SET ");

          foreach (KeyValuePair<string, SqlParameter> iter in props)
          {
             SqlParameter parameter = iter.Value;

             // Properties whose value is DBNull are left out of SET. If every property is DBNull,
             // no statement is produced for the item.
             if (parameter.Value != DBNull.Value)
             {
                requestBuilder.Append(propIndex > 0 ? ", " : String.Empty);
                requestBuilder.Append(
                "[" + iter.Key.Replace("]", "]]") + "] = N'" +
                parameter.Value.ToString().Replace("'", "''") + "'");

                propIndex++;
             }
          }

          if (propIndex > 0)
          {
             // Each condition is followed by AND, so the fixed is_current test closes the chain,
             // e.g. a single condition named config_id gives WHERE [config_id] = 'X' AND
             // [is_current] = '1'.
             requestBuilder.Append(" WHERE ");

             foreach (KeyValuePair<string, SqlParameter> iter in condition)
             {
                requestBuilder.Append("[");
                requestBuilder.Append(
                   iter.Key.Replace("]", "]]") + "] = '" + iter.Value.Value.ToString().Replace("'", "''"));
                requestBuilder.Append("'");
                requestBuilder.Append(" AND ");
             }

             requestBuilder.AppendLine(" [is_current] = '1'");

             sqlToWrite.Add(requestBuilder.ToString());
          }

          // Because && binds tighter than ||, a block is flushed when ten statements are pending,
          // or at the last item if any remain. With 25 items that each yield a statement, blocks
          // of 10, 10 and 5 are written after items 9, 19 and 24.
          if (sqlToWrite.Count == 10 || itemIndex +1 == itemCount && sqlToWrite.Count > 0)
          {
             writeBuilder.AppendLine(tableExistsCondition);
             writeBuilder.AppendLine("BEGIN");
             writeBuilder.Append(String.Join("", sqlToWrite.ToArray()));
             writeBuilder.AppendLine("END");
             writeBuilder.AppendLine("GO\n");
             sqlToWrite.Clear();
          }
        }
        sqlWriter.WriteLine(writeBuilder.ToString());
      }
    }

    /// <summary>
    /// Supplies the output writer, the list of input names, and a loader that turns a name into an
    /// item type name and its XML document.
    /// </summary>
    public interface IExternalData
    {
      TextWriter SqlOutput
      {
        get;
      }

      string[] NamesForProcessing
      {
        get;
      }

      Tuple<string, XmlDocument> GetDataForProcessing(string name);
    }
  }
}
