/*
 * Restricts typing to a decimal number with at most LengthBeforeSeperator integer digits and
 * LengthAfterSeperator fraction digits, using ',' or '.' as the separator. OnKeyPress and
 * OnKeyDown drop a key by marking it handled. OnValidating rewrites the separator to the current
 * culture's one when focus leaves.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace UIConfig.Controls
{
    [Browsable(true)]
    public class TextBoxDoubleMask : TextBox
    {
        #region Properties

        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(5)]
        public int LengthBeforeSeperator
        {
            get { return nLenBefore; }
            set { nLenBefore = value; }
        }

        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(2)]
        public int LengthAfterSeperator
        {
            get { return nLenAfter; }
            set { nLenAfter = value; }
        }

        #endregion
        
        #region Defaults

        protected int nLenBefore = 5;
        protected int nLenAfter = 2;
        protected string strDoubleMasked = ",.0123456789";

        #endregion

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            string strValue = this.Text;
            int nSelStart = this.SelectionStart;
            int nCurLen = strValue.Length;
            // Index of the separator, with ',' taking precedence. The rules below test for a value
            // above zero, so they treat a separator in the first position as absent.
            int nDecPoint = ((strValue.IndexOf(',') >= 0) ? strValue.IndexOf(',') : strValue.IndexOf('.'));

            if (strDoubleMasked.IndexOf(e.KeyChar) < 0)
            {
                if (e.KeyChar != (char)Keys.Back)
                {
                    e.Handled = true;
                }
                else if (nDecPoint > 0 && nDecPoint + 1 == nSelStart && nLenBefore < strValue.Length - 1)
                {
                    // Backspace right after the separator is dropped when removing it would join
                    // more than LengthBeforeSeperator digits. With 5, "12345,67" and the caret at
                    // 6, 5 < 7 blocks it.
                    e.Handled = true;
                }
            }
            else
            {
                if (nDecPoint > 0 && ((e.KeyChar == ',') || e.KeyChar == '.'))
                {
                    e.Handled = true;
                }
                else if (nDecPoint > 0 && nCurLen - nDecPoint > nLenAfter && nSelStart > nDecPoint)
                {
                    // nCurLen - nDecPoint counts the separator too. With two decimals, "123,45"
                    // gives 3 > 2 and another fraction digit is dropped, while "123,4" still takes
                    // one. Typing over a selection is allowed.
                    if (this.SelectedText.Length <= 0)
                    {
                        e.Handled = true;
                    }
                }
                else if (nDecPoint > 0 && nCurLen - (nCurLen - nDecPoint) >= nLenBefore && nSelStart <= nDecPoint)
                {
                    // nCurLen - (nCurLen - nDecPoint) is just the count of integer digits before
                    // the separator.
                    if (this.SelectedText.Length <= 0)
                    {
                        e.Handled = true;
                    }
                }
                else if (nDecPoint < 0 && nCurLen >= nLenBefore && ((e.KeyChar != ',') && e.KeyChar != '.' && this.SelectedText.Length <= 0))
                {
                    // Without a separator a full integer part still accepts ',' or '.', so "12345"
                    // rejects '6' but takes ','.
                    e.Handled = true;
                }
            }

            base.OnKeyPress(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                string strValue = this.Text;
                int nDecPoint = ((strValue.IndexOf(',') >= 0) ? strValue.IndexOf(',') : strValue.IndexOf('.'));

                // Delete just before the separator follows the same length rule as Backspace just
                // after it.
                if (nDecPoint > 0 && this.SelectionStart == nDecPoint && nLenBefore < strValue.Length - 1)
                {
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            if (this.Text.Length <= 0)
            {
                // An empty box is stored as zero.
                this.Text = "0";
            }
            else
            {
                // Each separator is turned into the current culture's decimal separator, but only
                // when its first occurrence is past the start.
                if (this.Text.IndexOf(',') > 0)
                {
                    this.Text = this.Text.Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                if (this.Text.IndexOf('.') > 0)
                {
                    this.Text = this.Text.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
            }

            base.OnValidating(e);
        }
    }
}
