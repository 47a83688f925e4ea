/*
 * Shared helpers for the language tool. It holds logging wrappers over LogManager and readers for
 * the configuration XML: item types with property filters, requested languages and database
 * settings. It also converts spreadsheet XML into the tool's export/Item layout and builds SQL
 * parameter sets for an item's SET and WHERE parts. LanguageSqlCreator calls GetItemTypes once,
 * then FixExcelChanges for each spreadsheet file and GetUpdateParameters and GetWhereParameters
 * for each item, reading the parameters only for their names and values. LoadDatabaseSettings
 * feeds the overrides that Environment reads.
 */
using Aras.Tools.I18N.ExpImpMLData.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace Aras.Tools.I18N.ExpImpMLData
{
    internal static class LanguageToolMutualMethods
    {
        #region Log

        internal static void Log(LogLevel level, string format, params object[] args)
        {
            // The message always goes through string.Format, even with no arguments, so literal
            // braces must be doubled or Format throws FormatException.
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogManager.Log(message, level);
        }

        internal static void Log(string format, params object[] args)
        {
            Log(LogLevel.Medium, format, args);
        }

        /// <summary>
        /// Writes the text unformatted; a call passing a string and a LogLevel binds here rather
        /// than to the params overload.
        /// </summary>
        internal static void Log(string msg, LogLevel logLevel)
        {
            LogManager.Log(msg, logLevel);
        }

        /// <summary>
        /// Same formatting as Log, but at LogLevel.Low instead of Medium.
        /// </summary>
        internal static void LogException(string format, params object[] args)
        {
            Log(LogLevel.Low, format, args);
        }

        #endregion

        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower")]
        internal static Dictionary<string, ArrayList> GetItemTypes(XmlNode config)
        {
            Dictionary<string, ArrayList> dictItemTypes = new Dictionary<string, ArrayList>();

            // Only direct itemtype children are read; if a name repeats, the later element
            // replaces the earlier one.
            foreach (XmlElement itemType in config.SelectNodes("itemtype"))
            {
                string name = itemType.GetAttribute("name");
                XmlElement properties = (XmlElement)itemType.SelectSingleNode("properties");
                ArrayList updateProps = new ArrayList();

                if (properties != null)
                {
                    // A missing or blank list leaves an empty filter, which GetUpdateParameters
                    // treats as allowing every property; names are lower-cased for matching.
                    string list = properties.GetAttribute("list").Trim().ToLower();

                    if (!string.IsNullOrEmpty(list))
                    {
                        // Each name is trimmed, so "a, b" yields "a" and "b".
                        updateProps = new ArrayList(Array.ConvertAll(list.Split(','), prop => prop.Trim()));
                    }
                }

                dictItemTypes[name] = updateProps;
            }

            return dictItemTypes;
        }

        /// <summary>
        /// Rebuilds a spreadsheet Table as an export document. Header cells before "__name" become
        /// Item attributes, and "__name" with the cells after it become attributes of a property
        /// element. Consecutive rows with the same keyed_name merge into one Item with several
        /// property elements. Example: header keyed_name, config_id, __name, fr and rows A, A, B
        /// give two Items, the first with two property children.
        /// </summary>
        internal static XmlDocument FixExcelChanges(XmlNode table)
        {
            XmlDocument result = CreateXmlDocument();
            XmlNode root = result.CreateNode(XmlNodeType.Element, "export", "");
            result.AppendChild(root);

            List<string> metaData = new List<string>();
            List<string> multiLingProps = new List<string>();

            int columns = table.SelectNodes("*[local-name() = 'Row'][position()=1]/*[local-name() = 'Cell']").Count;
            int col = 0;

            for (; col < columns; col++)
            {
                string xpath = string.Format(CultureInfo.InvariantCulture, "*[local-name() = 'Row'][position()=1]/*[local-name() = 'Cell'][position()={0}]/*[local-name() = 'Data']", (col + 1).ToString(CultureInfo.InvariantCulture));
                string colName = table.SelectSingleNode(xpath).InnerText;

                if (colName == "__name")
                {
                    break;
                }

                metaData.Add(colName);
            }

            // metaSize is the position of "__name"; without that header every column is metadata
            // and the property elements get no attributes.
            int metaSize = col;

            for (int j = col; j < columns; j++)
            {
                string xpath = string.Format(CultureInfo.InvariantCulture, "*[local-name() = 'Row'][position()=1]/*[local-name() = 'Cell'][position()={0}]/*[local-name() = 'Data']", (j + 1).ToString(CultureInfo.InvariantCulture));
                multiLingProps.Add(table.SelectSingleNode(xpath).InnerText);
            }

            XmlNodeList rows = table.SelectNodes("*[local-name() = 'Row'][position()!=1]");

            for (int r = 0; r < rows.Count;)
            {
                XmlNode item = result.CreateNode(XmlNodeType.Element, "Item", "");
                root.AppendChild(item);

                XmlNode row = rows[r];
                XmlNodeList cells = row.SelectNodes("*[local-name() = 'Cell']");

                // Cells are matched by position, so each row needs at least as many Cell elements
                // as the header has.
                for (int i = 0; i < metaSize; i++)
                {
                    XmlAttribute attr = result.CreateAttribute("", metaData[i], "");
                    attr.Value = cells[i].InnerText;
                    item.Attributes.Append(attr);
                }

                XmlNode property = result.CreateNode(XmlNodeType.Element, "property", "");

                for (int i = metaSize; i < columns; i++) 
                {
                    XmlAttribute attr = result.CreateAttribute("", multiLingProps[i - metaSize], "");
                    attr.Value = cells[i].InnerText;
                    property.Attributes.Append(attr);
                }

                item.AppendChild(property);

                // The row just used is counted, and the loop ends if it was the last.
                r++;

                if (r == rows.Count)
                {
                    break;
                }

                // The keyed_name column must be among the metadata columns, since its position
                // builds the XPath for the next row's key cell.
                string xpath = string.Format(CultureInfo.InvariantCulture, "*[local-name() = 'Cell'][position()={0}]/*[local-name() = 'Data']", (metaData.IndexOf("keyed_name") + 1).ToString(CultureInfo.InvariantCulture));
                // Append the following rows with the same keyed name to the current item
                while (rows[r].SelectSingleNode(xpath).InnerText == cells[metaData.IndexOf("keyed_name")].InnerText)
                {
                    XmlNodeList nextCells = rows[r].SelectNodes("*[local-name() = 'Cell']");
                    XmlNode alteredProperty = result.CreateNode(XmlNodeType.Element, "property", "");

                    for (int i = metaSize; i < columns; i++)
                    {
                        XmlAttribute attr = result.CreateAttribute("", multiLingProps[i - metaSize], "");
                        attr.Value = nextCells[i].InnerText;
                        alteredProperty.Attributes.Append(attr);
                    }

                    item.AppendChild(alteredProperty);

                    r++;

                    // Stops when merging reaches the last row, so the outer loop doesn't read past
                    // the list.
                    if (r == rows.Count)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static XmlDocument CreateXmlDocument()
        {
            return new XmlDocument();
        }

        /// <summary>
        /// Every attribute except keyed_name and type becomes an NVarChar parameter named "@" plus
        /// its name, e.g. an Item with config_id "C1" and source_id "S1" yields those two entries,
        /// which WriteSql puts in the WHERE clause.
        /// </summary>
        internal static Dictionary<string, SqlParameter> GetWhereParameters(XmlNode itemNode)
        {
            Dictionary<string, SqlParameter> whereProps = new Dictionary<string, SqlParameter>();
            XmlAttributeCollection attrs = itemNode.Attributes;

            foreach (XmlAttribute attr in attrs)
            {
                string propName = attr.Name;
                if (propName == "keyed_name" ||
                    propName == "type")
                {
                    continue;
                }

                SqlParameter sqlParam = new SqlParameter("@" + propName, SqlDbType.NVarChar)
                {
                    Value = attr.Value
                };

                whereProps.Add(propName, sqlParam);
            }

            return whereProps;
        }

        /// <summary>
        /// For each property element that passes the filter, adds one parameter per supported
        /// non-default language present as an attribute, keyed by property name plus suffix.
        /// </summary>
        internal static Dictionary<string, SqlParameter> GetUpdateParameters(XmlNode itemNode, IList requestedProps, Dictionary<string, string> supportedLanguages)
        {
            Dictionary<string, SqlParameter> updateProps = new Dictionary<string, SqlParameter>();
            XmlNodeList propNodes = itemNode.SelectNodes("property");

            foreach (XmlElement propNode in propNodes)
            {
                string propName = propNode.GetAttribute("__name");

                // A null or empty filter lets every property through; Contains is case-sensitive,
                // and GetItemTypes lower-cased the filter, so __name values must be lower-case to
                // match.
                if (requestedProps != null
                    && requestedProps.Count > 0
                    && !requestedProps.Contains(propName))
                {
                    continue;
                }

                foreach (string lang in supportedLanguages.Keys)
                {
                    // The default language is skipped whatever its case; with {"fr": "_fr", "en":
                    // ""}, a property "label" carrying en and fr attributes yields only
                    // "label_fr".
                    if (propNode.HasAttribute(lang) && !string.Equals(lang, Environment.DefaultLanguageCode, StringComparison.OrdinalIgnoreCase))
                    {
                        string newName = propName + supportedLanguages[lang];
                        string paramName = "@" + newName;
                        SqlParameter sqlParam = new SqlParameter(paramName, SqlDbType.NVarChar);
                        string attrVal = propNode.GetAttribute(lang);
                        // An empty value becomes DBNull, which WriteSql leaves out of the SET
                        // list.
                        if (string.IsNullOrEmpty(attrVal))
                        {
                            sqlParam.Value = DBNull.Value;
                        }
                        else
                        {
                            sqlParam.Value = attrVal;
                        }

                        // A repeated __name within one item makes Add throw ArgumentException,
                        // which Create logs as a failure.
                        updateProps.Add(newName, sqlParam);
                    }
                }
            }

            return updateProps;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower")]
        internal static Hashtable GetRequestedLanguages(XmlNode config)
        {
            Hashtable res = new Hashtable();
            XmlElement langElement = (XmlElement)config.SelectSingleNode("languages");

            if (langElement != null)
            {
                string list = langElement.GetAttribute("list").ToLower();

                if (!string.IsNullOrEmpty(list))
                {
                    string[] langs = list.Split(',');

                    foreach (string curValue in langs)
                    {
                        string lang = curValue.Trim();
                        res[lang] = "_" + lang;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Copies every attribute of the database element into a table keyed by attribute name;
        /// Environment reads the keys db, server, login and pwd from it.
        /// </summary>
        internal static void LoadDatabaseSettings(XmlNode config)
        {
            XmlElement dbElem = (XmlElement)config.SelectSingleNode("./database");

            if (dbElem != null)
            {
                Hashtable settings = new Hashtable();

                foreach (XmlAttribute attr in dbElem.Attributes)
                {
                    settings[attr.Name] = attr.Value;
                }

                Environment.ApplyDatabaseSettings(settings);
            }
            else
            {
                // ApplyDatabaseSettings isn't called on this path, so any overrides applied
                // earlier stay in effect.
                Log("There is no database specified in configuration file. Application configuration settings will be used.");
            }
        }
    }
}
