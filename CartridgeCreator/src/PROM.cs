using System.Collections.Generic;

namespace CartridgeCreator
{
    /// <summary>
    /// The cartridge image builder. It serves one computer ("Spectrum", "ZX81", "ZX80 4K" or
    /// "ZX80 8K") and one board ("ZXC2", "ZXC3" or "ZXC4"), whose menu code and Programmer
    /// utility it takes from Properties.Resources, and lays the programs out in 16K banks.
    ///
    /// The top PAGING_AREA_LENGTH bytes of every bank (0x3FC0-0x3FFF) are the board's paging
    /// registers and hold no program data; unused bytes stay 0xFF.
    ///
    /// Bank 0 starts with the menu code, then the cartridge title and DATA_TERMINATOR, the
    /// address of the Programmer utility in bank 0 (2 bytes, 0 when it is not included), the
    /// menu table and DATA_TERMINATOR, the menu texts and the Programmer utility. The programs
    /// follow in list order from there, running on from bank to bank.
    ///
    /// A menu table entry is MENU_TABLE_ENTRY_LENGTH bytes: the file type, the bank and the
    /// address (2 bytes) of the program data, the address of its menu text in bank 0 (2 bytes, 0
    /// when the menu is not shown), flags (bit 0 Spectrum 128 paging locked, bit 1 cartridge
    /// paging locked, bit 2 pause, bit 3 RAM test), the Spectrum mode and, for a ROM image, the
    /// number of its banks. Words are little-endian. There is an entry for every file shown in
    /// the menu, then the "Disable ROM Cartridge" entry and, when it is shown, the Programmer's.
    /// Without the menu the single program still gets its table entry, so that the menu code can
    /// start it.
    ///
    /// A menu text is the title with bit 7 set on its last character, the publisher (the
    /// copyright sign when blank) and DATA_TERMINATOR; when there is a year, a space, the
    /// copyright sign ("(C)" on the ZX80 and ZX81), the year and DATA_TERMINATOR; the RAM size
    /// followed by " RAM" with bit 7 set on its last character; when there is a reference, a
    /// space, the reference and DATA_TERMINATOR. The built-in entries have no space before the
    /// copyright sign and no " RAM". FileProgram.MenuSpace counts the entry and its text.
    ///
    /// A ROM image takes whole banks, from a bank of its own when BankNumber fixes one.
    /// A snapshot is a header of SNAPSHOT_HEADER_LENGTH bytes followed by the compressed
    /// stream of each RAM bank it uses (FileProgram.CompressBank), in bank order: a mask of those
    /// banks (bit n for bank n), port 0x7FFD, the border, I, R, the interrupt mode, BC, DE, HL,
    /// IX, IY, BC', DE', HL', AF', SP (2 bytes each; SP points at the AF pushed below the return
    /// code, which starts 10 bytes below it and expects A to hold I), port 0xFFFD and the 16 AY
    /// registers. A ZX80 or ZX81 program on the Spectrum is the bank of its emulator ROM and the
    /// mask of its banks, followed by their streams. On the ZX80 and ZX81 themselves a program is
    /// two references (bank, then address: 3 bytes each, all 0 when there is none) to its colour
    /// data and to its character data, at its ColourJumpLocation and CharactersJumpLocation,
    /// then the program as it loads from the system variables on, then the colour data and the
    /// character data (at its CharacterLocation).
    /// </summary>
    internal class PROM
    {
        public enum Status { STATUS_OK, STATUS_FULL, STATUS_MAX_ENTRIES, STATUS_PAGING_AREA_DATA }

        /// <summary>
        /// A place in the cartridge image: a 16K bank and an offset within it.
        /// </summary>
        public class Location
        {
            public uint bank;
            public uint address;
        }

        public const uint BANK_SIZE = FileProgram.SIZE_16K;
        public const uint MAX_BANKS = 256;
        public const uint PAGING_AREA_ADDRESS = 0x3FC0;
        public const uint PAGING_AREA_LENGTH = 64;
        public const uint MENU_TABLE_ENTRY_LENGTH = 9;
        public const uint SNAPSHOT_HEADER_LENGTH = 43;
        public const uint ZX8X_HEADER_LENGTH = 2;
        private const uint MAX_PROGRAMS = 254;
        private const byte COPYRIGHT = 0x7F;

