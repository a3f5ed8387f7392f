using System.Windows.Forms;

namespace EP411_Updater
{
    /// <summary>
    /// A label that shows a file path, shortened with a path ellipsis where it does not fit.
    /// </summary>
    public class PathLabel : Label
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter);
        }
    }
}
