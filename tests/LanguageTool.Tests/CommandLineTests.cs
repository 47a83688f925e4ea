/*
 * Runs the tool with different command-line arguments and checks its exit code and printed output.
 * The checks cover the usage text for no, help or unknown arguments, -log_level hiding or showing
 * the same medium message, and -log_file taking the messages off the console.
 */
using System.IO;
using Xunit;

namespace Aras.Tools.I18N.ExpImpMLData.Tests
{
    public class CommandLineTests
    {
        [Theory]
        [InlineData(new string[0], null)]
        [InlineData(new[] { "-help" }, null)]
        [InlineData(new[] { "-export", "-bogus:1" }, "Unknown parameter: -bogus:1")]
        public void UsageIsPrintedForHelpOrABadArgument(string[] args, string message)
        {
            Tool.Result result = Tool.Execute(args);

            // Help and a bad argument both end with exit code 1, the same as an empty argument
            // list.
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("usage: LanguageTool.exe", result.Output);
            if (message != null)
            {
                Assert.Contains(message, result.Output);
            }
        }

        [Theory]
        [InlineData("low", false)]
        [InlineData("high", true)]
        public void LogLevelFiltersMediumMessages(string level, bool written)
        {
            string folder = Tool.NewFolder();
            string config = Tool.WriteConfig("");

            // Both cases make the same run and differ only in -log_level, so "Creating started..."
            // shows whether a medium message passes the filter: hidden at low, written at high.
            Tool.Result result = Tool.Run("-make_sql:" + Path.Combine(folder, "update.sql"), "-language_code:de", "-folder:" + folder, "-config_file:" + config, "-log_level:" + level);

            Assert.Equal(0, result.ExitCode);
            Assert.Equal(written, result.Output.Contains("Creating started..."));
        }

        [Fact]
        public void LogFileTakesTheMessagesInsteadOfTheConsole()
        {
            string folder = Tool.NewFolder();
            string config = Tool.WriteConfig("");
            // The test does not create the logs subfolder, so reading the file below also shows
            // that the tool creates it.
            string log = Path.Combine(folder, "logs", "tool.log");
            string[] args = { "-make_sql:" + Path.Combine(folder, "update.sql"), "-language_code:de", "-folder:" + folder, "-config_file:" + config, "-log_file:" + log };

            Tool.Result first = Tool.Run(args);
            // A second run on the same log file means the count of 2 below holds only if the file
            // is appended to and not overwritten.
            Tool.Run(args);

            Assert.Equal(0, first.ExitCode);
            Assert.DoesNotContain("Creating started...", first.Output);
            string logged = File.ReadAllText(log);
            // Splitting on a separator that occurs n times gives n + 1 pieces, so 3 pieces means
            // the message was logged twice.
            Assert.Equal(2, logged.Split("Creating started...").Length - 1);
        }
    }
}
