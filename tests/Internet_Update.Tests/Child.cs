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
    /// prints the windows it saw and what DownloadList ended with. It answers one window at a time, and a
    /// message box only when no other window is open: under Mono, a modal window that closes on one thread
    /// just as another thread's window closes can throw in WinForms and leave the program hanging.
    /// Arguments: ANSWER DOTNET_VERSION [PRODUCT_CODE ... | DownloadDotNet]
    /// </summary>
    static class Child
    {
        static readonly HashSet<Form> Seen = new HashSet<Form>();
        static readonly HashSet<Form> Answered = new HashSet<Form>();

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
                        Form[] forms = Application.OpenForms.Cast<Form>().ToArray();
                        foreach (Form form in forms.Where(f => Seen.Add(f)))
                        {
                            Console.WriteLine("shown: " + form.Text);
                        }
                        forms.FirstOrDefault(f => Answer(f, answer, forms.Length));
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

        static bool Answer(Form form, DialogResult answer, int openForms)
        {
            DownloadList list = form as DownloadList;
            if (form is GetDataFromServer || Answered.Contains(form) || (list == null ? openForms > 1 : list.Downloads.Any(d => d.Message == "در انتظار برای دانلود" || d.Message == "در حال دانلود...")))
            {
                return false;
            }
            Answered.Add(form);
            foreach (Download download in list?.Downloads ?? new List<Download>())
            {
                Console.WriteLine(download.Name + ": " + download.Message);
            }
            form.Invoke(new Action(() => { form.DialogResult = answer; }));
            return true;
        }
    }
}
