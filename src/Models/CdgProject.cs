/*
 * Holds one karaoke project: song metadata, the lyric lines and the settings, saved to and loaded
 * from XML with XmlSerializer. FilePath and IsDirty are kept out of the file. Save and Load set
 * the path and clear the dirty flag, and Load also replaces a stored HighlightAdvanceMs of 0. The
 * other methods derive data from the Lyrics list in its current order: duration from its last
 * line, page starts every fourth non-comment line and end times from each following start. Their
 * results therefore depend on that order, which SortLyrics sets by start time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CdgCreator.Models
{
    /// <summary>
    /// Contenitore di progetto CDG Karaoke.
    /// </summary>
    [Serializable]
    public class CdgProject
    {
        public string Name { get; set; } = "Nuovo Progetto";
        public string SongTitle { get; set; } = "";
        public string Artist { get; set; } = "";
        public long DurationMs { get; set; }
        public string AudioFilePath { get; set; } = "";

        public List<LyricLine> Lyrics { get; set; }
        public CdgSettings Settings { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public bool IsDirty { get; set; }

        public CdgProject()
        {
            Lyrics = new List<LyricLine>();
            Settings = new CdgSettings();
            CreatedDate = DateTime.Now;
            ModifiedDate = DateTime.Now;
        }

        public void Save(string filePath)
        {
            // ModifiedDate and FilePath are updated before writing. IsDirty is cleared only after
            // the writer has closed without an exception.
            ModifiedDate = DateTime.Now;
            FilePath = filePath;

            // StreamWriter creates the file or overwrites an existing one.
            XmlSerializer serializer = new XmlSerializer(typeof(CdgProject));
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }

            IsDirty = false;
        }

        public static CdgProject Load(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CdgProject));
            using (StreamReader reader = new StreamReader(filePath))
            {
                CdgProject project = (CdgProject)serializer.Deserialize(reader);
                project.FilePath = filePath;
                project.IsDirty = false;

                // Migrazione progetti vecchi: HighlightAdvanceMs assente o a 0
                if (project.Settings != null)
                {
                    // A loaded value of 0 is raised to 300, and any other value is kept as loaded.
                    if (project.Settings.HighlightAdvanceMs == 0)
                    {
                        project.Settings.HighlightAdvanceMs = 300; // default safety
                    }
                }

                return project;
            }
        }

        public void CalculateDuration()
        {
            if (Lyrics.Count > 0)
            {
                var lastLine = Lyrics[Lyrics.Count - 1];
                if (lastLine.EndTime > TimeSpan.Zero)
                {
                    // The last line in list order is used, not the latest end time, and 2 seconds
                    // are added: an EndTime of 3:05 gives 187000 ms. DurationMs is left unchanged
                    // when there are no lyrics or the last EndTime is zero.
                    DurationMs = (long)lastLine.EndTime.TotalMilliseconds + 2000;
                }
            }
        }

        public void SortLyrics()
        {
            // List.Sort is not stable, so lines with equal start times may change their relative
            // order.
            Lyrics.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
        }

        public void AutoPaginate()
        {
            int linesPerPage = CdgSettings.LINES_PER_SCREEN;
            int nonCommentLineIndex = 0;
            foreach (var line in Lyrics)
            {
                if (line.IsComment)
                {
                    // Comment lines keep their IsPageStart and do not advance the count. The
                    // non-comment lines at positions 0, 4, 8 and so on therefore start pages.
                    continue;
                }
                line.IsPageStart = (nonCommentLineIndex % linesPerPage == 0);
                nonCommentLineIndex++;
            }
        }

        public void AutoCalculateEndTimes()
        {
            for (int i = 0; i < Lyrics.Count; i++)
            {
                if (i < Lyrics.Count - 1)
                {
                    TimeSpan nextStart = Lyrics[i + 1].StartTime;
                    TimeSpan gap = TimeSpan.FromMilliseconds(100);
                    // Each line ends 100 ms before the next one starts, or exactly at that start
                    // when it is 100 ms or less. A next start earlier than this line's own start
                    // is copied as is, giving a zero Duration. The last line ends 3 seconds after
                    // its own start.
                    Lyrics[i].EndTime = nextStart > gap ? nextStart - gap : nextStart;
                }
                else
                {
                    Lyrics[i].EndTime = Lyrics[i].StartTime + TimeSpan.FromSeconds(3);
                }
            }
        }

        public bool AudioFileExists()
        {
            // An empty path returns false without touching the file system.
            return !string.IsNullOrEmpty(AudioFilePath) && File.Exists(AudioFilePath);
        }
    }
}
