/*
 * Builds an update package from the working directory and, on client machines, checks a server for
 * a newer version and downloads, extracts and installs it. The constructor picks a mode from the
 * command-line arguments, and the check and update modes use the server address in url. needUpdate
 * compares the local SparkleClient.exe product version with the server's version.txt.
 * downloadUpdate blocks on a monitor while the WebClient handlers report progress and then call
 * extractUpdate. extractUpdate hands the final copy and restart to cmd.exe.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.IO.Compression;

namespace SparkleClientUpdater
{
    class Updater
    {
        String url;
        /// <summary>
        /// Set by downloadUpdate before the download starts and read later by extractUpdate from
        /// the completion handler.
        /// </summary>
        String tmpFileName;
        /// <summary>
        /// Highest percentage printed so far, so repeated or lower progress values print nothing.
        /// </summary>
        int lastPrintedPercent = 0;



        public Updater(String[] args)
        {

            // With no arguments the usage text is printed whether or not the package was created.
            if (args.Length < 1)
            {
                DialogResult result = MessageBox.Show("Update/Installer erzeugen?", "SparkleClientUpdater", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {

                    createUpdateFile();
                }
                Console.WriteLine("USAGE:");
                Console.WriteLine(Environment.GetCommandLineArgs()[0] + " create Erzeugt neue Update Datei");
                Console.WriteLine("     oder");
                Console.WriteLine(Environment.GetCommandLineArgs()[0] + " $SERVER check");
                Console.WriteLine("     oder");
                Console.WriteLine(Environment.GetCommandLineArgs()[0] + " $SERVER update");
               
                return;
            }

            // Only args[0] is checked here, so any further arguments are ignored in create mode.
            if (args[0] == "create")
            {
                createUpdateFile();
                return;
            }

            // The result is reported only by the printed digit, because the exit code is 0 either
            // way; a network error also ends in "0" after its message.
            if (args.Length > 1 && args[1] != null && args[1] == "check")
            {
                url = args[0];
                if (needUpdate())
                {
                    Console.WriteLine("1");
                }
                else
                {
                    Console.WriteLine("0");
                }
                Environment.Exit(0);
                return;
            }

            if (args.Length > 1 && args[1] != null && args[1] == "update")
            {
               
                    url = args[0];
                    downloadUpdate();
                    return;
               
            }

            Console.WriteLine("Invalid Arguments");
            return;
            
        }

        private bool needUpdate()
        {
            HttpWebResponse response = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "/SparkleClientInstaller/version.txt");

                request.Method = "GET";

                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                Console.WriteLine("Fehler bei Zugriff auf "+url+"\n"+e.Message);
                return false;
            }
                Stream newStream = response.GetResponseStream();
                var sr = new StreamReader(newStream);
                var newestVersionString = sr.ReadToEnd();
                sr.Close();
                response.Close();
            // The relative file name resolves against the current working directory, not the
            // updater's own folder.
            Version runningVersion = new Version(FileVersionInfo.GetVersionInfo("SparkleClient.exe").ProductVersion);
            Version newestVersion = new Version(newestVersionString);

                return runningVersion.CompareTo(newestVersion) < 0;

        }

        private void downloadUpdate()
        {
            // Fixed file name in the shared temp folder, so each download overwrites the previous
            // zip.
            tmpFileName = Path.Combine(getTmpDir(), "SparkleClient.zip");
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += wc_DownloadProgressChanged;
                client.DownloadFileCompleted += wc_DownloadFileCompleted;

                // The same object is passed as user state so the completion handler can pulse it.
                // Monitor.Wait releases the lock while waiting, which lets the handler take it;
                // without the wait, Main would return before the download finished.
                var syncObject = new object();
                lock (syncObject)
                {
                    client.DownloadFileAsync(new System.Uri(url+"/SparkleClientInstaller/SparkleClient.zip"), tmpFileName,syncObject);

                    Monitor.Wait(syncObject);
                }
            }
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // print percent
            if (e.ProgressPercentage > lastPrintedPercent)
            {
                // Write without a newline, so progress builds up on one line, e.g. "5% 12% 30% ".
                Console.Write(string.Format("{0}% ", e.ProgressPercentage));
                lastPrintedPercent = e.ProgressPercentage;
            }
        }

        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On success extractUpdate normally exits the process, so the key prompt and pulse
            // below are reached only after a download error or a failed extraction.
            if (e.Error != null)
                Console.WriteLine(e.Error.Message);
            else
                extractUpdate();
            Console.ReadKey(); 
            // downloadUpdate waits on the object handed to DownloadFileAsync
            lock (e.UserState) Monitor.Pulse(e.UserState);
        }

        private void extractUpdate()
        {
            try
            {
                Console.WriteLine("");
                Console.WriteLine("Update heruntergeladen. Archiv wird extrahiert. Bitte etwas Geduld.");
                String destinationPath = Directory.GetCurrentDirectory();
                String tempPath = getTmpDir();
                // Emptied first because ExtractToDirectory throws if a file it would write already
                // exists.
                String appTempPath = Path.Combine(tempPath, "extract");

                if (Directory.Exists(appTempPath))
                {
                    Directory.Delete(appTempPath,true);
                }

                ZipFile.ExtractToDirectory(tmpFileName, appTempPath);

                // Removes the packaged ini so the copy step cannot overwrite the installed
                // settings file.
                File.Delete(Path.Combine(appTempPath, "SparkleClient.ini"));

                // The commands are joined with &, so each one runs even if the previous one
                // failed. xcopy overwrites the working directory with the extracted files, and
                // rmdir deletes the whole temp folder including the zip. The new SparkleClient.exe
                // is then started while this process exits.
                Process.Start(new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = String.Format(@"/C xcopy /Y ""{0}\*"" ""{1}"" & rmdir ""{2}"" /S /Q & start """" ""{1}\SparkleClient.exe""", appTempPath, destinationPath, tempPath),
                    UseShellExecute = true,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true
                });
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            Console.ReadKey();
        }



        /// <summary>
        /// Zips the working directory's contents without a base folder, matching the
        /// extract-then-xcopy layout, and writes version.txt beside the zip.
        /// </summary>
        private void createUpdateFile()
        {
            var updatePath = getUpdatePath();
            var version = FileVersionInfo.GetVersionInfo("SparkleClient.exe").ProductVersion;
            var targetDir = Directory.GetCurrentDirectory();
              var zipFilename=  Path.Combine(updatePath, "SparkleClient.zip");

              // CreateFromDirectory throws if the destination zip exists, so the old one is
              // deleted first.
              if (File.Exists(zipFilename))
              {
                  File.Delete(zipFilename);
              }

              // When x86\pdfium.dll exists, it replaces the top-level pdfium.dll before zipping,
              // so the package carries that copy at the root.
              var updatedPdfiumPath = Path.Combine(targetDir, "x86\\pdfium.dll");
              var dllPath = Path.Combine(targetDir, "pdfium.dll");
              if (File.Exists(updatedPdfiumPath))
              {
                  if (File.Exists(dllPath))
                  {
                      File.Delete(dllPath);
                  }
                  File.Copy(updatedPdfiumPath, dllPath);
              }

              var iniFilePath = Path.Combine(targetDir, "SparkleClient.ini");

              // remove ini before create because we dont want default ini to update
              String currentSettings = null;
              if (File.Exists(iniFilePath))
              {
                  currentSettings = File.ReadAllText(iniFilePath);
                  File.Delete(iniFilePath);
              }
              try
              {
                  Console.WriteLine("Dateien werden komprimiert... ");
                  ZipFile.CreateFromDirectory(targetDir, zipFilename, CompressionLevel.Optimal ,false);
                  Console.WriteLine("");
                  Console.WriteLine("");
                  Console.WriteLine(zipFilename +" erstellt.");
                  // Written only after the zip succeeded; this is the text needUpdate parses.
                  File.WriteAllText(Path.Combine(updatePath, "version.txt"), version);
              }
              finally
              {
                  // restore currentSettings
                  if (currentSettings!=null)
                    File.WriteAllText(iniFilePath, currentSettings);
              }

              // Opens the output folder in the shell, then waits for a key.
              Process.Start(updatePath);
              Console.ReadKey();
        }
       
        /// <summary>
        /// A plain file with this name is deleted first because CreateDirectory fails when a file
        /// occupies the path.
        /// </summary>
        private string getTmpDir()
        {

            var tmpDir = Path.Combine(Path.GetTempPath(), "SparkleClientUpdate");
            if (File.Exists(tmpDir))
            {
                File.Delete(tmpDir);
            }
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            return tmpDir;
        }

        /// <summary>
        /// Example: startup in C:\src\App\bin\Release with the .sln in C:\src\App gives
        /// C:\src\App\dist; without a .sln it uses the parent of the working directory.
        /// </summary>
        private string getUpdatePath()
        {
            var distPath = findParentContaining("SparkleClient.sln");            
            if (distPath != null)
            {
                distPath = Path.Combine(distPath,"dist");
            }
            else
            {
                distPath = Directory.GetParent(Directory.GetCurrentDirectory()).ToString();
            }

            return distPath;
        }

        /// <summary>
        /// Climbs one directory per loop pass from the startup folder and returns the first one
        /// holding fileName, or null once the root has been checked.
        /// </summary>
        private static string findParentContaining(string fileName)
        {
            var baseFile = Path.Combine(Application.StartupPath, fileName);
            var currentFile = new FileInfo(baseFile);
            var returnPath = Application.StartupPath;
            while (!(currentFile.Exists))
            {
                if (currentFile.Directory.Parent == null) return null;
                var parent = currentFile.Directory.Parent;
                currentFile = new FileInfo(Path.Combine(parent.FullName, currentFile.Name));
                returnPath = parent.FullName;
            }
            return returnPath;
        }
    }
}
