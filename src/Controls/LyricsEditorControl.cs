/*
 * Shows a list of lyric lines in a grid, one row per line with its start, end and text, and edits
 * that list in place. The list passed to SetLyrics is kept by reference, and text typed into the
 * grid is written back to its item. Insert, delete and clear-sync change the list, update the rows
 * through RefreshList and then raise LyricsModified. The refreshing flag silences the grid's own
 * events while code writes the cells, so a rebuild reports SelectionChanged only once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CdgCreator.Localization;
using CdgCreator.Models;
using CdgCreator.UI;

namespace CdgCreator.Controls
{
    /// <summary>
    /// Editor delle righe di testo: una riga della griglia per ogni LyricLine (inizio, fine, testo).
    /// </summary>
    public class LyricsEditorControl : UserControl
    {
        private const int COL_TIME = 0;
        private const int COL_END = 1;
        private const int COL_TEXT = 2;

        private readonly DataGridView grid;
        /// <summary>
        /// Held by reference, not copied, so Lyrics returns the same list the caller passed in.
        /// </summary>
        private List<LyricLine> lyrics = new List<LyricLine>();
        private int syncIndex = -1;
        /// <summary>
        /// True while code is writing rows; while set, it suppresses SelectionChanged and the
        /// write-back of text.
        /// </summary>
        private bool refreshing;

        public List<LyricLine> Lyrics => lyrics;

        public event Action<int> SelectionChanged;
        public event Action<List<LyricLine>> LyricsModified;
        public event Action PasteLyricsFromClipboard;

        public LyricsEditorControl()
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                RowTemplate = { Height = 30 }
            };
            grid.Columns.Add("Time", "");
            grid.Columns.Add("End", "");
            grid.Columns.Add("Text", "");
            foreach (DataGridViewColumn column in grid.Columns)
            {
                // Le righe restano sempre nell'ordine del brano
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            // Only the text column can be edited; the times come from the sync and are only
            // displayed.
            grid.Columns[COL_TIME].ReadOnly = true;
            grid.Columns[COL_END].ReadOnly = true;
            grid.Columns[COL_TIME].Width = 80;
            grid.Columns[COL_END].Width = 80;
            grid.Columns[COL_TEXT].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.CellValueChanged += Grid_CellValueChanged;
            grid.SelectionChanged += (s, e) =>
            {
                if (!refreshing) SelectionChanged?.Invoke(SelectedIndex);
            };

            // The items start with no text and are labelled by position in UpdateLocalizedTexts,
            // so their order here must match that method.
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("", null, (s, e) => InsertLineBelow());
            menu.Items.Add("", null, (s, e) => DeleteSelectedLine());
            menu.Items.Add("", null, (s, e) => PasteLyricsFromClipboard?.Invoke());
            grid.ContextMenuStrip = menu;

            Controls.Add(grid);
            UpdateLocalizedTexts();
            LocalizationManager.LanguageChanged += UpdateLocalizedTexts;
        }

        private void UpdateLocalizedTexts()
        {
            grid.Columns[COL_TIME].HeaderText = LocalizationManager.Get("Time");
            grid.Columns[COL_END].HeaderText = LocalizationManager.Get("End");
            grid.Columns[COL_TEXT].HeaderText = LocalizationManager.Get("TextColumn");
            grid.ContextMenuStrip.Items[0].Text = LocalizationManager.Get("InsertBelow");
            grid.ContextMenuStrip.Items[1].Text = LocalizationManager.Get("Delete");
            grid.ContextMenuStrip.Items[2].Text = LocalizationManager.Get("PasteLyrics");
            grid.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes from the static event so that the event no longer holds on to this
            // control.
            if (disposing) LocalizationManager.LanguageChanged -= UpdateLocalizedTexts;
            base.Dispose(disposing);
        }

        private int SelectedIndex => grid.SelectedRows.Count > 0 ? grid.SelectedRows[0].Index : -1;

        public void SetLyrics(List<LyricLine> lyrics)
        {
            this.lyrics = lyrics;
            syncIndex = -1;
            // Set before the rows are cleared so that removing them does not report a selection;
            // passing true makes RefreshList report the selection once.
            refreshing = true;
            grid.Rows.Clear();
            RefreshList(true);
        }

        /// <summary>
        /// Aggiorna le righe; se la griglia viene ricostruita, segnala la riga selezionata dopo.
        /// </summary>
        public void RefreshList(bool rebuilt = false)
        {
            refreshing = true;
            // Rows are rebuilt only when their count differs from the list, for example 5 rows for
            // 6 lines after an insert; editing a text keeps the rows and the selection. Rows.Add
            // is skipped for zero lines because it needs at least one row.
            if (grid.Rows.Count != lyrics.Count)
            {
                rebuilt = true;
                grid.Rows.Clear();
                if (lyrics.Count > 0) grid.Rows.Add(lyrics.Count);
            }
            for (int i = 0; i < lyrics.Count; i++)
            {
                DataGridViewCellCollection cells = grid.Rows[i].Cells;
                cells[COL_TIME].Value = FormatTime(lyrics[i].StartTime);
                cells[COL_END].Value = FormatTime(lyrics[i].EndTime);
                cells[COL_TEXT].Value = lyrics[i].Text;
            }
            refreshing = false;
            if (rebuilt) SelectionChanged?.Invoke(SelectedIndex);
        }

        public void InsertLineBelow()
        {
            // With row 2 selected, the new line goes to index 3; with no row selected, it is added
            // at the end.
            int index = SelectedIndex < 0 ? lyrics.Count : SelectedIndex + 1;
            lyrics.Insert(index, new LyricLine());
            RefreshList();
            // Moving the current cell selects the new row, and because refreshing is now false
            // this raises SelectionChanged.
            grid.CurrentCell = grid.Rows[index].Cells[COL_TEXT];
            LyricsModified?.Invoke(lyrics);
        }

        public void DeleteSelectedLine()
        {
            int index = SelectedIndex;
            if (index < 0) return;

            DialogResult result = MessageBox.Show(
                LocalizationManager.Get("DeleteLineConfirm", lyrics[index].Text),
                LocalizationManager.Get("Confirm"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                lyrics.RemoveAt(index);
                RefreshList();
                LyricsModified?.Invoke(lyrics);
            }
        }

        public void ClearSync()
        {
            // Zero times count as not synced and show as blank cells.
            foreach (var line in lyrics)
            {
                line.StartTime = TimeSpan.Zero;
                line.EndTime = TimeSpan.Zero;
            }
            RefreshList();
            LyricsModified?.Invoke(lyrics);
        }

        public void SetSyncIndex(int index)
        {
            SetSyncIndexWithoutSelect(index);
            if (index >= 0 && index < grid.Rows.Count)
            {
                // Unlike SetSyncIndexWithoutSelect, this also moves the selection, which raises
                // SelectionChanged.
                grid.CurrentCell = grid.Rows[index].Cells[COL_TEXT];
            }
        }

        public void SetSyncIndexWithoutSelect(int index)
        {
            // An index outside the rows, such as -1, only clears the old highlight; Color.Empty
            // puts the row back to the grid's default colour.
            if (syncIndex >= 0 && syncIndex < grid.Rows.Count)
            {
                grid.Rows[syncIndex].DefaultCellStyle.BackColor = Color.Empty;
                grid.InvalidateRow(syncIndex);
            }
            syncIndex = index;
            if (index >= 0 && index < grid.Rows.Count)
            {
                grid.Rows[index].DefaultCellStyle.BackColor = ModernTheme.AccentOrangePressed;
                grid.InvalidateRow(index);
                // Scrolls the grid so the sync row is the first row shown.
                grid.FirstDisplayedScrollingRowIndex = index;
            }
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores writes made by RefreshList, the header row and the read-only time columns.
            if (refreshing || e.RowIndex < 0 || e.ColumnIndex != COL_TEXT) return;

            // A cleared cell holds null, which is stored as an empty string.
            lyrics[e.RowIndex].Text = grid.Rows[e.RowIndex].Cells[COL_TEXT].Value as string ?? "";
            LyricsModified?.Invoke(lyrics);
        }

        private static string FormatTime(TimeSpan time)
        {
            // For example, 83.5 s shows as 01:23.500. mm is only the minutes part, so whole hours
            // are not shown.
            return time == TimeSpan.Zero ? "" : time.ToString(@"mm\:ss\.fff");
        }
    }
}
