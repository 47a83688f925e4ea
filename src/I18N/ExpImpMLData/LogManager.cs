/*
 * Writes messages to the console or, when a log file is set, appends them to that file. Each call
 * re-reads the configured level name and drops messages whose level is numerically below it, so
 * Low messages pass every threshold.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Aras.Tools.I18N.ExpImpMLData
{
    internal class LogManager
    {
        /// <summary>
        /// Keeps its previous value when the configured name matches no LogLevel; it starts as
        /// High, the zero value, which lets everything through.
        /// </summary>
        private static LogLevel _logLevel;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static LogManager() //explicit static constructor to set console to accept chineese unicode 
        {
            Console.OutputEncoding = Encoding.UTF8;
        }

        internal static void Log(string msg)
        {
            Log(msg, LogLevel.Low);
        }

        internal static void Log(string msg, LogLevel level)
        {
            var checkLevel = Environment.LogLevel;

            var type = typeof(LogLevel);
            foreach (var val in Enum.GetValues(type))
            {
                // Trimmed, case-insensitive match: a setting of " medium " selects Medium.
                if (checkLevel.Trim().ToUpperInvariant() == Enum.GetName(type, val).Trim().ToUpperInvariant())
                {
                    _logLevel = (LogLevel)val;
                    break;
                }
            }

            // Example: with Medium configured, a High message (0 < 1) is dropped, while Medium and
            // Low messages are written.
            if (level < _logLevel)
            {
                return;
            }

            if (string.IsNullOrEmpty(Environment.LogFile))
            {
                Console.Out.WriteLine(msg);
            }
            else
            {
                var file = new FileInfo(Environment.LogFile);
                if (file.Directory != null && !file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                // The file is opened for appending and closed after each message.
                using (TextWriter textWriter = new StreamWriter(Environment.LogFile, true))
                {
                    textWriter.WriteLine(msg);
                }
            }
        }
    }
}
