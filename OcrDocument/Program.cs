/*
 * Starts the WinForms app on an STA thread with MainForm and holds app-wide state: the file names
 * of the two saved networks and one shared CurrentDocument, created with no document open.
 */
using System;
using System.Windows.Forms;

namespace OcrDocument
{
    static class Program
    {
        /// <summary>
        /// Relative names, the same ones that btnSaveNetwork_Click in LearningForm writes.
        /// </summary>
        public const string NetworkPath = "network.net";
        public const string INetworkPath = "inetwork.net";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
        
        //Za svakako
        public static CurrentDocument CurrentDocument = new CurrentDocument()
                                                            {
                                                                OpenedDocument = null
                                                            };
    }
}
