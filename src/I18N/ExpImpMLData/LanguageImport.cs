/*
 * Imports translated multilingual values from XML files back into the database, with one UPDATE
 * per Item element. Import walks every .xml file under the data folder, package subfolders
 * included, and treats each file name as an item type name. It looks up that type's table and
 * skips files for types that are not configured or not found. It converts Excel workbook files
 * back to the expected shape and hands the document to ExecuteSql. File access, the connection,
 * language lookup and parameter binding all go through IInjectionData, whose default InjectionData
 * opens its own connection that Dispose releases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Tools.I18N.ExpImpMLData
{
	internal class LanguageImport : IDisposable
	{
		private Hashtable _requestedLanguages;
		/// <summary>
		/// Item type name mapped to its requested properties; an empty dictionary lets every file's
		/// type through, and a type without an entry gets an empty property list.
		/// </summary>
		private readonly Dictionary<string, ArrayList> _itForImport;
		/// <summary>
		/// Import creates it only while it is still null, so a derived class can assign another
		/// source first.
		/// </summary>
		protected IInjectionData _injectionData;

		public LanguageImport(XmlNode config)
		{
			LanguageToolMutualMethods.LoadDatabaseSettings(config);
			_requestedLanguages = LanguageToolMutualMethods.GetRequestedLanguages(config);

			_itForImport = LanguageToolMutualMethods.GetItemTypes(config);
		}

		public void Dispose()
		{
			if (_injectionData != null)
			{
				_injectionData.Dispose();
			}
		}

		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		public void Import()
		{
			if (_injectionData == null)
			{
				_injectionData = new InjectionData();
			}

			LanguageToolMutualMethods.Log("Import started...");
			string[] fileNames = _injectionData.GetFileNames();
			// Null when the database lacks language support; the import then stops, as it has
			// already logged the failure.
			Dictionary<string, string> supportedLanguages = _injectionData.GetSupportedLanguages(ref _requestedLanguages);
			if (supportedLanguages == null)
			{
				return;
			}

			foreach (string fileName in fileNames)
			{
				string itName = Path.GetFileNameWithoutExtension(fileName);

				// The table lookup runs before the filter below, so it queries the database even
				// for files that are then skipped.
				string tableName = _injectionData.GetTableNameFromFileName(itName);

				if (_itForImport.Keys.Count > 0 && !_itForImport.ContainsKey(itName))
				{
					continue;
				}

				// Null when no item type has this name, so files that do not match an item type
				// are ignored.
				if (string.IsNullOrEmpty(tableName))
				{
					continue;
				}

				ArrayList requestedProps;
				if (!_itForImport.TryGetValue(itName, out requestedProps))
				{
					requestedProps = new ArrayList();
				}
				XmlDocument importedXml = _injectionData.GetDocumentFromFileName(fileName);

				// if file is produced by Excel we need to modify it
				XmlNode workSheetNode = importedXml.SelectSingleNode("*[local-name() = 'Workbook']/*[local-name() = 'Worksheet']/*[local-name() = 'Table']");
				if (workSheetNode != null)
				{
					importedXml = LanguageToolMutualMethods.FixExcelChanges(workSheetNode);
				}
				ExecuteSql(importedXml, tableName, requestedProps, supportedLanguages);
			}
			LanguageToolMutualMethods.Log("Import completed successfully.");
		}

		/// <summary>
		/// The only file and database access that Import and ExecuteSql use, so another
		/// implementation can replace the data folder and SQL Server connection.
		/// </summary>
		public interface IInjectionData : IDisposable
		{
			string[] GetFileNames();
			XmlDocument GetDocumentFromFileName(string fileName);
			IDbConnection Connection { get; }
			Dictionary<string, string> GetSupportedLanguages(ref Hashtable requested);
			string GetTableNameFromFileName(string fileName);
			void AddParameter(IDbCommand command, SqlParameter parameter);
		}

		public class InjectionData : IInjectionData
		{
			private SqlConnection _connection;

			/// <summary>
			/// Opens the connection at once; it stays open until Dispose.
			/// </summary>
			public InjectionData()
			{
				LanguageToolMutualMethods.Log("Connect to database {0}", Environment.DatabaseName);
				_connection = new SqlConnection(Environment.DatabaseConnectionString);
				_connection.Open();
			}

			public void Dispose()
			{
				if (_connection != null)
				{
					_connection.Dispose();
				}
			}

			public string[] GetFileNames()
			{
				if (!Directory.Exists(Environment.DataFolder))
					throw new System.IO.DirectoryNotFoundException("Input directory doesn't exists.");
				// Searches subfolders too, so the package folders written by the export are
				// imported alongside the main files.
				return Directory.GetFiles(Environment.DataFolder, "*.xml", SearchOption.AllDirectories);
			}

			public XmlDocument GetDocumentFromFileName(string fileName)
			{
				var importedXml = LanguageToolMutualMethods.CreateXmlDocument();
				importedXml.Load(fileName);
				return importedXml;
			}

			public IDbConnection Connection
			{
				get
				{
					return _connection;
				}
			}

			/// <summary>
			/// Returns null after logging when the database lacks language support, and Import
			/// treats that as a stop.
			/// </summary>
			public Dictionary<string, string> GetSupportedLanguages(ref Hashtable requested)
			{
				if (!Utils.CheckDatabaseForLanguageSupport(_connection))
				{
					LanguageToolMutualMethods.LogException("Import failed.");
					return null;
				}
				return Utils.GetSupportedLanguages(_connection, ref requested);
			}

			public void AddParameter(IDbCommand command, SqlParameter parameter)
			{
				command.Parameters.Add(parameter);
			}

			/// <summary>
			/// Returns the instance_data table name of the item type whose name equals the
			/// argument, or null when no row matches.
			/// </summary>
			public string GetTableNameFromFileName(string fileName)
			{
				const string cmdTxt = "SELECT instance_data FROM [innovator].[ITEMTYPE] WHERE name=@name";

				using (var cmd = new SqlCommand(cmdTxt, _connection))
				{
					cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = fileName;
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							return reader[0].ToString();
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// For each export/Item element, builds an UPDATE on the given table that sets only the
		/// parameters whose value is not DBNull and matches rows by the where parameters plus
		/// is_current. An item with nothing to set gets no statement and is counted nowhere.
		/// Affected rows add to the updated count, while an item that matches no row adds one to
		/// the skipped count and is logged.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private void ExecuteSql(XmlNode importXml, string tableName, IList requestedProps, Dictionary<string, string> supportedLanguages)
		{
			int resUpdated = 0;
			int resNotUpdated = 0;
			var query = new StringBuilder();
			foreach (XmlNode itemNode in importXml.SelectNodes("export/Item"))
			{
				Dictionary<string, SqlParameter> updateParameters = LanguageToolMutualMethods.GetUpdateParameters(itemNode, requestedProps, supportedLanguages);
				Dictionary<string, SqlParameter> whereParameters = LanguageToolMutualMethods.GetWhereParameters(itemNode);

				var neededParamsCount = 0;

				// One builder is reused across items; resetting its length clears the previous
				// statement.
				query.Length = 0;
				query.AppendLine("UPDATE [innovator]." + QuoteIdentifier(tableName) + " SET ");
				foreach (KeyValuePair<string, SqlParameter> par in updateParameters)
				{
					if (par.Value.Value != DBNull.Value)
					{
						query.Append(neededParamsCount > 0 ? ", " : String.Empty);
						query.Append(QuoteIdentifier(par.Key) + " = " + par.Value.ParameterName);
						neededParamsCount++;
					}
				}

				if (neededParamsCount > 0)
				{
					query.Append(" WHERE ");
					foreach (KeyValuePair<string, SqlParameter> par in whereParameters)
					{
						// Each condition is followed by AND, which the final is_current test
						// completes, as in "[x] = @x AND  is_current = @is_current".
						query.Append(QuoteIdentifier(par.Key) + " = " + par.Value.ParameterName);
						query.Append(" AND ");
					}

					query.AppendLine(" is_current = @is_current");
					using (IDbCommand cmd = _injectionData.Connection.CreateCommand())
					{	
						cmd.CommandText = query.ToString();

						// Binds the same non-DBNull parameters that were written into SET, which
						// keeps the SQL text and its parameters in step.
						foreach (KeyValuePair<string, SqlParameter> par in updateParameters)
						{
							if (par.Value.Value != DBNull.Value)
							{
								_injectionData.AddParameter(cmd, par.Value);
							}
						}
						foreach (KeyValuePair<string, SqlParameter> par in whereParameters)
						{
							_injectionData.AddParameter(cmd, par.Value);
						}

						// The value 1 is sent as a Char parameter, so only rows whose is_current
						// is '1' are updated.
						var isCurrentParam = new SqlParameter("@is_current", SqlDbType.Char);
						isCurrentParam.Value = 1;
						_injectionData.AddParameter(cmd, isCurrentParam);

						int count = cmd.ExecuteNonQuery();
						if (count > 0)
						{ // updated
							resUpdated += count;
						}
						else
						{ // not updated
							resNotUpdated++;
							LanguageToolMutualMethods.Log("Item not found in database: " + itemNode.OuterXml, LogLevel.High);
						}
					}
				}
			}
			LanguageToolMutualMethods.Log("{0} row(s) updated for '{1}' itemtype.", resUpdated, tableName);
			if (resNotUpdated > 0)
			{
				LanguageToolMutualMethods.Log("Update skipped for {0} item(s).", resNotUpdated);
			}
		}

		/// <summary>
		/// Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]".
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
