/*
 * Lets the user choose which data to exchange and, on the start button, runs one exchange session
 * through the shared data service layer. The choices are documents, an extract over a date range,
 * own data, own accounts, the bank directory and an optional login and password change. The start
 * handler checks the credential fields and copies the checkbox and date states into an update
 * struct. It then shows a login dialog, stores the login settings and calls Session. Progress
 * messages come back through a delegate that is registered just before that call and removed after
 * it, and they are appended to the log list on the UI thread. The exit button closes with a result
 * taken from the last session outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using UIConfig;
using UIConfig.Forms;

namespace MileRo.DataService
{
    public class FrmRfsSession : UIForm
	{
        private const Char SelectedCertDelim = '|';
        /// <summary>
        /// Matches WriteToLogListView so the log write can be posted to the list view's thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void UpdateLogViewMsgDelegate(String strMsg, Int32 nColor);
        /// <summary>
        /// Static, so every instance of the form shares it; each run of the start button replaces
        /// it with a delegate bound to that run's login form.
        /// </summary>
        private static BITUserAuthentication.SetPFXFolderDeletgate setPFXFolder;
        /// <summary>
        /// Результат обмена
        /// </summary>
        private bool bSessionResult;

        public FrmRfsSession()
		{
			try
			{
				InitializeComponent();

				// The start position is switched to Manual so a stored position from
				// GetFrmConfiguration takes effect; if nothing is restored, the designer's
				// position comes back. Any exception here is logged and the form still opens.
				FormStartPosition save= this.StartPosition;
				this.StartPosition = FormStartPosition.Manual;
				if (!UserConfiguration.Configuration.GetFrmConfiguration(this))
					this.StartPosition = save;
			}
			catch (Exception ex)
			{
				CLogger.WriteToLog(ex.Message);
			}
		}

        /// <summary>
        /// Disposes the designer's component container only on explicit disposal, then lets the
        /// base form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FrmRfsSession_Load(object sender, EventArgs e)
        {
        }

        private void FrmRfsSession_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Setting DialogResult to None on each validation failure keeps the dialog open. The login
        /// and password checks run only when the access-change box is ticked.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (chkAut.Checked)
            {
                if (txtNewLogin.Text.Length <= 0)
                {
                    MessageBox.Show(this, "Новий логін невірний.");
                    this.DialogResult = DialogResult.None;
                    return;
                }
                if (txtNewPwd.Text.Length <= 0)
                {
                    MessageBox.Show(this, "Новий пароль невірний.");
                    this.DialogResult = DialogResult.None;
                    return;
                }
                if (!txtNewPwd.Text.Equals(txtNewPwd2.Text))
                {
                    MessageBox.Show(this, "Паролі не співпадають.");
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }

            Documents.UpdateObjectsStruct Objs;
            Objs.bIsDocsUpdate = chkDocuments.Checked;
            Objs.bIsGuarantUpdate = chkGuarantRequest.Checked;
            Objs.bIsClientUpdate = chkClient.Checked;
            Objs.bIsRfsAccsUpdate = chkRfsAccounts.Checked;
            Objs.bIsBanksUpdate = chkBanks.Checked;
            Objs.bIsExtract = chkExtract.Checked;

            // The two pickers are put in order whichever way they were set: picking the 10th as
            // the start and the 5th as the end gives dtExtract = 5th and dtExtractEnd = 10th.
            // Times are dropped with .Date.
            Objs.dtExtractEnd = dtPickExtractDateEnd.Value.Date >= dtPickExtractDate.Value.Date ? dtPickExtractDateEnd.Value.Date : dtPickExtractDate.Value.Date;
            Objs.dtExtract = dtPickExtractDate.Value.Date <= dtPickExtractDateEnd.Value.Date ? dtPickExtractDate.Value.Date : dtPickExtractDateEnd.Value.Date;

            Objs.bIsExtractVirtual = chkExtractVirtual.Checked;
            Objs.bIsAutChange = chkAut.Checked;
            Objs.strNewLogin = txtNewLogin.Text;
            Objs.strNewPwd = txtNewPwd.Text;

            String strErrorMsg = String.Empty;
            LoginClient lc = new LoginClient(this);
            String strDefCertSN;
            ElveRel.CDevice cd = LoginClient.getDefaultDevice(out strDefCertSN);
            
            BITUserAuthentication.FrmLogin frmLogin = null;

            // With the stub crypto service, the login form comes preloaded with the saved user
            // name and a demo certificate.
            if (!X509Client.CryptoService.bIsStub)
            {
                frmLogin = new BITUserAuthentication.FrmLogin("uk-UA");
                frmLogin.ShowInTaskbar = false;
                frmLogin.StartPosition = FormStartPosition.CenterParent;
            }
            else
            {
                frmLogin = new BITUserAuthentication.FrmLogin("uk-UA", CCommon.strLoginUserName, X509Client.CryptoService.GetDemoCert());
                frmLogin.ShowInTaskbar = false;
                frmLogin.StartPosition = FormStartPosition.CenterParent;
            }

            // The default device and certificate are passed only when both were found.
            if (cd != null && !String.IsNullOrEmpty(strDefCertSN))
            {
                frmLogin.DefaultDev = cd;
                frmLogin.DefaultCertSN = strDefCertSN;
            }

            // A stored PIN is trimmed and passed on only when it is not blank.
            if(!String.IsNullOrEmpty(Properties.Settings.Default.CardPIN.Trim()))
            {
                frmLogin.CardPin = Properties.Settings.Default.CardPIN.Trim();
            }

            

            frmLogin.PFXFolderPath = Properties.Settings.Default.PFXFolderPath;
            frmLogin.bIsCheckConnection = Properties.Settings.Default.CheckConnection;

            frmLogin.LoginEventsInit(
                LoginClient.ShowFormOptions,
                LoginClient.TestConnection,
                LoginClient.FindProxy,
                LoginClient.SetRM,
                lc.LoginUser_1, CLogger.WriteToLog);

            frmLogin.SetPFXFolder(frmLogin.PFXFolderPath);
            setPFXFolder = new BITUserAuthentication.SetPFXFolderDeletgate(frmLogin.SetPFXFolder);

            // If the login is not confirmed, the form is disposed and no session or protocol
            // delegate is set up.
            if (frmLogin.ShowDialog(this) != DialogResult.OK) { frmLogin.Dispose(); return; }

            Properties.Settings.Default.CardPIN = frmLogin.CardPin;
            Properties.Settings.Default.BrokerID = CDataServiceLayer.Instance.BrokerID;
            CCommon.strLoginUserName = frmLogin.strLoginName;

            Properties.Settings.Default.Save();

            // CheckConnection is written only before the second Save, so it is persisted by that
            // call.
            Properties.Settings.Default.CheckConnection = frmLogin.bIsCheckConnection;
            Properties.Settings.Default.CardPIN = frmLogin.CardPin;
            Properties.Settings.Default.Save();
            frmLogin.Dispose();
            
            // Registering before Session lets progress messages reach the log while the exchange
            // runs.
            CDataServiceLayer.Instance.SetUpdateProtocolDelegate(new UpdateProtocolDelegate(UpdateSessionProtocol));

            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            // Runs the exchange on this thread under a wait cursor; strErrorMsg is shown only when
            // the result is false.
            bSessionResult = CDataServiceLayer.Instance.Session(Objs, out strErrorMsg);

            this.Cursor = oldCursor;

            if (!bSessionResult)
                MessageBox.Show(strErrorMsg);

            // A new delegate instance still removes the registered one, because delegate equality
            // compares the target and the method.
            CDataServiceLayer.Instance.RemoveUpdateProtocolDelegate(new UpdateProtocolDelegate(UpdateSessionProtocol));
        }

        /// <summary>
        /// nProgress is not used and the method always returns 0. When called off the UI thread,
        /// the write is queued with BeginInvoke, so the caller does not wait for the list to
        /// update.
        /// </summary>
        private int UpdateSessionProtocol(int nProgress, String strMsg, Int16 nColor)
        {
            if (lvLog.InvokeRequired)
            {
                lvLog.BeginInvoke(new UpdateLogViewMsgDelegate(WriteToLogListView), new Object[2] { strMsg, nColor });
            }
            else
            {
                WriteToLogListView(strMsg, nColor);
            }
            return 0;
        }

        /// <summary>
        /// Each entry gets a timestamp prefix. Colour codes -1, 1, 2 and 3 give red, green, light
        /// green and blue; any other code keeps the default colour. If the add throws, the item's
        /// text becomes the exception message followed by the original text, in red.
        /// </summary>
        private void WriteToLogListView(String strToLog, Int32 nColor)
        {
            ListViewItem lvi = new ListViewItem();
            try
            {
                lvi.Text = String.Format("{0}: {1}",
                                    DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"),
                                    strToLog);
                switch (nColor)
                {
                    case -1:
                        lvi.ForeColor = Color.Red;
                        break;
                    case 1:
                        lvi.ForeColor = Color.Green;
                        break;
                    case 2:
                        lvi.ForeColor = Color.LightGreen;
                        break;
                    case 3:
                        lvi.ForeColor = Color.Blue;
                        break;
                }
                lvLog.Items.Add(lvi);
                lvi.EnsureVisible();
            }
            catch (Exception Ex)
            {
                lvi.Text = Ex.Message + "; " + strToLog;
                lvi.ForeColor = Color.Red;
                lvi.EnsureVisible();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The result is OK only if the last session in this form succeeded.
            this.DialogResult = (bSessionResult) ? DialogResult.OK : DialogResult.Cancel;
        }

        private void lvLog_Resize(object sender, EventArgs e)
        {
             // The single column fills the list minus twice the form font's height: with a
             // 13-pixel font, a 530-pixel list gets a 504-pixel column.
             lvLog.Columns[0].Width = lvLog.Width - Convert.ToInt32(this.Font.GetHeight() * 2);
        }

        private void chkAut_CheckedChanged(object sender, EventArgs e)
        {
            // One assignment shows or hides all login and password labels and boxes together with
            // the checkbox state.
            lblNewLogin.Visible = lblNewPwd.Visible = lblNewPwd2.Visible = lblNewPwd3.Visible = txtNewLogin.Visible = txtNewPwd.Visible = txtNewPwd2.Visible = chkAut.Checked;

        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Holds designer components; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Designer layout: documents and extract start ticked, and the guarantee and
        /// interim-extract boxes are hidden and disabled, so their flags stay unticked unless code
        /// changes them.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkDocuments = new System.Windows.Forms.CheckBox();
            this.lvLog = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.chkGuarantRequest = new System.Windows.Forms.CheckBox();
            this.groupBoxDict = new System.Windows.Forms.GroupBox();
            this.chkClient = new System.Windows.Forms.CheckBox();
            this.chkRfsAccounts = new System.Windows.Forms.CheckBox();
            this.chkBanks = new System.Windows.Forms.CheckBox();
            this.groupBoxPwd = new System.Windows.Forms.GroupBox();
            this.chkAut = new System.Windows.Forms.CheckBox();
            this.txtNewLogin = new System.Windows.Forms.TextBox();
            this.lblNewPwd3 = new System.Windows.Forms.Label();
            this.lblNewLogin = new System.Windows.Forms.Label();
            this.lblNewPwd2 = new System.Windows.Forms.Label();
            this.txtNewPwd = new System.Windows.Forms.TextBox();
            this.txtNewPwd2 = new System.Windows.Forms.TextBox();
            this.lblNewPwd = new System.Windows.Forms.Label();
            this.groupBoxDoc = new System.Windows.Forms.GroupBox();
            this.lblTo = new System.Windows.Forms.Label();
            this.lblFrom = new System.Windows.Forms.Label();
            this.dtPickExtractDateEnd = new System.Windows.Forms.DateTimePicker();
            this.chkExtract = new System.Windows.Forms.CheckBox();
            this.dtPickExtractDate = new System.Windows.Forms.DateTimePicker();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkExtractVirtual = new System.Windows.Forms.CheckBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.lblWait = new System.Windows.Forms.Label();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.groupBoxDict.SuspendLayout();
            this.groupBoxPwd.SuspendLayout();
            this.groupBoxDoc.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkDocuments
            // 
            this.chkDocuments.AutoSize = true;
            this.chkDocuments.Checked = true;
            this.chkDocuments.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDocuments.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkDocuments.Location = new System.Drawing.Point(6, 19);
            this.chkDocuments.Name = "chkDocuments";
            this.chkDocuments.Size = new System.Drawing.Size(161, 19);
            this.chkDocuments.TabIndex = 0;
            this.chkDocuments.Text = "Обмiн Документами";
            this.chkDocuments.UseVisualStyleBackColor = true;
            // 
            // lvLog
            // 
            this.lvLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lvLog.Location = new System.Drawing.Point(0, 0);
            this.lvLog.Name = "lvLog";
            this.lvLog.Size = new System.Drawing.Size(530, 208);
            this.lvLog.TabIndex = 3;
            this.lvLog.UseCompatibleStateImageBehavior = false;
            this.lvLog.View = System.Windows.Forms.View.Details;
            this.lvLog.Resize += new System.EventHandler(this.lvLog_Resize);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Протокол обміну даними";
            this.columnHeader1.Width = 350;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.chkGuarantRequest);
            this.splitContainer.Panel1.Controls.Add(this.groupBoxDict);
            this.splitContainer.Panel1.Controls.Add(this.groupBoxPwd);
            this.splitContainer.Panel1.Controls.Add(this.groupBoxDoc);
            this.splitContainer.Panel1.Controls.Add(this.btnCancel);
            this.splitContainer.Panel1.Controls.Add(this.chkExtractVirtual);
            this.splitContainer.Panel1.Controls.Add(this.btnStart);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.lvLog);
            this.splitContainer.Panel2.Controls.Add(this.lblWait);
            this.splitContainer.Size = new System.Drawing.Size(530, 489);
            this.splitContainer.SplitterDistance = 258;
            this.splitContainer.TabIndex = 4;
            // 
            // chkGuarantRequest
            // 
            this.chkGuarantRequest.AutoSize = true;
            this.chkGuarantRequest.Enabled = false;
            this.chkGuarantRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkGuarantRequest.Location = new System.Drawing.Point(340, 154);
            this.chkGuarantRequest.Name = "chkGuarantRequest";
            this.chkGuarantRequest.Size = new System.Drawing.Size(151, 19);
            this.chkGuarantRequest.TabIndex = 9;
            this.chkGuarantRequest.Text = "Заяви на гарантію";
            this.chkGuarantRequest.UseVisualStyleBackColor = true;
            this.chkGuarantRequest.Visible = false;
            // 
            // groupBoxDict
            // 
            this.groupBoxDict.Controls.Add(this.chkClient);
            this.groupBoxDict.Controls.Add(this.chkRfsAccounts);
            this.groupBoxDict.Controls.Add(this.chkBanks);
            this.groupBoxDict.Location = new System.Drawing.Point(272, 7);
            this.groupBoxDict.Name = "groupBoxDict";
            this.groupBoxDict.Size = new System.Drawing.Size(253, 116);
            this.groupBoxDict.TabIndex = 20;
            this.groupBoxDict.TabStop = false;
            this.groupBoxDict.Text = "Данні з РФС";
            // 
            // chkClient
            // 
            this.chkClient.AutoSize = true;
            this.chkClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkClient.Location = new System.Drawing.Point(6, 19);
            this.chkClient.Name = "chkClient";
            this.chkClient.Size = new System.Drawing.Size(102, 19);
            this.chkClient.TabIndex = 1;
            this.chkClient.Text = "Власні дані";
            this.chkClient.UseVisualStyleBackColor = true;
            // 
            // chkRfsAccounts
            // 
            this.chkRfsAccounts.AutoSize = true;
            this.chkRfsAccounts.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkRfsAccounts.Location = new System.Drawing.Point(6, 44);
            this.chkRfsAccounts.Name = "chkRfsAccounts";
            this.chkRfsAccounts.Size = new System.Drawing.Size(172, 19);
            this.chkRfsAccounts.TabIndex = 2;
            this.chkRfsAccounts.Text = "Власні рахунки в РФС";
            this.chkRfsAccounts.UseVisualStyleBackColor = true;
            // 
            // chkBanks
            // 
            this.chkBanks.AutoSize = true;
            this.chkBanks.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkBanks.Location = new System.Drawing.Point(6, 69);
            this.chkBanks.Name = "chkBanks";
            this.chkBanks.Size = new System.Drawing.Size(134, 19);
            this.chkBanks.TabIndex = 3;
            this.chkBanks.Text = "Довідник банків";
            this.chkBanks.UseVisualStyleBackColor = true;
            // 
            // groupBoxPwd
            // 
            this.groupBoxPwd.Controls.Add(this.chkAut);
            this.groupBoxPwd.Controls.Add(this.txtNewLogin);
            this.groupBoxPwd.Controls.Add(this.lblNewPwd3);
            this.groupBoxPwd.Controls.Add(this.lblNewLogin);
            this.groupBoxPwd.Controls.Add(this.lblNewPwd2);
            this.groupBoxPwd.Controls.Add(this.txtNewPwd);
            this.groupBoxPwd.Controls.Add(this.txtNewPwd2);
            this.groupBoxPwd.Controls.Add(this.lblNewPwd);
            this.groupBoxPwd.Location = new System.Drawing.Point(6, 124);
            this.groupBoxPwd.Name = "groupBoxPwd";
            this.groupBoxPwd.Size = new System.Drawing.Size(260, 130);
            this.groupBoxPwd.TabIndex = 19;
            this.groupBoxPwd.TabStop = false;
            this.groupBoxPwd.Text = "Зміна  параметрів доступу";
            // 
            // chkAut
            // 
            this.chkAut.AutoSize = true;
            this.chkAut.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkAut.Location = new System.Drawing.Point(10, 19);
            this.chkAut.Name = "chkAut";
            this.chkAut.Size = new System.Drawing.Size(157, 19);
            this.chkAut.TabIndex = 10;
            this.chkAut.Text = "Параметри доступу";
            this.chkAut.UseVisualStyleBackColor = true;
            this.chkAut.CheckedChanged += new System.EventHandler(this.chkAut_CheckedChanged);
            // 
            // txtNewLogin
            // 
            this.txtNewLogin.Location = new System.Drawing.Point(88, 44);
            this.txtNewLogin.MaxLength = 50;
            this.txtNewLogin.Name = "txtNewLogin";
            this.txtNewLogin.Size = new System.Drawing.Size(166, 20);
            this.txtNewLogin.TabIndex = 11;
            this.txtNewLogin.Visible = false;
            // 
            // lblNewPwd3
            // 
            this.lblNewPwd3.AutoSize = true;
            this.lblNewPwd3.Location = new System.Drawing.Point(6, 111);
            this.lblNewPwd3.Name = "lblNewPwd3";
            this.lblNewPwd3.Size = new System.Drawing.Size(65, 13);
            this.lblNewPwd3.TabIndex = 17;
            this.lblNewPwd3.Text = "(повторити)";
            this.lblNewPwd3.Visible = false;
            // 
            // lblNewLogin
            // 
            this.lblNewLogin.AutoSize = true;
            this.lblNewLogin.Location = new System.Drawing.Point(7, 47);
            this.lblNewLogin.Name = "lblNewLogin";
            this.lblNewLogin.Size = new System.Drawing.Size(67, 13);
            this.lblNewLogin.TabIndex = 12;
            this.lblNewLogin.Text = "Новий логін";
            this.lblNewLogin.Visible = false;
            // 
            // lblNewPwd2
            // 
            this.lblNewPwd2.AutoSize = true;
            this.lblNewPwd2.Location = new System.Drawing.Point(6, 97);
            this.lblNewPwd2.Name = "lblNewPwd2";
            this.lblNewPwd2.Size = new System.Drawing.Size(78, 13);
            this.lblNewPwd2.TabIndex = 16;
            this.lblNewPwd2.Text = "Новий пароль";
            this.lblNewPwd2.Visible = false;
            // 
            // txtNewPwd
            // 
            this.txtNewPwd.Location = new System.Drawing.Point(88, 69);
            this.txtNewPwd.MaxLength = 50;
            this.txtNewPwd.Name = "txtNewPwd";
            this.txtNewPwd.PasswordChar = '*';
            this.txtNewPwd.Size = new System.Drawing.Size(166, 20);
            this.txtNewPwd.TabIndex = 13;
            this.txtNewPwd.Visible = false;
            // 
            // txtNewPwd2
            // 
            this.txtNewPwd2.Location = new System.Drawing.Point(88, 94);
            this.txtNewPwd2.MaxLength = 50;
            this.txtNewPwd2.Name = "txtNewPwd2";
            this.txtNewPwd2.PasswordChar = '*';
            this.txtNewPwd2.Size = new System.Drawing.Size(166, 20);
            this.txtNewPwd2.TabIndex = 15;
            this.txtNewPwd2.Visible = false;
            // 
            // lblNewPwd
            // 
            this.lblNewPwd.AutoSize = true;
            this.lblNewPwd.Location = new System.Drawing.Point(7, 72);
            this.lblNewPwd.Name = "lblNewPwd";
            this.lblNewPwd.Size = new System.Drawing.Size(78, 13);
            this.lblNewPwd.TabIndex = 14;
            this.lblNewPwd.Text = "Новий пароль";
            this.lblNewPwd.Visible = false;
            // 
            // groupBoxDoc
            // 
            this.groupBoxDoc.Controls.Add(this.lblTo);
            this.groupBoxDoc.Controls.Add(this.lblFrom);
            this.groupBoxDoc.Controls.Add(this.dtPickExtractDateEnd);
            this.groupBoxDoc.Controls.Add(this.chkDocuments);
            this.groupBoxDoc.Controls.Add(this.chkExtract);
            this.groupBoxDoc.Controls.Add(this.dtPickExtractDate);
            this.groupBoxDoc.Location = new System.Drawing.Point(6, 7);
            this.groupBoxDoc.Name = "groupBoxDoc";
            this.groupBoxDoc.Size = new System.Drawing.Size(260, 116);
            this.groupBoxDoc.TabIndex = 18;
            this.groupBoxDoc.TabStop = false;
            this.groupBoxDoc.Text = "Документи та заяви";
            // 
            // lblTo
            // 
            this.lblTo.AutoSize = true;
            this.lblTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblTo.Location = new System.Drawing.Point(115, 94);
            this.lblTo.Name = "lblTo";
            this.lblTo.Size = new System.Drawing.Size(25, 13);
            this.lblTo.TabIndex = 14;
            this.lblTo.Text = "по:";
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblFrom.Location = new System.Drawing.Point(115, 66);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(18, 13);
            this.lblFrom.TabIndex = 13;
            this.lblFrom.Text = "з:";
            // 
            // dtPickExtractDateEnd
            // 
            this.dtPickExtractDateEnd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.dtPickExtractDateEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtPickExtractDateEnd.Location = new System.Drawing.Point(147, 90);
            this.dtPickExtractDateEnd.Name = "dtPickExtractDateEnd";
            this.dtPickExtractDateEnd.Size = new System.Drawing.Size(105, 20);
            this.dtPickExtractDateEnd.TabIndex = 9;
            // 
            // chkExtract
            // 
            this.chkExtract.AutoSize = true;
            this.chkExtract.Checked = true;
            this.chkExtract.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExtract.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkExtract.Location = new System.Drawing.Point(6, 44);
            this.chkExtract.Name = "chkExtract";
            this.chkExtract.Size = new System.Drawing.Size(135, 19);
            this.chkExtract.TabIndex = 6;
            this.chkExtract.Text = "Виписка на дату";
            this.chkExtract.UseVisualStyleBackColor = true;
            // 
            // dtPickExtractDate
            // 
            this.dtPickExtractDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.dtPickExtractDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtPickExtractDate.Location = new System.Drawing.Point(147, 62);
            this.dtPickExtractDate.Name = "dtPickExtractDate";
            this.dtPickExtractDate.Size = new System.Drawing.Size(105, 20);
            this.dtPickExtractDate.TabIndex = 8;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(443, 225);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Вихід";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // chkExtractVirtual
            // 
            this.chkExtractVirtual.AutoSize = true;
            this.chkExtractVirtual.Enabled = false;
            this.chkExtractVirtual.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkExtractVirtual.Location = new System.Drawing.Point(340, 129);
            this.chkExtractVirtual.Name = "chkExtractVirtual";
            this.chkExtractVirtual.Size = new System.Drawing.Size(150, 19);
            this.chkExtractVirtual.TabIndex = 7;
            this.chkExtractVirtual.Text = "Проміжна виписка";
            this.chkExtractVirtual.UseVisualStyleBackColor = true;
            this.chkExtractVirtual.Visible = false;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(362, 225);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 4;
            this.btnStart.Text = "Обмін";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // lblWait
            // 
            this.lblWait.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblWait.Location = new System.Drawing.Point(0, 208);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new System.Drawing.Size(530, 19);
            this.lblWait.TabIndex = 4;
            this.lblWait.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FrmRfsSession
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(530, 489);
            this.Controls.Add(this.splitContainer);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(538, 523);
            this.Name = "FrmRfsSession";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Обмін даними з РФС";
            this.Load += new System.EventHandler(this.FrmRfsSession_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmRfsSession_FormClosing);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.groupBoxDict.ResumeLayout(false);
            this.groupBoxDict.PerformLayout();
            this.groupBoxPwd.ResumeLayout(false);
            this.groupBoxPwd.PerformLayout();
            this.groupBoxDoc.ResumeLayout(false);
            this.groupBoxDoc.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox chkDocuments;
        private System.Windows.Forms.ListView lvLog;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.CheckBox chkBanks;
        private System.Windows.Forms.CheckBox chkRfsAccounts;
        private System.Windows.Forms.CheckBox chkClient;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.DateTimePicker dtPickExtractDate;
        private System.Windows.Forms.CheckBox chkExtractVirtual;
        private System.Windows.Forms.CheckBox chkExtract;
        private System.Windows.Forms.CheckBox chkGuarantRequest;
        private System.Windows.Forms.CheckBox chkAut;
        private System.Windows.Forms.Label lblNewPwd3;
        private System.Windows.Forms.Label lblNewPwd2;
        private System.Windows.Forms.TextBox txtNewPwd2;
        private System.Windows.Forms.Label lblNewPwd;
        private System.Windows.Forms.TextBox txtNewPwd;
        private System.Windows.Forms.Label lblNewLogin;
        private System.Windows.Forms.TextBox txtNewLogin;
        private System.Windows.Forms.Label lblWait;
        private System.Windows.Forms.GroupBox groupBoxPwd;
        private System.Windows.Forms.GroupBox groupBoxDoc;
        private System.Windows.Forms.GroupBox groupBoxDict;
        private System.Windows.Forms.DateTimePicker dtPickExtractDateEnd;
        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.Label lblFrom;

	}
}
