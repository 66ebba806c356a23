/*
 * Tests the command base class through a small ExportCommand with one required, one optional and
 * one flag parameter, and through the job-definition command run against the sample farm. Run
 * swaps Console.Out for a StringWriter, so each test can check both the output string the command
 * returns and the text it printed. It restores the original console in finally, even when the
 * command throws. Arguments builds the StringDictionary a command receives from alternating key
 * and value strings.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Xunit;
using Zensalix.SharePoint.StsAdmin;

namespace Zensalix.Tests
{
    public class StsAdminTests
    {
        /// <summary>A command with one parameter of each type, as a user of BaseStsadmCommand writes one.</summary>
        private class ExportCommand : BaseStsadmCommand
        {
            /// <summary>
            /// Each parameter is registered under the same key as its Name; the flag has no
            /// Description, which is why help prints it without an angle-bracket part.
            /// </summary>
            protected override void CreateParameters()
            {
                Parameters.Add("url", new Parameter { Name = "url", Description = "site url", Type = ParameterType.Required });
                Parameters.Add("errors", new Parameter { Name = "errors", Description = "count", Type = ParameterType.Optional });
                Parameters.Add("quiet", new Parameter { Name = "quiet", Type = ParameterType.Flag });
            }

            protected override void ValidateParameters()
            {
                // Giving quiet and errors together throws, and the exception carries both
                // parameters so its message can name them.
                if (Parameters["quiet"].IsSpecified && Parameters["errors"].IsSpecified)
                    throw new InvalidParameterCombinationException(Parameters["quiet"], Parameters["errors"]);
            }

            protected override void Execute()
            {
                // The errors value becomes ErrorCount, defaulting to 0 when it was not given, and
                // Run turns a nonzero count into the "completed with N error" output.
                ErrorCount = int.Parse(Parameters["errors"].Value ?? "0");
            }
        }

        private static string Run(BaseStsadmCommand command, string name, StringDictionary arguments, out string console)
        {
            var writer = new StringWriter();
            var original = Console.Out;
            Console.SetOut(writer);
            try
            {
                string output;
                command.Run(name, arguments, out output);
                return output;
            }
            finally
            {
                // The console is restored before the captured text is read, so later tests write
                // to the real console again.
                Console.SetOut(original);
                console = writer.ToString();
            }
        }

        private static StringDictionary Arguments(params string[] pairs)
        {
            var arguments = new StringDictionary();
            // Expects an even number of strings; a repeated key overwrites the earlier one, and
            // StringDictionary lowercases keys, so "URL" and "url" are the same entry.
            for (int i = 0; i < pairs.Length; i += 2) arguments[pairs[i]] = pairs[i + 1];
            return arguments;
        }

        [Fact]
        public void SmartExecuteJobDefinitionsRunsTheDueOneTimeJobsAndWaitsForThem()
        {
            TestFarm.Open();
            string console;
            // o, given the command's own name, is accepted as a known argument, whereas url below
            // is refused.
            var output = Run(new SmartExecuteJobDefinitionsCommand(), "smartexecutejobdefinitions", Arguments("o", "smartexecutejobdefinitions"), out console);

            // Success leaves the output empty. The one due job is executed and waited for, and
            // afterwards only the three other job definitions remain.
            Assert.Equal(string.Empty, output);
            Assert.Contains("Executing Job Definition: Sample Content Import ... Success", console);
            Assert.Contains("Waiting for jobs to complete ... .", console);
            Assert.Equal(new[] { "Usage Analysis Processing", "Profile Import", "Scheduled Backup" }, SPFarm.Local.TimerService.JobDefinitions.Select(j => j.Title));
        }

        [Fact]
        public void SmartExecuteJobDefinitionsReportsAFailedJobAndRunsNothingWhileItStays()
        {
            // Giving the first job definition an Error attribute makes its run fail with that
            // exact text, which the console then echoes.
            TestFarm.Open(farm => farm.Descendants("JobDefinition").First().SetAttributeValue("Error", "The import source is offline."));
            string console;
            var output = Run(new SmartExecuteJobDefinitionsCommand(), "smartexecutejobdefinitions", new StringDictionary(), out console);

            Assert.Equal("The smartexecutejobdefinitions command completed with 1 error", output);
            Assert.Contains("Executing Job Definition: Sample Content Import ... The import source is offline.", console);
            Assert.Contains("The following jobs encountered failures:" + Environment.NewLine + "\tSample Content Import", console);

            // On the second run the failed job is still reported as a failure, but nothing is
            // executed again.
            output = Run(new SmartExecuteJobDefinitionsCommand(), "smartexecutejobdefinitions", new StringDictionary(), out console);
            Assert.Equal("The smartexecutejobdefinitions command completed with 1 error", output);
            Assert.Contains("The following jobs encountered failures:", console);
            Assert.DoesNotContain("Executing", console);
        }

        [Fact]
        public void HelpListsRequiredParametersBareAndTheOthersInBrackets()
        {
            // Required parameters are listed bare, the others in brackets, and every entry after
            // the first starts with a tab.
            Assert.Equal("-url <site url>" + Environment.NewLine + "\t[-errors <count>]" + Environment.NewLine + "\t[-quiet]" + Environment.NewLine,
                new ExportCommand().GetHelpMessage("export"));
            // A command that declares no parameters has empty help.
            Assert.Equal(string.Empty, new SmartExecuteJobDefinitionsCommand().GetHelpMessage("smartexecutejobdefinitions"));
        }

        [Fact]
        public void RunRefusesUnknownAndCombinedParametersAndCountsErrors()
        {
            string console;
            // An argument the command never declared is refused before anything runs.
            var unknown = Assert.Throws<ArgumentException>(() => Run(new SmartExecuteJobDefinitionsCommand(), "smartexecutejobdefinitions", Arguments("url", "http://x"), out console));
            Assert.Equal("Invalid Parameter: url", unknown.Message);
            var combined = Assert.Throws<InvalidParameterCombinationException>(() => Run(new ExportCommand(), "export", Arguments("quiet", "", "errors", "1"), out console));
            Assert.Equal("The parameters quiet and errors cannot be used in combination", combined.Message);

            // Upper-case URL still matches url, and an error count of 1 keeps the singular.
            Assert.Equal("The export command completed with 1 error", Run(new ExportCommand(), "export", Arguments("URL", "http://x", "errors", "1"), out console));
            // The required url may be left out here without an error, and a count of 2 gives the
            // plural.
            Assert.Equal("The export command completed with 2 errors", Run(new ExportCommand(), "export", Arguments("errors", "2"), out console));
        }
    }
}
