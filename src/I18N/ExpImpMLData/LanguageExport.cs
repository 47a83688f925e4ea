/*
 * Exports multilingual property values from an Innovator SQL Server database into XML files in the
 * data folder, one file per item type. The constructor reads the configuration: which item types
 * to export, optional property lists, raw where clauses and the requested languages, with English
 * always added. Export then opens one connection and resolves the supported languages and the
 * requested packages. For each exportable item type it loads the multilingual columns and sends
 * each row's XML either to the main export document or to the document of the package that holds
 * it. It prunes empty content, then writes the main file plus one file per package folder that
 * received items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Tools.I18N.ExpImpMLData
{
	internal class LanguageExport
	{
		/// <summary>
		/// Maps a language code to the column suffix added to a multilingual property name; a
		/// suffix such as "_en" turns "name" into the column "name_en". Export sets it from the
		/// database and the internal constructor sets it directly; PostProcessExportedResult reads
		/// it, so it must be set before that is called.
		/// </summary>
		private Dictionary<string, string> _supportedLanguages;
		/// <summary>
		/// Requested language codes, passed by ref to Utils.GetSupportedLanguages so that call can
		/// update them before items are turned into XML with them.
		/// </summary>
		private Hashtable _requestedLanguages;
		/// <summary>
		/// Item type name mapped to an ArrayList of lower-cased property names; an empty list means
		/// all multilingual properties of that type.
		/// </summary>
		private readonly Hashtable _itForExport;
		/// <summary>
		/// Item type name mapped to a " where ..." text taken verbatim from the configuration, or
		/// to an empty string; it is appended directly to the item select query.
		/// </summary>
		private readonly Hashtable _whereConditionsForIt;
		private readonly XmlNode _exportConfig;

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
		public LanguageExport(XmlNode exportConfig)
		{
			_exportConfig = exportConfig;

			LanguageToolMutualMethods.LoadDatabaseSettings(exportConfig);
			_requestedLanguages = LanguageToolMutualMethods.GetRequestedLanguages(exportConfig);
			// English is always requested, with the "_en" suffix, whatever the configuration
			// lists.
			_requestedLanguages["en"] = "_en";

			_itForExport = new Hashtable();
			_whereConditionsForIt = new Hashtable();

			// get ItemTypes for export (if any)
			foreach (XmlElement itemtypeNode in exportConfig.SelectNodes("itemtype"))
			{
				string itName = itemtypeNode.GetAttribute("name");

				XmlElement node = (XmlElement)itemtypeNode.SelectSingleNode("properties");
				ArrayList props = new ArrayList();
				if (node != null)
				{
					// Property names are lower-cased, split on commas and trimmed, so
					// "name, description" yields "name" and "description".
					string propList = node.GetAttribute("list").Trim().ToLowerInvariant();
					if (!string.IsNullOrEmpty(propList))
					{
						props = new ArrayList(Array.ConvertAll(propList.Split(','), prop => prop.Trim()));
					}
				}
				// A repeated itemtype name in the configuration overwrites the earlier entry's
				// properties and where clause.
				_itForExport[itName] = props;

				var where = string.Empty;
				XmlElement whereNode = (XmlElement)itemtypeNode.SelectSingleNode("where");
				if (whereNode != null)
				{
					string whereConditions = whereNode.InnerText;
					if (!string.IsNullOrEmpty(whereConditions))
					{
						where = " where " + whereConditions;
					}
				}
				_whereConditionsForIt[itName] = where;
			}
		}

		/// <summary>
		/// Sets the supported-language map without running Export, so PostProcessExportedResult can
		/// be called on its own; Export replaces this value when it runs.
		/// </summary>
		internal LanguageExport(XmlNode exportConfig, Dictionary<string, string> supportedLanguages)
            : this(exportConfig)
        {
            _supportedLanguages = supportedLanguages;
        }

		/// <summary>
		/// Returns the names of ml_string properties whose source is an item type matched by
		/// itName; an empty result means the type has nothing to export.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private static StringCollection GetMlPropertiesForIt(SqlConnection con, string itName)
		{
			const string query = "SELECT name FROM [innovator].[PROPERTY] " +
						"WHERE data_type like 'ml_string' AND " +
						"( source_id in (SELECT id FROM [innovator].[ITEMTYPE] " +
						"WHERE name like @itName ))";
			using (var cmd = new SqlCommand(query, con))
			{
				cmd.Parameters.Add("@itName", SqlDbType.NVarChar).Value = (object)itName ?? DBNull.Value;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					StringCollection props = new StringCollection();
					while (reader.Read())
					{
						props.Add((string)reader[0]);
					}
					return props;
				}
			}
		}

		/// <summary>
		/// Builds one ItemType for each configured name that has at least one multilingual
		/// property. Requested property names are kept only if they are among the type's ml_string
		/// properties; the others are logged and dropped, and an empty request takes all of them.
		/// The required columns plus is_relationship are then read from the itemtype row. If no row
		/// matches, the type is still added with empty required values and IsRelationship false. A
		/// SqlException raised while reading rows logs the failure and skips only that type.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private ICollection GetExportItemTypes(SqlConnection connection)
		{
			ArrayList items = new ArrayList();
			foreach (string itName in _itForExport.Keys)
			{
				ArrayList propertiesForIt = new ArrayList();
				StringBuilder reqProps = new StringBuilder();
				foreach (string prop in ItemType.RequiredProperties)
				{
					reqProps.AppendFormat(CultureInfo.InvariantCulture, "{0},", prop);
				}
				StringCollection multilingualProps = GetMlPropertiesForIt(connection, itName);
				if (multilingualProps.Count == 0)
				{
					LanguageToolMutualMethods.Log("ItemType '{0}' doesn't have multilingual properties.", itName);
					continue;
				}

				if (((ArrayList)_itForExport[itName]).Count > 0)
				{
					foreach (string prop in ((ArrayList)_itForExport[itName]))
					{
						// StringCollection.Contains compares exactly, so configured names, which
						// are lower-cased, match only property names stored in lower case.
						if (multilingualProps.Contains(prop))
						{
							propertiesForIt.Add(prop);
						}
						else
						{
							LanguageToolMutualMethods.Log("Property {0} specified for {1} itemtype doesn't exist or is not a multilingual.", prop, itName);
						}
					}
				}
				else
				{
					propertiesForIt.AddRange(multilingualProps);
				}

				string reqPropList = reqProps.ToString();
				// Drops the trailing comma, so "a,b," becomes "a,b"; this needs at least one
				// required property, because Substring fails on an empty string.
				reqPropList = reqPropList.Substring(0, reqPropList.Length - 1);
				string queryItem = string.Format(CultureInfo.InvariantCulture, "select {0}, is_relationship from [innovator].[itemtype] where name like @itName", reqPropList);
				using (var cmd = new SqlCommand(queryItem, connection))
				{
					cmd.Parameters.Add("@itName", SqlDbType.NVarChar).Value = (object)itName ?? DBNull.Value;
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						try
						{
							bool isRelationship = false;
							Hashtable requiredProps = new Hashtable();
							// If several itemtype rows match the name, the values of the last row
							// win.
							while (reader.Read())
							{
								foreach (string prop in ItemType.RequiredProperties)
								{
									requiredProps[prop] = reader[prop];
								}
								isRelationship = string.Equals(reader["is_relationship"].ToString(), "1", StringComparison.OrdinalIgnoreCase);
							}
							items.Add(new ItemType(itName, isRelationship, requiredProps, propertiesForIt));
							LanguageToolMutualMethods.Log(string.Format(CultureInfo.InvariantCulture, "ItemType '{0}' successfully loaded.", itName));
						}
						catch (SqlException ex)
						{
							LanguageToolMutualMethods.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to load ItemType '{0}': {1}", itName, ex.Message));
						}
					}
				}
			}
			return items;
		}


		/// <summary>
		/// Reads every row of the item type's table, selecting its required export columns plus one
		/// column per multilingual property and supported language, filtered by the configured
		/// where clause. For example, properties name and description with two languages add four
		/// language columns after the required ones. Each row becomes an ItemData keyed by column
		/// name. Unlike the other loaders, this one logs a SqlException and rethrows it, which ends
		/// the whole export.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private ICollection GetExportItemsForIt(SqlConnection connection, ItemType itemType)
		{
			ArrayList items = new ArrayList();
			string format = "SELECT {0} FROM [innovator].[{1}]{2}";
			if (itemType.IsRelationship)
			{
				// Relationship rows are grouped by their source item and then ordered by keyed
				// name, which gives a stable order in the output file.
				format += " ORDER BY source_id, keyed_name";
			}
			List<string> reqQueryParts = new List<string>(itemType.RequiredItemPropertiesForExport);
			foreach (string prop in itemType.MultilingualProperties)
			{
				foreach (string lang in _supportedLanguages.Keys)
				{
					string selectItem = prop + _supportedLanguages[lang];
					reqQueryParts.Add(selectItem);
				}
			}

			// InstanceData names the table; the where text is inserted as written, so it must be
			// valid SQL for that table.
			string query = string.Format(CultureInfo.InvariantCulture, format, string.Join(",", reqQueryParts.ToArray()), itemType.InstanceData, _whereConditionsForIt[itemType.Name]);
			using (var cmd = new SqlCommand(query, connection))
			{
				try
				{
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							ItemData item = new ItemData(itemType);
							foreach (string prop in reqQueryParts)
							{
								item[prop] = reader[prop];
							}
							items.Add(item);
						}
					}
				}
				catch (SqlException ex)
				{
					LanguageToolMutualMethods.LogException("Failed to export items of the '{0}' itemtype: {1} {2}", itemType.Name, ex.Message, ex.StackTrace);
					throw;
				}
			}
			return items;
		}

        /// <summary>
        /// Returns true as soon as any non-English language has a property whose English value is
        /// present but whose translation is empty or identical to it; English "Part" with a
        /// translation of "Part" or null counts as missing, while an empty English value never
        /// does.
        /// </summary>
        private static bool ItemHasElementsThatMissTranslations(ItemData item, ArrayList translatableProperties, IDictionary<string, string> languageCodes)
		{
			foreach (string language in languageCodes.Keys)
			{
				if (string.Equals(language, "en", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				foreach (string prop in translatableProperties)
				{
					string englishPropVal = (string)item[prop];
					string langPropVal = (string)item[prop + languageCodes[language]];
					if (!string.IsNullOrEmpty(englishPropVal) && (string.Equals(englishPropVal, langPropVal) || string.IsNullOrEmpty(langPropVal)))
					{
						return true;
					}
				}
			}


			return false;
		}

		/// <summary>
		/// Runs the whole export over a single connection and returns early, after logging, when
		/// the database lacks language support. Packages are created once and reused across item
		/// types, each keeping a separate document per item type.
		/// </summary>
		public void Export()
		{
			LanguageToolMutualMethods.Log("Export started...");

			if (!Directory.Exists(Environment.DataFolder))
			{
				Directory.CreateDirectory(Environment.DataFolder);
			}

			LanguageToolMutualMethods.Log("Connect to database {0}", Environment.DatabaseName);
			using (var connection = new SqlConnection(Environment.DatabaseConnectionString))
			{
				connection.Open();
				var itemTypeDataProvider = new ItemTypeDataProvider();

				if (!Utils.CheckDatabaseForLanguageSupport(connection))
				{
					LanguageToolMutualMethods.LogException("Export failed.");
					return;
				}

				// Must run before any item is read, because GetExportItemsForIt and
				// PostProcessExportedResult build column names from this map.
				_supportedLanguages = Utils.GetSupportedLanguages(connection, ref _requestedLanguages);
				Hashtable packages = GetRequestedPackages(connection);

				foreach (ItemType itemType in GetExportItemTypes(connection))
				{
					XmlDocument doc = LanguageToolMutualMethods.CreateXmlDocument();

					XmlNode root = doc.CreateNode(XmlNodeType.Element, "export", "");

					// Keyed by config_id: GetItemsInPackage returns package element ids, which its
					// join matches against config_id, and items are looked up below by their
					// config_id. When several packages hold the same item, the last one iterated
					// wins.
					var itemToPackage = new Dictionary<string, Package>();

					// load items in packages
					foreach (Package package in packages.Values)
					{
						foreach (ItemData item in GetItemsInPackage(connection, itemType, package.Name))
						{
							string itemId = (string)item["id"];
							itemToPackage[itemId] = package;
						}
					}

					ICollection items = GetExportItemsForIt(connection, itemType);
					foreach (ItemData item in items)
					{
						XmlNode node;
						string configId = (string)item["config_id"];
						// For special-export types the package is found through the item's
						// source_id instead, and only when that package was requested; a match
						// overrides any mapping found above.
						if (itemType.IsSpecialExport)
						{
							Dictionary<string, string> packageByItem = itemTypeDataProvider.GetPackagesForItem(itemType.Name, connection);
							string packageName;
							if (packageByItem.TryGetValue(item["source_id"].ToString(), out packageName) && packages.ContainsKey(packageName))
							{
								itemToPackage[configId] = (Package)packages[packageName];                                    
							}
						}
						
						// Items outside every requested package go to the main document; packaged
						// items go to that package's per-type document, which is created on first
						// use.
						if (!itemToPackage.ContainsKey(configId))
						{
							node = root.AppendChild(item.ToXmlNode(doc, _requestedLanguages));
						}
						else
						{
							Package package = itemToPackage[configId];
							XmlNode packageRoot = package.GetXmlForPackagedItemType(itemType.Name);
							node = packageRoot.AppendChild(item.ToXmlNode(packageRoot.OwnerDocument, _requestedLanguages));
						}

                        // Runs after the node is attached, so it can detach the node from its
                        // parent when nothing is left to translate.
                        PostProcessExportedResult(itemType, item, node);
					}

					// Only packages that received an Item element for this type get a file,
					// written to a folder named after the package.
					foreach (Package package in packages.Values)
					{
						if (!package.HasItems(itemType.Name))
						{
							continue;
						}
						string packageFolder = Path.Combine(Environment.DataFolder, package.Name);
						if (!Directory.Exists(packageFolder))
						{
							Directory.CreateDirectory(packageFolder);
						}

						CommonMethods.SaveToFile(Path.Combine(packageFolder, itemType.Name + ".xml"), package.GetXmlForPackagedItemType(itemType.Name).OwnerDocument);
					}

					// The root is attached last, after all item nodes are added and pruned, and
					// the main file is written even when it holds no items.
					doc.AppendChild(root);
					CommonMethods.SaveToFile(Path.Combine(Environment.DataFolder, itemType.Name + ".xml"), doc);
				}
			}
			LanguageToolMutualMethods.Log("Export completed successfully.");
		}

        /// <summary>
        /// Cleans up one exported item node. For each non-English language, a multilingual property
        /// whose English and translated values are both empty has its property element, matched by
        /// the __name attribute, removed. An item that still misses a translation is written to the
        /// log at low level. An item node left with no property element is removed from its parent.
        /// </summary>
        internal void PostProcessExportedResult(ItemType itemType, ItemData item, XmlNode node)
        {
	        foreach (string lang in _supportedLanguages.Keys)
	        {
		        if (string.Equals(lang, "en", StringComparison.OrdinalIgnoreCase))
		        {
			        continue;
		        }
		        foreach (string prop in itemType.MultilingualProperties)
		        {
			        string englishPropVal = (string)item[prop];
			        string langPropVal = (string)item[prop + _supportedLanguages[lang]];
			        if (!string.IsNullOrEmpty(englishPropVal) || !string.IsNullOrEmpty(langPropVal))
			        {
				        continue;
			        }

			        // Only the first matching child is removed; later languages that hit the same
			        // property find nothing and leave the node unchanged.
			        XmlNode totallyEmptyProperty = node.SelectSingleNode("property[@__name='" + prop + "']");
			        if (totallyEmptyProperty != null)
			        {
				        node.RemoveChild(totallyEmptyProperty);
			        }
		        }
	        }


	        if (ItemHasElementsThatMissTranslations(item, itemType.MultilingualProperties, _supportedLanguages))
	        {
		        LogManager.Log(node.OuterXml, LogLevel.Low);
	        }

	        if (ItemNodeHasNoElementsWithTranslations(node))
	        {
		        // ParentNode is null when the node was never attached, and then nothing is
		        // removed.
		        node.ParentNode?.RemoveChild(node);
	        }
        }

        /// <summary>
        /// An item counts as empty when it has no direct child element named property.
        /// </summary>
        private static bool ItemNodeHasNoElementsWithTranslations(XmlNode node)
        {
	        return node.SelectSingleNode("property") == null;
        }

		/// <summary>
		/// Lists the items of the given type that belong to the named package, joining package
		/// elements to their groups and definitions and to the type's table on config_id. Each
		/// result holds only id, the package element id, and source_id, which is the id of the
		/// matched row. A SqlException is logged, and whatever was read up to that point is
		/// returned.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private static ICollection GetItemsInPackage(SqlConnection connection, ItemType it, string package)
		{
			var items = new ArrayList();
			string sql = string.Format(CultureInfo.InvariantCulture, @"SELECT pe.ELEMENT_ID, itemType.id AS SOURCE_ID FROM [innovator].[PACKAGEELEMENT] AS pe 
                INNER JOIN [innovator].[PACKAGEGROUP] AS pg 
                INNER JOIN [innovator].[PACKAGEDEFINITION] AS pd 
                ON pg.SOURCE_ID = pd.ID ON pe.SOURCE_ID = pg.ID
                INNER JOIN [innovator].[{0}] AS itemType ON pe.ELEMENT_ID = itemType.config_id
                WHERE (pd.NAME LIKE @package)", it.InstanceData);

			using (var cmd = new SqlCommand(sql, connection))
			{
				cmd.Parameters.Add("@package", SqlDbType.NVarChar).Value = (object)package ?? DBNull.Value;
				try
				{
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							var item = new ItemData(it);

							item["id"] = reader["ELEMENT_ID"];
							item["source_id"] = reader["SOURCE_ID"];

							items.Add(item);
						}
					}
					LanguageToolMutualMethods.Log(string.Format(CultureInfo.InvariantCulture, "{0} items of '{1}' ItemType from package '{2}' successfully loaded.", items.Count, it.Name, package));
				}
				catch (SqlException ex)
				{
					LanguageToolMutualMethods.LogException("Failed to export items of the '{0}' itemtype of '{3}' package: {1} {2}", it.Name, ex.Message, ex.StackTrace, package);
				}
			}
			return items;
		}

		/// <summary>
		/// Reads the list attribute of the packages element: "*" loads every package name from the
		/// database, and any other value is split on commas and trimmed, so "A, B" gives A and B.
		/// Names are keys, so duplicates yield one Package. With no element or an empty list no
		/// package is used, and all items go to the main files.
		/// </summary>
		private Hashtable GetRequestedPackages(SqlConnection connection)
		{
			var packages = new Hashtable();

			// get packages for export (if any)
			XmlElement packagesNode = (XmlElement)_exportConfig.SelectSingleNode("packages");
			if (packagesNode != null)
			{
				string pkgList = packagesNode.GetAttribute("list");
				if (!string.IsNullOrEmpty(pkgList))
				{
					ICollection pkgs;
					if (pkgList == "*")
					{
						pkgs = GetAllPackages(connection);
					}
					else
					{
						pkgs = pkgList.Split(',');
					}

					foreach (string pkg in pkgs)
					{
						string name = pkg.Trim();
						packages[name] = new Package(name, "export");
					}
				}
			}
			return packages;
		}

		/// <summary>
		/// On a SqlException, logs it and returns the names read so far.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private static ICollection GetAllPackages(SqlConnection connection)
		{
			var packages = new ArrayList();
			using (var cmd = new SqlCommand("SELECT NAME FROM [innovator].[PACKAGEDEFINITION]", connection))
			{
				try
				{
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							packages.Add(reader["NAME"]);
						}
					}
					LanguageToolMutualMethods.Log("All package names are successfully loaded");
				}
				catch (SqlException ex)
				{
					LanguageToolMutualMethods.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to load all package names. {0} {1}", ex.Message, ex.StackTrace));
				}
			}
			return packages;
		}

		/// <summary>
		/// A struct, but its copies share the same dictionary reference, so per-type documents
		/// built through a copy unboxed from the Hashtable are visible to every later copy.
		/// </summary>
		private struct Package
		{
			public readonly string Name;
			private readonly string rootNodeName;
			private readonly Dictionary<string, XmlNode> xmlsForPackagedItemTypes;

			public Package(string name,
				string rootNodeName)
			{
				Name = name;
				this.rootNodeName = rootNodeName;
				xmlsForPackagedItemTypes = new Dictionary<string, XmlNode>();
			}

			/// <summary>
			/// Lazily creates, for each item type, a separate XmlDocument whose root element is
			/// named rootNodeName and returns that root; later calls return the same root.
			/// </summary>
			public XmlNode GetXmlForPackagedItemType(string itemType)
			{
				XmlNode root;
				if (!xmlsForPackagedItemTypes.TryGetValue(itemType, out root))
				{
					XmlDocument itemDoc = LanguageToolMutualMethods.CreateXmlDocument();
					root = itemDoc.CreateNode(XmlNodeType.Element, rootNodeName, "");
					itemDoc.AppendChild(root);
					xmlsForPackagedItemTypes.Add(itemType, root);
				}
				return root;
			}

			/// <summary>
			/// Searches anywhere in the document for an Item element; calling it creates an empty
			/// document for the type if none exists yet.
			/// </summary>
			public bool HasItems(string itemType)
			{
				return GetXmlForPackagedItemType(itemType).SelectSingleNode("//Item") != null;
			}
		}
	}
}
