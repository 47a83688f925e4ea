/*
 * Helpers that inspect the SQL Server database for its language table. One verifies that the table
 * and its code and suffix columns exist. Another reads which languages the table holds, together
 * with their suffixes. Missing pieces are reported through LogManager at Low level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace Aras.Tools.I18N.ExpImpMLData
{
    internal static class Utils
    {
        /// <summary>
        /// Returns code-to-suffix pairs for languages that are both in the table and requested, or
        /// all languages when the requested set is empty. Each returned suffix is then written back
        /// into requestedLanguages, while requested codes missing from the table keep their old
        /// values. Example: requested {de}, with rows (en, _en) and (de, _de), gives {de: _de}.
        /// </summary>
        internal static Dictionary<string, string> GetSupportedLanguages(SqlConnection connection, ref Hashtable requestedLanguages)
        {
            Dictionary<string, string> supportedLanguages = new Dictionary<string, string>(10);
            using (SqlCommand command = new SqlCommand("SELECT code, suffix FROM [innovator].[LANGUAGE]", connection))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string languageCode = reader["code"].ToString();
                        if (requestedLanguages.ContainsKey(languageCode) || requestedLanguages.Keys.Count == 0) // requested language is in supported languages list
                        {
                            // Indexer assignment, so a code that appears twice keeps the suffix
                            // from the later row.
                            supportedLanguages[languageCode] = reader["suffix"].ToString();
                        }
                    }
                }
            }

            foreach (string code in supportedLanguages.Keys)
            {
                requestedLanguages[code] = supportedLanguages[code];
            }

            return supportedLanguages;
        }

        /// <summary>
        /// Returns true only when a LANGUAGE table exists and has both a code column and a suffix
        /// column. Each failed check is logged at Low level, so it always shows.
        /// </summary>
        internal static bool CheckDatabaseForLanguageSupport(SqlConnection connection)
        {
            //Check if database contains languages table.
            int languageTableId = -1;
            // LIKE without wildcards matches the whole name; only the first row's id is read, and
            // -1 stays as the not-found marker.
            using (SqlCommand command = new SqlCommand("SELECT id FROM [sysobjects] WHERE name LIKE 'LANGUAGE'", connection))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        languageTableId = reader.GetInt32(0);
                    }
                }
            }

            if (languageTableId == -1)
            {
                LogException(string.Format(CultureInfo.InvariantCulture, "Database doesn't contain '{0}.LANGUAGE' table.", Environment.SqlServerLogin));
                return false;
            }

            // && short-circuits: when code is missing, suffix is not checked, so at most one
            // column message is logged.
            return GetColumnExistence(connection, languageTableId, "code") && GetColumnExistence(connection, languageTableId, "suffix");
        }

        /// <summary>
        /// Looks up the column by table id and name in syscolumns, passing both as parameters; any
        /// returned row counts as the column existing.
        /// </summary>
        private static bool GetColumnExistence(SqlConnection connection, int tableId, string columnName)
        {
            using (SqlCommand command = new SqlCommand("SELECT name FROM [syscolumns]  WHERE id = @id AND  name LIKE @name", connection))
            {
                command.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = tableId;
                command.Parameters.Add("@name", System.Data.SqlDbType.NChar).Value = columnName;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        LogException("Database table 'LANGUAGE' doesn't contain required column '" + columnName + "'.");
                        return false;
                    }
                }
            }

            return true;
        }

        #region Log exceptions

        private static void LogException(string msg)
        {
            LogManager.Log(msg, LogLevel.Low);
        }

        #endregion
    }
}
