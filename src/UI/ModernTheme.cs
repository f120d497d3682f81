/*
 * Holds the shared dark palette, size constants and fonts, and restyles standard WinForms controls
 * to match. ApplyToForm sets the form's own colours and font, then ApplyToControls walks the
 * control tree depth-first, styling each control before its children. ApplyToControl picks the
 * styling by control type. It hands menu, status and tool strips to helpers that install the
 * renderers from ModernMenuStrip.cs, and grids to ApplyToDataGridView. ModernButton instances are
 * left untouched because they paint themselves from these same constants. CreateRoundedRectangle
 * is a standalone GDI+ helper.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CdgCreator.UI
{
    /// <summary>
    /// Modern dark theme color palette and styling constants
    /// </summary>
    public static class ModernTheme
    {
        // Background colors
        public static readonly Color BackgroundDark = ColorTranslator.FromHtml("#1E1E1E");
        /// <summary>
        /// Background levels: BackgroundDark for forms and panels, Medium for strips, grid headers
        /// and alternating rows, Light for inputs, Hover for highlighted items.
        /// </summary>
        public static readonly Color BackgroundMedium = ColorTranslator.FromHtml("#2D2D30");
        public static readonly Color BackgroundLight = ColorTranslator.FromHtml("#3E3E42");
        public static readonly Color BackgroundHover = ColorTranslator.FromHtml("#4E4E52");

        // Text colors
        public static readonly Color TextPrimary = ColorTranslator.FromHtml("#E8E8E8");
        /// <summary>
        /// Status strip items use TextSecondary, as do DataGridView row header text.
        /// </summary>
        public static readonly Color TextSecondary = ColorTranslator.FromHtml("#B0B0B0");
        /// <summary>
        /// ModernButton draws its text in this colour when disabled.
        /// </summary>
        public static readonly Color TextDisabled = ColorTranslator.FromHtml("#6E6E6E");

        // Accent colors
        public static readonly Color AccentBlue = ColorTranslator.FromHtml("#0E639C");
        /// <summary>
        /// Each accent has base, hover and pressed variants. ModernButton reads only the base and
        /// hover pair; it computes its pressed shade by darkening the base colour.
        /// </summary>
        public static readonly Color AccentBlueHover = ColorTranslator.FromHtml("#1177BB");
        public static readonly Color AccentBluePressed = ColorTranslator.FromHtml("#0D5689");
        public static readonly Color AccentGreen = ColorTranslator.FromHtml("#107C10");
        public static readonly Color AccentGreenHover = ColorTranslator.FromHtml("#14A014");
        public static readonly Color AccentGreenPressed = ColorTranslator.FromHtml("#0B5A0B");
        public static readonly Color AccentRed = ColorTranslator.FromHtml("#C42B1C");
        public static readonly Color AccentRedHover = ColorTranslator.FromHtml("#E03C2E");
        public static readonly Color AccentRedPressed = ColorTranslator.FromHtml("#A32116");
        public static readonly Color AccentOrange = ColorTranslator.FromHtml("#F7630C");
        public static readonly Color AccentOrangeHover = ColorTranslator.FromHtml("#FF8C3A");
        public static readonly Color AccentOrangePressed = ColorTranslator.FromHtml("#C6510A");

        // Border colors
        public static readonly Color BorderDark = ColorTranslator.FromHtml("#454545");
        public static readonly Color BorderLight = ColorTranslator.FromHtml("#5E5E5E");
        /// <summary>
        /// BorderFocus has the same value as AccentBlue. It colours ModernButton's dotted focus box
        /// and the selected-button border in ModernColorTable.
        /// </summary>
        public static readonly Color BorderFocus = ColorTranslator.FromHtml("#0E639C");

        // Selection and focus
        public static readonly Color SelectionBackground = ColorTranslator.FromHtml("#264F78");
        /// <summary>
        /// GridLineColor has the same value as BackgroundLight.
        /// </summary>
        public static readonly Color GridLineColor = ColorTranslator.FromHtml("#3E3E42");
        // Style constants
        public static readonly int BorderRadius = 0;
        /// <summary>
        /// Both radii are zero, and CreateRoundedRectangle returns a plain rectangle for any radius
        /// of zero or less.
        /// </summary>
        public static readonly int BorderRadiusLarge = 0;
        /// <summary>
        /// ModernButton applies ButtonHeight as its initial Height in its constructor.
        /// </summary>
        public static readonly int ButtonHeight = 32;
        public static readonly int ButtonHeightSmall = 28;
        /// <summary>
        /// Padding here is an int and shadows nothing in this static class; controls still use the
        /// WinForms Padding type.
        /// </summary>
        public static readonly int Padding = 8;
        public static readonly int PaddingLarge = 12;
        public static readonly int Spacing = 4;

        // Fonts
        public static readonly Font FontRegular = new Font("Segoe UI", 9F, FontStyle.Regular);
        /// <summary>
        /// Each Font is a single static instance that every styled control shares, so disposing one
        /// through any control would affect them all.
        /// </summary>
        public static readonly Font FontBold = new Font("Segoe UI", 9F, FontStyle.Bold);
        public static readonly Font FontLarge = new Font("Segoe UI", 11F, FontStyle.Regular);
        public static readonly Font FontSmall = new Font("Segoe UI", 8.25F, FontStyle.Regular);
        public static readonly Font FontTitle = new Font("Segoe UI", 12F, FontStyle.Bold);

        /// <summary>
        /// Applies the modern theme to a form and its controls
        /// </summary>
        public static void ApplyToForm(Form form)
        {
            // The form itself is set here; ApplyToControl's Form case covers forms nested inside
            // the tree.
            form.BackColor = BackgroundDark;
            form.ForeColor = TextPrimary;
            form.Font = FontRegular;
            
            ApplyToControls(form.Controls);
        }

        /// <summary>
        /// Recursively applies theme to controls
        /// </summary>
        public static void ApplyToControls(Control.ControlCollection controls)
        {
            // Depth-first order: a container is styled before its children, so children's settings
            // are applied last.
            foreach (Control control in controls)
            {
                ApplyToControl(control);
                
                // Controls without children end the recursion here.
                if (control.HasChildren)
                {
                    ApplyToControls(control.Controls);
                }
            }
        }

        /// <summary>
        /// Applies theme to a specific control
        /// </summary>
        public static void ApplyToControl(Control control)
        {
            // ModernButton returns before even the font is set, so it keeps the font and colours
            // its constructor chose.
            if (control is ModernButton) return;
            // Every other control gets FontRegular before the switch; GroupBox and DataGridView
            // headers then override it with FontBold.
            control.Font = FontRegular;

            // The first matching case wins, so order matters. MenuStrip and StatusStrip derive
            // from ToolStrip and must come before the ToolStrip case, or they would get the
            // toolstrip renderer. Types matching no case keep their colours and get only the font.
            switch (control)
            {
                case Form _:
                    control.BackColor = BackgroundDark;
                    control.ForeColor = TextPrimary;
                    break;

                case MenuStrip menuStrip:
                    ApplyToMenuStrip(menuStrip);
                    break;

                case StatusStrip statusStrip:
                    ApplyToStatusStrip(statusStrip);
                    break;

                case ToolStrip toolStrip:
                    ApplyToToolStrip(toolStrip);
                    break;

                case GroupBox groupBox:
                    groupBox.BackColor = BackgroundDark;
                    groupBox.ForeColor = TextPrimary;
                    groupBox.Font = FontBold;
                    break;

                // Types derived from Panel, such as FlowLayoutPanel and TableLayoutPanel, also
                // match here.
                case Panel _:
                case SplitContainer _:
                    control.BackColor = BackgroundDark;
                    control.ForeColor = TextPrimary;
                    break;

                // Transparent labels show whatever colour their container has been given.
                case Label _:
                    control.BackColor = Color.Transparent;
                    control.ForeColor = TextPrimary;
                    break;

                // Only Button and its subclasses match; CheckBox and RadioButton derive from
                // ButtonBase, so they fall through with just the font.
                case Button button when !(control is ModernButton):
                    button.BackColor = BackgroundLight;
                    button.ForeColor = TextPrimary;
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderColor = BorderDark;
                    button.FlatAppearance.BorderSize = 1;
                    break;

                // Only TextBox and its subclasses match; RichTextBox and MaskedTextBox derive from
                // TextBoxBase and keep their own colours.
                case TextBox textBox:
                    textBox.BackColor = BackgroundLight;
                    textBox.ForeColor = TextPrimary;
                    textBox.BorderStyle = BorderStyle.FixedSingle;
                    break;

                case DataGridView dataGridView:
                    ApplyToDataGridView(dataGridView);
                    break;

                case TrackBar trackBar:
                    trackBar.BackColor = BackgroundMedium;
                    break;

                case ListBox listBox:
                    listBox.BackColor = BackgroundLight;
                    listBox.ForeColor = TextPrimary;
                    listBox.BorderStyle = BorderStyle.FixedSingle;
                    break;

                case ComboBox comboBox:
                    comboBox.BackColor = BackgroundLight;
                    comboBox.ForeColor = TextPrimary;
                    // Flat style lets the dark BackColor show on the combo box.
                    comboBox.FlatStyle = FlatStyle.Flat;
                    break;
            }
        }

        /// <summary>
        /// Styles a MenuStrip with modern dark theme
        /// </summary>
        public static void ApplyToMenuStrip(MenuStrip menuStrip)
        {
            menuStrip.BackColor = BackgroundMedium;
            menuStrip.ForeColor = TextPrimary;
            // A new renderer instance is created for each strip; it supplies the flat colour table
            // and the selected-item fill.
            menuStrip.Renderer = new ModernMenuStripRenderer();
            
            // Top-level menu items are styled here, and ApplyToToolStripItem descends into their
            // dropdowns.
            foreach (ToolStripItem item in menuStrip.Items)
            {
                ApplyToToolStripItem(item);
            }
        }

        /// <summary>
        /// Styles a ToolStrip with modern dark theme
        /// </summary>
        public static void ApplyToToolStrip(ToolStrip toolStrip)
        {
            toolStrip.BackColor = BackgroundMedium;
            toolStrip.ForeColor = TextPrimary;
            // Unlike menus, only the toolstrip's top-level items are recoloured; items inside
            // their dropdowns are not visited.
            toolStrip.Renderer = new ModernToolStripRenderer();
            
            foreach (ToolStripItem item in toolStrip.Items)
            {
                item.BackColor = BackgroundMedium;
                item.ForeColor = TextPrimary;
            }
        }

        /// <summary>
        /// Styles a StatusStrip with modern dark theme
        /// </summary>
        public static void ApplyToStatusStrip(StatusStrip statusStrip)
        {
            statusStrip.BackColor = BackgroundMedium;
            statusStrip.ForeColor = TextPrimary;
            // Status strips share the toolstrip renderer, so status buttons get the same hover and
            // checked fill.
            statusStrip.Renderer = new ModernToolStripRenderer();
            
            foreach (ToolStripItem item in statusStrip.Items)
            {
                item.BackColor = BackgroundMedium;
                item.ForeColor = TextSecondary;
            }
        }

        private static void ApplyToToolStripItem(ToolStripItem item)
        {
            item.BackColor = BackgroundMedium;
            item.ForeColor = TextPrimary;
            
            // Recursion follows only ToolStripMenuItem dropdowns, styling any depth of submenus in
            // the same colours.
            if (item is ToolStripMenuItem menuItem)
            {
                foreach (ToolStripItem subItem in menuItem.DropDownItems)
                {
                    ApplyToToolStripItem(subItem);
                }
            }
        }

        /// <summary>
        /// Styles a DataGridView with modern dark theme
        /// </summary>
        public static void ApplyToDataGridView(DataGridView dgv)
        {
            dgv.BackgroundColor = BackgroundDark;
            dgv.GridColor = GridLineColor;
            dgv.BorderStyle = BorderStyle.None;
            dgv.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            // Header visual styles must be off, or the header cell styles set below are ignored
            // under Windows visual styles.
            dgv.EnableHeadersVisualStyles = false;
            
            // Default cell style
            dgv.DefaultCellStyle.BackColor = BackgroundLight;
            dgv.DefaultCellStyle.ForeColor = TextPrimary;
            dgv.DefaultCellStyle.SelectionBackColor = SelectionBackground;
            dgv.DefaultCellStyle.SelectionForeColor = TextPrimary;
            dgv.DefaultCellStyle.Font = FontRegular;
            dgv.DefaultCellStyle.Padding = new Padding(4);
            
            // Alternating rows
            dgv.AlternatingRowsDefaultCellStyle.BackColor = BackgroundMedium;
            
            // Column headers
            dgv.ColumnHeadersDefaultCellStyle.BackColor = BackgroundMedium;
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = TextPrimary;
            // Header selection colours equal the normal ones, so selecting cells does not change
            // how the headers look.
            dgv.ColumnHeadersDefaultCellStyle.SelectionBackColor = BackgroundMedium;
            dgv.ColumnHeadersDefaultCellStyle.SelectionForeColor = TextPrimary;
            dgv.ColumnHeadersDefaultCellStyle.Font = FontBold;
            dgv.ColumnHeadersDefaultCellStyle.Padding = new Padding(8, 4, 8, 4);
            dgv.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            
            // Row headers
            dgv.RowHeadersDefaultCellStyle.BackColor = BackgroundMedium;
            dgv.RowHeadersDefaultCellStyle.ForeColor = TextSecondary;
            dgv.RowHeadersDefaultCellStyle.SelectionBackColor = BackgroundMedium;
            dgv.RowHeadersDefaultCellStyle.SelectionForeColor = TextPrimary;
        }

        /// <summary>
        /// Creates a rounded rectangle path for GDI+ drawing
        /// </summary>
        public static System.Drawing.Drawing2D.GraphicsPath CreateRoundedRectangle(Rectangle bounds, int radius)
        {
            // The caller owns the returned GraphicsPath and must dispose it.
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            
            if (radius <= 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // For bounds (0,0,100,40) and radius 8, diameter is 16. Arcs are added at top-left
            // (0,0), top-right (84,0), bottom-right (84,24) and bottom-left (0,24). AddArc joins
            // consecutive arcs with straight edges, and CloseFigure draws the left edge.
            int diameter = radius * 2;
            var arc = new Rectangle(bounds.Location, new Size(diameter, diameter));
            
            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);
            
            path.CloseFigure();
            return path;
        }
    }
}
