/*
 * Lists the entries of Downloads in a grid when the form appears, then updates them one by one on
 * a background thread. Each step's status, or the exception message, goes into the entry's Message
 * and, through the UI thread, into that row's status cell.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Internet_Update
{
    public partial class DownloadList : Form
    {
        public List<Download> Downloads { get; set; }

        public DownloadList()
        {
            InitializeComponent();
        }

        private void DownloadList_Shown(object sender, EventArgs e)
        {
            // Downloads must be set before the form is shown. Rows are added in list order, so row
            // i is Downloads[i], which ShowMessage relies on.
            foreach (Download download in Downloads)
            {
                dataGridView1.Rows.Add(download.StatusImage, download.Name, download.Message);
            }
            new Thread(() =>
            {
                for (int i = 0; i < Downloads.Count; i++)
                {
                    ShowMessage(i, "در حال دانلود...");
                    try
                    {
                        Downloads[i].Update();
                        ShowMessage(i, "دانلود انجام شد");
                    }
                    catch (Exception ex)
                    {
                        ShowMessage(i, ex.Message);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private void ShowMessage(int index, string message)
        {
            Downloads[index].Message = message;
            // BeginInvoke throws InvalidOperationException once the form has no handle; that
            // exception is ignored so the worker loop keeps going.
            try
            {
                BeginInvoke(new Action(() => { dataGridView1.Rows[index].Cells[colMessage.Index].Value = message; }));
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
