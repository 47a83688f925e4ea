/*
 * Runs -export against the seeded database and reads the written XML files back to check where
 * each item lands, which properties and languages it keeps, and what the tool prints. An item goes
 * to a file named after its type, inside a folder for its package when it has one, or else at the
 * top of the export folder. Property, Value, Filter Value and Field items are placed by the
 * package of their source item. Items and Keys load those files, and sorting the keys keeps the
 * assertions independent of export order.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Aras.Tools.I18N.ExpImpMLData.Tests
{
    /// <summary>
    /// Exports from the stand-in database of stubs/host.sql: the package Core holds the item type
    /// Part, the list Colors and the form Part; the package Extra holds the item type Document.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Shared by the first and last tests. Value carries a SQL condition in &lt;where&gt; that
        /// limits which of its rows are exported.
        /// </summary>
        private const string ItemTypes =
            "<itemtype name=\"ItemType\"/><itemtype name=\"Property\"/><itemtype name=\"List\"/>" +
            "<itemtype name=\"Value\"><where>is_current = '1'</where></itemtype>" +
            "<itemtype name=\"Filter Value\"/><itemtype name=\"Field\"/>";

        /// <summary>
        /// Paths are relative to the export folder, for example "Core/Value.xml". XDocument.Load
        /// throws if the file was not written.
        /// </summary>
        private static XElement[] Items(string folder, string file)
        {
            return XDocument.Load(Path.Combine(folder, file)).Root.Elements("Item").ToArray();
        }

        /// <summary>
        /// An item without the attribute yields null through the explicit string cast. The keys are
        /// sorted with the default string comparer, so IT_FIELD comes before IT_FILTER_VALUE.
        /// </summary>
        private static string[] Keys(string folder, string file, string attribute = "config_id")
        {
            return Items(folder, file).Select(item => (string)item.Attribute(attribute)).OrderBy(key => key).ToArray();
        }

        [Fact]
        public void ExportWritesEachItemToItsTypeOrPackageFile()
        {
            string folder = Tool.NewFolder();
            string config = Tool.WriteConfig(Tool.DatabaseElement(Tool.Database) + "<languages list=\"de,fr\"/><packages list=\"*\"/>" + ItemTypes);

            // The export must still succeed when -db:nowhere is given next to the database element
            // of the config file.
            Tool.Result result = Tool.Run("-export", "-folder:" + folder, "-config_file:" + config, "-db:nowhere");

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Export completed successfully.", result.Output);
            // The connection string password must not be echoed into the output.
            Assert.DoesNotContain("pwd=" + Tool.Password, result.Output);
            Assert.Contains("ItemType 'List' doesn't have multilingual properties.", result.Output);
            // With no multilingual properties, List gets a message and no file.
            Assert.False(File.Exists(Path.Combine(folder, "List.xml")));

            // Every ItemType row outside a package goes to the top-level file, including IT_FORM,
            // although Form is not one of the configured types. Part and Document go to the
            // folders of their packages.
            Assert.Equal(new[] { "IT_FIELD", "IT_FILTER_VALUE", "IT_FORM", "IT_ITEMTYPE", "IT_LIST", "IT_PROPERTY", "IT_VALUE" }, Keys(folder, "ItemType.xml"));
            Assert.Equal(new[] { "IT_PART" }, Keys(folder, "Core/ItemType.xml"));
            Assert.Equal(new[] { "IT_DOCUMENT" }, Keys(folder, "Extra/ItemType.xml"));
            XElement label = Items(folder, "ItemType.xml").Single(item => (string)item.Attribute("config_id") == "IT_PROPERTY").Element("property");
            // English is written as en even though the configured languages are only de and fr,
            // and __name holds the property name.
            Assert.Equal(new[] { "label", "Property", "Eigenschaft", "Propriété" }, new[] { "__name", "en", "de", "fr" }.Select(name => (string)label.Attribute(name)));

            // Property, Value, Filter Value and Field follow the package of their source item.
            Assert.Equal(new[] { "description", "item_number" }, Keys(folder, "Core/Property.xml", "name"));
            Assert.Equal(new[] { "V_RED" }, Keys(folder, "Core/Value.xml"));
            Assert.Equal(new[] { "FV_RED" }, Keys(folder, "Core/Filter Value.xml"));
            Assert.Equal(new[] { "FL_NUMBER" }, Keys(folder, "Core/Field.xml"));
            Assert.Equal(new[] { "FV_LARGE" }, Keys(folder, "Filter Value.xml"));
            Assert.Equal(new[] { "FL_TITLE" }, Keys(folder, "Field.xml"));

            // <where> leaves out the old generation of Red; Empty has no text in any language.
            Assert.Equal(new[] { "V_SMALL" }, Keys(folder, "Value.xml"));
            // The exported item is also printed. Languages appear as de, en and fr, and fr is
            // written empty because de and en have text.
            Assert.Contains("<Item type=\"Value\" keyed_name=\"Small\" config_id=\"V_SMALL\"><property __name=\"label\" de=\"Klein\" en=\"Small\" fr=\"\" /></Item>", result.Output);
            Assert.DoesNotContain("keyed_name=\"Red\" config_id=\"V_RED\"><property", result.Output);

            // A default_value empty in every language is dropped, and so is Document's title,
            // which is left with no property at all.
            XElement itemTypeLabel = Items(folder, "Property.xml").Single(item => (string)item.Attribute("source_id") == "IT_ITEMTYPE");
            // Only label is left for the ItemType source item.
            Assert.Equal(new[] { "label" }, itemTypeLabel.Elements("property").Select(property => (string)property.Attribute("__name")));
            // Both multilingual properties of description are kept.
            Assert.Equal(2, Items(folder, "Core/Property.xml").Single(item => (string)item.Attribute("name") == "description").Elements("property").Count());
            Assert.False(File.Exists(Path.Combine(folder, "Extra", "Property.xml")));
            Assert.DoesNotContain(Items(folder, "Property.xml"), item => (string)item.Attribute("source_id") == "IT_DOCUMENT");
        }

        [Fact]
        public void ExportWithCommandLineDatabaseNamedPackageAndPropertyList()
        {
            string folder = Tool.NewFolder();
            // The config has no database element, one language, only the Core package, and one
            // property name that does not exist.
            string config = Tool.WriteConfig("<languages list=\"de\"/><packages list=\"Core\"/><itemtype name=\"ItemType\"/><itemtype name=\"Property\"><properties list=\"label,nothing\"/></itemtype>");

            Tool.Result result = Tool.Run("-export", "-folder:" + folder, "-config_file:" + config);

            Assert.Equal(0, result.ExitCode);
            // A missing database element is reported but does not fail the export, since the exit
            // code is 0.
            Assert.Contains("There is no database specified in configuration file.", result.Output);
            Assert.Contains("Property nothing specified for Property itemtype doesn't exist or is not a multilingual.", result.Output);
            // When only Core is listed, Document's item type is written to the top level, and no
            // Extra folder is created.
            Assert.Contains("IT_DOCUMENT", Keys(folder, "ItemType.xml"));
            Assert.False(Directory.Exists(Path.Combine(folder, "Extra")));
            XElement description = Items(folder, "Core/Property.xml").Single(item => (string)item.Attribute("name") == "description");
            XElement label = Assert.Single(description.Elements("property"));
            // The properties list keeps only label. fr is absent because de is the only configured
            // language, while en is still written.
            Assert.Equal(new[] { "label", "Description", "Beschreibung", null }, new[] { "__name", "en", "de", "fr" }.Select(name => (string)label.Attribute(name)));
        }

        [Fact]
        public void ExportFailsWithoutTheLanguageTable()
        {
            string folder = Tool.NewFolder();
            // This suffix names a database that has no LANGUAGE table.
            string config = Tool.WriteConfig(Tool.DatabaseElement(Tool.Database + "_nolanguage") + ItemTypes);

            Tool.Result result = Tool.Run("-export", "-folder:" + folder, "-config_file:" + config);

            // The message names the table with the login as its schema.
            Assert.Contains("Database doesn't contain '" + Tool.Login + ".LANGUAGE' table.", result.Output);
            Assert.Contains("Export failed.", result.Output);
            // The export stops before writing any file, in any subfolder.
            Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        }
    }
}