        private readonly string m_computer;
        private readonly string m_pcb;
        private readonly uint m_maxBanks;

        private byte[] m_menuCode;
        private byte[] m_flashCode;
        private byte[] m_flashMenuCode;
        private byte[] m_menuCharsetCode;
        private byte[] m_flashMenuCharsetCode;

        private readonly byte[,] m_bankData = new byte[MAX_BANKS, BANK_SIZE];
        private readonly bool[] m_reservedBanks = new bool[MAX_BANKS];
        private uint m_banks;
        private uint m_used;
        private uint m_spacePrograms;
        private uint m_spaceMenu;
        private uint m_spaceFlash;

        private bool m_includeFlash;
        private bool m_showFlashInMenu;
        private bool m_includeCharset;

        private readonly FileDisableOption m_disableOption = new FileDisableOption(MENU_TABLE_ENTRY_LENGTH);
        private readonly FileDisableOption m_programmerOption = new FileDisableOption(MENU_TABLE_ENTRY_LENGTH);

        public PROM(string computer, string pcb)
        {
            m_computer = computer;
            m_pcb = pcb;
            // ZXC2 takes an EPROM; ZXC3 and ZXC4 are flash boards.
            switch (pcb)
            {
                case "ZXC2":
                    m_maxBanks = 4;
                    break;
                case "ZXC3":
                    m_maxBanks = 32;
                    break;
                default:
                    m_maxBanks = MAX_BANKS;
                    break;
            }

            m_programmerOption.Type = FileProgram.FileType.TYPE_PROGRAMMER;
            m_programmerOption.Title = "Programmer";
            Clear();
        }

        /// <summary>
        /// Resource names end in the computer's suffix: "ZXC3Menu81" is the ZX81 menu for ZXC3.
        /// </summary>
        private byte[] GetCode(string kind)
        {
            string suffix = "";
            switch (m_computer)
            {
                case "ZX81":
                    suffix = "81";
                    break;
                case "ZX80 4K":
                    suffix = "80_4K";
                    break;
                case "ZX80 8K":
                    suffix = "80_8K";
                    break;
            }
            return (byte[])Properties.Resources.ResourceManager.GetObject(m_pcb + kind + suffix, Properties.Resources.Culture);
        }

        public bool LoadMenuCode()
        {
            m_menuCharsetCode = GetCode("MenuCharset");
            m_flashMenuCharsetCode = GetCode("FlashMenuCharset");
            m_menuCode = GetCode("Menu");
            return m_menuCode != null;
        }

        public bool LoadFlashCode()
        {
            m_flashCode = GetCode("Flash");
            m_flashMenuCode = GetCode("FlashMenu");
            return m_flashCode != null;
        }

        public bool IncludeFlashUtility
        {
            get { return m_includeFlash; }
            set { m_includeFlash = value; }
        }

        public bool ShowFlashUtilityInMenu
        {
            set { m_showFlashInMenu = value; }
        }

        /// <summary>
        /// The pair has a menu that brings its own character set.
        /// </summary>
        public bool CharsetAvailable
        {
            get { return m_menuCharsetCode != null; }
        }

        public bool IncludeCharset
        {
            set { m_includeCharset = value; }
        }

        public uint FlashSize
        {
            get { return (m_flashCode == null) ? 0 : (uint)m_flashCode.Length; }
        }

        /// <summary>
        /// Bytes left at the board's largest capacity.
        /// </summary>
        public uint SpaceFree
        {
            get { return (m_used < m_maxBanks * BANK_SIZE) ? m_maxBanks * BANK_SIZE - m_used : 0; }
        }

        public double SpaceProgramsKB
        {
            get { return m_spacePrograms / 1024.0; }
        }

        public double SpaceMenuKB
        {
            get { return m_spaceMenu / 1024.0; }
        }

        public double SpaceFlashKB
        {
            get { return m_spaceFlash / 1024.0; }
        }

