/*
 * Drives the lyrics editor control through its grid, where column 0 shows the start time and
 * column 2 the text. The tests edit cells, insert, delete and clear the sync. They check that the
 * list passed to SetLyrics is changed in place and that LyricsModified fires once per change.
 * Deleting asks for confirmation in a modal box, which AnswerNextMessageBox closes from a timer.
 * The "Language" collection keeps these tests from running in parallel with others that switch the
 * shared language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CdgCreator.Controls;
using CdgCreator.Localization;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    [Collection("Language")]
    public class LyricsEditorControlTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh editor,
        /// three lines and a zero count.
        /// </summary>
        private readonly LyricsEditorControl editor = new LyricsEditorControl();
        private readonly List<LyricLine> lyrics = new List<LyricLine>
        {
            new LyricLine("one", TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)),
            new LyricLine("two", TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(4)),
            new LyricLine("three", TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(6))
        };
        private int modified;

        public LyricsEditorControlTests()
        {
            editor.SetLyrics(lyrics);
            // The handler is added after SetLyrics, so only later edits are counted, and each
            // raise must pass the very list that was given.
            editor.LyricsModified += list => { Assert.Same(lyrics, list); modified++; };
        }

        /// <summary>
        /// Single throws unless the control has exactly one DataGridView child.
        /// </summary>
        private DataGridView Grid => editor.Controls.OfType<DataGridView>().Single();

        internal static void AnswerNextMessageBox(params DialogResult[] answers)
        {
            // Each confirmation is modal: a timer on this thread answers them in turn from inside their loops
            var pending = new Queue<DialogResult>(answers);
            // A Windows Forms timer ticks on the message loop of this thread, which the modal
            // box's own loop keeps pumping.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Until a modal form is open, the tick does nothing and the next tick tries again.
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (box == null) return;
                // Setting DialogResult on a modal form closes it and ends ShowDialog with that
                // answer.
                box.DialogResult = pending.Dequeue();
                // Once the queue is empty the timer stops, so a box opened after that stays
                // unanswered.
                if (pending.Count == 0) timer.Stop();
            };
            timer.Start();
        }

        [Fact]
        public void EditsTheVeryListItWasGiven()
        {
            Assert.Same(lyrics, editor.Lyrics);
            // A start time of 3 s is shown as minutes, seconds and milliseconds: "00:03.000".
            Assert.Equal("00:03.000", Grid.Rows[1].Cells[0].Value);

            Grid.Rows[1].Cells[2].Value = "TWO";
            Assert.Equal("TWO", lyrics[1].Text);
            Assert.Equal(1, modified);
        }

        [Fact]
        public void InsertDeleteAndClearSyncChangeTheList()
        {
            Grid.CurrentCell = Grid.Rows[0].Cells[2];
            // The new blank line goes directly after the current row 0.
            editor.InsertLineBelow();
            Assert.Equal(new[] { "one", "", "two", "three" }, lyrics.Select(l => l.Text));

            Grid.CurrentCell = Grid.Rows[2].Cells[2];
            // After the insert, row 2 holds "two", the line that gets deleted.
            AnswerNextMessageBox(DialogResult.Yes);
            editor.DeleteSelectedLine();
            Assert.Equal(new[] { "one", "", "three" }, lyrics.Select(l => l.Text));

            editor.ClearSync();
            Assert.All(lyrics, l => Assert.Equal(TimeSpan.Zero, l.StartTime + l.EndTime));
            // A cleared time shows as an empty string, not as "00:00.000".
            Assert.Equal("", Grid.Rows[0].Cells[0].Value);
            // Three changes: the insert, the confirmed delete and the sync clear.
            Assert.Equal(3, modified);
        }

        [Fact]
        public void DeleteKeepsTheLineWhenNotConfirmedOrNothingIsSelected()
        {
            Grid.CurrentCell = Grid.Rows[1].Cells[2];
            AnswerNextMessageBox(DialogResult.No);
            editor.DeleteSelectedLine();

            // With nothing selected, delete must show no box, since no answer is queued for it.
            Grid.ClearSelection();
            editor.DeleteSelectedLine();
            Assert.Equal(3, lyrics.Count);
            Assert.Equal(0, modified);
        }

        [Fact]
        public void DeletingReportsTheRowSelectedAfterwards()
        {
            // Creating the control first gives the grid a handle while rows are selected and
            // deleted.
            editor.CreateControl();
            Grid.CurrentCell = Grid.Rows[2].Cells[2];
            var selections = new List<int>();
            editor.SelectionChanged += selections.Add;
            AnswerNextMessageBox(DialogResult.Yes);
            editor.DeleteSelectedLine();

            Assert.Equal(2, lyrics.Count);
            // Exactly one SelectionChanged is raised, and it carries the index of the row selected
            // after the deletion.
            Assert.Equal(new[] { Grid.SelectedRows[0].Index }, selections);
        }

        [Fact]
        public void FollowsTheLanguage()
        {
            try
            {
                LocalizationManager.SetLanguage("it");
                // Headers must be the localized strings for their keys, looked up after the
                // switch.
                Assert.Equal(new[] { "Time", "End", "TextColumn" }.Select(LocalizationManager.Get), Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(LocalizationManager.Get("InsertBelow"), Grid.ContextMenuStrip.Items[0].Text);
            }
            finally
            {
                // The language is shared by all tests, so English is restored even when an assert
                // fails.
                LocalizationManager.SetLanguage("en");
            }
        }

        [Fact]
        public void SyncMarkDoesNotChangeTheSelection()
        {
            int selections = 0;
            editor.SelectionChanged += i => selections++;
            // Moving the sync mark this way must raise no SelectionChanged at all.
            editor.SetSyncIndexWithoutSelect(2);
            editor.SetSyncIndexWithoutSelect(1);
            Assert.Equal(0, selections);

            editor.SetSyncIndex(2);
            Assert.Equal(2, Grid.SelectedRows[0].Index);
            Assert.True(selections > 0);
        }

        public void Dispose() => editor.Dispose();
    }
}
