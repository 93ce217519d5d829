using System;
using System.Threading;
using System.Windows.Forms;

namespace OcrDocument
{
    public partial class ProgressBarForm : Form
    {
        /// <summary>
        /// Gets setProgress(percent) and setStatus(text), which may be called from its thread.
        /// </summary>
        private readonly Action<Action<int>, Action<string>> work;

        public ProgressBarForm(string title, string status, Action<Action<int>, Action<string>> work)
        {
            InitializeComponent();
            Text = title;
            lblStatus.Text = status;
            this.work = work;
        }

        /// <summary>
        /// Runs the work on its own thread and closes the dialog when it ends, so ShowDialog
        /// returns then.
        /// </summary>
        private void ProgressBarForm_Shown(object sender, EventArgs e)
        {
            new Thread(() =>
            {
                work(SetProgress, SetStatus);
                BeginInvoke(new Action(Close));
            }).Start();
        }

        private void SetProgress(int percent)
        {
            BeginInvoke(new Action(() => progressBar1.Value = percent));
        }

        private void SetStatus(string status)
        {
            BeginInvoke(new Action(() => lblStatus.Text = status));
        }
    }
}