        public uint GetPromNumberOfBanks()
        {
            return m_banks;
        }

        public uint GetPromCapacityKB()
        {
            return m_banks * BANK_SIZE / 1024;
        }

        public string GetPromDescription()
        {
            uint capacityKB = GetPromCapacityKB();
            return (capacityKB < 1024) ? capacityKB + "K" : (capacityKB / 1024) + "M";
        }

        public byte GetBankData(uint bank, uint address)
        {
            return m_bankData[bank, address];
        }

        public byte[,] GetAllBankData
        {
            get { return m_bankData; }
        }

        public uint CountVisibleFiles(List<FileProgram> files)
        {
            uint count = 0;
            foreach (FileProgram file in files)
            {
                if (file.DisplayInMenu)
                {
                    count++;
                }
            }
            return count;
        }

        public void Clear()
        {
            for (uint bank = 0; bank < MAX_BANKS; bank++)
            {
                m_reservedBanks[bank] = false;
                for (uint address = 0; address < BANK_SIZE; address++)
                {
                    m_bankData[bank, address] = 0xFF;
                }
            }
            m_banks = 1;
            m_used = 0;
            m_spacePrograms = 0;
            m_spaceMenu = 0;
            m_spaceFlash = 0;
        }

        /// <summary>
        /// Lays every file out in list order and rebuilds the image. The space figures are kept up
        /// to date even when the result is not STATUS_OK.
        /// </summary>
        public Status Update(string cartridgeTitle, List<FileProgram> files, bool menuAvailable, bool startupMenu)
        {
            Clear();

            uint visibleFiles = CountVisibleFiles(files);
            bool insertMenu = menuAvailable && (visibleFiles > 1 || startupMenu);
            // The ZX80 and ZX81 have no copyright sign, so their menus spell it "(C)".
            bool discrete = (m_computer != "Spectrum");
            foreach (FileProgram file in files)
            {
                file.ClearSpaceCounts();
                if (discrete)
                {
                    file.SelectDiscreteCopyrightCharacters();
                }
                file.InsertMenu = insertMenu && file.DisplayInMenu;
                file.MenuTextAddress = 0;
            }

            if (visibleFiles > MAX_PROGRAMS)
            {
                return Status.STATUS_MAX_ENTRIES;
            }

            foreach (FileProgram file in files)
            {
                if (file.Type == FileProgram.FileType.TYPE_ROM && HasPagingAreaData((FileROMImage)file))
                {
                    return Status.STATUS_PAGING_AREA_DATA;
                }
            }

            Status status = Layout(cartridgeTitle, files, menuAvailable, insertMenu, discrete);

            foreach (FileProgram file in files)
            {
                m_spacePrograms += file.ProgramSpace + file.PagingSpace + file.DeadSpace;
            }

            // The capacity is the smallest size step that holds everything
            while (m_banks < m_maxBanks && m_banks * BANK_SIZE < m_used)
            {
                m_banks *= 2;
            }
            return status;
        }

