/*
 * Runs the updater end to end under Mono. Each test makes a fresh installation folder and serves
 * chosen files from a local HTTP server, reached through http_proxy. It runs Program.Main through
 * the Child exe with one fixed answer and a faked .NET version, then checks the files left behind
 * and the window titles and statuses the Child printed. The server folder is shared state, which
 * is why parallel runs are switched off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Internet_Update.Tests
{
    public class UpdaterTests
    {
        const string DotNet48 = "4.8.04084";
        const string DotNet45 = "4.5.51209";
        const string DotNet462 = "4.6.01590";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Older is the updater built here. Newer is the test exe, and the tests rely on its build
        /// part being higher than Older's.
        /// </summary>
        static readonly string Older = Path.Combine(Bin, "Internet_Update.exe");
        static readonly string Newer = Path.Combine(Bin, "Internet_Update.Tests.exe");
        static readonly string Root = Path.Combine(Path.GetTempPath(), "Internet_Update.Tests");
        static readonly string Served = Path.Combine(Root, "server");
        /// <summary>
        /// Static initializers run in textual order, so Root and Served are set before StartServer
        /// uses them, and the server starts once per test run.
        /// </summary>
        static readonly string Proxy = StartServer();
        /// <summary>
        /// A port that was free and then released, so nothing should listen there and the updater's
        /// requests fail as they would without a connection.
        /// </summary>
        static readonly string NoProxy = "http://127.0.0.1:" + FreePort();

        static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener stops at once, so another process
            // could take the port before it is used.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string StartServer()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            string port = FreePort().ToString();
            new Thread(() => UpdateServer.Program.Main(new[] { Served, port })) { IsBackground = true }.Start();
            // Polls up to 50 times, 100 ms apart, until a TCP connect succeeds; after about five
            // seconds it returns anyway.
            for (int i = 0; i < 50 && !new TcpClient().ConnectAsync("127.0.0.1", int.Parse(port)).ContinueWith(t => !t.IsFaulted).Result; i++)
            {
                Thread.Sleep(100);
            }
            return "http://127.0.0.1:" + port;
        }

        /// <summary>Serves the given files (path under the server, source file or content) and nothing else.</summary>
        static void Serve(params string[] pathsAndFiles)
        {
            if (Directory.Exists(Served))
            {
                Directory.Delete(Served, true);
            }
            for (int i = 0; i < pathsAndFiles.Length; i += 2)
            {
                // The first segment of a name like ScaleDal/DaldaRo.exe is the source folder the
                // server reads for File_LastVersions. Any path can be fetched with GET.
                string path = Path.Combine(Served, pathsAndFiles[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (File.Exists(pathsAndFiles[i + 1]))
                {
                    File.Copy(pathsAndFiles[i + 1], path);
                }
                else
                {
                    File.WriteAllText(path, pathsAndFiles[i + 1]);
                }
            }
        }

        /// <summary>A new installation: Internet_Update.exe with the Child exe beside it.</summary>
        static string Install()
        {
            string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Each call makes a new GUID-named folder, so tests never share installed files, the
            // registry or TempDownload.
            foreach (string file in Directory.GetFiles(Bin).Where(f => Path.GetFileName(f).StartsWith("Internet_Update") || Path.GetFileName(f).StartsWith("System.")))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            return dir;
        }

        static Process Start(string dir, string proxy, string runtime, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(runtime, "Internet_Update.Tests.exe " + arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Mono's web requests go through http_proxy, so the updater's fixed addresses reach
            // the local server, or fail when NoProxy is used.
            info.EnvironmentVariables["http_proxy"] = proxy;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_THREADS_PER_CPU"] = "500";
            // Registry values written in one run persist for later runs in the same folder, and
            // for no other folder.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            info.EnvironmentVariables["HOME"] = dir;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs Program.Main in dir through the Child exe until it ends, or until it prints <paramref name="until"/>,
        /// and returns what the Child printed.
        /// </summary>
        static string Run(string dir, string proxy, string answer, string dotNetVersion, string codes = "", string until = null)
        {
            using (Process process = Start(dir, proxy, "mono", answer + " " + dotNetVersion + " " + codes))
            {
                StringBuilder output = new StringBuilder();
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.StandardInput.Close();
                // Checks every 100 ms. After 1800 checks, about three minutes, or once the output
                // contains until, the process is killed; the assert then fails only in the timeout
                // case.
                for (int i = 0; !process.WaitForExit(100); i++)
                {
                    lock (output)
                    {
                        if (i > 1800 || (until != null && output.ToString().Contains(until)))
                        {
                            process.Kill();
                            Assert.True(i <= 1800, "Internet_Update did not end:\n" + output);
                        }
                    }
                }
                process.WaitForExit();
                // A run cut short through until was killed, so its exit code is not checked.
                Assert.True(until != null || process.ExitCode == 0, "Internet_Update ended with " + process.ExitCode + ":\n" + output);
                return output.ToString();
            }
        }

        static void AssertSame(string expectedFile, string actualFile)
        {
            Assert.Equal(File.ReadAllBytes(expectedFile), File.ReadAllBytes(actualFile));
        }

        /// <summary>
        /// Mono names another process after its runtime binary, so the instances run on a copy of the
        /// runtime that bears the program's name, as Windows names them after their exe.
        /// </summary>
        [Fact]
        public void NewStartEndsTheRunningOne()
        {
            Serve();
            string dir = Install();
            string runtime = Path.Combine(dir, "Internet_Update.Tests");
            File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
            Process.Start("chmod", "+x " + runtime).WaitForExit();
            // The first instance must still be running after three seconds. A second start in the
            // same folder must end it within 30 seconds while the second keeps running.
            using (Process first = Start(dir, Proxy, runtime, "No " + DotNet48 + " 1"))
            {
                Thread.Sleep(3000);
                Assert.False(first.HasExited);
                using (Process second = Start(dir, Proxy, runtime, "No " + DotNet48 + " 1"))
                {
                    bool ended = first.WaitForExit(30000);
                    bool secondRuns = !second.HasExited;
                    second.Kill();
                    Assert.True(ended);
                    Assert.True(secondRuns);
                }
            }
        }

        [Fact]
        public void SelfUpdateDownloadsTheNewerUpdaterAndWritesTheSwapBatch()
        {
            Serve("InternetUpdater/Internet_Update.exe", Newer, "download/InternetUpdater/DllTechnoCallerV11.dll", "v11");
            string dir = Install();
            File.Copy(Newer, Path.Combine(dir, "DaldaRo.exe"));
            string output = Run(dir, Proxy, "No", DotNet48, "2");
            AssertSame(Newer, Path.Combine(dir, "TempDownload", "Internet_Update.exe"));
            // Blank lines are dropped before comparing. The rest must match exactly, including the
            // trailing space after exit and the slash before Internet_Update.exe.
            Assert.Equal(new[] { "taskkill /f /im Internet_Update.exe", "move \"" + Path.Combine(dir, "TempDownload", "Internet_Update.exe") + "\" \"" + dir + "/Internet_Update.exe\"", "Internet_Update.exe", "exit " },
                File.ReadAllLines(Path.Combine(dir, "UpdaterReplace.bat")).Where(l => l != "").ToArray());
            // DaldaRo.exe of build 5438 or later takes the V11 DllTechnoCaller.dll.
            Assert.Contains("DllTechnoCaller.dll: دانلود انجام شد", output);
            Assert.Equal("v11", File.ReadAllText(Path.Combine(dir, "DllTechnoCaller.dll")));
        }

        [Fact]
        public void DotNetCheckDownloadsTheInstallerOrOffersThePage()
        {
            Serve("download/Software/DotNetFramework4.6.1.exe", "installer");
            string dir = Install();
            Run(dir, Proxy, "No", DotNet45, "1");
            Assert.Equal("installer", File.ReadAllText(Path.Combine(dir, "TempDownload", "DotNet.exe")));

            // Calling DownloadDotNet alone shows the هشدار window for the 4.5 version only, not
            // for 4.8 or 4.6.2.
            Assert.Contains("shown: هشدار", Run(Install(), Proxy, "No", DotNet45, "DownloadDotNet"));
            Assert.DoesNotContain("shown: هشدار", Run(Install(), Proxy, "No", DotNet48, "DownloadDotNet"));
            Assert.DoesNotContain("shown: هشدار", Run(Install(), Proxy, "No", DotNet462, "DownloadDotNet"));
        }

        [Fact]
        public void InteractiveStartUpdatesInstalledProductsAndSupportFiles()
        {
            Serve("ScaleDal/DaldaRo.exe", Newer, "WebNP/WebNP.exe", Newer, "Accounting/Accounting.exe", Newer,
                "download/InternetUpdater/7z.dll", "7z", "download/InternetUpdater/Tiny.OCX", "new Tiny.OCX");
            string dir = Install();
            // DaldaRo.exe is older than the server's copy, WebNP.exe has the same build plus
            // trailing text, and Accounting.exe is absent. These give the replace, keep and skip
            // cases asserted below.
            File.Copy(Older, Path.Combine(dir, "DaldaRo.exe"));
            File.Copy(Newer, Path.Combine(dir, "WebNP.exe"));
            File.AppendAllText(Path.Combine(dir, "WebNP.exe"), "local");
            File.WriteAllText(Path.Combine(dir, "Tiny.OCX"), "old");
            string output = Run(dir, Proxy, "No", DotNet48);
            Assert.Contains("shown: دریافت اطلاعات از سرور", output);
            Assert.Contains("shown: به روز رسانی", output);
            Assert.DoesNotContain("shown: خطا", output);
            Assert.DoesNotContain("shown: هشدار", output);
            AssertSame(Newer, Path.Combine(dir, "DaldaRo.exe"));
            Assert.EndsWith("local", File.ReadAllText(Path.Combine(dir, "WebNP.exe")));
            Assert.False(File.Exists(Path.Combine(dir, "Accounting.exe")));
            Assert.Contains("7z.dll: دانلود انجام شد", output);
            Assert.Equal("7z", File.ReadAllText(Path.Combine(dir, "7z.dll")));
            Assert.Equal("new Tiny.OCX", File.ReadAllText(Path.Combine(dir, "Tiny.OCX")));
            // Calendar.dll is not served; the list reports it with this message, and the run still
            // ends normally.
            Assert.Contains("Calendar.dll: ارتباط اینترنتی برقرار نیست یا ارتباط با سرور برقرار نشده.", output);

            // With no reachable server the خطا window appears, and the run is killed once that
            // title is printed.
            Assert.Contains("shown: خطا", Run(Install(), NoProxy, "No", DotNet48, until: "shown: خطا"));
        }

        [Fact]
        public void AutomaticStartAsksFirstAndADeclineWaitsADay()
        {
            Serve("ScaleDal/DaldaRo.exe", Newer, "download/InternetUpdater/7z.dll", "7z");
            string dir = Install();
            File.Copy(Older, Path.Combine(dir, "DaldaRo.exe"));
            // Here the update question appears. Answered No, it leaves DaldaRo.exe old, while
            // 7z.dll still downloads.
            string output = Run(dir, Proxy, "No", DotNet48, "2");
            Assert.Contains("shown: به روز رسانی", output);
            Assert.Contains("7z.dll: دانلود انجام شد", output);
            AssertSame(Older, Path.Combine(dir, "DaldaRo.exe"));

            // A second run in the same folder, within the day that the refusal set, asks nothing
            // and changes nothing, even with Yes.
            output = Run(dir, Proxy, "Yes", DotNet48, "2");
            Assert.DoesNotContain("shown: به روز رسانی", output);
            AssertSame(Older, Path.Combine(dir, "DaldaRo.exe"));

            // A fresh installation has no postponement, so answering Yes replaces DaldaRo.exe.
            dir = Install();
            File.Copy(Older, Path.Combine(dir, "DaldaRo.exe"));
            Run(dir, Proxy, "Yes", DotNet48, "2");
            AssertSame(Newer, Path.Combine(dir, "DaldaRo.exe"));
        }
    }
}
