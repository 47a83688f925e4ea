/*
 * Runs -import against the seeded database and reads the affected columns back with Label. Each
 * test that changes data puts the original value back in a finally block, so the other tests still
 * see the seeded rows even if an assertion fails. Input files come either from a real export that
 * the test then edits, or are written by hand as XML export files or as spreadsheets from
 * Tool.Spreadsheet.
 */
using System.IO;
using Xunit;

namespace Aras.Tools.I18N.ExpImpMLData.Tests
{
    /// <summary>
    /// Imports into the stand-in database of stubs/host.sql, and puts back what it changed.
    /// </summary>
    public class ImportTests
    {
        private static string Label(string table, string column, string id)
        {
            return (string)Tool.Query("SELECT " + column + " FROM [innovator].[" + table + "] WHERE id = @p0", id);
        }

        [Fact]
        public void ImportUpdatesTheCurrentRowOfAnExportedFile()
        {
            string folder = Tool.NewFolder();
            // The properties list includes a space and an unknown name. The <where> condition
            // limits the import to the current row.
            string config = Tool.WriteConfig(Tool.DatabaseElement(Tool.Database) + "<languages list=\"de,fr\"/><packages list=\"*\"/><itemtype name=\"Value\"><properties list=\"nothing, label\"/><where>is_current = '1'</where></itemtype>");
            Assert.Equal(0, Tool.Run("-export", "-folder:" + folder, "-config_file:" + config).ExitCode);
            string packaged = Path.Combine(folder, "Core", "Value.xml");
            // Edits the packaged export file: de gets a new value, fr is emptied and en is
            // changed.
            File.WriteAllText(packaged, File.ReadAllText(packaged).Replace("de=\"Rot\"", "de=\"Rot (neu)\"").Replace("fr=\"Rouge\"", "fr=\"\"").Replace("en=\"Red\"", "en=\"Changed\""));

            try
            {
                Tool.Result result = Tool.Run("-import", "-folder:" + folder, "-config_file:" + config);

                Assert.Equal(0, result.ExitCode);
                // The message reports the table in upper case.
                Assert.Contains("1 row(s) updated for 'VALUE' itemtype.", result.Output);
                Assert.DoesNotContain("pwd=" + Tool.Password, result.Output);
                Assert.Equal("Rot (neu)", Label("VALUE", "label_de", "V_RED"));
                // An empty fr attribute leaves the stored French label unchanged.
                Assert.Equal("Rouge", Label("VALUE", "label_fr", "V_RED"));
                // A changed en value is not written to the base label column.
                Assert.Equal("Red", Label("VALUE", "label", "V_RED"));
                // V_RED_1, the older generation of Red, keeps its German label because the <where>
                // condition excludes it.
                Assert.Equal("Rot (alt)", Label("VALUE", "label_de", "V_RED_1"));
            }
            finally
            {
                // Only label_de needs restoring, since fr and the base label were left unchanged.
                Tool.Query("UPDATE [innovator].[VALUE] SET label_de = @p0 WHERE id = @p1", "Rot", "V_RED");
            }
        }

        [Fact]
        public void ImportReadsSpreadsheetsAndPassesOverWhatItCannotMatch()
        {
            string folder = Tool.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Core"));
            // Each spreadsheet row gives keyed name, config id, property, English text and German
            // text, so Riesig is the new German label of FV_LARGE.
            File.WriteAllText(Path.Combine(folder, "Core", "Filter Value.xml"), Tool.Spreadsheet(new[] { "Large", "FV_LARGE", "label", "Large", "Riesig" }));
            // IT_NOPE has no row in the database, so it should be reported and skipped and should
            // not stop the import.
            File.WriteAllText(Path.Combine(folder, "ItemType.xml"),
                "<export><Item type=\"ItemType\" keyed_name=\"Nope\" config_id=\"IT_NOPE\"><property __name=\"label\" en=\"Nope\" de=\"Nein\"/></Item></export>");
            // A configured type whose file holds no items.
            File.WriteAllText(Path.Combine(folder, "Nothing.xml"), "<export/>");
            // Field is not among the configured item types, so this file must be ignored. The
            // FIELD checks below confirm that the seeded Titel stays.
            File.WriteAllText(Path.Combine(folder, "Field.xml"),
                "<export><Item type=\"Field\" keyed_name=\"title\" config_id=\"FL_TITLE\"><property __name=\"label\" en=\"Title\" de=\"Überschrift\"/></Item></export>");
            string config = Tool.WriteConfig("<itemtype name=\"Filter Value\"/><itemtype name=\"ItemType\"/><itemtype name=\"Nothing\"/>");

            try
            {
                Tool.Result result = Tool.Run("-import", "-folder:" + folder, "-config_file:" + config);

                Assert.Equal(0, result.ExitCode);
                Assert.Equal("Riesig", Label("FILTER_VALUE", "label_de", "FV_LARGE"));
                Assert.Contains("Item not found in database: <Item type=\"ItemType\" keyed_name=\"Nope\" config_id=\"IT_NOPE\">", result.Output);
                Assert.Contains("Update skipped for 1 item(s).", result.Output);
                Assert.DoesNotContain("'FIELD'", result.Output);
                Assert.Equal("Titel", Label("FIELD", "label_de", "FL_TITLE"));
            }
            finally
            {
                // Puts back the seeded German label that the spreadsheet import overwrote.
                Tool.Query("UPDATE [innovator].[FILTER_VALUE] SET label_de = @p0 WHERE id = @p1", "Groß", "FV_LARGE");
            }
        }

        [Fact]
        public void ImportStopsWithoutTheLanguageTable()
        {
            string config = Tool.WriteConfig(Tool.DatabaseElement(Tool.Database + "_nolanguage"));

            Tool.Result result = Tool.Run("-import", "-folder:" + Tool.NewFolder(), "-config_file:" + config);

            // With no LANGUAGE table the import reports failure and never reports success.
            Assert.Contains("Import failed.", result.Output);
            Assert.DoesNotContain("Import completed successfully.", result.Output);
        }

        [Fact]
        public void ImportOfAMissingFolderFails()
        {
            string config = Tool.WriteConfig(Tool.DatabaseElement(Tool.Database));

            Tool.Result result = Tool.Run("-import", "-folder:" + Path.Combine(Tool.NewFolder(), "missing"), "-config_file:" + config);

            // A folder that does not exist ends the run with exit code 1.
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Input directory doesn't exists.", result.Output);
        }
    }
}