        private Status Layout(string cartridgeTitle, List<FileProgram> files, bool menuAvailable, bool insertMenu, bool discrete)
        {
            bool flash = m_includeFlash && m_flashCode != null;
            bool flashEntry = flash && m_showFlashInMenu && m_flashMenuCode != null && insertMenu;
            byte[] menuCode = null;
            if (menuAvailable && flashEntry)
            {
                menuCode = (m_includeCharset && m_flashMenuCharsetCode != null) ? m_flashMenuCharsetCode : m_flashMenuCode;
            }
            else if (menuAvailable)
            {
                menuCode = (m_includeCharset && m_menuCharsetCode != null) ? m_menuCharsetCode : m_menuCode;
            }

            // Bank 0: the menu code, the title, the table, the texts and the Programmer utility
            List<FileProgram> entries = new List<FileProgram>();
            uint address = 0;
            uint tableAddress = 0;
            if (discrete)
            {
                m_disableOption.SelectDiscreteCopyrightCharacters();
                m_programmerOption.SelectDiscreteCopyrightCharacters();
            }
            m_disableOption.InsertMenu = (menuCode != null) && insertMenu;
            m_programmerOption.InsertMenu = (menuCode != null) && flashEntry;
            if (menuCode != null)
            {
                foreach (FileProgram file in files)
                {
                    if (file.DisplayInMenu)
                    {
                        entries.Add(file);
                    }
                }
                foreach (FileDisableOption option in new FileDisableOption[] { m_disableOption, m_programmerOption })
                {
                    if (option.MenuSpace > 0)
                    {
                        entries.Add(option);
                    }
                }

                tableAddress = (uint)(menuCode.Length + cartridgeTitle.Length) + 1 + 2;
                address = tableAddress + (uint)entries.Count * MENU_TABLE_ENTRY_LENGTH + 1;
                foreach (FileProgram entry in entries)
                {
                    if (entry.MenuSpace > 0)
                    {
                        entry.MenuTextAddress = address;
                        address += entry.MenuSpace - MENU_TABLE_ENTRY_LENGTH;
                    }
                }
            }

            uint flashAddress = flash ? address : 0;
            if (flash)
            {
                address += FlashSize;
                m_spaceFlash = FlashSize + m_programmerOption.MenuSpace;
            }
            m_spaceMenu = address - m_spaceFlash;
            m_used = address;
            if (address > PAGING_AREA_ADDRESS)
            {
                return Status.STATUS_FULL;
            }

            // ROM images tied to a bank take it first; the rest follow in list order
            m_cursorBank = 0;
            m_cursorAddress = address;
            foreach (FileProgram file in files)
            {
                FileROMImage rom = file as FileROMImage;
                if (rom != null && rom.BankNumber != FileROMImage.ANY_BANK)
                {
                    uint first = (uint)rom.BankNumber;
                    if (!BanksFree(first, rom.BanksRequired) || (first == 0 && address > 0))
                    {
                        return Status.STATUS_FULL;
                    }
                    for (uint bank = first; bank < first + rom.BanksRequired; bank++)
                    {
                        m_reservedBanks[bank] = true;
                    }
                    PlaceROMImage(rom, first);
                }
            }

            List<FileProgram> streamed = new List<FileProgram>();
            foreach (FileProgram file in files)
            {
                FileROMImage rom = file as FileROMImage;
                Status status;
                if (rom == null)
                {
                    status = LayStream(file);
                    streamed.Add(file);
                }
                else if (rom.BankNumber == FileROMImage.ANY_BANK)
                {
                    status = LayROMImage(rom);
                }
                else
                {
                    continue;
                }

                m_used = System.Math.Max(m_used, m_cursorBank * BANK_SIZE + m_cursorAddress);
                if (status != Status.STATUS_OK)
                {
                    return status;
                }
            }

            // The data goes in once every file has its place, so that programs can refer to the
            // emulators that follow them.
            foreach (FileProgram file in streamed)
            {
                WriteStream(file.Location, BuildData(file));
            }

            if (menuCode != null)
            {
                address = Write(0, 0, menuCode);
                foreach (char c in cartridgeTitle)
                {
                    m_bankData[0, address++] = (byte)c;
                }
                m_bankData[0, address++] = FileProgram.DATA_TERMINATOR;
                WriteWord(0, address, flashAddress);

                address = tableAddress;
                foreach (FileProgram entry in entries)
                {
                    address = WriteTableEntry(address, entry, (entry == m_programmerOption) ? flashAddress : 0);
                    if (entry.MenuTextAddress > 0)
                    {
                        Write(0, entry.MenuTextAddress, MenuText(entry, discrete).ToArray());
                    }
                }
                m_bankData[0, address] = FileProgram.DATA_TERMINATOR;
            }
            if (flash)
            {
                Write(0, flashAddress, m_flashCode);
            }

            return Status.STATUS_OK;
        }

        private uint m_cursorBank;
        private uint m_cursorAddress;

