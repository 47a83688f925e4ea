/*
 * Loads a map from packaged item source_id to package name for each item type, using an SQL query
 * stored as an embedded resource, and keeps each result in memory. GetPackagesForItem checks the
 * cache, builds the resource name from the item type, reads the query text, runs it on the
 * caller's connection and stores the outcome. Each item type therefore reaches the database at
 * most once per provider instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Tools.I18N.ExpImpMLData
{
  public class ItemTypeDataProvider
  {
    /// <summary>
    /// The cache is keyed by the item type exactly as passed in, so "Form" and "FORM" are cached
    /// separately even though both load the same resource.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

    public Dictionary<string, string> GetPackagesForItem(string itemType, SqlConnection connection)
    {
      Dictionary<string, string> packages;
      if (!this.data.TryGetValue(itemType, out packages))
      {
        string sqlRequest = GetSqlRequest(itemType);
        packages = GetPackagedItemsWithSourceId(sqlRequest, connection);
        // The result is cached even when loading failed and the map is empty or partial, so a
        // later call does not retry.
        this.data.Add(itemType, packages);
      }
      return packages;
    }

    private static string GetSqlRequest(string itemType)
    {
      // For example, item type "Form" gives the resource
      // "Aras.Tools.I18N.ExpImpMLData.SQL.FORM_REQUEST.sql". A missing resource yields a null
      // stream, and the StreamReader constructor then throws ArgumentNullException.
      string resourceName = string.Format(
        CultureInfo.InvariantCulture, 
        "Aras.Tools.I18N.ExpImpMLData.SQL.{0}_REQUEST.sql", 
        itemType.ToUpperInvariant());

      string sqlRequest = string.Empty;
       
      // open the embedded SQL resource and read its text
      Stream sqlResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
      using (StreamReader sqlReader = new StreamReader(sqlResourceStream))
      {
        sqlRequest = sqlReader.ReadToEnd();
      }

      return sqlRequest;
    }

    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    private static Dictionary<string, string> GetPackagedItemsWithSourceId(string sqlRequest, SqlConnection connection)
    {
      Dictionary<string, string> packages = new Dictionary<string, string>();
      // The connection must already be open. Only SqlException is caught and logged, so a
      // duplicate source_id, which makes Dictionary.Add throw ArgumentException, propagates to the
      // caller.
      using (SqlCommand sqlCommand = new SqlCommand(sqlRequest, connection))
      {
        try
        {
          using (SqlDataReader reader = sqlCommand.ExecuteReader())
          {
            while (reader.Read())
            {
              packages.Add(reader["source_id"].ToString(), reader["package_name"].ToString());
            }
          }
          LanguageToolMutualMethods.Log("All packaged source items are successfully loaded");
        }
        catch (SqlException ex)
        {
          LanguageToolMutualMethods.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to load all packaged source items. {0} {1}", ex.Message, ex.StackTrace));
        }
      }

      return packages;
    }
  }
}
