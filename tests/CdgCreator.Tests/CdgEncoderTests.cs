/*
 * Encodes projects through a temporary file and checks the packets by replaying them into a
 * 300x216 array of palette indexes, then counting pixels of given colours in the band of each text
 * line. Only memory preset and tile block packets, plain and XOR, are replayed; colour loads and
 * all other packets are skipped. Packet numbers measure time at 300 packets a second, so 6 s is
 * packet 1800. The line bands follow a layout of four lines between the top and bottom margins.
 */
using System;
using System.IO;
using System.Linq;
using CdgCreator.Engine;
using CdgCreator.Models;
using Xunit;

namespace CdgCreator.Tests
{
    public class CdgEncoderTests
    {
        /// <summary>Plays the packets up to one of them into a 300x216 screen of palette indexes.</summary>
        private static byte[,] ScreenAt(byte[] cdg, int lastPacket)
        {
            var screen = new byte[CdgSettings.CDG_HEIGHT, CdgSettings.CDG_WIDTH];
            for (int p = 0; p <= lastPacket; p++)
            {
                int at = p * CdgPacket.PACKET_SIZE;
                // Only packets with the CD+G command in the low six bits of their first byte are
                // drawn.
                if ((cdg[at] & 0x3F) != CdgPacket.CDG_COMMAND) continue;
                int instruction = cdg[at + 1] & 0x3F;
                // The 16 data bytes come after the command byte, the instruction byte and two
                // parity bytes.
                int[] data = cdg.Skip(at + 4).Take(16).Select(b => (int)b).ToArray();

                if (instruction == CdgPacket.INST_MEMORY_PRESET)
                {
                    // A preset fills the whole screen, border included, with the colour in the low
                    // four bits of the first data byte.
                    for (int y = 0; y < CdgSettings.CDG_HEIGHT; y++)
                        for (int x = 0; x < CdgSettings.CDG_WIDTH; x++)
                            screen[y, x] = (byte)(data[0] & 0x0F);
                }
                else if (instruction == CdgPacket.INST_TILE_BLOCK || instruction == CdgPacket.INST_TILE_BLOCK_XOR)
                {
                    // Tiles are 6 pixels wide and 12 high, so row 3, column 5 starts at y 36, x
                    // 30.
                    int top = (data[2] & 0x1F) * 12, left = (data[3] & 0x3F) * 6;
                    for (int y = 0; y < 12; y++)
                        for (int x = 0; x < 6; x++)
                        {
                            // Each row byte holds six pixels, the leftmost at bit 5. A set bit
                            // takes the second colour and a clear bit the first, so 0b100001 gives
                            // the second colour to x 0 and x 5.
                            int color = (data[4 + y] >> (5 - x) & 1) == 1 ? data[1] & 0x0F : data[0] & 0x0F;
                            // XOR tiles combine with the palette index already on the screen.
                            screen[top + y, left + x] = (byte)(instruction == CdgPacket.INST_TILE_BLOCK ? color : screen[top + y, left + x] ^ color);
                        }
                }
            }
            return screen;
        }

        private static int CountPixels(byte[,] screen, int fromY, int toY, params int[] colors)
        {
            int count = 0;
            for (int y = fromY; y < toY; y++)
                for (int x = 0; x < CdgSettings.CDG_WIDTH; x++)
                    if (colors.Contains(screen[y, x])) count++;
            return count;
        }

        private static byte[] Encode(CdgProject project)
        {
            string path = Path.GetTempFileName();
            using (var encoder = new CdgEncoder(project))
            {
                encoder.Encode(path);
            }
            byte[] cdg = File.ReadAllBytes(path);
            File.Delete(path);
            return cdg;
        }

