/*
 * A modal picker over the tblBanks table of the shared data set, sorted by MFO. The MFO passed in
 * is preselected when the form is shown, and it stays as the result on Cancel. The OK button or a
 * double click stores the chosen row's MFO and closes the form with OK.
 */
using System;
using System.Data;
using System.Windows.Forms;

using MileRo.DataService;

namespace MileRo.Dictionary
{
    /// <summary>
    /// Вибір банку з довідника банків, отриманого під час обміну з РФС
    /// </summary>
    public class FrmBanks : Form
    {
        private DataGridView dgvBanks;
        private Button btnOk;
        private Button btnCancel;
        private string strMFO;

        public FrmBanks(string mfo)
        {
            strMFO = mfo;
            InitializeComponent();

            DataTable tblBanks = CDataServiceLayer.Instance.Data.Tables["tblBanks"];
            if (tblBanks == null) return;
            // Without tblBanks the grid stays empty. CurrentRows hides deleted rows, and the empty
            // filter shows all the others.
            dgvBanks.DataSource = new DataView(tblBanks, String.Empty, "MFO", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// МФО обраного банку
        /// </summary>
        public string MFO
        {
            get { return strMFO; }
        }

        private void FrmBanks_Shown(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvBanks.Rows)
            {
                // Compares the cell text with the MFO passed in and selects the first equal row;
                // with no match the default current cell stays.
                if (row.Cells["MFO"].Value.ToString() == strMFO)
                {
                    dgvBanks.CurrentCell = row.Cells["MFO"];
                    break;
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (dgvBanks.CurrentRow == null)
            {
                // None keeps the modal form open, since btnOk sets no DialogResult of its own.
                this.DialogResult = DialogResult.None;
                return;
            }
            strMFO = dgvBanks.CurrentRow.Cells["MFO"].Value.ToString();
            this.DialogResult = DialogResult.OK;
        }

        private void dgvBanks_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 on the header row, so only a data row acts as the OK button.
            if (e.RowIndex >= 0) btnOk.PerformClick();
        }

        private void InitializeComponent()
        {
            this.dgvBanks = new DataGridView();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBanks)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvBanks
            // 
            this.dgvBanks.AllowUserToAddRows = false;
            this.dgvBanks.AllowUserToDeleteRows = false;
            this.dgvBanks.AutoGenerateColumns = false;
            this.dgvBanks.Columns.Add(new DataGridViewTextBoxColumn() { Name = "MFO", DataPropertyName = "MFO", HeaderText = "МФО", FillWeight = 30 });
            this.dgvBanks.Columns.Add(new DataGridViewTextBoxColumn() { Name = "BankName", DataPropertyName = "BankName", HeaderText = "Назва банку" });
            this.dgvBanks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvBanks.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvBanks.Location = new System.Drawing.Point(8, 8);
            this.dgvBanks.MultiSelect = false;
            this.dgvBanks.Name = "dgvBanks";
            this.dgvBanks.ReadOnly = true;
            this.dgvBanks.RowHeadersVisible = false;
            this.dgvBanks.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvBanks.Size = new System.Drawing.Size(416, 272);
            this.dgvBanks.TabIndex = 0;
            this.dgvBanks.CellDoubleClick += new DataGridViewCellEventHandler(this.dgvBanks_CellDoubleClick);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Location = new System.Drawing.Point(268, 288);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Вибрати";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(349, 288);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Відміна";
            // 
            // FrmBanks
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(432, 319);
            this.Controls.Add(this.dgvBanks);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "FrmBanks";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Довідник банків";
            this.Shown += new EventHandler(this.FrmBanks_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.dgvBanks)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
