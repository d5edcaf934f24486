/*
 * Runs a modal login dialog. It lists the cryptographic devices found on the machine, loads the
 * certificates of the device chosen in cmbNKICards, and on OK checks the PIN or password of the
 * chosen key before passing device, certificate and credentials to the host's evtLogin delegate.
 * The device and certificate lists live in lstTokenDevices and lstSertificates and reach the combo
 * boxes through two BindingSource objects; moving the device position reloads the certificate
 * list. The host supplies its behaviour through delegates set by LoginEventsInit. A demo
 * certificate passed to a constructor switches the form into a stub mode with one fixed device and
 * one certificate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using DigitalSignDSTU;
using BridaVia;
using AdaptLib;

using System.Security.Permissions;
using System.Net.NetworkInformation;

using ElveRel;
using ElveRel.Token318;
using ElveRel.Token337;
using TokenCommon = ElveRel.TokenCommon;

namespace BITUserAuthentication
{
    /// <summary>
    /// Диалог аутентификации пользователя
    /// </summary>
    public partial class FrmLogin : Form
    {
        #region переменные

        /// <summary>
        /// Culture currently applied to the form. It starts as ru-RU, so setting FormLanguage to
        /// ru-RU does nothing and leaves the resources that InitializeComponent applied.
        /// </summary>
        private string strFormLanguage = "ru-RU";

        /// <summary>
        /// Demo certificate supplied by a constructor. When it is non-null, the form skips device
        /// detection and offers only this certificate on a single demo device.
        /// </summary>
        private Certificate crtDemo = null;

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string strLoginName = string.Empty;

        /// <summary>
        /// Backing field for bIsCheckConnection, which AuthForm_Load binds to the Checked state of
        /// chBxCheckConnection.
        /// </summary>
        private bool _bIsCheckConnection = true;

        /// <summary>
        /// True in demo mode. Device refresh, per-device certificate loading and the
        /// CryptoService.CheckPin call in btnOK_Click are then skipped.
        /// </summary>
        private bool bIsStub { get { return crtDemo != null; } }

        /// <summary>
        /// Set only after evtLogin accepts a login: a space followed by the text the delegate
        /// returned, so once a login succeeds it is never empty.
        /// </summary>
        private string strBrokerName = String.Empty;

        private string strArm = String.Empty;

        #endregion

        #region Доп параметры, через которые можно задавать поведение диалога

        /// <summary>
        /// Accepts only ru-RU and uk-UA. Any other string is ignored and keeps the current
        /// language, and a null value throws at Equals. A real change reapplies the control
        /// resources through ChangeLanguage.
        /// </summary>
        private string FormLanguage
        {
            get { return strFormLanguage; }
            set
            {
                if (value.Equals(strFormLanguage)) return;
                switch (value)
                {
                    case "ru-RU":
                    case "uk-UA":
                        strFormLanguage = value;
                        ChangeLanguage(value);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Folder path that SetPFXFolder also hands to Support.PFXFolderPath; a change of its value
        /// triggers a device list refresh.
        /// </summary>
        public string PFXFolderPath { get; set; }

        /// <summary>
        /// Устройство для входа по умолчанию
        /// </summary>
        public CDevice DefaultDev { get; set; }
        /// <summary>
        /// Номер сертификата по умолчанию для входа
        /// </summary>
        public String DefaultCertSN { get; set; }
        
        /// <summary>
        /// Устанавливает заголовок диалога
        /// </summary>
        public string FormTitle
        {
            set { this.Text = value; }
        }

        public string BrokerName
        {
            get { return strBrokerName; }
        }

        /// <summary>
        /// Exposed so the data binding in AuthForm_Load can link it to chBxCheckConnection;
        /// btnOK_Click reads the checkbox itself, not this property.
        /// </summary>
        public bool bIsCheckConnection
        {
            get
            {
                return _bIsCheckConnection;
            }
            set
            {
                _bIsCheckConnection = value;
            }
        }

        #endregion

        #region Список ключей, устройств
        /// <summary>
        /// Devices found by CDevice.GetDevicesList, or the one demo device. Each reload replaces it
        /// with a new list object, so the binding source must be pointed at it again afterwards.
        /// </summary>
        private List<CDevice> lstTokenDevices = null;
        /// <summary>
        /// Certificates of the selected device, wrapped with their attributes. The loaders clear it
        /// and then replace it with the list built by
        /// CertificateWithAttribute.GetCertWithAttribList, and bindSrcCertificates is repointed at
        /// the new list.
        /// </summary>
        private List<CertificateWithAttribute> lstSertificates = null;

        
        #endregion
        
        /// <summary>
        /// PIN-код носителя, с которым выполняется аутентификация
        /// </summary>
        public string CardPin
        {
            get { return txtPin.Text; }
            // Writes both the PIN box and strCardPin. The getter reads only the box, so typing in
            // txtPin changes CardPin without touching strCardPin.
            set { txtPin.Text = strCardPin = value; }
        }
        
        #region For Test Only & Логин от карты
        //Начало - ВРЕМЕННЫЕ ПЕРЕМЕННЫЕ - ТОЛЬКО ДЛЯ ТЕСТИРОВАНИЯ
        private string strCardName = String.Empty;
        private string strCardPin = String.Empty;
        //Конец - ВРЕМЕННЫЕ ПЕРЕМЕННЫЕ - ТОЛЬКО ДЛЯ ТЕСТИРОВАНИЯ
        #endregion

        #region Создание "конструктора" класса
        private void ChangeLanguage(string strLang)
        {
            // Reapplies the localized resources of every top-level control for the given culture,
            // and switches TranslateAuthMsg to the same language so message texts follow. Any
            // failure is shown in a message box, and the controls after the failing one keep their
            // old texts.
            try
            {
                foreach (Control ctl in this.Controls)
                {
                    ComponentResourceManager res = new ComponentResourceManager(typeof(FrmLogin));
                    // Applying by Name works because InitializeComponent gave every control, the
                    // unnamed labels included, a Name that matches its resource key.
                    res.ApplyResources(ctl, ctl.Name, new System.Globalization.CultureInfo(strLang));
                    TranslateAuthMsg.FormLanguage = strLang;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Builds the controls and sets the title from TranslateAuthMsg. The language is already
        /// ru-RU, so no resources are reapplied.
        /// </summary>
        public FrmLogin()
        {
            try
            {
                InitializeComponent();

                FormLanguage = "ru-RU";
                this.Text = TranslateAuthMsg.FormTitle;
            }
            catch (Exception exp)
            {
                // Handlers can only be attached after construction, so this field is still null
                // here; the exception is passed on to the caller instead of a half-built form.
                if (evtWriteToLog != null) evtWriteToLog(exp.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the form in the given language. ChangeLanguage actually runs only for uk-UA here,
        /// because ru-RU is already current and other values are ignored.
        /// </summary>
        public FrmLogin(string strLanguage)
        {
            try
            {            
                InitializeComponent();
                FormLanguage = strLanguage;
                this.Text = TranslateAuthMsg.FormTitle;                    
            }
            catch (Exception exp) { if (evtWriteToLog != null) evtWriteToLog(exp.Message); }
        }

        /// <summary>
        /// Prefills the login box. A null or empty LoginName keeps the designer's text, which
        /// AuthForm_Load may then replace with the saved login name.
        /// </summary>
        public FrmLogin(string strLanguage, string LoginName)
            : this(strLanguage)
        {            
            txtLogin.Text = string.IsNullOrEmpty(LoginName) ? this.txtLogin.Text : LoginName;
        }

        /// <summary>
        /// Chains through the language and login constructors, then switches to demo mode. crtDemo
        /// has to be set before Load, and each demo constructor sets it in the constructor itself.
        /// </summary>
        public FrmLogin(string strLanguage, string LoginName, Certificate certDemo)
            : this(strLanguage, LoginName)
        {
            crtDemo = certDemo;
        }

        public FrmLogin(string strLanguage, Certificate certDemo)
            : this(strLanguage)
        {
            crtDemo = certDemo;
        }

        /// <summary>
        /// Demo mode with the default ru-RU language.
        /// </summary>
        public FrmLogin(Certificate certDemo)
            : this()
        {
            crtDemo = certDemo;
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread the call goes through Invoke, which
        /// waits until the UI thread has finished it.
        /// </summary>
        public void SetPFXFolder(string pfxFolder)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new SetPFXFolderDeletgate(_SetPFXFolder), pfxFolder);
            }
            else
            {
                _SetPFXFolder(pfxFolder);
            }
        }

        private void _SetPFXFolder(string pfxFolder)
        {
            // The folder counts as changed only if the two paths differ when case is ignored, with
            // null treated as empty. For example, null then empty gives no refresh, Keys then KEYS
            // gives none either, and Keys then Other reloads the devices.
            bool bRefrDev = !((PFXFolderPath ?? "").Equals(pfxFolder ?? "", StringComparison.OrdinalIgnoreCase));
            PFXFolderPath = pfxFolder;
            Support.PFXFolderPath = pfxFolder;
            if (bRefrDev)
            {
                // Reuses the refresh button handler, which returns at once in demo mode.
                btnRefreshDeviceList_Click(null, null);
            }
        }

        #endregion


        #region Загрузка формы аутентификации

        /// <summary>
        /// Runs when the form loads. It fills the device list (or the demo device), binds it to
        /// cmbNKICards, binds the remaining controls and finally tries to preselect DefaultDev and
        /// DefaultCertSN. The certificate list follows the device position through
        /// bindSrcTokenDevices_PositionChanged.
        /// </summary>
        private void AuthForm_Load(object sender, EventArgs e)
        {           

            #region Определение загрузок необходимых драйверов
            
            strArm = Properties.Settings.Default.LoginName;            

            #endregion
            
            #region Инициализация формы для входа
            
            // Copies a PIN preset through CardPin. CardPin reads txtPin itself, so this writes the
            // same text back.
            if (!string.IsNullOrEmpty(CardPin))
            {
                txtPin.Text = CardPin;
            }

            if (!bIsStub)
            {
                // On failure LoadDeviceList has already shown its message. The form still opens
                // with no devices, and btnOK_Click then reports the missing device.
                if (!LoadDeviceList()) { }
            }
            else
            {
                // Demo device: slot 0 and FILE337 type. It exists only in memory and is never
                // probed.
                CDevice CardStub = new CDevice(0, TokenCommon.TokenMediaType.FILE337, "Demo Token 1");
                lstTokenDevices = new List<CDevice>();
                lstTokenDevices.Add(CardStub);
            }

            bindSrcTokenDevices.DataSource = lstTokenDevices;
            cmbNKICards.DataSource = bindSrcTokenDevices;
            // DeviceName is shown and UsbSlot is the value, but the code reads the whole CDevice
            // from bindSrcTokenDevices.Current rather than SelectedValue.
            cmbNKICards.DisplayMember = "DeviceName";
            cmbNKICards.ValueMember = "UsbSlot";            

            // Selects the first device. Loading its certificates goes through
            // bindSrcTokenDevices_PositionChanged, which the designer attached.
            bindSrcTokenDevices.Position = 0;
                        

            // Shows the OUO attribute of the current certificate in the read-only txtBxRM. Any
            // failure to add this binding is ignored, and loading continues.
            try
            {
                txtBxRM.DataBindings.Add("Text", bindSrcCertificates, "OUO");
            }
            catch {; }

            // Two-way link between the checkbox and bIsCheckConnection, so a value the host sets
            // on bIsCheckConnection before showing the form decides the box's first state.
            chBxCheckConnection.DataBindings.Add("Checked", this, "bIsCheckConnection");
            // Without a connection test delegate the option is disabled and unchecked, and
            // btnOK_Click never runs a test. LoginEventsInit must therefore run before the form
            // loads for the check to be offered.
            if (evtTestConnection == null)
            {
                chBxCheckConnection.Enabled = lblIsCheckConnection.Enabled = false;
                chBxCheckConnection.Checked = false;
            }

            // A login passed to a constructor wins; otherwise the name that FrmLogin_FormClosing
            // saved on the previous run is used.
            txtLogin.Text = string.IsNullOrEmpty(txtLogin.Text) ? Properties.Settings.Default.LoginName : txtLogin.Text;
            // Moves focus to the next tab stop after txtLogin, wrapping round if needed.
            SelectNextControl(txtLogin, true, true, false, true);

            // Runs last because it needs both lists and both combo boxes already bound.
            SetDefaultCertificate();
            
            #endregion            
        }

        #endregion
        

        #region Формирование списка сертификатов
        /// <summary>
        /// Replaces lstTokenDevices with a fresh device enumeration and returns true only when at
        /// least one device was found. When none are found, it unbinds the device source, empties
        /// the certificate list, shows the reported error (or a default text when none was given)
        /// and returns false. An exception only shows its message and returns false. It does not
        /// rebind; callers point the binding sources at the new list.
        /// </summary>
        private bool LoadDeviceList()
        {
            try
            {
                string strErr = string.Empty;
                // The old list is cleared before it is replaced, so anything still bound to it
                // sees an empty list until it is rebound.
                if (lstTokenDevices != null) lstTokenDevices.Clear();
                lstTokenDevices = CDevice.GetDevicesList(out strErr);

                if (lstTokenDevices == null || lstTokenDevices.Count <= 0)
                {
                    bindSrcTokenDevices.DataSource = null;
                    if (lstSertificates != null) lstSertificates.Clear();
                    bindSrcCertificates.ResetBindings(false);
                    if (strErr.Length <= 0) strErr = "Засоби КЗІ відсутні.";
                    MessageBox.Show(this, strErr);
                    return false;
                }
            }
            catch (Exception excp)
            {
                MessageBox.Show(this, excp.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reloads the devices and, on success, rebinds the combo box to the new list and reloads
        /// the certificates for the current device explicitly. It does nothing in demo mode.
        /// _SetPFXFolder also calls it, with null arguments.
        /// </summary>
        private void btnRefreshDeviceList_Click(object sender, EventArgs e)
        {
            if (bIsStub) return;
            if (LoadDeviceList())
            {
                bindSrcTokenDevices.DataSource = lstTokenDevices;
                cmbNKICards.DataSource = bindSrcTokenDevices;
                cmbNKICards.DisplayMember = "DeviceName";
                cmbNKICards.ValueMember = "UsbSlot";

                LoadCertificatesList();
            }
        }
        #endregion
        
        #region Процедуры, обрабатывающие нажатия клавиш

        /// <summary>
        /// Saves the login box text to the application settings whenever the form closes, whatever
        /// the DialogResult, so the next AuthForm_Load finds it.
        /// </summary>
        private void FrmLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            Properties.Settings.Default.LoginName = txtLogin.Text;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// btnCancel is also the form's CancelButton, so Esc gives the same Cancel result.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The tooltips repeat the selected device and certificate text in full and stay up for ten
        /// seconds, since AutoPopDelay is in milliseconds. They are not part of components, so
        /// Dispose frees them itself.
        /// </summary>
        private ToolTip ttNKI = new ToolTip() { ToolTipTitle = "Обраний засіб КЗІ", AutoPopDelay = 10000 };
        private ToolTip ttCert = new ToolTip() { ToolTipTitle = "Обраний сертифікат", AutoPopDelay = 10000 };

        /// <summary>
        /// Opens the host's settings dialog, if a delegate was supplied, passing this form to it.
        /// </summary>
        private void btnOption_Click(object sender, EventArgs e)
        {
            if(evtShowSetting != null) evtShowSetting(this);
        }

        /// <summary>
        /// Runs when the device selection changes. It loads the selected device's certificates, or
        /// in demo mode a one-item list wrapping crtDemo, then updates the device tooltip.
        /// SetDefaultCertificate calls it directly with null arguments, so it must not use sender
        /// or e.
        /// </summary>
        private void bindSrcTokenDevices_PositionChanged(object sender, EventArgs e)
        {
            if (!bIsStub)
            {
                LoadCertificatesList();
            }
            else
            {
                // In demo mode a fresh one-item list wrapping crtDemo is bound, so cmbCert always
                // shows exactly the demo certificate.
                lstSertificates = new List<CertificateWithAttribute>();
                lstSertificates.Clear();
                CertificateWithAttribute cEToken = new CertificateWithAttribute(crtDemo);
                lstSertificates.Add(cEToken);
                bindSrcCertificates.DataSource = lstSertificates;

                cmbCert.DataSource = bindSrcCertificates;
                cmbCert.DisplayMember = "CN";
                cmbCert.ValueMember = "Cert";
                
                bindSrcCertificates.Position = 0;
            }
            ttNKI.SetToolTip(cmbNKICards, cmbNKICards.Text);
        }

        /// <summary>
        /// Picks the loader that matches the current device's media type. Each loader rebinds
        /// cmbCert and returns the number of certificates, or -1. A negative result is shown in an
        /// error box, with a default text when the loader gave no error, except for PFX, whose text
        /// is shown as it is. Unknown types only empty the list. The wait cursor shows meanwhile,
        /// and finally restores the previous cursor and the certificate tooltip, even after the
        /// early return.
        /// </summary>
        private void LoadCertificatesList()
        {
            Cursor cursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                string strError = string.Empty;

                // There is nothing to load without a bound, selected device. The certificate list
                // is then left as it was. (Mono raises PositionChanged once before a position is set.)
                if ((lstTokenDevices == null || lstTokenDevices.Count <= 0 || bindSrcTokenDevices.DataSource == null) || bindSrcTokenDevices.Position < 0 || bindSrcTokenDevices.Current == null )
                {
                    return;
                }
                CDevice currDev = (CDevice)bindSrcTokenDevices.Current;
                if (currDev == null) return;
                // Mono's bindings read the current certificate at the old position while a shorter
                // list replaces the old one, so the position first goes back to the first certificate.
                if (bindSrcCertificates.Count > 0) bindSrcCertificates.Position = 0;
                int iRetVal = -1;
                switch (currDev.DeviceType)
                {
                    // Token 318 is addressed by device name, both 337 kinds by USB slot, X509 by
                    // neither, and PFX by the whole CDevice.
                    case TokenCommon.TokenMediaType.TOKEN318:
                        {
                            iRetVal = InitCertListFromToken_318(currDev.DeviceName, out strError);
                            if (iRetVal < 0)
                                MessageBox.Show(this, string.IsNullOrEmpty(strError) ? "Сертифікати відсутні" : strError, Text,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case TokenCommon.TokenMediaType.TOKEN337:
                        {
                            iRetVal = InitCertListFromDeviceToken_337((uint)currDev.UsbSlot, out strError);
                            if (iRetVal < 0)
                                MessageBox.Show(this, string.IsNullOrEmpty(strError) ? "Сертифікати відсутні" : strError, Text,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case TokenCommon.TokenMediaType.CRYPTOSERVICE_X509:
                        {
                            iRetVal = InitCertListFromToken_X509(out strError);
                            if (iRetVal < 0)
                                MessageBox.Show(this, string.IsNullOrEmpty(strError) ? "Сертифікати відсутні" : strError, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case TokenCommon.TokenMediaType.PFX:
                        {
                            iRetVal = InitCertListFromPFX( currDev, out strError );
                            if (iRetVal < 0)
                                MessageBox.Show(this, strError, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case TokenCommon.TokenMediaType.FILE337:
                        {
                            iRetVal = InitCertListFromFileToken_337((uint)currDev.UsbSlot, out strError);
                            if (iRetVal < 0)
                                MessageBox.Show(this, string.IsNullOrEmpty(strError) ? "Сертифікати відсутні" : strError, Text,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    // No loader exists for this type, so the list is emptied and the binding
                    // refreshed, leaving no stale certificate selected.
                    case TokenCommon.TokenMediaType.DEVICE_UNKNOWN:
                    default:
                        {
                            if (lstSertificates != null) lstSertificates.Clear();
                            bindSrcCertificates.ResetBindings(false);
                            strError = TranslateAuthMsg.DeviceUnknown;
                        }
                        break;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(this, exp.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = cursor;
                ttCert.SetToolTip(cmbCert, cmbCert.Text);
            }
        }

        /// <summary>
        /// Asks NKICard for one raw certificate of the named card, with 1 as the second argument,
        /// then wraps it and binds it to cmbCert. Returns the count, or -1 when the card returned
        /// no certificate, reported an error or threw.
        /// </summary>
        private int InitCertListFromToken_318(string strCardName, out string strError)
        {
            strError = string.Empty;
            try
            {
                string strErr = string.Empty;
                if (lstSertificates != null) lstSertificates.Clear();
                else lstSertificates = new List<CertificateWithAttribute>();
                List<Certificate> lstCertificates = new List<Certificate>();
                strErr = string.Empty;
                byte[] baCert = NKICard.Instance.GetCertRawFromNKI(strCardName, 1, out strErr);
                // A certificate counts only when bytes came back and no error text was set.
                // Otherwise the error is appended after a line break, so the message starts with
                // an empty line.
                if (baCert != null && strErr.Length <= 0)
                {
                    Certificate crt = new Certificate(baCert);
                    if(crt != null) lstCertificates.Add(crt);
                }
                else strError = string.Format("{0}{1}{2}", strError, Environment.NewLine, strErr);

                // The binding is refreshed so the combo box no longer shows the certificates
                // cleared above.
                if (lstCertificates == null || lstCertificates.Count <= 0)
                {
                    if (strError.Length > 0)
                        MessageBox.Show(this, strError, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    bindSrcCertificates.ResetBindings(false);
                    return -1;
                }
                // GetCertWithAttribList builds a new list that replaces the one cleared above, and
                // bindSrcCertificates is repointed at it below.
                lstSertificates = CertificateWithAttribute.GetCertWithAttribList(lstCertificates);
                if (lstSertificates == null || lstSertificates.Count <= 0) return -1;

                bindSrcCertificates.DataSource = lstSertificates;

                cmbCert.DataSource = bindSrcCertificates;
                cmbCert.DisplayMember = "CN";
                cmbCert.ValueMember = "Cert";

                bindSrcCertificates.Position = 0;

                return lstSertificates.Count;
            }
            catch (DsException exp)
            {
                // A DsException carries an error code, which is appended after its message; other
                // exceptions give only their message.
                strError = string.Format("{0} {1}", exp.Message, exp.getErrorCode());
                return -1;
            }
            catch (Exception exp)
            {
                strError = exp.Message;
                return -1;
            }
        }

        /// <summary>
        /// Same flow as the 318 loader, but the token library returns the whole certificate list of
        /// the 337 device in the given slot. An empty list shows the library error here and then
        /// still goes through the wrapper.
        /// </summary>
        private int InitCertListFromDeviceToken_337(uint nSlot, out string strError)
        {
            strError = string.Empty;
            try
            {
                if (lstSertificates != null) lstSertificates.Clear();
                else lstSertificates = new List<CertificateWithAttribute>();
                List<Certificate> lstCertificates = Av337Token.Instance.GetCertificateListFromDeviceToken(nSlot, out strError);
                if (lstCertificates == null || lstCertificates.Count <= 0)
                {
                    if (strError.Length > 0)
                        MessageBox.Show(this, strError, Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Reached even when the library returned no certificates; the count check below
                // then empties the binding and returns -1.
                lstSertificates = CertificateWithAttribute.GetCertWithAttribList(lstCertificates);
                if (lstSertificates == null || lstSertificates.Count <= 0)
                {
                    if(lstSertificates != null)
                    {
                        lstSertificates.Clear();
                    }
                    bindSrcCertificates.ResetBindings(false);
                    return -1;
                }

                bindSrcCertificates.DataSource = lstSertificates;

                cmbCert.DataSource = bindSrcCertificates;
                cmbCert.DisplayMember = "CN";
                cmbCert.ValueMember = "Cert";

                bindSrcCertificates.Position = 0;
                return lstSertificates == null ? 0 : lstSertificates.Count;
            }
            catch (DsException exp)
            {
                strError = string.Format("{0} {1}", exp.Message, exp.getErrorCode());
                return -1;
            }
            catch (Exception exp)
            {
                strError = exp.Message;
                return -1;
            }
        }

        /// <summary>
        /// Lists certificates through CryptoServiceNDU's X509 source. That call gives no error
        /// text, so strError stays empty on an empty list, and LoadCertificatesList falls back to
        /// its default message.
        /// </summary>
        private int InitCertListFromToken_X509(out string strError)
        {
            strError = string.Empty;
            try
            {
                if (lstSertificates != null) lstSertificates.Clear();
                else lstSertificates = new List<CertificateWithAttribute>();
                List<Certificate> lstCertificates = CryptoServiceNDU.GetCertificateList_BRIDAVIA_X509();
                if (lstCertificates == null || lstCertificates.Count <= 0)
                {
                    if (strError.Length > 0)
                        MessageBox.Show(this, strError, Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                    bindSrcCertificates.ResetBindings(false);
                    return -1;
                }
                lstSertificates = CertificateWithAttribute.GetCertWithAttribList(lstCertificates);
                if (lstSertificates == null || lstSertificates.Count <= 0) return -1;

                bindSrcCertificates.DataSource = lstSertificates;

                cmbCert.DataSource = bindSrcCertificates;
                cmbCert.DisplayMember = "CN";
                cmbCert.ValueMember = "Cert";

                bindSrcCertificates.Position = 0;
                return lstSertificates.Count;
            }
            catch (DsException exp)
            {
                strError = string.Format("{0} {1}", exp.Message, exp.getErrorCode());
                return -1;
            }
            catch (Exception exp)
            {
                strError = exp.Message;
                return -1;
            }
        }

        /// <summary>
        /// Lists the certificates of a PFX device using the PIN in txtPin. A result of 2 makes it
        /// ask for a PIN with frmPIN up to three times. For example, a wrong PIN shows its error
        /// and the prompt repeats; after the third failure (i == 2) the login form closes and 0 is
        /// returned. A correct PIN sets iRes to 0 and the certificates are bound. Cancel leaves
        /// iRes at 2, and any other non-zero first result skips the prompt.
        /// </summary>
        private int InitCertListFromPFX( CDevice dev, out string strError)
        {
            strError = string.Empty;
            try
            {
                if (lstSertificates != null) lstSertificates.Clear();
                else lstSertificates = new List<CertificateWithAttribute>();
                List<Certificate> lstCertificates = null;
                int iRes = CryptoServicePFX.GetCertificateList(dev, txtPin.Text, out lstCertificates, out strError);
                if(iRes == 2)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Each attempt gets a new dialog, which is disposed once its result has
                        // been read.
                        frmPIN frmP = new frmPIN(dev.DeviceName);
                        DialogResult dlgRslt = frmP.ShowDialog(this);
                        if (dlgRslt == DialogResult.Cancel)
                        {
                            frmP.Dispose();
                            break;
                        }
                        if (dlgRslt == DialogResult.OK)
                        {
                            // The entered PIN is kept in txtPin, so btnOK_Click later uses it for
                            // CryptoServicePFX.Init.
                            txtPin.Text = frmP.PIN;
                            frmP.Dispose();
                            string serr;
                            if (CryptoServicePFX.GetCertificateList(dev, txtPin.Text, out lstCertificates, out serr) != 0)
                            {
                                MessageBox.Show(this, serr, Text,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // After the third failed PIN the whole login form closes, and
                                // returning 0 means LoadCertificatesList adds no further error
                                // box.
                                if (i == 2)
                                {
                                    Close();
                                    return 0;
                                }
                            }
                            else
                            {
                                iRes = 0;
                                break;
                            }
                        }
                    }
                }
                if (iRes == 0 && (lstCertificates == null || lstCertificates.Count <= 0))
                {
                    MessageBox.Show(this, "Сертифікати відсутні", Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Runs whatever iRes is. When no wrapped certificates result, the emptied list
                // stays bound and the binding is refreshed.
                lstSertificates = CertificateWithAttribute.GetCertWithAttribList(lstCertificates);
                if (lstSertificates == null || lstSertificates.Count <= 0)
                {
                    if (lstSertificates != null)
                    {
                        lstSertificates.Clear();
                    }
                    bindSrcCertificates.ResetBindings(false);
                }
                else
                {

                    bindSrcCertificates.DataSource = lstSertificates;

                    cmbCert.DataSource = bindSrcCertificates;
                    cmbCert.DisplayMember = "CN";
                    cmbCert.ValueMember = "Cert";

                    bindSrcCertificates.Position = 0;
                }
                // A failed listing, a cancelled PIN prompt included, returns -1, so LoadCertificatesList
                // shows its error. An empty PFX list returns 0, since its box is shown above.
                return iRes != 0 ? -1 : lstSertificates == null ? 0 : lstSertificates.Count;
            }
            catch (DsException exp)
            {
                strError = string.Format("{0} {1}", exp.Message, exp.getErrorCode());
                return -1;
            }
            catch (Exception exp)
            {
                strError = exp.Message;
                return -1;
            }
        }

        /// <summary>
        /// Counterpart of the device 337 loader for a file-based 337 token, using the same slot
        /// numbering. The demo device has this type, but demo mode never reaches this loader.
        /// </summary>
        private int InitCertListFromFileToken_337(uint nSlot, out string strError)
        {
            strError = string.Empty;
            try
            {
                if (lstSertificates != null) lstSertificates.Clear();
                else lstSertificates = new List<CertificateWithAttribute>();
                List<Certificate> lstCertificates = Av337Token.Instance.GetCertificateListFromFileToken(nSlot, out strError);
                if (lstCertificates == null || lstCertificates.Count <= 0)
                {
                    if (strError.Length > 0)
                        MessageBox.Show(this, strError, Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                lstSertificates = CertificateWithAttribute.GetCertWithAttribList(lstCertificates);
                if (lstSertificates == null || lstSertificates.Count <= 0)
                {
                    if(lstSertificates != null)
                    {
                        lstSertificates.Clear();
                    }
                    bindSrcCertificates.ResetBindings(false);
                    return -1;
                }

                bindSrcCertificates.DataSource = lstSertificates;

                cmbCert.DataSource = bindSrcCertificates;
                cmbCert.DisplayMember = "CN";
                cmbCert.ValueMember = "Cert";

                bindSrcCertificates.Position = 0;
                return lstSertificates == null ? 0 : lstSertificates.Count;
            }
            catch (DsException exp)
            {
                strError = string.Format("{0} {1}", exp.Message, exp.getErrorCode());
                return -1;
            }
            catch (Exception exp)
            {
                strError = exp.Message;
                return -1;
            }
        }

        #endregion
        
        #region Работа с сертификатами (просмотр, установка доверия, ответственного за регистр ключей)
        /// <summary>
        /// Shows the selected certificate in the standard Windows certificate dialog; nothing
        /// happens when no certificate is selected.
        /// </summary>
        private void btnX509_Click(object sender, EventArgs e)
        {
            try
            {
               X509Certificate2 cx509 = GetCurrentCertificate();
               if (cx509 == null) return;
               X509Certificate2UI.DisplayCertificate(cx509, this.Handle);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Converts the selected wrapper's certificate to an X509Certificate2 from its encoded
        /// bytes. Returns null when the list is empty or has no current item.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 GetCurrentCertificate()
        {
            if (bindSrcCertificates.Count <= 0 || bindSrcCertificates.Current == null) return null;
            CertificateWithAttribute cert = (CertificateWithAttribute)bindSrcCertificates.Current;
            if (cert == null) return null;
            return new X509Certificate2(cert.Cert.getEncoded());
        }

        /// <summary>
        /// Passes the OU attribute of the selected certificate to evtSetCertificateIdent. It works
        /// only for TOKEN318, TOKEN337 and FILE337 devices; other types return silently. A missing
        /// certificate shows OperationNotPossible, and an empty OU shows it with NotCertIdent
        /// added.
        /// </summary>
        private void btnRM_Click(object sender, EventArgs e)
        {
            if ((lstTokenDevices == null || lstTokenDevices.Count <= 0 || bindSrcTokenDevices.DataSource == null) || bindSrcTokenDevices.Current == null)
            {
                return;
            }
            CDevice cdev = (CDevice)bindSrcTokenDevices.Current;
            if (cdev == null) return;
            if (cdev.DeviceType != TokenCommon.TokenMediaType.TOKEN318 && 
                cdev.DeviceType != TokenCommon.TokenMediaType.TOKEN337 &&
                cdev.DeviceType != TokenCommon.TokenMediaType.FILE337 ) return;

            string sMessage = TranslateAuthMsg.OperationNotPossible;
            if (bindSrcCertificates.Count <= 0 || bindSrcCertificates.Current == null)
            {
                MessageBox.Show(this, sMessage, Text, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }
            
            CertificateWithAttribute certWithAtr = (CertificateWithAttribute)bindSrcCertificates.Current;
            
            if (certWithAtr == null || certWithAtr.OU.Length <= 0)
            {
                MessageBox.Show(this, sMessage + Environment.NewLine + TranslateAuthMsg.NotCertIdent,
                                Text, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }
            
            if (evtSetCertificateIdent != null) evtSetCertificateIdent(certWithAtr.OU);
        }

        #endregion

        #region Подтверждение данных о аутентификации и перемещение данных в ODProtocol
        /// <summary>
        /// Checks the selection in this order: device, certificate, optional connection test, proxy
        /// lookup, key PIN or password. It then calls evtLogin. A failing step shows a message and
        /// keeps the dialog open, except a failed connection test, which closes it with Cancel. Any
        /// exception also closes it with Cancel after showing NotConnection.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (bindSrcTokenDevices.Count <= 0)
                {
                    MessageBox.Show(this, TranslateAuthMsg.NotToken, string.Empty, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    // Every path sets DialogResult itself: OK or Cancel closes the dialog, None keeps
                    // it open, as here. btnOK carries no DialogResult, since Mono starts closing a
                    // modal form on such a click before this handler can reset it.
                    DialogResult = DialogResult.None;
                    return;
                }
                
                CDevice currDev = (CDevice)bindSrcTokenDevices.Current;

                if (currDev == null)
                {
                    MessageBox.Show(this, TranslateAuthMsg.NotToken, string.Empty, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    return;
                }

                if (bindSrcCertificates.Count <= 0)
                {
                    MessageBox.Show(this, TranslateAuthMsg.NotCertificate, string.Empty, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    return;
                }
                Certificate cert = null;
                CertificateWithAttribute certWithAtr = (CertificateWithAttribute)bindSrcCertificates.Current;

                if (certWithAtr != null) cert = certWithAtr.Cert;

                if (cert == null)
                {
                    MessageBox.Show(this, TranslateAuthMsg.NotCertificate, string.Empty, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    return;
                }

                // The test runs only if the box is still checked and a delegate exists. A false
                // result closes the dialog with Cancel and no message from this form.
                if (chBxCheckConnection.Checked && evtTestConnection != null)
                {
                    bool isConnected = evtTestConnection(this);
                    if (!isConnected)
                    {
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                }

                // Called before the key check and login; nothing from it is read here.
                if (evtFindProxy != null) evtFindProxy();

                // Проверка пароля контейнера
                string sErr = string.Empty;
                string strDev = currDev.DeviceName;
                string strPass = txtPin.Text;
                // The key check depends on the device type. X509 initializes CryptoServiceNDU with
                // the certificate and PIN, and PFX initializes CryptoServicePFX with the device,
                // certificate and PIN. Every other type has its PIN checked by type and slot
                // through CryptoService.CheckPin, which demo mode skips. A failure keeps the
                // dialog open and shows the service's error.
                if (currDev.DeviceType == TokenCommon.TokenMediaType.CRYPTOSERVICE_X509)
                {
                    if (!CryptoServiceNDU.Init(new X509Certificate2(cert.getEncoded()), strPass, out sErr))
                    {
                        DialogResult = DialogResult.None;
                        MessageBox.Show(sErr, "Повідомлення системи", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        return;
                    }
                }
                else if (currDev.DeviceType == TokenCommon.TokenMediaType.PFX)
                {
                    if (!CryptoServicePFX.Init(currDev, cert, strPass, out sErr))
                    {
                        DialogResult = DialogResult.None;
                        MessageBox.Show(sErr, "Повідомлення системи", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        return;
                    }
                }
                else if (!bIsStub && !CryptoService.CheckPin(currDev.DeviceType, strPass, currDev.UsbSlot, out sErr))
                {
                    DialogResult = DialogResult.None;
                    MessageBox.Show(sErr, "Повідомлення системи", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return;
                }
                
                // evtLogin receives the slot, type, certificate, device name, PIN and both text
                // boxes. True accepts the login; a non-empty sErr returned with it is shown as a
                // warning and becomes BrokerName.
                if (evtLogin != null)
                {
                    if (evtLogin(currDev.UsbSlot, currDev.DeviceType, cert, strDev, strPass,
                                       txtLogin.Text, txtPwd.Text, out sErr))
                    {
                        if (sErr.Length > 0) MessageBox.Show(this, sErr, Text, MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                        // Example: an sErr of Main gives a BrokerName of " Main", and an empty
                        // sErr gives a single space.
                        strBrokerName = string.Format(" {0}", sErr);
                        strLoginName = txtLogin.Text;
                        DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        // With a message, the dialog stays open, lbInfo turns red and focus moves
                        // to the password box. A rejection without any message closes the dialog
                        // with Cancel.
                        if (sErr.Length > 0)
                        {
                            // The message is reworded to DataError: ProxyAuthNeeded when it
                            // contains 407 anywhere after its first character. A 407 at position 0
                            // is not matched, because IndexOf then returns 0.
                            if (sErr.IndexOf("407") > 0)
                            {
                                sErr = string.Format("{0}: {1}", TranslateAuthMsg.DataError, TranslateAuthMsg.ProxyAuthNeeded);
                            }
                            MessageBox.Show(this, sErr, Text, MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                            lbInfo.ForeColor = Color.Red;
                            this.txtPwd.Focus();
                            DialogResult = DialogResult.None;
                        }
                        else
                        {
                            DialogResult = DialogResult.Cancel;
                        }
                    }
                }
                else
                {
                    // Without a login delegate the dialog stays open and shows only this fixed
                    // text.
                    MessageBox.Show(this, "LoginDelegate IS NULL", Text, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                }
            }
            catch (Exception exp)
            {
                string strMsg = null;                
                
                // Lays out NotConnection, the exception message, then Inner Exception: and the
                // inner message, each on its own line. The last line is empty when there is no
                // inner exception.
                strMsg = string.Format("{0}{1}{2}{1}Inner Exception:{1}{3}", TranslateAuthMsg.NotConnection, Environment.NewLine,exp.Message, exp.InnerException!=null? exp.InnerException.Message:"");

                MessageBox.Show(this, strMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.Cancel;
            }
        }
        #endregion

        #region ############## БЛОКИ ЛЯМБДА - ВЫЗОВ ДЕЛЕГАТОВ ##############

        /// <summary>
        /// Host callbacks, public and null until set. Every call site checks for null first, so
        /// each one is optional.
        /// </summary>
        public ShowSettingDialogDelegate evtShowSetting = null;
        public TestConnectionDelegate evtTestConnection = null;
        public FindProxyDelegate evtFindProxy = null;
        public SetCertificateIdentDelegate evtSetCertificateIdent = null;
        public LoginDelegate evtLogin = null;
        public WriteToLogDelegate evtWriteToLog = null;

        /// <summary>
        /// Adds each non-null delegate with +=, so calling it twice attaches two handlers. For
        /// delegates that return a value, such as evtTestConnection, C# then returns the last
        /// handler's result. It must run before the form loads, because AuthForm_Load disables the
        /// connection check while evtTestConnection is null.
        /// </summary>
        public bool LoginEventsInit(
            ShowSettingDialogDelegate dltShowSetting,
            TestConnectionDelegate dltTestConnection,
            FindProxyDelegate dltFindProxy,
            SetCertificateIdentDelegate dltSetCertificateIdent,
            LoginDelegate dltLogin,
            WriteToLogDelegate dltWriteToLog
            )
        {
            try
            {
                if (dltShowSetting != null) evtShowSetting += dltShowSetting;
                if (dltTestConnection != null) evtTestConnection += dltTestConnection;
                if (dltFindProxy != null) evtFindProxy += dltFindProxy;
                if (dltSetCertificateIdent != null) evtSetCertificateIdent += dltSetCertificateIdent;
                if (dltLogin != null) evtLogin += dltLogin;
                if (dltWriteToLog != null) evtWriteToLog += dltWriteToLog;
                return true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(this, exp.Message);
                if (evtWriteToLog != null) evtWriteToLog(exp.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Preselects the device and certificate given by DefaultDev and DefaultCertSN. The device
        /// must match by name; among several such, by type; among several of that type, by USB
        /// slot. A step with no match leaves the selection unchanged. The certificate is then
        /// chosen by comparing each serial number string with DefaultCertSN exactly. Errors go only
        /// to evtWriteToLog.
        /// </summary>
        private void SetDefaultCertificate()
        {
            try
            {
                // Returns silently unless both defaults are set and both lists, both binding
                // sources and both combo boxes are already bound.
                if (DefaultDev == null || string.IsNullOrEmpty(DefaultDev.DeviceName) || string.IsNullOrEmpty(DefaultCertSN) ||
                    bindSrcTokenDevices.DataSource == null || bindSrcCertificates.DataSource == null || cmbNKICards.DataSource == null || 
                    cmbCert.DataSource == null || lstTokenDevices == null || lstSertificates == null) return;

                CDevice devDef = null;

                List<CDevice> lstDevFiltrName = new List<CDevice>();
                foreach(CDevice dev in lstTokenDevices)
                {
                    if (!string.IsNullOrEmpty(dev.DeviceName) && dev.DeviceName == DefaultDev.DeviceName)
                    {
                        lstDevFiltrName.Add(dev);
                    }
                }
                if (lstDevFiltrName.Count == 0) return;
                if (lstDevFiltrName.Count == 1)
                {
                    devDef = lstDevFiltrName[0];
                }
                else
                {
                    // Example: two devices with DefaultDev's name but different types are told
                    // apart by type; two of the same type are then told apart by slot.
                    List<CDevice> lstDevFiltrType = new List<CDevice>();
                    foreach (CDevice dev in lstDevFiltrName)
                    {
                        if (dev.DeviceType == DefaultDev.DeviceType)
                        {
                            lstDevFiltrType.Add(dev);
                        }
                    }
                    if (lstDevFiltrType.Count == 0) return;
                    if (lstDevFiltrType.Count == 1)
                    {
                        devDef = lstDevFiltrType[0];
                    }
                    else
                    {
                        foreach (CDevice dev in lstDevFiltrType)
                        {
                            if (dev.UsbSlot == DefaultDev.UsbSlot)
                            {
                                devDef = dev;
                                break;
                            }
                        }
                        if (devDef == null) return;
                    }
                }
                // The handler is detached so that selecting the device does not also load
                // certificates through the event. It is called once directly below and reattached
                // in finally, even when the selection throws.
                bindSrcTokenDevices.PositionChanged -= bindSrcTokenDevices_PositionChanged;
                try
                {
                    cmbNKICards.SelectedItem = devDef;
                    bindSrcTokenDevices_PositionChanged(null, null);
                }
                catch (Exception exp){ if (evtWriteToLog != null) evtWriteToLog(exp.Message); return; }
                finally { bindSrcTokenDevices.PositionChanged += bindSrcTokenDevices_PositionChanged; }

                // The direct call may have replaced lstSertificates, so the checks are repeated
                // for the new list.
                if (bindSrcCertificates.DataSource == null || cmbCert.DataSource == null || lstSertificates == null) return;
                foreach(CertificateWithAttribute crtWrp in lstSertificates)
                {
                    if (crtWrp.Cert != null)
                    {
                        // GetSerialNumberString gives the serial as hexadecimal text, so
                        // DefaultCertSN must use the same form and letter case to match.
                        if(new X509Certificate(crtWrp.Cert.getEncoded()).GetSerialNumberString() == DefaultCertSN)
                        {
                            cmbCert.SelectedItem = crtWrp;
                            break;
                        }
                    }
                }

            }
            catch(Exception exp) { if (evtWriteToLog != null) evtWriteToLog(exp.Message); }
        }

        /// <summary>
        /// PIN text saved when txtPin gets focus, and emptied again when it loses focus.
        /// </summary>
        private string pinOnEnter = string.Empty;
        /// <summary>
        /// Entering the PIN box clears it, so a new PIN is typed from scratch; the old text is kept
        /// in pinOnEnter.
        /// </summary>
        private void txtPin_Enter(object sender, EventArgs e)
        {
            pinOnEnter = txtPin.Text;
            txtPin.Text = string.Empty;
        }

        private void txtPin_Leave(object sender, EventArgs e)
        {
            // Leaving the box blank, or with only spaces, restores the previous PIN; any other
            // text replaces it.
            if(txtPin.Text.Trim().Length == 0)
            {
                txtPin.Text = pinOnEnter;
            }
            pinOnEnter = string.Empty;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if( disposing && components != null)
            {
				components.Dispose();
			}
            // The tooltips were created as field initializers outside components, so they are
            // disposed here, and only on an explicit Dispose.
            if (disposing)
            {
                ttNKI.Dispose();
                ttCert.Dispose();
            }
			base.Dispose(disposing);
		}
    }
}
