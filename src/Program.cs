/*
 * Runs an updater that first ends any other running copy of itself, then asks a service whether a
 * newer build of itself exists and, if so, replaces itself through a generated batch file and
 * exits. Otherwise it starts a thread that looks in the registry for .NET Framework 4.6.1 or later
 * and offers or performs its download. Command-line arguments select a silent run: they name the
 * products to update, and a date stored under the current user's registry gates that update. With
 * no arguments the run is interactive, updating a fixed product list and showing server and
 * download dialogs.
 */
using Internet_Update.npsms.RahAmoozserial;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Internet_Update
{
    static class Program
    {
        /// <summary>
        /// Full path including the hive, as Registry.GetValue and SetValue expect; with ValueName
        /// it holds the earliest time at which a silent run performs updates.
        /// </summary>
        public static string KeyName = @"HKEY_CURRENT_USER\Software\Telvebex";
        public static string ValueName = "NextUpdateMessageShow";
        /// <summary>
        /// Starts null; the interactive branch filters it after the server dialog returns OK, so it
        /// must hold a list by then, since Where on a null list throws.
        /// </summary>
        public static List<Download> lst = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] apps)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            List<Thread> lstThread = new List<Thread>();

            Process[] allprocess = Process.GetProcesses(); // Sets all currently running processes as an array
            foreach (var item in allprocess)
            {
                try
                {
                    // Matches by process name but skips its own Id, so only other copies are
                    // killed and this one is left as the single instance.
                    if (item.ProcessName == Process.GetCurrentProcess().ProcessName && item.Id != Process.GetCurrentProcess().Id)
                    {
                        item.Kill();
                    }
                }
                catch (Exception) { } // the process ended after the list was taken
            }

            // Any failure here, such as no network or a service error, is swallowed and startup
            // continues with the current build.
            try //Check Updater Is Lastest or Not
            {
                RahAmoozSerial RahAmoozService = new RahAmoozSerial();
                FileManagment lastVersionInfo = RahAmoozService.File_LastVersions(ENSource.InternetUpdater);
                string fileName = Path.GetFileName(lastVersionInfo.FileName);
                // Only the bare file name is kept. Names containing quote, percent, ampersand,
                // pipe, redirection or caret characters are rejected, because the name is written
                // unescaped into batch commands where those characters have special meaning.
                bool safeFileName = !string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(new[] { '"', '%', '&', '|', '<', '>', '^' }) < 0;
                // Example: if the local file reports version 5 and the service 6, the newer build
                // is downloaded; an equal or higher local version falls through to normal startup.
                if (safeFileName && UpdateToLastVersion.LocalFileVersionInt(lastVersionInfo.FileName) < lastVersionInfo.Version)
                {
                    string tempPath = Application.StartupPath;
                    tempPath = Path.Combine(tempPath, "TempDownload");
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    WebClient myWebClient = new WebClient();
                    tempPath = Path.Combine(tempPath, fileName);
                    myWebClient.DownloadFile(lastVersionInfo.FullURL, tempPath);
                    // The batch force-kills every Internet_Update.exe, moves the downloaded file
                    // from TempDownload next to the executable, then relaunches it; the move has
                    // to happen after this process ends, because Windows will not overwrite a
                    // running executable.
                    StreamWriter sw = File.CreateText(Application.StartupPath + "\\UpdaterReplace.bat");
                    sw.WriteLine("taskkill /f /im Internet_Update.exe");
                    sw.WriteLine("move \"" + tempPath + "\" \"" + Application.StartupPath + "/" + fileName + "\"");
                    sw.WriteLine("Internet_Update.exe");
                    sw.WriteLine(@"exit " + "\r\n");
                    sw.Flush();
                    sw.Close();
                    Process process = new Process();
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.FileName = Application.StartupPath + "\\UpdaterReplace.bat";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    // Skips the rest of startup, since the relaunched copy does that work.
                    return;
                }
            }
            catch (Exception) { }

            Thread checkingdotnet;
            // No arguments means an interactive run, so DownloadDotNet may prompt the user; with
            // arguments it downloads silently.
            if (apps == null || apps.Length == 0)
            {
                checkingdotnet = new Thread(() => { DownloadDotNet(false); });
            }
            else
            {
                checkingdotnet = new Thread(() => { DownloadDotNet(true); });
            }
            // A foreground thread keeps the process alive until the check and any download finish,
            // even after Main returns.
            checkingdotnet.IsBackground = false;
            checkingdotnet.Priority = ThreadPriority.Lowest;
            checkingdotnet.Start();

            var prog = new List<ENSource>();
            if (apps != null && apps.Length != 0)
            {
                // The Download.Start thread runs on every silent run, whatever the stored date.
                Thread download = new Thread(Download.Start);
                download.IsBackground = false;
                download.Start();

                // A missing or zero registry value makes GetDate return today at midnight, which
                // is never later than now, so the first silent run always updates.
                if (GetDate(KeyName, ValueName) <= DateTime.Now)
                {
                    foreach (var item in apps)
                    {
                        // Each argument must be a numeric string that fits in a short; it is cast
                        // to the ENSource member with that value.
                        prog.Add((ENSource)short.Parse(item));
                    }
                    Thread updateThread = new Thread(() => { UpdateToLastVersion.start(prog, false); }) { IsBackground = false };
                    updateThread.Start();

                    lstThread.Add(updateThread);
                }

            }
            else
            {
                if (!UpdateToLastVersion.IsConnected)
                {
                    MessageBox.Show("اتصال به اینترنت برقرار نیست.", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
                }
                // The interactive run always checks the same five products and passes true to
                // start, where the silent run passes false.
                prog.Add(ENSource.Accounting);
                prog.Add(ENSource.ScaleDal);
                prog.Add(ENSource.WebNP);
                prog.Add(ENSource.TimeAttendance);
                prog.Add(ENSource.Baje);
                Thread updateThread = new Thread(() => { UpdateToLastVersion.start(prog, true); }) { IsBackground = false };
                updateThread.Start();

                lstThread.Add(updateThread);

                GetDataFromServer getDataFromServer = new GetDataFromServer();
                if (getDataFromServer.ShowDialog() == DialogResult.OK)
                {
                    DownloadList downloadList = new DownloadList();
                    // Only downloads carrying a Message are listed.
                    downloadList.Downloads = lst.Where(w => w.Message != null).ToList();
                    downloadList.TopMost = false;
                    downloadList.ShowDialog();
                }
            }

            Console.ReadLine();
        }

        public static void SetDate(string keyName, string valueName, DateTime dateTime)
        {
            // Stores DateTime.ToBinary as a 64-bit QWORD, which keeps the Kind so GetDate can
            // restore it with FromBinary.
            Registry.SetValue(keyName, valueName, dateTime.ToBinary(), RegistryValueKind.QWord);
        }

        public static DateTime GetDate(string keyName, string valueName)
        {
            try
            {
                // A missing value gives null, and Convert.ToInt64(null) gives 0, handled below; a
                // value of another type may throw, which the catch turns into today's date.
                long storedTime = Convert.ToInt64(Registry.GetValue(keyName, valueName, null));
                if (storedTime == 0)
                {
                    return DateTime.Now.Date;
                }
                return DateTime.FromBinary(storedTime);
            }
            catch
            {
                return DateTime.Now.Date;
            }
        }

        public static void DownloadDotNet(bool automaticRun)
        {
            bool downloadNeeded = !GetVersionFromRegistry();
            // Only the interactive run asks; a Yes opens the download page through the shell, and
            // any failure to open it is ignored.
            if (downloadNeeded && !automaticRun)
            {

                if (MessageBox.Show("این سیستم نیاز به .Net FrameWork 4.6.1 ویا بالاتر دارد آیا مایل با دانلود آن هستید؟", "هشدار", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign) == DialogResult.Yes)
                {

                    try
                    {
                        Process.Start("http://www.vendor.example/Article.aspx?ID=210");
                    }
                    catch
                    {
                    }
                }

            }
            else if (downloadNeeded)
                for (int i = 0; i < 7; i++)
                {
                    // Up to seven attempts; the loop stops at the first one that starts the
                    // installer.
                    if (DownloadDotNetFramework())
                        break;
                }
        }

        private static bool DownloadDotNetFramework()
        {
            try
            {
                string tempPath = Application.StartupPath;
                tempPath = Path.Combine(tempPath, "TempDownload");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                tempPath = Path.Combine(tempPath, "DotNet.exe");
                // Any earlier DotNet.exe is removed so DownloadFile writes a fresh copy.
                if (File.Exists(tempPath)) File.Delete(tempPath);
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(new Uri("http://vendor.example/download/Software/DotNetFramework4.6.1.exe"), tempPath);
                myWebClient.Dispose();

                Process process = new Process();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = tempPath;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Quiet install without a reboot. True is returned once the installer starts, not
                // when it completes, so a check made during installation may still find no 4.6.1.
                process.StartInfo.Arguments = @"/q /norestart";
                process.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetVersionFromRegistry()
        {
            // Opens the registry key for the .NET Framework entry. 
            try
            {
                // If the NDP key is absent, ndpKey is null and the loop throws; that exception is
                // rethrown to the caller.
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))

                {
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames())

                        {
                            RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                            string version = (string)versionKey.GetValue("Version", "");
                            // Only keys whose names start with v, such as v4, are searched, and
                            // only the Version values of their subkeys, such as Client and Full,
                            // decide the result.
                            if (versionKeyName.ToLower().StartsWith("v"))
                            {
                                foreach (string subVersionKey in versionKey.GetSubKeyNames())
                                {
                                    RegistryKey subVersionKeyKey = versionKey.OpenSubKey(subVersionKey);
                                    version = (string)subVersionKeyKey.GetValue("Version", "");
                                    // 4.6.1 writes its Version as 4.6.01055 or later, 4.6 as 4.6.00081.
                                    if (version != "" && version.Length > 2 && version.CompareTo("4.6.01") >= 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached when no subkey has a Version comparing at or above 4.6.01.
            return false;
        }
    }
}
