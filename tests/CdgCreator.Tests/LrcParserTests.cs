/*
 * Exercises the LRC parser on inline text, on a missing file, on plain untimed text and on a round
 * trip through its exporter. The checks cover titles, artists, line texts and start times in
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CdgCreator.Helpers;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    public class LrcParserTests
    {
        [Fact]
        public void ParsesTagsRepeatedTimestampsAndSkipsMalformedLines()
        {
            // The input mixes CRLF and LF line ends and puts two timestamps on one line. It also
            // holds a line with no time, a one-digit minute and second form, and a timestamp with
            // no text; neither of the last two yields a lyric.
            var result = LrcParser.Parse("[ti:My Song]\r\n[ar:The Band]\n[00:12.34]First line\n[00:05][01:20.5]Chorus\nno time here\n[1:2.3]bad\n[00:30.00]\n");

            Assert.Equal("My Song", result.Title);
            Assert.Equal("The Band", result.Artist);
            // Lyrics come out sorted by start time: the 00:05 copy of Chorus precedes First line
            // at 12.34 s, and its 01:20.5 copy comes last.
            Assert.Equal(new[] { "Chorus", "First line", "Chorus" }, result.Lyrics.Select(l => l.Text));
            // The fraction is read as decimal, so .34 gives 340 ms and .5 gives 500 ms, making
            // 01:20.5 equal to 80 500 ms.
            Assert.Equal(new[] { 5000.0, 12340, 80500 }, result.Lyrics.Select(l => l.StartTime.TotalMilliseconds));
        }

        [Fact]
        public void MissingFileNamesItsPath()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".lrc");
            // The exception's FileName carries the exact path that was asked for.
            Assert.Equal(path, Assert.Throws<FileNotFoundException>(() => LrcParser.ParseFile(path)).FileName);
        }

        [Fact]
        public void PlainTextGivesOneUntimedLinePerNonBlankLine()
        {
            // Lines are trimmed, and blank or whitespace-only lines are dropped under either line
            // ending.
            var lines = LrcParser.ParsePlainText("First\r\n\r\n  Second  \n \n");
            Assert.Equal(new[] { "First", "Second" }, lines.Select(l => l.Text));
            Assert.All(lines, l => Assert.Equal(TimeSpan.Zero, l.StartTime));
        }

        [Fact]
        public void ExportRoundTripsToHundredthsAndMarksComments()
        {
            var lyrics = new List<LyricLine>
            {
                new LyricLine("Hello", TimeSpan.FromMilliseconds(65678)),
                new LyricLine { Text = "Instrumental", IsComment = true },
                new LyricLine("World", TimeSpan.FromMinutes(2))
            };
            string lrc = LrcParser.ExportToLrc(lyrics, "Title", "Artist");

            // 65 678 ms is written as 01:05.67, so hundredths are truncated, not rounded up to
            // .68.
            Assert.Contains("[01:05.67]Hello", lrc);
            // A comment line is written with a "# " prefix, and parsing it back yields no lyric.
            Assert.Contains("# Instrumental", lrc);
            var back = LrcParser.Parse(lrc);
            Assert.Equal("Title", back.Title);
            Assert.Equal("Artist", back.Artist);
            Assert.Equal(new[] { "Hello", "World" }, back.Lyrics.Select(l => l.Text));
            // Because of the truncation, the round trip gives 65 670 ms, not the 65 678 ms that
            // went in.
            Assert.Equal(new[] { 65670.0, 120000 }, back.Lyrics.Select(l => l.StartTime.TotalMilliseconds));
        }
    }
}
