/*
 * Runs the shipped voucher program under Mono with bin as its working directory. With listfonts it
 * must exit with 0 and print a DejaVu Sans line. Without arguments it must print exactly the
 * two-line usage.
 */
using Xunit;

namespace Programs.Tests
{
    public class GutscheinPrintTests
    {
        [Fact]
        public void Listfonts_prints_the_installed_families_and_no_argument_the_usage()
        {
            using (var list = new Run("mono", "SparkleGutscheinPrint3.exe listfonts", Run.Shipped("")))
            {
                Assert.Equal(0, list.Exit());
                Assert.Contains("DejaVu Sans\n", list.Output);
            }
            using (var usage = new Run("mono", "SparkleGutscheinPrint3.exe", Run.Shipped("")))
            {
                // This only waits for the exit; the usage run's exit code is not asserted.
                usage.Exit();
                Assert.Equal("Brauche Parameter!!\nlistfonts listet alle installierten FontFamilies\n", usage.Output);
            }
        }
    }
}
