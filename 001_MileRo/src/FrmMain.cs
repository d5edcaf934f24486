/*
 * The main window offers three actions: a modal exchange session, a new guarantee request edited
 * in a modal form, and export of the received extract table to a DBF file named from the client's
 * Edrpou.
 */
using System;
using System.Data;
using System.Windows.Forms;

using UIConfig.Forms;
using MileRo.DataService;

namespace MileRo
{
    /// <summary>
    /// Головне вікно: обмін з РФС, нова заява на гарантію, вивантаження виписки до 1С
    /// </summary>
    public class FrmMain : UIForm
    {
        private Button btnSession;
        private Button btnGuarantRequest;
        private Button btnExportTo1C;

        public FrmMain()
        {
            InitializeComponent();
        }

        private void btnSession_Click(object sender, EventArgs e)
        {
            using (FrmRfsSession frm = new FrmRfsSession())
                frm.ShowDialog(this);
        }

        private void btnGuarantRequest_Click(object sender, EventArgs e)
        {
            DataView dv = new DataView(CDataServiceLayer.Instance.Data.tblGuaranteeRequest);
            // After AddNew the row is not yet in the table; the first EndEdit adds it.
            DataRowView drv = dv.AddNew();
            // the form's Cancel keeps the row as it was before the dialog, so the row stands in the table first
            drv.EndEdit();
            using (Guarantee.FrmGuarantRequest frm = new Guarantee.FrmGuarantRequest(drv))
            {
                // OK commits the edits. Otherwise Delete removes the row entirely, because a row
                // still in the Added state is taken out of the table rather than marked as
                // deleted. The exchange later sends only rows whose GuaranteeID is below zero.
                if (frm.ShowDialog(this) == DialogResult.OK)
                    drv.EndEdit();
                else
                    drv.Delete();
            }
        }

        private void btnExportTo1C_Click(object sender, EventArgs e)
        {
            DataTable tblExtracts = CDataServiceLayer.Instance.Data.Tables["tblExtracts"];
            // Null when the data set holds no table of that name.
            if (tblExtracts == null)
            {
                MessageBox.Show(this, "Виписку не отримано.", this.Text);
                return;
            }
            // ЄДРПОУ клієнта (ім'я файлу) відомий лише після обміну групою "Власні дані"
            if (String.IsNullOrEmpty(CClientData.Edrpou))
            {
                MessageBox.Show(this, "Власні дані не отримано.", this.Text);
                return;
            }
            // With Edrpou 12345678 the file name is 12345678_ followed by today's date as
            // yyyyMMdd.
            string strResult = Import.cImportAllTo1C.CreateDbf(tblExtracts, CClientData.Edrpou,
                String.Format("{0}_{1:yyyyMMdd}", CClientData.Edrpou, DateTime.Today));
            MessageBox.Show(this, strResult, this.Text);
        }

        private void InitializeComponent()
        {
            this.btnSession = new Button();
            this.btnGuarantRequest = new Button();
            this.btnExportTo1C = new Button();
            this.SuspendLayout();
            // 
            // btnSession
            // 
            this.btnSession.Location = new System.Drawing.Point(12, 12);
            this.btnSession.Name = "btnSession";
            this.btnSession.Size = new System.Drawing.Size(260, 30);
            this.btnSession.TabIndex = 0;
            this.btnSession.Text = "Обмін даними з РФС";
            this.btnSession.Click += new EventHandler(this.btnSession_Click);
            // 
            // btnGuarantRequest
            // 
            this.btnGuarantRequest.Location = new System.Drawing.Point(12, 48);
            this.btnGuarantRequest.Name = "btnGuarantRequest";
            this.btnGuarantRequest.Size = new System.Drawing.Size(260, 30);
            this.btnGuarantRequest.TabIndex = 1;
            this.btnGuarantRequest.Text = "Нова заява на гарантію";
            this.btnGuarantRequest.Click += new EventHandler(this.btnGuarantRequest_Click);
            // 
            // btnExportTo1C
            // 
            this.btnExportTo1C.Location = new System.Drawing.Point(12, 84);
            this.btnExportTo1C.Name = "btnExportTo1C";
            this.btnExportTo1C.Size = new System.Drawing.Size(260, 30);
            this.btnExportTo1C.TabIndex = 2;
            this.btnExportTo1C.Text = "Вивантаження виписки до 1С";
            this.btnExportTo1C.Click += new EventHandler(this.btnExportTo1C_Click);
            // 
            // FrmMain
            // 
            this.ClientSize = new System.Drawing.Size(284, 126);
            this.Controls.Add(this.btnSession);
            this.Controls.Add(this.btnGuarantRequest);
            this.Controls.Add(this.btnExportTo1C);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MileRo";
            this.ResumeLayout(false);
        }
    }
}
