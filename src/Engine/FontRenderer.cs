/*
 * Draws lyric lines into a fixed 300 by 216 bitmap and turns the result into a grid of palette
 * indices for CDG output. The constructor creates the bitmap and its Graphics with antialiasing
 * off, then builds the font from the settings. RenderLines clears the bitmap and draws up to four
 * lines placed by the margins and alignment, with an optional outline, a partial karaoke highlight
 * and a watermark. GetIndexedBuffer then maps every pixel to the nearest palette entry. Settings
 * are read on each draw, but the font is rebuilt only by the constructor and UpdateSettings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using CdgCreator.Models;

namespace CdgCreator.Engine
{
    /// <summary>
    /// Renderer strict-pixel per output CDG. Nessun antialias, nessun blur.
    /// </summary>
    public class FontRenderer : IDisposable
    {
        /// <summary>
        /// This is a shared reference, so changes made to it elsewhere show up on the next draw.
        /// Font family, size and boldness are the exception, because they are read only when the
        /// font is rebuilt.
        /// </summary>
        private CdgSettings settings;
        private Bitmap renderBuffer;
        private Graphics graphics;
        private Font currentFont;

        public FontRenderer(CdgSettings settings)
        {
            this.settings = settings;
            InitializeBuffer();
            UpdateFont();
        }

        private void InitializeBuffer()
        {
            // The bitmap spans the whole CDG frame including the border, so its size never changes
            // when the settings do.
            renderBuffer = new Bitmap(CdgSettings.CDG_WIDTH, CdgSettings.CDG_HEIGHT, PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(renderBuffer);

            // These modes keep drawn pixels at the exact brush colours instead of blended shades,
            // so GetIndexedBuffer can match most of them to palette entries exactly.
            graphics.SmoothingMode = SmoothingMode.None;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        private void UpdateFont()
        {
            // The previous font is released before it is replaced, so repeated UpdateSettings
            // calls do not keep old fonts alive.
            currentFont?.Dispose();

            FontStyle style = FontStyle.Regular;
            if (settings.Bold) style |= FontStyle.Bold;

            // Pixel size is FontSize plus 10, clamped to 16..28: the default 12 gives 22, 4 gives
            // 16 and 25 gives 28.
            int renderSize = Math.Max(16, Math.Min(settings.FontSize + 10, 28));

            try
            {
                currentFont = new Font(settings.FontFamily, renderSize, style, GraphicsUnit.Pixel);
            }
            catch
            {
                // If creating the configured family throws, the same size and style are retried
                // with Arial.
                currentFont = new Font("Arial", renderSize, style, GraphicsUnit.Pixel);
            }
        }

        public void Clear()
        {
            // A background index outside the palette throws here.
            graphics.Clear(settings.Palette[settings.BackgroundColorIndex]);
        }

        public void RenderLines(List<LyricLine> lines, int highlightedLineIndex = -1, int highlightedCharCount = -1, bool showWatermark = false)
        {
            Clear();

            if (lines == null || lines.Count == 0)
            {
                if (showWatermark)
                {
                    RenderWatermark();
                }
                return;
            }

            // With the default margins, textAreaHeight is 192 - 24 - 24 = 144 and lineHeight is
            // 144 / 4 = 36. startY is 12 + 24 = 36, so the four slots begin at y 36, 72, 108 and
            // 144.
            int textAreaHeight = CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom;
            int lineHeight = textAreaHeight / CdgSettings.LINES_PER_SCREEN;
            int startY = CdgSettings.CDG_BORDER_Y + settings.MarginTop;

            // With the default margins this is 288 - 12 - 12 = 264.
            int textAreaWidth = CdgSettings.CDG_VISIBLE_WIDTH - settings.MarginLeft - settings.MarginRight;

            // Lines past the fourth are ignored. An empty line is skipped but keeps its slot,
            // because y depends on i.
            for (int i = 0; i < lines.Count && i < CdgSettings.LINES_PER_SCREEN; i++)
            {
                var line = lines[i];
                if (string.IsNullOrEmpty(line.Text)) continue;

                int y = startY + (i * lineHeight);
                int x = CalculateXPosition(line.Text, textAreaWidth);
                bool isCurrentLine = (i == highlightedLineIndex);

                RenderLine(line.Text, x, y, isCurrentLine, highlightedCharCount);
            }

            if (showWatermark)
            {
                RenderWatermark();
            }
        }

        private void RenderWatermark()
        {
            string watermarkText = "Free Mivinix CDG Creator";
            using (var font = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                SizeF size = graphics.MeasureString(watermarkText, font, int.MaxValue, StringFormat.GenericTypographic);
                // The watermark is centred over the visible area and placed 2 pixels above its
                // bottom edge. It is drawn after the lyrics, so it lies on top of them.
                int x = CdgSettings.CDG_BORDER_X + (CdgSettings.CDG_VISIBLE_WIDTH - (int)size.Width) / 2;
                int y = (CdgSettings.CDG_BORDER_Y + CdgSettings.CDG_VISIBLE_HEIGHT) - (int)size.Height - 2;

                Color textColor = settings.Palette[settings.TextColorIndex];
                using (var brush = new SolidBrush(textColor))
                {
                    graphics.DrawString(watermarkText, font, brush, x, y);
                }
            }
        }

        private void RenderLine(string text, int x, int y, bool isCurrentLine, int highlightCharCount)
        {
            if (string.IsNullOrEmpty(text)) return;

            Color textColor = settings.Palette[settings.TextColorIndex];
            Color highlightColor = settings.Palette[settings.HighlightColorIndex];
            Color outlineColor = settings.Palette[settings.OutlineColorIndex];

            // Modalità lineare standard
            if (highlightCharCount < 0 || highlightCharCount > text.Length)
            {
                // A count below zero or beyond the text length means no partial highlight: the
                // current line is drawn wholly in the highlight colour and the others in the text
                // colour.
                Color color = isCurrentLine ? highlightColor : textColor;
                DrawTextWithOutline(text, x, y, color, outlineColor);
            }
            // Modalità Sweep/Karaoke
            else if (settings.UseSweepHighlight && highlightCharCount > 0 && isCurrentLine)
            {
                // This branch runs only for the current line, with sweep enabled and a count from
                // 1 to the text length. A count equal to the length leaves normalPart empty, so
                // only the highlighted draw happens. When sweep is off or the count is 0, the
                // final branch draws the whole line in the plain text colour.
                string highlightedPart = text.Substring(0, highlightCharCount);
                string normalPart = text.Substring(highlightCharCount);

                // La misura tipografica tralascia gli spazi finali: la parte evidenziata è il testo intero meno il resto
                int highlightWidth = MeasureString(text) - MeasureString(normalPart);

                DrawTextWithOutline(highlightedPart, x, y, highlightColor, outlineColor);

                if (!string.IsNullOrEmpty(normalPart))
                {
                    // The remainder starts where the highlighted part ends: if the full text
                    // measures 120 pixels and the remainder 70, it is drawn at x + 50.
                    DrawTextWithOutline(normalPart, x + highlightWidth, y, textColor, outlineColor);
                }
            }
            else
            {
                DrawTextWithOutline(text, x, y, textColor, outlineColor);
            }
        }

        private void DrawTextWithOutline(string text, int x, int y, Color textColor, Color outlineColor)
        {
            // The outline is the text stamped eight times in the outline colour, shifted by
            // OutlineWidth along both axes and both diagonals. The fill is drawn afterwards, so
            // only the edges of those copies stay visible. With UseOutline false or OutlineWidth 0
            // only the fill is drawn.
            if (settings.UseOutline && settings.OutlineWidth > 0)
            {
                using (var outlineBrush = new SolidBrush(outlineColor))
                {
                    int offset = settings.OutlineWidth;
                    graphics.DrawString(text, currentFont, outlineBrush, x - offset, y);
                    graphics.DrawString(text, currentFont, outlineBrush, x + offset, y);
                    graphics.DrawString(text, currentFont, outlineBrush, x, y - offset);
                    graphics.DrawString(text, currentFont, outlineBrush, x, y + offset);
                    // Diagonali per outline spesso
                    graphics.DrawString(text, currentFont, outlineBrush, x - offset, y - offset);
                    graphics.DrawString(text, currentFont, outlineBrush, x + offset, y - offset);
                    graphics.DrawString(text, currentFont, outlineBrush, x - offset, y + offset);
                    graphics.DrawString(text, currentFont, outlineBrush, x + offset, y + offset);
                }
            }

            using (var textBrush = new SolidBrush(textColor))
            {
                graphics.DrawString(text, currentFont, textBrush, x, y);
            }
        }

        private int CalculateXPosition(string text, int areaWidth)
        {
            int textWidth = MeasureString(text);
            // The default left edge is 6 + 12 = 18. For a 100-pixel line in the 264-pixel area,
            // Left gives 18, Right gives 18 + 264 - 100 = 182 and Center gives 18 + 82 = 100. A
            // line wider than the area gets an x left of the margin when centred or right-aligned.
            // Any alignment other than Left or Right is centred.
            int leftBorder = CdgSettings.CDG_BORDER_X + settings.MarginLeft;

            switch (settings.Alignment)
            {
                case TextAlignment.Left:
                    return leftBorder;
                case TextAlignment.Right:
                    return leftBorder + areaWidth - textWidth;
                case TextAlignment.Center:
                default:
                    return leftBorder + (areaWidth - textWidth) / 2;
            }
        }

        private int MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            SizeF size = graphics.MeasureString(text, currentFont, int.MaxValue, StringFormat.GenericTypographic);
            // Width is rounded up, so a measured 99.2 becomes 100. Empty text returns 0 without
            // measuring.
            return (int)Math.Ceiling(size.Width);
        }

        public byte[,] GetIndexedBuffer()
        {
            // Indexed as [row, column], 216 by 300, matching the bitmap.
            byte[,] indexed = new byte[CdgSettings.CDG_HEIGHT, CdgSettings.CDG_WIDTH];

            BitmapData data = renderBuffer.LockBits(
                new Rectangle(0, 0, renderBuffer.Width, renderBuffer.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);

            try
            {
                unsafe
                {
                    for (int y = 0; y < CdgSettings.CDG_HEIGHT; y++)
                    {
                        // Rows are reached through Stride rather than width times 4, because each
                        // locked scan line may be padded. In 32bpp ARGB memory the bytes run blue,
                        // green, red, alpha, and alpha is ignored.
                        byte* row = (byte*)data.Scan0 + (y * data.Stride);

                        for (int x = 0; x < CdgSettings.CDG_WIDTH; x++)
                        {
                            int blue = row[x * 4];
                            int green = row[x * 4 + 1];
                            int red = row[x * 4 + 2];

                            Color pixel = Color.FromArgb(red, green, blue);
                            indexed[y, x] = (byte)FindClosestPaletteIndex(pixel);
                        }
                    }
                }
            }
            finally
            {
                // Unlocking in finally releases the lock even when the loop throws.
                renderBuffer.UnlockBits(data);
            }

            return indexed;
        }

        private int FindClosestPaletteIndex(Color color)
        {
            int bestIndex = 0;
            int bestDistance = int.MaxValue;

            for (int i = 0; i < settings.Palette.Length; i++)
            {
                int rDiff = color.R - settings.Palette[i].R;
                int gDiff = color.G - settings.Palette[i].G;
                int bDiff = color.B - settings.Palette[i].B;
                int distance = rDiff * rDiff + gDiff * gDiff + bDiff * bDiff;

                // Matching uses squared RGB distance and returns at once on an exact match. Only a
                // strictly smaller distance replaces the best, so ties keep the lower index. Pixel
                // (255, 255, 16) is 256 from default entry 2 (yellow) and 57121 from entry 1
                // (white), so it maps to 2. An empty palette yields 0.
                if (distance == 0) return i;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }

        public Bitmap GetPreviewBitmap()
        {
            // The copy belongs to the caller, who must dispose it, and later drawing does not
            // change it.
            return (Bitmap)renderBuffer.Clone();
        }

        public void UpdateSettings(CdgSettings newSettings)
        {
            // The new settings are held by reference and the font is rebuilt from them. The bitmap
            // is kept, because its size is fixed.
            settings = newSettings;
            UpdateFont();
        }

        public void Dispose()
        {
            // Graphics is disposed before the bitmap it draws into.
            currentFont?.Dispose();
            graphics?.Dispose();
            renderBuffer?.Dispose();
        }
    }
}
