/*
 * Lets the user choose which columns of another DataGridView are shown and in what order. It
 * copies each non-frozen column into a DTGColumn entry in listColumns, which a BindingSource feeds
 * to the dialog's own grid. Up and Down swap the selected entry with its neighbour, exchanging
 * both their stored display indexes and their places in the list. OK writes Visible and the
 * display index back to the source grid, matching columns by Name. The source grid must be passed
 * to the constructor, because the Load handler fills the list from it.
 */
using UIConfig.Classes;
using UIConfig.Classes.Support;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#region Using directives

#endregion

namespace UIConfig.Forms {
public class FrmDtgColumns : UIConfig.Forms.UIForm {
    /// <summary>
    /// The grid being configured; the default constructor leaves it null.
    /// </summary>
    private DataGridView dtgViewFrom;
    private IContainer components = null; // Required designer variable.
    /// <summary>
    /// Links listColumns to dtgViewColumns; its Position is the selected row that Up and Down move.
    /// </summary>
    private BindingSource bndSrcColumns;

    /// <summary>
    /// Default constructor
    /// </summary>
    public FrmDtgColumns() {
        try {
            InitializeComponent();
            // Setup the values of the location of the form
            FormStartPosition tempStartingPosition = StartPosition;
            // Manual placement must be set before the saved position is read, or the restored
            // location would be overridden by centring.
            StartPosition = FormStartPosition.Manual;

            if(!UserConfiguration.Configuration.GetFrmConfiguration(this)) {
                // Nothing was restored, so the designer's CenterParent placement is used again.
                StartPosition = tempStartingPosition;
            }
        } catch {}
    }

    /// <summary>
    /// Constructor for FrmDtgColumns
    /// </summary>
    /// <param name="dtg"></param>
    public FrmDtgColumns(DataGridView dtg) {
        try {
            InitializeComponent();

            dtgViewFrom = dtg;
            // Setup the values of the location of the form
            FormStartPosition tempStartingPosition = StartPosition;
            StartPosition = FormStartPosition.Manual;

            if(!UserConfiguration.Configuration.GetFrmConfiguration(this)) {
                StartPosition = tempStartingPosition;
            }
        } catch {}
    }

    /// <summary>
    /// Contains the Element configuration
    /// </summary>
    public SortableList<DTGColumn> Config { get { return listColumns; } }

    /// <summary>
    /// Event fired when the form is first loaded
    /// </summary>
    private void DTGColumns_Load(object sender, EventArgs e) {
        // With the default constructor there is no source grid, so the list stays empty.
        if(dtgViewFrom == null) {
            return;
        }

        Fill(dtgViewFrom);
    }

    /// <summary>
    /// Fills the dtgViewColumns with the list of columns in the external DataGridView
    /// </summary>
    private void Fill(DataGridView dtg) {
        //Adding the columns
        foreach(DataGridViewColumn column in dtgViewFrom.Columns) {
            // Frozen columns never enter the list, so this dialog can neither hide nor move them.
            if(!column.Frozen) {
                listColumns.Add(new DTGColumn(column.Visible, column.Name, column.HeaderText,
                    column.DisplayIndex, column.Width));
            }
        }

        listColumns.Sort("DisplayIndex", true);

        // Setting up the DataGridView whith the new columns
        dtgViewColumns.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        // The grid columns are generated from the DTGColumn properties, and the lines below look
        // them up by property name; a missing name makes the indexer return null and the access
        // throw.
        dtgViewColumns.AutoGenerateColumns = true;
        bndSrcColumns.DataSource = listColumns;
        dtgViewColumns.DataSource = bndSrcColumns;

        // Graphically adjust columns here
        dtgViewColumns.Columns["Visible"].DisplayIndex = 0;
        dtgViewColumns.Columns["Visible"].HeaderText = "Відобразити";
        dtgViewColumns.Columns["Visible"].Width = 80;

        dtgViewColumns.Columns["HeaderText"].DisplayIndex = 1;
        dtgViewColumns.Columns["HeaderText"].HeaderText = "Колонка";
        dtgViewColumns.Columns["HeaderText"].Width = 250;
        dtgViewColumns.Columns["HeaderText"].ReadOnly = true;

        dtgViewColumns.Columns["DisplayIndex"].DisplayIndex = 2;
        dtgViewColumns.Columns["DisplayIndex"].HeaderText = "Індекс";
        dtgViewColumns.Columns["DisplayIndex"].Width = 40;
        // The index is hidden because the row order already shows the column order.
        dtgViewColumns.Columns["DisplayIndex"].Visible = false;
    }

    /// <summary>
    /// Event that goes one position up the selection of the current column
    /// </summary>
    private void btnUp_Click(object sender, EventArgs e) {
        // Checks if what follows is possible
        int nCount = bndSrcColumns.Count;

        if(nCount <= 0) {
            return;
        }

        int nPos = bndSrcColumns.Position;

        // The first row, or no selection, has nothing above it.
        if(nPos <= 0) {
            return;
        }

        // Get the current and the previous column
        DTGColumn current = (DTGColumn) bndSrcColumns[nPos];
        DTGColumn previous = (DTGColumn) bndSrcColumns[nPos - 1];
        // switch the positions
        int nTempIndex = current.m_nDisplayIndex;
        current.m_nDisplayIndex = previous.m_nDisplayIndex;
        // For example, if the selected row holds index 7 and the row above holds 5, they become 5
        // and 7.
        previous.m_nDisplayIndex = nTempIndex;

        // Saving those values in the list
        listColumns[nPos] = previous;
        // Swapping the list slots makes the row order match the exchanged indexes.
        listColumns[nPos - 1] = current;

        // Refresh those rows
        dtgViewColumns.InvalidateRow(nPos);
        dtgViewColumns.InvalidateRow(nPos - 1);

        // Change position of the bounded list on the display as well
        bndSrcColumns.Position = nPos - 1;
    }

