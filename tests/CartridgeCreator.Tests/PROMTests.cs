/*
 * Checks that PROM.Update lays a list of loaded programs into banked image data: the menu code and
 * cartridge title in bank 0, a nine-byte menu entry per shown program, snapshots as a header
 * followed by one compressed stream per bank, ROM images in whole banks, and the paging area at
 * the end of every bank left at 0xFF. The helpers write test files through TestFiles, load them,
 * and fail at once unless each one loads. Each test then calls Update and either reads bytes back
 * through GetAllBankData or GetBankData, or checks the Status that Update returns when the files
 * cannot be laid out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class PROMTests
    {
        /// <summary>
        /// The ZX81 emulator ROM is loaded from this folder, so that file must be copied beside the
        /// test assembly.
        /// </summary>
        static string OutputDir => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The assertion stops a test here when the board's menu code cannot be loaded, rather than
        /// letting it fail later inside Update.
        /// </summary>
        static PROM NewProm(string computer = "Spectrum", string pcb = "ZXC4")
        {
            var prom = new PROM(computer, pcb);
            Assert.True(prom.LoadMenuCode());
            return prom;
        }

        /// <summary>
        /// The program is returned so that it can be built and loaded in one expression; the
        /// failure text that Load puts in reason is not used.
        /// </summary>
        static T Loaded<T>(T prog, bool menuUsed = true) where T : FileProgram
        {
            string reason = "";
            Assert.Equal(FileProgram.Status.STATUS_OK, prog.Load(menuUsed, ref reason));
            return prog;
        }

        static FileROMImage Rom(string name, int length, byte fill = 0x11)
        {
            byte[] bytes = new byte[length];
            // Bytes whose offset within their 16K bank is at or above PAGING_AREA_ADDRESS get
            // 0xFF, and all others get fill. A 32768-byte ROM therefore has that 0xFF gap at the
            // top of both of its halves.
            for (int i = 0; i < length; i++) bytes[i] = (i % 16384 >= PROM.PAGING_AREA_ADDRESS) ? (byte)0xFF : fill;
            return Loaded(new FileROMImage(TestFiles.Write(name, bytes), 9));
        }

        static FileSnapshotSNA Snapshot(string name = "jet race.sna", bool plain = true) => Loaded(new FileSnapshotSNA(TestFiles.Write(name, TestFiles.Sna48(plain)), 9));

        /// <summary>
        /// Bit 7 is cleared from each byte before it becomes a char, so a byte stored with its top
        /// bit set compares as its plain character.
        /// </summary>
        static string Text(List<byte> bytes) => new string(bytes.Select(b => (char)(b & 0x7F)).ToArray());

        [Fact]
        public void ImageHoldsTheMenuTheEntriesAndEachFileWhereItsLocationSays()
        {
            var sna = Snapshot(plain: false);
            FileROMImage rom = Rom("game.rom", 16384);
            rom.Publisher = "Blue Soft";
            var zx81 = Loaded(new FileZX81(TestFiles.Write("maze.p", TestFiles.ZX81Program()), 9));
            // Loaded with menuUsed false and hidden from the menu, the emulator takes space in the
            // image but gets no entry, which is why shown lists only three programs.
            var emulator = Loaded(new FileROMImage(Path.Combine(OutputDir, "S128_ZX81_ED2_ROM.BIN"), 9), false);
            emulator.VisibleInMenu = "No";
            zx81.Emulator = emulator;
            var files = new List<FileProgram> { sna, rom, zx81, emulator };
            var prom = NewProm();
            prom.LoadFlashCode();
            prom.IncludeFlashUtility = true;

            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("MY CARTRIDGE", files, true, false));
            byte[,] image = prom.GetAllBankData;

            // Bank 0: the menu code, the title, then the table with three programs and Disable
            byte[] menu = Properties.Resources.ZXC4Menu;
            Assert.Equal(menu, TestFiles.ReadImage(image, new PROM.Location(), menu.Length));
            var title = TestFiles.ReadImage(image, new PROM.Location { address = (uint)menu.Length }, 13);
            Assert.Equal("MY CARTRIDGE", Text(title.Take(12).ToList()));
            Assert.Equal(FileProgram.DATA_TERMINATOR, title[12]);
            // The table starts after the menu code, 13 title bytes (12 characters and a
            // terminator) and two more bytes. With four nine-byte entries (three programs plus
            // Disable), the terminator is at offset 4 * 9 = 36.
            uint table = (uint)menu.Length + 13 + 2;
            var entries = TestFiles.ReadImage(image, new PROM.Location { address = table }, 4 * 9 + 1);
            Assert.Equal(FileProgram.DATA_TERMINATOR, entries[36]);
            var shown = new FileProgram[] { sna, rom, zx81 };
            for (int i = 0; i < 3; i++)
            {
                // Each entry holds the type in byte 0, the bank in byte 1, the address in bytes
                // 2-3 and the menu text address in bytes 4-5, both low byte first: 0x1234 is
                // stored as 0x34, 0x12.
                Assert.Equal((byte)shown[i].Type, entries[i * 9]);
                Assert.Equal(shown[i].Location.bank, entries[i * 9 + 1]);
                Assert.Equal(shown[i].Location.address, (uint)(entries[i * 9 + 2] + (entries[i * 9 + 3] << 8)));
                Assert.Equal(shown[i].MenuTextAddress, (uint)(entries[i * 9 + 4] + (entries[i * 9 + 5] << 8)));
                // The menu text takes the program's MenuSpace less the nine entry bytes, and it
                // begins with the title followed by the publisher.
                var text = TestFiles.ReadImage(image, new PROM.Location { address = shown[i].MenuTextAddress }, (int)shown[i].MenuSpace - 9);
                Assert.StartsWith(shown[i].Title + shown[i].Publisher, Text(text));
            }
            Assert.Equal((byte)FileProgram.FileType.TYPE_DISABLE, entries[27]);
            Assert.Equal(0x01, entries[9 + 8]);     // the ROM image's one bank

            // The snapshot: its header, then its banks' streams give back its RAM
            var header = TestFiles.ReadImage(image, sna.Location, (int)PROM.SNAPSHOT_HEADER_LENGTH);
            Assert.Equal(0x25, header[0]);          // banks 0, 2 and 5
            Assert.Equal(0x55, header[10]);         // HL
            Assert.Equal(sna.m_regSP, header[24] + (header[25] << 8));
            // The streams for banks 0, 2 and 5 follow the header in that order. Decompress returns
            // the bytes it consumed, so at reaches data.Count only when nothing follows the last
            // stream.
            var data = TestFiles.ReadImage(image, sna.Location, (int)sna.ProgramSpace);
            byte[] memory = new byte[65536];
            int at = (int)PROM.SNAPSHOT_HEADER_LENGTH;
            foreach (int bank in new[] { 0, 2, 5 }) at += TestFiles.Decompress(data, at, memory);
            Assert.Equal(data.Count, at);
            Assert.Equal(sna.GetBankBytes(5), memory.Skip(0x4000).Take(16384).ToArray());
            Assert.Equal(sna.GetBankBytes(0), memory.Skip(0xC000).Take(16384).ToArray());

            // The ROM image fills a bank of its own; the ZX81 program names its emulator's bank
            Assert.Equal(0u, rom.Location.address);
            // This byte is still the fill value and not 0xFF, so it lies below the paging area,
            // and the ROM was copied there unchanged.
            Assert.Equal(0x11, image[rom.Location.bank, 0x3FBF]);
            // The first byte stored for the ZX81 program is the bank that holds its emulator.
            Assert.Equal(emulator.Location.bank, TestFiles.ReadImage(image, zx81.Location, 1)[0]);
            Assert.Equal(emulator.Location, zx81.EmulatorReference);

            // Every byte used is counted once: menu and Programmer before the programs, then these
            Assert.Equal(new PROM.Location().bank, sna.Location.bank);
            // The snapshot starts in bank 0 straight after the menu and the Programmer, so its
            // address in KB equals their two sizes added; the values are compared to six decimal
            // places.
            Assert.Equal(sna.Location.address / 1024.0, prom.SpaceMenuKB + prom.SpaceFlashKB, 6);
            Assert.Equal(prom.FlashSize / 1024.0, prom.SpaceFlashKB, 6);
            Assert.Equal(files.Sum(f => f.Size - f.MenuSpace) / 1024.0, prom.SpaceProgramsKB, 6);
        }

        [Fact]
        public void CapacityIsTheSmallestStepThatHoldsEverythingUpToTheBoardsLargest()
        {
            // ZXC2: a lone snapshot fits in 16K, a 16K ROM raises the size to 32K, and a 32K ROM
            // needs four banks. A further one-byte ROM still needs a bank of its own, which the
            // board cannot give, so Update reports STATUS_FULL.
            var prom = NewProm("Spectrum", "ZXC2");
            var files = new List<FileProgram> { Snapshot() };
            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("T", files, true, false));
            Assert.Equal("16K", prom.GetPromDescription());

            files.Add(Rom("one.rom", 16384));
            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("T", files, true, false));
            Assert.Equal(32u, prom.GetPromCapacityKB());

            files.Add(Rom("two.rom", 32768));
            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("T", files, true, false));
            Assert.Equal(4u, prom.GetPromNumberOfBanks());

            files.Add(Rom("three.rom", 1));
            Assert.Equal(PROM.Status.STATUS_FULL, prom.Update("T", files, true, false));
        }

        [Fact]
        public void TooManyProgramsForTheMenu()
        {
            // 255 Disable options are more entries than the menu allows.
            var files = Enumerable.Range(0, 255).Select(i => (FileProgram)new FileDisableOption(9)).ToList();
            Assert.Equal(PROM.Status.STATUS_MAX_ENTRIES, NewProm().Update("T", files, true, false));
        }

        [Fact]
        public void MenuTextOverflowingBankZeroIsFull()
        {
            // 254 one-byte ROMs, each with a 32-character title and a 26-character publisher, give
            // more menu text than bank 0 holds.
            var files = Enumerable.Range(0, 254).Select(i => (FileProgram)Rom("r" + i + ".rom", 1)).ToList();
            foreach (FileProgram f in files) { f.Title = new string('T', 32); f.Publisher = new string('P', 26); }
            Assert.Equal(PROM.Status.STATUS_FULL, NewProm().Update("T", files, true, false));
        }

        [Fact]
        public void DataRunsPastThePagingAreaWhichStaysFree()
        {
            var files = new List<FileProgram> { Snapshot("a.sna", false), Snapshot("b.sna", false), Snapshot("c.sna", false) };
            var prom = NewProm();
            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("T", files, true, false));

            Assert.True(files[1].Location.bank > files[0].Location.bank);
            // The first snapshot crosses banks, and each bank it crosses skips one paging area;
            // PagingSpace counts those skipped bytes.
            Assert.Equal((files[1].Location.bank - files[0].Location.bank) * PROM.PAGING_AREA_LENGTH, files[0].PagingSpace);
            for (uint bank = 0; bank < prom.GetPromNumberOfBanks(); bank++)
                for (uint a = PROM.PAGING_AREA_ADDRESS; a < 16384; a++)
                    Assert.Equal(0xFF, prom.GetBankData(bank, a));
            // Past the last program every byte is unused
            FileProgram last = files[2];
            // This reads one byte past the last program's data, and that byte must still be
            // unused.
            var end = TestFiles.ReadImage(prom.GetAllBankData, last.Location, (int)last.ProgramSpace + 1);
            Assert.Equal(0xFF, end.Last());
        }

        [Fact]
        public void RomImagesTakeWholeBanksAndArePatchedForTheirBank()
        {
            var tester = Rom("ROM_TESTER_ROM.BIN", 16384);
            var files = new List<FileProgram> { Snapshot(), tester };
            var prom = NewProm();

            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("T", files, true, false));

            Assert.Equal(0u, tester.Location.address);
            Assert.Equal(1u, tester.Location.bank);
            // Update changes byte 0x0702 of the ROM's bank to 192 plus the bank number, here 1.
            Assert.Equal(192 + 1, prom.GetBankData(1, 0x0702));
            Assert.True(tester.DeadSpace > 0);       // the rest of the snapshot's bank

            var paged = Rom("paged.rom", 16384);
            // A byte that is not 0xFF at 0x3FF0, inside the paging area, makes Update refuse the
            // ROM.
            byte[] bytes; paged.FileData(out bytes); bytes[0x3FF0] = 0;
            Assert.Equal(PROM.Status.STATUS_PAGING_AREA_DATA, prom.Update("T", new List<FileProgram> { paged }, true, false));
        }

        [Fact]
        public void ZXC2HasNoProgrammerUtility()
        {
            var prom = NewProm("Spectrum", "ZXC2");
            // The ZXC2 has no Programmer code, so asking to include it still succeeds but adds
            // nothing.
            Assert.False(prom.LoadFlashCode());
            prom.IncludeFlashUtility = true;
            Assert.Equal(PROM.Status.STATUS_OK, prom.Update("T", new List<FileProgram> { Snapshot() }, true, true));
            Assert.Equal(0, prom.SpaceFlashKB);

            var zxc3 = NewProm("Spectrum", "ZXC3");
            Assert.True(zxc3.LoadFlashCode());
            zxc3.IncludeFlashUtility = true;
            zxc3.ShowFlashUtilityInMenu = true;
            Assert.Equal(PROM.Status.STATUS_OK, zxc3.Update("T", new List<FileProgram> { Snapshot() }, true, true));
            // With the Programmer shown in the menu, bank 0 starts with the ZXC3FlashMenu code
            // instead.
            Assert.Equal(Properties.Resources.ZXC3FlashMenu, TestFiles.ReadImage(zxc3.GetAllBankData, new PROM.Location(), Properties.Resources.ZXC3FlashMenu.Length));
        }
    }
}
