using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// LanguageTool.Main keeps its settings in statics, so the runs go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Aras.Tools.I18N.ExpImpMLData.Tests
{
    /// <summary>
    /// Runs LanguageTool.Main in this process as the console does, and reads the stand-in database
    /// that stubs/start-sqlserver.sh loads.
    /// </summary>
    internal static class Tool
    {
        internal static readonly string Login = Setting("LANGTOOL_LOGIN", "langtool");
        internal static readonly string Password = Setting("LANGTOOL_PWD", "langtool");
        internal static readonly string Database = Setting("LANGTOOL_DB", "langtool");

        /// <summary>
        /// Main with the arguments as given, its console output captured. The database settings
        /// that an earlier config applied are cleared first, as in a new process.
        /// </summary>
        internal static Result Execute(params string[] args)
        {
            Environment.ApplyDatabaseSettings(null);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return new Result(LanguageTool.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Main with every setting a run relies on: the log on the console at every level and the
        /// stand-in database on the command line. Later arguments win.
        /// </summary>
        internal static Result Run(params string[] args)
        {
            string[] settings = { "-log_file:", "-log_level:high", "-server:localhost", "-db:" + Database, "-login:" + Login, "-pwd:" + Password };
            return Execute(settings.Concat(args).ToArray());
        }

        internal static string DatabaseElement(string db)
        {
            return string.Format(CultureInfo.InvariantCulture, "<database server=\"localhost\" db=\"{0}\" login=\"{1}\" pwd=\"{2}\"/>", db, Login, Password);
        }

        internal static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("langtool-").FullName;
        }

        /// <summary>
        /// Spreadsheet XML (Workbook/Worksheet/Table) of the columns keyed_name, config_id, __name,
        /// en and de, with one row for each line of cells given.
        /// </summary>
        internal static string Spreadsheet(params string[][] rows)
        {
            var rowsWithHeader = new[] { new[] { "keyed_name", "config_id", "__name", "en", "de" } }.Concat(rows);
            return "<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet><Table>" +
                string.Concat(rowsWithHeader.Select(cells => "<Row>" + string.Concat(cells.Select(cell => "<Cell><Data>" + cell + "</Data></Cell>")) + "</Row>")) +
                "</Table></Worksheet></Workbook>";
        }

        /// <summary>
        /// Writes a config file into a folder of its own, apart from the data folders it is used with.
        /// </summary>
        internal static string WriteConfig(string elements)
        {
            string path = Path.Combine(NewFolder(), "config.xml");
            File.WriteAllText(path, "<config>" + elements + "</config>");
            return path;
        }

        /// <summary>
        /// Runs a statement on the stand-in database, with the values as @p0, @p1 ..., and returns
        /// the first column of its first row.
        /// </summary>
        internal static object Query(string sql, params string[] values)
        {
            string connectionString = string.Format(CultureInfo.InvariantCulture, "server=localhost;uid={0};pwd={1};database={2}", Login, Password, Database);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.Add("@p" + i.ToString(CultureInfo.InvariantCulture), SqlDbType.NVarChar).Value = values[i];
                    }

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        return reader.Read() ? reader[0] : null;
                    }
                }
            }
        }

        private static string Setting(string name, string defaultValue)
        {
            return System.Environment.GetEnvironmentVariable(name) ?? defaultValue;
        }

        internal sealed class Result
        {
            internal Result(int exitCode, string output)
            {
                ExitCode = exitCode;
                Output = output;
            }

            internal int ExitCode { get; }

            internal string Output { get; }
        }
    }
}
