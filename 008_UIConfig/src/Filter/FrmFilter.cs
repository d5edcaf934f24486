/*
 * Lets the user enter a value and a join condition for each CFilterItem in a grid, then turns them
 * into one filter expression. The list is bound through bindSrc in the constructor. On Load the
 * grid columns are mapped to HeaderText, FilterValue and UnionID before the grid gets its data
 * source. Each edited value is checked against the item's DataType as its cell is validated. OK
 * then builds FilterString from the items and keeps the dialog open if an item reports an error;
 * callers read FilterString after ShowDialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace UIConfig.Filter
{
    public partial class FrmFilter : Form
    {
        #region Public properties
        
        public string FilterString
        {
            get
            {
                return strFilter; 
            }
        }

        #endregion

        #region Default section

        protected const string sAnd = " AND ";
        protected const string sOr = " OR ";

        protected const string sDisplayAnd = "Та";
        protected const string sDisplayOr = "Або";

        #endregion

        #region Members

        private List<CFilterItem> lstRows;
        private string strFilter = string.Empty;
        private List<CUnionCondition> lstUnionCondition = new List<CUnionCondition>();        

        #endregion
        
        public FrmFilter(ref List<CFilterItem> lst)
        {
            // Only the reference is kept, so edits in the grid change the caller's items. bindSrc
            // exists only after InitializeComponent, so the binding must come after it.
            lstRows = lst;
            InitializeComponent();

            if (lstRows != null)
            {
                bindSrc.DataSource = lstRows;
            }
        }

        private void FrmFilter_Load(object sender, EventArgs e)
        {
            if (lstRows == null)
            {
                // Without a list the grid stays unbound and FilterString stays empty.
                return;
            }

            try
            {
                //Create datasource for union condition
                lstUnionCondition.Add(new CUnionCondition(0, sDisplayOr));
                lstUnionCondition.Add(new CUnionCondition(1, sDisplayAnd));

                // Id 0 shows sDisplayOr and id 1 shows sDisplayAnd, matching the rule in
                // GetFilterString that 0 means OR.
                dtgColUnion.DataSource = lstUnionCondition;
                dtgColUnion.ValueMember = "UnionId";
                dtgColUnion.DisplayMember = "UnionName";

                //Generate columns
                this.dtgView.AutoGenerateColumns = false;

                // Auto-generation is turned off before the source is set, so only the three
                // designer columns appear, each fed by the item property named here.
                dtgColName.DataPropertyName = "HeaderText";
                dtgColValue.DataPropertyName = "FilterValue";
                dtgColUnion.DataPropertyName = "UnionID";

                //Set datasource
                dtgView.DataSource = bindSrc;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Joins the strings of items that have a non-empty value. Before each item it puts the
        /// connector chosen on the previous non-empty row, so the last row's choice is unused: A
        /// (union 1), B empty, C (union 0), D gives A AND C OR D.
        /// </summary>
        private string GetFilterString(out bool bIsErr)
        {
            bIsErr = false;
            if (lstRows == null || lstRows.Count <= 0)
            {
                return string.Empty;
            }

            string strUnion = string.Empty;
            string strItem = string.Empty;
            string strMessage = string.Empty;
            StringBuilder sb = new StringBuilder();
            // i follows the grid row of the current item, so it is also advanced for skipped rows;
            // this relies on the grid showing the list in its own order.
            int i = 0;

            try
            {
                foreach (CFilterItem item in lstRows)
                {
                    if (item.FilterValue == null || item.FilterValue.Trim().Length <= 0)
                    {
                        i++;
                        continue;
                    }

                    strItem = item.GenerateItemString(out strMessage);
                    // A non-empty message from the item stops the build. The message is shown on
                    // that row with the value cell focused, or in a message box when the row is
                    // not in the grid, and bIsErr tells the OK handler to keep the dialog open.
                    if (strMessage.Length > 0)
                    {
                        bIsErr = true;

                        if (i < dtgView.Rows.Count)
                        {
                            dtgView.Rows[i].ErrorText = strMessage;
                            if (dtgView.Rows[i].Cells.Count > 1)
                            {
                                dtgView.CurrentCell = dtgView.Rows[i].Cells[1];
                            }
                        }
                        else
                        {
                            MessageBox.Show(this, strMessage);
                        }
                        
                        return string.Empty;
                    }
                    
                    // Clears a message left from an earlier failed attempt.
                    dtgView.Rows[i].ErrorText = string.Empty;
                    sb.Append(strUnion).Append(strItem);
                    strUnion = (item.UnionID == 0) ? sOr : sAnd;

                    i++;
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                bIsErr = true;

                MessageBox.Show(this, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Accepts the two words tested here, '+' or '-', and whatever bool.TryParse takes, such as
        /// "true" in any case. Only success is returned, so "-" counts as a valid entry, not as
        /// false.
        /// </summary>
        private bool Boolean_Parse(string val)
        {
            bool bValue = true;
            string strVal = string.Empty;

            if (val.Equals("Так", StringComparison.OrdinalIgnoreCase) || val.Equals("+", StringComparison.OrdinalIgnoreCase))
            {
                strVal = "true";
            }
            else if (val.Equals("Ні", StringComparison.OrdinalIgnoreCase) || val.Equals("-", StringComparison.OrdinalIgnoreCase))
            {
                strVal = "false";
            }
            else
            {
                strVal = val;
            }

            return System.Boolean.TryParse(strVal, out bValue);
        }

        private void dtgView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                if (e.RowIndex < 0)
                {
                    return;
                }

                if (e.ColumnIndex < 0)
                {
                    return;
                }

                // bindSrc.Current is used below as the row's item, so validation needs a current
                // item.
                if (bindSrc.Current == null || bindSrc.Count <= 0)
                {
                    return;
                }

                if (dtgView.Columns[e.ColumnIndex].DataPropertyName.Equals("FilterValue", StringComparison.OrdinalIgnoreCase))
                {
                    DataGridViewCell dtgCell = this.dtgView.Rows[e.RowIndex].Cells[e.ColumnIndex];

                    if (e.FormattedValue == null || e.FormattedValue.ToString().Trim().Length <= 0)
                    {
                        return;
                    }

                    // Spaces anywhere are removed. For float, double and decimal both ',' and '.'
                    // become the culture's separator and the cleaned text is written back, so
                    // under a ',' culture "1 234.5" becomes "1234,5".
                    string strVal = e.FormattedValue.ToString().Trim().Replace(" ", "");
                    CFilterItem item = (CFilterItem)bindSrc.Current;
                    if (item.DataType.Equals(typeof(float)) || item.DataType.Equals(typeof(double)) || item.DataType.Equals(typeof(decimal)))
                    {
                        strVal = strVal.Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                        dtgCell.Value = strVal;
                    }

                    // Cancelling keeps the user in the cell until the value parses.
                    e.Cancel = !CheckValueType(item.DataType, strVal);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Blank text and unlisted types pass. The other listed types are parsed with the current
        /// culture, and a string passes only when CStringChecked.Check returns false. On failure
        /// the message goes to the current row's error text, or to a message box when there is no
        /// current row.
        /// </summary>
        private bool CheckValueType(Type t, string val)
        {
            if (val.Trim().Length <= 0)
            {
                return true;
            }

            short nsValue = 0;
            int nValue = 0;
            long lValue = 0;
            float fValue = 0;
            double dValue = 0;
            decimal decValue = 0;
            DateTime dtValue = DateTime.Today;
            bool bIsRight = false;
            string strException = "Введені помилкові дані !";

            if (t == typeof(string))
            {
                bIsRight = !CStringChecked.Check(val);
            }
            else if (t.Equals(typeof(short)))
            {
                bIsRight = System.Int16.TryParse(val, out nsValue);
            }
            else if (t.Equals(typeof(int)))
            {
                bIsRight = System.Int32.TryParse(val, out nValue);
            }
            else if (t.Equals(typeof(long)))
            {
                bIsRight = System.Int64.TryParse(val, out lValue);
            }
            else if (t.Equals(typeof(float)))
            {
                bIsRight = System.Single.TryParse(val, out fValue);
            }
            else if (t.Equals(typeof(double)))
            {
                bIsRight = System.Double.TryParse(val, out dValue);
            }
            else if (t.Equals(typeof(decimal)))
            {
                bIsRight = System.Decimal.TryParse(val, out decValue);
            }
            else if (t.Equals(typeof(DateTime)))
            {
                bIsRight = System.DateTime.TryParse(val, out dtValue);
            }
            else if (t.Equals(typeof(bool)))
            {
                bIsRight = Boolean_Parse(val);
            }
            else
            {
                return true;
            }

            if (!bIsRight)
            {
                if (dtgView.CurrentRow != null)
                {
                    dtgView.CurrentRow.ErrorText = (bIsRight ? string.Empty : strException);
                }
                else
                {
                    MessageBox.Show(this, strException);
                }
            }
            return bIsRight;
        }

        #region Button's Events

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            bool bIsErr = false;
            strFilter = GetFilterString(out bIsErr).Trim();
            if (bIsErr)
            {
                // The OK button's own DialogResult would close the form; None keeps it open so the
                // user can fix the marked row.
                this.DialogResult = DialogResult.None;
                return;
            }

            this.DialogResult = DialogResult.OK;
        }

        #endregion

        /// <summary>
        /// Having a handler attached stops the grid from showing its default error dialog, so grid
        /// data errors are dropped here.
        /// </summary>
        private void dtgView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }
    }
}
