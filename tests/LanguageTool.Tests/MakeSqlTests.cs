/*
 * Runs -make_sql for German over translated export files and checks the text of the T-SQL script
 * it writes. The checks cover one UPDATE per item that sets only the _de columns, quote escaping
 * in values and in bracketed names, skipping items without German text, and grouping the UPDATEs
 * into per-table IF EXISTS blocks.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Aras.Tools.I18N.ExpImpMLData.Tests
{
    public class MakeSqlTests
    {
        /// <summary>
        /// Writes the given files into a fresh folder and points the script at an "out" subfolder
        /// that does not exist yet. After asserting a clean exit, it returns the script text.
        /// </summary>
        private static string MakeSql(string itemTypes, params (string Name, string Text)[] files)
        {
            string folder = Tool.NewFolder();
            foreach (var file in files)
            {
                File.WriteAllText(Path.Combine(folder, file.Name), file.Text);
            }
            string script = Path.Combine(Tool.NewFolder(), "out", "update.sql");

            Tool.Result result = Tool.Run("-make_sql:" + script, "-language_code:de", "-folder:" + folder, "-config_file:" + Tool.WriteConfig(itemTypes));

            Assert.Equal(0, result.ExitCode);
            return File.ReadAllText(script);
        }

        [Fact]
        public void TranslatedFilesBecomeUpdateBlocks()
        {
            var export = new StringBuilder("<export>");
            // Items T1 to T11 plus Quote give 12 ItemType updates. Empty is left out because its
            // German text is empty.
            for (int i = 1; i <= 11; i++)
            {
                export.AppendFormat("<Item type=\"ItemType\" keyed_name=\"T{0}\" config_id=\"C{0}\"><property __name=\"label\" en=\"Type {0}\" de=\"Typ {0}\" fr=\"Type {0} fr\"/></Item>", i);
            }
            export.Append("<Item type=\"ItemType\" keyed_name=\"Quote\" config_id=\"CQuote\"><property __name=\"label\" en=\"Neil's\" de=\"O'Neil's\"/></Item>");
            export.Append("<Item type=\"ItemType\" keyed_name=\"Empty\" config_id=\"CEmpty\"><property __name=\"label\" en=\"Empty\" de=\"\"/></Item>");
            export.Append("</export>");

            string script = MakeSql(
                "<itemtype name=\"ItemType\"/><itemtype name=\"Value\"/>",
                ("ItemType.xml", export.ToString()),
                ("Value.xml", Tool.Spreadsheet(
                    new[] { "Red", "V_RED", "label", "Red", "Rot" },
                    new[] { "Red", "V_RED", "description", "red colour", "rote Farbe" })));

            // The exact text includes the newline after SET and the two spaces before
            // [is_current]. Only the current row is targeted.
            Assert.Contains("UPDATE [innovator].[ItemType] SET \n[label_de] = N'Typ 1' WHERE [config_id] = 'C1' AND  [is_current] = '1'\n", script);
            // Single quotes inside the N'' literal are doubled: O'Neil's becomes O''Neil''s.
            Assert.Contains("[label_de] = N'O''Neil''s' WHERE [config_id] = 'CQuote'", script);
            // Two spreadsheet rows for the same config id are merged into one UPDATE with two
            // columns.
            Assert.Contains("UPDATE [innovator].[Value] SET \n[label_de] = N'Rot', [description_de] = N'rote Farbe' WHERE [config_id] = 'V_RED' AND  [is_current] = '1'\n", script);
            Assert.DoesNotContain("CEmpty", script);
            Assert.DoesNotContain("[label] =", script);
            Assert.DoesNotContain("_fr", script);

            // Each block captures its table name and counts the UPDATEs it holds. Sorting makes
            // the comparison independent of block order.
            var blocks = Regex.Matches(script, @"IF EXISTS \(SELECT \* FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'(\w+)'\)\nBEGIN\n(.*?)END\nGO\n", RegexOptions.Singleline)
                .Select(m => (Table: m.Groups[1].Value, Statements: Regex.Matches(m.Groups[2].Value, "UPDATE ").Count))
                .OrderBy(b => b.Table).ThenBy(b => b.Statements)
                .ToArray();
            // The 12 ItemType updates come out as blocks of 10 and 2, and the table name is
            // checked in upper case.
            Assert.Equal(new[] { ("ITEMTYPE", 2), ("ITEMTYPE", 10), ("VALUE", 1) }, blocks);
        }

        [Fact]
        public void NamesAreEscapedInTheScript()
        {
            string script = MakeSql(
                "<itemtype name=\"It's]x\"/>",
                ("It's]x.xml", "<export><Item type=\"It's]x\" keyed_name=\"k\" config_id=\"C1\"><property __name=\"a]b\" en=\"x\" de=\"y\"/></Item></export>"));

            // Inside the N'' literal the name is upper-cased and its quote is doubled, while ]
            // stays as it is.
            Assert.Contains("TABLE_NAME = N'IT''S]X')", script);
            // Inside brackets ] is doubled and the quote stays single, for the table and the
            // column alike.
            Assert.Contains("UPDATE [innovator].[It's]]x] SET \n[a]]b_de] = N'y' WHERE [config_id] = 'C1'", script);
        }
    }
}
