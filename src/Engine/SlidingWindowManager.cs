/*
 * Tracks which four consecutive lyric lines are on screen and where the current line sits among
 * them. Call SetTotalLines before SetCurrentLine, because both the zero check and the end-of-song
 * limit read it. SetCurrentLine first moves the window so the line falls inside it, then slides it
 * one line forward once the line reaches the third slot. GetWindowLines returns the slice that
 * starts at WindowStartIndex, padded to four entries.
 */
using System;
using System.Collections.Generic;
using CdgCreator.Models;

namespace CdgCreator.Engine
{
    public class SlidingWindowManager
    {
        public const int WINDOW_SIZE = 4;
        
        private int totalLines;
        /// <summary>
        /// This is -1 after Reset or for a negative line index, and 0 to 3 otherwise.
        /// </summary>
        public int HighlightPositionInWindow { get; private set; }
        private int currentLine = -1;
        private int windowStartIndex = 0;

        public SlidingWindowManager()
        {
            Reset();
        }

        public void SetTotalLines(int total)
        {
            this.totalLines = total;
        }

        public void Reset()
        {
            this.windowStartIndex = 0;
            this.currentLine = -1;
            this.HighlightPositionInWindow = -1;
        }

        public void SetCurrentLine(int lineIndex)
        {
            if (lineIndex < 0 || totalLines == 0)
            {
                this.currentLine = -1;
                this.HighlightPositionInWindow = -1;
                return;
            }

            this.currentLine = lineIndex;

            // Defensive: Ensure window doesn't slip forward while currentLine earlier
            if (lineIndex < windowStartIndex)
            {
                windowStartIndex = Math.Max(0, lineIndex);
            }
            else if (lineIndex >= windowStartIndex + WINDOW_SIZE)
            {
                windowStartIndex = Math.Max(0, lineIndex - WINDOW_SIZE + 1);
            }

            HighlightPositionInWindow = lineIndex - windowStartIndex;

            // Slide forward once the highlight reaches the lower half of the window
            const int SLIDE_POSITION = 2; // 0-indexed (Line 3)

            if (HighlightPositionInWindow >= SLIDE_POSITION)
            {
                int maxStart = Math.Max(0, totalLines - WINDOW_SIZE);
                if (windowStartIndex < maxStart)
                {
                    windowStartIndex++; // Slide Forward (reveal lower lines)
                    HighlightPositionInWindow = lineIndex - windowStartIndex;
                }
            }

            HighlightPositionInWindow = Math.Max(0, Math.Min(WINDOW_SIZE - 1, HighlightPositionInWindow));
        }

        public List<LyricLine> GetWindowLines(List<LyricLine> allLines)
        {
            var windowLines = new List<LyricLine>();

            if (allLines == null || allLines.Count == 0)
                return windowLines;

            int endIndex = Math.Min(windowStartIndex + WINDOW_SIZE, allLines.Count);
            
            for (int i = windowStartIndex; i < endIndex; i++)
            {
                windowLines.Add(allLines[i]);
            }

            // Padding with empty lines means the result always holds four entries, one per screen
            // slot; RenderLines skips the empty ones.
            while (windowLines.Count < WINDOW_SIZE)
            {
                windowLines.Add(new LyricLine { Text = "" });
            }

            return windowLines;
        }

        public int WindowStartIndex => windowStartIndex;
    }
}
