/*
 * Exercises the UIConfig library through real WinForms forms and through DataView filtering. The
 * filter dialog's grid is filled cell by cell and its OK button pressed, and the resulting
 * FilterString is checked both as text and by applying it to a DataTable. CFilterItem is also
 * called directly to check operator forms, quoting, date literals and refusal messages. The
 * configuration tests save form bounds and a grid's column layout, then clear, reload and reapply
 * them. A timer drives the column-chooser dialog while SetDgvConfiguration has it open.
 * SortableList is checked sorting by a property name in both directions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UIConfig;
using UIConfig.Classes;
using UIConfig.Classes.Support;
using UIConfig.Filter;
using UIConfig.Forms;
using Xunit;

namespace Security.Tests
{
    // The forms run under Xvfb (xvfb-run); one class, so they open one after another.
    public class UIConfigTests
    {
        /// <summary>
        /// The rows are one per column type, string, int and DateTime, in that order; the tests
        /// address grid rows 0, 1 and 2 by this order.
        /// </summary>
        private static List<CFilterItem> Rows()
        {
            return new List<CFilterItem>
            {
                new CFilterItem("Name", "Ім'я", "", typeof(string), 1),
                new CFilterItem("Age", "Вік", "", typeof(int), 1),
                new CFilterItem("Born", "Народження", "", typeof(DateTime), 1)
            };
        }

        /// <summary>
        /// Only the form's direct children are searched, and First throws if there is no grid among
        /// them.
        /// </summary>
        private static DataGridView Grid(Form frm)
        {
            return frm.Controls.OfType<DataGridView>().First();
        }

        [Fact]
        public void FilterFormBuildsRowFilterThatWorksOnDataView()
        {
            List<CFilterItem> lst = Rows();
            using (FrmFilter frm = new FrmFilter(ref lst))
            {
                frm.Show();
                DataGridView dgv = Grid(frm);
                dgv.Rows[0].Cells[1].Value = "an";
                // Cell 2 of a row picks the word that joins it to the next row; 0 gives the OR
                // seen between the first two items of the expected string.
                dgv.Rows[0].Cells[2].Value = 0; // Або
                dgv.Rows[1].Cells[1].Value = "30";
                // A date becomes a one-day range, from that day up to but not including the next
                // one.
                dgv.Rows[2].Cells[1].Value = "2026-12-01";
                frm.AcceptButton.PerformClick();

                Assert.Equal(DialogResult.OK, frm.DialogResult);
                // The items are joined in sequence without extra grouping, so DataView precedence
                // reads this as Name like '%an%' OR (Age = 30 AND Born within 12/01).
                Assert.Equal("(Name like  '%an%' )  OR  (Age = 30)  AND  (Born >= #12/01/2026# AND Born < #12/02/2026#)", frm.FilterString);

                DataTable dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Age", typeof(int));
                dt.Columns.Add("Born", typeof(DateTime));
                dt.Rows.Add("Ivan", 25, new DateTime(2026, 1, 5));
                dt.Rows.Add("Olena", 30, new DateTime(2026, 12, 1));
                dt.Rows.Add("Petro", 30, new DateTime(2026, 11, 30, 12, 0, 0)); // the day before
                dt.Rows.Add("Taras", 41, new DateTime(2026, 12, 1));
                DataView dv = new DataView(dt) { RowFilter = frm.FilterString };
                // Ivan matches through the name alone. Olena has age 30 and was born on 12/01.
                // Petro has age 30 but falls the day before. Taras has the date but not the age,
                // and no "an" in the name.
                Assert.Equal(new[] { "Ivan", "Olena" }, dv.Cast<DataRowView>().Select(r => (string)r["Name"]));
            }
        }

        [Fact]
        public void FilterFormRefusesNonNumberInIntColumn()
        {
            List<CFilterItem> lst = Rows();
            using (FrmFilter frm = new FrmFilter(ref lst))
            {
                frm.Show();
                DataGridView dgv = Grid(frm);
                // Typed into the cell: validation cancels the edit.
                dgv.CurrentCell = dgv.Rows[1].Cells[1];
                // BeginEdit(true) opens the editing control so text can be typed into it as a user
                // would.
                dgv.BeginEdit(true);
                dgv.EditingControl.Text = "abc";
                // EndEdit reports false because the cell validation cancelled the commit.
                Assert.False(dgv.EndEdit());
                Assert.Equal("Введені помилкові дані !", dgv.Rows[1].ErrorText);
                // The cell is taken out of edit mode before the next step, which goes around the
                // grid.
                dgv.CancelEdit();

                // Set past the cell: OK refuses and marks the row.
                lst[1].FilterValue = "abc";
                frm.AcceptButton.PerformClick();
                // DialogResult None keeps the dialog open, no filter is produced, and the row
                // error names the column caption.
                Assert.Equal(DialogResult.None, frm.DialogResult);
                Assert.Equal("", frm.FilterString);
                Assert.Equal("Вік !", dgv.Rows[1].ErrorText);
            }
        }

        [Fact]
        public void FilterItemWithOperatorBuildsOperatorForm()
        {
            string strMsg;
            CFilterItem item = new CFilterItem(1, "Name", typeof(string), "O'Neil", (int)FilterType.eEQ, 1);
            // The apostrophe is doubled so the value stays one quoted literal.
            Assert.Equal("(Name='O''Neil')", item.GenerateItemString(out strMsg));
            Assert.Equal("", strMsg);

            item = new CFilterItem(1, "Name", typeof(string), "ab c", (int)FilterType.eContains, 1);
            // The space becomes the single-character wildcard _, and the contains form prefixes
            // the literal with N.
            Assert.Equal("(Name like N'%ab_c%')", item.GenerateItemString(out strMsg));
            item = new CFilterItem(2, "Age", typeof(int), "5", (int)FilterType.eGE, 1);
            // An int value goes in unquoted.
            Assert.Equal("(Age>=5)", item.GenerateItemString(out strMsg));

            // The value as a literal of the column's type: a date between #, a text in quotes.
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Born", typeof(DateTime));
            dt.Rows.Add("Ivan", new DateTime(2026, 1, 5));
            dt.Rows.Add("Olena", new DateTime(2026, 12, 1));
            dt.Rows.Add("Oleh", new DateTime(2026, 12, 3));
            item = new CFilterItem(2, "Born", typeof(DateTime), "2026-12-01", (int)FilterType.eGE, 1);
            // With eGE, Olena's date equal to the bound is kept, as is Oleh's later one; Ivan's
            // January date is dropped.
            DataView dv = new DataView(dt) { RowFilter = item.GenerateItemString(out strMsg) };
            Assert.Equal(new[] { "Olena", "Oleh" }, dv.Cast<DataRowView>().Select(r => (string)r["Name"]));
            item = new CFilterItem(1, "Name", typeof(string), "Ol", (int)FilterType.eBegin, 1);
            // Olena and Oleh both begin with "Ol", but only Oleh ends with "eh", so the AND leaves
            // one row.
            dv.RowFilter = item.GenerateItemString(out strMsg) + " AND " +
                new CFilterItem(1, "Name", typeof(string), "eh", (int)FilterType.eEnd, 1).GenerateItemString(out strMsg);
            Assert.Equal(new[] { "Oleh" }, dv.Cast<DataRowView>().Select(r => (string)r["Name"]));

            // The string operators take Latin text only and refuse columns of other types.
            item = new CFilterItem(1, "Name", typeof(string), "Іван", (int)FilterType.eBegin, 1);
            // A refusal returns an empty string and puts the reason in the out parameter.
            Assert.Equal("", item.GenerateItemString(out strMsg));
            Assert.Equal("стовпець \"Name\"! Рядок містить не латинські символи!", strMsg);
            item = new CFilterItem(1, "Age", typeof(int), "5", (int)FilterType.eEnd, 1);
            Assert.Equal("", item.GenerateItemString(out strMsg));
            Assert.Equal("Даний тип фільтру працює для типу \" Рядок \" !", strMsg);
        }

        [Fact]
        public void FilterItemTakesYesAndNoThatTheFormAccepts()
        {
            string strMsg;
            // Both "Так" and "-" are accepted for a bool column, giving True and False, and the
            // result is padded with spaces.
            Assert.Equal(" (Active = True) ", new CFilterItem("Active", "Активний", "Так", typeof(bool), 1).GenerateItemString(out strMsg));
            Assert.Equal("", strMsg);
            Assert.Equal(" (Active = False) ", new CFilterItem("Active", "Активний", "-", typeof(bool), 1).GenerateItemString(out strMsg));
        }

        [Fact]
        public void ConfigurationSavesAndRestoresFormAndGridLayout()
        {
            // This is the shared configuration, so anything written here outlives the test.
            ConfigSerialized cfg = UserConfiguration.Configuration;
            using (UIForm frm = new UIForm { Name = "FrmUIConfigTest", StartPosition = FormStartPosition.Manual })
            {
                frm.Show();
                // The bounds are set after Show, with StartPosition Manual, so they are the ones
                // stored when the form closes.
                frm.Bounds = new Rectangle(40, 50, 420, 310);
                frm.Close(); // UIForm stores its bounds on closing
            }

            DataGridView dgv = new DataGridView();
            foreach (string strCol in new[] { "A", "B", "C" })
                dgv.Columns.Add(strCol, strCol);
            dgv.Columns["C"].Width = 150;
            // The column chooser: hide B, move A down, save.
            Timer tmr = new Timer { Interval = 50 };
            tmr.Tick += (s, e) =>
            {
                FrmDtgColumns frmCols = Application.OpenForms.OfType<FrmDtgColumns>().FirstOrDefault();
                // The timer may tick before the dialog appears; it keeps polling until the dialog
                // is visible.
                if (frmCols == null || !frmCols.Visible)
                    return;
                // Stopping first keeps a later tick from working the dialog a second time.
                tmr.Stop();
                DataGridView dgvCols = Grid(frmCols);
                dgvCols.Rows[1].Cells["Visible"].Value = false;
                // Row 0 is column A; selecting it makes the "Вниз" button below move A one place
                // down.
                dgvCols.CurrentCell = dgvCols.Rows[0].Cells["HeaderText"];
                frmCols.Controls.OfType<Panel>().First().Controls.OfType<Button>().First(b => b.Text == "Вниз").PerformClick();
                frmCols.AcceptButton.PerformClick();
            };
            tmr.Start();
            Assert.True(cfg.SetDgvConfiguration("dgvTest", dgv));
            // Save, clear and load in turn, so everything checked below comes back from storage
            // rather than memory.
            cfg.SaveConfig();
            cfg.ClearConfig();
            cfg.LoadConfig();

            using (UIForm frm = new UIForm { Name = "FrmUIConfigTest", StartPosition = FormStartPosition.Manual })
            {
                // GetFrmConfiguration applies the stored bounds without the form being shown.
                Assert.True(cfg.GetFrmConfiguration(frm));
                Assert.Equal(new Rectangle(40, 50, 420, 310), frm.Bounds);
            }
            using (UIForm frm = new UIForm { Name = "FrmUIConfigTest", StartPosition = FormStartPosition.CenterScreen })
            {
                frm.Show(); // UIForm takes its bounds on loading
                Assert.Equal(new Rectangle(40, 50, 420, 310), frm.Bounds);
            }
            DataGridView dgvNew = new DataGridView();
            foreach (string strCol in new[] { "A", "B", "C" })
                dgvNew.Columns.Add(strCol, strCol);
            // The column order as loaded (Mono's grid does not move columns by DisplayIndex).
            SortableList<DTGColumn> lstCols = (SortableList<DTGColumn>)cfg.GetObjectConfiguration("dgvTest");
            // Moving A down swaps it with B, giving display indexes B0, A1 and C2.
            Assert.Equal("B0 A1 C2", string.Join(" ", lstCols.Select(c => c.m_strName + c.DisplayIndex)));
            Assert.True(cfg.GetDgvConfiguration("dgvTest", dgvNew));
            // Only B was unticked in the chooser, so only B comes back hidden.
            Assert.Equal(new[] { true, false, true }, dgvNew.Columns.Cast<DataGridViewColumn>().Select(c => c.Visible));
            Assert.Equal(150, dgvNew.Columns["C"].Width);
            // A name that was never saved gives false.
            Assert.False(cfg.GetDgvConfiguration("dgvOther", dgvNew));
        }

        [Fact]
        public void ConfigurationKeepsItsTableWhenSavingFails()
        {
            ConfigSerialized cfg = new ConfigSerialized();
            cfg.SetObjectConfiguration("Size", new Size(1, 2));
            cfg.SetObjectConfiguration("Label", new Label()); // not serializable
            cfg.SaveConfig();
            // The Size entry is still readable after the save that met the Label.
            Assert.Equal(new Size(1, 2), cfg.GetObjectConfiguration("Size"));
        }

        [Fact]
        public void SortableListSortsByPropertyBothWays()
        {
            SortableList<DTGColumn> lst = new SortableList<DTGColumn>();
            foreach (string strName in new[] { "b", "c", "a" })
                lst.Add(new DTGColumn(true, strName, strName, 0));
            lst.Sort("HeaderText", true);
            Assert.Equal("abc", string.Concat(lst.Select(c => c.HeaderText)));
            // Here false sorts in descending order.
            lst.Sort("HeaderText", false);
            Assert.Equal("cba", string.Concat(lst.Select(c => c.HeaderText)));
            // The same call again turns the order round (a second click on a header).
            lst.Sort("HeaderText", false);
            Assert.Equal("abc", string.Concat(lst.Select(c => c.HeaderText)));

            // A column without a header sorts first.
            lst = new SortableList<DTGColumn> { new DTGColumn(true, "b", "b", 0), new DTGColumn(true, "n", null, 1), new DTGColumn(true, "a", "a", 2) };
            // Column n has a null header and is sorted ahead of the others in ascending order.
            lst.Sort("HeaderText", true);
            Assert.Equal(new[] { "n", "a", "b" }, lst.Select(c => c.m_strName));
        }
    }
}
