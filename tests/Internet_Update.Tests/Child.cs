using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Internet_Update.Tests
{
    /// <summary>
    /// The tests start this exe in a folder of its own, beside a copy of Internet_Update.exe, as a user's
    /// installation: it writes the .NET Framework version into the registry that MONO_REGISTRY_PATH names,
    /// runs Program.Main with the given arguments, answers every question with the given answer, and
    /// prints the windows it saw and what DownloadList ended with.
    /// Arguments: ANSWER DOTNET_VERSION [PRODUCT_CODE ... | DownloadDotNet]
    /// </summary>
    static class Child
    {
        static readonly HashSet<Form> Seen = new HashSet<Form>();

        static void Main(string[] args)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", args[1]);
            DialogResult answer = (DialogResult)Enum.Parse(typeof(DialogResult), args[0]);
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(100);
                    try
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            Answer(form, answer);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            if (args.Length > 2 && args[2] == "DownloadDotNet")
            {
                // The interactive start's .NET check alone: beside the main thread's first window, its
                // question can crash libgdiplus under Mono.
                typeof(Download).Assembly.GetType("Internet_Update.Program").GetMethod("DownloadDotNet").Invoke(null, new object[] { false });
                return;
            }
            typeof(Download).Assembly.EntryPoint.Invoke(null, new object[] { args.Skip(2).ToArray() });
        }

        static void Answer(Form form, DialogResult answer)
        {
            DownloadList list = form as DownloadList;
            if (Seen.Contains(form) || (list != null && list.Downloads.Any(d => d.Message == "در انتظار برای دانلود" || d.Message == "در حال دانلود...")))
            {
                return;
            }
            Seen.Add(form);
            Console.WriteLine("shown: " + form.Text);
            if (form is GetDataFromServer)
            {
                return;
            }
            foreach (Download download in list?.Downloads ?? new List<Download>())
            {
                Console.WriteLine(download.Name + ": " + download.Message);
            }
            form.Invoke(new Action(() => { form.DialogResult = answer; }));
        }
    }
}
