/*
 * Shows the CD+G screen the way the encoder draws it. The FontRenderer renders the lines and the
 * highlight index, the control takes a bitmap copy from it, and OnPaint scales that copy into the
 * control. Initialize must be called first, because the other methods use the renderer without
 * checking for null. The last lines and highlight index are kept so that UpdateSettings can draw
 * them again with the new settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CdgCreator.Engine;
using CdgCreator.Helpers;
using CdgCreator.Models;

namespace CdgCreator.Controls
{
    /// <summary>
    /// Anteprima dello schermo CD+G, disegnata dal FontRenderer dell'encoder e scalata al controllo.
    /// </summary>
    public class CdgPreviewControl : Control
    {
        private FontRenderer fontRenderer;
        private Bitmap screen;
        private List<LyricLine> lines;
        private int highlightIndex = -1;

        public CdgPreviewControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public void Initialize(CdgSettings settings)
        {
            fontRenderer?.Dispose();
            fontRenderer = new FontRenderer(settings);
            Clear();
        }

        public void SetLinesWithHighlight(List<LyricLine> lines, int highlightIndex)
        {
            this.lines = lines;
            this.highlightIndex = highlightIndex;
            // Stessa regola dell'encoder: watermark nella versione Free
            fontRenderer.RenderLines(lines, highlightIndex, -1, showWatermark: !LicenseManager.IsPro);
            ShowScreen();
        }

        public void Clear()
        {
            lines = null;
            fontRenderer.Clear();
            ShowScreen();
        }

        public void UpdateSettings(CdgSettings settings)
        {
            fontRenderer.UpdateSettings(settings);
            if (lines != null)
                SetLinesWithHighlight(lines, highlightIndex);
            else
                Clear();
        }

        private void ShowScreen()
        {
            // The previous bitmap is disposed before the renderer hands over the next one, because
            // the control owns the copy it shows.
            screen?.Dispose();
            screen = fontRenderer.GetPreviewBitmap();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (screen == null) return;

            // Scala mantenendo le proporzioni, pixel netti, centrato
            float scale = Math.Min((float)ClientSize.Width / screen.Width, (float)ClientSize.Height / screen.Height);
            int width = (int)(screen.Width * scale);
            int height = (int)(screen.Height * scale);
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            // A half-pixel offset keeps the nearest-neighbour pixels on the destination grid
            // instead of shifting them by half a pixel.
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            e.Graphics.DrawImage(screen, (ClientSize.Width - width) / 2, (ClientSize.Height - height) / 2, width, height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fontRenderer?.Dispose();
                screen?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
