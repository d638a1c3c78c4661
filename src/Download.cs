/*
 * Keeps a fixed catalogue of support files that the application expects next to its executable,
 * each paired with a download URL, and brings them up to date by comparing sizes. Start builds the
 * catalogue with GetDownloads. MarkPending then fetches every remote size on parallel threads,
 * compares each with the size of the same-named file in the startup folder, and flags mismatches
 * with a message and an image. Only flagged entries go to a DownloadList dialog. Update repeats
 * the size check with exceptions enabled, downloads into a TempDownload folder under a fresh GUID
 * name, and then moves the result over the local file.
 */
namespace Internet_Update
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Each instance stands for one file: the name it takes in the startup folder, the URL it comes
    /// from, cached local and remote sizes, and the status that MarkPending sets for the list
    /// dialog.
    /// </summary>
    public class Download
    {
        private static GetDataFromServer getDataFrom = null;
        /// <summary>
        /// Cached byte count of the local file. It is null until LocalSize first finds the file,
        /// and it is set to 0 when reading fails.
        /// </summary>
        private int? _LocalSize;
        private string _Name = "";
        /// <summary>
        /// Cached Content-Length from the server, null until RemoteSize queries it. It is stored as
        /// 0 when offline or after any failure, and RemoteSize(true) then treats that 0 as a lost
        /// connection for the rest of this instance's life.
        /// </summary>
        private int? _RemoteSize;
        private string _URL = "";
        private WebClient webClient = new WebClient();

        /// <summary>
        /// Name is a file name relative to Application.StartupPath and URL is where its copy is
        /// fetched from; neither value is checked here.
        /// </summary>
        public Download(string Name, string URL)
        {
            this._Name = Name;
            this._URL = URL;
        }

        /// <summary>
        /// Builds a new list on every call, so cached sizes never carry over from one call to the
        /// next. Entries are added in a fixed order, which is the order in which MarkPending starts
        /// its threads and the order the dialog receives them in.
        /// </summary>
        public static List<Download> GetDownloads()
        {
            List<Download> list = new List<Download>();
            // Two libraries are listed only when the lower-cased startup path does not contain a
            // particular folder path, so running from that folder leaves them out of the check
            // entirely.
            if (!Application.StartupPath.ToLower().Contains("d:\\projects"))
            {
                list.Add(new Download("CurrencyTextBox.dll", "http://www.updates.example/download/InternetUpdater/CurrencyTextBox.dll"));
                list.Add(new Download("ErrorHandler.dll", "http://updates.example/download/InternetUpdater/ErrorHandler.dll"));
            }
            list.Add(new Download("Tiny.OCX", "http://www.updates.example/download/InternetUpdater/Tiny.OCX"));
            list.Add(new Download("TinyX64.ocx", "http://www.updates.example/download/InternetUpdater/TinyX64.ocx"));
            list.Add(new Download("7z.dll", "http://www.updates.example/download/InternetUpdater/7z.dll"));
            list.Add(new Download("Interop.TINYLib.dll", "http://www.updates.example/download/InternetUpdater/Interop.TINYLib.dll"));
            list.Add(new Download("Calendar.dll", "http://www.updates.example/download/InternetUpdater/Calendar.dll"));
            list.Add(new Download("DaldaRo.exe.manifest", "http://www.updates.example/download/InternetUpdater/DaldaRo.exe.manifest"));
            list.Add(new Download("DevComponents.DotNetBar.Design.dll", "http://www.updates.example/download/InternetUpdater/DevComponents.DotNetBar.Design.dll"));
            list.Add(new Download("DevComponents.DotNetBar2.dll", "http://www.updates.example/download/InternetUpdater/DevComponents.DotNetBar2.dll"));
            list.Add(new Download("Crc32C.NET.dll", "http://www.updates.example/download/InternetUpdater/Crc32C.NET.dll"));
            list.Add(new Download("Crc32.Net.dll", "http://updates.example/download/InternetUpdater/Crc32.Net.dll"));
            list.Add(new Download("Stimulsoft.Base.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Base.dll"));
            list.Add(new Download("Stimulsoft.Controls.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Controls.dll"));
            list.Add(new Download("Stimulsoft.Controls.Win.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Controls.Win.dll"));
            list.Add(new Download("Stimulsoft.Design.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Design.dll"));
            list.Add(new Download("Stimulsoft.Editor.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Editor.dll"));
            list.Add(new Download("Stimulsoft.Report.Check.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Report.Check.dll"));
            list.Add(new Download("Stimulsoft.Report.Design.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Report.Design.dll"));
            list.Add(new Download("Stimulsoft.Report.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Report.dll"));
            list.Add(new Download("Stimulsoft.Report.Helper.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Report.Helper.dll"));
            list.Add(new Download("Stimulsoft.Report.Win.dll", "http://www.updates.example/download/InternetUpdater/Stimulsoft.Report.Win.dll"));
            list.Add(new Download("7z.dll", "http://www.updates.example/download/InternetUpdater/7z.dll"));
            // The same local name maps to one of two URLs, chosen by the version number
            // UpdateToLastVersion.LocalFileVersionInt reports for the main executable. For
            // example, a reported 5440 selects the V11 URL and a reported 5400 selects the plain
            // one.
            if (UpdateToLastVersion.LocalFileVersionInt("DaldaRo.exe") >= 5438)
            {
                list.Add(new Download("DllTechnoCaller.dll", "http://www.updates.example/download/InternetUpdater/DllTechnoCallerV11.dll"));
            }
            else
            {
                list.Add(new Download("DllTechnoCaller.dll", "http://www.updates.example/download/InternetUpdater/DllTechnoCaller.dll"));
            }
            list.Add(new Download("PcPosClassLibrary.dll", "http://www.updates.example/download/InternetUpdater/PcPosClassLibrary.dll"));
            list.Add(new Download("POS_PC.dll", "http://www.updates.example/download/InternetUpdater/POS_PC.dll"));
            list.Add(new Download("PosInterface.dll", "http://www.updates.example/download/InternetUpdater/PosInterface.dll"));
            list.Add(new Download("SSP1126.PcPos.Net2.dll", "http://www.updates.example/download/InternetUpdater/SSP1126.PcPos.Net2.dll"));
            list.Add(new Download("AxImage.ocx", "http://www.updates.example/download/InternetUpdater/AxImage.ocx"));
            list.Add(new Download("AxInterop.AXIMAGELib.dll", "http://www.updates.example/download/InternetUpdater/AxInterop.AXIMAGELib.dll"));
            list.Add(new Download("commpro.dll", "http://www.updates.example/download/InternetUpdater/commpro.dll"));
            list.Add(new Download("comms.dll", "http://www.updates.example/download/InternetUpdater/comms.dll"));
            list.Add(new Download("FK623Attend.dll", "http://www.updates.example/download/InternetUpdater/FK623Attend.dll"));
            list.Add(new Download("FKAttend.dll", "http://www.updates.example/download/InternetUpdater/FKAttend.dll"));
            list.Add(new Download("FKViaDev.dll", "http://www.updates.example/download/InternetUpdater/FKViaDev.dll"));
            list.Add(new Download("zkemsdk.dll", "http://www.updates.example/download/InternetUpdater/zkemsdk.dll"));
            list.Add(new Download("FpDataConv.dll", "http://www.updates.example/download/InternetUpdater/FpDataConv.dll"));
            list.Add(new Download("GEN_FONT.dll", "http://www.updates.example/download/InternetUpdater/GEN_FONT.dll"));
            list.Add(new Download("Interop.AXIMAGELib.dll", "http://www.updates.example/download/InternetUpdater/Interop.AXIMAGELib.dll"));
            list.Add(new Download("Interop.zkemkeeper.dll", "http://www.updates.example/download/InternetUpdater/Interop.zkemkeeper.dll"));
            list.Add(new Download("LFWViaDev.dll", "http://www.updates.example/download/InternetUpdater/LFWViaDev.dll"));
            list.Add(new Download("Newtonsoft.Json.dll", "http://www.updates.example/download/InternetUpdater/Newtonsoft.Json.dll"));
            list.Add(new Download("plcommpro.dll", "http://www.updates.example/download/InternetUpdater/plcommpro.dll"));
            list.Add(new Download("plcomms.dll", "http://www.updates.example/download/InternetUpdater/plcomms.dll"));
            list.Add(new Download("plrscagent.dll", "http://www.updates.example/download/InternetUpdater/plrscagent.dll"));
            list.Add(new Download("plrscomm.dll", "http://www.updates.example/download/InternetUpdater/plrscomm.dll"));
            list.Add(new Download("pltcpcomm.dll", "http://www.updates.example/download/InternetUpdater/pltcpcomm.dll"));
            list.Add(new Download("RealSvrOcxTcp.ocx", "http://www.updates.example/download/InternetUpdater/RealSvrOcxTcp.ocx"));
            list.Add(new Download("rscagent.dll", "http://www.updates.example/download/InternetUpdater/rscagent.dll"));
            list.Add(new Download("rscomm.dll", "http://www.updates.example/download/InternetUpdater/rscomm.dll"));
            list.Add(new Download("SBPCCOMM.dll", "http://www.updates.example/download/InternetUpdater/SBPCCOMM.dll"));
            list.Add(new Download("SBXPC.ocx", "http://www.updates.example/download/InternetUpdater/SBXPC.ocx"));
            list.Add(new Download("SBXPCDLL.dll", "http://www.updates.example/download/InternetUpdater/SBXPCDLL.dll"));
            list.Add(new Download("tcpcomm.dll", "http://www.updates.example/download/InternetUpdater/tcpcomm.dll"));
            list.Add(new Download("usbcomm.dll", "http://www.updates.example/download/InternetUpdater/usbcomm.dll"));
            list.Add(new Download("zkemkeeper.dll", "http://www.updates.example/download/InternetUpdater/zkemkeeper.dll"));
            list.Add(new Download("Riss.Devices.dll", "http://www.updates.example/download/InternetUpdater/Riss.Devices.dll"));
            list.Add(new Download("ADODB.dll", "http://www.updates.example/download/InternetUpdater/ADODB.dll"));
            list.Add(new Download("AxInterop.SBXPCLib.dll", "http://www.updates.example/download/InternetUpdater/AxInterop.SBXPCLib.dll"));
            list.Add(new Download("AxInterop.SMDOCX.dll", "http://www.updates.example/download/InternetUpdater/AxInterop.SMDOCX.dll"));
            list.Add(new Download("AxInterop.SMDOCX2.dll", "http://www.updates.example/download/InternetUpdater/AxInterop.SMDOCX2.dll"));
            list.Add(new Download("AxInterop.TCPOCX.dll", "http://www.updates.example/download/InternetUpdater/AxInterop.TCPOCX.dll"));
            list.Add(new Download("Interop.MSWinsockLib.dll", "http://www.updates.example/download/InternetUpdater/Interop.MSWinsockLib.dll"));
            list.Add(new Download("Interop.SBXPCLib.dll", "http://www.updates.example/download/InternetUpdater/Interop.SBXPCLib.dll"));
            list.Add(new Download("Interop.SMDOCX.dll", "http://www.updates.example/download/InternetUpdater/Interop.SMDOCX.dll"));
            list.Add(new Download("Interop.TCPOCX.dll", "http://www.updates.example/download/InternetUpdater/Interop.TCPOCX.dll"));
            list.Add(new Download("JHMA.dll", "http://www.updates.example/download/InternetUpdater/JHMA.dll"));
            list.Add(new Download("MahakNet_1.ocx", "http://www.updates.example/download/InternetUpdater/MahakNet_1.ocx"));
            list.Add(new Download("mCoreLib.dll", "http://www.updates.example/download/InternetUpdater/mCoreLib.dll"));
            list.Add(new Download("MSCOMM32.ocx", "http://www.updates.example/download/InternetUpdater/MSCOMM32.ocx"));
            list.Add(new Download("MSWINSCK.ocx", "http://www.updates.example/download/InternetUpdater/MSWINSCK.ocx"));
            list.Add(new Download("Port.dll", "http://www.updates.example/download/InternetUpdater/Port.dll"));
            list.Add(new Download("SerialOCX.ocx", "http://www.updates.example/download/InternetUpdater/SerialOCX.ocx"));
            list.Add(new Download("SMD_AxInterop.SMDOCX2.dll", "http://www.updates.example/download/InternetUpdater/SMD_AxInterop.SMDOCX2.dll"));
            list.Add(new Download("SMD_Interop.MSWinsockLib.dll", "http://www.updates.example/download/InternetUpdater/SMD_Interop.MSWinsockLib.dll"));
            list.Add(new Download("SMD_Interop.SMDOCX2.dll", "http://www.updates.example/download/InternetUpdater/SMD_Interop.SMDOCX2.dll"));
            list.Add(new Download("SMDNETOCX_V2.ocx", "http://www.updates.example/download/InternetUpdater/SMDNETOCX_V2.ocx"));
            list.Add(new Download("stdole.dll", "http://www.updates.example/download/InternetUpdater/stdole.dll"));
            list.Add(new Download("TCPOCX.oca", "http://www.updates.example/download/InternetUpdater/TCPOCX.oca"));
            list.Add(new Download("TCPOCX.ocx", "http://www.updates.example/download/InternetUpdater/TCPOCX.ocx"));
            list.Add(new Download("TCP-Serial-OCX.ocx", "http://www.updates.example/download/InternetUpdater/TCP-Serial-OCX.ocx"));
            list.Add(new Download("barcode.dll", "http://updates.example/download/InternetUpdater/barcode.dll"));
            list.Add(new Download("Exportable.dll", "http://updates.example/download/InternetUpdater/Exportable.dll"));
            list.Add(new Download("Exportable.Resources.dll", "http://updates.example/download/InternetUpdater/Exportable.Resources.dll"));
            list.Add(new Download("ICSharpCode.SharpZipLib.dll", "http://updates.example/download/InternetUpdater/ICSharpCode.SharpZipLib.dll"));
            list.Add(new Download("NPOI.dll", "http://updates.example/download/InternetUpdater/NPOI.dll"));
            list.Add(new Download("NPOI.OOXML.dll", "http://updates.example/download/InternetUpdater/NPOI.OOXML.dll"));
            list.Add(new Download("NPOI.OpenXml4Net.dll", "http://updates.example/download/InternetUpdater/NPOI.OpenXml4Net.dll"));
            list.Add(new Download("NPOI.OpenXmlFormats.dll", "http://updates.example/download/InternetUpdater/NPOI.OpenXmlFormats.dll"));
            // These images come from a different server folder than the libraries, but each is
            // still saved under its own name directly in the startup folder.
            list.Add(new Download("9501.png", "http://www.updates.example/download/Calendar/9501.png"));
            list.Add(new Download("9502.png", "http://www.updates.example/download/Calendar/9502.png"));
            list.Add(new Download("9503.png", "http://www.updates.example/download/Calendar/9503.png"));
            list.Add(new Download("9504.png", "http://www.updates.example/download/Calendar/9504.png"));
            list.Add(new Download("9505.png", "http://www.updates.example/download/Calendar/9505.png"));
            list.Add(new Download("9506.png", "http://www.updates.example/download/Calendar/9506.png"));
            list.Add(new Download("9507.png", "http://www.updates.example/download/Calendar/9507.png"));
            list.Add(new Download("9508.png", "http://www.updates.example/download/Calendar/9508.png"));
            list.Add(new Download("9509.png", "http://www.updates.example/download/Calendar/9509.png"));
            list.Add(new Download("9510.png", "http://www.updates.example/download/Calendar/9510.png"));
            list.Add(new Download("9511.png", "http://www.updates.example/download/Calendar/9511.png"));
            list.Add(new Download("9512.png", "http://www.updates.example/download/Calendar/9512.png"));
            list.Add(new Download("9601.png", "http://www.updates.example/download/Calendar/9601.png"));
            list.Add(new Download("9602.png", "http://www.updates.example/download/Calendar/9602.png"));
            list.Add(new Download("9603.png", "http://www.updates.example/download/Calendar/9603.png"));
            list.Add(new Download("9604.png", "http://www.updates.example/download/Calendar/9604.png"));
            list.Add(new Download("9605.png", "http://www.updates.example/download/Calendar/9605.png"));
            list.Add(new Download("9606.png", "http://www.updates.example/download/Calendar/9606.png"));
            list.Add(new Download("9607.png", "http://www.updates.example/download/Calendar/9607.png"));
            list.Add(new Download("9608.png", "http://www.updates.example/download/Calendar/9608.png"));
            list.Add(new Download("9609.png", "http://www.updates.example/download/Calendar/9609.png"));
            list.Add(new Download("9610.png", "http://www.updates.example/download/Calendar/9610.png"));
            list.Add(new Download("9611.png", "http://www.updates.example/download/Calendar/9611.png"));
            list.Add(new Download("9612.png", "http://www.updates.example/download/Calendar/9612.png"));
            list.Add(new Download("9701.png", "http://www.updates.example/download/Calendar/9701.png"));
            list.Add(new Download("9702.png", "http://www.updates.example/download/Calendar/9702.png"));
            list.Add(new Download("9703.png", "http://www.updates.example/download/Calendar/9703.png"));
            list.Add(new Download("9704.png", "http://www.updates.example/download/Calendar/9704.png"));
            list.Add(new Download("9705.png", "http://www.updates.example/download/Calendar/9705.png"));
            list.Add(new Download("9706.png", "http://www.updates.example/download/Calendar/9706.png"));
            list.Add(new Download("9707.png", "http://www.updates.example/download/Calendar/9707.png"));
            list.Add(new Download("9708.png", "http://www.updates.example/download/Calendar/9708.png"));
            list.Add(new Download("9709.png", "http://www.updates.example/download/Calendar/9709.png"));
            list.Add(new Download("9710.png", "http://www.updates.example/download/Calendar/9710.png"));
            list.Add(new Download("9711.png", "http://www.updates.example/download/Calendar/9711.png"));
            list.Add(new Download("9712.png", "http://www.updates.example/download/Calendar/9712.png"));
            // This entry points at an external HTTPS host instead of the update server, yet
            // RemoteSize and Update handle it exactly like every other URL.
            list.Add(new Download("AnyDesk.exe", "https://download.anydesk.com/AnyDesk.exe"));
            list.Add(new Download("HelpHozorShifts.chm", "http://updates.example/download/InternetUpdater/HelpHozorShifts.chm"));
            return list;
        }

        /// <summary>
        /// Runs the whole check. Any exception from building the list, querying sizes or showing
        /// the dialog is swallowed, so a failed update check never reaches the caller.
        /// </summary>
        public static void Start()
        {
            try
            {
                List<Download> downloads = GetDownloads();
                if (MarkPending(downloads))
                {
                    // Only entries that MarkPending gave a Message are passed, so the dialog lists
                    // just the files that need downloading; ShowDialog blocks until it is closed.
                    new DownloadList { Downloads = downloads.Where(w => w.Message != null).ToList(), TopMost = false }.ShowDialog();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when at least one entry needs downloading, and marks those entries. It
        /// first fills each entry's remote-size cache in parallel, then compares sizes one entry at
        /// a time.
        /// </summary>
        internal static bool MarkPending(List<Download> downloads)
        {
            List<Thread> threads = new List<Thread>();
            foreach (Download item in downloads)
            {
                // One thread per entry. Since C# 5 the foreach variable is fresh on each pass, so
                // every closure queries its own item. RemoteSize(false) catches its own errors and
                // stores 0, so a failed request does not end the thread with an unhandled
                // exception.
                Thread thread = new Thread(delegate ()
                {
                    item.RemoteSize(false);
                });
                threads.Add(thread);
                // Background threads do not keep the process alive if the application exits while
                // requests are still outstanding.
                thread.IsBackground = true;
                thread.Start();
            }
            // Join waits for every request, so the comparison below normally reads cached values.
            // RemoteSize still checks UpdateToLastVersion.IsConnected first and returns 0 whenever
            // that reports no connection.
            foreach (Thread thread in threads)
            {
                thread.Join();
            }
            bool pending = false;
            foreach (Download download in downloads)
            {
                // Errors for one entry are swallowed, so the remaining entries are still checked.
                try
                {
                    // A file is pending when it is missing or empty locally, or when the server
                    // reports a positive size that differs from the local one. A remote size of 0,
                    // from being offline or a failed query, never triggers a download of an
                    // existing file. Example: local 1200 and remote 1350 is pending; local 1200
                    // and remote 0 is not; a missing local file is pending whatever the remote
                    // size is.
                    if ((download.LocalSize(false) <= 0) || ((download.RemoteSize(false) != download.LocalSize(false)) && (download.RemoteSize(false) > 0)))
                    {
                        // Message doubles as the pending flag, because Start filters entries on a
                        // non-null Message.
                        download.Message = "در انتظار برای دانلود";
                        download.StatusImage = Properties.Resources.pending.ToBitmap();
                        pending = true;
                    }
                }
                catch
                {
                }
            }
            return pending;
        }

        /// <summary>
        /// Within this file it is set only by MarkPending, for flagged entries, and stays null
        /// otherwise.
        /// </summary>
        public System.Drawing.Image StatusImage { get; set; }

        /// <summary>
        /// Non-null only for entries that MarkPending flagged; Start relies on this to choose what
        /// the dialog shows.
        /// </summary>
        public string Message { get; set; }

        public string Name
        {
            get
            {
                return this._Name;
            }
        }

        public string URL
        {
            get
            {
                return this._URL;
            }
        }

        /// <summary>
        /// Returns the byte length of the file with this entry's name in the startup folder, or 0
        /// when that file does not exist. A size that is found gets cached. On a read error the
        /// cache is set to 0, and the error is rethrown only when ThrowException is true.
        /// </summary>
        internal int LocalSize(bool ThrowException)
        {
            try
            {
                if (this._LocalSize.HasValue)
                {
                    return this._LocalSize.Value;
                }
                string path = Path.Combine(Application.StartupPath, this._Name);
                if (File.Exists(path))
                {
                    // Reads the whole file into memory to obtain its length as an int array
                    // Length.
                    this._LocalSize = File.ReadAllBytes(path).Length;
                    return this._LocalSize.Value;
                }
                else
                {
                    // This result is not cached, so a file that appears later is picked up by the
                    // next call on the same instance.
                    return 0;
                }
            }
            catch
            {
                this._LocalSize = 0;
                if (ThrowException)
                {
                    throw;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the server's Content-Length for URL and caches it. The checks run in this order:
        /// no connection gives 0, or throws if asked to; a cached 0 throws when ThrowException is
        /// true; any other cached value is returned; otherwise a HEAD request is tried, then a GET
        /// through WebClient. Any failure leaves the cache at 0 and returns 0 unless ThrowException
        /// is set.
        /// </summary>
        internal int RemoteSize(bool ThrowException)
        {
            int size;
            try
            {
                // IsConnected is read on every call, before the cache. So a disconnected state
                // returns 0 even when a size was cached earlier, and it also overwrites that
                // cached size with 0.
                if (!UpdateToLastVersion.IsConnected)
                {
                    if (ThrowException && (!UpdateToLastVersion.IsConnected))
                    {
                        throw new NotImplementedException("ارتباط اینترنتی برقرار نیست .");
                    }
                    this._RemoteSize = 0;
                    return this._RemoteSize.Value;
                }
                // A cached 0 from an earlier failure becomes an exception here, so Update stops
                // instead of treating the file as up to date.
                if (ThrowException && (this._RemoteSize == 0))
                {
                    throw new Exception("ارتباط اینترنتی برقرار نیست یا ارتباط با سرور برقرار نشده.");
                }
                if (this._RemoteSize.HasValue)
                {
                    return this._RemoteSize.Value;
                }
                size = 0;
                try
                {
                    // HEAD asks only for headers, so no file body is transferred. KeepAlive false
                    // closes the connection once the response arrives.
                    HttpWebRequest request = WebRequest.Create(this.URL) as HttpWebRequest;
                    request.KeepAlive = false;
                    request.Method = "HEAD";
                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    response.Close();
                    // A missing or non-numeric Content-Length, or one above int.MaxValue, makes
                    // int.Parse throw, which sends control to the WebClient fallback below.
                    size = int.Parse(response.Headers.Get("Content-Length"));
                    this._RemoteSize = size;
                }
                catch (Exception exception)
                {
                    try
                    {
                        WebClient client = new WebClient();
                        // OpenRead starts a GET and the stream is closed at once; only the
                        // response headers are used.
                        client.OpenRead(this.URL).Close();
                        // Convert.ToInt32 returns 0 for a missing header, so a server that omits
                        // it gives a cached size of 0 instead of an exception.
                        size = Convert.ToInt32(client.ResponseHeaders["Content-Length"]);
                        this._RemoteSize = size;
                        client.Dispose();
                    }
                    catch (Exception exception2)
                    {
                        // Both failure messages and the URL are written to log.txt in the startup
                        // folder, replacing its contents. The exception thrown next is caught by
                        // the outer handler, which stores 0.
                        File.WriteAllLines(Application.StartupPath + "/log.txt", new string[] { exception2.Message, this.URL, exception.Message });
                        throw new Exception("مشکلی در دریافت حجم فایل از سرور رخ داده\r\n" + exception2.Message + "\r\n" + exception.Message);
                    }
                    // Reached only when the fallback succeeded; the HEAD failure message is logged
                    // and replaces the contents of log.txt.
                    File.WriteAllLines(Application.StartupPath + "/log.txt", new string[] { exception.Message });
                }
            }
            catch
            {
                // Every failure, including the exceptions thrown on purpose above, ends with a
                // cached 0.
                this._RemoteSize = 0;
                if (ThrowException)
                {
                    throw;
                }
                return 0;
            }
            return size;
        }

        /// <summary>
        /// Downloads and installs this entry's file when the server size is positive and differs
        /// from the local size. Unlike MarkPending it passes ThrowException true, so errors from
        /// the connection, the size query and the local read reach the caller. The file is
        /// downloaded to a uniquely named temporary file before it touches the target, so a failed
        /// download leaves the existing file in place.
        /// </summary>
        public void Update()
        {
            try
            {
                // Example: local 1200 and remote 1200 returns without downloading. A missing local
                // file gives a LocalSize of 0, which differs from any positive remote size, so the
                // download goes ahead.
                if ((this.RemoteSize(true) <= 0) || (this.LocalSize(true) == this.RemoteSize(true)))
                {
                    return;
                }
            }
            catch
            {
                throw;
            }
            WebClient client = new WebClient();
            string fileName = Application.StartupPath;
            fileName = Path.Combine(fileName, "TempDownload");
            try
            {
                if (!Directory.Exists(fileName))
                {
                    Directory.CreateDirectory(fileName);
                }
                // A new GUID on each call keeps repeated or concurrent downloads from overwriting
                // each other's temporary files.
                fileName = Path.Combine(fileName, Guid.NewGuid().ToString());
            }
            catch
            {
                // An error while creating the folder is replaced by a fixed Persian message, so
                // the details of the original exception are not passed on.
                throw new Exception("خطایی در ایجاد پوشه دانلود رخ داده است");
            }
            try
            {
                // Any download error is likewise rethrown as a fixed Persian message without the
                // underlying exception.
                client.DownloadFile(this._URL, fileName);
            }
            catch
            {
                throw new Exception("خطایی در دانلود فایل رخ داده");
            }
            string path = Path.Combine(Application.StartupPath, this.Name);
            try
            {
                // Delete and then Move puts the new file in place. If either throws, File.Replace
                // is tried instead.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(fileName, path);
            }
            catch (Exception exception)
            {
                try
                {
                    // File.Replace with no backup path puts the downloaded content at the target
                    // path, and it needs the target to exist. If it also fails, both exception
                    // messages go into the exception that is thrown.
                    File.Replace(fileName, path, null);
                }
                catch (Exception exception2)
                {
                    throw new Exception("خطایی در جایگزین کردن فایل رخ داده\r\n" + exception2.Message + "\r\n" + exception.Message);
                }
            }
        }
    }
}
