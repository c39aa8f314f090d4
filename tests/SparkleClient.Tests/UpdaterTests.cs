/*
 * Checks that an updater started with no arguments invokes the given form handler and prints usage
 * text that includes the update command.
 */
using System.IO;
using Xunit;

namespace SparkleClient.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void Without_arguments_it_asks_and_then_prints_the_usage()
        {
            var output = new StringWriter();
            // Console output is sent to the writer first, so the usage text the updater prints can
            // be read back afterwards.
            System.Console.SetOut(output);
            bool asked = false;
            Dialogs.Answer("SparkleClientUpdater", form => { asked = true; form.Close(); },
                () => new SparkleClientUpdater.Updater(new string[0]));
            Assert.True(asked);
            Assert.Contains("USAGE:", output.ToString());
            Assert.Contains(" $SERVER update", output.ToString());
        }
    }
}
