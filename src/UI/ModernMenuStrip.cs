/*
 * Holds the renderers ModernTheme installs on menu strips, status strips and toolstrips. Both
 * renderers derive from the professional renderer and share ModernColorTable, which returns one
 * flat colour for every gradient stop, so gradients become solid fills. The menu renderer fills
 * selected items with BackgroundHover and forces primary text colour. The toolstrip renderer
 * paints a button's background only when it is selected or checked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CdgCreator.UI
{
    /// <summary>
    /// Custom renderer for menu strips with modern flat dark theme
    /// </summary>
    public class ModernMenuStripRenderer : ToolStripProfessionalRenderer
    {
        public ModernMenuStripRenderer() : base(new ModernColorTable())
        {
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Unselected items use the base drawing, which takes its colours from
            // ModernColorTable.
            if (!e.Item.Selected)
            {
                base.OnRenderMenuItemBackground(e);
                return;
            }
            var rect = new Rectangle(Point.Empty, e.Item.Size);
            using (var brush = new SolidBrush(ModernTheme.BackgroundHover))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Replaces whatever colour the event carries, including the item's own ForeColor,
            // before the base class draws the text.
            e.TextColor = ModernTheme.TextPrimary;
            base.OnRenderItemText(e);
        }
    }

    /// <summary>
    /// Custom color table for professional renderer
    /// </summary>
    public class ModernColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Begin and end are equal, so the base renderer's gradient comes out as a single flat
        /// fill.
        /// </summary>
        public override Color MenuStripGradientBegin => ModernTheme.BackgroundMedium;
        public override Color MenuStripGradientEnd => ModernTheme.BackgroundMedium;
        public override Color MenuItemSelected => ModernTheme.BackgroundHover;
        public override Color MenuItemSelectedGradientBegin => ModernTheme.BackgroundHover;
        public override Color MenuItemSelectedGradientEnd => ModernTheme.BackgroundHover;
        public override Color MenuBorder => ModernTheme.BorderDark;
        public override Color MenuItemBorder => ModernTheme.BorderDark;
        public override Color ToolStripDropDownBackground => ModernTheme.BackgroundMedium;
        public override Color ImageMarginGradientBegin => ModernTheme.BackgroundMedium;
        public override Color ImageMarginGradientMiddle => ModernTheme.BackgroundMedium;
        public override Color ImageMarginGradientEnd => ModernTheme.BackgroundMedium;
        public override Color ToolStripBorder => ModernTheme.BorderDark;
        public override Color ToolStripGradientBegin => ModernTheme.BackgroundMedium;
        public override Color ToolStripGradientMiddle => ModernTheme.BackgroundMedium;
        public override Color ToolStripGradientEnd => ModernTheme.BackgroundMedium;
        /// <summary>
        /// Selected toolstrip buttons are outlined in BorderFocus by the base renderer's use of
        /// this table.
        /// </summary>
        public override Color ButtonSelectedBorder => ModernTheme.BorderFocus;
        public override Color ButtonSelectedGradientBegin => ModernTheme.BackgroundHover;
        public override Color ButtonSelectedGradientMiddle => ModernTheme.BackgroundHover;
        public override Color ButtonSelectedGradientEnd => ModernTheme.BackgroundHover;
    }

    /// <summary>
    /// Custom renderer for toolstrips with modern flat dark theme
    /// </summary>
    public class ModernToolStripRenderer : ToolStripProfessionalRenderer
    {
        public ModernToolStripRenderer() : base(new ModernColorTable())
        {
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            bool highlighted = e.Item.Selected || (e.Item is ToolStripButton button && button.Checked);
            // An unhighlighted button draws nothing and skips the base call, so the strip's
            // background shows through.
            if (!highlighted)
                return;
            var rect = new Rectangle(Point.Empty, e.Item.Size);
            // Selected buttons and checked ToolStripButtons get the same flat hover fill across
            // the item's whole area.
            using (var brush = new SolidBrush(ModernTheme.BackgroundHover))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
        }
    }
}
