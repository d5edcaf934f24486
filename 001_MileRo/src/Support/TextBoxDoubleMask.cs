using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace MileRo.Support 
{
	/// <summary>
	/// Accepts digits and one comma or dot, and limits the integer and fraction digit counts to the
	/// two length properties.
	/// </summary>
	internal class TextBoxDoubleMask : TextBox
	{
		protected int nLenBefore = 5;
		protected int nLenAfter = 2;

		protected string strDoubleMasked = ",.0123456789";

        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(5)]
		public int LengthBeforeSeperator
		{
			get
			{
				return nLenBefore;
			}
			set
			{
				nLenBefore = value;
			}
		}

        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(2)]
        public int LengthAfterSeperator
		{
			get
			{
				return nLenAfter;
			}
			set
			{
				nLenAfter = value;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			string CurNumberStr = this.Text;
			int nCurCaretPos = this.SelectionStart;
			int nCurStrLen = CurNumberStr.Length;
			// A comma wins over a dot. The result is -1 when there is neither. The "> 0" checks
			// below ignore a separator at position 0.
			int nCurDotPos = CurNumberStr.IndexOf(',') >= 0 ? CurNumberStr.IndexOf(',') : CurNumberStr.IndexOf('.');
			if (strDoubleMasked.IndexOf(e.KeyChar) < 0)		// not digit, seperator or special key
			{
				// Char 8 is Backspace. Every other key outside the mask is swallowed.
				if (e.KeyChar != (char)Keys.Back)
					e.Handled = true;
				else for (;;)
				{
					// Blocks Backspace over the separator when joining both parts would overflow
					// the integer limit. For example, "12345,67" with the caret at 6 has 5 < 7, so
					// it is blocked.
					if (!(nCurDotPos > 0 && nCurDotPos + 1 == nCurCaretPos && nLenBefore < CurNumberStr.Length - 1))	// try to detect that the caret is placed before the decimal separator
						break;
					else
					{
						e.Handled = true;
						break;
					}
				}
			}
			else
			for (;;)
			{
				if (nCurDotPos > 0)								// decimal separator already seen
				{
					if (e.KeyChar == ',' || e.KeyChar == '.')
					{
						e.Handled = true;						// only one seperator is allowed
						break;									// default handler
					}
				}
				// The length difference includes the separator. "12,34" gives 5 - 2 = 3 > 2, so
				// the fraction is full.
				if (nCurDotPos > 0 && nCurStrLen - nCurDotPos > nLenAfter && nCurCaretPos > nCurDotPos)	// double part exceed N digits, handle it
				{
					// With a selection, the typed key replaces the selection and is allowed.
					if (this.SelectedText.Length <= 0)
						e.Handled = true;			// substituting selection operations are handled by default processing
				}
				else if (nCurDotPos > 0 && nCurStrLen - (nCurStrLen - nCurDotPos) >= nLenBefore && nCurCaretPos <= nCurDotPos)		// int part exceed N digits
				{
					if (this.SelectedText.Length <= 0)
						e.Handled = true;			// substituting selection operations are handled by default processing
				}
				else if (nCurDotPos < 0 && nCurStrLen >= nLenBefore && e.KeyChar != ',' && e.KeyChar != '.' && this.SelectedText.Length <= 0)
					e.Handled = true;
				else if (nCurDotPos < 0 && (e.KeyChar == ',' || e.KeyChar == '.') && nCurStrLen - nCurCaretPos - this.SelectionLength > nLenAfter)
					e.Handled = true;			// after the separator would stand more than N digits
				break;				// default handler
			}
			base.OnKeyPress (e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				string CurNumberStr = this.Text;
				int nCurDotPos = CurNumberStr.IndexOf(',') >= 0 ? CurNumberStr.IndexOf(',') : CurNumberStr.IndexOf('.');
				for (;;)
				{
					// The same rule as Backspace applies to Delete when the caret sits just before
					// the separator.
					if (!(nCurDotPos > 0 && this.SelectionStart == nCurDotPos && nLenBefore < CurNumberStr.Length - 1))	// try to detect that the caret is placed before the decimal separator
						break;
					else
					{
						e.Handled = true;
						break;
					}
				}
			}
			base.OnKeyDown(e);
		}

		protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
		{
			// Empty input becomes "0".
			if (this.Text.Length <= 0) this.Text = "0";
			else
			{
				if (this.Text.IndexOf(',') > 0) this.Text = this.Text.Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				if (this.Text.IndexOf('.') > 0) this.Text = this.Text.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
			}
			base.OnValidating(e);
		}
	}
}
