using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

using UIConfig;

namespace MileRo
{
    internal static class Program
    {
        /// <summary>
        /// Старт програми: конфігурація вікон, розділ валют app.config (якщо оголошений), головне вікно
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // an exception in a window's handler is logged and the program goes on
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { CLogger.WriteToLog(e.Exception.ToString()); };
            // Mono saves a user setting that was never assigned as empty: the key folder is assigned so that it is kept
            Properties.Settings.Default.PFXFolderPath = Properties.Settings.Default.PFXFolderPath;
            // Windows always has the personal certificate store that the carrier list opens; Mono makes it on first opening for write
            using (X509Store store = new X509Store(StoreName.My))
            {
                store.Open(OpenFlags.ReadWrite);
            }
            try
            {
                UserConfiguration.Configuration.LoadConfig();
                ConfigurationManager.GetSection("currency");
            }
            catch (Exception ex)
            {
                CLogger.WriteToLog(ex.Message);
            }

            Application.Run(new FrmMain());

            UserConfiguration.Configuration.SaveConfig();
        }
    }
}
