/*
 * Turns a lyrics project into a CD+G packet stream and writes it to a file. Encode resets its
 * state and then appends packets to one list in time order: the palette, the screen and border
 * presets, an optional countdown and the first window of lines. After that, each lyric line gets a
 * wait, a left-to-right highlight sweep, the erasure of the line sung before it, and the refill of
 * a freed slot with a line two ahead. Every appended packet also advances currentPacketIndex, so
 * that counter is the timeline position, and empty packets pad the gaps up to each step's
 * timestamp. currentScreen mirrors the palette indices the emitted packets leave on the display,
 * and the tile updates are XOR masks computed against it, so it has to stay in step with every
 * drawing packet. FontRenderer supplies target images as indexed buffers, and WriteToFile
 * serializes the finished list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CdgCreator.Helpers;
using CdgCreator.Localization;
using CdgCreator.Models;

namespace CdgCreator.Engine
{
    /// <summary>
    /// Encoder principale per la generazione di file CD+G
    /// Ottimizzato per produrre file piccoli e compatibili
    /// </summary>
    public class CdgEncoder : IDisposable
    {
        /// <summary>
        /// The project supplies Lyrics, which are read by index throughout; settings is the
        /// project's Settings reference taken once in the constructor, so assigning a new object to
        /// project.Settings later is not seen by this encoder.
        /// </summary>
        private Models.CdgProject project;
        private Models.CdgSettings settings;
        /// <summary>
        /// The renderer is created and owned by this encoder and released in Dispose; each drawing
        /// path calls RenderLines and then GetIndexedBuffer on it to obtain a target image in
        /// palette indices.
        /// </summary>
        private FontRenderer fontRenderer;
        
        // Pacchetti da scrivere
        private List<CdgPacket> packets;
        
        // Buffer schermo corrente (indice colori CD+G)
        private byte[,] currentScreen;
        /// <summary>
        /// Receives a copy of currentScreen before full-page renders; both buffers are indexed [y,
        /// x] and sized CDG_HEIGHT by CDG_WIDTH, covering the border area as well as the visible
        /// area.
        /// </summary>
        private byte[,] previousScreen;
        
        // Stato encoding
        private long currentPacketIndex;
        /// <summary>
        /// These counters are reset at the start of each Encode, together with currentPacketIndex;
        /// that index is incremented beside every packets.Add, so it always equals packets.Count
        /// and is the time slot the next packet will occupy.
        /// </summary>
        private int currentPageIndex;
        private int currentLineInPage;
        
        // Gestore finestra scorrevole (4 righe alla volta)
        private SlidingWindowManager slidingWindow;
        /// <summary>
        /// Holds -1 until Encode draws the first window, then holds the window manager's start
        /// index at that moment.
        /// </summary>
        private int lastWindowStartIndex = -1; // Per rilevare cambiamenti finestra
        
        /// <summary>
        /// Arguments are (current, total, message); every call here passes 100 as total, so current
        /// reads as a percentage.
        /// </summary>
        public event Action<int, int, string> ProgressChanged;

        /// <summary>
        /// Allocates both screen buffers at full CD+G size; they start at zero and take the
        /// background index only once EmitMemoryPreset runs inside Encode.
        /// </summary>
        public CdgEncoder(Models.CdgProject project)
        {
            this.project = project;
            this.settings = project.Settings;
            this.fontRenderer = new FontRenderer(settings);
            this.packets = new List<CdgPacket>();
            this.currentScreen = new byte[CdgSettings.CDG_HEIGHT, CdgSettings.CDG_WIDTH];
            this.previousScreen = new byte[CdgSettings.CDG_HEIGHT, CdgSettings.CDG_WIDTH];
            this.slidingWindow = new SlidingWindowManager();
        }

        /// <summary>
        /// Esegue la codifica e salva il file CDG
        /// </summary>
        public void Encode(string outputPath)
        {
            // Clearing the list and the counters lets the same instance encode again; without
            // this, a second call would append to the old packets and offset every timestamp.
            packets.Clear();
            currentPacketIndex = 0;
            currentPageIndex = 0;
            currentLineInPage = 0;
            lastWindowStartIndex = -1;
            
            // Calcola tempi di fine
            project.AutoCalculateEndTimes();
            
            // Inizializza window manager
            slidingWindow.Reset();
            // The window manager is reset and sized before the first GetWindowLines call below,
            // which depends on this state.
            slidingWindow.SetTotalLines(project.Lyrics.Count);
            
            // Durata totale
            long totalDurationMs = project.DurationMs;
            // Falls back to the last line's end plus three seconds when the project has no
            // duration; for example, a last EndTime of 62.5 s gives 65500 ms.
            if (totalDurationMs <= 0 && project.Lyrics.Count > 0)
            {
                var lastLine = project.Lyrics[project.Lyrics.Count - 1];
                totalDurationMs = (long)lastLine.EndTime.TotalMilliseconds + 3000; // +3 sec
            }
            // An empty project with no duration ends up at 10000 ms, so the output always has at
            // least ten seconds of packets.
            totalDurationMs = Math.Max(totalDurationMs, 10000); // Min 10 secondi
            
            // The truncating cast mirrors TimeToPacket; at 300 packets per second, 65500 ms would
            // give 19650 packets, and the final padding fills the stream up to this count.
            long totalPackets = (long)(totalDurationMs * CdgSettings.PACKETS_PER_SECOND / 1000.0);

            // Progress goes to 0 here, rises per line in the loop, then jumps to 95 for the file
            // write and 100 at the end.
            ReportProgress(0, 100, "Inizializzazione...");
            
            // === INIZIALIZZAZIONE ===
            
            // 1. Caricamento palette
            EmitPaletteLoad();
            
            // 2. Memory Preset per svuotare
            EmitMemoryPreset(settings.BackgroundColorIndex);
            
            // 3. Border Preset
            EmitBorderPreset(settings.BorderColorIndex);
            
            // 4. Countdown iniziale (solo visivo, no audio)
            if (settings.ShowCountdown && project.Lyrics.Count > 0)
            {
                // The countdown is timed backwards from the first line's StartTime and advances
                // currentPacketIndex, so the first page below is placed after it.
                EmitCountdown(project.Lyrics[0].StartTime);
            }
            
            // 5. Prima pagina (con finestra scorrevole)
            if (project.Lyrics.Count > 0)
            {
                // Calcola quando mostrare la prima pagina
                var firstLine = project.Lyrics[0];
                // The first page appears PreDisplayMs before the first line starts; at 300 packets
                // per second, a line at 5 s with a 2000 ms pre-display gives packet 900.
                long pageStartPacket = TimeToPacket(firstLine.StartTime) - (long)(settings.PreDisplayMs * CdgSettings.PACKETS_PER_SECOND / 1000.0);
                // If the countdown or the presets already passed that point, the page is drawn
                // immediately and the requested pre-display is shortened.
                pageStartPacket = Math.Max(pageStartPacket, currentPacketIndex);
                
                // Emetti timing per arrivare alla prima pagina
                EmitTimingPackets((int)(pageStartPacket - currentPacketIndex));
                
                // Renderizza prima pagina (prime 4 righe)
                var windowLines = slidingWindow.GetWindowLines(project.Lyrics);
                // RenderPage diffs against currentScreen, which the memory preset has filled with
                // the background, so only tiles that carry text are emitted.
                RenderPage(windowLines);
                lastWindowStartIndex = slidingWindow.WindowStartIndex;
            }
            
            // 6. Processa ogni riga con highlight sweep
            int totalLines = project.Lyrics.Count;
            
            // Righe attualmente presenti nelle 4 posizioni della finestra
            LyricLine[] currentWindowLines = new LyricLine[SlidingWindowManager.WINDOW_SIZE];
            // Mirrors the four window slots on screen: slot i starts with line i, and with fewer
            // lines than WINDOW_SIZE the remaining slots stay null.
            for (int i = 0; i < SlidingWindowManager.WINDOW_SIZE && i < totalLines; i++)
            {
                currentWindowLines[i] = project.Lyrics[i];
            }
            
            // Line k is always sung in slot k % WINDOW_SIZE; each iteration waits for that line,
            // sweeps it, erases the previous slot, and refills the slot erased one iteration
            // earlier.
            for (int lineIndex = 0; lineIndex < totalLines; lineIndex++)
            {
                var line = project.Lyrics[lineIndex];
                
                // totalLines is at least 1 inside the loop, so the division is safe; the
                // percentage ranges from 0 up to just under 100.
                ReportProgress(lineIndex * 100 / totalLines, 100, $"Elaborazione riga {lineIndex + 1}/{totalLines}");
                
                // Posizione della riga corrente nella finestra (0-3)
                int currentPosInWindow = lineIndex % SlidingWindowManager.WINDOW_SIZE;
                
                // Vai al momento del highlight
                long highlightPacket = TimeToPacket(line.StartTime) - (long)(settings.HighlightAdvanceMs * CdgSettings.PACKETS_PER_SECOND / 1000.0);
                // Clamping stops the count from going negative when earlier packets have already
                // moved past this line's advanced start; in that case the highlight begins late
                // instead of moving the timeline back.
                highlightPacket = Math.Max(highlightPacket, currentPacketIndex);
                EmitTimingPackets((int)(highlightPacket - currentPacketIndex));
                
                // Highlight progressivo (sweep)
                if (settings.UseSweepHighlight && !line.IsComment)
                {
                    // The sweep emits its own timing packets up to the line's advanced EndTime, so
                    // everything after it in this iteration happens once the line is finished;
                    // comment lines and disabled sweeps skip straight to the erase.
                    EmitSweepHighlightInWindow(line, currentPosInWindow);
                }
                
                // 1. Cancella la riga precedente (già cantata)
                if (lineIndex >= 1)
                {
                    int posToClear = (currentPosInWindow - 1 + SlidingWindowManager.WINDOW_SIZE) % SlidingWindowManager.WINDOW_SIZE;
                    ClearSingleLine(posToClear, currentWindowLines);
                    currentWindowLines[posToClear] = null;
                }
                
                // 2. Riempie la posizione liberata al passo precedente con la riga che vi verrà cantata
                if (lineIndex >= 2)
                {
                    int posToUpdate = (currentPosInWindow - 2 + SlidingWindowManager.WINDOW_SIZE) % SlidingWindowManager.WINDOW_SIZE;
                    int distance = (posToUpdate - currentPosInWindow + SlidingWindowManager.WINDOW_SIZE) % SlidingWindowManager.WINDOW_SIZE;
                    if (distance == 0) distance = SlidingWindowManager.WINDOW_SIZE;
                    int nextLineIndex = lineIndex + distance;
                    
                    // Near the end of the song there is no line two ahead, so the freed slot stays
                    // empty and the window shrinks.
                    if (nextLineIndex < totalLines)
                    {
                        var newLine = project.Lyrics[nextLineIndex];
                        currentWindowLines[posToUpdate] = newLine;
                        // The current slot is passed as the highlighted position, so the rerender
                        // leaves the already swept pixels of the line being sung untouched.
                        UpdateSingleLine(posToUpdate, newLine, currentWindowLines, currentPosInWindow);
                    }
                }
                
                // Only written here and reset in Encode; no method shown reads it.
                currentLineInPage = currentPosInWindow;
            }
            
            // Fine brano: emetti pacchetti rimanenti fino alla durata totale
            EmitTimingPackets((int)(totalPackets - currentPacketIndex));
            
            // === SCRITTURA FILE ===
            ReportProgress(95, 100, LocalizationManager.Get("WritingFile"));
            
            // All packets stay in memory until this point; the file is created only after the
            // whole timeline has been built.
            WriteToFile(outputPath);
            
            ReportProgress(100, 100, LocalizationManager.Get("Completed"));
        }

        #region Pacchetti di Inizializzazione

        /// <summary>
        /// Converts the first CDG_MAX_COLORS palette entries with ColorToCdgColor and sends them as
        /// two packets (colors 0-7, then 8-15); settings.Palette must have at least that many
        /// entries.
        /// </summary>
        private void EmitPaletteLoad()
        {
            var colors = new ushort[CdgSettings.CDG_MAX_COLORS];
            for (int i = 0; i < CdgSettings.CDG_MAX_COLORS; i++)
            {
                colors[i] = Models.CdgSettings.ColorToCdgColor(settings.Palette[i]);
            }
            
            // Carica colori 0-7
            packets.Add(CdgPacket.CreateLoadColorsLow(colors));
            currentPacketIndex++;
            
            // Carica colori 8-15
            packets.Add(CdgPacket.CreateLoadColorsHigh(colors));
            currentPacketIndex++;
        }

        /// <summary>
        /// Emits sixteen preset packets with repeat values 0 to 15, then sets the whole mirror
        /// buffer to colorIndex so that later XOR masks are computed from a background-filled
        /// screen.
        /// </summary>
        private void EmitMemoryPreset(int colorIndex)
        {
            // Invia il preset su tutti i 16 repeat per garantire la pulizia
            for (int repeat = 0; repeat < 16; repeat++)
            {
                packets.Add(CdgPacket.CreateMemoryPreset(colorIndex, repeat));
                currentPacketIndex++;
            }
            
            // Riempie il buffer virtuale
            for (int y = 0; y < CdgSettings.CDG_HEIGHT; y++)
            {
                for (int x = 0; x < CdgSettings.CDG_WIDTH; x++)
                {
                    currentScreen[y, x] = (byte)colorIndex;
                }
            }
        }

        /// <summary>
        /// Changes only the border color; currentScreen is not touched.
        /// </summary>
        private void EmitBorderPreset(int colorIndex)
        {
            packets.Add(CdgPacket.CreateBorderPreset(colorIndex));
            currentPacketIndex++;
        }

        /// <summary>
        /// Each empty packet occupies one time slot; a zero or negative count emits nothing, which
        /// is what makes the callers' "target minus current" arithmetic safe when they are already
        /// late.
        /// </summary>
        private void EmitTimingPackets(long count)
        {
            for (long i = 0; i < count; i++)
            {
                packets.Add(CdgPacket.CreateEmpty());
                currentPacketIndex++;
            }
        }

        /// <summary>
        /// Shows the numbers CountdownSeconds down to 1, each on a freshly preset screen, spaced
        /// 300 packets apart, and ends with a preset that blanks the screen again before the first
        /// page is drawn.
        /// </summary>
        private void EmitCountdown(TimeSpan firstLineTime)
        {
            int seconds = settings.CountdownSeconds;
            
            // Calcola quando iniziare il countdown (prima della prima riga)
            long firstLinePacket = TimeToPacket(firstLineTime);
            // The 300 here is used as one second's worth of packets; with seconds = 3 and the
            // first line at packet 3000, the countdown starts at packet 3000 - 6 * 300 = 1200.
            long countdownStartPacket = firstLinePacket - (seconds + 3) * 300;
            // When the first line comes too early, the countdown starts 10 packets after the
            // presets and runs past the line's time, which pushes the first page later.
            countdownStartPacket = Math.Max(countdownStartPacket, currentPacketIndex + 10);
            
            // Timing fino all'inizio del countdown
            EmitTimingPackets((int)(countdownStartPacket - currentPacketIndex));
            
            // Watermark per versione Free
            bool showWatermark = !LicenseManager.IsPro;
            
            // Mostra i numeri del countdown
            for (int num = seconds; num >= 1; num--)
            {
                long numStartPacket = currentPacketIndex;
                // The preset puts currentScreen at the background, which EmitScreenUpdate needs,
                // because its XOR masks assume every tile starts at the background.
                EmitMemoryPreset(settings.BackgroundColorIndex);
                
                // Crea una "riga" virtuale con il numero e renderizza col font CDG
                fontRenderer.Clear();
                var countdownLine = new LyricLine { Text = num.ToString() };
                fontRenderer.RenderLines(new List<LyricLine> { countdownLine }, -1, -1, showWatermark);
                // Emits every non-background pixel of the rendered number and copies the rendered
                // buffer into currentScreen.
                EmitScreenUpdate();
                
                // Pads each number to 300 packets measured from its own start; if the preset and
                // tile packets already exceed 300, the count is negative and no padding is added.
                EmitTimingPackets(numStartPacket + 300 - currentPacketIndex); // 1 secondo meno i pacchetti di preset e rendering
            }
            
            // Pulisce lo schermo dopo il countdown
            EmitMemoryPreset(settings.BackgroundColorIndex);
        }
        
        /// <summary>
        /// Blanks the screen, draws the localized watermark text with the same full-screen update
        /// as the countdown, and then holds it for 900 empty packets.
        /// </summary>
        private void EmitWatermark()
        {
            // Watermark per la versione Free
            string watermarkText = LocalizationManager.Get("FreeWatermark");
            
            // Pulisce lo schermo
            EmitMemoryPreset(settings.BackgroundColorIndex);
            
            // Renderizza il watermark usando FontRenderer
            fontRenderer.Clear();
            var watermarkLine = new LyricLine { Text = watermarkText };
            fontRenderer.RenderLines(new List<LyricLine> { watermarkLine }, -1, -1, false);
            EmitScreenUpdate();
            
            // Mostra per 3 secondi
            EmitTimingPackets(900); // 3 secondi
        }

        #endregion

        #region Rendering Pagine

        /// <summary>
        /// Collects lines from startIndex until LINES_PER_SCREEN non-comment lines are taken, the
        /// list ends, or a later line has IsPageStart; comment lines are included but not counted,
        /// so with a limit of 4 the sequence A, comment, B, C, D, E returns five entries.
        /// </summary>
        private List<LyricLine> GetPageLines(int startIndex)
        {
            var pageLines = new List<LyricLine>();
            
            for (int i = 0, lineIndex = startIndex; 
                 lineIndex < project.Lyrics.Count && i < CdgSettings.LINES_PER_SCREEN; 
                 lineIndex++)
            {
                var line = project.Lyrics[lineIndex];
                
                // Nuova pagina se: non è la prima riga E questa riga vuole iniziare una nuova pagina
                // Max 4 righe per pagina (escluse le comment)
                if (lineIndex > startIndex && line.IsPageStart)
                {
                    // The line at startIndex is always taken even if it is a page start; only
                    // later page starts end the page.
                    break;
                }
                
                pageLines.Add(line);
                if (!line.IsComment)
                    i++;
            }
            
            return pageLines;
        }

        /// <summary>
        /// Renders the given lines and sends only the tiles that differ from currentScreen, then
        /// adopts the rendered image; EmitTile draws from the background, so changed tiles come out
        /// right only if they currently hold the background, as after the memory preset in Encode.
        /// </summary>
        private void RenderPage(List<LyricLine> lines)
        {
            // Salva screen corrente come precedente
            Array.Copy(currentScreen, previousScreen, currentScreen.Length);
            
            // Watermark per versione Free
            bool showWatermark = !LicenseManager.IsPro;
            // The watermark flag follows LicenseManager.IsPro, and this flag is computed
            // separately at each render call.
            fontRenderer.RenderLines(lines, showWatermark: showWatermark);
            
            // Ottieni buffer indicizzato (colori già corretti dal renderer)
            byte[,] newScreen = fontRenderer.GetIndexedBuffer();
            
            // Emetti pacchetti per le aree modificate
            EmitScreenDelta(newScreen);
            
            // Aggiorna screen corrente
            Array.Copy(newScreen, currentScreen, currentScreen.Length);
        }
        
        /// <summary>
        /// Like RenderPage, but emits erase-then-write XOR masks per tile, so it reaches the new
        /// image whatever the changed tiles held before, provided currentScreen matches the
        /// display.
        /// </summary>
        private void RenderPageIncremental(List<LyricLine> lines)
        {
            // Versione incrementale: mantiene le righe vecchie se non cambiano
            Array.Copy(currentScreen, previousScreen, currentScreen.Length);
            
            // Watermark per versione Free
            bool showWatermark = !LicenseManager.IsPro;
            fontRenderer.RenderLines(lines, showWatermark: showWatermark);
            byte[,] newScreen = fontRenderer.GetIndexedBuffer();
            
            // Usa XOR per aggiornare solo i pixel cambiati
            EmitScreenDeltaXor(currentScreen, newScreen);
            
            Array.Copy(newScreen, currentScreen, currentScreen.Length);
        }
        
        /// <summary>
        /// Erases one window slot's pixel band: every non-background pixel in that band is XORed
        /// back to the background, tile by tile, and currentScreen is updated pixel by pixel; slot
        /// numbers outside 0-3 are ignored.
        /// </summary>
        private void ClearSingleLine(int linePositionInWindow, LyricLine[] currentWindowLines)
        {
            if (linePositionInWindow < 0 || linePositionInWindow > 3) return;
            
            // Calcola la regione della riga
            int availableHeight = CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom;
            // The slot band is a quarter of the area between the margins; if the visible height
            // were 192 with 12 px margins and LINES_PER_SCREEN 4, lineHeight would be 42 and slot
            // 2 would start at CDG_BORDER_Y + 12 + 84.
            int lineHeight = availableHeight / CdgSettings.LINES_PER_SCREEN;
            int lineY = CdgSettings.CDG_BORDER_Y + settings.MarginTop + (linePositionInWindow * lineHeight);
            
            // Regione da cancellare (righe di tile)
            int startRow = lineY / CdgSettings.CDG_TILE_HEIGHT;
            // Tile rows can reach above and below the band (for example lineY 108, height 42 and
            // 12 px tiles give rows 9 to 12), so the inner test keeps pixels of neighbouring slots
            // intact.
            int endRow = (lineY + lineHeight - 1) / CdgSettings.CDG_TILE_HEIGHT;
            
            int bgColor = settings.BackgroundColorIndex;
            
            // Cancella la regione della riga
            for (int row = startRow; row <= endRow && row < CdgSettings.CDG_TILES_Y; row++)
            {
                for (int col = 0; col < CdgSettings.CDG_TILES_X; col++)
                {
                    int startX = col * CdgSettings.CDG_TILE_WIDTH;
                    int startY = row * CdgSettings.CDG_TILE_HEIGHT;
                    
                    var colorBuffers = new Dictionary<byte, byte[]>();
                    
                    for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
                    {
                        for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                        {
                            int py = startY + y;
                            int px = startX + x;
                            
                            // Skips pixels of edge tiles that fall outside the buffer.
                            if (py >= CdgSettings.CDG_HEIGHT || px >= CdgSettings.CDG_WIDTH) continue;
                            
                            // Solo nella regione della riga
                            if (py >= lineY && py < lineY + lineHeight)
                            {
                                byte oldColor = currentScreen[py, px];
                                // Pixels already at the background need no packet, and a tile with
                                // no such pixels emits nothing.
                                if (oldColor != bgColor)
                                {
                                    if (!colorBuffers.ContainsKey(oldColor))
                                        colorBuffers[oldColor] = new byte[CdgSettings.CDG_TILE_HEIGHT];
                                    // Each row byte holds the tile's pixels with the leftmost at
                                    // bit 5 (0x20) and column 5 at bit 0.
                                    colorBuffers[oldColor][y] |= (byte)(0x20 >> x);
                                    currentScreen[py, px] = (byte)bgColor;
                                }
                            }
                        }
                    }
                    
                    // Emetti XOR per cancellare
                    foreach (var kvp in colorBuffers)
                    {
                        // One packet per colour: XORing a pixel holding kvp.Key with kvp.Key ^
                        // bgColor leaves bgColor, for example 3 ^ (3 ^ 0) = 0.
                        packets.Add(CdgPacket.CreateTileBlockXor(row, col, 0, kvp.Key ^ bgColor, kvp.Value));
                        currentPacketIndex++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Redraws one window slot after its line changes: all slots are rendered to a fresh image,
        /// the slot's tile rows are compared with currentScreen, and the differing pixels get erase
        /// and write XOR masks, skipping the band of highlightedPosition so that a line mid-sweep
        /// keeps its highlight colour.
        /// </summary>
        private void UpdateSingleLine(int linePositionInWindow, LyricLine newLine, LyricLine[] currentWindowLines, int highlightedPosition = -1)
        {
            if (linePositionInWindow < 0 || linePositionInWindow > 3) return;
            
            // Calcola la regione della riga
            int availableHeight = CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom;
            int lineHeight = availableHeight / CdgSettings.LINES_PER_SCREEN;
            int lineY = CdgSettings.CDG_BORDER_Y + settings.MarginTop + (linePositionInWindow * lineHeight);
            
            int startRow = lineY / CdgSettings.CDG_TILE_HEIGHT;
            int endRow = (lineY + lineHeight - 1) / CdgSettings.CDG_TILE_HEIGHT;
            
            // Renderizza tutte le 4 posizioni correnti
            var linesToRender = new List<LyricLine>();
            for (int i = 0; i < SlidingWindowManager.WINDOW_SIZE; i++)
            {
                if (currentWindowLines[i] != null)
                {
                    linesToRender.Add(currentWindowLines[i]);
                }
                else
                {
                    // Null slots become empty lines, so the list always has WINDOW_SIZE entries in
                    // window order.
                    linesToRender.Add(new LyricLine { Text = "" });
                }
            }
            bool showWatermark = !LicenseManager.IsPro;
            // The renderer always draws all slots in their normal colours; the highlighted band is
            // excluded afterwards, both from the packets and from the currentScreen update.
            fontRenderer.RenderLines(linesToRender, showWatermark: showWatermark);
            byte[,] screenIndex = fontRenderer.GetIndexedBuffer();
            
            byte bgColor = (byte)settings.BackgroundColorIndex;
            
            // Calcola la regione del highlight se specificata
            int highlightStartY = -1;
            int highlightEndY = -1;
            // A value of -1 (the default) means no band is excluded; the band spans one full
            // lineHeight starting at that slot's Y.
            if (highlightedPosition >= 0)
            {
                highlightStartY = CdgSettings.CDG_BORDER_Y + settings.MarginTop + (highlightedPosition * lineHeight);
                highlightEndY = highlightStartY + lineHeight;
            }
            
            // Aggiorna solo la regione interessata
            for (int row = startRow; row <= endRow && row < CdgSettings.CDG_TILES_Y; row++)
            {
                for (int col = 0; col < CdgSettings.CDG_TILES_X; col++)
                {
                    int startX = col * CdgSettings.CDG_TILE_WIDTH;
                    int startY = row * CdgSettings.CDG_TILE_HEIGHT;
                    
                    // Verifica se questa tile ha effettivamente cambiamenti
                    bool hasChanges = false;
                    // A quick scan that stops at the first differing pixel; it also counts pixels
                    // inside the highlighted band, so a tile can pass this check and still emit
                    // nothing below.
                    for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT && !hasChanges; y++)
                    {
                        for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH && !hasChanges; x++)
                        {
                            int py = startY + y;
                            int px = startX + x;
                            if (py < CdgSettings.CDG_HEIGHT && px < CdgSettings.CDG_WIDTH)
                            {
                                byte oldColor = currentScreen[py, px];
                                byte newColor = screenIndex[py, px];
                                if (oldColor != newColor)
                                    hasChanges = true;
                            }
                        }
                    }
                    
                    // Unchanged tiles cost no packets.
                    if (!hasChanges) continue;
                    
                    // Per ogni tile con modifiche, emetti XOR per cancellare vecchio
                    // e XOR per scrivere nuovo (escludendo area highlight se attivo)
                    var oldColorBuffers = new Dictionary<byte, byte[]>();
                    var newColorBuffers = new Dictionary<byte, byte[]>();
                    
                    for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
                    {
                        for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                        {
                            int py = startY + y;
                            int px = startX + x;
                            
                            if (py >= CdgSettings.CDG_HEIGHT || px >= CdgSettings.CDG_WIDTH) continue;
                            
                            // Salta se in zona highlight
                            if (highlightedPosition >= 0 && 
                                py >= highlightStartY && py < highlightEndY)
                            {
                                // Leaves the swept pixels of the current line as they are; Encode
                                // passes the currently sung slot here.
                                continue;
                            }
                            
                            byte oldColor = currentScreen[py, px];
                            byte newColor = screenIndex[py, px];
                            
                            // A pixel can need an erase, a write, or both: background-to-text only
                            // writes, text-to-background only erases.
                            if (oldColor != newColor)
                            {
                                // XOR per pixel da cancellare (solo se non era sfondo)
                                if (oldColor != bgColor)
                                {
                                    if (!oldColorBuffers.ContainsKey(oldColor))
                                        oldColorBuffers[oldColor] = new byte[CdgSettings.CDG_TILE_HEIGHT];
                                    oldColorBuffers[oldColor][y] |= (byte)(0x20 >> x);
                                }
                                // XOR per pixel da scrivere (solo se non è sfondo)
                                if (newColor != bgColor)
                                {
                                    if (!newColorBuffers.ContainsKey(newColor))
                                        newColorBuffers[newColor] = new byte[CdgSettings.CDG_TILE_HEIGHT];
                                    newColorBuffers[newColor][y] |= (byte)(0x20 >> x);
                                }
                            }
                        }
                    }
                    
                    // Emetti pacchetti XOR per cancellare
                    foreach (var kvp in oldColorBuffers)
                    {
                        // Erase masks go out before write masks; for a pixel changing from 3 to 5
                        // on background 0, the first XOR by 3 gives 0 and the second XOR by 5
                        // gives 5.
                        packets.Add(CdgPacket.CreateTileBlockXor(row, col, 0, kvp.Key ^ bgColor, kvp.Value));
                        currentPacketIndex++;
                    }
                    
                    // Emetti pacchetti XOR per scrivere (anche i nuovi li scriviamo come XOR)
                    foreach (var kvp in newColorBuffers)
                    {
                        // Write masks XOR from the background, which is valid only because the
                        // erase packets for this tile have already brought those pixels to
                        // bgColor.
                        packets.Add(CdgPacket.CreateTileBlockXor(row, col, 0, kvp.Key ^ bgColor, kvp.Value));
                        currentPacketIndex++;
                    }
                }
            }
            
            // Aggiorna il buffer corrente solo per le posizioni non in highlight
            if (highlightedPosition >= 0)
            {
                // Every row outside the highlighted band, not only this slot's rows, takes the
                // rendered value in currentScreen.
                for (int y = 0; y < CdgSettings.CDG_HEIGHT; y++)
                {
                    for (int x = 0; x < CdgSettings.CDG_WIDTH; x++)
                    {
                        if (y >= highlightStartY && y < highlightEndY)
                        {
                            // Mantiene il vecchio valore in zona highlight
                            continue;
                        }
                        currentScreen[y, x] = screenIndex[y, x];
                    }
                }
            }
            else
            {
                // Without a highlighted band the whole rendered image is adopted as the mirror.
                Array.Copy(screenIndex, currentScreen, currentScreen.Length);
            }
        }

        /// <summary>
        /// Rerenders the page that contains globalLineIndex with that line passed as the
        /// highlighted index to RenderLines, and sends the changed tiles through EmitScreenDelta.
        /// </summary>
        private void EmitLineHighlight(int globalLineIndex)
        {
            // Evidenzia l'intera riga ridisegnando la pagina
            var pageLines = GetPageLines(GetPageStartIndex(globalLineIndex));
            // The line's offset counts from the page start and includes any comment lines before
            // it on that page.
            int lineInPage = globalLineIndex - GetPageStartIndex(globalLineIndex);
            
            // Ridisegna col nuovo highlight
            Array.Copy(currentScreen, previousScreen, currentScreen.Length);
            
            bool showWatermark = !LicenseManager.IsPro;
            fontRenderer.RenderLines(pageLines, lineInPage, showWatermark: showWatermark);
            byte[,] newScreen = fontRenderer.GetIndexedBuffer();
            
            EmitScreenDelta(newScreen);
            Array.Copy(newScreen, currentScreen, currentScreen.Length);
        }

        /// <summary>
        /// Page-based sweep: places the line by its offset in its page, spreads up to 20 steps
        /// evenly between the unadvanced StartTime and EndTime, and at each step recolours the text
        /// pixels passed since the previous step from TextColorIndex to HighlightColorIndex.
        /// </summary>
        private void EmitSweepHighlight(LyricLine line, int globalLineIndex)
        {
            if (string.IsNullOrEmpty(line.Text)) return;
            
            int lyricsLength = line.Text.Length;
            
            // Durata totale: da StartTime a EndTime (senza advance per colori precisi)
            long startPacket = TimeToPacket(line.StartTime);
            long endPacket = TimeToPacket(line.EndTime);
            long totalPackets = endPacket - startPacket;
            
            // A line whose EndTime is not after its StartTime gets no sweep.
            if (totalPackets <= 0) return;
            
            // Numero di passi = numero di caratteri (max 20)
            int numPackets = Math.Min(lyricsLength, 20);
            
            // Calcola posizione riga
            var pageLines = GetPageLines(GetPageStartIndex(globalLineIndex));
            // The row position is the offset within the page, so comment lines placed before it
            // move the sweep band down.
            int lineInPage = globalLineIndex - GetPageStartIndex(globalLineIndex);
            
            int availableHeight = CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom;
            int lineHeight = availableHeight / CdgSettings.LINES_PER_SCREEN;
            int lineY = CdgSettings.CDG_BORDER_Y + settings.MarginTop + (lineInPage * lineHeight);
            
            // Altezza effettiva del font
            int fontH = Math.Max(16, Math.Min(settings.FontSize + 10, 28)) + (settings.UseOutline ? settings.OutlineWidth * 2 : 0);
            
            // Converte in righe di tile
            int startRow = lineY / CdgSettings.CDG_TILE_HEIGHT;
            // fontH clamps FontSize + 10 to 16-28 and adds twice the outline width: FontSize 12
            // with a 2 px outline gives 26; FontSize 30 gives 28 plus the outline.
            int endRow = (lineY + fontH - 1) / CdgSettings.CDG_TILE_HEIGHT;
            
            // Calcola larghezza per carattere (6 pixel per tile)
            int totalWidth = CdgSettings.CDG_VISIBLE_WIDTH - settings.MarginLeft - settings.MarginRight;
            // Every character is given an equal share of the width between the margins, so the
            // sweep follows character count rather than glyph widths; Math.Max guards against a
            // zero length.
            int charWidth = totalWidth / Math.Max(1, lyricsLength);
            int screenStartX = CdgSettings.CDG_BORDER_X + settings.MarginLeft;
            
            int prevScreenX = screenStartX;
            
            // Itera su ogni passo di avanzamento
            for (int pkt = 1; pkt <= numPackets; pkt++)
            {
                // Posizione del margine destro dopo questo pkt
                int charPos = lyricsLength * pkt / numPackets;
                // charPos moves by length/numPackets characters per step; with 45 characters and
                // 20 steps it reaches 2, 4, 6, … 45.
                int screenX = screenStartX + charPos * charWidth;
                
                // Timing: emetti pacchetti vuoti fino al prossimo passo
                long targetPacket = startPacket + (totalPackets * pkt / numPackets);
                // Steps are spaced evenly over the line; a step that is already late emits no wait
                // and fires immediately.
                long packetsToWait = targetPacket - currentPacketIndex;
                
                if (packetsToWait > 0)
                {
                    EmitTimingPackets(packetsToWait);
                }
                
                // Highlight delle posizioni avanzate [prevScreenX, screenX)
                int startTile = prevScreenX / CdgSettings.CDG_TILE_WIDTH;
                // The tile span rounds outward, and the per-pixel test below masks off anything
                // outside [prevScreenX, screenX).
                int endTile = (screenX + CdgSettings.CDG_TILE_WIDTH - 1) / CdgSettings.CDG_TILE_WIDTH;
                
                for (int row = startRow; row <= endRow && row < CdgSettings.CDG_TILES_Y; row++)
                {
                    for (int col = startTile; col <= endTile && col < CdgSettings.CDG_TILES_X; col++)
                    {
                        byte[] bits = new byte[CdgSettings.CDG_TILE_HEIGHT];
                        bool hasChanges = false;
                        int startX = col * CdgSettings.CDG_TILE_WIDTH;
                        int startY = row * CdgSettings.CDG_TILE_HEIGHT;
                        
                        for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
                        {
                            byte rowBits = 0;
                            for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                            {
                                int px = startX + x;
                                int py = startY + y;
                                
                                // Solo nelle posizioni "avanzate" durante questo passo [prevScreenX, screenX)
                                if (px >= prevScreenX && px < screenX && py >= lineY && py < lineY + fontH)
                                {
                                    if (py < CdgSettings.CDG_HEIGHT && px < CdgSettings.CDG_WIDTH)
                                    {
                                        // Only pixels still in the text colour change, so outline,
                                        // background and already highlighted pixels are left alone
                                        // and a repeated pass emits nothing.
                                        if (currentScreen[py, px] == settings.TextColorIndex)
                                        {
                                            rowBits |= (byte)(32 >> x);
                                            hasChanges = true;
                                            currentScreen[py, px] = (byte)settings.HighlightColorIndex;
                                        }
                                    }
                                }
                            }
                            bits[y] = rowBits;
                        }
                        
                        if (hasChanges)
                        {
                            // XORing with TextColorIndex ^ HighlightColorIndex turns text pixels
                            // into the highlight colour; for example, text 1 and highlight 4 give
                            // mask 5, and 1 ^ 5 = 4.
                            packets.Add(CdgPacket.CreateTileBlockXor(row, col, 0, settings.TextColorIndex ^ settings.HighlightColorIndex, bits));
                            currentPacketIndex++;
                        }
                    }
                }
                
                // The next step starts where this one ended, so no column is swept twice.
                prevScreenX = screenX;
            }
        }
        
        /// <summary>
        /// Window-based sweep used by Encode: the line sits in slot lineInWindow, and both its
        /// start and its end are shifted earlier by HighlightAdvanceMs, so the sweep begins at the
        /// packet Encode has just waited for.
        /// </summary>
        private void EmitSweepHighlightInWindow(LyricLine line, int lineInWindow)
        {
            if (string.IsNullOrEmpty(line.Text)) return;
            if (lineInWindow < 0) return;
            
            int lyricsLength = line.Text.Length;
            
            // Applica highlight advance per la sincronizzazione visiva
            var adjustedStartTime = line.StartTime - TimeSpan.FromMilliseconds(settings.HighlightAdvanceMs);
            var adjustedEndTime = line.EndTime - TimeSpan.FromMilliseconds(settings.HighlightAdvanceMs);
            
            // Assicurati che non siano negativi
            if (adjustedStartTime < TimeSpan.Zero) adjustedStartTime = TimeSpan.Zero;
            // Clamping both ends to zero keeps very early lines from producing negative packet
            // positions.
            if (adjustedEndTime < TimeSpan.Zero) adjustedEndTime = TimeSpan.Zero;
            
            // Durata totale: da StartTime a EndTime con advance
            long startPacket = TimeToPacket(adjustedStartTime);
            long endPacket = TimeToPacket(adjustedEndTime);
            long totalPackets = endPacket - startPacket;
            
            // If the advanced EndTime does not fall after the advanced start, no sweep is drawn.
            if (totalPackets <= 0) return;
            
            // Numero di pacchetti = numero di caratteri (max 20 per ottimizzazione)
            int numPackets = Math.Min(lyricsLength, 20);
            
            // Calcola posizione riga nella finestra
            int availableHeight = CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom;
            int lineHeight = availableHeight / CdgSettings.LINES_PER_SCREEN;
            int lineY = CdgSettings.CDG_BORDER_Y + settings.MarginTop + (lineInWindow * lineHeight);
            
            // Altezza del font
            int fontH = Math.Max(16, Math.Min(settings.FontSize + 10, 28)) + (settings.UseOutline ? settings.OutlineWidth * 2 : 0);
            
            // Converte in righe di tile
            int startRow = lineY / CdgSettings.CDG_TILE_HEIGHT;
            // Uses the same font-height estimate as the page-based sweep; the band is fontH tall,
            // not a full lineHeight.
            int endRow = (lineY + fontH - 1) / CdgSettings.CDG_TILE_HEIGHT;
            
            // Calcola larghezza per carattere
            int totalWidth = CdgSettings.CDG_VISIBLE_WIDTH - settings.MarginLeft - settings.MarginRight;
            // With 264 px between the margins and the 10-character text "Ciao mondo", each
            // character gets 26 px and each of the 10 steps advances by one character.
            int charWidth = totalWidth / Math.Max(1, lyricsLength);
            int screenStartX = CdgSettings.CDG_BORDER_X + settings.MarginLeft;
            
            int prevScreenX = screenStartX;
            
            // Itera su ogni pacchetto
            for (int pkt = 1; pkt <= numPackets; pkt++)
            {
                // Posizione del margine destro dopo questo pkt
                int charPos = lyricsLength * pkt / numPackets;
                // Continuing that example with start packet 1500 and end packet 2400, step 1
                // targets packet 1590 and step 10 targets 2400, while screenX advances by 26 px
                // per step.
                int screenX = screenStartX + charPos * charWidth;
                
                // Timing: emetti pacchetti vuoti fino al prossimo frame
                long targetPacket = startPacket + (totalPackets * pkt / numPackets);
                long packetsToWait = targetPacket - currentPacketIndex;
                
                if (packetsToWait > 0)
                {
                    // Tile packets from earlier steps also take time slots, so later waits are
                    // shorter, and any overrun is absorbed by skipping the wait.
                    EmitTimingPackets(packetsToWait);
                }
                
                // Highlight per le posizioni in [prevScreenX, screenX)
                int startTile = prevScreenX / CdgSettings.CDG_TILE_WIDTH;
                // Rounds up so that the tile containing screenX is included; tiles beyond the
                // advanced range emit nothing, because their pixels fail the range test.
                int endTile = (screenX + 5) / CdgSettings.CDG_TILE_WIDTH;
                
                for (int row = startRow; row <= endRow && row < CdgSettings.CDG_TILES_Y; row++)
                {
                    for (int col = startTile; col <= endTile && col < CdgSettings.CDG_TILES_X; col++)
                    {
                        byte[] bits = new byte[CdgSettings.CDG_TILE_HEIGHT];
                        bool hasChanges = false;
                        int startX = col * CdgSettings.CDG_TILE_WIDTH;
                        int startY = row * CdgSettings.CDG_TILE_HEIGHT;
                        
                        for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
                        {
                            byte rowBits = 0;
                            for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                            {
                                int px = startX + x;
                                int py = startY + y;
                                
                                if (px >= prevScreenX && px < screenX && py >= lineY && py < lineY + fontH)
                                {
                                    if (py < CdgSettings.CDG_HEIGHT && px < CdgSettings.CDG_WIDTH)
                                    {
                                        // As in the page-based sweep, only pixels in the text
                                        // colour are recoloured, and the mirror is updated
                                        // immediately so later passes see the highlight.
                                        if (currentScreen[py, px] == settings.TextColorIndex)
                                        {
                                            rowBits |= (byte)(32 >> x);
                                            hasChanges = true;
                                            currentScreen[py, px] = (byte)settings.HighlightColorIndex;
                                        }
                                    }
                                }
                            }
                            bits[y] = rowBits;
                        }
                        
                        if (hasChanges)
                        {
                            // Mask TextColorIndex ^ HighlightColorIndex maps the text colour to
                            // the highlight colour for every set bit.
                            packets.Add(CdgPacket.CreateTileBlockXor(row, col, 0, settings.TextColorIndex ^ settings.HighlightColorIndex, bits));
                            currentPacketIndex++;
                        }
                    }
                }
                
                // Carries the right edge forward; after the final step, screenX is screenStartX +
                // length * charWidth.
                prevScreenX = screenX;
            }
        }

        #endregion

        #region Delta Encoding

        /// <summary>
        /// For every tile that differs between oldScreen and newScreen, groups the differing pixels
        /// by their old and new colours and emits erase masks and then write masks; oldScreen must
        /// match what is on the display for the result to equal newScreen.
        /// </summary>
        private void EmitScreenDeltaXor(byte[,] oldScreen, byte[,] newScreen)
        {
            byte bgColor = (byte)settings.BackgroundColorIndex;
            
            for (int tileY = 0; tileY < CdgSettings.CDG_TILES_Y; tileY++)
            {
                for (int tileX = 0; tileX < CdgSettings.CDG_TILES_X; tileX++)
                {
                    int startX = tileX * CdgSettings.CDG_TILE_WIDTH;
                    int startY = tileY * CdgSettings.CDG_TILE_HEIGHT;
                    
                    // Verifica se ci sono modifiche
                    bool hasChanges = false;
                    for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT && !hasChanges; y++)
                    {
                        for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH && !hasChanges; x++)
                        {
                            // There is no bounds check, so CDG_TILES_X * CDG_TILE_WIDTH and
                            // CDG_TILES_Y * CDG_TILE_HEIGHT must not exceed the buffer dimensions.
                            if (oldScreen[startY + y, startX + x] != newScreen[startY + y, startX + x])
                                hasChanges = true;
                        }
                    }
                    
                    if (!hasChanges) continue;
                    
                    // Separa pixel: vecchi da cancellare e nuovi da scrivere
                    var oldColorBuffers = new Dictionary<byte, byte[]>();
                    var newColorBuffers = new Dictionary<byte, byte[]>();
                    
                    for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
                    {
                        for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                        {
                            byte oldColor = oldScreen[startY + y, startX + x];
                            byte newColor = newScreen[startY + y, startX + x];
                            
                            if (oldColor != newColor)
                            {
                                // Vecchio pixel da cancellare (se non era sfondo)
                                if (oldColor != bgColor)
                                {
                                    if (!oldColorBuffers.ContainsKey(oldColor))
                                        oldColorBuffers[oldColor] = new byte[CdgSettings.CDG_TILE_HEIGHT];
                                    oldColorBuffers[oldColor][y] |= (byte)(0x20 >> x);
                                }
                                // Nuovo pixel da scrivere (se non è sfondo)
                                if (newColor != bgColor)
                                {
                                    if (!newColorBuffers.ContainsKey(newColor))
                                        newColorBuffers[newColor] = new byte[CdgSettings.CDG_TILE_HEIGHT];
                                    newColorBuffers[newColor][y] |= (byte)(0x20 >> x);
                                }
                            }
                        }
                    }
                    
                    // Emetti XOR per cancellare vecchi
                    foreach (var kvp in oldColorBuffers)
                    {
                        // XOR by old ^ bg takes each erased pixel to the background before the
                        // write masks go out.
                        packets.Add(CdgPacket.CreateTileBlockXor(tileY, tileX, 0, kvp.Key ^ bgColor, kvp.Value));
                        currentPacketIndex++;
                    }
                    
                    // Emetti XOR per scrivere nuovi
                    foreach (var kvp in newColorBuffers)
                    {
                        packets.Add(CdgPacket.CreateTileBlockXor(tileY, tileX, 0, kvp.Key ^ bgColor, kvp.Value));
                        currentPacketIndex++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks back from lineIndex to the nearest line with IsPageStart, stopping at 0; a
        /// negative index returns 0.
        /// </summary>
        private int GetPageStartIndex(int lineIndex)
        {
            for (int i = lineIndex; i >= 0; i--)
            {
                if (project.Lyrics[i].IsPageStart || i == 0)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Scans all tiles and redraws only those whose content differs from currentScreen; it does
        /// not update currentScreen, which is left to the caller.
        /// </summary>
        private void EmitScreenDelta(byte[,] newScreen)
        {
            // Per ogni tile (6x12 pixel), verifica se è cambiato
            for (int tileY = 0; tileY < CdgSettings.CDG_TILES_Y; tileY++)
            {
                for (int tileX = 0; tileX < CdgSettings.CDG_TILES_X; tileX++)
                {
                    if (TileChanged(tileX, tileY, newScreen))
                    {
                        EmitTile(tileX, tileY, newScreen);
                    }
                }
            }
        }

        /// <summary>
        /// Draws every tile of the renderer's current buffer, changed or not, and adopts that
        /// buffer as the mirror; because EmitTile XORs from the background, the screen must already
        /// be at the background, which the callers here ensure with EmitMemoryPreset.
        /// </summary>
        private void EmitScreenUpdate()
        {
            byte[,] newScreen = fontRenderer.GetIndexedBuffer();
            
            // Forza l'aggiornamento completo
            for (int tileY = 0; tileY < CdgSettings.CDG_TILES_Y; tileY++)
            {
                for (int tileX = 0; tileX < CdgSettings.CDG_TILES_X; tileX++)
                {
                    EmitTile(tileX, tileY, newScreen);
                }
            }
            
            Array.Copy(newScreen, currentScreen, currentScreen.Length);
        }

        /// <summary>
        /// Returns on the first differing pixel; like the XOR delta, it relies on the tile grid
        /// fitting inside the buffer.
        /// </summary>
        private bool TileChanged(int tileX, int tileY, byte[,] newScreen)
        {
            int startX = tileX * CdgSettings.CDG_TILE_WIDTH;
            int startY = tileY * CdgSettings.CDG_TILE_HEIGHT;
            
            for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
            {
                for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                {
                    int px = startX + x;
                    int py = startY + y;
                    if (currentScreen[py, px] != newScreen[py, px])
                        return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Emits one XOR packet per non-background colour in the tile, with mask color ^ bgColor
        /// over that colour's pixels; a tile that holds only the background produces nothing, and a
        /// tile with three text colours produces three packets.
        /// </summary>
        private void EmitTile(int tileX, int tileY, byte[,] screen)
        {
            int startX = tileX * CdgSettings.CDG_TILE_WIDTH;
            int startY = tileY * CdgSettings.CDG_TILE_HEIGHT;
            byte bgColor = (byte)settings.BackgroundColorIndex;
            
            var usedColors = new HashSet<byte>();
            
            // Raccogli colori usati (solo colori per le lettere, non il background)
            for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
            {
                for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                {
                    byte color = screen[startY + y, startX + x];
                    // Emetti tutti i colori usati diversi dal background
                    if (color != bgColor)
                    {
                        usedColors.Add(color);
                    }
                }
            }
            
            // Background-only tiles return early.
            if (usedColors.Count == 0) return;
            
            // Per ogni colore, crea una maschera XOR
            foreach (byte color in usedColors)
            {
                byte[] bits = new byte[CdgSettings.CDG_TILE_HEIGHT];
                bool hasBits = false;
                
                for (int y = 0; y < CdgSettings.CDG_TILE_HEIGHT; y++)
                {
                    byte row = 0;
                    for (int x = 0; x < CdgSettings.CDG_TILE_WIDTH; x++)
                    {
                        if (screen[startY + y, startX + x] == color)
                        {
                            row |= (byte)(0x20 >> x);
                            hasBits = true;
                        }
                    }
                    bits[y] = row;
                }
                
                if (hasBits)
                {
                    // Starting from a background pixel, XOR by color ^ bgColor yields color, so
                    // this draws the tile correctly only over a background-filled tile.
                    packets.Add(CdgPacket.CreateTileBlockXor(tileY, tileX, 0, color ^ bgColor, bits));
                    currentPacketIndex++;
                }
            }
        }

        #endregion

        #region Color Distance

        /// <summary>
        /// Compares palette entries by squared RGB distance and returns true only when testColor is
        /// strictly nearer to targetColor than to otherColor; a tie returns false.
        /// </summary>
        private bool IsCloserTo(int testColor, int targetColor, int otherColor)
        {
            var test = settings.Palette[testColor];
            var target = settings.Palette[targetColor];
            var other = settings.Palette[otherColor];
            
            double distTest = ColorDistance(test, target);
            double distOther = ColorDistance(test, other);
            
            return distTest < distOther;
        }

        /// <summary>
        /// Squared Euclidean distance in RGB with no square root; for example, (255,0,0) against
        /// (200,0,0) gives 55² = 3025, which fits in an int even at its maximum of 3 * 255².
        /// </summary>
        private int ColorDistance(Color c1, Color c2)
        {
            int dr = c1.R - c2.R;
            int dg = c1.G - c2.G;
            int db = c1.B - c2.B;
            return dr * dr + dg * dg + db * db;
        }

        #endregion

        #region Utilità

        /// <summary>
        /// Truncates toward zero; at 300 packets per second, 2.5 s maps to packet 750 and 2.5049 s
        /// maps to packet 751.
        /// </summary>
        private long TimeToPacket(TimeSpan time)
        {
            return (long)(time.TotalMilliseconds * CdgSettings.PACKETS_PER_SECOND / 1000.0);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file; the packets are written in list order, so
        /// the file's byte order is the timeline, and the using block closes the stream even if a
        /// write throws.
        /// </summary>
        private void WriteToFile(string outputPath)
        {
            using (var fs = new System.IO.FileStream(outputPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                foreach (var packet in packets)
                {
                    byte[] data = packet.ToBytes();
                    fs.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// With no subscribers this does nothing; handlers run synchronously on the encoding
        /// thread.
        /// </summary>
        private void ReportProgress(int current, int total, string message)
        {
            ProgressChanged?.Invoke(current, total, message);
        }

        /// <summary>
        /// Releases the owned FontRenderer; the packet list and the screen buffers are left for
        /// garbage collection.
        /// </summary>
        public void Dispose()
        {
            fontRenderer?.Dispose();
        }

        #endregion
    }
}
