/*
 * Builds and serializes the 24-byte CD+G subcode packets. Each factory starts from the
 * constructor's defaults: command byte 0x09 and zeroed parity and data buffers. It then sets one
 * instruction code and fills the 16 data bytes with values masked to the width of their field, so
 * out-of-range arguments wrap instead of spilling into neighbouring bits. ToBytes flattens a
 * packet in the fixed order command, instruction, two Q parity bytes, sixteen data bytes and four
 * P parity bytes, and FromBytes reads the same order back. No factory here computes the parity
 * bytes; they stay zero unless assigned.
 */
using System;

namespace CdgCreator.Engine
{
    public class CdgPacket
    {
        public const int PACKET_SIZE = 24;
        public const byte CDG_COMMAND = 0x09;
        public const byte INST_MEMORY_PRESET = 1;
        public const byte INST_BORDER_PRESET = 2;
        public const byte INST_TILE_BLOCK = 6;
        public const byte INST_SCROLL_PRESET = 20;
        public const byte INST_SCROLL_COPY = 24;
        public const byte INST_DEFINE_TRANSPARENT = 28;
        public const byte INST_LOAD_COLORS_LOW = 30;
        public const byte INST_LOAD_COLORS_HIGH = 31;
        public const byte INST_TILE_BLOCK_XOR = 38;

        /// <summary>
        /// Most data fields carry only their low six bits, and the factories mask with this value,
        /// so for example 0xFF becomes 0x3F.
        /// </summary>
        public const byte MASK_6BIT = 0x3F;

        public byte Command { get; set; }
        public byte Instruction { get; set; }
        /// <summary>
        /// The three arrays must keep lengths of at least 2, 16 and 4, because ToBytes indexes them
        /// directly, while the setters accept any array.
        /// </summary>
        public byte[] ParityQ { get; set; }
        public byte[] Data { get; set; }
        public byte[] ParityP { get; set; }

        public CdgPacket()
        {
            Command = CDG_COMMAND;
            Instruction = 0;
            ParityQ = new byte[2];
            Data = new byte[16];
            ParityP = new byte[4];
        }

        public static CdgPacket CreateEmpty()
        {
            // Command 0 with every other byte zero gives a packet that carries no instruction,
            // usable as filler between real ones.
            return new CdgPacket { Command = 0 };
        }

        public static CdgPacket CreateMemoryPreset(int colorIndex, int repeat = 0)
        {
            var packet = new CdgPacket { Instruction = INST_MEMORY_PRESET };
            // Only the low four bits are kept, one of 16 palette entries, so an index of 17
            // becomes 1; the repeat value is cut the same way.
            packet.Data[0] = (byte)(colorIndex & 0x0F);
            packet.Data[1] = (byte)(repeat & 0x0F);
            return packet;
        }

        public static CdgPacket CreateBorderPreset(int colorIndex)
        {
            var packet = new CdgPacket { Instruction = INST_BORDER_PRESET };
            packet.Data[0] = (byte)(colorIndex & 0x0F);
            return packet;
        }

        public static CdgPacket CreateLoadColorsLow(ushort[] colors)
        {
            var packet = new CdgPacket { Instruction = INST_LOAD_COLORS_LOW };
            // The low packet carries palette entries 0 to 7, two data bytes per colour.
            PackColors(packet.Data, colors, 0, 8);
            return packet;
        }

        public static CdgPacket CreateLoadColorsHigh(ushort[] colors)
        {
            var packet = new CdgPacket { Instruction = INST_LOAD_COLORS_HIGH };
            // Entries 8 to 15 go into the same eight byte pairs of the high packet.
            PackColors(packet.Data, colors, 8, 8);
            return packet;
        }

        public static CdgPacket CreateTileBlock(int row, int column, int color0, int color1, byte[] tileData)
        {
            return CreateTileBlockInternal(INST_TILE_BLOCK, row, column, color0, color1, tileData);
        }

        public static CdgPacket CreateTileBlockXor(int row, int column, int color0, int color1, byte[] tileData)
        {
            return CreateTileBlockInternal(INST_TILE_BLOCK_XOR, row, column, color0, color1, tileData);
        }

