/*
 * Runs the main window of a CDG karaoke editor. It owns one CdgProject and one AudioPlayer and
 * wires them to a lyrics editor, a CDG preview, a player bar and a sync panel. Audio and lyrics
 * are loaded into both the project and the editor. During a sync session, each SET press (button
 * or Space) stamps the current playback position onto the next lyric line while the preview
 * follows the stamped line. GenerateCdg then copies the editor's lines back into the project and
 * passes it to CdgEncoder. InitializeComponent must run before InitializeProject, because the
 * latter calls into previewControl and lyricsEditor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using CdgCreator.Models;
using CdgCreator.Audio;
using CdgCreator.Controls;
using CdgCreator.Dialogs;
using CdgCreator.Engine;
using CdgCreator.Helpers;
using CdgCreator.Localization;
using CdgCreator.UI;

namespace CdgCreator
{
    /// <summary>
    /// Everything is driven from the UI thread; audio and encoder callbacks are marshalled back
    /// with Invoke before any control is touched.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Replaced as a whole by InitializeProject and OpenProject, so code must always read this
        /// field rather than cache the object.
        /// </summary>
        private CdgProject project;
        private AudioPlayer audioPlayer;
        /// <summary>
        /// True from StartSync until StopSync; it gates the Space key, SyncCurrentLine, and preview
        /// updates from playback position events.
        /// </summary>
        private bool isSyncing;
        /// <summary>
        /// Stays false until the first SET of a session, so the preview first shows the page with
        /// no highlighted line.
        /// </summary>
        private bool syncStarted;
        /// <summary>
        /// Index of the next line SET will stamp; once it reaches the lyric count the session
        /// completes.
        /// </summary>
        private int syncLineIndex;

        // UI Controls
        private MenuStrip menuStrip;
        private ToolStrip toolStrip;
        private StatusStrip statusStrip;
        private SplitContainer splitMain;
        private SplitContainer splitLeft;
        private CdgPreviewControl previewControl;
        private LyricsEditorControl lyricsEditor;
        private Panel playerPanel;
        private ModernButton btnPlay, btnPause, btnStop;
        private TrackBar trackPosition;
        private Label lblPosition, lblDuration;
        private Panel syncPanel;
        private ModernButton btnStartSync, btnStopSync, btnSetSync, btnLoadAudio, btnLoadLyrics, btnReset, btnSaveCdg;
        private Label lblSyncStatus, lblSyncInfo;
        private ToolStripStatusLabel statusLabel;
        private ToolStripProgressBar progressBar;
        private ToolStripMenuItem fileMenu, editMenu, toolsMenu, helpMenu;
        private ToolStripMenuItem mnuLanguage, mnuEnglish, mnuItalian, mnuSpanish;
        private ModernGroupBox previewGroup, lyricsGroup;
        /// <summary>
        /// The most recently stamped line during sync, or -1 before the first SET;
        /// UpdatePreviewDuringSync highlights this line.
        /// </summary>
        private int highlightLineIndex = -1;
        /// <summary>
        /// Shared by the sync preview, selection preview and UpdatePreview; each caller sets the
        /// total line count before asking for window lines, because the lyric count can change
        /// between calls.
        /// </summary>
        private SlidingWindowManager slidingWindow = new SlidingWindowManager();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters: controls first, then a project that uses them, then UpdateUI, which reads
        /// both project and audioPlayer.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            InitializeProject();
            UpdateUI();
            // Subscribed last so the handler only runs once every control it relabels exists.
            LocalizationManager.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Builds strips, layout, player and sync panels in that order, then creates the audio
        /// player. The Load handler fixes splitter positions because real sizes are known only
        /// after layout. Each distance is capped so the second panel keeps its minimum plus 10
        /// pixels. For example, a splitMain height of 400 gives min(450, 400-100-10) = 290. The
        /// 250-pixel minimums for splitLeft are set only after the distance, so they cannot reject
        /// it. The theme is applied after all controls are added so it reaches them, and the panel
        /// colours are then set over it.
        /// </summary>
        private void InitializeComponent()
        {
            // Main Form Setup
            Text = GetAppTitle();
            Size = new Size(1200, 800);
            MinimumSize = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            KeyDown += MainForm_KeyDown;
            FormClosing += MainForm_FormClosing;

            // MenuStrip
            CreateMenuStrip();

            // ToolStrip
            CreateToolStrip();

            // StatusStrip
            CreateStatusStrip();

            // Main Layout: SplitContainer orizzontale
            CreateMainLayout();

            // Player Panel - in Panel2 di splitMain (prima StatusStrip, poi Player)
            CreatePlayerPanel();

            // Sync Panel - in Panel2 di splitMain (prima Player, poi Sync)
            CreateSyncPanel();

            // Audio Player
            audioPlayer = new AudioPlayer();
            audioPlayer.PositionChanged += AudioPlayer_PositionChanged;
            audioPlayer.PlaybackEnded += AudioPlayer_PlaybackEnded;
            Load += (s, e) =>
            {
                // Impostazioni degli splitters dopo il layout - clamp per evitare errori se form troppo piccola
                splitMain.SplitterDistance = Math.Min(450, splitMain.Height - splitMain.Panel2MinSize - 10);
                splitLeft.SplitterDistance = Math.Min(400, splitLeft.Width - splitLeft.Panel2MinSize - 10);
                splitLeft.Panel1MinSize = 250;
                splitLeft.Panel2MinSize = 250;
            };

            // Apply modern theme - IMPORTANTE: dopo tutti i controlli aggiunti
            ModernTheme.ApplyToForm(this);

            // Personalizza colori dei pannelli dopo l'applicazione del tema
            // Applica anche ai pannelli Panel1/Panel2 degli SplitContainer per evitare sfondo bianco
            syncPanel.BackColor = ModernTheme.BackgroundMedium;
            playerPanel.BackColor = ModernTheme.BackgroundMedium;
            splitMain.Panel1.BackColor = ModernTheme.BackgroundDark;
            splitMain.Panel2.BackColor = ModernTheme.BackgroundDark;
            splitLeft.Panel1.BackColor = ModernTheme.BackgroundDark;
            splitLeft.Panel2.BackColor = ModernTheme.BackgroundDark;
        }

        /// <summary>
        /// Called on every UpdateUI, so the title follows the license state after an upgrade.
        /// </summary>
        private string GetAppTitle()
        {
            return LicenseManager.IsPro ? LocalizationManager.Get("AppTitle") : LocalizationManager.Get("AppTitleFree");
        }

        /// <summary>
        /// UpdateAllLocalizedTexts relabels items by position, so this order is a contract with it.
        /// File has separators at 4, 7 and 10, Edit at 2 and 4, and Tools at 1. Adding, removing or
        /// moving an item here means updating those indexes. Otherwise a label lands on the wrong
        /// item, or a cast hits a separator and throws.
        /// </summary>
        private void CreateMenuStrip()
        {
            menuStrip = new MenuStrip();

            // File Menu
            fileMenu = new ToolStripMenuItem(LocalizationManager.Get("MenuFile"));
            fileMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("NewProject"), null, (s, e) => NewProject()));
            ToolStripMenuItem openItem = new ToolStripMenuItem(LocalizationManager.Get("OpenProject"), null, (s, e) => OpenProject());
            openItem.ShortcutKeys = Keys.O | Keys.Control;
            fileMenu.DropDownItems.Add(openItem);
            ToolStripMenuItem saveItem = new ToolStripMenuItem(LocalizationManager.Get("SaveProject"), null, (s, e) => SaveProject());
            saveItem.ShortcutKeys = Keys.S | Keys.Control;
            fileMenu.DropDownItems.Add(saveItem);
            fileMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("SaveProjectAs"), null, (s, e) => SaveProjectAs()));
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem loadAudioItem = new ToolStripMenuItem(LocalizationManager.Get("LoadAudio"), null, (s, e) => LoadAudio());
            loadAudioItem.ShortcutKeys = Keys.A | Keys.Control;
            fileMenu.DropDownItems.Add(loadAudioItem);
            ToolStripMenuItem loadLyricsItem = new ToolStripMenuItem(LocalizationManager.Get("LoadLyrics"), null, (s, e) => LoadLyrics());
            loadLyricsItem.ShortcutKeys = Keys.L | Keys.Control;
            fileMenu.DropDownItems.Add(loadLyricsItem);
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem generateCdgItem = new ToolStripMenuItem(LocalizationManager.Get("GenerateCDG"), null, (s, e) => GenerateCdg());
            generateCdgItem.ShortcutKeys = Keys.G | Keys.Control;
            fileMenu.DropDownItems.Add(generateCdgItem);
            fileMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("ExportLRC"), null, (s, e) => ExportLrc()));
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("Exit"), null, (s, e) => Close()));

            menuStrip.Items.Add(fileMenu);

            // Edit Menu
            editMenu = new ToolStripMenuItem(LocalizationManager.Get("MenuEdit"));
            ToolStripMenuItem addLineItem = new ToolStripMenuItem(LocalizationManager.Get("AddLine"), null, (s, e) => lyricsEditor.InsertLineBelow());
            addLineItem.ShortcutKeys = Keys.Insert;
            editMenu.DropDownItems.Add(addLineItem);
            ToolStripMenuItem deleteLineItem = new ToolStripMenuItem(LocalizationManager.Get("DeleteLine"), null, (s, e) => lyricsEditor.DeleteSelectedLine());
            deleteLineItem.ShortcutKeys = Keys.Delete;
            editMenu.DropDownItems.Add(deleteLineItem);
            editMenu.DropDownItems.Add(new ToolStripSeparator());
            editMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("ClearSync"), null, (s, e) => ClearSync()));
            editMenu.DropDownItems.Add(new ToolStripSeparator());
            editMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("PasteLyrics"), null, (s, e) => PasteLyricsFromClipboard()));

            menuStrip.Items.Add(editMenu);

            // Tools Menu
            toolsMenu = new ToolStripMenuItem(LocalizationManager.Get("MenuTools"));
            ToolStripMenuItem settingsItem = new ToolStripMenuItem(LocalizationManager.Get("CDGSettings"), null, (s, e) => ShowSettings());
            settingsItem.ShortcutKeys = Keys.F2;
            toolsMenu.DropDownItems.Add(settingsItem);
            toolsMenu.DropDownItems.Add(new ToolStripSeparator());
            toolsMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("AutoPagination"), null, (s, e) => AutoPaginate()));

            // Language submenu
            mnuLanguage = new ToolStripMenuItem(LocalizationManager.Get("Language"));
            mnuEnglish = new ToolStripMenuItem(LocalizationManager.Get("English"), null, (s, e) => SetLanguage("en"));
            mnuItalian = new ToolStripMenuItem(LocalizationManager.Get("Italian"), null, (s, e) => SetLanguage("it"));
            mnuSpanish = new ToolStripMenuItem(LocalizationManager.Get("Spanish"), null, (s, e) => SetLanguage("es"));
            mnuLanguage.DropDownItems.Add(mnuEnglish);
            mnuLanguage.DropDownItems.Add(mnuItalian);
            mnuLanguage.DropDownItems.Add(mnuSpanish);
            // Needs all three language items to exist, since it sets the Checked state of each.
            UpdateLanguageCheckmarks();
            toolsMenu.DropDownItems.Add(mnuLanguage);

            menuStrip.Items.Add(toolsMenu);

            // Help Menu
            helpMenu = new ToolStripMenuItem("Help&&Upgrade");
            // The menu title above uses && to show a literal ampersand instead of an access-key
            // marker; the title and the Upgrade PRO item are fixed strings that language changes
            // do not touch.
            helpMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("QuickGuide"), null, (s, e) => ShowHelp()));
            helpMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("About"), null, (s, e) => ShowAbout()));
            helpMenu.DropDownItems.Add(new ToolStripMenuItem(LocalizationManager.Get("Support"), null, (s, e) => ShowSupport()));
            helpMenu.DropDownItems.Add(new ToolStripSeparator());
            helpMenu.DropDownItems.Add(new ToolStripMenuItem("Upgrade PRO", null, (s, e) => ShowUpgrade()));
            menuStrip.Items.Add(helpMenu);

            MainMenuStrip = menuStrip;
            Controls.Add(menuStrip);
        }

        /// <summary>
        /// Only forwards the code; the UI is refreshed when LocalizationManager raises
        /// LanguageChanged, which reaches OnLanguageChanged.
        /// </summary>
        private void SetLanguage(string langCode)
        {
            LocalizationManager.SetLanguage(langCode);
        }

        /// <summary>
        /// Exactly one item is checked when the current code is en, it or es; any other code leaves
        /// all three unchecked.
        /// </summary>
        private void UpdateLanguageCheckmarks()
        {
            string current = LocalizationManager.CurrentLanguage;
            mnuEnglish.Checked = (current == "en");
            mnuItalian.Checked = (current == "it");
            mnuSpanish.Checked = (current == "es");
        }

        private void OnLanguageChanged()
        {
            UpdateAllLocalizedTexts();
            UpdateLanguageCheckmarks();
        }

        /// <summary>
        /// Starts with UpdateUI so the window title is rebuilt from the new language. The menu
        /// indexes below skip separator positions and must match the construction order in
        /// CreateMenuStrip.
        /// </summary>
        private void UpdateAllLocalizedTexts()
        {
            // Update title
            UpdateUI();

            // Update menus
            fileMenu.Text = LocalizationManager.Get("MenuFile");
            editMenu.Text = LocalizationManager.Get("MenuEdit");
            toolsMenu.Text = LocalizationManager.Get("MenuTools");

            // File menu items
            ((ToolStripMenuItem)fileMenu.DropDownItems[0]).Text = LocalizationManager.Get("NewProject");
            ((ToolStripMenuItem)fileMenu.DropDownItems[1]).Text = LocalizationManager.Get("OpenProject");
            ((ToolStripMenuItem)fileMenu.DropDownItems[2]).Text = LocalizationManager.Get("SaveProject");
            ((ToolStripMenuItem)fileMenu.DropDownItems[3]).Text = LocalizationManager.Get("SaveProjectAs");
            ((ToolStripMenuItem)fileMenu.DropDownItems[5]).Text = LocalizationManager.Get("LoadAudio");
            ((ToolStripMenuItem)fileMenu.DropDownItems[6]).Text = LocalizationManager.Get("LoadLyrics");
            ((ToolStripMenuItem)fileMenu.DropDownItems[8]).Text = LocalizationManager.Get("GenerateCDG");
            ((ToolStripMenuItem)fileMenu.DropDownItems[9]).Text = LocalizationManager.Get("ExportLRC");
            ((ToolStripMenuItem)fileMenu.DropDownItems[11]).Text = LocalizationManager.Get("Exit");

            // Edit menu items
            ((ToolStripMenuItem)editMenu.DropDownItems[0]).Text = LocalizationManager.Get("AddLine");
            ((ToolStripMenuItem)editMenu.DropDownItems[1]).Text = LocalizationManager.Get("DeleteLine");
            ((ToolStripMenuItem)editMenu.DropDownItems[3]).Text = LocalizationManager.Get("ClearSync");
            ((ToolStripMenuItem)editMenu.DropDownItems[5]).Text = LocalizationManager.Get("PasteLyrics");

            // Tools menu items
            ((ToolStripMenuItem)toolsMenu.DropDownItems[0]).Text = LocalizationManager.Get("CDGSettings");
            ((ToolStripMenuItem)toolsMenu.DropDownItems[2]).Text = LocalizationManager.Get("AutoPagination");

            // Language submenu
            mnuLanguage.Text = LocalizationManager.Get("Language");
            mnuEnglish.Text = LocalizationManager.Get("English");
            mnuItalian.Text = LocalizationManager.Get("Italian");
            mnuSpanish.Text = LocalizationManager.Get("Spanish");

            // Help menu items
            ((ToolStripMenuItem)helpMenu.DropDownItems[0]).Text = LocalizationManager.Get("QuickGuide");
            ((ToolStripMenuItem)helpMenu.DropDownItems[1]).Text = LocalizationManager.Get("About");
            ((ToolStripMenuItem)helpMenu.DropDownItems[2]).Text = LocalizationManager.Get("Support");

            // Update group box titles
            previewGroup.Text = LocalizationManager.Get("CDGPreview");
            // Group boxes and buttons are held in fields, so they can be relabeled directly
            // instead of by index.
            lyricsGroup.Text = LocalizationManager.Get("LyricsPanel");

            // Update player controls
            btnPlay.Text = LocalizationManager.Get("Play");
            btnPause.Text = LocalizationManager.Get("Pause");
            btnStop.Text = LocalizationManager.Get("Stop");

            // Update sync panel
            lblSyncInfo.Text = LocalizationManager.Get("SyncInfo");
            // Only the button captions change; visibility and enabled states set by the sync and
            // load flow are left as they are.
            btnLoadAudio.Text = LocalizationManager.Get("LoadAudioBtn");
            btnLoadLyrics.Text = LocalizationManager.Get("LoadLyricsBtn");
            btnReset.Text = LocalizationManager.Get("ResetBtn");
            btnStartSync.Text = LocalizationManager.Get("StartSync");
            btnStopSync.Text = LocalizationManager.Get("StopSync");
            btnSetSync.Text = LocalizationManager.Get("SetButton");
            btnSaveCdg.Text = LocalizationManager.Get("SaveCDGBtn");

            // Update status bar
            statusLabel.Text = LocalizationManager.Get("Ready");
        }

        /// <summary>
        /// Leaves toolStrip null; nothing else in this form reads it.
        /// </summary>
        private void CreateToolStrip()
        {
            // ToolStrip removed - functionality available in menus
            toolStrip = null;
        }

        /// <summary>
        /// Spring makes the status label take the spare width, which pushes the progress bar to the
        /// right end; the bar stays hidden until DoGenerateCdg shows it.
        /// </summary>
        private void CreateStatusStrip()
        {
            statusStrip = new StatusStrip();

            statusLabel = new ToolStripStatusLabel(LocalizationManager.Get("Ready"))
            {
                Spring = true,
                TextAlign = ContentAlignment.MiddleLeft
            };

            progressBar = new ToolStripProgressBar
            {
                Visible = false,
                Width = 200
            };

            statusStrip.Items.Add(statusLabel);
            statusStrip.Items.Add(progressBar);

            Controls.Add(statusStrip);
        }

        /// <summary>
        /// splitMain's top panel holds splitLeft, with the preview on the left and the lyrics
        /// editor on the right. Its bottom panel receives the player and sync panels later.
        /// </summary>
        private void CreateMainLayout()
        {
            // Split principale orizzontale
            // Panel1 (superiore): preview + lyrics editor
            // Panel2 (inferiore): controlli player (in stile foobar)
            splitMain = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Horizontal
            };

            // The Load handler reads Panel2MinSize when it clamps the splitter distance, so
            // changing these values moves that clamp as well.
            splitMain.Panel1MinSize = 150;
            splitMain.Panel2MinSize = 100;

            // Split sinistro: preview
            splitLeft = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical
            };

            // Preview Control - con GroupBox moderno
            previewGroup = new ModernGroupBox
            {
                Text = LocalizationManager.Get("CDGPreview"),
                Dock = DockStyle.Fill
            };
            previewControl = new CdgPreviewControl
            {
                Dock = DockStyle.Fill
            };
            previewGroup.Controls.Add(previewControl);
            splitLeft.Panel1.Controls.Add(previewGroup);

            // Lyrics Editor - con GroupBox moderno
            lyricsGroup = new ModernGroupBox
            {
                Text = LocalizationManager.Get("LyricsPanel"),
                Dock = DockStyle.Fill
            };
            lyricsEditor = new LyricsEditorControl
            {
                Dock = DockStyle.Fill
            };
            lyricsEditor.SelectionChanged += LyricsEditor_SelectionChanged;
            lyricsEditor.LyricsModified += LyricsEditor_LyricsModified;
            // Paste requests from inside the editor are routed here so they go through the same
            // parsing and word wrap as the Edit menu command.
            lyricsEditor.PasteLyricsFromClipboard += PasteLyricsFromClipboard;
            lyricsGroup.Controls.Add(lyricsEditor);
            splitLeft.Panel2.Controls.Add(lyricsGroup);

            splitMain.Panel1.Controls.Add(splitLeft);

            // Bringing the filled container to the front makes it lay out last among the docked
            // controls, so it fills what the menu and status strips leave instead of sliding under
            // them.
            Controls.Add(splitMain);

            // Porta splitMain davanti a tutti per il layout
            splitMain.BringToFront();
        }

        /// <summary>
        /// Controls use fixed pixel positions. The track bar range 0..1000 stands for thousandths
        /// of the track length; AudioPlayer_PositionChanged and TrackPosition_Scroll convert
        /// between that scale and milliseconds.
        /// </summary>
        private void CreatePlayerPanel()
        {
            // Player in bottom panel (sempre visibile stile foobar)
            playerPanel = new Panel
            {
                Height = 60,
                Dock = DockStyle.Bottom,
                Padding = new Padding(10, 5, 10, 5)
            };

            btnPlay = new ModernButton
            {
                Text = LocalizationManager.Get("Play"),
                IconText = "▶",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Success,
                Width = 90,
                Height = 32,
                Location = new Point(10, 15)
            };
            btnPlay.Click += (s, e) => PlayAudio();

            btnPause = new ModernButton
            {
                Text = LocalizationManager.Get("Pause"),
                IconText = "⏸",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Warning,
                Width = 90,
                Height = 32,
                Location = new Point(110, 15)
            };
            btnPause.Click += (s, e) => PauseAudio();

            btnStop = new ModernButton
            {
                Text = LocalizationManager.Get("Stop"),
                IconText = "■",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Danger,
                Width = 90,
                Height = 32,
                Location = new Point(210, 15)
            };
            btnStop.Click += (s, e) => StopAudio();

            lblPosition = new Label
            {
                Text = "00:00",
                Location = new Point(310, 18),
                AutoSize = true
            };

            // The track bar only sends seeks from Scroll, which fires for user moves, so setting
            // Value from position updates does not loop back into a seek.
            trackPosition = new TrackBar
            {
                Location = new Point(360, 16),
                Width = 400,
                Minimum = 0,
                Maximum = 1000,
                TickFrequency = 100,
                TickStyle = TickStyle.None,
                AutoSize = false,
                Height = 25,
                BackColor = ModernTheme.BackgroundMedium
            };
            trackPosition.Scroll += TrackPosition_Scroll;

            lblDuration = new Label
            {
                Text = "/ 00:00",
                Location = new Point(770, 18),
                AutoSize = true
            };

            playerPanel.Controls.AddRange(new Control[] { btnPlay, btnPause, btnStop, lblPosition, trackPosition, lblDuration });

            splitMain.Panel2.Controls.Add(playerPanel);
        }

        /// <summary>
        /// Docked at the top of splitMain's lower panel while the player panel is docked at the
        /// bottom, so the two stack instead of overlapping.
        /// </summary>
        private void CreateSyncPanel()
        {
            // Sync panel nella parte superiore di Panel2 (stile foobar)
            syncPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                Padding = new Padding(10)
            };

            lblSyncInfo = new Label
            {
                Text = LocalizationManager.Get("SyncInfo"),
                Location = new Point(10, 10),
                AutoSize = true
            };

            btnLoadAudio = new ModernButton
            {
                Text = LocalizationManager.Get("LoadAudioBtn"),
                IconText = "🎵",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Secondary,
                Width = 140,
                Height = 32,
                Location = new Point(10, 35)
            };
            btnLoadAudio.Click += (s, e) => LoadAudio();

            btnLoadLyrics = new ModernButton
            {
                Text = LocalizationManager.Get("LoadLyricsBtn"),
                IconText = "📝",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Secondary,
                Width = 140,
                Height = 32,
                Location = new Point(160, 35)
            };
            btnLoadLyrics.Click += (s, e) => LoadLyrics();

            // Starts disabled; LoadAudio and LoadLyrics enable it, while NewProject and
            // ResetProject disable it again.
            btnReset = new ModernButton
            {
                Text = LocalizationManager.Get("ResetBtn"),
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Secondary,
                Width = 90,
                Height = 32,
                Location = new Point(310, 35),
                Enabled = false
            };
            btnReset.Click += (s, e) => ResetProject();

            btnStartSync = new ModernButton
            {
                Text = LocalizationManager.Get("StartSync"),
                IconText = "▶",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Success,
                Width = 140,
                Height = 36,
                Location = new Point(10, 72)
            };
            btnStartSync.Click += (s, e) => StartSync();

            btnStopSync = new ModernButton
            {
                Text = LocalizationManager.Get("StopSync"),
                IconText = "■",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Danger,
                Width = 140,
                Height = 36,
                Location = new Point(160, 72),
                Enabled = false
            };
            btnStopSync.Click += (s, e) => StopSync();

            // Hidden until StartSync shows it; its click does the same as the Space key during
            // sync.
            btnSetSync = new ModernButton
            {
                Text = LocalizationManager.Get("SetButton"),
                IconText = "⚡",
                ShowIcon = true,
                ButtonStyle = ModernButton.ModernButtonStyle.Warning,
                Width = 90,
                Height = 36,
                Location = new Point(310, 72),
                Visible = false
            };
            btnSetSync.Click += (s, e) => SyncCurrentLine();

            // Shown by StopSync and hidden by StartSync, NewProject and ResetProject; it runs the
            // same path as the Generate CDG menu item.
            btnSaveCdg = new ModernButton
            {
                Text = LocalizationManager.Get("SaveCDGBtn"),
                IconText = "💾",
                ShowIcon = false,
                ButtonStyle = ModernButton.ModernButtonStyle.Success,
                Width = 120,
                Height = 36,
                Location = new Point(410, 72),
                Visible = false
            };
            btnSaveCdg.Click += (s, e) => GenerateCdg();

            lblSyncStatus = new Label
            {
                Text = "",
                Location = new Point(510, 80),
                AutoSize = true,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };

            syncPanel.Controls.AddRange(new Control[] { lblSyncInfo, btnLoadAudio, btnLoadLyrics, btnReset, btnStartSync, btnStopSync, btnSetSync, btnSaveCdg, lblSyncStatus });

            // Aggiunto in ultimo (Panel2 impilato sopra Player)
            splitMain.Panel2.Controls.Add(syncPanel);
        }

        /// <summary>
        /// CDG settings come from a store kept apart from project files, so a new project starts
        /// with the last saved settings. The project is replaced, but audioPlayer is not touched
        /// here; NewProject closes it separately. The editor receives the new project's Lyrics
        /// list.
        /// </summary>
        private void InitializeProject()
        {
            // Carica impostazioni CDG da file separato
            var cdgSettings = SettingsManager.LoadSettings();

            project = new CdgProject
            {
                Settings = cdgSettings
            };

            // Inizializza preview con le impostazioni caricate
            previewControl.Initialize(project.Settings);
            lyricsEditor.SetLyrics(project.Lyrics);
        }

        #region Event Handlers

        /// <summary>
        /// A Yes answer saves first, and Cancel leaves everything as it was. The checks below treat
        /// a project that is still dirty after SaveProject as a cancelled or failed save.
        /// </summary>
        private void NewProject()
        {
            if (project.IsDirty)
            {
                DialogResult result = MessageBox.Show(
                    LocalizationManager.Get("SaveCurrentProject"),
                    LocalizationManager.Get("NewProject"),
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Cancel)
                    return;

                if (result == DialogResult.Yes)
                {
                    SaveProject();
                    // Salvataggio annullato o fallito: il progetto resta aperto
                    if (project.IsDirty)
                        return;
                }
            }

            // The fresh project replaces the old one before the player is closed, and the load
            // buttons return to their starting state.
            InitializeProject();
            audioPlayer.Close();
            btnSaveCdg.Visible = false;
            btnLoadAudio.Enabled = true;
            btnLoadLyrics.Enabled = true;
            btnReset.Enabled = false;
            UpdateUI();
            SetStatus(LocalizationManager.Get("NewProjectCreated"));
        }

        /// <summary>
        /// Unlike NewProject, this keeps the same project object, its settings and its file path;
        /// only audio, duration and lyrics are emptied. The project is then marked clean.
        /// </summary>
        private void ResetProject()
        {
            DialogResult result = MessageBox.Show(
                LocalizationManager.Get("ResetProjectConfirm"),
                LocalizationManager.Get("Confirm"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                audioPlayer.Close();
                project.AudioFilePath = "";
                project.DurationMs = 0;
                project.Lyrics.Clear();
                // The editor receives its own new empty list, so it and project.Lyrics are
                // separate objects until LyricsModified or a save copies the editor's list back.
                lyricsEditor.SetLyrics(new List<LyricLine>());
                btnLoadAudio.Enabled = true;
                btnLoadLyrics.Enabled = true;
                btnReset.Enabled = false;
                btnSaveCdg.Visible = false;
                previewControl.Clear();
                project.IsDirty = false;
                UpdateUI();
                SetStatus(LocalizationManager.Get("ProjectReset"));
            }
        }

        private void OpenProject()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = LocalizationManager.Get("FilterCDGProjects");
                ofd.Title = LocalizationManager.Get("TitleOpenProject");

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // If Load throws, the field still holds the previous project. A failure
                        // after this assignment leaves the newly loaded project in place while the
                        // error is shown.
                        project = CdgProject.Load(ofd.FileName);
                        previewControl.Initialize(project.Settings);
                        lyricsEditor.SetLyrics(project.Lyrics);

                        // Audio is opened only when AudioFileExists reports true; a project whose
                        // audio has moved still loads its lyrics and settings.
                        if (project.AudioFileExists())
                        {
                            audioPlayer.Open(project.AudioFilePath);
                        }

                        UpdateUI();
                        SetStatus(LocalizationManager.Get("ProjectLoaded", project.Name));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocalizationManager.Get("ErrorLoadingProject", ex.Message),
                            LocalizationManager.Get("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// A project that has never been saved has no path, so the first Save goes through the Save
        /// As dialog.
        /// </summary>
        private void SaveProject()
        {
            if (string.IsNullOrEmpty(project.FilePath))
            {
                SaveProjectAs();
            }
            else
            {
                DoSaveProject(project.FilePath);
            }
        }

        private void SaveProjectAs()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = LocalizationManager.Get("FilterCDGProjects");
                sfd.Title = LocalizationManager.Get("TitleSaveProject");
                // An empty project name falls back to the default file name "project".
                sfd.FileName = string.IsNullOrEmpty(project.Name) ? "project" : project.Name;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    DoSaveProject(sfd.FileName);
                }
            }
        }

        /// <summary>
        /// The editor holds the lines being edited, so they are copied into the project before
        /// Save. UpdateUI then rebuilds the title with the file name and dirty marker. On an
        /// exception the error is shown and nothing else changes.
        /// </summary>
        private void DoSaveProject(string filePath)
        {
            try
            {
                project.Lyrics = lyricsEditor.Lyrics;
                project.Save(filePath);
                UpdateUI();
                SetStatus(LocalizationManager.Get("ProjectSaved", Path.GetFileName(filePath)));
            }
            catch (Exception ex)
            {
                MessageBox.Show(LocalizationManager.Get("ErrorSavingProject", ex.Message),
                    LocalizationManager.Get("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Open reports success as a bool instead of throwing. On success the duration is stored in
        /// the project, and the load button stays disabled until a reset or new project.
        /// </summary>
        private void LoadAudio()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = LocalizationManager.Get("FilterAudio");
                ofd.Title = LocalizationManager.Get("TitleLoadAudio");

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    if (audioPlayer.Open(ofd.FileName))
                    {
                        project.AudioFilePath = ofd.FileName;
                        project.DurationMs = audioPlayer.GetDuration();
                        project.IsDirty = true;
                        btnLoadAudio.Enabled = false;
                        btnReset.Enabled = true;
                        UpdateUI();
                        SetStatus(LocalizationManager.Get("AudioLoaded", Path.GetFileName(ofd.FileName)));
                    }
                    else
                    {
                        MessageBox.Show(LocalizationManager.Get("ErrorLoadingAudio"), LocalizationManager.Get("Error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The extension picks the parser. An .lrc file brings timings and may set the song title
        /// and artist, keeping the current values when its fields are empty. Any other file is read
        /// as plain text. ToLower makes ".LRC" match as well.
        /// </summary>
        private void LoadLyrics()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = LocalizationManager.Get("FilterLyrics");
                ofd.Title = LocalizationManager.Get("TitleLoadLyrics");

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        List<LyricLine> lyrics;
                        string ext = Path.GetExtension(ofd.FileName).ToLower();

                        if (ext == ".lrc")
                        {
                            var result = LrcParser.ParseFile(ofd.FileName);
                            lyrics = result.Lyrics;
                            if (!string.IsNullOrEmpty(result.Title))
                                project.SongTitle = result.Title;
                            if (!string.IsNullOrEmpty(result.Artist))
                                project.Artist = result.Artist;
                        }
                        else
                        {
                            string text = File.ReadAllText(ofd.FileName);
                            lyrics = LrcParser.ParsePlainText(text);
                        }

                        // Applica word wrap automatico (non toccare righe sincronizzate)
                        lyrics = ApplyWordWrap(lyrics, project.Settings.WordWrapLimit, project.Settings.MaxCharactersPerLine);

                        project.Lyrics = lyrics;
                        lyricsEditor.SetLyrics(lyrics);
                        project.IsDirty = true;
                        btnLoadLyrics.Enabled = false;
                        btnReset.Enabled = true;
                        // UpdatePreview reads lyricsEditor.Lyrics, so SetLyrics has to come before
                        // it.
                        UpdatePreview();
                        SetStatus(LocalizationManager.Get("LyricsLoaded", lyrics.Count));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocalizationManager.Get("ErrorLoadingLyrics", ex.Message),
                            LocalizationManager.Get("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Splits lines that go over a word limit, a character limit (spaces not counted), or both;
        /// a limit of 0 or less is ignored. Blank lines and lines within limits are passed through
        /// as the same objects. Only the first piece of a split line keeps StartTime, EndTime and
        /// IsPageStart; every piece keeps IsComment. Example with maxWords 4 and maxChars 0: "a b c
        /// d e f" starting at 10s becomes "a b c d" at 10s and "e f" with zero times. Example with
        /// maxChars 10: "hello big world" (13 chars) becomes "hello big" (8) and "world".
        /// </summary>
        private List<LyricLine> ApplyWordWrap(List<LyricLine> lyrics, int maxWords, int maxChars = 0)
        {
            // Split righe lunghe preservando i sync points
            // Se maxWords <= 0 e maxChars <= 0, non fa nulla
            if (maxWords <= 0 && maxChars <= 0) return lyrics;

            List<LyricLine> result = new List<LyricLine>();

            foreach (var line in lyrics)
            {
                if (string.IsNullOrWhiteSpace(line.Text))
                {
                    result.Add(line);
                    continue;
                }

                // Check limits
                string[] words = line.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int charCount = line.Text.Replace(" ", "").Length;

                bool tooManyWords = (maxWords > 0 && words.Length > maxWords);
                bool tooManyChars = (maxChars > 0 && charCount > maxChars);

                if (!tooManyWords && !tooManyChars)
                {
                    result.Add(line);
                    continue;
                }

                // Word wrap con preserve sync
                List<string> currentWords = new List<string>();
                int currentCharCount = 0;
                bool first = true;

                for (int i = 0; i < words.Length; i++)
                {
                    string word = words[i];
                    int wordLen = word.Length;

                    bool wordLimitReached = (maxWords > 0 && currentWords.Count >= maxWords);
                    bool charLimitReached = (maxChars > 0 && (currentCharCount + wordLen) > maxChars);

                    // The non-empty check means a single word longer than maxChars still gets a
                    // line of its own instead of being cut or looping.
                    if (currentWords.Count > 0 && (wordLimitReached || charLimitReached))
                    {
                        // Crea riga: prima usa sync, le successive senza sync
                        string lineText = string.Join(" ", currentWords);
                        LyricLine newLine = new LyricLine
                        {
                            Text = lineText,
                            StartTime = first ? line.StartTime : TimeSpan.Zero,
                            EndTime = first ? line.EndTime : TimeSpan.Zero,
                            IsPageStart = first ? line.IsPageStart : false,
                            IsComment = line.IsComment
                        };
                        result.Add(newLine);
                        first = false;
                        currentWords.Clear();
                        currentCharCount = 0;
                    }

                    currentWords.Add(word);
                    currentCharCount += wordLen;
                }

                // Ultima riga con eventuale sync
                if (currentWords.Count > 0)
                {
                    string lineText = string.Join(" ", currentWords);
                    LyricLine newLine = new LyricLine
                    {
                        Text = lineText,
                        StartTime = first ? line.StartTime : TimeSpan.Zero,
                        EndTime = first ? line.EndTime : TimeSpan.Zero,
                        IsPageStart = first ? line.IsPageStart : false,
                        IsComment = line.IsComment
                    };
                    result.Add(newLine);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces all lyrics with the parsed clipboard text. When the text yields no lines, the
        /// current lyrics are left untouched.
        /// </summary>
        private void PasteLyricsFromClipboard()
        {
            if (Clipboard.ContainsText())
            {
                string text = Clipboard.GetText();
                List<LyricLine> lyrics = LrcParser.ParsePlainText(text);

                // Applica word wrap automatico
                lyrics = ApplyWordWrap(lyrics, project.Settings.WordWrapLimit, project.Settings.MaxCharactersPerLine);

                if (lyrics.Count > 0)
                {
                    project.Lyrics = lyrics;
                    lyricsEditor.SetLyrics(lyrics);
                    project.IsDirty = true;
                    UpdatePreview();
                    SetStatus(LocalizationManager.Get("PastedLines", lyrics.Count));
                }
            }
        }

        /// <summary>
        /// Writes the editor's current lines, not project.Lyrics, and does not change the dirty
        /// flag.
        /// </summary>
        private void ExportLrc()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = LocalizationManager.Get("FilterLRC");
                sfd.Title = LocalizationManager.Get("TitleExportLRC");
                sfd.FileName = project.SongTitle;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        LrcParser.SaveToFile(sfd.FileName, lyricsEditor.Lyrics,
                            project.SongTitle, project.Artist);
                        SetStatus(LocalizationManager.Get("LRCExported", Path.GetFileName(sfd.FileName)));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocalizationManager.Get("ErrorExporting", ex.Message),
                            LocalizationManager.Get("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void PlayAudio()
        {
            if (!audioPlayer.IsLoaded)
            {
                MessageBox.Show(LocalizationManager.Get("LoadAudioFirst"), LocalizationManager.Get("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            audioPlayer.Play();
            UpdatePlayerButtons();
        }

        /// <summary>
        /// Acts as a toggle: the same button resumes a paused track, and UpdatePlayerButtons
        /// switches its caption to match.
        /// </summary>
        private void PauseAudio()
        {
            if (audioPlayer.IsPaused)
            {
                audioPlayer.Resume();
            }
            else
            {
                audioPlayer.Pause();
            }
            UpdatePlayerButtons();
        }

        /// <summary>
        /// Stopping playback also ends a sync session, since stamps would no longer match the
        /// music.
        /// </summary>
        private void StopAudio()
        {
            audioPlayer.Stop();
            UpdatePlayerButtons();
            if (isSyncing) StopSync();
        }

        /// <summary>
        /// Position events may come from a non-UI thread, so the call is sent back through Invoke
        /// before touching controls. The track bar value is the position in thousandths. For
        /// example, 90,000 ms of a 180,000 ms track gives 90,000,000 / 180,000 = 500. Multiplying
        /// in long before dividing keeps the precision, and the duration check avoids dividing by
        /// zero.
        /// </summary>
        private void AudioPlayer_PositionChanged(long positionMs)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => AudioPlayer_PositionChanged(positionMs)));
                return;
            }

            lblPosition.Text = AudioPlayer.FormatTimeShort(positionMs);

            var duration = audioPlayer.GetDuration();
            if (duration > 0)
            {
                trackPosition.Value = (int)((positionMs * 1000) / duration);
            }

            // Update preview based on sync
            if (isSyncing)
            {
                UpdatePreviewDuringSync(positionMs);
            }
        }

        /// <summary>
        /// Before the first SET the window is positioned with line -1 and nothing is highlighted.
        /// After that it follows highlightLineIndex, the line just stamped. The range check keeps
        /// the highlight inside the returned window lines.
        /// </summary>
        private void UpdatePreviewDuringSync(long positionMs)
        {
            var lyrics = lyricsEditor.Lyrics;
            int totalLines = lyrics.Count;

            if (totalLines == 0) return;

            slidingWindow.SetTotalLines(totalLines);

            // The line currently being sung (last synced line)
            int currentLyricIndex = (syncStarted && highlightLineIndex >= 0)
                ? highlightLineIndex
                : -1;

            // Let the sliding window calculate position, keeping it stable
            slidingWindow.SetCurrentLine(currentLyricIndex);
            List<LyricLine> windowLines = slidingWindow.GetWindowLines(lyrics);

            // Highlight position in window
            int highlightPositionInWindow = currentLyricIndex >= 0
                ? slidingWindow.HighlightPositionInWindow
                : -1;

            // Update preview
            if (syncStarted && highlightPositionInWindow >= 0 && highlightPositionInWindow < windowLines.Count)
            {
                // Usa SetLinesWithHighlight per preservare la colonna di colore
                previewControl.SetLinesWithHighlight(windowLines, highlightPositionInWindow);
            }
            else
            {
                previewControl.SetLinesWithHighlight(windowLines, -1);
            }
        }

        /// <summary>
        /// Used at sync start: the window is reset to its start and shown with no highlight. With
        /// no lyrics the preview is left as it is.
        /// </summary>
        private void ShowPreviewPageWithoutHighlight()
        {
            var lyrics = lyricsEditor.Lyrics;
            if (lyrics.Count > 0)
            {
                slidingWindow.SetTotalLines(lyrics.Count);
                slidingWindow.Reset();
                var windowLines = slidingWindow.GetWindowLines(lyrics);
                previewControl.SetLinesWithHighlight(windowLines, -1);
            }
        }

        /// <summary>
        /// Rounds a line index down to the first line of its screen. If LINES_PER_SCREEN were 4,
        /// index 9 gives page 2 and start index 8.
        /// </summary>
        private int GetPageStartIndex(int lineIndex)
        {
            int maxLines = CdgSettings.LINES_PER_SCREEN;
            int pageIndex = lineIndex / maxLines;
            return pageIndex * maxLines;
        }

        /// <summary>
        /// Returns up to one screen of lines from startIndex; near the end it returns fewer, and
        /// none when startIndex is past the last line.
        /// </summary>
        private List<LyricLine> GetPageLines(int startIndex)
        {
            var result = new List<LyricLine>();
            int maxLines = CdgSettings.LINES_PER_SCREEN;

            for (int i = startIndex; i < lyricsEditor.Lyrics.Count && result.Count < maxLines; i++)
            {
                var line = lyricsEditor.Lyrics[i];
                result.Add(line);
            }

            return result;
        }

        /// <summary>
        /// Marshalled like the position event; reaching the end of the track closes an open sync
        /// session.
        /// </summary>
        private void AudioPlayer_PlaybackEnded()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => AudioPlayer_PlaybackEnded()));
                return;
            }

            UpdatePlayerButtons();
            if (isSyncing) StopSync();
        }

        /// <summary>
        /// The inverse of the position mapping: a value of 250 on a 200,000 ms track seeks to 250 *
        /// 200,000 / 1000 = 50,000 ms.
        /// </summary>
        private void TrackPosition_Scroll(object sender, EventArgs e)
        {
            if (audioPlayer.IsLoaded)
            {
                long duration = audioPlayer.GetDuration();
                long newPosition = (trackPosition.Value * duration) / 1000;
                audioPlayer.Seek(newPosition);
            }
        }

        /// <summary>
        /// Every button is disabled while no audio is loaded; the Pause caption becomes Resume
        /// while paused.
        /// </summary>
        private void UpdatePlayerButtons()
        {
            btnPlay.Enabled = audioPlayer.IsLoaded && (!audioPlayer.IsPlaying || audioPlayer.IsPaused);
            btnPause.Enabled = audioPlayer.IsLoaded && audioPlayer.IsPlaying;
            btnStop.Enabled = audioPlayer.IsLoaded && (audioPlayer.IsPlaying || audioPlayer.IsPaused);

            if (audioPlayer.IsPaused)
            {
                btnPause.Text = LocalizationManager.Get("Resume");
            }
            else
            {
                btnPause.Text = LocalizationManager.Get("Pause");
            }
        }

        /// <summary>
        /// Needs loaded audio and at least one lyric line. Resets the cursor and highlight, shows
        /// the first page without a highlight, then restarts playback. Existing timestamps are not
        /// cleared, and SyncCurrentLine only fills times that are still zero.
        /// </summary>
        private void StartSync()
        {
            if (!audioPlayer.IsLoaded)
            {
                MessageBox.Show(LocalizationManager.Get("LoadAudioFirst"), LocalizationManager.Get("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (lyricsEditor.Lyrics.Count == 0)
            {
                MessageBox.Show(LocalizationManager.Get("LoadLyricsFirst"), LocalizationManager.Get("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            isSyncing = true;
            syncStarted = false;
            syncLineIndex = 0;
            highlightLineIndex = -1;
            btnStartSync.Enabled = false;
            btnStopSync.Enabled = true;
            btnSetSync.Visible = true;
            btnSaveCdg.Visible = false; // Hide SAVE CDG during sync

            lyricsEditor.SetSyncIndex(syncLineIndex);
            UpdateSyncStatus();

            // Show first page WITHOUT highlight (waiting for first SET)
            ShowPreviewPageWithoutHighlight();

            // Avvia player from the beginning
            audioPlayer.Stop();
            audioPlayer.Play();
            UpdatePlayerButtons();

            SetStatus(LocalizationManager.Get("SyncStarted"));
        }

        /// <summary>
        /// Reached from the Stop Sync button, StopAudio, the end of playback, and the last SET.
        /// Playback is paused rather than stopped, so the position is kept. The editor's sync
        /// marker is cleared with -1.
        /// </summary>
        private void StopSync()
        {
            isSyncing = false;
            btnStartSync.Enabled = true;
            btnStopSync.Enabled = false;
            btnSetSync.Visible = false;
            btnSaveCdg.Visible = true; // Show SAVE CDG when sync ends
            lblSyncStatus.Text = "";

            lyricsEditor.SetSyncIndex(-1);
            audioPlayer.Pause();
            UpdatePlayerButtons();

            SetStatus(LocalizationManager.Get("SyncStopped"));
        }

        /// <summary>
        /// Each call stamps one line at the current playback position. The previous line gets that
        /// time as its EndTime and the current line as its StartTime, but only where the value is
        /// still zero. A zero time therefore means not yet set, and already timed lines are never
        /// overwritten. Example: a SET at 12.4s on index 2 ends index 1 at 12.4s and starts index 2
        /// at 12.4s. It then highlights index 2 and moves the cursor to 3.
        /// </summary>
        private void SyncCurrentLine()
        {
            // Also guards against a Space press arriving after the cursor has passed the last
            // line.
            if (!isSyncing || syncLineIndex >= lyricsEditor.Lyrics.Count)
                return;

            // Primo SET: da qui la preview evidenzia la riga
            if (!syncStarted)
            {
                syncStarted = true;
            }

            var position = TimeSpan.FromMilliseconds(audioPlayer.GetPosition());

            // Termina la linea precedente
            if (syncLineIndex > 0)
            {
                var prevLine = lyricsEditor.Lyrics[syncLineIndex - 1];
                if (prevLine.EndTime == TimeSpan.Zero)
                {
                    prevLine.EndTime = position;
                }
            }

            // Aggiorna linea corrente
            var currentLine = lyricsEditor.Lyrics[syncLineIndex];
            if (currentLine.StartTime == TimeSpan.Zero)
            {
                currentLine.StartTime = position;
            }

            // The times were written into the editor's line objects in place, so the list is
            // redrawn to show them.
            lyricsEditor.RefreshList();

            // Mantieni l'evidenziazione sulla linea che sta per cantare
            highlightLineIndex = syncLineIndex;

            // Update preview
            UpdatePreviewDuringSync(audioPlayer.GetPosition());

            // Passa alla prossima
            syncLineIndex++;

            // After the last line has been stamped, the final line gets an end time if it has
            // none. The session then stops before the completion message is shown.
            if (syncLineIndex >= lyricsEditor.Lyrics.Count)
            {
                // Sync completo
                var lastLine = lyricsEditor.Lyrics[lyricsEditor.Lyrics.Count - 1];
                if (lastLine.EndTime == TimeSpan.Zero)
                {
                    lastLine.EndTime = TimeSpan.FromMilliseconds(audioPlayer.GetPosition());
                }
                lyricsEditor.RefreshList();
                StopSync();
                MessageBox.Show(LocalizationManager.Get("SyncCompleted"), LocalizationManager.Get("Info"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                lyricsEditor.SetSyncIndexWithoutSelect(syncLineIndex);
                UpdateSyncStatus();
            }
        }

        /// <summary>
        /// Shows a 1-based position such as "3 / 20" with the line text cut to 30 characters; when
        /// not syncing the label is left as it is.
        /// </summary>
        private void UpdateSyncStatus()
        {
            if (isSyncing && syncLineIndex < lyricsEditor.Lyrics.Count)
            {
                var line = lyricsEditor.Lyrics[syncLineIndex];
                lblSyncStatus.Text = LocalizationManager.Get("LineStatus", syncLineIndex + 1, lyricsEditor.Lyrics.Count,
                    TruncateText(line.Text, 30));
            }
        }

        private void ClearSync()
        {
            DialogResult result = MessageBox.Show(
                LocalizationManager.Get("ClearSyncConfirm"),
                LocalizationManager.Get("Confirm"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                lyricsEditor.ClearSync();
                SetStatus(LocalizationManager.Get("SyncCleared"));
            }
        }

        /// <summary>
        /// Checks run in order: lyrics present, free-save limit, then timing. Only a StartTime
        /// above zero counts as synced. If the user accepts generating without timing, line i
        /// starts at 3(i+1) seconds (3s, 6s, 9s, and so on) and EndTime is left alone. These times
        /// are written to the editor's lines before the save dialog, so they stay even if the
        /// dialog is cancelled.
        /// </summary>
        private void GenerateCdg()
        {
            if (lyricsEditor.Lyrics.Count == 0)
            {
                MessageBox.Show(LocalizationManager.Get("NoLyricsToGenerate"), LocalizationManager.Get("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Free version: check save limit
            if (!LicenseManager.IsPro && !LicenseManager.CanSave)
            {
                MessageBox.Show(LocalizationManager.Get("SaveLimitReached", LicenseManager.MaxFreeSaves),
                    LocalizationManager.Get("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ShowUpgrade();
                return;
            }

            // Check if there's at least 1 synced line
            bool hasSyncedLine = false;
            foreach (var line in lyricsEditor.Lyrics)
            {
                if (line.StartTime > TimeSpan.Zero)
                {
                    hasSyncedLine = true;
                    break;
                }
            }

            if (!hasSyncedLine)
            {
                DialogResult unsyncedResult = MessageBox.Show(
                    LocalizationManager.Get("NoTimestamps"),
                    LocalizationManager.Get("Warning"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (unsyncedResult == DialogResult.No) return;
                
                // Auto-distribute 3 seconds per line if there's no sync
                var currentTime = TimeSpan.FromSeconds(3);
                foreach (var line in lyricsEditor.Lyrics)
                {
                    line.StartTime = currentTime;
                    currentTime = currentTime.Add(TimeSpan.FromSeconds(3));
                }
                lyricsEditor.RefreshList();
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = LocalizationManager.Get("FilterCDG");
                sfd.Title = LocalizationManager.Get("TitleSaveCDG");
                // The default name is the song title, falling back to the audio file's base name.
                string defaultName = !string.IsNullOrEmpty(project.SongTitle)
                    ? project.SongTitle
                    : Path.GetFileNameWithoutExtension(project.AudioFilePath);
                sfd.FileName = defaultName;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    DoGenerateCdg(sfd.FileName);
                }
            }
        }

        /// <summary>
        /// Copies the editor's lines into the project and computes its duration before encoding.
        /// Progress callbacks are handled on either thread: they are marshalled when raised off the
        /// UI thread and applied directly otherwise. The free save count grows only after Encode
        /// returns without throwing.
        /// </summary>
        private void DoGenerateCdg(string outputPath)
        {
            try
            {
                project.Lyrics = lyricsEditor.Lyrics;
                project.CalculateDuration();

                progressBar.Visible = true;
                progressBar.Value = 0;

                // The using block disposes the encoder before the status and copy prompts,
                // including when Encode throws.
                using (CdgEncoder encoder = new CdgEncoder(project))
                {
                    encoder.ProgressChanged += (current, total, message) =>
                    {
                        if (InvokeRequired)
                        {
                            Invoke(new Action(() =>
                            {
                                progressBar.Value = current;
                                SetStatus(message);
                            }));
                        }
                        else
                        {
                            progressBar.Value = current;
                            SetStatus(message);
                        }
                    };

                    encoder.Encode(outputPath);
                }

                progressBar.Visible = false;
                SetStatus(LocalizationManager.Get("CDGGenerated", Path.GetFileName(outputPath)));

                // Increment save counter only for free version
                if (!LicenseManager.IsPro)
                {
                    LicenseManager.IncrementSaveCount();
                }

                // Offer MP3 copy alongside
                if (project.AudioFileExists())
                {
                    // The copy goes next to the CDG under the same base name, for example
                    // out/song.cdg gives out/song.mp3.
                    string outputDir = Path.GetDirectoryName(outputPath);
                    string outputBase = Path.GetFileNameWithoutExtension(outputPath);
                    string mp3Dest = Path.Combine(outputDir, outputBase + ".mp3");

                    // Offered only when the source audio is an .mp3 and no file already has the
                    // target name.
                    if (!File.Exists(mp3Dest) && Path.GetExtension(project.AudioFilePath).ToLower() == ".mp3")
                    {
                        DialogResult copyMp3 = MessageBox.Show(
                            LocalizationManager.Get("CopyMP3"),
                            "Copy MP3", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (copyMp3 == DialogResult.Yes)
                        {
                            File.Copy(project.AudioFilePath, mp3Dest, true);
                            MessageBox.Show(LocalizationManager.Get("FileCopied", mp3Dest),
                                LocalizationManager.Get("Completed"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }

                MessageBox.Show(LocalizationManager.Get("CDGCreatedSuccess", outputPath),
                    LocalizationManager.Get("Completed"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                progressBar.Visible = false;
                MessageBox.Show(LocalizationManager.Get("ErrorGeneratingCDG", ex.Message),
                    LocalizationManager.Get("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Accepted settings are stored both in the project and in the separate settings store, so
        /// they also become the defaults for new projects. Existing lines are not re-wrapped; the
        /// word-wrap limits apply at the next load or paste.
        /// </summary>
        private void ShowSettings()
        {
            using (SettingsDialog dialog = new SettingsDialog(project.Settings))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    project.Settings = dialog.Result;
                    project.IsDirty = true;
                    // Save CDG settings to separate file
                    SettingsManager.SaveSettings(project.Settings);
                    previewControl.UpdateSettings(project.Settings);
                    UpdatePreview();
                }
            }
        }

        private void AutoPaginate()
        {
            // The editor's list is assigned first so pagination works on the lines the editor
            // shows.
            project.Lyrics = lyricsEditor.Lyrics;
            project.AutoPaginate();
            lyricsEditor.RefreshList();
            project.IsDirty = true;
            SetStatus(LocalizationManager.Get("AutoPaginationDone"));
        }

        /// <summary>
        /// The title is the app title, plus " - " and the file name once saved, plus " *" while
        /// dirty. The position label is reset to --:-- only when no audio is loaded.
        /// </summary>
        private void UpdateUI()
        {
            string title = GetAppTitle();
            if (!string.IsNullOrEmpty(project.FilePath))
            {
                title += " - " + Path.GetFileName(project.FilePath);
            }
            if (project.IsDirty)
            {
                title += " *";
            }
            Text = title;

            // Update player
            if (audioPlayer.IsLoaded)
            {
                lblDuration.Text = "/ " + AudioPlayer.FormatTimeShort(audioPlayer.GetDuration());
            }
            else
            {
                lblDuration.Text = "/ --:--";
                lblPosition.Text = "--:--";
            }

            UpdatePlayerButtons();
        }

        /// <summary>
        /// Shows the start of the lyrics without a highlight, using the same window logic as the
        /// sync preview; with no lines the preview is cleared.
        /// </summary>
        private void UpdatePreview()
        {
            var lyrics = lyricsEditor.Lyrics;
            if (lyrics.Count > 0)
            {
                // Init with windowed logic (like during sync)
                slidingWindow.SetTotalLines(lyrics.Count);
                slidingWindow.Reset();
                List<LyricLine> windowLines = slidingWindow.GetWindowLines(lyrics);
                previewControl.SetLinesWithHighlight(windowLines, -1);
            }
            else
            {
                previewControl.Clear();
            }
        }

        /// <summary>
        /// A negative index means no selection and is ignored. Selections are also ignored during
        /// sync so they cannot replace the sync highlight.
        /// </summary>
        private void LyricsEditor_SelectionChanged(int index)
        {
            if (index >= 0)
            {
                // Durante la sincronizzazione ignoriamo la selezione
                if (isSyncing)
                {
                    return;
                }

                // Usa sliding window per mostrare il verso corrente centrato
                slidingWindow.SetTotalLines(lyricsEditor.Lyrics.Count);
                slidingWindow.SetCurrentLine(index);
                List<LyricLine> windowLines = slidingWindow.GetWindowLines(lyricsEditor.Lyrics);

                int highlightPositionInWindow = slidingWindow.HighlightPositionInWindow;
                previewControl.SetLinesWithHighlight(windowLines, highlightPositionInWindow);
            }
        }

        /// <summary>
        /// The editor pushes its list after every edit; the project adopts it and UpdateUI adds the
        /// dirty marker to the title.
        /// </summary>
        private void LyricsEditor_LyricsModified(List<LyricLine> lyrics)
        {
            project.Lyrics = lyrics;
            project.IsDirty = true;
            UpdateUI();
        }

        private void SetStatus(string message)
        {
            statusLabel.Text = message;
        }

        /// <summary>
        /// KeyPreview lets the form see Space before the focused control does; outside a sync
        /// session the key is left alone.
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && isSyncing)
            {
                SyncCurrentLine();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uses the same save logic as NewProject; a cancelled or failed save keeps the window
        /// open. Audio is disposed only when closing goes ahead.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (project.IsDirty)
            {
                DialogResult result = MessageBox.Show(
                    LocalizationManager.Get("SaveBeforeExit"),
                    LocalizationManager.Get("ConfirmExit"),
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                if (result == DialogResult.Yes)
                {
                    SaveProject();
                    // Salvataggio annullato o fallito: la finestra resta aperta
                    if (project.IsDirty)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            audioPlayer?.Dispose();
        }

        /// <summary>
        /// The Italian interface opens its own support page; Spanish and every other language open
        /// the default one. UseShellExecute hands the address to the system's default handler, and
        /// any failure is reported instead of thrown.
        /// </summary>
        private void ShowSupport()
        {
            string url;

            switch (LocalizationManager.CurrentLanguage)
            {
                case "it":
                    url = "https://www.karaoke-vendor-it.example/cdg-creator-it/";
                    break;
                case "es":
                    url = "https://www.karaoke-vendor.example/cdg-creator/";
                    break;
                default:
                    url = "https://www.karaoke-vendor.example/cdg-creator/";
                    break;
            }

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open browser:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowHelp()
        {
            MessageBox.Show(LocalizationManager.Get("QuickGuideContent"), LocalizationManager.Get("QuickGuideTitle"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowAbout()
        {
            MessageBox.Show(LocalizationManager.Get("AboutContent"), LocalizationManager.Get("AboutTitle"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Registration only runs for the free edition; after an OK result UpdateUI rebuilds the
        /// title from the new license state.
        /// </summary>
        private void ShowUpgrade()
        {
            if (LicenseManager.IsPro)
            {
                MessageBox.Show(LocalizationManager.Get("AlreadyPRO"), "Upgrade PRO",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                using (RegistrationDialog dlg = new RegistrationDialog())
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        UpdateUI();
                    }
                }
            }
        }

        /// <summary>
        /// Empty or null text gives "", and text that fits is returned as is. Longer text keeps
        /// maxLength-3 characters plus "...", so a 40-character line with a limit of 30 becomes 27
        /// characters and "...", 30 in total.
        /// </summary>
        private string TruncateText(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            if (text.Length <= maxLength)
                return text;

            return text.Substring(0, maxLength - 3) + "...";
        }

        #endregion

        /// <summary>
        /// Managed resources, the designer container and the audio player, are released only when
        /// disposing is true; the base class finishes the cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                audioPlayer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
