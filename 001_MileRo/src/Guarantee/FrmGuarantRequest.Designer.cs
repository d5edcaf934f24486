namespace MileRo.Guarantee
{
    partial class FrmGuarantRequest
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bindSrcRequest = new System.Windows.Forms.BindingSource(this.components);
            this.txtClientID = new System.Windows.Forms.TextBox();
            this.txtBrokerID = new System.Windows.Forms.TextBox();
            this.dtPickDateTrade = new System.Windows.Forms.DateTimePicker();
            this.chkIsBank = new System.Windows.Forms.CheckBox();
            this.txtMFOBlockAcc = new System.Windows.Forms.TextBox();
            this.txtBlockAcc = new System.Windows.Forms.TextBox();
            this.txtOKPO = new System.Windows.Forms.TextBox();
            this.txtSumLetter = new System.Windows.Forms.TextBox();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnBankSelect = new System.Windows.Forms.Button();
            this.txtGuarantSum = new MileRo.Support.TextBoxDoubleMask();
            this.chkIsSatisfy = new System.Windows.Forms.CheckBox();
            this.txtRejectCause = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label lblClientID = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblBrokerID = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblDateTrade = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblMFOBlockAcc = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblBlockAcc = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblEdrpou = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblGuarantSum = new System.Windows.Forms.Label();
            System.Windows.Forms.Label lblSumLetter = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.bindSrcRequest)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblClientID
            // 
            lblClientID.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblClientID.Location = new System.Drawing.Point(12, 6);
            lblClientID.Name = "lblClientID";
            lblClientID.Size = new System.Drawing.Size(102, 20);
            lblClientID.TabIndex = 1;
            lblClientID.Text = "Код клієнта РФС";
            lblClientID.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblBrokerID
            // 
            lblBrokerID.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblBrokerID.Location = new System.Drawing.Point(12, 31);
            lblBrokerID.Name = "lblBrokerID";
            lblBrokerID.Size = new System.Drawing.Size(102, 20);
            lblBrokerID.TabIndex = 3;
            lblBrokerID.Text = "Код кліента Біржі";
            lblBrokerID.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblDateTrade
            // 
            lblDateTrade.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblDateTrade.Location = new System.Drawing.Point(12, 218);
            lblDateTrade.Name = "lblDateTrade";
            lblDateTrade.Size = new System.Drawing.Size(265, 20);
            lblDateTrade.TabIndex = 5;
            lblDateTrade.Text = "Дата торгівельної сесії";
            lblDateTrade.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblMFOBlockAcc
            // 
            lblMFOBlockAcc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblMFOBlockAcc.Location = new System.Drawing.Point(12, 86);
            lblMFOBlockAcc.Name = "lblMFOBlockAcc";
            lblMFOBlockAcc.Size = new System.Drawing.Size(102, 20);
            lblMFOBlockAcc.TabIndex = 9;
            lblMFOBlockAcc.Text = "МФО Банка-Члена";
            lblMFOBlockAcc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblBlockAcc
            // 
            lblBlockAcc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblBlockAcc.Location = new System.Drawing.Point(12, 112);
            lblBlockAcc.Name = "lblBlockAcc";
            lblBlockAcc.Size = new System.Drawing.Size(102, 20);
            lblBlockAcc.TabIndex = 11;
            lblBlockAcc.Text = "Блок. рахунок";
            lblBlockAcc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblEdrpou
            // 
            lblEdrpou.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblEdrpou.Location = new System.Drawing.Point(12, 57);
            lblEdrpou.Name = "lblEdrpou";
            lblEdrpou.Size = new System.Drawing.Size(102, 20);
            lblEdrpou.TabIndex = 13;
            lblEdrpou.Text = "ЄДРПОУ";
            lblEdrpou.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblGuarantSum
            // 
            lblGuarantSum.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblGuarantSum.Location = new System.Drawing.Point(12, 138);
            lblGuarantSum.Name = "lblGuarantSum";
            lblGuarantSum.Size = new System.Drawing.Size(102, 20);
            lblGuarantSum.TabIndex = 15;
            lblGuarantSum.Text = "Сума";
            lblGuarantSum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSumLetter
            // 
            lblSumLetter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            lblSumLetter.Location = new System.Drawing.Point(11, 164);
            lblSumLetter.Name = "lblSumLetter";
            lblSumLetter.Size = new System.Drawing.Size(102, 20);
            lblSumLetter.TabIndex = 17;
            lblSumLetter.Text = "Сума прописом";
            lblSumLetter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtClientID
            // 
            this.txtClientID.Location = new System.Drawing.Point(123, 6);
            this.txtClientID.Name = "txtClientID";
            this.txtClientID.ReadOnly = true;
            this.txtClientID.Size = new System.Drawing.Size(118, 20);
            this.txtClientID.TabIndex = 2;
            // 
            // txtBrokerID
            // 
            this.txtBrokerID.Location = new System.Drawing.Point(123, 31);
            this.txtBrokerID.Name = "txtBrokerID";
            this.txtBrokerID.ReadOnly = true;
            this.txtBrokerID.Size = new System.Drawing.Size(118, 20);
            this.txtBrokerID.TabIndex = 4;
            // 
            // dtPickDateTrade
            // 
            this.dtPickDateTrade.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtPickDateTrade.Location = new System.Drawing.Point(283, 218);
            this.dtPickDateTrade.Name = "dtPickDateTrade";
            this.dtPickDateTrade.Size = new System.Drawing.Size(91, 20);
            this.dtPickDateTrade.TabIndex = 6;
            // 
            // chkIsBank
            // 
            this.chkIsBank.Enabled = false;
            this.chkIsBank.Location = new System.Drawing.Point(247, 57);
            this.chkIsBank.Name = "chkIsBank";
            this.chkIsBank.Size = new System.Drawing.Size(118, 24);
            this.chkIsBank.TabIndex = 8;
            this.chkIsBank.Text = "Клієнт є Банком";
            this.chkIsBank.UseVisualStyleBackColor = true;
            // 
            // txtMFOBlockAcc
            // 
            this.txtMFOBlockAcc.Location = new System.Drawing.Point(122, 86);
            this.txtMFOBlockAcc.MaxLength = 6;
            this.txtMFOBlockAcc.Name = "txtMFOBlockAcc";
            this.txtMFOBlockAcc.ReadOnly = true;
            this.txtMFOBlockAcc.Size = new System.Drawing.Size(118, 20);
            this.txtMFOBlockAcc.TabIndex = 10;
            this.txtMFOBlockAcc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumericMasked_KeyPress);
            // 
            // txtBlockAcc
            // 
            this.txtBlockAcc.Location = new System.Drawing.Point(122, 112);
            this.txtBlockAcc.MaxLength = 12;
            this.txtBlockAcc.Name = "txtBlockAcc";
            this.txtBlockAcc.Size = new System.Drawing.Size(252, 20);
            this.txtBlockAcc.TabIndex = 12;
            this.txtBlockAcc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumericMasked_KeyPress);
            // 
            // txtOKPO
            // 
            this.txtOKPO.Location = new System.Drawing.Point(123, 57);
            this.txtOKPO.Name = "txtOKPO";
            this.txtOKPO.ReadOnly = true;
            this.txtOKPO.Size = new System.Drawing.Size(118, 20);
            this.txtOKPO.TabIndex = 14;
            // 
            // txtSumLetter
            // 
            this.txtSumLetter.Location = new System.Drawing.Point(122, 164);
            this.txtSumLetter.Multiline = true;
            this.txtSumLetter.Name = "txtSumLetter";
            this.txtSumLetter.ReadOnly = true;
            this.txtSumLetter.Size = new System.Drawing.Size(252, 48);
            this.txtSumLetter.TabIndex = 18;
            // 
            // panelBottom
            // 
            this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelBottom.Controls.Add(this.btnCancel);
            this.panelBottom.Controls.Add(this.btnOk);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 302);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(387, 38);
            this.panelBottom.TabIndex = 19;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(298, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Відміна";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(217, 8);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Так";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnBankSelect
            // 
            this.btnBankSelect.Location = new System.Drawing.Point(246, 85);
            this.btnBankSelect.Name = "btnBankSelect";
            this.btnBankSelect.Size = new System.Drawing.Size(24, 23);
            this.btnBankSelect.TabIndex = 20;
            this.btnBankSelect.Text = "...";
            this.btnBankSelect.UseVisualStyleBackColor = true;
            this.btnBankSelect.Click += new System.EventHandler(this.btnBankSelect_Click);
            // 
            // txtGuarantSum
            // 
            this.txtGuarantSum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.txtGuarantSum.LengthBeforeSeperator = 16;
            this.txtGuarantSum.Location = new System.Drawing.Point(122, 138);
            this.txtGuarantSum.Name = "txtGuarantSum";
            this.txtGuarantSum.Size = new System.Drawing.Size(252, 20);
            this.txtGuarantSum.TabIndex = 75;
            this.txtGuarantSum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtGuarantSum.Leave += new System.EventHandler(this.txtGuarantSum_Leave);
            // 
            // chkIsSatisfy
            // 
            this.chkIsSatisfy.Enabled = false;
            this.chkIsSatisfy.Location = new System.Drawing.Point(12, 249);
            this.chkIsSatisfy.Name = "chkIsSatisfy";
            this.chkIsSatisfy.Size = new System.Drawing.Size(88, 36);
            this.chkIsSatisfy.TabIndex = 76;
            this.chkIsSatisfy.Text = "Заява задоволена";
            this.chkIsSatisfy.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkIsSatisfy.UseVisualStyleBackColor = true;
            // 
            // txtRejectCause
            // 
            this.txtRejectCause.Location = new System.Drawing.Point(122, 244);
            this.txtRejectCause.Multiline = true;
            this.txtRejectCause.Name = "txtRejectCause";
            this.txtRejectCause.ReadOnly = true;
            this.txtRejectCause.Size = new System.Drawing.Size(252, 48);
            this.txtRejectCause.TabIndex = 77;
            // 
            // FrmGuarantRequest
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(387, 340);
            this.Controls.Add(this.txtRejectCause);
            this.Controls.Add(this.chkIsSatisfy);
            this.Controls.Add(this.txtGuarantSum);
            this.Controls.Add(this.btnBankSelect);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(lblSumLetter);
            this.Controls.Add(this.txtSumLetter);
            this.Controls.Add(lblGuarantSum);
            this.Controls.Add(lblEdrpou);
            this.Controls.Add(this.txtOKPO);
            this.Controls.Add(lblBlockAcc);
            this.Controls.Add(this.txtBlockAcc);
            this.Controls.Add(lblMFOBlockAcc);
            this.Controls.Add(this.txtMFOBlockAcc);
            this.Controls.Add(this.chkIsBank);
            this.Controls.Add(lblDateTrade);
            this.Controls.Add(this.dtPickDateTrade);
            this.Controls.Add(lblBrokerID);
            this.Controls.Add(this.txtBrokerID);
            this.Controls.Add(lblClientID);
            this.Controls.Add(this.txtClientID);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmGuarantRequest";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Заява на Гарантію";
            this.Load += new System.EventHandler(this.FrmGuarantRequest_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bindSrcRequest)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.BindingSource bindSrcRequest;
        private System.Windows.Forms.TextBox txtClientID;
        private System.Windows.Forms.TextBox txtBrokerID;
        private System.Windows.Forms.DateTimePicker dtPickDateTrade;
        private System.Windows.Forms.CheckBox chkIsBank;
        private System.Windows.Forms.TextBox txtMFOBlockAcc;
        private System.Windows.Forms.TextBox txtBlockAcc;
        private System.Windows.Forms.TextBox txtOKPO;
        private System.Windows.Forms.TextBox txtSumLetter;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnBankSelect;
        private MileRo.Support.TextBoxDoubleMask txtGuarantSum;
        private System.Windows.Forms.CheckBox chkIsSatisfy;
        private System.Windows.Forms.TextBox txtRejectCause;
    }
}
