/*
 * Converts between timed lyric text in the LRC format and lists of LyricLine. Parse splits the
 * text into lines, and ProcessLine sends each one either to a metadata tag such as title or artist
 * or to one lyric event per timestamp it carries, after which the events are sorted by start time.
 * ParsePlainText turns untimed text into lines that all start at zero. ExportToLrc writes lines
 * back with a fixed header and two-digit hundredths, so milliseconds are cut to hundredths on a
 * round trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using CdgCreator.Models;

namespace CdgCreator.Helpers
{
    /// <summary>
    /// Parser e Esportatore per file LRC (Lyrics)
    /// </summary>
    public static class LrcParser
    {
        /// <summary>
        /// Parsa un file LRC e restituisce uno ParseResult con metadata e karaoke
        /// </summary>
        public static ParseResult ParseFile(string filePath)
        {
            // Checked up front so the caller gets a FileNotFoundException that carries the path.
            if (!File.Exists(filePath))
                throw new FileNotFoundException("File non trovato", filePath);

            var content = File.ReadAllText(filePath, Encoding.UTF8);
            return Parse(content);
        }

        /// <summary>
        /// Parsa contenuto LRC strings
        /// </summary>
        public static ParseResult Parse(string content)
        {
            var result = new ParseResult();
            // RemoveEmptyEntries also drops the empty piece between a carriage return and a line
            // feed, so Windows and Unix line endings both parse the same way.
            var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                ProcessLine(line.Trim(), result);
            }

            // Ordina per tempo
            result.Lyrics.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));

            return result;
        }

        /// <summary>
        /// Matches [mm:ss], [mm:ss.xx] or [mm:ss:xxx], with one or two minute digits and up to
        /// three fraction digits after one or more dots or colons; group 3 is absent when there is
        /// no fraction.
        /// </summary>
        private static readonly Regex TimestampRegex = new Regex(
            @"\[(\d{1,2}):(\d{2})(?:[.:]+(\d{1,3}))?\]",
            RegexOptions.Compiled);

        /// <summary>
        /// The key must be letters only, so a pure timestamp such as [00:12.34] never matches this
        /// pattern.
        /// </summary>
        private static readonly Regex MetadataRegex = new Regex(
            @"\[([a-zA-Z]+):([^\]]+)\]",
            RegexOptions.Compiled);

        private static void ProcessLine(string line, ParseResult result)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;

            // Controlla se è un metadata tag (es. [ti:Titolo])
            var metadataMatch = MetadataRegex.Match(line);
            // A line holding both a tag and a timestamp is treated as lyrics, not metadata. An
            // unknown key falls through the switch and the line is dropped.
            if (metadataMatch.Success && !TimestampRegex.IsMatch(line))
            {
                // Lower-casing makes [TI:...] and [ti:...] equivalent.
                var key = metadataMatch.Groups[1].Value.ToLower();
                var value = metadataMatch.Groups[2].Value.Trim();

                switch (key)
                {
                    case "ti":
                    case "title":
                        result.Title = value;
                        break;
                    case "ar":
                    case "artist":
                        result.Artist = value;
                        break;
                    case "al":
                    case "album":
                        result.Album = value;
                        break;
                    case "by":
                    case "author":
                        result.Author = value;
                        break;
                    case "offset":
                        // A non-integer offset is ignored and Offset stays 0; the value is only
                        // stored here and is not applied to start times.
                        if (int.TryParse(value, out var offset))
                            result.Offset = offset;
                        break;
                }
                return;
            }

            // Cerca tutti i timestamp nella riga
            var matches = TimestampRegex.Matches(line);

            if (matches.Count > 0)
            {
                // Estrai il testo rimuovendo tutti i timestamp
                var text = TimestampRegex.Replace(line, "").Trim();

                // Lines with timestamps but no text produce no events.
                if (string.IsNullOrEmpty(text))
                    return;

                // Crea un evento per ogni timestamp trovato
                foreach (Match match in matches)
                {
                    // A line such as [00:10.00][01:20.00]Chorus yields two LyricLines with the
                    // same text, and the sort in Parse later places them apart.
                    var startTime = ParseTimestamp(match);

                    var lyricLine = new LyricLine
                    {
                        Text = text,
                        StartTime = startTime
                    };

                    result.Lyrics.Add(lyricLine);
                }
            }
        }

        private static TimeSpan ParseTimestamp(Match match)
        {
            // Both groups are one or two digits, so int.Parse cannot fail here.
            var minutes = int.Parse(match.Groups[1].Value);
            var seconds = int.Parse(match.Groups[2].Value);
            var milliseconds = 0;

            if (match.Groups[3].Success)
            {
                // The digits are read as a decimal fraction of a second: "5" becomes 500 ms, "45"
                // becomes 450 ms, and "123" stays 123 ms.
                var msStr = match.Groups[3].Value;
                // Normalizza i millisecondi (potrebbero essere 1, 2 o 3 cifre)
                if (msStr.Length == 1)
                    msStr += "00";
                else if (msStr.Length == 2)
                    msStr += "0";
                else if (msStr.Length > 3)
                    msStr = msStr.Substring(0, 3);

                milliseconds = int.Parse(msStr);
            }

            // TimeSpan carries overflowing fields, so [01:75] gives 2 minutes 15 seconds.
            return new TimeSpan(0, 0, minutes, seconds, milliseconds);
        }

        /// <summary>
        /// Parsa solo il testo delle lyrics senza timestamp (per conversione da TXT)
        /// </summary>
        public static List<LyricLine> ParsePlainText(string content)
        {
            var lyrics = new List<LyricLine>();
            // Unlike Parse, empty pieces are kept here but then skipped by the blank check, so the
            // result is still one line per non-blank input line.
            var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.None);

            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    lyrics.Add(new LyricLine
                    {
                        Text = line.Trim(),
                        StartTime = TimeSpan.Zero
                    });
                }
            }

            return lyrics;
        }

        /// <summary>
        /// Esporta LyricLines in formato LRC string
        /// </summary>
        public static string ExportToLrc(List<LyricLine> lyrics, string title = "", string artist = "")
        {
            var sb = new StringBuilder();

            // Aggiungi metadata
            if (!string.IsNullOrEmpty(title))
                sb.AppendLine($"[ti:{title}]");
            if (!string.IsNullOrEmpty(artist))
                sb.AppendLine($"[ar:{artist}]");
            // The by tag is always written, so parsing an export sets Author even when title and
            // artist are empty.
            sb.AppendLine("[by:CDG Creator]");
            sb.AppendLine();

            // Aggiungi lyrics
            foreach (var line in lyrics)
            {
                // Comment lines get a leading '#' and no timestamp, so Parse drops them when the
                // file is read back.
                if (line.IsComment)
                {
                    sb.AppendLine($"# {line.Text}");
                    continue;
                }

                var timestamp = FormatTimestamp(line.StartTime);
                sb.AppendLine($"{timestamp}{line.Text}");
            }

            return sb.ToString();
        }

        private static string FormatTimestamp(TimeSpan time)
        {
            // TotalMinutes keeps any hours inside the minutes field, and milliseconds are cut to
            // hundredths, so 1 min 5.678 s gives [01:05.67], which Parse reads back as 670 ms.
            return $"[{(int)time.TotalMinutes:D2}:{time.Seconds:D2}.{time.Milliseconds / 10:D2}]";
        }

        /// <summary>
        /// Salva lyrics in un file LRC
        /// </summary>
        public static void SaveToFile(string filePath, List<LyricLine> lyrics, string title = "", string artist = "")
        {
            var content = ExportToLrc(lyrics, title, artist);
            // Writes UTF-8, the same encoding ParseFile reads with.
            File.WriteAllText(filePath, content, Encoding.UTF8);
        }
    }

    /// <summary>
    /// Risultato del parsing LRC
    /// </summary>
    public class ParseResult
    {
        /// <summary>
        /// The text properties start empty rather than null, and Offset starts at 0, so a file
        /// without tags still gives usable values.
        /// </summary>
        public string Title { get; set; } = "";
        public string Artist { get; set; } = "";
        public string Album { get; set; } = "";
        public string Author { get; set; } = "";
        public int Offset { get; set; } = 0;
        public List<LyricLine> Lyrics { get; set; } = new List<LyricLine>();
    }
}
