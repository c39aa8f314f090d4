/*
 * Runs a start against a temporary update folder whose neu.txt holds version 9.9. It checks that
 * the window is borderless and covers the primary screen, answers the new-version question with
 * Yes, and then waits until till.File reports neu.txt as existing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SparkleClient.Tests
{
    /// <summary>In a test process of its own: the update ends the program's message loop (Application.Exit).</summary>
    public class StartTests
    {
        [Fact]
        public void Start_with_a_newer_version_on_the_server_asks_and_updates_when_the_window_closes()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "SparkleClient.sln"))) root = root.Parent;
            // Puts the stubs folder at the front of PATH, with a colon separator, so programs
            // looked up by name are found there first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // A GUID-named temp folder keeps each run's update files apart.
            string update = Path.Combine(Path.GetTempPath(), "sparkle-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(update, "neu.txt"), "9.9");
            // The update's SparkleClient.exe, which the updater starts at its end: one that ends by itself.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Comleser.exe"), Path.Combine(update, "SparkleClient.exe"));
            bool asked = false;
            using (var till = new Till("server=$SERVER", "9.9", update))
            {
                Assert.Equal(FormBorderStyle.None, till.Window.FormBorderStyle);
                Assert.Equal(Screen.PrimaryScreen.Bounds, till.Window.Bounds);
                Dialogs.Answer("SparkleClient", box =>
                {
                    // asked becomes true only when the box shows exactly this German question.
                    asked = Dialogs.Message(box) == "Es gibt eine neue Version. Updaten?";
                    box.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick();
                }, () => Till.WaitFor(() => File.Exists(till.File("neu.txt")), "updated file"));
                Assert.True(asked);
            }
        }

    }
}
