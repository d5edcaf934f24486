/*
 * Asks for a key carrier PIN: the label names the device, OK or Enter and Cancel or Esc set the
 * dialog result, and PIN returns the typed text.
 */
using System.Windows.Forms;

namespace BITUserAuthentication
{
    /// <summary>
    /// Запит PIN-коду носія ключа
    /// </summary>
    public partial class frmPIN : Form
    {
        public frmPIN(string deviceName)
        {
            InitializeComponent();
            // The device name goes on its own line below the request.
            lblDevice.Text = string.Format("Введіть PIN-код носія ключа{0}{1}", System.Environment.NewLine, deviceName);
        }

        /// <summary>
        /// Введений PIN-код
        /// </summary>
        public string PIN
        {
            get { return txtPIN.Text; }
        }
    }
}