    /// <summary>
    /// Event that goes one position down the selection of the current column
    /// </summary>
    private void btnDown_Click(object sender, EventArgs e) {
        // Checks if what follows is possible
        int nCount = bndSrcColumns.Count;
        if(nCount <= 0) {
            return;
        }

        int nPos = bndSrcColumns.Position;
        // The last row cannot move down; with 4 rows, position 3 is greater than 2 and returns.
        if(nPos > nCount - 2) {
            return;
        }

        // Get the next and the current column
        DTGColumn next = (DTGColumn) bndSrcColumns[nPos + 1];
        DTGColumn current = (DTGColumn) bndSrcColumns[nPos];

        // switch the positions
        int nTempIndex = next.m_nDisplayIndex;
        next.m_nDisplayIndex = current.m_nDisplayIndex;
        current.m_nDisplayIndex = nTempIndex;

        // Saving those values in the list
        listColumns[nPos + 1] = current;
        listColumns[nPos] = next;

        // Refresh those rows
        dtgViewColumns.InvalidateRow(nPos);
        dtgViewColumns.InvalidateRow(nPos + 1);

        // Change position of the bounded list on the display as well
        bndSrcColumns.Position = nPos + 1;
    }

    private void btnOk_Click(object sender, EventArgs e) {
        for(int i = 0; i < listColumns.Count; i++) {
            DTGColumn config = listColumns[i];

            for(int j = 0; j < dtgViewFrom.Columns.Count; j++) {
                // Only columns whose Name equals the stored name are updated, so renamed or frozen
                // columns are left as they are.
                if(dtgViewFrom.Columns[j].Name == config.m_strName) {
                    dtgViewFrom.Columns[j].Visible = config.Visible;
                    dtgViewFrom.Columns[j].DisplayIndex = config.m_nDisplayIndex;
                }
            }
        }

        // Setting the result closes the modal dialog with OK; Cancel closes it through the
        // button's own DialogResult.
        DialogResult = DialogResult.OK;
    }
    #region Windows Form Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(disposing && (components != null)) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Forms Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.bndSrcColumns = new System.Windows.Forms.BindingSource(this.components);
        this.dtgViewColumns = new System.Windows.Forms.DataGridView();
        this.btnDown = new System.Windows.Forms.Button();
        this.btnUp = new System.Windows.Forms.Button();
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.panel1 = new System.Windows.Forms.Panel();
        ((System.ComponentModel.ISupportInitialize)(this.bndSrcColumns)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.dtgViewColumns)).BeginInit();
        this.panel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // dtgViewColumns
        // 
        this.dtgViewColumns.AllowUserToResizeRows = false;
        this.dtgViewColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.dtgViewColumns.BackgroundColor = System.Drawing.Color.White;
        this.dtgViewColumns.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.dtgViewColumns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dtgViewColumns.Location = new System.Drawing.Point(5, 5);
        this.dtgViewColumns.MultiSelect = false;
        this.dtgViewColumns.Name = "dtgViewColumns";
        this.dtgViewColumns.RowHeadersVisible = false;
        this.dtgViewColumns.RowHeadersWidth = 37;
        this.dtgViewColumns.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.dtgViewColumns.Size = new System.Drawing.Size(352, 284);
        this.dtgViewColumns.TabIndex = 0;
        // 
        // btnDown
        // 
        this.btnDown.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.btnDown.Location = new System.Drawing.Point(92, 7);
        this.btnDown.Name = "btnDown";
        this.btnDown.Size = new System.Drawing.Size(75, 23);
        this.btnDown.TabIndex = 3;
        this.btnDown.Text = "Вниз";
        this.btnDown.UseVisualStyleBackColor = true;
        this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
        // 
        // btnUp
        // 
        this.btnUp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.btnUp.Location = new System.Drawing.Point(11, 7);
        this.btnUp.Name = "btnUp";
        this.btnUp.Size = new System.Drawing.Size(75, 23);
        this.btnUp.TabIndex = 2;
        this.btnUp.Text = "Вгору";
        this.btnUp.UseVisualStyleBackColor = true;
        this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
        // 
        // btnOk
        // 
        this.btnOk.Location = new System.Drawing.Point(182, 7);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 0;
        this.btnOk.Text = "Зберегти";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(263, 7);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 1;
        this.btnCancel.Text = "Вийти";
        this.btnCancel.UseVisualStyleBackColor = true;
        // 
        // panel1
        // 
        this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.panel1.Controls.Add(this.btnOk);
        this.panel1.Controls.Add(this.btnDown);
        this.panel1.Controls.Add(this.btnCancel);
        this.panel1.Controls.Add(this.btnUp);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panel1.Location = new System.Drawing.Point(5, 289);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(352, 37);
        this.panel1.TabIndex = 1;
        // 
        // FrmDtgColumns
        // 
        this.AcceptButton = this.btnOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(362, 331);
        this.Controls.Add(this.dtgViewColumns);
        this.Controls.Add(this.panel1);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FrmDtgColumns";
        this.Padding = new System.Windows.Forms.Padding(5);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Конфігурація колонок";
        this.Load += new System.EventHandler(this.DTGColumns_Load);
        ((System.ComponentModel.ISupportInitialize)(this.bndSrcColumns)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.dtgViewColumns)).EndInit();
        this.panel1.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    #endregion

    private DataGridView dtgViewColumns;
    private Button btnDown;
    private Button btnUp;
    // Stores the sortable list
    private SortableList<DTGColumn> listColumns = new SortableList<DTGColumn>();
    private Button btnOk;
    private Button btnCancel;
    private Panel panel1;
    #endregion
}
}
