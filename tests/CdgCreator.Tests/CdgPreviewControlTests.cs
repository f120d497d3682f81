/*
 * Draws the preview control into a bitmap and counts pixels of palette colours in the first two
 * line bands or over the whole screen. The control is the size of the CD+G screen, so it draws at
 * scale 1 and bitmap pixels line up with screen pixels. The test covers a highlighted line and a
 * plain line, a cleared screen, and a new background set through UpdateSettings.
 */
using System.Collections.Generic;
using System.Drawing;
using CdgCreator.Controls;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    public class CdgPreviewControlTests
    {
        private static int Count(CdgPreviewControl control, Color color, int fromY, int toY)
        {
            using (var bitmap = new Bitmap(CdgSettings.CDG_WIDTH, CdgSettings.CDG_HEIGHT))
            {
                control.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                int count = 0;
                for (int y = fromY; y < toY; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()) count++;
                return count;
            }
        }

        [Fact]
        public void ShowsHighlightClearsAndFollowsSettings()
        {
            var settings = new CdgSettings();
            Color background = settings.Palette[settings.BackgroundColorIndex];
            Color text = settings.Palette[settings.TextColorIndex];
            Color highlight = settings.Palette[settings.HighlightColorIndex];
            int lineHeight = (CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom) / 4;
            int firstY = CdgSettings.CDG_BORDER_Y + settings.MarginTop;

            using (var control = new CdgPreviewControl { Size = new Size(CdgSettings.CDG_WIDTH, CdgSettings.CDG_HEIGHT) })
            {
                control.Initialize(settings);
                control.SetLinesWithHighlight(new List<LyricLine> { new LyricLine { Text = "HELLO" }, new LyricLine { Text = "WORLD" } }, 0);
                Assert.True(Count(control, highlight, firstY, firstY + lineHeight) > 20);
                Assert.Equal(0, Count(control, text, firstY, firstY + lineHeight));
                Assert.True(Count(control, text, firstY + lineHeight, firstY + 2 * lineHeight) > 20);

                control.Clear();
                // After Clear only the background remains, border included.
                Assert.Equal(CdgSettings.CDG_WIDTH * CdgSettings.CDG_HEIGHT, Count(control, background, 0, CdgSettings.CDG_HEIGHT));

                var red = settings.Clone();
                red.BackgroundColorIndex = 4;
                // With no lines left after Clear, UpdateSettings redraws an empty screen in the
                // new background.
                control.UpdateSettings(red);
                Assert.Equal(CdgSettings.CDG_WIDTH * CdgSettings.CDG_HEIGHT, Count(control, red.Palette[4], 0, CdgSettings.CDG_HEIGHT));
            }
        }
    }
}
