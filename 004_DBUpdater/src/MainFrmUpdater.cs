/*
 * Window that shows the database version and runs the updater. Load creates one CMDBUpdater for
 * the startup folder, sends its evtMsg to the log box and shows the version it reads. The update
 * button runs the whole update. The "..." button repoints the same updater at a chosen folder and
 * reads the version again.
 */
using System;
using System.Windows.Forms;

using DBUpdater.MDBUpadate;

namespace DBUpdater
{
    public partial class MainFrmUpdater : Form
    {
        /// <summary>
        /// Created in Load; both button handlers use this instance.
        /// </summary>
        CMDBUpdater mdbUpdater = null;

        /// <summary>
        /// Load overwrites this with the startup folder, so this value, or one given through
        /// TargetDir before Load, does not reach the updater.
        /// </summary>
        private string strTargetDir = @"C:\Program Files\Vendor\Vendor ePayment\";
        public string TargetDir
        {       
            set { strTargetDir = value; }
        }

        string strDbVersionCurrent = string.Empty;
        
        public MainFrmUpdater()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Target of evtMsg; each message is written on its own line. The updater runs
        /// synchronously inside the click handler, so these calls come on the UI thread.
        /// </summary>
        public void ShowLog(string strMsg)
        {
            richTxtLog.AppendText(strMsg);
            richTxtLog.AppendText(Environment.NewLine);
        }

        private void MainFrmUpdater_Load(object sender, EventArgs e)
        {
            try
            {
                strTargetDir = Application.StartupPath;
                mdbUpdater = new CMDBUpdater(strTargetDir);
                mdbUpdater.evtMsg += new MessageDelefate(ShowLog);

                string strMsg = string.Empty;
                if (!mdbUpdater.GetDbVersion(out strDbVersionCurrent, out strMsg))
                {
                    MessageBox.Show(strMsg);
                    return;
                }
                txtCurrDbVersion.Text = strDbVersionCurrent;                
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                string resMsg = string.Empty;
                // The return value and resMsg are not used; the user sees only what evtMsg wrote
                // to the log, and the version box is not refreshed here.
                mdbUpdater.ExecUpdate(out resMsg);
            }            
          catch (Exception ex)
            {
                ShowLog(ex.Message);
                MessageBox.Show(ex.Message);
            }
        }

        private void btnDbSelect_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // Changes both the database file and the script folder that later updates use.
                mdbUpdater.TargetDir = dlg.SelectedPath;
            }
            try
            {
                string strMsg = string.Empty;
                if (!mdbUpdater.GetDbVersion(out strDbVersionCurrent, out strMsg))
                {
                    MessageBox.Show(strMsg);
                    return;
                }
                txtCurrDbVersion.Text = strDbVersionCurrent;   
            }

            catch (Exception ex)
            {
              MessageBox.Show(ex.Message);
            }
                
        }
    }
}
