/*
 * Shows a read-only grid of four sample clients with a column chooser and a row filter, and keeps
 * form and grid settings between runs through UserConfiguration. Main loads the configuration
 * before the form is built and saves it after Application.Run returns. This lets the constructor's
 * GetFrmConfiguration and the Load handler's GetDgvConfiguration apply values from the previous
 * run. The filter entries are built from the grid's columns on first use and kept, so each later
 * dialog starts from the previous entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using UIConfig;
using UIConfig.Filter;
using UIConfig.Forms;

namespace UIConfigExample
{
    /// <summary>
    /// Example of UIConfig: a grid with the column chooser and the filter; the window and the
    /// columns are kept in config.dat beside the program between runs.
    /// </summary>
    public class FrmExample : UIForm
    {
        private readonly DataGridView dgvClients = new DataGridView { Name = "dgvClients", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly DataView dvClients;
        private List<CFilterItem> lstFilter;

        public FrmExample()
        {
            Name = "FrmExample";
            Text = "UIConfig";
            ClientSize = new System.Drawing.Size(520, 260);
            // Manual start position keeps whatever Location the form has, instead of letting
            // Windows choose where it appears.
            StartPosition = FormStartPosition.Manual;
            UserConfiguration.Configuration.GetFrmConfiguration(this);

            DataTable dt = new DataTable("Clients");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Age", typeof(int));
            dt.Columns.Add("Born", typeof(DateTime));
            dt.Columns.Add("Sum", typeof(decimal));
            dt.Rows.Add("Ivan", 25, new DateTime(2001, 1, 5), 120.50m);
            dt.Rows.Add("Olena", 30, new DateTime(1996, 12, 1), 3400m);
            dt.Rows.Add("Petro", 30, new DateTime(1996, 11, 1), 15.75m);
            dt.Rows.Add("Taras", 41, new DateTime(1985, 6, 20), 980m);
            dvClients = new DataView(dt);
            // Binding through the DataView lets RowFilter hide rows without removing them from the
            // table.
            dgvClients.DataSource = dvClients;

            Button btnColumns = new Button { Text = "Колонки...", AutoSize = true };
            btnColumns.Click += (s, e) => UserConfiguration.Configuration.SetDgvConfiguration(dgvClients.Name, dgvClients);
            Button btnFilter = new Button { Text = "Фільтр...", AutoSize = true };
            btnFilter.Click += btnFilter_Click;
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            pnlButtons.Controls.AddRange(new Control[] { btnColumns, btnFilter });
            Controls.Add(dgvClients);
            // The panel is added after the grid, so it is docked first at the top, and the Fill
            // grid takes the space left below it.
            Controls.Add(pnlButtons);

            // Grid settings are applied only once the form loads, not while it is being
            // constructed.
            Load += (s, e) => UserConfiguration.Configuration.GetDgvConfiguration(dgvClients.Name, dgvClients);
        }

        private void btnFilter_Click(object sender, EventArgs e)
        {
            if (lstFilter == null)
            {
                lstFilter = new List<CFilterItem>();
                // Each grid column becomes one filter entry keyed by its DataPropertyName,
                // carrying its header text and value type. The last two arguments are empty text
                // and 1.
                foreach (DataGridViewColumn col in dgvClients.Columns)
                    lstFilter.Add(new CFilterItem(col.DataPropertyName, col.HeaderText, string.Empty, col.ValueType, 1));
            }

            // lstFilter is passed by ref, so the dialog can replace the list the form keeps for
            // later calls.
            using (FrmFilter frm = new FrmFilter(ref lstFilter))
            {
                // Only OK applies the new filter string. Any other result leaves the current
                // RowFilter unchanged.
                if (frm.ShowDialog(this) == DialogResult.OK)
                    dvClients.RowFilter = frm.FilterString;
            }
        }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            UserConfiguration.Configuration.LoadConfig();
            Application.Run(new FrmExample());
            // This runs only after Application.Run returns, so if an exception escapes Run,
            // nothing is saved.
            UserConfiguration.Configuration.SaveConfig();
        }
    }
}
