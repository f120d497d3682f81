/*
 * Shows a modal editor for CDG rendering settings that works on the copy returned by
 * CdgSettings.Clone rather than on the object passed in. The constructor builds four tab pages of
 * controls and then LoadSettings copies the working object's values into them; that order is
 * required because LoadSettings writes into controls the build step creates. Palette colours go
 * into the working object as soon as a swatch is edited, while every other value is copied back
 * only in BtnOk_Click. Reset swaps in a default CdgSettings and reloads the controls, and Result
 * exposes whichever object the dialog holds at that moment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CdgCreator.Models;
using CdgCreator.Localization;

namespace CdgCreator.Dialogs
{
    public class SettingsDialog : Form
    {
        /// <summary>
        /// Working object edited by the dialog; BtnReset_Click replaces the whole reference, so a
        /// reference taken before a reset will not see later edits.
        /// </summary>
        private CdgSettings settings;
        
        // Tabs
        private TabControl tabControl;
        /// <summary>
        /// InitializeComponent adds these pages to tabControl in the order Colors, Font, Layout,
        /// Effects.
        /// </summary>
        private TabPage tabColors;
        private TabPage tabFont;
        private TabPage tabLayout;
        private TabPage tabEffects;
        
        // Colors tab
        private Panel[] colorPanels;
        private Button[] colorButtons;
        /// <summary>
        /// Each of these combos lists "0" to "15", so its SelectedIndex is used directly as a
        /// palette index in both LoadSettings and BtnOk_Click.
        /// </summary>
        private ComboBox cmbBackground, cmbBorder, cmbText, cmbHighlight, cmbOutline;
        
        // Font tab
        private ComboBox cmbFontFamily;
        private NumericUpDown numFontSize;
        private CheckBox chkBold, chkOutline;
        /// <summary>
        /// Enabled only while chkOutline is checked, kept in step by a CheckedChanged handler and
        /// by LoadSettings.
        /// </summary>
        private NumericUpDown numOutlineWidth;
        
        // Layout tab
        private NumericUpDown numLineSpacing, numMarginLeft, numMarginRight;
        private NumericUpDown numMarginTop, numMarginBottom, numWordWrap;
        private ComboBox cmbAlignment;
        
        // Effects tab
        private CheckBox chkSweepHighlight;
        /// <summary>
        /// numSweepSpeed is enabled only while chkSweepHighlight is checked.
        /// </summary>
        private NumericUpDown numSweepSpeed, numPreDisplay;
        private CheckBox chkCountdown;
        /// <summary>
        /// Enabled only while chkCountdown is checked.
        /// </summary>
        private NumericUpDown numCountdownSeconds;
        
        private Button btnOk, btnCancel, btnReset;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Returns the current working object, not a snapshot: after Reset it is the new default
        /// instance, and it carries any palette edits however the dialog was closed.
        /// </summary>
        public CdgSettings Result => settings;

        public SettingsDialog(CdgSettings currentSettings)
        {
            // Edits, including the immediate palette edits, land in this copy; currentSettings
            // must be non-null, or the Clone call throws NullReferenceException.
            settings = currentSettings.Clone();
            InitializeComponent();
            // Must come after InitializeComponent, because LoadSettings writes into the controls
            // that it creates.
            LoadSettings();
        }

        /// <summary>
        /// Lays out a fixed-size 520x520 dialog with the tab control filling the top and the three
        /// buttons in a row at y 435 below it; OK and Cancel close the form through their
        /// DialogResult values, and Enter and Esc trigger them through AcceptButton and
        /// CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = LocalizationManager.Get("CDGSettingsTitle");
            this.Size = new Size(520, 520);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            
            tabControl = new TabControl { Location = new Point(12, 12), Size = new Size(480, 410) };
            
            CreateColorTab();
            CreateFontTab();
            CreateLayoutTab();
            CreateEffectsTab();
            
            tabControl.TabPages.Add(tabColors);
            tabControl.TabPages.Add(tabFont);
            tabControl.TabPages.Add(tabLayout);
            tabControl.TabPages.Add(tabEffects);
            
            btnOk = new Button { Text = LocalizationManager.Get("OK"), Location = new Point(320, 435), Size = new Size(80, 30), DialogResult = DialogResult.OK };
            btnOk.Click += BtnOk_Click;
            
            btnCancel = new Button { Text = LocalizationManager.Get("Cancel"), Location = new Point(410, 435), Size = new Size(80, 30), DialogResult = DialogResult.Cancel };
            
            btnReset = new Button { Text = LocalizationManager.Get("Reset"), Location = new Point(12, 435), Size = new Size(80, 30) };
            btnReset.Click += BtnReset_Click;
            
            this.Controls.Add(tabControl);
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnReset);
            
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Builds a 16-swatch palette grid plus five combos that pick which palette entry serves
        /// each colour role.
        /// </summary>
        private void CreateColorTab()
        {
            tabColors = new TabPage(LocalizationManager.Get("TabColors"));
            
            lblPalette = new Label { 
                Text = LocalizationManager.Get("Palette16Colors"), 
                Location = new Point(10, 15), 
                AutoSize = true 
            };
            tabColors.Controls.Add(lblPalette);
            
            // Color palette grid
            colorPanels = new Panel[16];
            colorButtons = new Button[16];
            
            // Two rows of eight swatches, 55 px apart across and 35 px apart down: for i = 10, row
            // = 1 and col = 2, so the swatch sits at (120, 75) and its number label at (147, 80),
            // just to its right.
            for (int i = 0; i < 16; i++)
            {
                int row = i / 8;
                int col = i % 8;
                
                // Tag holds the palette index so the single shared click handler knows which entry
                // to update.
                colorPanels[i] = new Panel
                {
                    Location = new Point(10 + col * 55, 40 + row * 35),
                    Size = new Size(25, 25),
                    BorderStyle = BorderStyle.FixedSingle,
                    Tag = i
                };
                colorPanels[i].Click += ColorPanel_Click;
                
                Label lbl = new Label
                {
                    Text = i.ToString(),
                    Location = new Point(37 + col * 55, 45 + row * 35),
                    AutoSize = true,
                    Font = new Font("Arial", 8)
                };
                
                tabColors.Controls.Add(colorPanels[i]);
                tabColors.Controls.Add(lbl);
            }
            
            // The role rows start below the swatch grid, whose second row ends at y 100, and step
            // down 30 px each; every combo is raised 3 px so its text lines up with its label.
            int y = 120;
            
            lblBackground = new Label { Text = LocalizationManager.Get("Background"), Location = new Point(10, y), AutoSize = true };
            tabColors.Controls.Add(lblBackground);
            cmbBackground = CreateColorCombo(new Point(120, y - 3));
            tabColors.Controls.Add(cmbBackground);
            
            lblBorder = new Label { Text = LocalizationManager.Get("Border"), Location = new Point(10, y + 30), AutoSize = true };
            tabColors.Controls.Add(lblBorder);
            cmbBorder = CreateColorCombo(new Point(120, y + 27));
            tabColors.Controls.Add(cmbBorder);
            
            lblText = new Label { Text = LocalizationManager.Get("Text"), Location = new Point(10, y + 60), AutoSize = true };
            tabColors.Controls.Add(lblText);
            cmbText = CreateColorCombo(new Point(120, y + 57));
            tabColors.Controls.Add(cmbText);
            
            lblHighlighted = new Label { Text = LocalizationManager.Get("Highlighted"), Location = new Point(10, y + 90), AutoSize = true };
            tabColors.Controls.Add(lblHighlighted);
            cmbHighlight = CreateColorCombo(new Point(120, y + 87));
            tabColors.Controls.Add(cmbHighlight);
            
            lblOutline = new Label { Text = LocalizationManager.Get("Outline"), Location = new Point(10, y + 120), AutoSize = true };
            tabColors.Controls.Add(lblOutline);
            cmbOutline = CreateColorCombo(new Point(120, y + 117));
            tabColors.Controls.Add(cmbOutline);
        }

        /// <summary>
        /// DropDownList stops free typing, so SelectedIndex can only be -1 or 0 to 15 and the item
        /// text never has to be parsed.
        /// </summary>
        private ComboBox CreateColorCombo(Point location)
        {
            ComboBox cmb = new ComboBox
            {
                Location = location,
                Width = 80,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            for (int i = 0; i < 16; i++)
                cmb.Items.Add(i.ToString());
            return cmb;
        }

        /// <summary>
        /// Opens the system colour picker seeded with the swatch's current colour. On OK both the
        /// swatch and settings.Palette[index] change at once; on cancel nothing changes. The
        /// unboxing cast relies on the int Tag set in CreateColorTab.
        /// </summary>
        private void ColorPanel_Click(object sender, EventArgs e)
        {
            Panel p = (Panel)sender;
            int index = (int)p.Tag;
            
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = p.BackColor;
                dlg.FullOpen = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    p.BackColor = dlg.Color;
                    settings.Palette[index] = dlg.Color;
                }
            }
        }

        /// <summary>
        /// Builds the font controls; family names come from a fixed list, so LoadSettings selects
        /// the first entry when a stored family is not in it.
        /// </summary>
        private void CreateFontTab()
        {
            tabFont = new TabPage(LocalizationManager.Get("TabFont"));
            
            lblFontFamily = new Label { Text = LocalizationManager.Get("FontFamily"), Location = new Point(10, 20), AutoSize = true };
            tabFont.Controls.Add(lblFontFamily);
            cmbFontFamily = new ComboBox { Location = new Point(120, 17), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            string[] fonts = { "Arial", "Verdana", "Tahoma", "Consolas", "Courier New", "Times New Roman", "Georgia", "Impact" };
            foreach (var f in fonts)
                cmbFontFamily.Items.Add(f);
            tabFont.Controls.Add(cmbFontFamily);
            
            lblFontSize = new Label { Text = LocalizationManager.Get("FontSize"), Location = new Point(10, 55), AutoSize = true };
            tabFont.Controls.Add(lblFontSize);
            // LoadSettings assigns settings.FontSize straight to Value, and NumericUpDown throws
            // ArgumentOutOfRangeException for values outside 6 to 24, so stored settings must stay
            // within these bounds; the same holds for every spinner in the dialog.
            numFontSize = new NumericUpDown { Location = new Point(120, 52), Width = 60, Minimum = 6, Maximum = 24, Value = 12 };
            tabFont.Controls.Add(numFontSize);
            
            chkBold = new CheckBox { Text = LocalizationManager.Get("Bold"), Location = new Point(10, 90), AutoSize = true };
            tabFont.Controls.Add(chkBold);
            
            chkOutline = new CheckBox { Text = LocalizationManager.Get("OutlineCheck"), Location = new Point(10, 120), AutoSize = true };
            // The lambda reads the numOutlineWidth field when it fires, not when it is attached,
            // so it can be wired up before that control is created a few lines below.
            chkOutline.CheckedChanged += (s, e) => numOutlineWidth.Enabled = chkOutline.Checked;
            tabFont.Controls.Add(chkOutline);
            
            lblOutlineWidth = new Label { Text = LocalizationManager.Get("OutlineWidth"), Location = new Point(30, 150), AutoSize = true };
            tabFont.Controls.Add(lblOutlineWidth);
            numOutlineWidth = new NumericUpDown { Location = new Point(150, 147), Width = 50, Minimum = 1, Maximum = 3, Value = 1 };
            tabFont.Controls.Add(numOutlineWidth);
        }

        /// <summary>
        /// Builds the layout controls: spacing, alignment, two numeric limits and a group of four
        /// margin spinners.
        /// </summary>
        private void CreateLayoutTab()
        {
            tabLayout = new TabPage(LocalizationManager.Get("TabLayout"));
            
            lblLineSpacing = new Label { Text = LocalizationManager.Get("LineSpacing"), Location = new Point(10, 20), AutoSize = true };
            tabLayout.Controls.Add(lblLineSpacing);
            numLineSpacing = new NumericUpDown { Location = new Point(180, 17), Width = 50, Minimum = 0, Maximum = 20, Value = 4 };
            tabLayout.Controls.Add(numLineSpacing);
            
            lblAlignment = new Label { Text = LocalizationManager.Get("Alignment"), Location = new Point(10, 55), AutoSize = true };
            tabLayout.Controls.Add(lblAlignment);
            cmbAlignment = new ComboBox { Location = new Point(180, 52), Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            // Item order must match the numeric values of TextAlignment, because LoadSettings and
            // BtnOk_Click cast between the enum and SelectedIndex; with three items only values 0
            // to 2 can be shown.
            cmbAlignment.Items.AddRange(new object[] { LocalizationManager.Get("AlignLeft"), LocalizationManager.Get("AlignCenter"), LocalizationManager.Get("AlignRight") });
            tabLayout.Controls.Add(cmbAlignment);
            
            lblWordWrap = new Label { Text = LocalizationManager.Get("WordWrapLimit"), Location = new Point(10, 90), AutoSize = true };
            tabLayout.Controls.Add(lblWordWrap);
            numWordWrap = new NumericUpDown { Location = new Point(250, 87), Width = 50, Minimum = 0, Maximum = 9, Value = 4 };
            tabLayout.Controls.Add(numWordWrap);
            
            // Add MaxCharactersPerLine control
            Label lblMaxChars = new Label { 
                Text = LocalizationManager.Get("MaxCharactersPerLine"), 
                Location = new Point(10, 115), 
                AutoSize = true 
            };
            tabLayout.Controls.Add(lblMaxChars);
            // A local rather than a field: LoadSettings and BtnOk_Click look it up by this Name
            // with a non-recursive Controls.Find on tabLayout, so it must stay a direct child of
            // that page and keep this Name.
            NumericUpDown numMaxChars = new NumericUpDown { 
                Location = new Point(250, 112), 
                Width = 50, 
                Minimum = 0, 
                Maximum = 100, 
                Value = 21,
                Name = "numMaxChars"
            };
            tabLayout.Controls.Add(numMaxChars);
            
            // The margin spinners are children of grpMargins, not of the page; left and right
            // allow 0 to 50, top and bottom 0 to 100.
            grpMargins = new GroupBox { Text = LocalizationManager.Get("MarginsPixels"), Location = new Point(10, 150), Size = new Size(430, 90) };
            
            lblMarginLeft = new Label { Text = LocalizationManager.Get("MarginLeft"), Location = new Point(15, 25), AutoSize = true };
            grpMargins.Controls.Add(lblMarginLeft);
            numMarginLeft = new NumericUpDown { Location = new Point(100, 22), Width = 50, Minimum = 0, Maximum = 50 };
            grpMargins.Controls.Add(numMarginLeft);
            
            lblMarginRight = new Label { Text = LocalizationManager.Get("MarginRight"), Location = new Point(170, 25), AutoSize = true };
            grpMargins.Controls.Add(lblMarginRight);
            numMarginRight = new NumericUpDown { Location = new Point(250, 22), Width = 50, Minimum = 0, Maximum = 50 };
            grpMargins.Controls.Add(numMarginRight);
            
            lblMarginTop = new Label { Text = LocalizationManager.Get("MarginTop"), Location = new Point(15, 55), AutoSize = true };
            grpMargins.Controls.Add(lblMarginTop);
            numMarginTop = new NumericUpDown { Location = new Point(100, 52), Width = 50, Minimum = 0, Maximum = 100 };
            grpMargins.Controls.Add(numMarginTop);
            
            lblMarginBottom = new Label { Text = LocalizationManager.Get("MarginBottom"), Location = new Point(170, 55), AutoSize = true };
            grpMargins.Controls.Add(lblMarginBottom);
            numMarginBottom = new NumericUpDown { Location = new Point(250, 52), Width = 50, Minimum = 0, Maximum = 100 };
            grpMargins.Controls.Add(numMarginBottom);
            
            tabLayout.Controls.Add(grpMargins);
        }

        /// <summary>
        /// Builds the timing and effect controls, including a countdown group whose seconds spinner
        /// follows its checkbox.
        /// </summary>
        private void CreateEffectsTab()
        {
            tabEffects = new TabPage(LocalizationManager.Get("TabEffects"));
            
            chkSweepHighlight = new CheckBox { Text = LocalizationManager.Get("SweepHighlight"), Location = new Point(10, 20), AutoSize = true };
            // As with the outline width, the field is read only when the event fires, so it can be
            // hooked up before numSweepSpeed exists.
            chkSweepHighlight.CheckedChanged += (s, e) => numSweepSpeed.Enabled = chkSweepHighlight.Checked;
            tabEffects.Controls.Add(chkSweepHighlight);
            
            lblSweepSpeed = new Label { Text = LocalizationManager.Get("SweepSpeed"), Location = new Point(30, 50), AutoSize = true };
            tabEffects.Controls.Add(lblSweepSpeed);
            numSweepSpeed = new NumericUpDown { Location = new Point(220, 47), Width = 60, Minimum = 10, Maximum = 1000, Value = 150 };
            tabEffects.Controls.Add(numSweepSpeed);
            
            lblPreDisplay = new Label { Text = LocalizationManager.Get("PreDisplayMs"), Location = new Point(10, 85), AutoSize = true };
            tabEffects.Controls.Add(lblPreDisplay);
            // Increment only sets the arrow-key and button step, so a value typed by hand need not
            // be a multiple of 100.
            numPreDisplay = new NumericUpDown { Location = new Point(220, 82), Width = 70, Minimum = 0, Maximum = 3000, Increment = 100, Value = 1500 };
            tabEffects.Controls.Add(numPreDisplay);
            
            Label lblHighlightAdvance = new Label { 
                Text = LocalizationManager.Get("HighlightAdvanceMs"), 
                Location = new Point(10, 120), 
                AutoSize = true 
            };
            tabEffects.Controls.Add(lblHighlightAdvance);
            // Found later by Name through a non-recursive Find on tabEffects, so it must stay
            // directly on the page and not move into grpCountdown.
            NumericUpDown numHighlightAdvance = new NumericUpDown { 
                Location = new Point(220, 117), 
                Width = 70, 
                Minimum = 0, 
                Maximum = 2000, 
                Increment = 100, 
                Value = 700,
                Name = "numHighlightAdvance"
            };
            tabEffects.Controls.Add(numHighlightAdvance);
            
            grpCountdown = new GroupBox { Text = LocalizationManager.Get("InitialCountdown"), Location = new Point(10, 155), Size = new Size(430, 70) };
            
            chkCountdown = new CheckBox { Text = LocalizationManager.Get("ShowCountdown"), Location = new Point(15, 25), AutoSize = true };
            // Same deferred field lookup as the other checkbox handlers; numCountdownSeconds is
            // created below.
            chkCountdown.CheckedChanged += (s, e) => numCountdownSeconds.Enabled = chkCountdown.Checked;
            grpCountdown.Controls.Add(chkCountdown);
            
            lblSeconds = new Label { Text = LocalizationManager.Get("Seconds"), Location = new Point(180, 26), AutoSize = true };
            grpCountdown.Controls.Add(lblSeconds);
            numCountdownSeconds = new NumericUpDown { Location = new Point(250, 23), Width = 50, Minimum = 1, Maximum = 10, Value = 3 };
            grpCountdown.Controls.Add(numCountdownSeconds);
            
            tabEffects.Controls.Add(grpCountdown);
        }

        /// <summary>
        /// Copies the working object into every control, both at construction and after Reset.
        /// Setting Checked raises no CheckedChanged when the value does not change, so the Enabled
        /// state of each dependent spinner is set explicitly here.
        /// </summary>
        private void LoadSettings()
        {
            for (int i = 0; i < 16; i++)
                colorPanels[i].BackColor = settings.Palette[i];
            
            // Each combo holds 16 items, so SelectedIndex throws ArgumentOutOfRangeException for
            // any value outside -1 to 15; stored colour indices must fit that range.
            cmbBackground.SelectedIndex = settings.BackgroundColorIndex;
            cmbBorder.SelectedIndex = settings.BorderColorIndex;
            cmbText.SelectedIndex = settings.TextColorIndex;
            cmbHighlight.SelectedIndex = settings.HighlightColorIndex;
            cmbOutline.SelectedIndex = settings.OutlineColorIndex;
            
            int fontIndex = cmbFontFamily.Items.IndexOf(settings.FontFamily);
            // IndexOf needs an exact, case-sensitive match: a stored "arial" misses and index 0,
            // "Arial", is selected.
            cmbFontFamily.SelectedIndex = fontIndex >= 0 ? fontIndex : 0;
            numFontSize.Value = settings.FontSize;
            chkBold.Checked = settings.Bold;
            chkOutline.Checked = settings.UseOutline;
            numOutlineWidth.Value = settings.OutlineWidth;
            numOutlineWidth.Enabled = settings.UseOutline;
            
            numLineSpacing.Value = settings.LineSpacing;
            // Only enum values 0, 1 and 2 map to an item; the combo accepts -1 to 2 here.
            cmbAlignment.SelectedIndex = (int)settings.Alignment;
            numMarginLeft.Value = settings.MarginLeft;
            numMarginRight.Value = settings.MarginRight;
            numMarginTop.Value = settings.MarginTop;
            numMarginBottom.Value = settings.MarginBottom;
            numWordWrap.Value = settings.WordWrapLimit;
            
            // Load MaxCharactersPerLine
            var numMaxChars = tabLayout.Controls.Find("numMaxChars", false)[0] as NumericUpDown;
            // The as-cast gives null only when the found control is not a NumericUpDown; the
            // lookup itself depends on the Name set in CreateLayoutTab.
            if (numMaxChars != null)
                numMaxChars.Value = settings.MaxCharactersPerLine;
            
            chkSweepHighlight.Checked = settings.UseSweepHighlight;
            numSweepSpeed.Value = settings.SweepSpeed;
            numSweepSpeed.Enabled = settings.UseSweepHighlight;
            numPreDisplay.Value = settings.PreDisplayMs;
            
            // Load HighlightAdvanceMs
            var numHighlightAdvance = tabEffects.Controls.Find("numHighlightAdvance", false)[0] as NumericUpDown;
            // Same Name-based lookup as numMaxChars, on tabEffects.
            if (numHighlightAdvance != null)
                numHighlightAdvance.Value = settings.HighlightAdvanceMs;
            
            chkCountdown.Checked = settings.ShowCountdown;
            numCountdownSeconds.Value = settings.CountdownSeconds;
            numCountdownSeconds.Enabled = settings.ShowCountdown;
        }

        /// <summary>
        /// Runs on an OK click, or on Enter through AcceptButton, before the form closes with
        /// DialogResult.OK. It copies every control back into the working object except the
        /// palette, which ColorPanel_Click has already updated.
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            // SelectedIndex is the palette index because each combo lists 0 to 15 in order.
            settings.BackgroundColorIndex = cmbBackground.SelectedIndex;
            settings.BorderColorIndex = cmbBorder.SelectedIndex;
            settings.TextColorIndex = cmbText.SelectedIndex;
            settings.HighlightColorIndex = cmbHighlight.SelectedIndex;
            settings.OutlineColorIndex = cmbOutline.SelectedIndex;
            
            // Falls back to "Arial" when no family is selected.
            settings.FontFamily = cmbFontFamily.SelectedItem?.ToString() ?? "Arial";
            settings.FontSize = (int)numFontSize.Value;
            settings.Bold = chkBold.Checked;
            settings.UseOutline = chkOutline.Checked;
            settings.OutlineWidth = (int)numOutlineWidth.Value;
            
            settings.LineSpacing = (int)numLineSpacing.Value;
            // The reverse of the cast in LoadSettings: item position 0, 1 or 2 becomes the enum
            // value with that number.
            settings.Alignment = (TextAlignment)cmbAlignment.SelectedIndex;
            settings.MarginLeft = (int)numMarginLeft.Value;
            settings.MarginRight = (int)numMarginRight.Value;
            settings.MarginTop = (int)numMarginTop.Value;
            settings.MarginBottom = (int)numMarginBottom.Value;
            settings.WordWrapLimit = (int)numWordWrap.Value;
            
            // Save MaxCharactersPerLine
            var numMaxChars = tabLayout.Controls.Find("numMaxChars", false)[0] as NumericUpDown;
            // Skipped when the found control is not a NumericUpDown, leaving the stored value
            // unchanged.
            if (numMaxChars != null)
                settings.MaxCharactersPerLine = (int)numMaxChars.Value;
            
            // Dependent spinner values are saved even when their checkbox is off and they are
            // disabled.
            settings.UseSweepHighlight = chkSweepHighlight.Checked;
            settings.SweepSpeed = (int)numSweepSpeed.Value;
            settings.PreDisplayMs = (int)numPreDisplay.Value;
            
            // Save HighlightAdvanceMs
            var numHighlightAdvance = tabEffects.Controls.Find("numHighlightAdvance", false)[0] as NumericUpDown;
            if (numHighlightAdvance != null)
                settings.HighlightAdvanceMs = (int)numHighlightAdvance.Value;
            
            settings.ShowCountdown = chkCountdown.Checked;
            settings.CountdownSeconds = (int)numCountdownSeconds.Value;
        }

        /// <summary>
        /// After a Yes, replaces the working object with a default-constructed CdgSettings and
        /// reloads the controls, discarding all edits including palette edits. The default values
        /// must fit every control's range, or LoadSettings throws.
        /// </summary>
        private void BtnReset_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show(LocalizationManager.Get("ResetConfirm"), LocalizationManager.Get("Confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                settings = new CdgSettings();
                LoadSettings();
            }
        }

        /// <summary>
        /// Disposes the component container when there is one, then lets Form dispose the dialog
        /// and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        // Labels and group boxes
        private Label lblPalette, lblBackground, lblBorder, lblText, lblHighlighted, lblOutline;
        private Label lblFontFamily, lblFontSize, lblOutlineWidth;
        private Label lblLineSpacing, lblAlignment, lblWordWrap;
        private Label lblMarginLeft, lblMarginRight, lblMarginTop, lblMarginBottom;
        private Label lblSweepSpeed, lblPreDisplay, lblSeconds;
        private GroupBox grpMargins, grpCountdown;
    }
}