        private static CdgPacket CreateTileBlockInternal(byte instruction, int row, int column, int color0, int color1, byte[] tileData)
        {
            var packet = new CdgPacket { Instruction = instruction };
            packet.Data[0] = (byte)(color0 & 0x0F);
            packet.Data[1] = (byte)(color1 & 0x0F);
            // Row keeps five bits (0 to 31) and column six bits (0 to 63), enough for the 18 by 50
            // tile grid defined in CdgSettings.
            packet.Data[2] = (byte)(row & 0x1F);
            packet.Data[3] = (byte)(column & MASK_6BIT);

            // Each of the twelve bytes is one tile row, masked to six bits for the six-pixel tile
            // width. Null or shorter tile data leaves all twelve rows zero, and bytes past the
            // twelfth are ignored.
            if (tileData != null && tileData.Length >= 12)
            {
                for (int i = 0; i < 12; i++)
                {
                    packet.Data[4 + i] = (byte)(tileData[i] & MASK_6BIT);
                }
            }

            return packet;
        }

        public static CdgPacket CreateScrollPreset(int colorIndex, ScrollCommand hCmd, int hOffset, ScrollCommand vCmd, int vOffset)
        {
            var packet = new CdgPacket { Instruction = INST_SCROLL_PRESET };
            packet.Data[0] = (byte)(colorIndex & 0x0F);
            // The command value sits from bit 4 up and the offset in the low three bits, so a
            // command value of 1 with offset 3 gives 0x13. The vertical offset keeps four bits, so
            // 12 stays 12 while 18 becomes 2.
            packet.Data[1] = (byte)(((int)hCmd << 4) | (hOffset & 0x07));
            packet.Data[2] = (byte)(((int)vCmd << 4) | (vOffset & 0x0F));
            return packet;
        }

        public static CdgPacket CreateScrollCopy(ScrollCommand hCmd, int hOffset, ScrollCommand vCmd, int vOffset)
        {
            var packet = new CdgPacket { Instruction = INST_SCROLL_COPY };
            // Scroll copy carries no fill colour, so its first data byte stays zero.
            packet.Data[0] = 0;
            packet.Data[1] = (byte)(((int)hCmd << 4) | (hOffset & 0x07));
            packet.Data[2] = (byte)(((int)vCmd << 4) | (vOffset & 0x0F));
            return packet;
        }

        public static CdgPacket CreateDefineTransparent(int colorIndex)
        {
            var packet = new CdgPacket { Instruction = INST_DEFINE_TRANSPARENT };
            packet.Data[0] = (byte)(colorIndex & 0x0F);
            return packet;
        }

        public byte[] ToBytes()
        {
            // Bytes 0 and 1 are command and instruction, 2 and 3 are Q parity, 4 to 19 are data
            // and 20 to 23 are P parity, which makes PACKET_SIZE.
            byte[] bytes = new byte[PACKET_SIZE];
            bytes[0] = Command;
            bytes[1] = Instruction;
            bytes[2] = ParityQ[0];
            bytes[3] = ParityQ[1];

            for (int i = 0; i < 16; i++)
            {
                bytes[4 + i] = Data[i];
            }

            bytes[20] = ParityP[0];
            bytes[21] = ParityP[1];
            bytes[22] = ParityP[2];
            bytes[23] = ParityP[3];

            return bytes;
        }

        public static CdgPacket FromBytes(byte[] bytes)
        {
            // Input longer than 24 bytes is accepted and only its first 24 bytes are read; null or
            // shorter input throws.
            if (bytes == null || bytes.Length < PACKET_SIZE)
                throw new ArgumentException("Invalid packet data");

            var packet = new CdgPacket
            {
                Command = bytes[0],
                Instruction = bytes[1]
            };

            packet.ParityQ[0] = bytes[2];
            packet.ParityQ[1] = bytes[3];

            for (int i = 0; i < 16; i++)
            {
                packet.Data[i] = bytes[4 + i];
            }

            packet.ParityP[0] = bytes[20];
            packet.ParityP[1] = bytes[21];
            packet.ParityP[2] = bytes[22];
            packet.ParityP[3] = bytes[23];

            return packet;
        }

        private static void PackColors(byte[] data, ushort[] colors, int startIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int colorIndex = startIndex + i;
                // Colours missing from a short array are packed as zero. Each 16-bit word is split
                // into its high and low byte, each cut to six bits. The word 0x3F30 that
                // CdgSettings.ColorToCdgColor gives for yellow becomes the pair 0x3F, 0x30.
                ushort color = colorIndex < colors.Length ? colors[colorIndex] : (ushort)0;
                data[i * 2] = (byte)((color >> 8) & MASK_6BIT);
                data[i * 2 + 1] = (byte)(color & MASK_6BIT);
            }
        }
    }
}
