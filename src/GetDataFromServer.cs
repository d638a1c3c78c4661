/*
 * Fetches the download list on a background thread once the form appears, stores it in Program.lst
 * after Download.MarkPending has run on it, then sets DialogResult to OK on the UI thread, which
 * ends a modal showing.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Internet_Update
{
    public partial class GetDataFromServer : Form
    {
        public GetDataFromServer()
        {
            InitializeComponent();
        }

        private void GetDataFromServer_Shown(object sender, EventArgs e)
        {
            new Thread(() =>
            {
                Program.lst = Download.GetDownloads();
                Download.MarkPending(Program.lst);
                try
                {
                    BeginInvoke(new Action(() => { DialogResult = DialogResult.OK; }));
                }
                catch (InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
        }
    }
}
