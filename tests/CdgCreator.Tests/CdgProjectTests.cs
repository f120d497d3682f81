/*
 * Tests project and settings persistence: a save and load round trip of metadata, lyric times,
 * flags, settings and palette; the value a saved zero highlight advance loads as; and the error a
 * damaged project file gives. It also tests automatic page starts, and settings that reload after
 * a save or fall back to defaults when their file is damaged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CdgCreator.Helpers;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    public class CdgProjectTests
    {
        [Fact]
        public void SaveThenLoadKeepsLyricsTimesSettingsAndPalette()
        {
            var project = new CdgProject { SongTitle = "Song", Artist = "Band", DurationMs = 90000 };
            project.Lyrics.Add(new LyricLine("First", TimeSpan.FromMilliseconds(1234), TimeSpan.FromMilliseconds(2345)) { IsPageStart = true });
            project.Lyrics.Add(new LyricLine { Text = "Comment", IsComment = true });
            project.Settings.FontSize = 18;
            project.Settings.Alignment = TextAlignment.Left;
            project.Settings.Palette[5] = Color.FromArgb(0x12, 0x34, 0x56);
            string path = Path.GetTempFileName();

            project.Save(path);
            var loaded = CdgProject.Load(path);

            Assert.Equal(path, loaded.FilePath);
            Assert.False(loaded.IsDirty);
            Assert.Equal(("Song", "Band", 90000L), (loaded.SongTitle, loaded.Artist, loaded.DurationMs));
            Assert.Equal(new[] { "First", "Comment" }, loaded.Lyrics.Select(l => l.Text));
            Assert.Equal(TimeSpan.FromMilliseconds(1234), loaded.Lyrics[0].StartTime);
            Assert.Equal(TimeSpan.FromMilliseconds(2345), loaded.Lyrics[0].EndTime);
            Assert.True(loaded.Lyrics[0].IsPageStart && loaded.Lyrics[1].IsComment);
            Assert.Equal(18, loaded.Settings.FontSize);
            Assert.Equal(TextAlignment.Left, loaded.Settings.Alignment);
            // Compared by ARGB value, because Color equality also compares names.
            Assert.Equal(project.Settings.Palette.Select(c => c.ToArgb()), loaded.Settings.Palette.Select(c => c.ToArgb()));

            // A saved zero comes back as 300 when loaded.
            project.Settings.HighlightAdvanceMs = 0;
            project.Save(path);
            Assert.Equal(300, CdgProject.Load(path).Settings.HighlightAdvanceMs);

            // Open project shows the error of a damaged file
            File.WriteAllText(path, "<CdgProject><Lyrics>");
            Assert.Throws<InvalidOperationException>(() => CdgProject.Load(path));
            File.Delete(path);
        }

        [Fact]
        public void AutoPaginateMarksEveryFourthLyricLineAndSkipsComments()
        {
            var project = new CdgProject();
            for (int i = 0; i < 10; i++)
                project.Lyrics.Add(new LyricLine { Text = "line " + i, IsComment = i == 2 });

            project.AutoPaginate();

            // The lyric lines are indexes 0, 1 and 3 to 9, and every fourth of them starts a page:
            // the 1st at index 0, the 5th at index 5 and the 9th at index 9.
            Assert.Equal(new[] { 0, 5, 9 }, Enumerable.Range(0, 10).Where(i => project.Lyrics[i].IsPageStart));
        }

        [Fact]
        public void SettingsSurviveARestartAndADamagedFileGivesTheDefaults()
        {
            var settings = new CdgSettings { FontSize = 20, ShowCountdown = false, HighlightAdvanceMs = 500 };
            settings.Palette[1] = Color.FromArgb(0x10, 0x20, 0x30);
            // Writes to the settings file that SettingsManager uses; the test then finds that
            // file, damages it and deletes it.
            SettingsManager.SaveSettings(settings);

            var loaded = SettingsManager.LoadSettings();
            Assert.Equal((20, false, 500), (loaded.FontSize, loaded.ShowCountdown, loaded.HighlightAdvanceMs));
            Assert.Equal(settings.Palette[1].ToArgb(), loaded.Palette[1].ToArgb());

            // Single also checks that there is exactly one such file.
            string file = LicenseManagerTests.FilesNamed("settings.xml").Single();
            File.WriteAllText(file, "<CdgSettings><FontSize>");
            // A damaged file loads as fresh default settings.
            Assert.Equal(new CdgSettings().FontSize, SettingsManager.LoadSettings().FontSize);
            File.Delete(file);
        }
    }
}
