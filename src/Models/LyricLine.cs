/*
 * Models a lyric line with its start and end times, page and comment flags, a colour index and
 * per-syllable timings. TimeSpan values are kept out of the XML and written instead as tick counts
 * by companion long properties, under the element names StartTime, EndTime and Duration. Clone
 * copies a line together with new copies of its syllables, so edits to the clone leave the
 * original untouched.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CdgCreator.Models
{
    /// <summary>
    /// Rappresenta una riga di testo con la propria temporizzazione e metadati di pagina karaoke.
    /// </summary>
    [Serializable]
    public class LyricLine
    {
        [XmlIgnore]
        public TimeSpan StartTime { get; set; }

        [XmlElement("StartTime")]
        public long StartTimeTicks
        {
            get => StartTime.Ticks;
            set => StartTime = new TimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan EndTime { get; set; }

        [XmlElement("EndTime")]
        public long EndTimeTicks
        {
            get => EndTime.Ticks;
            set => EndTime = new TimeSpan(value);
        }

        public bool IsPageStart { get; set; }
        
        public List<SyllableTiming> Syllables { get; set; }
        
        public bool IsComment { get; set; }

        public string Text { get; set; } = "";
        public int ColorIndex { get; set; } = -1;

        public LyricLine()
        {
            // Every constructor chains here, so Syllables starts as an empty list rather than
            // null.
            Syllables = new List<SyllableTiming>();
        }

        public LyricLine(string text, TimeSpan startTime) : this()
        {
            Text = text;
            StartTime = startTime;
        }

        public LyricLine(string text, TimeSpan startTime, TimeSpan endTime) : this(text, startTime)
        {
            EndTime = endTime;
        }

        /// <summary>
        /// This is never negative: an end at or before the start gives zero.
        /// </summary>
        public TimeSpan Duration => EndTime > StartTime ? EndTime - StartTime : TimeSpan.Zero;

        public LyricLine Clone()
        {
            var clone = new LyricLine
            {
                Text = this.Text,
                StartTime = this.StartTime,
                EndTime = this.EndTime,
                IsPageStart = this.IsPageStart,
                ColorIndex = this.ColorIndex,
                IsComment = this.IsComment
            };
            // Syllables must be non-null. Each entry is copied, so the two lines share no
            // SyllableTiming objects.
            foreach (var syl in this.Syllables)
            {
                clone.Syllables.Add(syl.Clone());
            }
            return clone;
        }

        public override string ToString()
        {
            // The mm specifier shows only the minutes component, so 1:02:03.5 prints as
            // [02:03.500]. The backslashes escape the separators.
            return $"[{StartTime:mm\\:ss\\.fff}] {Text}";
        }
    }

    [Serializable]
    public class SyllableTiming
    {
        public int StartCharIndex { get; set; }
        public int CharCount { get; set; }

        [XmlIgnore]
        public TimeSpan StartTime { get; set; }

        [XmlElement("StartTime")]
        public long StartTimeTicks
        {
            get => StartTime.Ticks;
            set => StartTime = new TimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Duration is stored as ticks in the same way as StartTime.
        /// </summary>
        [XmlElement("Duration")]
        public long DurationTicks
        {
            get => Duration.Ticks;
            set => Duration = new TimeSpan(value);
        }

        public SyllableTiming() { }

        public SyllableTiming(int startIndex, int count, TimeSpan time, TimeSpan duration)
        {
            StartCharIndex = startIndex;
            CharCount = count;
            StartTime = time;
            Duration = duration;
        }

        public SyllableTiming Clone()
        {
            // All four values are plain values, so this copy is independent of its source.
            return new SyllableTiming
            {
                StartCharIndex = this.StartCharIndex,
                CharCount = this.CharCount,
                StartTime = this.StartTime,
                Duration = this.Duration
            };
        }
    }
}
