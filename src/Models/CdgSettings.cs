/*
 * Defines the CDG screen geometry and timing constants and the per-project options that
 * FontRenderer reads. These cover colour indices, font, outline, alignment, margins, wrapping,
 * highlight and timing values, and a 16-colour palette. Color cannot be stored by XmlSerializer,
 * so PaletteArgb exposes the palette as ARGB integers. ColorToCdgColor and CdgColorToColor convert
 * between 8-bit RGB and the 12-bit colour word packed into palette packets. Clone copies the
 * settings together with a separate palette array.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace CdgCreator.Models
{
    /// <summary>
    /// Configurazione globale per la generazione del file CDG e l'aspetto del testo.
    /// </summary>
    [Serializable]
    public class CdgSettings
    {
        /// <summary>
        /// The frame is 50 tiles of 6 pixels by 18 tiles of 12 pixels, so 300 by 216. The visible
        /// area drops one tile on each side, giving 300 - 12 = 288 and 216 - 24 = 192, and
        /// CDG_BORDER_X and CDG_BORDER_Y equal that tile size.
        /// </summary>
        public const int CDG_WIDTH = 300;
        public const int CDG_HEIGHT = 216;
        public const int CDG_VISIBLE_WIDTH = 288;
        public const int CDG_VISIBLE_HEIGHT = 192;
        public const int CDG_BORDER_X = 6;
        public const int CDG_BORDER_Y = 12;
        public const int CDG_TILE_WIDTH = 6;
        public const int CDG_TILE_HEIGHT = 12;
        public const int CDG_TILES_X = 50;
        public const int CDG_TILES_Y = 18;
        public const int CDG_MAX_COLORS = 16;
        public const double PACKETS_PER_SECOND = 300.0;
        /// <summary>
        /// 300 packets a second gives about 3.33 ms per packet.
        /// </summary>
        public const double MS_PER_PACKET = 1000.0 / 300.0;
        public const int LINES_PER_SCREEN = 4;

        [XmlIgnore]
        public Color[] Palette { get; set; }

        // Serializzazione XML delle palette (Color non supporta XmlSerializer)
        [XmlArray("PaletteColors")]
        [XmlArrayItem("ColorArgb")]
        public int[] PaletteArgb
        {
            get
            {
                // The getter builds a fresh array on each call, so editing the returned array does
                // not change Palette.
                if (Palette == null) return null;
                int[] argb = new int[Palette.Length];
                for (int i = 0; i < Palette.Length; i++)
                {
                    argb[i] = Palette[i].ToArgb();
                }
                return argb;
            }
            set
            {
                // A null value leaves the current palette in place. The length is not checked, so
                // a loaded palette may hold more or fewer than 16 colours.
                if (value == null) return;
                Palette = new Color[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    Palette[i] = Color.FromArgb(value[i]);
                }
            }
        }

        // Colori
        public int BackgroundColorIndex { get; set; } = 0;
        public int BorderColorIndex { get; set; } = 0;
        public int TextColorIndex { get; set; } = 1;
        public int HighlightColorIndex { get; set; } = 2;
        public int XorMaskColorIndex { get; set; } = 3;
        public int OutlineColorIndex { get; set; } = 3;

        // Font
        public string FontFamily { get; set; } = "Arial";
        public int FontSize { get; set; } = 12;
        public bool Bold { get; set; } = true;
        public bool UseOutline { get; set; } = true;
        public int OutlineWidth { get; set; } = 1;
        public int LineSpacing { get; set; } = 4;

        // Layout
        public TextAlignment Alignment { get; set; } = TextAlignment.Center;

        // Margini
        public int MarginLeft { get; set; } = 12;
        public int MarginRight { get; set; } = 12;
        public int MarginTop { get; set; } = 24;
        public int MarginBottom { get; set; } = 24;

        // Word Wrap
        public int WordWrapLimit { get; set; } = 4;
        public int MaxCharactersPerLine { get; set; } = 21; // Default per nuovi progetti

        // Karaoke
        public bool UseSweepHighlight { get; set; } = true;
        public int SweepSpeed { get; set; } = 150;

        // Timing
        public int PreDisplayMs { get; set; } = 1500;
        public int HighlightAdvanceMs { get; set; } = 700;

        // Timer di conto alla rovescia pre-canto
        public bool ShowCountdown { get; set; } = true;
        public int CountdownSeconds { get; set; } = 3;

        /// <summary>
        /// These assignments run after the property initializers and repeat the same values, so
        /// they set the defaults that take effect. XmlSerializer calls this constructor before
        /// applying stored values, so anything missing from a file keeps these defaults.
        /// </summary>
        public CdgSettings()
        {
            BackgroundColorIndex = 0;
            BorderColorIndex = 0;
            TextColorIndex = 1;
            HighlightColorIndex = 2;
            XorMaskColorIndex = 3;
            OutlineColorIndex = 3;
            FontFamily = "Arial";
            FontSize = 12;
            Bold = true;
            UseOutline = true;
            OutlineWidth = 1;
            LineSpacing = 4;
            Alignment = TextAlignment.Center;
            MarginLeft = 12;
            MarginRight = 12;
            MarginTop = 24;
            MarginBottom = 24;
            WordWrapLimit = 4;
            MaxCharactersPerLine = 21;
            UseSweepHighlight = true;
            SweepSpeed = 150;
            PreDisplayMs = 1500;
            HighlightAdvanceMs = 700;
            ShowCountdown = true;
            CountdownSeconds = 3;
            InitializeDefaultPalette();
        }

        private void InitializeDefaultPalette()
        {
            // Entries 0 to 3 match the default background, text, highlight and outline indices set
            // above.
            Palette = new Color[CDG_MAX_COLORS];
            Palette[0]  = Color.FromArgb(0x00, 0x00, 0x88); // blu scuro
            Palette[1]  = Color.FromArgb(0xFF, 0xFF, 0xFF); // bianco
            Palette[2]  = Color.FromArgb(0xFF, 0xFF, 0x00); // giallo
            Palette[3]  = Color.FromArgb(0x00, 0x00, 0x44); // blu notte (outline)
            Palette[4]  = Color.FromArgb(0xFF, 0x00, 0x00);
            Palette[5]  = Color.FromArgb(0x00, 0xFF, 0x00);
            Palette[6]  = Color.FromArgb(0x00, 0xFF, 0xFF);
            Palette[7]  = Color.FromArgb(0xFF, 0x00, 0xFF);
            Palette[8]  = Color.FromArgb(0x80, 0x80, 0x80);
            Palette[9]  = Color.FromArgb(0xFF, 0x80, 0x00);
            Palette[10] = Color.FromArgb(0x80, 0x00, 0xFF);
            Palette[11] = Color.FromArgb(0x00, 0x80, 0xFF);
            Palette[12] = Color.FromArgb(0xFF, 0x80, 0x80);
            Palette[13] = Color.FromArgb(0x80, 0xFF, 0x80);
            Palette[14] = Color.FromArgb(0x80, 0x80, 0xFF);
            Palette[15] = Color.FromArgb(0x00, 0x00, 0x00);
        }

        public static ushort ColorToCdgColor(Color c)
        {
            // Each channel keeps its top four bits. Red goes to bits 10-13, green is split between
            // bits 8-9 and 4-5, and blue goes to bits 0-3, so each byte fits in six bits for
            // PackColors. Yellow (255, 255, 0) gives r = g = 15 and b = 0, a high byte of (60 | 3)
            // = 0x3F, a low byte of 0x30 and the word 0x3F30.
            int r = (c.R >> 4) & 0x0F;
            int g = (c.G >> 4) & 0x0F;
            int b = (c.B >> 4) & 0x0F;
            return (ushort)(((r << 2 | g >> 2) << 8) | ((g & 0x03) << 4) | b);
        }

        public static Color CdgColorToColor(ushort cdgColor)
        {
            // Reverses ColorToCdgColor: multiplying each 4-bit value by 17 spreads 0..15 over
            // 0..255, so 0x3F30 returns to (255, 255, 0). Channels with non-zero low bits do not
            // round-trip, so 0x80 (128) comes back as 8 * 17 = 136.
            int r = ((cdgColor >> 10) & 0x0F) * 17;
            int g = ((((cdgColor >> 8) & 0x03) << 2) | ((cdgColor >> 4) & 0x03)) * 17;
            int b = (cdgColor & 0x0F) * 17;
            return Color.FromArgb(r, g, b);
        }

        public CdgSettings Clone()
        {
            // MemberwiseClone copies value fields and string references. The palette array is
            // copied separately, so edits to one palette do not reach the other. Palette must be
            // non-null here.
            CdgSettings clone = (CdgSettings)MemberwiseClone();
            clone.Palette = (Color[])Palette.Clone();
            return clone;
        }
    }
}
