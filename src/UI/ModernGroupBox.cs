/*
 * Replaces the standard GroupBox painting with the dark colours from ModernTheme. Each paint
 * clears the control to the dark background, then fills and outlines a panel inset from the edges
 * that starts 10 pixels down. The caption is then painted on a dark patch that covers part of the
 * panel's top border.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CdgCreator.UI
{
    /// <summary>
    /// GroupBox elegante dark styled.
    /// </summary>
    public class ModernGroupBox : GroupBox
    {
        public ModernGroupBox()
        {
            this.DoubleBuffered = true;
            this.ForeColor = ModernTheme.TextPrimary;
            this.BackColor = ModernTheme.BackgroundMedium;
            // The 28-pixel top padding keeps docked child controls below the caption band.
            this.Padding = new Padding(10, 28, 10, 10);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.Clear(ModernTheme.BackgroundDark);

            // The panel is inset 2 pixels at the sides and bottom and 10 at the top, so on a 200
            // by 100 control it is (2, 10, 196, 88).
            Rectangle rect = new Rectangle(
                this.ClientRectangle.X + 2,
                this.ClientRectangle.Y + 10,
                this.ClientRectangle.Width - 4,
                this.ClientRectangle.Height - 12
            );

            using (var bgBrush = new SolidBrush(ModernTheme.BackgroundMedium))
            using (var borderPen = new Pen(ModernTheme.BorderDark))
            {
                e.Graphics.FillRectangle(bgBrush, rect);
                e.Graphics.DrawRectangle(borderPen, rect);
            }

            if (!string.IsNullOrEmpty(this.Text))
            {
                Size textSize = TextRenderer.MeasureText(this.Text, ModernTheme.FontBold);
                // The caption starts 10 pixels right of the panel edge at the top of the client
                // area, and its dark fill hides the border segment behind the text.
                Rectangle textRect = new Rectangle(rect.X + 10, this.ClientRectangle.Y, textSize.Width, textSize.Height);

                using (var textBgBrush = new SolidBrush(ModernTheme.BackgroundDark))
                {
                    e.Graphics.FillRectangle(textBgBrush, textRect);
                }

                TextRenderer.DrawText(e.Graphics, this.Text, ModernTheme.FontBold, textRect, ModernTheme.TextPrimary, TextFormatFlags.VerticalCenter);
            }
        }
    }
}
