/*
 * Tests that each program file loader turns a hand-built byte image into registers, RAM banks,
 * line numbers, RAM sizes and details, and that it rejects broken images. Every test writes its
 * bytes to disk through TestFiles.Write. It then constructs a loader with the path and 9, and
 * calls Load. Images are built byte by byte with Word, Block and Szx. Assertions read the loader's
 * fields and GetBankBytes afterwards, so Load must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zlib;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class FileFormatTests
    {
        /// <summary>
        /// Stores a 16-bit value little-endian, so Word(b, 4, 0xABCD) puts 0xCD at 4 and 0xAB at 5;
        /// bits above 16 are dropped.
        /// </summary>
        static void Word(byte[] b, int at, int value) { b[at] = (byte)value; b[at + 1] = (byte)(value >> 8); }

        /// <summary>
        /// Returns the same instance so a test can construct, load and assert in one expression;
        /// the failure reason is discarded because success is asserted.
        /// </summary>
        static T Loaded<T>(T prog) where T : FileProgram
        {
            string reason = "";
            Assert.Equal(FileProgram.Status.STATUS_OK, prog.Load(false, ref reason));
            return prog;
        }

        [Fact]
        public void Sna48KGivesRegistersRamAndAReturnToThePCFromTheStack()
        {
            var sna = Loaded(new FileSnapshotSNA(TestFiles.Write("jet race.sna", TestFiles.Sna48()), 9));

            Assert.Equal("Jet Race", sna.Title);
            Assert.Equal(new List<string> { "48K" }, sna.GetRAMSizes());
            Assert.Equal(0x8000, sna.m_regPC);
            Assert.Equal(0x5555, sna.m_regHL);
            Assert.Equal(0x4444, sna.m_regAF_);
            Assert.Equal(0x3F, sna.m_regI);
            Assert.True(sna.m_intIFF1);
            Assert.Equal(0x45, sna.GetBankBytes(5)[0x45]);
            // AF pushed at the new SP, the return code 10 bytes below it ends in JP 0x8000
            byte[] bank0 = sna.GetBankBytes(0);
            Assert.Equal(0xFF00, sna.m_regSP);
            // Bank 0 holds 0xC000 to 0xFFFF here, so address 0xFF00 is offset 0x3F00 in it.
            Assert.Equal(0x9B, bank0[0xFF00 - 0xC000]);
            Assert.Equal(new byte[] { 0x32, 0xF0, 0x3F, 0xED, 0x47, 0xF1, 0xFB, 0xC3, 0x00, 0x80 }, new ArraySegment<byte>(bank0, 0xFEF6 - 0xC000, 10));
            // Loading again starts the RAM sizes afresh
            Loaded(sna);
        }

        [Fact]
        public void Sna128KPutsThePagedBankAndTheRestInTheirBanks()
        {
            // Layout: a 27-byte header, then banks 5, 2 and 3 (49152 bytes), then 4 bytes holding
            // PC and the paging port, then the five other banks.
            byte[] b = new byte[27 + 49152 + 4 + 5 * 16384];
            TestFiles.Sna48().AsSpan(0, 27).CopyTo(b);
            int[] order = { 5, 2, 3 };
            // Each bank is filled with 0x10 plus its number, so byte 100 of every bank later shows
            // whether it landed in the right place.
            for (int i = 0; i < 3; i++) new Span<byte>(b, 27 + i * 16384, 16384).Fill((byte)(0x10 + order[i]));
            // 27 + 49152 = 49179, the first byte after the three fixed banks; PC goes there and
            // the port byte two bytes later.
            Word(b, 49179, 0x6000);
            b[49181] = 0x13;
            int[] rest = { 0, 1, 4, 6, 7 };
            for (int i = 0; i < 5; i++) new Span<byte>(b, 49183 + i * 16384, 16384).Fill((byte)(0x10 + rest[i]));

            var sna = Loaded(new FileSnapshotSNA(TestFiles.Write("big.sna", b), 9));

            Assert.Equal("128K", sna.RAMSize);
            Assert.Equal(0x6000, sna.m_regPC);
            Assert.Equal(0x13, sna.m_port7FFD);
            for (int bank = 0; bank < 8; bank++) Assert.Equal(0x10 + bank, sna.GetBankBytes(bank)[100]);
            Assert.False(sna.Spectrum128PagingLocked);

            string reason = "";
            // One byte short of the full 128K length, which must give an invalid-file status with
            // the reason "Incorrect length".
            var shortFile = new FileSnapshotSNA(TestFiles.Write("short.sna", new ArraySegment<byte>(b, 0, b.Length - 1).ToArray()), 9);
            Assert.Equal(FileProgram.Status.STATUS_INVALID_FILE, shortFile.Load(false, ref reason));
            Assert.Equal("Invalid file: short.sna\n\nIncorrect length", shortFile.ErrorMessage(FileProgram.Status.STATUS_INVALID_FILE, reason));
        }

        [Fact]
        public void Z80Version1GivesRegistersAndRam()
        {
            byte[] b = new byte[30 + 49152];
            // AF is read with byte 0 as its high byte, giving 0x1234; HL, PC and SP are
            // little-endian words at 4, 6 and 8.
            b[0] = 0x12; b[1] = 0x34; Word(b, 4, 0xABCD); Word(b, 6, 0x9000); Word(b, 8, 0xF000);
            for (int i = 30; i < b.Length; i++) b[i] = 0x55;

            var z80 = Loaded(new FileSnapshotZ80(TestFiles.Write("copy.z80", b), 9));

            Assert.Equal(0x1234, z80.m_regAF);
            Assert.Equal(0xABCD, z80.m_regHL);
            Assert.Equal("48K", z80.RAMSize);
            Assert.Equal(0x55, z80.GetBankBytes(2)[0]);
        }

        /// <summary>
        /// The block name is padded to 4 bytes with zeros, so "AY" and "IF1" fit. The length is
        /// written as a word at offset 4, and bytes 6 and 7 stay zero.
        /// </summary>
        static byte[] Block(string name, params byte[] body)
        {
            var b = new byte[8 + body.Length];
            for (int i = 0; i < 4; i++) b[i] = i < name.Length ? (byte)name[i] : (byte)0;
            Word(b, 4, body.Length);
            body.CopyTo(b, 8);
            return b;
        }

        /// <summary>
        /// Builds a snapshot with a Z80R and a SPCR block, then the given blocks. Z80R words at
        /// offsets 6 and 22 are what the tests later read back as HL 0x4321 and PC 0x8000.
        /// </summary>
        internal static byte[] Szx(params byte[][] blocks)
        {
            var file = new List<byte> { (byte)'Z', (byte)'X', (byte)'S', (byte)'T', 1, 4, 2, 0 };
            byte[] z80r = new byte[37];
            Word(z80r, 6, 0x4321); Word(z80r, 20, 0x7000); Word(z80r, 22, 0x8000); z80r[28] = 1;
            file.AddRange(Block("Z80R", z80r));
            file.AddRange(Block("SPCR", new byte[8]));
            foreach (byte[] block in blocks) file.AddRange(block);
            return file.ToArray();
        }

        [Fact]
        public void SzxInflatesItsRamPagesAndReadsTheAYRegisters()
        {
            byte[] page = new byte[16384];
            // Each byte holds its offset divided by 64, so offset 0x2000 holds 128, and a badly
            // inflated page would show a different value.
            for (int i = 0; i < page.Length; i++) page[i] = (byte)(i / 64);
            // A flags word of 1 and page number 5 come before the zlib data, and the test reads
            // that page back from bank 5.
            var ramp = new List<byte> { 1, 0, 5 };
            ramp.AddRange(ZlibStream.CompressBuffer(page));
            byte[] ay = new byte[18];
            ay[1] = 7;
            // Register values 0x20 to 0x2F follow the selected register 7, so register 15 must
            // read 0x2F.
            for (int i = 0; i < 16; i++) ay[2 + i] = (byte)(0x20 + i);

            var szx = Loaded(new FileSnapshotSZX(TestFiles.Write("demo.szx", Szx(Block("RAMP", ramp.ToArray()), Block("AY", ay))), 9));

            Assert.Equal(0x4321, szx.m_regHL);
            Assert.Equal(0x8000, szx.m_regPC);
            Assert.Equal("128K", szx.RAMSize);
            Assert.Equal(page[0x2000], szx.GetBankBytes(5)[0x2000]);
            Assert.Equal(7, szx.m_portFFFD);
            Assert.Equal(0x2F, szx.m_soundReg[15]);
        }

        [Fact]
        public void SzxWithABadBlockIsRefused()
        {
            string reason = "";
            // Page 9 is outside the banks the loader accepts.
            var szx = new FileSnapshotSZX(TestFiles.Write("bad.szx", Szx(Block("RAMP", 0, 0, 9))), 9);
            Assert.Equal(FileProgram.Status.STATUS_INVALID_FILE, szx.Load(false, ref reason));
            Assert.Equal("Unsupported RAM bank", reason);
        }

        [Fact]
        public void SzxInterface1BlockIsSteppedOverUnlessItsRomIsPagedIn()
        {
            byte[] if1 = new byte[40];
            if1[0] = 1; if1[2] = 1;   // present with one drive, ROM paged out
            byte[] ay = new byte[18];
            ay[1] = 7;
            var szx = Loaded(new FileSnapshotSZX(TestFiles.Write("if1.szx", Szx(Block("IF1", if1), Block("AY", ay))), 9));
            // The AY block after the 40-byte IF1 block is still read, which shows the loader
            // skipped the IF1 body by its length.
            Assert.Equal(7, szx.m_portFFFD);

            if1[0] = 5;   // ROM paged in
            string reason = "";
            var paged = new FileSnapshotSZX(TestFiles.Write("if1 paged.szx", Szx(Block("IF1", if1))), 9);
            Assert.Equal(FileProgram.Status.STATUS_INVALID_FILE, paged.Load(false, ref reason));
            Assert.Equal("Interface 1 ROM paged in", reason);
        }

        [Fact]
        public void ZX81ProgramOffersItsLinesAndTheRamSizesItFits()
        {
            byte[] p = TestFiles.ZX81Program();
            var zx81 = Loaded(new FileZX81(TestFiles.Write("maze.p", p), 9));

            Assert.Equal(new List<string> { "None", "10" }, zx81.GetLineNumbers());
            Assert.Equal(new List<string> { "1K", "4K", "16K", "32K" }, zx81.GetRAMSizes());
            Assert.Equal("1K", zx81.RAMSize);
            // File byte k lands at address 0x4009 + k, which is offset k + 9 in bank 5 since bank
            // 5 starts at 0x4000.
            Assert.Equal(0x407Du, zx81.GetLineNumberAddress("10"));
            Assert.Equal(p[0x407D - 0x4009], zx81.GetBankBytes(5)[0x407D - 0x4000]);
        }

        [Fact]
        public void P81WhoseNameEndsNearTheFileEndIsInvalid()
        {
            // The name MAZE, then only the first ten bytes of the program
            byte[] p81 = new byte[] { 0x32, 0x26, 0x3F, 0xAA }.Concat(TestFiles.ZX81Program().Take(10)).ToArray();
            string reason = "";
            // The name leaves only ten program bytes, too few for the loader to accept.
            Assert.Equal(FileProgram.Status.STATUS_INVALID_FILE, new FileZX81(TestFiles.Write("maze.p81", p81), 9).Load(false, ref reason));
        }

        [Fact]
        public void ZX80ProgramOffersItsLines()
        {
            // Line number bytes 0x00, 0x0A are high byte first, giving line "10".
            var zx80 = Loaded(new FileZX80(TestFiles.Write("life.o", TestFiles.ZX80Program(0x00, 0x0A, 0xEA, 0x76, 0x80)), 9));

            Assert.Equal(new List<string> { "None", "10" }, zx80.GetLineNumbers());
            Assert.Equal("16K", zx80.RAMSize);
            Assert.Equal(0xEA, zx80.GetBankBytes(5)[0x2A]);
        }

        [Fact]
        public void ZX80ProgramEndingInALineNumberIsInvalid()
        {
            string reason = "";
            var zx80 = new FileZX80(TestFiles.Write("cut.o", TestFiles.ZX80Program(0x00, 0x0A, 0xEA, 0x76, 0x00, 0x14)), 9);
            Assert.Equal(FileProgram.Status.STATUS_INVALID_FILE, zx80.Load(false, ref reason));
        }

        [Theory]
        [InlineData(0x4020)]
        [InlineData(0x3F00)]
        public void ZX80ProgramWhoseEndIsBeforeItsStartIsInvalid(int eLine)
        {
            byte[] o = TestFiles.ZX80Program(0x00, 0x0A, 0xEA, 0x76, 0x80);
            // Overwrites the word at offset 10 with an end address that the test treats as below
            // the program's start.
            Word(o, 10, eLine);
            string reason = "";
            Assert.Equal(FileProgram.Status.STATUS_INVALID_FILE, new FileZX80(TestFiles.Write("end" + eLine + ".o", o), 9).Load(false, ref reason));
        }

        [Fact]
        public void RomImageTakesItsDetailsFromItsInfoBlock()
        {
            byte[] rom = new byte[16384];
            byte[] info = { (byte)'Z', (byte)'X', (byte)'C', 0xBF, 0x07, 0x82 };
            // The three bytes after the signature are where the loader finds the year, RAM size
            // and paging lock asserted below.
            info.CopyTo(rom, 16384 - 64);
            // The strings start right after the 6-byte info block and are null-terminated; the
            // title and publisher come back upper-cased.
            System.Text.Encoding.ASCII.GetBytes("Jet Race\0Blue Soft\0R1\0").CopyTo(rom, 16384 - 58);

            var image = Loaded(new FileROMImage(TestFiles.Write("game.rom", rom), 9));

            Assert.Equal("JET RACE", image.Title);
            Assert.Equal("BLUE SOFT", image.Publisher);
            Assert.Equal("R1", image.Reference);
            Assert.Equal("1983", image.Year);
            Assert.Equal("48K", image.RAMSize);
            Assert.True(image.CartridgePagingLocked);
            Assert.Equal(new List<string> { "48K", "128K" }, image.GetRAMSizes());
            Assert.True(image.IgnorePagingAreaData);
        }

        [Fact]
        public void RomImageKnownByNameWithAPartLastBankIsScanned()
        {
            // The image has one full bank plus a 100-byte part, and recognition comes from the
            // file name plus the text near the first bank's end.
            byte[] rom = new byte[16384 + 100];
            System.Text.Encoding.ASCII.GetBytes("Paul Dorredex ZXC Port").CopyTo(rom, 16384 - 64);

            Assert.True(Loaded(new FileROMImage(TestFiles.Write("PROTOTYPE_POPEYE_ROM.BIN", rom), 9)).IgnorePagingAreaData);
        }

        [Fact]
        public void LoadErrorsAreReported()
        {
            string reason = "";
            // 16385 is one byte over a 16K bank.
            Assert.Equal(FileProgram.Status.STATUS_FILE_TOO_LARGE, new FileZX80(TestFiles.Write("huge.o", new byte[16385]), 9).Load(false, ref reason));
            // A missing file gives different statuses by loader type: not found for the ZX81 file,
            // could not read for the ROM image.
            Assert.Equal(FileProgram.Status.STATUS_FILE_NOT_FOUND, new FileZX81(Path.Combine(TestFiles.Dir, "missing.p"), 9).Load(false, ref reason));
            Assert.Equal(FileProgram.Status.STATUS_COULD_NOT_READ_FILE, new FileROMImage(Path.Combine(TestFiles.Dir, "missing.rom"), 9).Load(false, ref reason));
        }
    }
}
