using System;
using System.Windows.Forms;

namespace DBUpdater
{
    partial class MainFrmUpdater
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrmUpdater));
            this.lblCurrDbVersion = new System.Windows.Forms.Label();
            this.txtCurrDbVersion = new System.Windows.Forms.TextBox();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.richTxtLog = new System.Windows.Forms.RichTextBox();
            this.btnDbSelect = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblCurrDbVersion
            // 
            this.lblCurrDbVersion.AutoSize = true;
            this.lblCurrDbVersion.Location = new System.Drawing.Point(12, 9);
            this.lblCurrDbVersion.Name = "lblCurrDbVersion";
            this.lblCurrDbVersion.Size = new System.Drawing.Size(103, 13);
            this.lblCurrDbVersion.TabIndex = 0;
            this.lblCurrDbVersion.Text = "Поточна версія БД";
            // 
            // txtCurrDbVersion
            // 
            this.txtCurrDbVersion.Location = new System.Drawing.Point(135, 6);
            this.txtCurrDbVersion.Name = "txtCurrDbVersion";
            this.txtCurrDbVersion.ReadOnly = true;
            this.txtCurrDbVersion.Size = new System.Drawing.Size(137, 20);
            this.txtCurrDbVersion.TabIndex = 1;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(278, 6);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 2;
            this.btnUpdate.Text = "Оновити";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // richTxtLog
            // 
            this.richTxtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTxtLog.Location = new System.Drawing.Point(15, 43);
            this.richTxtLog.Name = "richTxtLog";
            this.richTxtLog.ReadOnly = true;
            this.richTxtLog.Size = new System.Drawing.Size(374, 209);
            this.richTxtLog.TabIndex = 3;
            this.richTxtLog.Text = "";
            // 
            // btnDbSelect
            // 
            this.btnDbSelect.Location = new System.Drawing.Point(359, 6);
            this.btnDbSelect.Name = "btnDbSelect";
            this.btnDbSelect.Size = new System.Drawing.Size(25, 23);
            this.btnDbSelect.TabIndex = 4;
            this.btnDbSelect.Text = "...";
            this.btnDbSelect.UseVisualStyleBackColor = true;
            this.btnDbSelect.Click += new System.EventHandler(this.btnDbSelect_Click);
            // 
            // MainFrmUpdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(403, 264);
            this.Controls.Add(this.btnDbSelect);
            this.Controls.Add(this.richTxtLog);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.txtCurrDbVersion);
            this.Controls.Add(this.lblCurrDbVersion);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainFrmUpdater";
            this.Text = "Оновлення Бази даних";
            this.Load += new System.EventHandler(this.MainFrmUpdater_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblCurrDbVersion;
        private TextBox txtCurrDbVersion;
        private Button btnUpdate;
        private RichTextBox richTxtLog;
        private Button btnDbSelect;
    }
}
