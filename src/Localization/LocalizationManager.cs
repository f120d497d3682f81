/*
 * Holds the application's interface strings for English, Italian and Spanish in one in-memory
 * dictionary and hands them out by key. On first use, the static constructor reads the current UI
 * culture, picks one of the three languages and fills the dictionary. SetLanguage later replaces
 * that dictionary with a fresh one from a different loader and then raises LanguageChanged so
 * listeners can refresh their text. Get returns the text for a key, or the key itself when it is
 * absent. Its params overload passes that text through string.Format and returns the unformatted
 * text if formatting throws. All state is static and shared by the whole process: the current
 * code, the active dictionary and the event's subscriber list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CdgCreator.Localization
{
    /// <summary>
    /// Gestione della lingua e localizzazione dell'applicazione
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Active key-to-text map, read by Get and written only by the loader that LoadLanguage
        /// selects. It is replaced, not cleared, on each switch. It uses the default ordinal,
        /// case-sensitive comparer, so "ok" does not find "OK". It is null until the static
        /// constructor's LoadLanguage call, which completes before any public member can be
        /// reached.
        /// </summary>
        private static Dictionary<string, string> currentTranslations;
        /// <summary>
        /// Two-letter code of the loaded language. The "en" initializer runs before the static
        /// constructor body, which then overwrites it with the detected or default code.
        /// </summary>
        private static string currentLanguage = "en";
        
        /// <summary>
        /// Lingua corrente
        /// </summary>
        public static string CurrentLanguage => currentLanguage;
        
        /// <summary>
        /// Evento chiamato quando cambia la lingua
        /// </summary>
        public static event Action LanguageChanged;
        
        /// <summary>
        /// Runs once, before the first access to any member of the class. The culture is read at
        /// that moment, so later changes to CurrentUICulture have no effect unless SetLanguage is
        /// called. Example: a UI culture of es-MX gives "es" and Spanish loads. de-DE gives "de"
        /// and the invariant culture gives "iv"; both fall through to English.
        /// </summary>
        static LocalizationManager()
        {
            // Rileva lingua del sistema
            string sysLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            
            // Supporta solo Inglese, Italiano e Spagnolo - default inglese
            if (sysLang == "it" || sysLang == "es" || sysLang == "en")
            {
                // Only the three codes handled by LoadLanguage reach this branch, so at start-up
                // the stored code always matches the strings that get loaded.
                currentLanguage = sysLang;
            }
            else
            {
                // Repeats the field initializer so that both branches set the code explicitly
                // before loading.
                currentLanguage = "en"; // Default inglese
            }
            
            // Must come last, because it needs the final code and it creates the dictionary that
            // Get reads.
            LoadLanguage(currentLanguage);
        }
        
        /// <summary>
        /// Cambia la lingua
        /// </summary>
        public static void SetLanguage(string langCode)
        {
            // The comparison is ordinal and case-sensitive. Passing the current code again does
            // nothing and raises no event, while "IT" counts as different from "it".
            if (langCode != currentLanguage)
            {
                // Stored as given, without validation. For an unsupported code such as "fr", or a
                // differently cased "IT", CurrentLanguage reports that value while LoadLanguage's
                // default branch loads English.
                currentLanguage = langCode;
                // Runs after the code is stored and before the event, so handlers that read
                // CurrentLanguage or call Get already see the new language.
                LoadLanguage(langCode);
                // Invoked synchronously on the caller's thread once the new dictionary is in
                // place. The null-conditional call skips the invocation when there are no
                // subscribers.
                LanguageChanged?.Invoke();
            }
        }
        
        /// <summary>
        /// Carica le traduzioni per una lingua
        /// </summary>
        private static void LoadLanguage(string langCode)
        {
            // A fresh dictionary, so no entries from the previous language survive. A key set by
            // the old loader but not by the new one goes back to returning its own name from Get.
            // The field is assigned before the loader runs because every loader writes through
            // this field.
            currentTranslations = new Dictionary<string, string>();
            
            // Matches exactly "it" and "es". Every other value, including "en", null and any
            // differently cased code, takes the English branch.
            switch (langCode)
            {
                case "it":
                    LoadItalian();
                    break;
                case "es":
                    LoadSpanish();
                    break;
                default:
                    LoadEnglish();
                    break;
            }
        }
        
        /// <summary>
        /// Ottiene una traduzione
        /// </summary>
        public static string Get(string key)
        {
            // The lookup is exact and case-sensitive. A null key makes TryGetValue throw
            // ArgumentNullException, and that exception is not caught here.
            if (currentTranslations.TryGetValue(key, out string value))
                return value;
            // A missing key comes back unchanged: Get("NoSuchKey") returns "NoSuchKey". An
            // untranslated entry therefore shows its key on screen instead of failing.
            return key;
        }
        
        /// <summary>
        /// Ottiene una traduzione con parametri
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // Resolved through the single-argument overload, so a missing key is itself used as
            // the format template. A call with only a key, such as Get("Ready"), binds to that
            // overload directly, because C# prefers the non-expanded form over the params one.
            string template = Get(key);
            try
            {
                return string.Format(template, args);
            }
            catch
            {
                // Reached on any exception. For example, Get("LineStatus", 2, 5) supplies no
                // argument for {2}, so the raw template is returned with its braces still in it. A
                // single literal brace in a translation ends up here too, so such text has to
                // double it as {{ or }} to be formatted.
                return template;
            }
        }
        
        #region Inglese
        /// <summary>
        /// Fills the dictionary just created by LoadLanguage. This loader is also the fallback for
        /// every code other than "it" and "es", so its entries are what unsupported languages see.
        /// </summary>
        private static void LoadEnglish()
        {
            // Alias for the active dictionary. Indexer assignment adds new keys and overwrites
            // existing ones, so a key written twice keeps its last value instead of throwing as
            // Add would.
            var t = currentTranslations;
            
            // Titoli e generale
            t["AppTitle"] = "Mivinix CDG Creator";
            // A separate entry alongside AppTitle; nothing in this class chooses between the two
            // titles.
            t["AppTitleFree"] = "Mivinix CDG Creator (FREE)";
            // The same version text is also written inside AboutContent, so a version change has
            // to be made in both entries in every loader.
            t["Version"] = "v1.0";
            
            // Menu
            t["MenuFile"] = "&File";
            // In Windows menu text, an ampersand marks the next letter as the access key, here E.
            t["MenuEdit"] = "&Edit";
            t["MenuTools"] = "&Tools";
            // A doubled ampersand displays as one literal ampersand, so this caption reads
            // Help&Upgrade and has no access key.
            t["MenuHelpUpgrade"] = "Help&&Upgrade";
            
            // Menu File
            t["NewProject"] = "&New project";
            t["OpenProject"] = "&Open project...";
            t["SaveProject"] = "&Save project";
            t["SaveProjectAs"] = "Save project &as...";
            t["LoadAudio"] = "Load &audio...";
            t["LoadLyrics"] = "Load &lyrics...";
            t["GenerateCDG"] = "&Generate CDG...";
            t["ExportLRC"] = "Export LRC...";
            // Here the access key is x, the letter after the ampersand, rather than the first
            // letter.
            t["Exit"] = "E&xit";
            
            // Menu Edit
            t["AddLine"] = "Add line";
            t["DeleteLine"] = "Delete line";
            t["ClearSync"] = "Clear synchronization";
            t["PasteLyrics"] = "Paste lyrics from clipboard";
            t["Edit"] = "Edit...";
            t["InsertAbove"] = "Insert Above";
            t["InsertBelow"] = "Insert Below";
            t["Delete"] = "Delete";
            t["MoveUp"] = "Move Up";
            t["MoveDown"] = "Move Down";
            t["Time"] = "Time";
            // End and EndTime hold the same text but are separate keys, so editing one leaves the
            // other unchanged.
            t["End"] = "End";
            t["TextColumn"] = "Text";
            t["EditLine"] = "Edit Line";
            t["StartTime"] = "Start";
            t["EndTime"] = "End";
            t["PageStart"] = "Page start";
            t["IsComment"] = "Is a comment";
            // Cancel is assigned again further down in this loader with the same text. The later
            // assignment is the one kept, so editing only this line has no effect.
            t["Cancel"] = "Cancel";
            // {0} is filled through Get(key, args), and the escaped quotes wrap it. For example,
            // an argument of Chorus gives: Delete line "Chorus"?
            t["DeleteLineConfirm"] = "Delete line \"{0}\"?";
            t["ClearAll"] = "Clear All";
            // The two \n sequences leave a blank line between the question and the warning
            // sentence.
            t["ClearAllConfirm"] = "Delete all lyrics?\n\nThis action cannot be undone.";
            
            // Menu Tools
            t["CDGSettings"] = "&CDG Settings...";
            t["AutoPagination"] = "Auto-pagination";
            t["Language"] = "Language";
            // Language names are translated per loader. English stays in English everywhere, while
            // the other two loaders spell Italian and Spanish in those languages.
            t["English"] = "English";
            t["Italian"] = "Italian";
            t["Spanish"] = "Spanish";
            
            // Menu Help
            t["QuickGuide"] = "Quick Guide";
            t["About"] = "About...";
            t["Support"] = "Support";
            // Kept untranslated in every loader.
            t["UpgradePRO"] = "Upgrade PRO";
            
            // Toolbar
            t["New"] = "New";
            t["Open"] = "Open";
            t["Save"] = "Save";
            t["Audio"] = "Audio";
            t["Lyrics"] = "Lyrics";
            t["GenerateCDGShort"] = "Generate CDG";
            t["Settings"] = "Settings";
            
            // Pannelli
            t["CDGPreview"] = "CDG Preview";
            t["LyricsPanel"] = "Lyrics";
            // The play, pause and stop glyphs are literal characters in the source, so the file
            // must be saved in an encoding that keeps them.
            t["Play"] = "▶ Play";
            t["Pause"] = "❚❚ Pause";
            // Resume shares the play glyph with Play but is a separate key.
            t["Resume"] = "▶ Resume";
            t["Stop"] = "■ Stop";
            
            // Controlli sincronizzazione
            t["SyncInfo"] = "1) Load audio 2) Load or paste lyrics 3) Start sync 4) Press SPACE or SET for each line";
            t["StartSync"] = "▶ Start Sync";
            t["StopSync"] = "■ Stop Sync";
            // The button caption is the same in all three loaders.
            t["SetButton"] = "SET";
            t["LoadAudioBtn"] = "Load Audio";
            t["LoadLyricsBtn"] = "Load Lyrics";
            t["ResetBtn"] = "Reset";
            t["SaveCDGBtn"] = "Save CDG";
            
            // Stato
            t["Ready"] = "Ready";
            t["Initializing"] = "Initializing...";
            // Two placeholders: {0} is the current position and {1} the total, filled in that
            // order by the arguments.
            t["ProcessingLine"] = "Processing line {0}/{1}";
            t["WritingFile"] = "Writing file...";
            t["Completed"] = "Completed!";
            
            // Messaggi
            t["NewProjectCreated"] = "New project created";
            t["ProjectLoaded"] = "Project loaded: {0}";
            t["ProjectSaved"] = "Project saved: {0}";
            t["AudioLoaded"] = "Audio loaded: {0}";
            // {0} expects a count: Get("LyricsLoaded", 24) gives "Lyrics loaded: 24 lines".
            t["LyricsLoaded"] = "Lyrics loaded: {0} lines";
            t["PastedLines"] = "Pasted {0} lines from clipboard";
            t["LRCExported"] = "LRC exported: {0}";
            t["AutoPaginationDone"] = "Auto-pagination completed";
            // Mentions SPACE and SET as text only; this class binds no keys.
            t["SyncStarted"] = "Synchronization started - press SPACE or SET for each line";
            t["SyncStopped"] = "Synchronization stopped";
            t["SyncCleared"] = "Synchronization cleared";
            t["CDGGenerated"] = "CDG generated: {0}";
            t["ProjectReset"] = "Audio and lyrics cleared";
            t["ResetProjectConfirm"] = "Do you want to clear audio and lyrics?";
            
            // Dialoghi
            t["Confirm"] = "Confirm";
            t["Warning"] = "Warning";
            t["Error"] = "Error";
            t["Info"] = "Info";
            t["SaveBeforeExit"] = "Do you want to save the project before exiting?";
            t["ConfirmExit"] = "Confirm exit";
            t["SaveCurrentProject"] = "Do you want to save the current project?";
            t["LoadAudioFirst"] = "Please load an audio file first.";
            t["LoadLyricsFirst"] = "Please load lyrics first.";
            t["NoLyricsToGenerate"] = "There are no lyrics to generate.";
            // The \n puts the question on its own line after the statement.
            t["NoTimestamps"] = "Lyrics have no synchronization timestamps.\nDo you want to generate with automatic timing?";
            // Two \n-separated parts: the question, then the bracketed note about matching names.
            t["CopyMP3"] = "Do you want to copy the MP3 file to the same folder as the CDG?\n(CDG+MP3 files must have the same name to work together)";
            t["FileCopied"] = "File copied:\n{0}";
            t["CDGCreatedSuccess"] = "CDG file created successfully!\n\n{0}";
            // The error entries end with \n and {0}, so the argument appears on its own line under
            // the heading text.
            t["ErrorGeneratingCDG"] = "Error generating CDG:\n{0}";
            t["ErrorLoadingProject"] = "Error loading project:\n{0}";
            t["ErrorSavingProject"] = "Error saving:\n{0}";
            t["ErrorLoadingLyrics"] = "Error loading lyrics:\n{0}";
            t["ErrorLoadingAudio"] = "Unable to load audio file.";
            t["ErrorExporting"] = "Error exporting:\n{0}";
            t["ClearSyncConfirm"] = "Do you want to clear all synchronization timestamps?";
            t["SyncCompleted"] = "Synchronization completed!";
            t["LineStatus"] = "Line {0}/{1}: \"{2}\"";
            
            // Dialogo impostazioni
            t["CDGSettingsTitle"] = "CDG Settings";
            t["TabColors"] = "Colors";
            t["TabFont"] = "Font";
            t["TabLayout"] = "Layout";
            t["TabEffects"] = "Effects";
            
            // Colori
            t["Palette16Colors"] = "Palette (16 colors):";
            // Keys with a trailing colon hold field labels. OutlineCheck below carries the same
            // word without the colon as a separate entry.
            t["Background"] = "Background:";
            t["Border"] = "Border:";
            t["Text"] = "Text:";
            t["Highlighted"] = "Highlighted:";
            t["Outline"] = "Outline:";
            
            // Font
            t["FontFamily"] = "Font family:";
            t["FontSize"] = "Size:";
            t["Bold"] = "Bold";
            t["OutlineCheck"] = "Outline";
            t["OutlineWidth"] = "Outline width:";
            
            // Layout
            t["LinesPerScreen"] = "Lines per screen:";
            t["LineSpacing"] = "Line spacing:";
            t["Alignment"] = "Alignment:";
            t["AlignLeft"] = "Left";
            t["AlignCenter"] = "Center";
            t["AlignRight"] = "Right";
            t["MarginsPixels"] = "Margins (pixels)";
            t["MarginLeft"] = "Left:";
            t["MarginRight"] = "Right:";
            t["MarginTop"] = "Top:";
            t["MarginBottom"] = "Bottom:";
            
            // Effetti
            t["SweepHighlight"] = "Sweep highlight (scroll)";
            // The ms/char unit is display text only; no value is read here.
            t["SweepSpeed"] = "Sweep speed (ms/char):";
            t["PreDisplayMs"] = "Pre-display time (ms):";
            t["HighlightAdvanceMs"] = "Highlight advance (ms):";
            t["InitialCountdown"] = "Initial countdown";
            t["ShowCountdown"] = "Show countdown";
            t["Seconds"] = "Seconds:";
            t["WordWrapLimit"] = "Word wrap (max words per line):";
            t["MaxCharactersPerLine"] = "Max characters per line (excl. spaces):";
            t["OK"] = "OK";
            // Second assignment of Cancel in this loader. Being the last, its value is the one Get
            // returns.
            t["Cancel"] = "Cancel";
            t["Reset"] = "Reset";
            t["ResetConfirm"] = "Reset all settings to default values?";
            
            // Registrazione
            t["RegistrationTitle"] = "Upgrade to PRO";
            t["EnterUnlockCode"] = "Enter unlock code:";
            t["Activate"] = "Activate";
            t["BuyPRO"] = "Buy PRO version";
            t["InvalidCode"] = "Invalid unlock code.";
            t["ActivationSuccess"] = "PRO version activated successfully!";
            t["AlreadyPRO"] = "You already have the PRO version.";
            t["FreeWatermark"] = "Free Mivinix CDG Creator";
            // {0} takes the save limit, and \n\n separates the limit notice from the upgrade line.
            t["SaveLimitReached"] = "You have reached the maximum number of saves ({0}) in the FREE version.\n\nUpgrade to PRO for unlimited saves!";
            // {0} takes the number of saves left.
            t["SavesRemaining"] = "Saves remaining: {0}";
            
            // Guida Rapida
            t["QuickGuideTitle"] = "Quick Guide";
            // A single string with embedded \n line breaks and space indentation. The menu paths
            // and shortcuts it names are plain text, so they must be kept in step with the
            // captions above by hand, in each loader.
            t["QuickGuideContent"] = "Mivinix CDG Creator - Quick Guide\n\nCREATE A KARAOKE CDG:\n\n1. LOAD AUDIO\n   - File > Load audio (MP3 or WAV)\n\n2. LOAD OR ENTER LYRICS\n   - File > Load lyrics (LRC or TXT file)\n   - Or: Edit > Paste lyrics from clipboard\n\n3. SYNCHRONIZE\n   - Click 'Start Sync'\n   - Press SPACE or SET when each line starts\n   - Synchronization ends automatically\n\n4. GENERATE CDG\n   - File > Generate CDG\n   - Copy the MP3 file with the same name\n\nKEYBOARD SHORTCUTS:\n- SPACE: Sync current line\n- Ctrl+A: Load audio\n- Ctrl+L: Load lyrics\n- Ctrl+G: Generate CDG\n- F2: Settings\n\nTIPS:\n- Use 'Tools > CDG Settings' to customize colors and fonts\n- The CDG and MP3 files must have the same name to work together\n";
            
            // Informazioni
            t["AboutTitle"] = "About Mivinix CDG Creator";
            // Repeats the version held in Version and contains no placeholders, so plain Get is
            // enough.
            t["AboutContent"] = "Mivinix CDG Creator v1.0\n\nCreate CDG karaoke files from synchronized text.\n\nThe CDG (CD+Graphics) format is the karaoke standard\nused by most players.\n\nBased on the 'CD+G Revealed' specifications by Pat Quillon";

            // Filtri file
            t["FilterCDGProjects"] = "CDG Creator Projects (*.cdgproj)|*.cdgproj|All files (*.*)|*.*";
            t["FilterAudio"] = "Audio files (*.mp3;*.wav)|*.mp3;*.wav|All files (*.*)|*.*";
            t["FilterLyrics"] = "Lyrics files (*.lrc;*.txt)|*.lrc;*.txt|All files (*.*)|*.*";
            // A single pair, so only the .cdg pattern is offered.
            t["FilterCDG"] = "CDG files (*.cdg)|*.cdg";
            t["FilterLRC"] = "LRC files (*.lrc)|*.lrc";
            
            // Titoli dialoghi file
            t["TitleOpenProject"] = "Open project";
            t["TitleSaveProject"] = "Save project";
            t["TitleLoadAudio"] = "Load audio file";
            t["TitleLoadLyrics"] = "Load lyrics";
            t["TitleSaveCDG"] = "Save CDG file";
            // Last English entry; the other two loaders set a matching key for each dialog title
            // here.
            t["TitleExportLRC"] = "Export LRC";
        }
        #endregion
        
        #region Italiano
        /// <summary>
        /// Same filling pattern as the English loader; it is selected only when the code is exactly
        /// "it".
        /// </summary>
        private static void LoadItalian()
        {
            // Writes into the dictionary created by LoadLanguage, the same way as the other
            // loaders.
            var t = currentTranslations;
            
            // Titoli e generale
            t["AppTitle"] = "Mivinix CDG Creator";
            t["AppTitleFree"] = "Mivinix CDG Creator (FREE)";
            t["Version"] = "v1.0";
            
            // Menu
            t["MenuFile"] = "&File";
            t["MenuEdit"] = "&Modifica";
            t["MenuTools"] = "&Strumenti";
            // Left identical to the English caption, doubled ampersand included.
            t["MenuHelpUpgrade"] = "Help&&Upgrade";
            
            // Menu File
            t["NewProject"] = "&Nuovo progetto";
            t["OpenProject"] = "&Apri progetto...";
            t["SaveProject"] = "&Salva progetto";
            t["SaveProjectAs"] = "Salva progetto &come...";
            t["LoadAudio"] = "Carica &audio...";
            t["LoadLyrics"] = "Carica &lyrics...";
            t["GenerateCDG"] = "&Genera CDG...";
            t["ExportLRC"] = "Esporta LRC...";
            // &Esci puts the access key on E, while the English caption uses x.
            t["Exit"] = "&Esci";
            
            // Menu Edit
            t["AddLine"] = "Aggiungi riga";
            t["DeleteLine"] = "Elimina riga";
            t["ClearSync"] = "Pulisci sincronizzazione";
            t["PasteLyrics"] = "Incolla lyrics da clipboard";
            t["Edit"] = "Modifica...";
            t["InsertAbove"] = "Inserisci sopra";
            t["InsertBelow"] = "Inserisci sotto";
            t["Delete"] = "Elimina";
            t["MoveUp"] = "Sposta su";
            t["MoveDown"] = "Sposta giù";
            t["Time"] = "Tempo";
            t["End"] = "Fine";
            t["TextColumn"] = "Testo";
            t["EditLine"] = "Modifica Riga";
            t["StartTime"] = "Inizio";
            t["EndTime"] = "Fine";
            t["PageStart"] = "Inizio pagina";
            t["IsComment"] = "È un commento";
            // First of two Cancel assignments in this loader; the one in the settings section
            // below overwrites it with the same text.
            t["Cancel"] = "Annulla";
            t["DeleteLineConfirm"] = "Eliminare la riga \"{0}\"?";
            t["ClearAll"] = "Elimina tutto";
            t["ClearAllConfirm"] = "Eliminare tutti i testi?\n\nQuesta azione non può essere annullata.";
            
            // Menu Tools
            t["CDGSettings"] = "&Impostazioni CDG...";
            t["AutoPagination"] = "Auto-paginazione";
            t["Language"] = "Lingua";
            // English keeps its English name in every loader, while Italiano and Español are
            // written in their own languages.
            t["English"] = "English";
            t["Italian"] = "Italiano";
            t["Spanish"] = "Español";
            
            // Menu Help
            t["QuickGuide"] = "Guida rapida";
            t["About"] = "Informazioni su...";
            t["Support"] = "Supporto";
            t["UpgradePRO"] = "Upgrade PRO";
            
            // Toolbar
            t["New"] = "Nuovo";
            t["Open"] = "Apri";
            t["Save"] = "Salva";
            t["Audio"] = "Audio";
            t["Lyrics"] = "Lyrics";
            t["GenerateCDGShort"] = "Genera CDG";
            t["Settings"] = "Impostazioni";
            
            // Pannelli
            t["CDGPreview"] = "Anteprima CDG";
            t["LyricsPanel"] = "Lyrics";
            t["Play"] = "▶ Play";
            // Resume is assigned before Pause here, unlike the English loader. Insertion order
            // does not matter for the lookup.
            t["Resume"] = "▶ Riprendi";
            t["Pause"] = "❚❚ Pausa";
            t["Stop"] = "■ Stop";
            
            // Controlli sincronizzazione
            t["SyncInfo"] = "1) Carica audio 2) Carica o incolla testo 3) Avvia la sincronizzazione 4) Premi SPAZIO o SET per ogni riga";
            t["StartSync"] = "▶ Avvia Sincronizzazione";
            t["StopSync"] = "■ Stop Sincronizzazione";
            t["SetButton"] = "SET";
            t["LoadAudioBtn"] = "Carica Audio";
            t["LoadLyricsBtn"] = "Carica Lyrics";
            t["ResetBtn"] = "Reset";
            t["SaveCDGBtn"] = "Salva CDG";
            
            // Stato
            t["Ready"] = "Pronto";
            t["Initializing"] = "Inizializzazione...";
            // Same {0}/{1} order as the English entry, so callers can pass the same arguments for
            // every language.
            t["ProcessingLine"] = "Elaborazione riga {0}/{1}";
            t["WritingFile"] = "Scrittura file...";
            t["Completed"] = "Completato!";
            
            // Messaggi
            t["NewProjectCreated"] = "Nuovo progetto creato";
            t["ProjectLoaded"] = "Progetto caricato: {0}";
            t["ProjectSaved"] = "Progetto salvato: {0}";
            t["AudioLoaded"] = "Audio caricato: {0}";
            // The count placeholder sits in the middle of the sentence here. Position within the
            // text does not matter, only the index.
            t["LyricsLoaded"] = "Lyrics caricate: {0} righe";
            t["PastedLines"] = "Incollate {0} righe da clipboard";
            t["LRCExported"] = "LRC esportato: {0}";
            t["AutoPaginationDone"] = "Auto-paginazione completata";
            t["SyncStarted"] = "Sincronizzazione avviata - premi SPAZIO o SET per ogni riga";
            t["SyncStopped"] = "Sincronizzazione terminata";
            t["SyncCleared"] = "Sincronizzazione cancellata";
            t["CDGGenerated"] = "CDG generato: {0}";
            t["ProjectReset"] = "Audio e lyrics cancellati";
            t["ResetProjectConfirm"] = "Vuoi cancellare audio e lyrics?";
            
            // Dialoghi
            t["Confirm"] = "Conferma";
            t["Warning"] = "Attenzione";
            t["Error"] = "Errore";
            t["Info"] = "Info";
            t["SaveBeforeExit"] = "Vuoi salvare il progetto prima di uscire?";
            t["ConfirmExit"] = "Conferma uscita";
            t["SaveCurrentProject"] = "Vuoi salvare il progetto corrente?";
            t["LoadAudioFirst"] = "Carica prima un file audio.";
            t["LoadLyricsFirst"] = "Carica prima le lyrics.";
            t["NoLyricsToGenerate"] = "Non ci sono lyrics da generare.";
            t["NoTimestamps"] = "Le lyrics non hanno timestamp di sincronizzazione.\nVuoi generare comunque con timing automatico?";
            // Embedded \n as in the English entry; only the wording differs.
            t["CopyMP3"] = "Vuoi copiare il file MP3 nella stessa cartella del CDG?\n(Il file CDG+MP3 devono avere lo stesso nome per funzionare insieme)";
            t["FileCopied"] = "File copiato:\n{0}";
            t["CDGCreatedSuccess"] = "File CDG creato con successo!\n\n{0}";
            t["ErrorGeneratingCDG"] = "Errore nella generazione del CDG:\n{0}";
            t["ErrorLoadingProject"] = "Errore nel caricamento del progetto:\n{0}";
            t["ErrorSavingProject"] = "Errore nel salvataggio:\n{0}";
            t["ErrorLoadingLyrics"] = "Errore nel caricamento lyrics:\n{0}";
            t["ErrorLoadingAudio"] = "Impossibile caricare il file audio.";
            t["ErrorExporting"] = "Errore nell'esportazione:\n{0}";
            t["ClearSyncConfirm"] = "Vuoi cancellare tutti i timestamp di sincronizzazione?";
            t["SyncCompleted"] = "Sincronizzazione completata!";
            // Same three placeholders as the English LineStatus, wrapped in escaped quotes.
            t["LineStatus"] = "Riga {0}/{1}: \"{2}\"";
            
            // Dialogo impostazioni
            t["CDGSettingsTitle"] = "Impostazioni CDG";
            t["TabColors"] = "Colori";
            t["TabFont"] = "Font";
            t["TabLayout"] = "Layout";
            t["TabEffects"] = "Effetti";
            
            // Colori
            t["Palette16Colors"] = "Palette (16 colori):";
            t["Background"] = "Sfondo:";
            t["Border"] = "Bordo:";
            t["Text"] = "Testo:";
            t["Highlighted"] = "Evidenziato:";
            t["Outline"] = "Contorno:";
            
            // Font
            t["FontFamily"] = "Famiglia font:";
            t["FontSize"] = "Dimensione:";
            t["Bold"] = "Grassetto";
            t["OutlineCheck"] = "Contorno";
            t["OutlineWidth"] = "Spessore contorno:";
            
            // Layout
            t["LinesPerScreen"] = "Righe per schermata:";
            t["LineSpacing"] = "Spaziatura righe:";
            t["Alignment"] = "Allineamento:";
            t["AlignLeft"] = "Sinistra";
            t["AlignCenter"] = "Centro";
            t["AlignRight"] = "Destra";
            t["MarginsPixels"] = "Margini (pixel)";
            t["MarginLeft"] = "Sinistro:";
            t["MarginRight"] = "Destro:";
            t["MarginTop"] = "Superiore:";
            t["MarginBottom"] = "Inferiore:";
            
            // Effetti
            t["SweepHighlight"] = "Evidenziazione a scorrimento (sweep)";
            t["SweepSpeed"] = "Velocità sweep (ms/char):";
            t["PreDisplayMs"] = "Anticipo visualizzazione (ms):";
            t["HighlightAdvanceMs"] = "Anticipo evidenziazione (ms):";
            t["InitialCountdown"] = "Countdown iniziale";
            t["ShowCountdown"] = "Mostra countdown";
            t["Seconds"] = "Secondi:";
            t["WordWrapLimit"] = "Testo a capo (max parole per riga):";
            t["MaxCharactersPerLine"] = "Max caratteri per riga (esclusi spazi):";
            t["OK"] = "OK";
            // Overwrites the earlier Cancel entry of this loader with the same text.
            t["Cancel"] = "Annulla";
            t["Reset"] = "Reset";
            t["ResetConfirm"] = "Ripristinare tutte le impostazioni ai valori predefiniti?";
            
            // Registrazione
            t["RegistrationTitle"] = "Upgrade alla versione PRO";
            t["EnterUnlockCode"] = "Inserisci codice sblocco:";
            t["Activate"] = "Attiva";
            t["BuyPRO"] = "Acquista versione PRO";
            t["InvalidCode"] = "Codice sblocco non valido.";
            t["ActivationSuccess"] = "Versione PRO attivata con successo!";
            t["AlreadyPRO"] = "Hai già la versione PRO.";
            t["FreeWatermark"] = "Free Mivinix CDG Creator";
            // {0} is the save limit; \n\n separates the two sentences as in English.
            t["SaveLimitReached"] = "Hai raggiunto il numero massimo di salvataggi ({0}) nella versione FREE.\n\nFai l'upgrade alla versione PRO per salvataggi illimitati!";
            t["SavesRemaining"] = "Salvataggi rimanenti: {0}";
            
            // Guida Rapida
            t["QuickGuideTitle"] = "Guida Rapida";
            // Menu paths inside the text use the Italian captions, such as Strumenti and Modifica,
            // so they match what this loader puts in the menus.
            t["QuickGuideContent"] = "Mivinix CDG Creator - Guida Rapida\n\nCREARE UN KARAOKE CDG:\n\n1. CARICA AUDIO\n   - File > Carica audio (MP3 o WAV)\n\n2. CARICA O INSERISCI LYRICS\n   - File > Carica lyrics (file LRC o TXT)\n   - Oppure: Modifica > Incolla lyrics da clipboard\n\n3. SINCRONIZZA\n   - Clicca 'Avvia Sincronizzazione'\n   - Premi SPAZIO o SET quando inizia ogni riga\n   - La sincronizzazione termina automaticamente\n\n4. GENERA CDG\n   - File > Genera CDG\n   - Copia il file MP3 con lo stesso nome\n\nTASTI RAPIDI:\n- SPAZIO: Sincronizza riga corrente\n- Ctrl+A: Carica audio\n- Ctrl+L: Carica lyrics\n- Ctrl+G: Genera CDG\n- F2: Impostazioni\n\nSUGGERIMENTI:\n- Usa 'Strumenti > Impostazioni CDG' per personalizzare colori e font\n- Il file CDG e MP3 devono avere lo stesso nome per funzionare insieme\n";
            
            // Informazioni
            t["AboutTitle"] = "Informazioni su Mivinix CDG Creator";
            // Repeats the version held in Version, as in the English loader.
            t["AboutContent"] = "Mivinix CDG Creator v1.0\n\nCrea file CDG karaoke da testo sincronizzato.\n\nIl formato CDG (CD+Graphics) è lo standard karaoke\nutilizzato dalla maggior parte dei player.\n\nBasato sulle specifiche 'CD+G Revealed' di Pat Quillon";

            // Filtri file
            t["FilterCDGProjects"] = "Progetti CDG Creator (*.cdgproj)|*.cdgproj|Tutti i file (*.*)|*.*";
            t["FilterAudio"] = "File audio (*.mp3;*.wav)|*.mp3;*.wav|Tutti i file (*.*)|*.*";
            t["FilterLyrics"] = "File lyrics (*.lrc;*.txt)|*.lrc;*.txt|Tutti i file (*.*)|*.*";
            t["FilterCDG"] = "File CDG (*.cdg)|*.cdg";
            t["FilterLRC"] = "File LRC (*.lrc)|*.lrc";
            
            // Titoli dialoghi file
            t["TitleOpenProject"] = "Apri progetto";
            t["TitleSaveProject"] = "Salva progetto";
            t["TitleLoadAudio"] = "Carica file audio";
            t["TitleLoadLyrics"] = "Carica lyrics";
            t["TitleSaveCDG"] = "Salva file CDG";
            // Last Italian entry.
            t["TitleExportLRC"] = "Esporta LRC";
        }
        #endregion
        
        #region Spagnolo
        /// <summary>
        /// Same filling pattern; it is selected only when the code is exactly "es".
        /// </summary>
        private static void LoadSpanish()
        {
            // Writes into the dictionary created by LoadLanguage, the same way as the other
            // loaders.
            var t = currentTranslations;
            
            // Titoli e generale
            t["AppTitle"] = "Mivinix CDG Creator";
            t["AppTitleFree"] = "Mivinix CDG Creator (FREE)";
            t["Version"] = "v1.0";
            
            // Menu
            t["MenuFile"] = "&Archivo";
            t["MenuEdit"] = "&Editar";
            t["MenuTools"] = "&Herramientas";
            // Left as in English, including the doubled ampersand.
            t["MenuHelpUpgrade"] = "Help&&Upgrade";
            
            // Menu File
            t["NewProject"] = "&Nuevo proyecto";
            t["OpenProject"] = "&Abrir proyecto...";
            t["SaveProject"] = "&Guardar proyecto";
            t["SaveProjectAs"] = "Guardar proyecto &como...";
            t["LoadAudio"] = "Cargar &audio...";
            t["LoadLyrics"] = "Cargar &letras...";
            t["GenerateCDG"] = "&Generar CDG...";
            t["ExportLRC"] = "Exportar LRC...";
            // &Salir puts the access key on S.
            t["Exit"] = "&Salir";
            
            // Menu Edit
            t["AddLine"] = "Añadir línea";
            t["DeleteLine"] = "Eliminar línea";
            t["ClearSync"] = "Borrar sincronización";
            t["PasteLyrics"] = "Pegar letras desde portapapeles";
            t["Edit"] = "Editar...";
            t["InsertAbove"] = "Insertar Arriba";
            t["InsertBelow"] = "Insertar Abajo";
            t["Delete"] = "Eliminar";
            t["MoveUp"] = "Mover Arriba";
            t["MoveDown"] = "Mover Abajo";
            t["Time"] = "Tiempo";
            t["End"] = "Fin";
            t["TextColumn"] = "Texto";
            t["EditLine"] = "Editar Línea";
            t["StartTime"] = "Inicio";
            t["EndTime"] = "Fin";
            t["PageStart"] = "Inicio de página";
            t["IsComment"] = "Es un comentario";
            // First of two Cancel assignments in this loader; the later one keeps the same text.
            t["Cancel"] = "Cancelar";
            t["DeleteLineConfirm"] = "¿Eliminar línea \"{0}\"?";
            t["ClearAll"] = "Eliminar Todo";
            t["ClearAllConfirm"] = "¿Eliminar todas las letras?\n\nEsta acción no se puede deshacer.";
            
            // Menu Tools
            t["CDGSettings"] = "&Configuración CDG...";
            t["AutoPagination"] = "Auto-paginación";
            t["Language"] = "Idioma";
            t["English"] = "English";
            t["Italian"] = "Italiano";
            t["Spanish"] = "Español";
            
            // Menu Help
            t["QuickGuide"] = "Guía rápida";
            t["About"] = "Acerca de...";
            t["Support"] = "Soporte";
            t["UpgradePRO"] = "Upgrade PRO";
            
            // Toolbar
            t["New"] = "Nuevo";
            t["Open"] = "Abrir";
            t["Save"] = "Guardar";
            t["Audio"] = "Audio";
            t["Lyrics"] = "Letras";
            t["GenerateCDGShort"] = "Generar CDG";
            t["Settings"] = "Configuración";
            
            // Pannelli
            t["CDGPreview"] = "Vista previa CDG";
            t["LyricsPanel"] = "Letras";
            t["Play"] = "▶ Play";
            t["Resume"] = "▶ Reanudar";
            t["Pause"] = "❚❚ Pausa";
            t["Stop"] = "■ Stop";
            
            // Controlli sincronizzazione
            t["SyncInfo"] = "1) Cargar audio 2) Cargar o pegar letras 3) Iniciar sincronización 4) Presionar ESPACIO o ESTABLECER para cada línea";
            t["StartSync"] = "▶ Iniciar Sincronización";
            t["StopSync"] = "■ Detener Sincronización";
            // SET stays untranslated here as in the other loaders, although the SyncInfo text
            // above names the button differently.
            t["SetButton"] = "SET";
            t["LoadAudioBtn"] = "Cargar Audio";
            t["LoadLyricsBtn"] = "Cargar Letras";
            t["ResetBtn"] = "Reset";
            t["SaveCDGBtn"] = "Guardar CDG";
            
            // Stato
            t["Ready"] = "Listo";
            t["Initializing"] = "Inicializando...";
            t["ProcessingLine"] = "Procesando línea {0}/{1}";
            t["WritingFile"] = "Escribiendo archivo...";
            // The inverted exclamation and question marks are literal characters, like the glyphs
            // above, and need the same source encoding.
            t["Completed"] = "¡Completado!";
            
            // Messaggi
            t["NewProjectCreated"] = "Nuevo proyecto creado";
            t["ProjectLoaded"] = "Proyecto cargado: {0}";
            t["ProjectSaved"] = "Proyecto guardado: {0}";
            t["AudioLoaded"] = "Audio cargado: {0}";
            t["LyricsLoaded"] = "Letras cargadas: {0} líneas";
            t["PastedLines"] = "Pegadas {0} líneas desde portapapeles";
            t["LRCExported"] = "LRC exportado: {0}";
            t["AutoPaginationDone"] = "Auto-paginación completada";
            t["SyncStarted"] = "Sincronización iniciada - presiona ESPACIO o SET para cada línea";
            t["SyncStopped"] = "Sincronización detenida";
            t["SyncCleared"] = "Sincronización borrada";
            t["CDGGenerated"] = "CDG generado: {0}";
            t["ProjectReset"] = "Audio y letras borrados";
            t["ResetProjectConfirm"] = "¿Desea borrar audio y letras?";
            
            // Dialoghi
            t["Confirm"] = "Confirmar";
            t["Warning"] = "Advertencia";
            t["Error"] = "Error";
            t["Info"] = "Info";
            t["SaveBeforeExit"] = "¿Desea guardar el proyecto antes de salir?";
            t["ConfirmExit"] = "Confirmar salida";
            t["SaveCurrentProject"] = "¿Desea guardar el proyecto actual?";
            t["LoadAudioFirst"] = "Por favor, cargue primero un archivo de audio.";
            t["LoadLyricsFirst"] = "Por favor, cargue primero las letras.";
            t["NoLyricsToGenerate"] = "No hay letras para generar.";
            t["NoTimestamps"] = "Las letras no tienen marcas de tiempo de sincronización.\n¿Desea generar con temporización automática?";
            t["CopyMP3"] = "¿Desea copiar el archivo MP3 a la misma carpeta que el CDG?\n(Los archivos CDG+MP3 deben tener el mismo nombre para funcionar juntos)";
            t["FileCopied"] = "Archivo copiado:\n{0}";
            t["CDGCreatedSuccess"] = "¡Archivo CDG creado con éxito!\n\n{0}";
            t["ErrorGeneratingCDG"] = "Error al generar el CDG:\n{0}";
            t["ErrorLoadingProject"] = "Error al cargar el proyecto:\n{0}";
            t["ErrorSavingProject"] = "Error al guardar:\n{0}";
            t["ErrorLoadingLyrics"] = "Error al cargar las letras:\n{0}";
            t["ErrorLoadingAudio"] = "No se puede cargar el archivo de audio.";
            t["ErrorExporting"] = "Error al exportar:\n{0}";
            t["ClearSyncConfirm"] = "¿Desea borrar todas las marcas de tiempo de sincronización?";
            t["SyncCompleted"] = "¡Sincronización completada!";
            // Same three placeholders as the other LineStatus entries.
            t["LineStatus"] = "Línea {0}/{1}: \"{2}\"";
            
            // Dialogo impostazioni
            t["CDGSettingsTitle"] = "Configuración CDG";
            t["TabColors"] = "Colores";
            t["TabFont"] = "Fuente";
            // Tab names are separate keys from similar labels elsewhere, so each can be changed
            // alone.
            t["TabLayout"] = "Diseño";
            t["TabEffects"] = "Efectos";
            
            // Colori
            t["Palette16Colors"] = "Paleta (16 colores):";
            t["Background"] = "Fondo:";
            t["Border"] = "Borde:";
            t["Text"] = "Texto:";
            t["Highlighted"] = "Resaltado:";
            t["Outline"] = "Contorno:";
            
            // Font
            t["FontFamily"] = "Familia de fuente:";
            t["FontSize"] = "Tamaño:";
            t["Bold"] = "Negrita";
            t["OutlineCheck"] = "Contorno";
            t["OutlineWidth"] = "Ancho del contorno:";
            
            // Layout
            t["LinesPerScreen"] = "Líneas por pantalla:";
            t["LineSpacing"] = "Espaciado de líneas:";
            t["Alignment"] = "Alineación:";
            t["AlignLeft"] = "Izquierda";
            t["AlignCenter"] = "Centro";
            t["AlignRight"] = "Derecha";
            t["MarginsPixels"] = "Márgenes (píxeles)";
            t["MarginLeft"] = "Izquierdo:";
            t["MarginRight"] = "Derecho:";
            t["MarginTop"] = "Superior:";
            t["MarginBottom"] = "Inferior:";
            
            // Effetti
            t["SweepHighlight"] = "Resaltado deslizante (sweep)";
            t["SweepSpeed"] = "Velocidad sweep (ms/car):";
            t["PreDisplayMs"] = "Tiempo de pre-visualización (ms):";
            t["HighlightAdvanceMs"] = "Adelanto de resaltado (ms):";
            t["InitialCountdown"] = "Cuenta regresiva inicial";
            t["ShowCountdown"] = "Mostrar cuenta regresiva";
            t["Seconds"] = "Segundos:";
            t["WordWrapLimit"] = "Ajuste de línea (máx palabras por línea):";
            t["MaxCharactersPerLine"] = "Máx caracteres por línea (excl. espacios):";
            t["OK"] = "OK";
            // Second Cancel assignment in this loader; this is the value Get returns.
            t["Cancel"] = "Cancelar";
            // Reset is translated here while ResetBtn keeps "Reset"; they are separate keys with
            // different texts.
            t["Reset"] = "Restablecer";
            t["ResetConfirm"] = "¿Restablecer todas las configuraciones a los valores predeterminados?";
            
            // Registrazione
            t["RegistrationTitle"] = "Upgrade a versión PRO";
            t["EnterUnlockCode"] = "Introduce el código de desbloqueo:";
            t["Activate"] = "Activar";
            t["BuyPRO"] = "Comprar versión PRO";
            t["InvalidCode"] = "Código de desbloqueo inválido.";
            t["ActivationSuccess"] = "¡Versión PRO activada con éxito!";
            t["AlreadyPRO"] = "Ya tienes la versión PRO.";
            t["FreeWatermark"] = "Free Mivinix CDG Creator";
            // {0} is the save limit; \n\n separates the notice from the upgrade line.
            t["SaveLimitReached"] = "Has alcanzado el número máximo de guardados ({0}) en la versión FREE.\n\n¡Actualiza a PRO para guardados ilimitados!";
            t["SavesRemaining"] = "Guardados restantes: {0}";
            
            // Guida Rapida
            t["QuickGuideTitle"] = "Guía Rápida";
            // Menu paths inside the text use the Spanish captions, such as Herramientas and
            // Editar.
            t["QuickGuideContent"] = "Mivinix CDG Creator - Guía Rápida\n\nCREAR UN KARAOKE CDG:\n\n1. CARGAR AUDIO\n   - Archivo > Cargar audio (MP3 o WAV)\n\n2. CARGAR O INTRODUCIR LETRAS\n   - Archivo > Cargar letras (archivo LRC o TXT)\n   - O: Editar > Pegar letras desde portapapeles\n\n3. SINCRONIZAR\n   - Haz clic en 'Iniciar Sincronización'\n   - Presiona ESPACIO o SET cuando comience cada línea\n   - La sincronización termina automáticamente\n\n4. GENERAR CDG\n   - Archivo > Generar CDG\n   - Copia el archivo MP3 con el mismo nombre\n\nATAJOS DE TECLADO:\n- ESPACIO: Sincronizar línea actual\n- Ctrl+A: Cargar audio\n- Ctrl+L: Cargar letras\n- Ctrl+G: Generar CDG\n- F2: Configuración\n\nCONSEJOS:\n- Usa 'Herramientas > Configuración CDG' para personalizar colores y fuentes\n- Los archivos CDG y MP3 deben tener el mismo nombre para funcionar juntos\n";
            
            // Informazioni
            t["AboutTitle"] = "Acerca de Mivinix CDG Creator";
            // Repeats the version held in Version, as in the other loaders.
            t["AboutContent"] = "Mivinix CDG Creator v1.0\n\nCrea archivos CDG de karaoke a partir de texto sincronizado.\n\nEl formato CDG (CD+Graphics) es el estándar de karaoke\nutilizado por la mayoría de los reproductores.\n\nBasado en las especificaciones 'CD+G Revealed' de Pat Quillon";

            // Filtri file
            t["FilterCDGProjects"] = "Proyectos CDG Creator (*.cdgproj)|*.cdgproj|Todos los archivos (*.*)|*.*";
            // Only the descriptions change; the patterns stay as in English.
            t["FilterAudio"] = "Archivos de audio (*.mp3;*.wav)|*.mp3;*.wav|Todos los archivos (*.*)|*.*";
            t["FilterLyrics"] = "Archivos de letras (*.lrc;*.txt)|*.lrc;*.txt|Todos los archivos (*.*)|*.*";
            t["FilterCDG"] = "Archivos CDG (*.cdg)|*.cdg";
            t["FilterLRC"] = "Archivos LRC (*.lrc)|*.lrc";
            
            // Titoli dialoghi file
            t["TitleOpenProject"] = "Abrir proyecto";
            t["TitleSaveProject"] = "Guardar proyecto";
            t["TitleLoadAudio"] = "Cargar archivo de audio";
            t["TitleLoadLyrics"] = "Cargar letras";
            t["TitleSaveCDG"] = "Guardar archivo CDG";
            // Last entry. After this method returns, LoadLanguage is done and the dictionary is
            // what Get reads until the next SetLanguage.
            t["TitleExportLRC"] = "Exportar LRC";
        }
        #endregion
    }
}
