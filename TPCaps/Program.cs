/*
 * Starts the Windows Forms application around one static TApp, whose constructor stores My
 * Documents as the default code directory, builds the main form and registers itself with
 * TProjectMgr before Main shows that form.
 */
using System;
using System.Runtime.Loader;
using System.Windows.Forms;
using DllMcu;
using Utils;

namespace TPCaps
{
    internal static class Program
    {
        static readonly TApp app = new();
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(app.Form);
        }
    }
    public class TApp
    {
        private readonly MainForm MForm;
        public MainForm Form { get => MForm; }
        internal TApp()
        {
            AppContext.SetData("DefaultCodeDir", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            MForm = new MainForm(this);
            // Project loading and clearing reach the form through this static reference, so it has
            // to be set before any project operation runs.
            TProjectMgr.App = this;
        }
        internal void addSensor(TSensorDes ss) { Form.addSensor(ss); }
        internal void ClearSensors() { Form.ClearSensors(); TSensorMgr.Clear(); }
    }
}
