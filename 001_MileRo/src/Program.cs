using System;
using System.Configuration;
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
