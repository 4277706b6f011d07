using System;
using System.Collections.Generic;
using System.IO;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Small program files made for the tests, and a reader for the image builder's streams.
    /// </summary>
    static class TestFiles
    {
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cc-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public static string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static void Word(byte[] b, int at, int value) { b[at] = (byte)value; b[at + 1] = (byte)(value >> 8); }

        /// <summary>
        /// 48K .sna: PC 0x8000 on the stack at SP 0xFF00, RAM byte (address &amp; 0x7F) | 1, or
        /// zero when plain.
        /// </summary>
        public static byte[] Sna48(bool plain = false)
        {
            byte[] b = new byte[27 + 49152];
            b[0] = 0x3F;
            Word(b, 1, 0x1111); Word(b, 3, 0x2222); Word(b, 5, 0x3333); Word(b, 7, 0x4444);
            Word(b, 9, 0x5555); Word(b, 11, 0x6666); Word(b, 13, 0x7777); Word(b, 15, 0x5C3A); Word(b, 17, 0x8888);
            b[19] = 0x04; b[20] = 0x12; Word(b, 21, 0x9A9B); Word(b, 23, 0xFF00); b[25] = 1; b[26] = 2;
            for (int a = 0x4000; a < 0x10000 && !plain; a++) b[27 + a - 0x4000] = (byte)((a & 0x7F) | 1);
            Word(b, 27 + 0xFF00 - 0x4000, 0x8000);
            return b;
        }

        /// <summary>ZX81 .p (from VERSN): line 10 REM, a collapsed display file, no variables.</summary>
        public static byte[] ZX81Program()
        {
            byte[] b = new byte[0x409D - 0x4009];
            Word(b, 0x400C - 0x4009, 0x4083);           // D_FILE
            Word(b, 0x4010 - 0x4009, 0x409C);           // VARS
            Word(b, 0x4014 - 0x4009, 0x409D);           // E_LINE
            Word(b, 0x4029 - 0x4009, 0x4083);           // NXTLIN: not auto-running
            byte[] line = { 0x00, 0x0A, 0x02, 0x00, 0xEA, 0x76 };
            line.CopyTo(b, 0x407D - 0x4009);
            for (int i = 0; i < 25; i++) b[0x4083 - 0x4009 + i] = 0x76;
            b[0x409C - 0x4009] = 0x80;
            return b;
        }

        /// <summary>ZX80 .o: 40 bytes of system variables, then the given program bytes up to E_LINE.</summary>
        public static byte[] ZX80Program(params byte[] program)
        {
            byte[] b = new byte[40 + program.Length];
            Word(b, 10, 0x4028 + program.Length);      // E_LINE
            program.CopyTo(b, 40);
            return b;
        }

        /// <summary>
        /// Reads length bytes of the image from a place, running on past each bank's paging area.
        /// </summary>
        public static List<byte> ReadImage(byte[,] image, PROM.Location at, int length)
        {
            var bytes = new List<byte>();
            uint bank = at.bank, address = at.address;
            while (bytes.Count < length)
            {
                if (address >= PROM.PAGING_AREA_ADDRESS) { bank++; address = 0; }
                bytes.Add(image[bank, address++]);
            }
            return bytes;
        }

        /// <summary>
        /// Copies one compressed bank stream into a 64K memory map; returns the bytes it took.
        /// </summary>
        public static int Decompress(IList<byte> stream, int start, byte[] memory)
        {
            int i = start;
            while (stream[i] != FileProgram.DATA_TERMINATOR)
            {
                bool fill = (stream[i] & FileProgram.DATA_FILL_INDICATOR) != 0;
                int address = stream[i + 1] + (stream[i + 2] << 8);
                int length = stream[i + 3] + (stream[i + 4] << 8);
                i += (int)FileProgram.BLOCK_HEADER_LEN;
                for (int n = 0; n < length; n++) memory[address + n] = fill ? stream[i] : stream[i + n];
                i += fill ? 1 : length;
            }
            return i + 1 - start;
        }
    }
}
