/*
 * Checks whether the update host answers, and updates installed product files to the latest
 * version a web service reports. For each source, start compares the service's version with the
 * build part of the local file's version. A newer file is downloaded into TempDownload and then
 * replaces the local one. With showMessage false, each update needs a Yes first; with it true, a
 * summary of updates and errors is shown at the end.
 */
using Internet_Update.npsms.RahAmoozserial;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Internet_Update
{
    static class UpdateToLastVersion
    {
        /// <summary>
        /// Any HTTP response counts as connected, even an error status carried by a WebException.
        /// Only failures with no response, such as DNS or connection errors, give false.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.updates.example/");
                    request.Method = "HEAD";
                    request.KeepAlive = false;
                    request.GetResponse().Close();
                    return true;
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    ex.Response.Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the file is missing, so any server version above 0 counts as newer. Only
        /// the build part is compared, so 1.2.5438.0 gives 5438.
        /// </summary>
        public static int LocalFileVersionInt(string fileName)
        {
            string path = Path.Combine(Application.StartupPath, Path.GetFileName(fileName));
            if (!File.Exists(path))
            {
                return 0;
            }
            return FileVersionInfo.GetVersionInfo(path).FileBuildPart;
        }

        public static void start(List<ENSource> programs, bool showMessage)
        {
            string report = "";
            foreach (ENSource program in programs)
            {
                try
                {
                    FileManagment lastVersionInfo = new RahAmoozSerial().File_LastVersions(program);
                    string fileName = Path.GetFileName(lastVersionInfo.FileName);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }
                    string path = Path.Combine(Application.StartupPath, fileName);
                    // Files not present locally are skipped, not installed. Local builds equal to
                    // or higher than the server's are skipped too.
                    if (!File.Exists(path) || LocalFileVersionInt(fileName) >= lastVersionInfo.Version)
                    {
                        continue;
                    }
                    if (!showMessage && MessageBox.Show("نسخه جدید " + fileName + " آماده است. آیا مایل به به روز رسانی آن هستید؟", "به روز رسانی", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign) != DialogResult.Yes)
                    {
                        // A refusal moves the stored date to one day from now; the remaining
                        // programs in the list are still checked.
                        Program.SetDate(Program.KeyName, Program.ValueName, DateTime.Now.AddDays(1));
                        continue;
                    }
                    string tempPath = Path.Combine(Application.StartupPath, "TempDownload");
                    Directory.CreateDirectory(tempPath);
                    tempPath = Path.Combine(tempPath, fileName);
                    using (WebClient myWebClient = new WebClient())
                    {
                        myWebClient.DownloadFile(lastVersionInfo.FullURL, tempPath);
                    }
                    // The old file is deleted only after the download completes, so a failed
                    // download leaves it in place and adds its error to the report.
                    File.Delete(path);
                    File.Move(tempPath, path);
                    report += fileName + " به آخرین نسخه به روز شد.\r\n";
                }
                catch (Exception ex)
                {
                    report += program + ": " + ex.Message + "\r\n";
                }
            }
            if (showMessage)
            {
                MessageBox.Show(report == "" ? "همه برنامه ها به روز هستند." : report, "به روز رسانی", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign);
            }
        }
    }
}
