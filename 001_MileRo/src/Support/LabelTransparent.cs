using System.Windows.Forms;

namespace MileRo.Support 
{
    internal class LabelTransparent : Label
    {
        /// <summary>
        /// Skipping the base call paints no background rectangle, so whatever the parent drew shows
        /// behind the text.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // do not call base...
            // thereby, you avoid painting the background rectangle
        }
    }
}
