using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CartridgeCreator.ZXC1;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class ZXC1ImageTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "zxc1-" + Guid.NewGuid().ToString("N"));

        static string Write(string name, byte[] bytes)
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        // A 16K emulator ROM placeholder: code up to 12000, then 0xFF (its spare area).
        static FileROMImage ZX81Rom(out byte[] rom)
        {
            rom = Enumerable.Range(0, 16384).Select(i => (byte)(i < 12000 ? 0x3C : 0xFF)).ToArray();
            var file = new FileROMImage(Write("S128_ZX81_ED2_ROM.BIN", rom), 0);
            Assert.Equal(FileProgram.Status.STATUS_OK, file.Load(false));
            return file;
        }

        // A .p file from VERSN (0x4009) to E_LINE: system variables, "10 REM", a collapsed
        // display file of 25 NEWLINEs and the end of the variables.
        static byte[] ZX81Program()
        {
            byte[] p = new byte[0x409D - 0x4009];
            Action<int, int> word = (addr, value) => { p[addr - 0x4009] = (byte)value; p[addr - 0x4008] = (byte)(value >> 8); };
            word(0x400C, 0x4083);                                   // D_FILE
            word(0x4010, 0x409C);                                   // VARS
            word(0x4014, 0x409D);                                   // E_LINE
            word(0x4029, 0x4083);                                   // NXTLIN: the display file, so it does not run itself
            p[0x403B - 0x4009] = 0x40;                              // CDFLAG
            new byte[] { 0x00, 0x0A, 0x02, 0x00, 0xEA, 0x76 }.CopyTo(p, 0x407D - 0x4009);
            for (int i = 0x4083; i < 0x409C; i++) p[i - 0x4009] = 0x76;
            p[0x409C - 0x4009] = 0x80;
            return p;
        }

        static FileZX81 LoadZX81(byte[] program)
        {
            var file = new FileZX81(Write("prog.p", program), 0);
            string reason = "";
            Assert.Equal(FileProgram.Status.STATUS_OK, file.Load(false, ref reason));
            return file;
        }

        [Fact]
        public void ZX81ImagePutsTheLoaderAndTheProgramAtItsZX81AddressesAndRunsTheChosenLine()
        {
            byte[] program = ZX81Program();
            FileZX81 zx81 = LoadZX81(program);
            zx81.AutoRunLineNumber = "10";
            zx81.GenerateFile(false);
            byte[] rom;
            var banks = new List<byte[]>();

            var status = new ZX81Image(zx81, ZX81Rom(out rom)).GenerateImage(1024, (int)zx81.GetLineNumberAddress("10"), false, banks);

            Assert.Equal(ZX81Image.Status.GENERATE_SUCCESS, status);
            Assert.Equal(2, banks.Count);
            Assert.Equal(rom, banks[1]);
            byte[] bank = banks[0];
            Assert.Equal(new byte[] { 0x3E, 0x08, 0xF3 }, bank.Take(3));
            // after the 74-byte loader and the 18-byte wait loop: back to the ZX81 ROM
            Assert.Equal(new byte[] { 0xFD, 0x21, 0x00, 0x40, 0x3E, 0x1E, 0xED, 0x47, 0xED, 0x56, 0x31, 0x00, 0x44,
                                      0x21, 0xAA, 0x3E, 0xE5, 0xCD, 0x07, 0x02, 0xC3, 0x76, 0x06 }, bank.Skip(92).Take(23));

            // the block copier at 16346 starts with LD HL,blocks; decode the blocks into RAM
            Assert.Equal(0x21, bank[16346]);
            var ram = new byte[0x4000];
            for (int i = bank[16347] + (bank[16348] << 8); bank[i] < 0x80; )
            {
                int addr = bank[i + 1] + (bank[i + 2] << 8) - 0x4000;
                int len = bank[i + 3] + (bank[i + 4] << 8);
                if ((bank[i] & 8) != 0)
                {
                    for (int j = 0; j < len; j++) ram[addr + j] = bank[i + 5];
                    i += 6;
                }
                else
                {
                    Array.Copy(bank, i + 5, ram, addr, len);
                    i += 5 + len;
                }
            }

            // ERR_NR, FLAGS, ERR_SP = RAMTOP - 4, RAMTOP = 0x4400, MODE, PPC; then the .p from
            // VERSN with NXTLIN set to line 10
            byte[] expected = new byte[] { 0xFF, 0x80, 0xFC, 0x43, 0x00, 0x44, 0x00, 0xFE, 0xFF }.Concat(program).ToArray();
            expected[0x4029 - 0x4000] = 0x7D;
            expected[0x402A - 0x4000] = 0x40;
            Assert.Equal(expected, ram.Take(expected.Length));
            Assert.All(ram.Skip(expected.Length), b => Assert.Equal(0, b));
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void ZX81ImageDetermineBanksRequiredCountsTheBanksGenerateImageMakes(bool useSpareArea, int expected)
        {
            FileZX81 zx81 = LoadZX81(ZX81Program());
            byte[] rom;
            var image = new ZX81Image(zx81, ZX81Rom(out rom));
            var banks = new List<byte[]>();
            int count = 0;

            Assert.Equal(ZX81Image.Status.GENERATE_SUCCESS, image.DetermineBanksRequired(1024, 0, useSpareArea, ref count));
            Assert.Equal(ZX81Image.Status.GENERATE_SUCCESS, image.GenerateImage(1024, -1, useSpareArea, banks));
            Assert.Equal(expected, count);
            Assert.Equal(count, banks.Count);
        }

        [Fact]
        public void SpectrumImageFindsTheSpareRomAreaAboveTheLastUsedByte()
        {
            // 48K snapshot of empty RAM with SP at 0x8000; a ROM whose code ends at 14999, below
            // the character set at 15616
            byte[] sna = new byte[27 + 49152];
            sna[24] = 0x80;
            var snapshot = new FileSnapshotSNA(Write("empty.sna", sna), 0);
            Assert.Equal(FileProgram.Status.STATUS_OK, snapshot.Load(false));
            byte[] rom = Enumerable.Range(0, 16384).Select(i => (byte)(i < 15000 || i >= 15616 ? 0x3C : 0xFF)).ToArray();
            var romFile = new FileROMImage(Write("48.ROM", rom), 0);
            Assert.Equal(FileProgram.Status.STATUS_OK, romFile.Load(false));
            var banks = new List<byte[]>();

            var status = new SpectrumImage(snapshot, romFile).GenerateImage(49152, true, true, banks);

            // everything fits the spare area, so the single bank jumps to its start: 15001
            Assert.Equal(SpectrumImage.Status.GENERATE_SUCCESS, status);
            Assert.Single(banks);
            Assert.Equal(new byte[] { 0xC3, 15001 & 0xFF, 15001 >> 8 }, banks[0].Take(3));
        }

        // Literal bytes 1 to 64 over and over: no runs, no NEWLINE, no 0x55.
        static byte[] Pattern(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(1 + i % 64)).ToArray();
        }

        static FileROMImage RomFile()
        {
            var file = new FileROMImage(Write("rom.bin", Enumerable.Repeat((byte)0xF3, 16384).ToArray()), 0);
            Assert.Equal(FileProgram.Status.STATUS_OK, file.Load(false));
            return file;
        }

        static FileSnapshotSNA LoadSna(byte[] sna)
        {
            var snapshot = new FileSnapshotSNA(Write("prog.sna", sna), 0);
            snapshot.InsertReturnCode = false;
            Assert.Equal(FileProgram.Status.STATUS_OK, snapshot.Load(false));
            return snapshot;
        }

        // Runs the records of every bank but the last (the ROM) into the 128K RAM banks, starting
        // from the decompressor's LD HL,data: 0x4000 is bank 5, 0x8000 bank 2 and 0xC000 the bank
        // that the last record naming one paged in.
        static byte[][] SpectrumRam(List<byte[]> banks, int decompressor)
        {
            byte[][] ram = Enumerable.Range(0, 8).Select(n => new byte[16384]).ToArray();
            int paged = 0;
            foreach (byte[] bank in banks.Take(banks.Count - 1))
            {
                Assert.Equal(0x21, bank[decompressor]);
                for (int i = bank[decompressor + 1] + (bank[decompressor + 2] << 8); bank[i] < 0x80; )
                {
                    bool fill = (bank[i] & 8) != 0;
                    if ((bank[i] & 7) != 0) paged = bank[i] & 7;
                    int addr = bank[i + 1] + (bank[i + 2] << 8), len = bank[i + 3] + (bank[i + 4] << 8);
                    for (int j = 0, a = addr; j < len; j++, a++)
                        ram[a < 0x8000 ? 5 : a < 0xC000 ? 2 : paged][a & 0x3FFF] = bank[i + 5 + (fill ? 0 : j)];
                    i += 5 + (fill ? 1 : len);
                }
            }
            return ram;
        }

        [Fact]
        public void SpectrumImageKeepsAFillRunWholeWhenItMeetsAFullBank()
        {
            // 48K: a literal run that leaves the first bank 3 bytes short of the fill record after it
            byte[] sna = new byte[27 + 49152];
            Pattern(16075).CopyTo(sna, 27);
            for (int i = 16075; i < 16175; i++) sna[27 + i] = 0x55;
            FileSnapshotSNA snapshot = LoadSna(sna);
            var banks = new List<byte[]>();

            var status = new SpectrumImage(snapshot, RomFile()).GenerateImage(49152, true, false, banks);

            Assert.Equal(SpectrumImage.Status.GENERATE_SUCCESS, status);
            Assert.Equal(3, banks.Count);
            byte[][] ram = SpectrumRam(banks, 16384 - 38);
            foreach (int n in new[] { 5, 2, 0 }) Assert.Equal(snapshot.GetBankBytes(n), ram[n]);
        }

        [Fact]
        public void SpectrumImageWritesARecordSplitAcrossBanksToItsOwnRamBank()
        {
            // 128K with bank 0 paged: three bytes at 0x4000, and RAM bank 1 too full for one
            // cartridge bank
            byte[] sna = new byte[27 + 49152 + 4 + 5 * 16384];
            new byte[] { 1, 2, 3 }.CopyTo(sna, 27);
            Pattern(16384).CopyTo(sna, 27 + 49152 + 4);
            FileSnapshotSNA snapshot = LoadSna(sna);
            var banks = new List<byte[]>();

            var status = new SpectrumImage(snapshot, RomFile()).GenerateImage(131072, true, false, banks);

            Assert.Equal(SpectrumImage.Status.GENERATE_SUCCESS, status);
            byte[][] ram = SpectrumRam(banks, 16384 - 50);
            for (int n = 0; n < 8; n++) Assert.Equal(snapshot.GetBankBytes(n), ram[n]);
        }

        [Theory]
        [InlineData(16195)]     // the first bank has 20 bytes left for the repeated byte block
        [InlineData(16212)]     // it has 3 bytes left, less than a header
        public void ZX80ImageKeepsARepeatedByteBlockWholeAtABankBoundary(int literalLength)
        {
            // 10 REM, literal bytes, 40 bytes of 0x55 that meet the end of the first bank, 20
            // literal bytes
            byte[] program = TestFiles.ZX80Program(new byte[] { 0x00, 0x0A, 0xEA }.Concat(Pattern(literalLength))
                .Concat(Enumerable.Repeat((byte)0x55, 40)).Concat(Pattern(20)).Concat(new byte[] { 0x76, 0x80 }).ToArray());
            var zx80 = new FileZX80(Write("prog.o", program), 0);
            string reason = "";
            Assert.Equal(FileProgram.Status.STATUS_OK, zx80.Load(false, ref reason));
            var banks = new List<byte[]>();

            var status = new ZX80Image(zx80, RomFile()).GenerateImage(16384, -1, false, banks);

            // the block copier at 16346 starts with LD HL,blocks in each bank but the last (the ROM)
            Assert.Equal(ZX80Image.Status.GENERATE_SUCCESS, status);
            Assert.Equal(3, banks.Count);
            var memory = new byte[0x10000];
            foreach (byte[] bank in banks.Take(2)) TestFiles.Decompress(bank, bank[16347] + (bank[16348] << 8), memory);
            Assert.Equal(program, memory.Skip(0x4000).Take(program.Length));
        }
    }
}
