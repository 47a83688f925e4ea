/*
 * Turns translated export files into a script of SQL UPDATE statements. Create gets an output
 * writer and a list of input files from an IExternalData, by default ExternalData, which reads
 * *.xml from the data folder and writes to the configured SQL path. Each file's name selects an
 * item type and its property filter from the config. Spreadsheet-format files are first rebuilt
 * into export/Item form, and each Item with at least one non-empty translation becomes one UPDATE,
 * grouped ten per IF EXISTS block. Values are written as quoted literals, not parameters; setting
 * externalData before Create substitutes other inputs and output.
 */
using Aras.Tools.I18N.ExpImpMLData.Properties;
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
        #region Members

        /// <summary>
        /// Keyed by itemtype name from the config; an input file whose base name isn't a key,
        /// compared case-sensitively, makes the lookup throw KeyNotFoundException, which Create
        /// doesn't catch.
        /// </summary>
        private readonly Dictionary<string, ArrayList> _itemTypesForUpdate;
        /// <summary>
        /// Maps a language code to its column suffix: the configured code to "_code" and the
        /// default "en" to "".
        /// </summary>
        private Dictionary<string, string> _supportedLanguages;
        // for unit testing purposes
        protected IExternalData externalData;

        #endregion
        public LanguageSqlCreator(XmlNode config)
        {
            _itemTypesForUpdate = LanguageToolMutualMethods.GetItemTypes(config);
            _supportedLanguages = new Dictionary<string, string>();
            // Example: language_code "fr" gives {"fr": "_fr"}, and the next line adds {"en": ""}.
            _supportedLanguages.Add(Settings.Default.language_code, String.Format(CultureInfo.CurrentCulture, "_{0}", Settings.Default.language_code));
            // If the configured code equals the default code, the default's empty suffix replaces it.
            _supportedLanguages[Environment.DefaultLanguageCode] = "";
        }

        public class ExternalData : IExternalData
        {
            public TextWriter SqlOutput
            {
                [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
                get
                {
                    // Creates the output folder when the file is missing and its folder is too; an
                    // existing file implies its folder exists.
                    if (!File.Exists(Settings.Default.PathForSqlFile))
                    {
                        FileInfo fi = new FileInfo(Settings.Default.PathForSqlFile);
                        if (!Directory.Exists(fi.DirectoryName))
                        {
                            Directory.CreateDirectory(fi.DirectoryName);
                        }
                    }

                    // Each read of this property opens a new writer that truncates the file; the
                    // caller owns it and must dispose it.
                    return new StreamWriter(Settings.Default.PathForSqlFile, false, Encoding.UTF8);
                }
            }

            public string[] NamesForProcessing
            {
                get 
                {
                    if (!Directory.Exists(Environment.DataFolder))
                    {
                        throw new DirectoryNotFoundException("Input directory doesn't exists.");
                    }

                    // Only top-level *.xml files are returned, in the order the file system gives
                    // them.
                    return Directory.GetFiles(Environment.DataFolder, "*.xml");
                }
            }

            public Tuple<string, XmlDocument> GetDataForProcessing(string name)
            {
                FileInfo fileInfo = new FileInfo(name);
                XmlDocument xml = LanguageToolMutualMethods.CreateXmlDocument();
                xml.Load(fileInfo.FullName);

                // The base name is the item type key, e.g. "Field.xml" gives "Field".
                return new Tuple<string, XmlDocument>(Path.GetFileNameWithoutExtension(fileInfo.Name), xml);
            }
        }
        #region Public Methods

        public void Create()
        {
            LanguageToolMutualMethods.Log("Creating started...");
            string message = "Creating update file is failed.\n";

            // The exceptions listed below are logged and not rethrown, so Create returns normally
            // after them; others, such as KeyNotFoundException for an unconfigured file name or
            // XmlException from a malformed file, leave Create.
            try
            {
                // The default is created only when no subclass has supplied its own.
                if (externalData == null)
                {
                    externalData = new ExternalData();
                }

                // The writer is opened, truncating the file, before the input folder is checked,
                // so a missing folder still leaves an empty output file.
                using (TextWriter sqlOutput = externalData.SqlOutput)
                {
                    string[] files = externalData.NamesForProcessing;
                    ReadFilesAndWriteSql(files, sqlOutput);
                }
                // The logged path is always the configured one, even when a substituted
                // externalData wrote elsewhere.
                LanguageToolMutualMethods.Log("SQL queries were successfully written to the {0}.", Settings.Default.PathForSqlFile);
            }
            catch (ArgumentNullException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.ParamName + exception.StackTrace);
            }
            catch (ArgumentException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.ParamName + exception.StackTrace);
            }
            catch (DirectoryNotFoundException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.StackTrace);
            }
            catch (PathTooLongException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.StackTrace);
            }
            catch (SecurityException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.StackTrace);
            }
            catch (UnauthorizedAccessException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.StackTrace);
            }
            catch (IOException exception)
            {
                LanguageToolMutualMethods.LogException(message + exception.Message + exception.StackTrace);
            }
        }

        public interface IExternalData
        {
            TextWriter SqlOutput { get; }
            string[] NamesForProcessing { get; }

            Tuple<string, XmlDocument> GetDataForProcessing(string name);
        }

        #endregion

        #region protected Methods

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private void ReadFilesAndWriteSql(string[] files, TextWriter sqlWriter)
        {
            foreach (string file in files)
            {
                Tuple<string, XmlDocument> data = externalData.GetDataForProcessing(file);
                ArrayList itemTypeProps = _itemTypesForUpdate[data.Item1];
                XmlDocument importXml = data.Item2;
                // Spreadsheet XML is found by local-name, so namespace prefixes don't matter;
                // files without that Table are used as they are.
                XmlNode table = importXml.SelectSingleNode("*[local-name() = 'Workbook']/*[local-name() = 'Worksheet']/*[local-name() = 'Table']");
                
                if (table != null)
                {
                    importXml = LanguageToolMutualMethods.FixExcelChanges(table);
                }

                WriteSql(sqlWriter, importXml, data.Item1, itemTypeProps);
            }
        }

        private void WriteSql(TextWriter sqlWriter, XmlDocument importXml, string itemTypeName, ArrayList requestedProps)
        {
            // Only Item children of a root element named export are processed; a file with none
            // writes nothing.
            XmlNodeList items = importXml.SelectNodes("export/Item");
            int totalItems = items.Count;

            if (totalItems > 0)
            {
                // Spaces become underscores, e.g. "Filter Value" gives table Filter_Value, and the
                // existence check compares its upper-cased form FILTER_VALUE.
                string itemTable = itemTypeName.Replace(' ', '_');
                string ifexists = String.Format(CultureInfo.CurrentCulture, "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'{0}')", itemTable.ToUpper(CultureInfo.CurrentCulture).Replace("'", "''"));

                StringBuilder sqlCommands = new StringBuilder();

                StringBuilder updateSQL = new StringBuilder();
                List<string> conditions = new List<string>();

                for (int i = 0; i < totalItems; i++)
                {
                    Dictionary<string, SqlParameter> updateProps = LanguageToolMutualMethods.GetUpdateParameters(items[i], requestedProps, _supportedLanguages);
                    Dictionary<string, SqlParameter> whereProps = LanguageToolMutualMethods.GetWhereParameters(items[i]);
                    int j = 0;
                    // One builder is reused, so it is cleared for each item.
                    updateSQL.Length = 0;
                    updateSQL.AppendLine("UPDATE [innovator].[" + itemTable.Replace("]", "]]") + "] SET ");

                    foreach (KeyValuePair<string, SqlParameter> row in updateProps)
                    {
                        SqlParameter param = row.Value;

                        // Empty translations arrive as DBNull from GetUpdateParameters and are
                        // skipped, so blank cells never overwrite stored values.
                        if (param.Value != DBNull.Value)
                        {
                            updateSQL.Append(j > 0 ? ", " : string.Empty);
                            // Names are bracketed with "]" doubled and values quoted with "'"
                            // doubled, e.g. key "label_fr" and value "l'item" give [label_fr] =
                            // N'l''item'.
                            updateSQL.Append("[" + row.Key.Replace("]", "]]") + "] = N'" + param.Value.ToString().Replace("'", "''") + "'");
                            j++;
                        }
                    }

                    // An item with no non-empty values yields no statement at all.
                    if (j > 0)
                    {
                        updateSQL.Append(" WHERE ");

                        // Every item attribute except keyed_name and type is ANDed, e.g. config_id
                        // "C1" gives [config_id] = 'C1' AND  [is_current] = '1', so only current
                        // rows are updated.
                        foreach (KeyValuePair<string, SqlParameter> row in whereProps)
                        {
                            updateSQL.Append("[");
                            updateSQL.Append(row.Key.Replace("]", "]]") + "] = '" + row.Value.Value.ToString().Replace("'", "''"));
                            updateSQL.Append("'");
                            updateSQL.Append(" AND ");
                        }

                        updateSQL.AppendLine(" [is_current] = '1'");
                        conditions.Add(updateSQL.ToString());
                    }  
                    
                    #region Chunk the sql statements and append to sqlCommands
                    // && binds tighter than ||, so a block is written when ten statements are
                    // waiting, or at the last item if any remain; 23 statements give blocks of 10,
                    // 10 and 3.
                    if (conditions.Count == 10 || i + 1 == totalItems && conditions.Count > 0)
                    {
                        sqlCommands.AppendLine(ifexists);
                        sqlCommands.AppendLine("BEGIN");
                        sqlCommands.Append(string.Join(string.Empty, conditions.ToArray()));
                        sqlCommands.AppendLine("END");
                        // GO is a batch separator read by client tools such as sqlcmd, so each
                        // block runs as its own batch.
                        sqlCommands.AppendLine("GO\n");
                        conditions.Clear();
                    }
                    #endregion
                }

                // The whole script for one file is buffered and written in one call.
                sqlWriter.WriteLine(sqlCommands.ToString());
            }
        }

        #endregion
    }
}