        [Fact]
        public void EncodesTimedLinesIntoPacketsOfTheSongLength()
        {
            var project = new CdgProject { DurationMs = 20000 };
            project.Lyrics.Add(new LyricLine("HELLO WORLD", TimeSpan.FromSeconds(6)));
            project.Lyrics.Add(new LyricLine("SECOND LINE", TimeSpan.FromSeconds(9)));
            project.Lyrics.Add(new LyricLine("THIRD LINE", TimeSpan.FromSeconds(12)));
            byte[] cdg = Encode(project);

            Assert.Equal(20 * 300 * CdgPacket.PACKET_SIZE, cdg.Length);
            // Packet 0 loads colours 0 to 7 and packet 1 loads colours 8 to 15.
            Assert.Equal(CdgPacket.INST_LOAD_COLORS_LOW, cdg[1]);
            Assert.Equal(CdgPacket.INST_LOAD_COLORS_HIGH, cdg[CdgPacket.PACKET_SIZE + 1]);
            for (int i = 0; i < 16; i++)
            {
                // Each colour is two 6-bit bytes: RRRRGG GGBBBB
                int high = cdg[(i / 8) * CdgPacket.PACKET_SIZE + 4 + (i % 8) * 2], low = cdg[(i / 8) * CdgPacket.PACKET_SIZE + 5 + (i % 8) * 2];
                var color = project.Settings.Palette[i];
                // Only the top four bits of each channel are kept, so 0xFF gives 15.
                Assert.Equal((color.R >> 4, color.G >> 4, color.B >> 4), (high >> 2, (high & 3) << 2 | low >> 4, low & 0x0F));
            }
            // Packets 2 to 17 are sixteen memory presets.
            Assert.All(Enumerable.Range(2, 16), p => Assert.Equal(CdgPacket.INST_MEMORY_PRESET, cdg[p * CdgPacket.PACKET_SIZE + 1]));

            // Each countdown digit starts with a memory preset, one second after the last
            int[] presets = Enumerable.Range(0, cdg.Length / CdgPacket.PACKET_SIZE)
                .Where(p => cdg[p * CdgPacket.PACKET_SIZE + 1] == CdgPacket.INST_MEMORY_PRESET && cdg[p * CdgPacket.PACKET_SIZE + 5] == 0).ToArray();
            // Skip(1) drops the first gap, so only the gaps between countdown digits are checked;
            // one second is 300 packets.
            Assert.Equal(new[] { 300, 300, 300 }, presets.Zip(presets.Skip(1), (a, b) => b - a).Skip(1));

            var settings = project.Settings;
            // Four lines share the visible height left over after the margins.
            int lineHeight = (CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom) / 4;
            int firstY = CdgSettings.CDG_BORDER_Y + settings.MarginTop;
            // Right after the presets, the first line band holds no text; by packet 1800, which is
            // 6 s, it does.
            Assert.Equal(0, CountPixels(ScreenAt(cdg, 17), firstY, firstY + lineHeight, settings.TextColorIndex, settings.HighlightColorIndex));
            Assert.True(CountPixels(ScreenAt(cdg, 6 * 300), firstY, firstY + lineHeight, settings.TextColorIndex, settings.HighlightColorIndex) > 50);
        }

        [Fact]
        public void ShowsTheChosenColoursOnAnyBackground()
        {
            var project = new CdgProject { DurationMs = 35000 };
            var settings = project.Settings;
            // Non-default indexes, so that each count identifies its own colour.
            settings.BackgroundColorIndex = 4;
            settings.TextColorIndex = 8;
            settings.HighlightColorIndex = 9;
            foreach (string text in new[] { "HELLO WORLD", "SECOND LINE", "THIRD LINE", "FOURTH LINE", "FIFTH LINE" })
                project.Lyrics.Add(new LyricLine(text, TimeSpan.FromSeconds(6 * project.Lyrics.Count + 6)));
            byte[] cdg = Encode(project);

            // At 10 s the first line is mostly sung, the second drawn and not yet sung
            byte[,] screen = ScreenAt(cdg, 10 * 300);
            int lineHeight = (CdgSettings.CDG_VISIBLE_HEIGHT - settings.MarginTop - settings.MarginBottom) / 4;
            int firstY = CdgSettings.CDG_BORDER_Y + settings.MarginTop;
            Assert.True(CountPixels(screen, firstY, firstY + lineHeight, 9) > 50);
            Assert.True(CountPixels(screen, firstY + lineHeight, firstY + 2 * lineHeight, 8) > 50);

            // At 27 s the second line is cleared to the background and the fifth fills the first place
            screen = ScreenAt(cdg, 27 * 300);
            // Every pixel of the second band is background, so the count is the screen width times
            // the line height.
            Assert.Equal(CdgSettings.CDG_WIDTH * lineHeight, CountPixels(screen, firstY + lineHeight, firstY + 2 * lineHeight, 4));
            Assert.True(CountPixels(screen, firstY, firstY + lineHeight, 8) > 50);
            Assert.Equal(0, CountPixels(screen, firstY, firstY + lineHeight, 9));
        }
    }
}
