/*
 * Runs the updater exe under mono as a separate process in a temporary shipped folder, next to a
 * copied exe that the tests treat as version 1.0.0 and an ini that must survive every command.
 * Each test builds its own temporary root holding the shipped folder and a www tree served by
 * StaticServer. Tests write version.txt and the archive into www/SparkleClientInstaller, then
 * start the updater with a server URL and one of the commands check, create or update. The
 * updater's console output and exit code are read back through Run.
 */
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

namespace Programs.Tests
{
    /// <summary>SparkleClientUpdater in a shipped folder of its own, against a static web server on 127.0.0.1.</summary>
    public class UpdaterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh temporary root and
        /// no test sees files another one served.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("updater").FullName;
        readonly string shipped, server;

        public UpdaterTests()
        {
            shipped = Directory.CreateDirectory(Path.Combine(root, "shipped")).FullName;
            server = Directory.CreateDirectory(Path.Combine(root, "www", "SparkleClientInstaller")).FullName;
            File.Copy(Run.Shipped("SparkleClientUpdater.exe"), Path.Combine(shipped, "SparkleClientUpdater.exe"));
            // Any .NET exe with a product version stands in for SparkleClient.exe (version 1.0.0).
            File.Copy(Run.Shipped("Comleser.exe"), Path.Combine(shipped, "SparkleClient.exe"));
            File.WriteAllText(Path.Combine(shipped, "SparkleClient.ini"), "server=local");
        }

        Run Updater(string args) =>
            new Run("mono", "SparkleClientUpdater.exe " + args, shipped, Path.Combine(Run.Root, "stubs"));

        /// <summary>
        /// Each call starts a new server over root/www on a free loopback port and returns only its
        /// URL.
        /// </summary>
        string Serve() => new SparkleClient.Tests.StaticServer(Path.Combine(root, "www")).Url;

        [Fact]
        public void Check_prints_1_only_for_a_newer_server_version_and_0_when_unreachable()
        {
            // When the request fails, the updater must print the access error, end its output with
            // 0, and still exit with code 0.
            using (var unreachable = Updater("http://127.0.0.1:9 check"))
            {
                Assert.Equal(0, unreachable.Exit());
                Assert.Contains("Fehler bei Zugriff auf http://127.0.0.1:9", unreachable.Output);
                Assert.EndsWith("0\n", unreachable.Output);
            }
            string url = Serve();
            // Version 1.0.1 on the server against the shipped 1.0.0 prints 1, while equal versions
            // print 0, so only a strictly newer server version counts.
            File.WriteAllText(Path.Combine(server, "version.txt"), "1.0.1");
            using (var newer = Updater(url + " check")) { newer.Exit(); Assert.Equal("1\n", newer.Output); }
            File.WriteAllText(Path.Combine(server, "version.txt"), "1.0.0");
            using (var same = Updater(url + " check")) { same.Exit(); Assert.Equal("0\n", same.Output); }
        }

        [Fact]
        public void Create_zips_the_folder_without_the_ini_and_writes_the_version()
        {
            // An empty .sln is placed in the root, one level above the shipped folder, with a dist
            // folder beside it; create is expected to write the zip and version.txt into
            // root/dist.
            File.WriteAllText(Path.Combine(root, "SparkleClient.sln"), "");
            string dist = Directory.CreateDirectory(Path.Combine(root, "dist")).FullName;
            using var create = Updater("create");
            create.Exit();
            create.WaitFor("SparkleClient.zip erstellt.");
            Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(dist, "version.txt")));
            using var zip = ZipFile.OpenRead(Path.Combine(dist, "SparkleClient.zip"));
            Assert.NotNull(zip.GetEntry("SparkleClient.exe"));
            // The ini is left out of the archive, yet it stays unchanged in the shipped folder.
            Assert.Null(zip.GetEntry("SparkleClient.ini"));
            Assert.Equal("server=local", File.ReadAllText(Path.Combine(shipped, "SparkleClient.ini")));
        }

        [Fact]
        public void Update_downloads_extracts_and_copies_over_the_folder_keeping_the_ini()
        {
            string url = Serve();
            using (var missing = Updater(url + " update"))
            {
                // No archive on the server: the error is printed, nothing extracted, and the updater ends.
                missing.Type("");
                Assert.Equal(0, missing.Exit());
                Assert.StartsWith("The remote server returned an error: (404)", missing.Output);
            }
            string build = Directory.CreateDirectory(Path.Combine(root, "build")).FullName;
            File.WriteAllText(Path.Combine(build, "neu.txt"), "2.0");
            File.WriteAllText(Path.Combine(build, "SparkleClient.ini"), "server=fremd");
            // The archive carries a new file and a foreign ini; after the update the new file must
            // appear, while the shipped ini keeps server=local.
            ZipFile.CreateFromDirectory(build, Path.Combine(server, "SparkleClient.zip"));
            using var update = Updater(url + " update");
            Assert.Equal(0, update.Exit());
            Assert.Contains("100% ", update.Output);
            // The copy may land after the updater has exited, so the test polls for neu.txt up to
            // 50 times at 100 ms, five seconds in all.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(shipped, "neu.txt")); i++) Thread.Sleep(100);
            Assert.Equal("2.0", File.ReadAllText(Path.Combine(shipped, "neu.txt")));
            Assert.Equal("server=local", File.ReadAllText(Path.Combine(shipped, "SparkleClient.ini")));
        }
    }
}
