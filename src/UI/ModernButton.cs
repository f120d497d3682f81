/*
 * Draws a flat, rectangular button entirely by itself, with a colour that fades on hover. Mouse
 * enter, leave, down and up set two flags and start a timer. Each tick moves a 0–1 progress value
 * toward 1 while the button is hovered or pressed, and toward 0 otherwise, then repaints. OnPaint
 * blends the style's base and hover colours by that progress, unless the button is pressed or
 * disabled, which use fixed darker shades. It then draws the border, the text or icon-plus-text,
 * and a dotted focus box. Colours, fonts and height come from ModernTheme.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CdgCreator.UI
{
    /// <summary>
    /// A modern flat button with smooth hover effects, rectangular edges, and custom styling.
    /// </summary>
    public class ModernButton : Button
    {
        /// <summary>
        /// Set by mouse enter and cleared by mouse leave; it decides the animation target together
        /// with isPressed.
        /// </summary>
        private bool isHovering = false;
        /// <summary>
        /// True only between a left-button press and the next mouse-up or leave; while set, OnPaint
        /// uses the pressed shade instead of the blend.
        /// </summary>
        private bool isPressed = false;
        /// <summary>
        /// Blend factor between the base colour (0) and the hover colour (1); the timer changes it
        /// and OnPaint reads it.
        /// </summary>
        private float animationProgress = 0f;
        /// <summary>
        /// Runs only during a fade and stops itself when progress reaches its target; it is
        /// disposed in Dispose.
        /// </summary>
        private readonly Timer animationTimer;
        private ModernButtonStyle buttonStyle = ModernButtonStyle.Default;
        private bool showIcon = false;
        private string iconText = "";

        public enum ModernButtonStyle
        {
            Default,
            Success,
            Danger,
            Warning,
            Secondary
        }

        /// <summary>
        /// Selects the base/hover colour pair in GetBaseColor and GetHoverColor; the setter
        /// invalidates so the new colours show at once.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public ModernButtonStyle ButtonStyle
        {
            get => buttonStyle;
            set
            {
                buttonStyle = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Has effect only when IconText is also non-empty; otherwise OnPaint draws plain centred
        /// text.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public bool ShowIcon
        {
            get => showIcon;
            set
            {
                showIcon = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Category("Appearance")]
        public string IconText
        {
            get => iconText;
            set
            {
                iconText = value;
                Invalidate();
            }
        }

        public ModernButton()
        {
            // UserPaint and AllPaintingInWmPaint route all drawing through OnPaintBackground and
            // OnPaint, and double buffering keeps the 15 ms repaints from flickering.
            SetStyle(ControlStyles.UserPaint | 
                    ControlStyles.ResizeRedraw | 
                    ControlStyles.SupportsTransparentBackColor |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.OptimizedDoubleBuffer, true);

            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            // A transparent BackColor is permitted by SupportsTransparentBackColor, but it is
            // never painted; OnPaintBackground clears to the parent's colour instead.
            BackColor = Color.Transparent;
            ForeColor = ModernTheme.TextPrimary;
            Font = ModernTheme.FontRegular;
            Cursor = Cursors.Hand;
            Height = ModernTheme.ButtonHeight;
            Padding = new Padding(12, 0, 12, 0);

            // With a step of 0.18, a full fade takes six ticks. From 0 it goes 0.18, 0.36, 0.54,
            // 0.72, 0.90, and the sixth tick snaps to 1, so about 90 ms.
            animationTimer = new Timer { Interval = 15 };
            animationTimer.Tick += AnimationTimer_Tick;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (Parent != null)
            {
                // The background copies the parent's colour, so a change there must trigger a
                // repaint.
                Parent.BackColorChanged += (s, e) => Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Clears to the parent's background so the button blends in; with no parent it uses
            // BackgroundDark.
            Color backColor = Parent?.BackColor ?? ModernTheme.BackgroundDark;
            pevent.Graphics.Clear(backColor);
        }

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // Hovered or pressed fades toward 1, otherwise toward 0. So after a mouse-up while
            // still hovering, the target stays 1.
            float target = isHovering || isPressed ? 1f : 0f;
            float speed = 0.18f;

            // Steps of 0.18 never land exactly on 0 or 1, so once within one step the value snaps
            // to the target and the timer stops; without this it would overshoot and oscillate.
            if (Math.Abs(animationProgress - target) < speed)
            {
                animationProgress = target;
                animationTimer.Stop();
            }
            else
            {
                animationProgress += (animationProgress < target) ? speed : -speed;
            }

            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            isHovering = true;
            animationTimer.Start();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            isHovering = false;
            // Leaving also clears the pressed flag, so a press dragged off the button does not
            // stay in the pressed shade.
            isPressed = false;
            animationTimer.Start();
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            // Only the left button shows the pressed state; other buttons leave the visuals
            // unchanged.
            if (mevent.Button == MouseButtons.Left)
            {
                isPressed = true;
                animationTimer.Start();
            }
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            // Any button release clears the pressed state, whichever button was used.
            isPressed = false;
            animationTimer.Start();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // Flat purely rectangular rect
            Rectangle buttonRect = new Rectangle(0, 0, Width - 1, Height - 1);

            // Determine styling colors
            Color baseColor = GetBaseColor();
            Color hoverColor = GetHoverColor();
            // The pressed shade is the base colour darkened by 15%, e.g. a channel of 200 becomes
            // 170.
            Color pressedColor = DarkenColor(baseColor, 0.15f);
            
            // Calculate animated background color
            Color backgroundColor;
            // Precedence is disabled, then pressed, then the animated hover blend. So a disabled
            // button ignores hover progress entirely.
            if (!Enabled)
            {
                backgroundColor = DarkenColor(baseColor, 0.45f);
            }
            else if (isPressed)
            {
                backgroundColor = pressedColor;
            }
            else
            {
                // At progress 0.5 each channel lies halfway, e.g. base 14 and hover 17 give 15
                // after truncation.
                backgroundColor = InterpolateColor(baseColor, hoverColor, animationProgress);
            }

            // Fill solid rect background
            using (SolidBrush bgBrush = new SolidBrush(backgroundColor))
            {
                // The fill covers all but the last column and row; OnPaintBackground has already
                // cleared those.
                g.FillRectangle(bgBrush, buttonRect);
            }

            // Draw border (lighter when disabled)
            using (Pen borderPen = new Pen(GetBorderColor()))
            {
                // buttonRect is one pixel short of Width and Height because DrawRectangle's pen
                // extends right and down by its width. This keeps the right and bottom border
                // lines inside the control.
                g.DrawRectangle(borderPen, buttonRect);
            }

            // Text drawing with icon support
            Color textColor = Enabled ? ModernTheme.TextPrimary : ModernTheme.TextDisabled;
            // Set after the background and border are drawn, so it affects only the text and focus
            // drawing that follow.
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;

            // Content is laid out between the padding edges, e.g. Width 120 with padding 12 gives
            // left 12, right 108 and availableWidth 96.
            int left = Padding.Left;
            int right = Width - Padding.Right;
            int availableWidth = right - left;

            // A null or empty IconText falls back to the plain centred layout even when ShowIcon
            // is true.
            if (!ShowIcon || string.IsNullOrEmpty(IconText))
            {
                using (StringFormat sf = new StringFormat())
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    using (SolidBrush textBrush = new SolidBrush(textColor))
                    {
                        g.DrawString(Text, Font, textBrush, buttonRect, sf);
                    }
                }
            }
            else
            {
                Size iconSize;
                // The icon is measured with a throwaway 1×1 bitmap's Graphics rather than with g.
                using (Bitmap templateBmp = new Bitmap(1, 1))
                using (Graphics templateGfx = Graphics.FromImage(templateBmp))
                {
                    iconSize = templateGfx.MeasureString(IconText, Font).ToSize();
                }
                // Combined width is the icon width, plus a fixed 6 px gap, plus the text width
                // from TextRenderer; the same 6 px gap positions the text below.
                int textWidth = iconSize.Width + 6 + TextRenderer.MeasureText(Text, Font).Width;
                
                // Centres the icon-and-text block, e.g. availableWidth 96 and textWidth 80 give
                // contentX 12 + 8 = 20. When the content is wider than the space, contentX falls
                // left of the padding.
                int contentX = left + (availableWidth - textWidth) / 2;
                float middleY = buttonRect.Y + buttonRect.Height / 2f;

                using (SolidBrush textBrush = new SolidBrush(textColor))
                {
                    // Draw Icon
                    PointF iconPos = new PointF(contentX, middleY - iconSize.Height / 2f);
                    // Each part is centred vertically on its own height: the icon by its measured
                    // height, the text by Font.Height.
                    g.DrawString(IconText, Font, textBrush, iconPos);

                    // Draw Text
                    PointF textPos = new PointF(contentX + iconSize.Width + 6, middleY - Font.Height / 2f);
                    g.DrawString(Text, Font, textBrush, textPos);
                }
            }

            // Accessibility Focus visual cues (dashed minimal border)
            if (Focused && ShowFocusCues && Enabled)
            {
                // The dotted focus box is inset 3 px from every edge, inside the solid border.
                Rectangle focusRect = new Rectangle(3, 3, Width - 7, Height - 7);
                using (Pen focusPen = new Pen(ModernTheme.BorderFocus) { DashStyle = DashStyle.Dot })
                {
                    g.DrawRectangle(focusPen, focusRect);
                }
            }
        }

        private Color GetBaseColor()
        {
            // Default, and any value not listed, uses AccentBlue.
            return buttonStyle switch
            {
                ModernButtonStyle.Success => ModernTheme.AccentGreen,
                ModernButtonStyle.Danger => ModernTheme.AccentRed,
                ModernButtonStyle.Warning => ModernTheme.AccentOrange,
                ModernButtonStyle.Secondary => ModernTheme.BackgroundLight,
                _ => ModernTheme.AccentBlue
            };
        }

        private Color GetHoverColor()
        {
            return buttonStyle switch
            {
                ModernButtonStyle.Success => ModernTheme.AccentGreenHover,
                ModernButtonStyle.Danger => ModernTheme.AccentRedHover,
                ModernButtonStyle.Warning => ModernTheme.AccentOrangeHover,
                ModernButtonStyle.Secondary => ModernTheme.BackgroundHover,
                _ => ModernTheme.AccentBlueHover
            };
        }

        private Color GetBorderColor()
        {
            // Disabled buttons get BorderLight, so their outline stays visible against the
            // darkened fill.
            return Enabled ? ModernTheme.BorderDark : ModernTheme.BorderLight;
        }

        private static Color DarkenColor(Color color, float amount)
        {
            // amount is clamped to 0–1 and each channel is scaled and truncated, e.g. 0.45 on a
            // channel of 100 gives 55. Alpha is kept.
            amount = Math.Min(1f, Math.Max(0f, amount));
            int r = (int)(color.R * (1f - amount));
            int g = (int)(color.G * (1f - amount));
            int b = (int)(color.B * (1f - amount));
            return Color.FromArgb(color.A, r, g, b);
        }

        private static Color InterpolateColor(Color c1, Color c2, float t)
        {
            // t is clamped to 0–1, so out-of-range progress still yields a colour between c1 and
            // c2. Alpha always comes from c1.
            t = Math.Min(1f, Math.Max(0f, t));
            int r = (int)(c1.R + (c2.R - c1.R) * t);
            int g = (int)(c1.G + (c2.G - c1.G) * t);
            int b = (int)(c1.B + (c2.B - c1.B) * t);
            return Color.FromArgb(c1.A, r, g, b);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is created in the constructor and owned by this control, so it is
                // released here.
                animationTimer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
