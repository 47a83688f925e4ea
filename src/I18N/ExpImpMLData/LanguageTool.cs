/*
 * Console entry point that turns command-line switches into a run mode and stored settings, then
 * runs one export, import or SQL-generation job driven by an XML configuration file. Main hands
 * the arguments to ParseArguments, which records the mode in the shared static _runMode field and
 * copies each -name:value pair into Settings.Default. Any help switch or unrecognized -name:value
 * stops parsing, prints usage and exits with 1. Run then loads the configuration document and
 * passes its root element to the job for the chosen mode. Any exception from loading or running is
 * logged and also gives exit code 1, while success returns 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;

using Aras.Tools.I18N.ExpImpMLData.Properties;

namespace Aras.Tools.I18N.ExpImpMLData
{
    internal class LanguageTool
    {
        /// <summary>
        /// Import is the first member, so it is the default value of _runMode: a command line with
        /// no -import, -export or -make_sql switch runs an import.
        /// </summary>
        private enum RunMode
        {
            Import,
            Export,
            MakeSql,
        }

        /// <summary>
        /// Written only by ParseArguments and read once by Main; when several mode switches appear,
        /// the last one wins.
        /// </summary>
        private static RunMode _runMode;

        /// <summary>
        /// Text shown when there are no arguments or when parsing asks for usage; it goes through
        /// LogManager.Log at Low level.
        /// </summary>
        internal static string HelpMessage
        {
            get
            {
                var res = new System.Text.StringBuilder();
                res.AppendLine("Startup parameter are required.");
                res.AppendLine("usage: LanguageTool.exe [-export/-import] [-config_file:<file path>] [-language_code:<language code>]");
                res.AppendLine("       [-folder:<folder path>] [-log_file:<file path>] [-log_level:<log level>]");
                res.AppendLine("       [[make_sql] | [-server:<SQL server name>] [-db:<database name>] [-login:<login name>] [-pwd:<login password>]]");
                res.AppendLine();
                res.AppendLine("where:");
                res.AppendLine("       -export - exports data from database;");
                res.AppendLine("       -import - imports translated data to database;");
                res.AppendLine("       -config_file - path to a config file for current action, import or export;");
                res.AppendLine("       -language_code - language code for translations updates (used for creating sql files);");
                res.AppendLine();
                res.AppendLine("       -folder - path to a data folder( output data for export / input data for import");
                res.AppendLine("       -log_file - path to a log file;");
                res.AppendLine("       -log_level - logging level(high, medium, low");
                res.AppendLine();
                res.AppendLine("       -make_sql - makes sql file with updates;");
                res.AppendLine();
                res.AppendLine("       -server - name of MSSQL server instance (ommited if make_sql specified);");
                res.AppendLine("       -db - MSSQL database name (ommited if make_sql specified);");
                res.AppendLine("       -login - login for MSSQL database connetion (ommited if make_sql specified);");
                res.AppendLine("       -pwd - password for MSSQL database connetion (ommited if make_sql specified);");
                return res.ToString();
            }
        }

        [STAThread]
        internal static int Main(string[] args)
        {
            // Empty arguments skip parsing and go straight to usage. ParseArguments returns true
            // to mean show usage, not success.
            if (args.Length == 0 || ParseArguments(args))
            {
                LogManager.Log(HelpMessage);
                return 1;
            }

            // Failures such as a missing configuration file arrive here as exceptions; the message
            // and stack trace are logged and the process exits with 1.
            try
            {
                Run(_runMode);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message + ex.StackTrace, LogLevel.Low);
                return 1;
            }

            return 0;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static bool ParseArguments(IEnumerable<string> args)
        {
            var showUsage = false;
            foreach (var arg in args)
            {
                // Checked at the top of each pass, so parsing stops at the argument after the
                // first help switch or unknown parameter; settings taken from earlier arguments
                // stay applied.
                if (showUsage)
                {
                    break;
                }

                switch (arg)
                {
                    case "-import":
                        _runMode = RunMode.Import;
                        break;

                    case "-export":
                        _runMode = RunMode.Export;
                        break;

                    case "/?":
                    case "/h":
                    case "-h":
                    case "--h":
                    case "-help":
                    case "--help":
                        showUsage = true;
                        break;

                    default:
                        // Arguments that do not start with a dash or have no colon match nothing
                        // here and are skipped without a message. Index 0 is the dash, so the test
                        // for an index above 0 accepts any colon.
                        if (arg.StartsWith("-", StringComparison.Ordinal) && arg.IndexOf(":", StringComparison.Ordinal) > 0)
                        {
                            // Splits at the first colon only, so a value may contain colons:
                            // -folder:C:\data gives the name folder and the value C:\data.
                            var param = arg.Substring(1, arg.IndexOf(":", StringComparison.Ordinal) - 1);
                            var value = arg.Substring(arg.IndexOf(":", StringComparison.Ordinal) + 1);

                            switch (param)
                            {
                                // The SQL mode is selected only in the -make_sql:<path> form, and
                                // its value becomes the SQL output path.
                                case "make_sql":
                                    _runMode = RunMode.MakeSql;
                                    Settings.Default.PathForSqlFile = value;
                                    break;
                                case "db":
                                    Settings.Default.db = value;
                                    break;
                                case "pwd":
                                    Settings.Default.pwd = value;
                                    break;
                                case "login":
                                    Settings.Default.login = value;
                                    break;
                                case "server":
                                    Settings.Default.server = value;
                                    break;
                                case "log_level":
                                    Settings.Default.log_level = value;
                                    break;
                                case "log_file":
                                    Settings.Default.log_file = value;
                                    break;
                                case "folder":
                                    Settings.Default.folder = value;
                                    break;
                                case "config_file":
                                    Settings.Default.config_file = value;
                                    break;
                                case "language_code":
                                    Settings.Default.language_code = value;
                                    break;
                                default:
                                    // An empty name, as in -:x, also ends up here.
                                    LogManager.Log("Unknown parameter: " + arg);
                                    showUsage = true;
                                    break;
                            }
                        }
                        break;
                }
            }

            return showUsage;
        }
      

        /// <summary>
        /// Each branch reads the configuration again and passes its root element to the job's
        /// constructor; the import job is disposed even when Import throws.
        /// </summary>
        private static void Run(RunMode runMode)
        {
            switch (runMode)
            {
                case RunMode.Export:

                    var languageExport = new LanguageExport(GetConfig().DocumentElement);
                    languageExport.Export();
                    break;

                case RunMode.Import:

                    using (var languageImport = new LanguageImport(GetConfig().DocumentElement))
                    {
                        languageImport.Import();
                    }

                    break;

                case RunMode.MakeSql:

                    var languageSql = new LanguageSqlCreator(GetConfig().DocumentElement);
                    languageSql.Create();
                    break;

                default:
                    // Reached only for an integer cast to RunMode outside the three declared
                    // members.
                    throw new NotImplementedException();
            }
        }

        private static XmlDocument GetConfig()
        {
            return GetConfig(Environment.ConfigurationFilePath);
        }

        /// <summary>
        /// Loads through the shared CreateXmlDocument factory. A missing file raises
        /// FileNotFoundException, which Main logs before returning 1.
        /// </summary>
        private static XmlDocument GetConfig(string configFilePath)
        {
            if (File.Exists(configFilePath))
            {
                var document = LanguageToolMutualMethods.CreateXmlDocument();
                document.Load(configFilePath);
                return document;
            }
            else
            {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "Test configuration file {0} doesn't exist.", configFilePath));
            }
        }
    }
}
