/*
 * Checks the four-line window that follows the highlighted lyric line. The window stays at the top
 * until the highlight reaches index 2, then slides so the highlight sits second. It stops sliding
 * at the end of the song and pads a short song with blank lines.
 */
using System.Collections.Generic;
using System.Linq;
using CdgCreator.Engine;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    public class SlidingWindowManagerTests
    {
        /// <summary>
        /// The lines carry text only, since the window never reads their times.
        /// </summary>
        private static List<LyricLine> Lines(int count) =>
            Enumerable.Range(0, count).Select(i => new LyricLine { Text = "line " + i }).ToList();

        [Fact]
        public void SlidesOnceTheHighlightReachesTheThirdLine()
        {
            var lines = Lines(10);
            var window = new SlidingWindowManager();
            window.SetTotalLines(lines.Count);

            window.SetCurrentLine(1);
            Assert.Equal(0, window.WindowStartIndex);
            Assert.Equal(1, window.HighlightPositionInWindow);

            window.SetCurrentLine(2);
            Assert.Equal(1, window.WindowStartIndex);
            Assert.Equal(1, window.HighlightPositionInWindow);
            Assert.Equal(new[] { "line 1", "line 2", "line 3", "line 4" }, window.GetWindowLines(lines).Select(l => l.Text));

            // The last page does not slide past the end
            window.SetCurrentLine(9);
            Assert.Equal(6, window.WindowStartIndex);
            Assert.Equal(3, window.HighlightPositionInWindow);
        }

        [Fact]
        public void PadsAShortSongToFourLines()
        {
            var window = new SlidingWindowManager();
            window.SetTotalLines(2);
            // Two real lines fill the first two slots, and empty-text lines fill the other two.
            Assert.Equal(new[] { "line 0", "line 1", "", "" }, window.GetWindowLines(Lines(2)).Select(l => l.Text));
        }
    }
}