        /// <summary>
        /// A ROM image's data in the paging area would be lost, unless the image says it may be.
        /// </summary>
        private bool HasPagingAreaData(FileROMImage rom)
        {
            byte[] bytes;
            rom.FileData(out bytes);
            for (int i = 0; i < bytes.Length && !rom.IgnorePagingAreaData; i++)
            {
                if (i % BANK_SIZE >= PAGING_AREA_ADDRESS && bytes[i] != 0xFF)
                {
                    return true;
                }
            }
            return false;
        }

        private bool BanksFree(uint first, uint count)
        {
            for (uint bank = first; bank < first + count; bank++)
            {
                if (bank >= m_maxBanks || m_reservedBanks[bank])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Leaves the rest of the current bank to the file as dead space and its paging area as
        /// the file's paging space.
        /// </summary>
        private void MoveToNextBank(FileProgram file)
        {
            if (m_cursorAddress < PAGING_AREA_ADDRESS)
            {
                file.DeadSpace += PAGING_AREA_ADDRESS - m_cursorAddress;
            }
            file.PagingSpace += PAGING_AREA_LENGTH;
            m_cursorBank++;
            m_cursorAddress = 0;
        }

        private Status LayROMImage(FileROMImage rom)
        {
            if (m_cursorAddress > 0)
            {
                MoveToNextBank(rom);
            }
            while (m_cursorBank + rom.BanksRequired <= m_maxBanks && !BanksFree(m_cursorBank, rom.BanksRequired))
            {
                if (!m_reservedBanks[m_cursorBank])
                {
                    rom.DeadSpace += BANK_SIZE;
                }
                m_cursorBank++;
            }
            if (m_cursorBank + rom.BanksRequired > m_maxBanks)
            {
                return Status.STATUS_FULL;
            }

            PlaceROMImage(rom, m_cursorBank);
            m_cursorBank += rom.BanksRequired;
            return Status.STATUS_OK;
        }

        private void PlaceROMImage(FileROMImage rom, uint first)
        {
            rom.PatchBankReferences(first);
            rom.Location = new Location { bank = first, address = 0 };

            byte[] bytes;
            rom.FileData(out bytes);
            uint programSpace = 0;
            for (uint i = 0; i < bytes.Length; i++)
            {
                uint address = i % BANK_SIZE;
                if (address < PAGING_AREA_ADDRESS || rom.IgnorePagingAreaData)
                {
                    m_bankData[first + i / BANK_SIZE, address] = bytes[i];
                    programSpace++;
                }
            }
            uint pagingSpace = rom.IgnorePagingAreaData ? 0 : rom.BanksRequired * PAGING_AREA_LENGTH;
            rom.ProgramSpace = programSpace;
            rom.PagingSpace += pagingSpace;
            rom.DeadSpace += rom.BanksRequired * BANK_SIZE - pagingSpace - programSpace;
            m_used = System.Math.Max(m_used, (first + rom.BanksRequired) * BANK_SIZE);
        }

        /// <summary>
        /// Finds room for a file whose data runs on from bank to bank, past the paging areas and
        /// any banks that ROM images have taken.
        /// </summary>
        private Status LayStream(FileProgram file)
        {
            uint length = (uint)BuildData(file).Count;
            if (m_cursorAddress >= PAGING_AREA_ADDRESS)
            {
                MoveToNextBank(file);
            }

            bool moved;
            do
            {
                moved = false;
                uint bank = m_cursorBank;
                uint address = m_cursorAddress;
                uint remaining = length;
                while (bank < MAX_BANKS && !moved)
                {
                    if (m_reservedBanks[bank])
                    {
                        if (bank == m_cursorBank)
                        {
                            m_cursorBank++;
                        }
                        else
                        {
                            while (m_cursorBank < bank)
                            {
                                MoveToNextBank(file);
                            }
                        }
                        moved = true;
                    }
                    else if (remaining <= PAGING_AREA_ADDRESS - address)
                    {
                        break;
                    }
                    else
                    {
                        remaining -= PAGING_AREA_ADDRESS - address;
                        bank++;
                        address = 0;
                    }
                }
                if (bank >= m_maxBanks)
                {
                    return Status.STATUS_FULL;
                }
            }
            while (moved);

            file.Location = new Location { bank = m_cursorBank, address = m_cursorAddress };
            file.ProgramSpace = length;
            while (length > PAGING_AREA_ADDRESS - m_cursorAddress)
            {
                length -= PAGING_AREA_ADDRESS - m_cursorAddress;
                m_cursorAddress = PAGING_AREA_ADDRESS;
                MoveToNextBank(file);
            }
            m_cursorAddress += length;
            return Status.STATUS_OK;
        }

        private void WriteStream(Location location, List<byte> data)
        {
            uint bank = location.bank;
            uint address = location.address;
            foreach (byte b in data)
            {
                if (address >= PAGING_AREA_ADDRESS)
                {
                    bank++;
                    address = 0;
                }
                m_bankData[bank, address++] = b;
            }
        }

        /// <summary>
        /// The place offset bytes of data on from start, past the paging areas.
        /// </summary>
        private Location Advance(Location start, uint offset)
        {
            uint bank = start.bank;
            uint address = start.address;
            while (offset >= PAGING_AREA_ADDRESS - address)
            {
                offset -= PAGING_AREA_ADDRESS - address;
                bank++;
                address = 0;
            }
            return new Location { bank = bank, address = address + offset };
        }

        /// <summary>
        /// A ZX80 or ZX81 program on its own computer, with its colour and character data.
        /// </summary>
        private List<byte> BuildNativeData(FileProgram file)
        {
            byte[] program;
            if (file.Type == FileProgram.FileType.TYPE_ZX81)
            {
                program = ((FileZX81)file).ModifiedProgramData();
            }
            else
            {
                file.FileData(out program);
            }
            byte[] colours = file.ColourData ?? new byte[0];
            byte[] characters = file.CharactersData ?? new byte[0];

            uint colourOffset = 6 + (uint)program.Length;
            Location colourLocation = (colours.Length > 0) ? Advance(file.Location, colourOffset) : new Location();
            Location characterLocation = (characters.Length > 0) ? Advance(file.Location, colourOffset + (uint)colours.Length) : new Location();
            file.ColourJumpLocation = file.Location;
            file.CharactersJumpLocation = Advance(file.Location, 3);
            file.CharacterLocation = characterLocation;

            List<byte> data = new List<byte>();
            foreach (Location reference in new Location[] { colourLocation, characterLocation })
            {
                data.Add((byte)reference.bank);
                data.Add((byte)(reference.address & 0xFF));
                data.Add((byte)(reference.address >> 8));
            }
            data.AddRange(program);
            data.AddRange(colours);
            data.AddRange(characters);
            return data;
        }

        /// <summary>
        /// The header and the compressed RAM banks of a snapshot, or of a ZX80 or ZX81 program run
        /// through its emulator ROM.
        /// </summary>
        private List<byte> BuildData(FileProgram file)
        {
            if (m_computer != "Spectrum")
            {
                return BuildNativeData(file);
            }

            byte[,] streams;
            uint[] sizes;
            file.CompressedData(out streams, out sizes);

            byte mask = 0;
            for (int bank = 0; bank < sizes.Length; bank++)
            {
                if (sizes[bank] > 0)
                {
                    mask |= (byte)(1 << bank);
                }
            }

            List<byte> data = new List<byte>();
            FileSnapshot snapshot = file as FileSnapshot;
            if (snapshot != null)
            {
                data.Add(mask);
                data.Add((byte)snapshot.m_port7FFD);
                data.Add(snapshot.m_borderColour);
                data.Add((byte)snapshot.m_regI);
                data.Add((byte)snapshot.m_regR);
                data.Add((byte)snapshot.m_intIM);
                foreach (int word in new int[] { snapshot.m_regBC, snapshot.m_regDE, snapshot.m_regHL, snapshot.m_regIX, snapshot.m_regIY,
                                                 snapshot.m_regBC_, snapshot.m_regDE_, snapshot.m_regHL_, snapshot.m_regAF_, snapshot.m_regSP })
                {
                    data.Add((byte)(word & 0xFF));
                    data.Add((byte)((word >> 8) & 0xFF));
                }
                data.Add((byte)snapshot.m_portFFFD);
                foreach (int register in snapshot.m_soundReg)
                {
                    data.Add((byte)register);
                }
            }
            else
            {
                FileROMImage emulator = (file.Type == FileProgram.FileType.TYPE_ZX80) ? ((FileZX80)file).Emulator : ((FileZX81)file).Emulator;
                Location reference = (emulator == null) ? new Location() : emulator.Location;
                if (file.Type == FileProgram.FileType.TYPE_ZX80)
                {
                    ((FileZX80)file).EmulatorReference = reference;
                }
                else
                {
                    ((FileZX81)file).EmulatorReference = reference;
                }
                data.Add((byte)reference.bank);
                data.Add(mask);
            }

            for (int bank = 0; bank < sizes.Length; bank++)
            {
                for (uint i = 0; i < sizes[bank]; i++)
                {
                    data.Add(streams[bank, i]);
                }
            }
            return data;
        }

        private uint Write(uint bank, uint address, byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                m_bankData[bank, address++] = b;
            }
            return address;
        }

        private void WriteWord(uint bank, uint address, uint word)
        {
            m_bankData[bank, address] = (byte)(word & 0xFF);
            m_bankData[bank, address + 1] = (byte)((word >> 8) & 0xFF);
        }

        private uint WriteTableEntry(uint address, FileProgram entry, uint dataAddress)
        {
            byte flags = 0;
            flags |= (byte)(entry.Spectrum128PagingLocked ? 0x01 : 0);
            flags |= (byte)(entry.CartridgePagingLocked ? 0x02 : 0);
            flags |= (byte)(entry.Pause ? 0x04 : 0);
            flags |= (byte)(entry.DirectRun == FileProgram.DirectRunProgram.DIRECT_RAM_TEST ? 0x08 : 0);

            FileROMImage rom = entry as FileROMImage;
            bool builtIn = (entry is FileDisableOption);
            m_bankData[0, address] = (byte)entry.Type;
            m_bankData[0, address + 1] = (byte)(builtIn ? 0 : entry.Location.bank);
            WriteWord(0, address + 2, builtIn ? dataAddress : entry.Location.address);
            WriteWord(0, address + 4, entry.MenuTextAddress);
            m_bankData[0, address + 6] = flags;
            m_bankData[0, address + 7] = (byte)entry.m_specMode;
            m_bankData[0, address + 8] = (byte)((rom == null) ? 0 : rom.BanksRequired);
            return address + MENU_TABLE_ENTRY_LENGTH;
        }

        /// <summary>
        /// The menu text of an entry, as the class comment lays it out; it is MenuSpace less the
        /// table entry long.
        /// </summary>
        private List<byte> MenuText(FileProgram entry, bool discrete)
        {
            bool program = !(entry is FileDisableOption);
            List<byte> text = new List<byte>();

            AddMarkedText(text, entry.Title);
            if (entry.Publisher.Length == 0)
            {
                text.Add(COPYRIGHT);
            }
            AddText(text, entry.Publisher);
            text.Add(FileProgram.DATA_TERMINATOR);

            if (entry.Year.Length > 0)
            {
                if (program)
                {
                    text.Add((byte)' ');
                }
                if (discrete)
                {
                    AddText(text, "(C)");
                }
                else
                {
                    text.Add(COPYRIGHT);
                }
                AddText(text, entry.Year);
                text.Add(FileProgram.DATA_TERMINATOR);
            }

            AddMarkedText(text, program ? entry.RAMSize + " RAM" : entry.RAMSize);

            if (entry.Reference.Length > 0)
            {
                text.Add((byte)' ');
                AddText(text, entry.Reference);
                text.Add(FileProgram.DATA_TERMINATOR);
            }
            return text;
        }

        private void AddText(List<byte> text, string s)
        {
            foreach (char c in s)
            {
                text.Add((byte)c);
            }
        }

        private void AddMarkedText(List<byte> text, string s)
        {
            AddText(text, s);
            if (s.Length > 0)
            {
                text[text.Count - 1] |= 0x80;
            }
        }
    }
}
