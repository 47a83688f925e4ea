/*
 * Maps source ids to package names for an item type. The data is loaded once per type name by
 * running a SQL script embedded in the assembly, and the result is cached in this instance. The
 * script's resource name comes from the upper-cased type name, and its result set must contain
 * source_id and package_name columns. A SqlException is logged, and the rows read before the
 * failure are returned and cached like a full result.
 */
using Aras.Tools.I18N.ExpImpMLData.Properties;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Aras.Tools.I18N.ExpImpMLData
{
    public class ItemTypeDataProvider
    {
        /// <summary>
        /// Cache keyed by the type name exactly as passed, so "Field" and "FIELD" are loaded
        /// separately even though they read the same script.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

        public Dictionary<string, string> GetPackagesForItem(string itemType, SqlConnection connection)
        {
            {
                if (!data.TryGetValue(itemType, out Dictionary<string, string> packages))
                {
                    // The connection must already be open, since ExecuteReader doesn't open it.
                    string sqlRequest = GetSqlRequest(itemType);
                    packages = GetPackagedItemsWithSourceId(sqlRequest, connection);
                    data.Add(itemType, packages);
                }
                
                return packages;
            }
        }

        private static string GetSqlRequest(string itemType)
        {
            // Example: "Field" gives resource
            // "Aras.Tools.I18N.ExpImpMLData.SQL.FIELD_REQUEST.sql"; the leading string.Empty
            // argument adds nothing.
            string resourcePath = string.Format(CultureInfo.InvariantCulture, "{0}Aras.Tools.I18N.ExpImpMLData.SQL.{1}_REQUEST.sql", string.Empty, itemType.ToUpperInvariant());
            string requestSql = string.Empty;
            // GetManifestResourceStream returns null when no resource has that name, and the
            // StreamReader constructor then throws ArgumentNullException.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);

            using (StreamReader reader = new StreamReader(stream))
            {
                requestSql = reader.ReadToEnd();
            }

            return requestSql;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static Dictionary<string, string> GetPackagedItemsWithSourceId(string sqlRequest, SqlConnection connection)
        {
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();

            using (System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlRequest, connection))
            {
                try
                {
                    using (System.Data.SqlClient.SqlDataReader reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // source_id must be unique in the result, because Add throws
                            // ArgumentException on a repeat, and only SqlException is caught
                            // below.
                            resultDictionary.Add(reader["source_id"].ToString(), reader["package_name"].ToString());
                        }
                    }

                    LanguageToolMutualMethods.Log("All packaged source items are successfully loaded");
                }
                catch (SqlException ex)
                {
                    LanguageToolMutualMethods.LogException(String.Format(CultureInfo.InvariantCulture, "Failed to load all packaged source items. {0} {1}", ex.Message, ex.StackTrace));
                }
            }

            return resultDictionary;
        }
    }
}
