/*
 * Checks the main window: its free-edition title and menus, how the menus follow a language
 * switch, and that the two reset prompts differ. It also checks that a failed save keeps the
 * unsaved project on New and on closing, and how long lyric lines are word-wrapped. Private
 * members are reached by reflection through their names. Renaming project, NewProject,
 * MainForm_FormClosing or ApplyWordWrap therefore breaks these tests. Each test that switches the
 * language puts English back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CdgCreator.Localization;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    [Collection("Language")]
    public class MainFormTests
    {
        [Fact]
        public void OpensAsTheFreeEditionAndFollowsTheLanguage()
        {
            using (var form = new MainForm())
            {
                Assert.Equal(LocalizationManager.Get("AppTitleFree"), form.Text);
                // In menu text "&&" shows one literal ampersand, while a single "&" marks the
                // access key.
                Assert.Equal(new[] { "&File", "&Edit", "&Tools", "Help&&Upgrade" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));

                int changed = 0;
                Action onChange = () => changed++;
                // LanguageChanged is static, so the handler is removed in finally to stop it
                // outliving the test.
                LocalizationManager.LanguageChanged += onChange;
                try
                {
                    LocalizationManager.SetLanguage("it");
                    Assert.Equal(1, changed);
                    Assert.Equal("it", LocalizationManager.CurrentLanguage);
                    // The Italian string differs from the English one, so the asserts below really
                    // test a change of text.
                    Assert.NotEqual("Auto-pagination", LocalizationManager.Get("AutoPagination"));
                    var tools = (ToolStripMenuItem)form.MainMenuStrip.Items[2];
                    // Items 2 and 3 of the Tools menu must be retitled in place, without
                    // rebuilding the form.
                    Assert.Equal(LocalizationManager.Get("AutoPagination"), tools.DropDownItems[2].Text);
                    Assert.Equal(LocalizationManager.Get("Language"), tools.DropDownItems[3].Text);
                }
                finally
                {
                    LocalizationManager.SetLanguage("en");
                    LocalizationManager.LanguageChanged -= onChange;
                }
            }
        }

        [Fact]
        public void ResetProjectPromptIsNotTheSettingsPrompt()
        {
            try
            {
                foreach (string language in new[] { "en", "it", "es" })
                {
                    LocalizationManager.SetLanguage(language);
                    // In each language the two prompts must differ, and the lookup must give text
                    // other than the key name itself.
                    Assert.NotEqual(LocalizationManager.Get("ResetConfirm"), LocalizationManager.Get("ResetProjectConfirm"));
                    Assert.NotEqual("ResetProjectConfirm", LocalizationManager.Get("ResetProjectConfirm"));
                }
            }
            finally
            {
                LocalizationManager.SetLanguage("en");
            }
        }

        [Fact]
        public void KeepsTheUnsavedProjectWhenItsSaveFails()
        {
            FieldInfo projectField = typeof(MainForm).GetField("project", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var form = new MainForm())
            {
                var project = (CdgProject)projectField.GetValue(form);
                // The path sits in a Guid-named folder that is never created, so writing the
                // project there fails.
                project.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "song.cdgproj");
                project.IsDirty = true;

                // Yes to saving, then OK to the error
                LyricsEditorControlTests.AnswerNextMessageBox(DialogResult.Yes, DialogResult.OK);
                // NewProject is private, so it is called through reflection with no arguments.
                typeof(MainForm).GetMethod("NewProject", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                // The failed save must leave the same dirty project object in place.
                Assert.Same(project, projectField.GetValue(form));

                var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                LyricsEditorControlTests.AnswerNextMessageBox(DialogResult.Yes, DialogResult.OK);
                // The closing handler is called directly, with the form as sender and args whose
                // Cancel starts false.
                typeof(MainForm).GetMethod("MainForm_FormClosing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, closing });
                // Cancel set to true means the window stays open, keeping the unsaved project.
                Assert.True(closing.Cancel);
            }
        }

        [Fact]
        public void WordWrapSplitsLongLinesAndKeepsTheSyncOnTheFirstPiece()
        {
            var lyrics = new List<LyricLine>
            {
                new LyricLine("one two three four five six", TimeSpan.FromSeconds(10)) { IsPageStart = true },
                new LyricLine("abcdefghijkl mnopqrstuvw", TimeSpan.Zero),
                new LyricLine("short line", TimeSpan.FromSeconds(20))
            };
            MethodInfo wrap = typeof(MainForm).GetMethod("ApplyWordWrap", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var form = new MainForm())
            {
                // The list and the two integers are passed straight to the private method, which
                // returns a new list.
                var result = (List<LyricLine>)wrap.Invoke(form, new object[] { lyrics, 4, 21 });

                // "one two three four five six" breaks at a space into two pieces, and
                // "abcdefghijkl mnopqrstuvw" breaks at its one space; "short line" stays whole.
                Assert.Equal(new[] { "one two three four", "five six", "abcdefghijkl", "mnopqrstuvw", "short line" }, result.Select(l => l.Text));
                // Only the first piece of a split line keeps its start time, and later pieces get
                // zero.
                Assert.Equal(new[] { 10.0, 0, 0, 0, 20 }, result.Select(l => l.StartTime.TotalSeconds));
                // The page-start mark also stays on the first piece only.
                Assert.Equal(new[] { true, false, false, false, false }, result.Select(l => l.IsPageStart));
            }
        }
    }
}
