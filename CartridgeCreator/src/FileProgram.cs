/*
 * Holds what the cartridge builder needs for one program file: the file's bytes, the text of its
 * menu entry (title, publisher, reference, year, RAM size), paging and visibility options, and a
 * set of 16K RAM banks. Subclasses supply Load. The protected helpers let them read the file with
 * LoadFile, read and write Spectrum addresses inside the banks with FetchByte and StoreByte, and
 * compress each used bank with CompressFile, whose streams CompressedData returns. Each setter
 * that changes menu text recomputes m_menuSpace through DetermineMenuEntryLength, and Size adds
 * that to the dead, paging and program byte counts that callers set. The *Enabled properties
 * report which options apply to the current file type and menu visibility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Globalization;

namespace CartridgeCreator
{
    abstract partial class FileProgram
    {
        /// <summary>
        /// The order of these values matters: TypeDescription indexes m_fileTypeDescription by the
        /// numeric value, and several properties test (int)m_fileType != 0 to mean "not TYPE_NONE".
        /// </summary>
        public enum FileType { TYPE_NONE, TYPE_ROM, TYPE_SNAPSHOT_SNA, TYPE_SNAPSHOT_Z80, TYPE_SNAPSHOT_SZX, TYPE_ZX80, TYPE_ZX81, TYPE_DISABLE, TYPE_PROGRAMMER };
        public enum DirectRunProgram { DIRECT_NO, DIRECT_RAM_TEST };
        /// <summary>
        /// Indexed by FileType's numeric value, so its entries must stay in enum order; the seven
        /// strings cover TYPE_NONE through TYPE_ZX81.
        /// </summary>
        protected string[] m_fileTypeDescription = { "", "ROM Image", "Snapshot (SNA)", "Snapshot (Z80)", "Snapshot (SZX)", "ZX80 Program", "ZX81 Program" };
        /// <summary>
        /// CompressFile does not use this; the snapshot return-code writer reads m_specMode and
        /// takes the upper bank from port 7FFD only in SPEC_128K.
        /// </summary>
        public enum SpecMode { SPEC_16K, SPEC_48K, SPEC_128K, SPEC_PLUS3 };

        /// <summary>
        /// 16384 is 0x4000, the start of RAM and the address CompressFile gives bank 5, so that is
        /// the only bank whose menu bytes are split off.
        /// </summary>
        private const uint MENU_RAM_ADDRESS = 16384;
        private const uint MENU_RAM_LENGTH_SPECTRUM = 13;
        private const uint MENU_RAM_LENGTH_ZX81 = 34;

        public const uint SIZE_1K = 1024;
        public const uint SIZE_4K = 4 * SIZE_1K;
        public const uint SIZE_8K = 8 * SIZE_1K;
        public const uint SIZE_16K = 16 * SIZE_1K;
        public const uint SIZE_32K = 32 * SIZE_1K;
        public const uint SIZE_48K = 48 * SIZE_1K;
        public const uint SIZE_64K = 64 * SIZE_1K;
        public const uint SIZE_128K = 128 * SIZE_1K;
        public const uint SIZE_4M = 4096 * SIZE_1K;

        public const uint MAX_TITLE_LENGTH = 32;
        /// <summary>
        /// Fixed per-entry overhead that the caller supplies; DetermineMenuEntryLength adds it to
        /// the text lengths of every entry.
        /// </summary>
        uint m_menuTableEntryLength;
        private const uint MAX_PUBLISHER_LENGTH = 26;
        private const uint MAX_REFERENCE_LENGTH = 10;
        public const uint YEAR_LENGTH = 4;

        const int NUMBER_OF_RAM_SIZES = 7;
        const int NUMBER_OF_FILE_TYPES = 7;

        protected FileType m_fileType;
        protected string m_autoRunLineNumber;
        protected string m_RAMSize;
        protected string m_title;
        protected string m_publisher;
        protected string m_reference;
        protected string m_year;
        protected bool m_Spectrum128PagingLocked;
        protected bool m_cartridgePagingLocked;

        protected string m_filePath;
        protected string m_fileName;
        protected string m_fileNameText;
        protected string m_fileExt;

        protected byte[] m_fileBytes;
        protected int m_fileSize;

        /// <summary>
        /// Maps the RAM-size texts offered for this file to byte counts; LoadFile clears it, and
        /// RAMSizeValue looks up m_RAMSize here.
        /// </summary>
        protected Dictionary<string, uint> m_RAMSizes;
        protected Dictionary<string, uint> m_lineNumbers;

        /// <summary>
        /// Public and not set here, so it keeps its default (SPEC_16K) until a subclass or caller
        /// assigns it.
        /// </summary>
        public SpecMode m_specMode;
        const uint SPEC_START_RAM = 0x4000;

        /// <summary>
        /// Indexed [bank, offset], with 16K-long rows; FetchByte and StoreByte map Spectrum
        /// addresses onto it, and it must be allocated before those or GetBankBytes run.
        /// </summary>
        protected byte[,] m_bankBytes;
        /// <summary>
        /// Selects which rows CompressFile compresses; banks marked false get a compressed size of
        /// 0.
        /// </summary>
        protected bool[] m_bankUsed;

        /// <summary>
        /// Rows are 32K long, one per 128K bank, and hold the block streams written by
        /// CompressBank.
        /// </summary>
        protected byte[,] m_compressedBankBytes;
        protected uint[] m_compressedBankSize;

        protected PROM.Location m_currentLocation;
        protected PROM.Location m_colourJumpLocation;
        protected PROM.Location m_characterLocation;
        protected PROM.Location m_characterJumpLocation;

        protected uint m_menuTextAddress;

        byte[] m_colourData;
        byte[] m_characterData;
        string m_colourFilename;
        string m_charsFilename;

        uint m_discreteCopyrightLength;

        private uint m_maxPublisherLength;
        private uint m_maxReferenceLength;

        public const byte DATA_TERMINATOR = 0x80;
        /// <summary>
        /// Also counted once for each terminated text field in DetermineMenuEntryLength.
        /// </summary>
        public const byte DATA_TERMINATOR_LEN = 1;
        public const byte DATA_FILL_INDICATOR = 8;
        public const uint S128_NUMBER_OF_BANKS = 8;
        public const uint BLOCK_HEADER_LEN = 5;
        public const uint SMALLEST_BLOCK_SIZE = 6;

        /// <summary>
        /// Byte counts used for the space report; Size adds only dead, menu, paging and program
        /// space, so the IF1 dead space and available space are reported separately.
        /// </summary>
        protected uint m_deadSpace;
        protected uint m_if1DeadSpace;
        protected uint m_availableSpace;
        protected uint m_pagingSpace;
        protected uint m_programSpace;
        protected uint m_menuSpace;

        protected DirectRunProgram m_directRunProgram;

        /// <summary>
        /// Shown in the menu only when this holds exactly "Yes"; DisplayInMenu uses a
        /// case-sensitive comparison.
        /// </summary>
        protected string m_visibleInMenu;
        protected string m_emulatorRequired;
        protected bool m_visibleInMenuEnabled;

        protected bool m_identified;
        protected bool m_insertMenu;
        protected bool m_pause;
        /// <summary>
        /// Defaults to true; the snapshot return-code writer does nothing when it is false.
        /// </summary>
        protected bool m_insertReturnCode;

        public enum Status { STATUS_OK, STATUS_COULD_NOT_OPEN_FILE, STATUS_COULD_NOT_READ_FILE, STATUS_INVALID_FILE, 
                             STATUS_UNSUPPORTED_FILE, STATUS_FILE_TOO_LARGE, STATUS_FILE_NOT_FOUND }
        public abstract Status Load(bool menuUsed, ref string reason);

        public FileProgram(string filePath, uint menuTableEntryLength)
        {
            m_filePath = filePath;
            // Upper-cased so that file names compare and display the same way whatever case is on
            // disk; FileNameText keeps at most the first 32 characters.
            m_fileName = Path.GetFileName(filePath).ToUpper();
            m_fileNameText = m_fileName.Substring(0, Math.Min(m_fileName.Length, 32));
       
            m_fileExt = Path.GetExtension(filePath).ToUpper();

            // The title defaults to the file name without its extension, title-cased and cut to
            // MAX_TITLE_LENGTH, e.g. "MANIC MINER.Z80" becomes "Manic Miner".
            m_title = ToTitleCase(Path.GetFileNameWithoutExtension(m_filePath));
            m_title = m_title.Substring(0, Math.Min(m_title.Length, (int)MAX_TITLE_LENGTH));
            m_fileType = FileType.TYPE_NONE;
            m_publisher = "";
            m_reference = "";
            m_year = "";

            m_Spectrum128PagingLocked = true;
            m_cartridgePagingLocked   = false;

            m_autoRunLineNumber = "";
            m_RAMSize = "16K";

            m_fileBytes = null;
            m_fileSize = 0;

            m_compressedBankBytes = null;
            m_compressedBankSize = null;

            m_menuTextAddress = 0;

            m_deadSpace = 0;
            m_if1DeadSpace = 0;
            m_availableSpace = 0;
            m_pagingSpace = 0;
            m_programSpace = 0;

            m_directRunProgram = DirectRunProgram.DIRECT_NO;
            m_visibleInMenu = "Yes";
            m_emulatorRequired = "";
            m_visibleInMenuEnabled = false;

            m_identified = false;
            m_insertMenu = false;
            m_pause = false;
            m_insertReturnCode = true;

            // Must be set before DetermineMenuEntryLength runs; since m_insertMenu is still false
            // here, that call only sets m_menuSpace to 0.
            m_menuTableEntryLength = menuTableEntryLength;

            m_discreteCopyrightLength = 1;

            m_colourData = null;
            m_characterData = null;
            m_colourFilename = "";
            m_charsFilename = "";

            m_maxPublisherLength = MAX_PUBLISHER_LENGTH;
            m_maxReferenceLength = MAX_REFERENCE_LENGTH;

            m_RAMSizes = new Dictionary<string, uint>();
            m_lineNumbers = new Dictionary<string, uint>();
            // The location objects are created once and never replaced, because the Location
            // setters copy bank and address into them.
            m_currentLocation = new PROM.Location();
            m_currentLocation.bank = 0;
            m_currentLocation.address = 0;

            m_colourJumpLocation = new PROM.Location();
            m_colourJumpLocation.bank = 0;
            m_colourJumpLocation.address = 0;

            m_characterJumpLocation = new PROM.Location();
            m_characterJumpLocation.bank = 0;
            m_characterJumpLocation.address = 0;

            m_characterLocation = new PROM.Location();
            m_characterLocation.bank = 0;
            m_characterLocation.address = 0;

            DetermineMenuEntryLength();
        }

        public string ColourFilePath
        {
            get
            {
                return m_colourFilename;
            }
            set
            {
                m_colourFilename = value;
            }
        }

        public byte[] ColourData
        {
            get
            {
                return m_colourData;
            }
            set
            {
                m_colourData = value;
            }
        }

        public string CharactersFilePath
        {
            get
            {
                return m_charsFilename;
            }
            set
            {
                m_charsFilename = value;
            }
        }

        public byte[] CharactersData
        {
            get
            {
                return m_characterData;
            }
            set
            {
                m_characterData = value;
            }
        }

        public bool InsertReturnCode
        {
            set
            {
                m_insertReturnCode = value;
            }
        }

        public bool InsertMenu
        {
            set
            {
                m_insertMenu = value;
                // Turning the menu on recomputes the entry length from the current title,
                // publisher, year, RAM size and reference; turning it off sets menu space to 0.
                DetermineMenuEntryLength();
            }
        }

        public void SelectDiscreteCopyrightCharacters()
        {
            // Takes effect at the next recompute (for example on reading MenuSpace), and only when
            // a year is set.
            m_discreteCopyrightLength = 3;
        }

        /// <summary>
        /// m_menuSpace is not zeroed here but recomputed, so it stays non-zero while the menu is
        /// inserted.
        /// </summary>
        public void ClearSpaceCounts()
        {
            m_deadSpace = 0;
            m_if1DeadSpace = 0;
            m_availableSpace = 0;
            m_pagingSpace = 0;
            m_programSpace = 0;

            DetermineMenuEntryLength();
        }

        public DirectRunProgram DirectRun
        {
            get
            {
                return m_directRunProgram;
            }
        }

        public uint MenuTextAddress
        {
            get
            {
                return m_menuTextAddress;
            }
            set
            {
                m_menuTextAddress = value;
            }
        }

        private string ToTitleCase(string title)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            TextInfo ti = ci.TextInfo;
            // Lower-cases first because TextInfo.ToTitleCase leaves words that are entirely upper
            // case unchanged; the current thread's culture decides the casing rules.
            return ti.ToTitleCase(title.ToLower());
        }

        public string FilePath
        {
            get
            {
                return m_filePath;
            }
            // Only the upper-cased file name is refreshed; FileNameText, the extension and the
            // title keep the values taken at construction.
            set
            {
                m_filePath = value;
                m_fileName = Path.GetFileName(m_filePath).ToUpper();
            }
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public string FileNameText
        {
            get
            {
                return m_fileNameText;
            }
        }

        public bool IsValid
        {
            get
            {
                // A file counts as valid as soon as any type other than TYPE_NONE has been set.
                return !(m_fileType == FileType.TYPE_NONE);
            }
        }

        public FileType Type
        {
            get
            {
                return m_fileType;
            }
            set
            {
                m_fileType = value;
            }
        }

        /// <summary>
        /// Returns a new 16K copy of one row, so the caller may change it without changing the
        /// banks; bank must lie within the rows of m_bankBytes.
        /// </summary>
        public byte[] GetBankBytes(int bank)
        {
            byte[] bankBytes = new byte[SIZE_16K];

            for (int i = 0; i < SIZE_16K; i++)
            {
                bankBytes[i] = m_bankBytes[bank, i];
            }
            return bankBytes;
        }

        public void ClearBankBytes(int bank)
        {
            for (int i = 0; i < SIZE_16K; i++)
            {
                m_bankBytes[bank, i] = 0;
            }
        }

        /// <summary>
        /// Reads m_fileBytes, so it is usable only after LoadFile has read the file.
        /// </summary>
        public uint FileDataLength
        {
            get
            {
                return (uint)m_fileBytes.Length;
            }
        }

        public void FileData(out byte[] fileBytes)
        {
            // Returns the internal array itself, not a copy, so any change the caller makes is
            // seen here.
            fileBytes = m_fileBytes;
        }

        public void CompressedData(out byte[,] compressedBankBytes, out uint[] compressedBankSize)
        {
            // Both are null until CompressFile has run.
            compressedBankBytes = m_compressedBankBytes;
            compressedBankSize = m_compressedBankSize;
        }

        /// <summary>
        /// Same copy as GetBankBytes; CompressBank uses it so it can clear the menu bytes in its
        /// copy without touching m_bankBytes.
        /// </summary>
        protected byte[] UncompressedData(int bank)
        {
            byte[] uncompressedBytes = new byte[SIZE_16K];

            for (int i = 0; i < SIZE_16K; i++)
            {
                uncompressedBytes[i] = m_bankBytes[bank, i];
            }

            return uncompressedBytes;
        }

        public string TypeDescription
        {
            get
            {
                return m_fileTypeDescription[(uint)m_fileType];
            }
        }

        public string AutoRunLineNumber
        {
            get
            {
                return m_autoRunLineNumber;
            }
            set
            {
                m_autoRunLineNumber = value;
            }
        }

        public bool AutoRunEnabled
        {
            get
            {
                bool autoRuns = false;
                // Only a ZX81 file is asked whether it starts itself; a ZX80 file always gets the
                // auto-run option and a self-starting ZX81 file never does, in both cases only
                // while it is shown in the menu.
                if (FileType.TYPE_ZX81 == m_fileType)
                {
                    ((FileZX81)this).AutoRuns(out autoRuns);
                }
                return ((FileType.TYPE_ZX80 == m_fileType || (FileType.TYPE_ZX81 == m_fileType && !autoRuns)) && DisplayInMenu);
            }
        }

        public string VisibleInMenu
        {
            get
            {
                return m_visibleInMenu;
            }
            set
            {
                m_visibleInMenu = value;
            }
        }

        public bool DisplayInMenu
        {
            get
            {
                return (m_visibleInMenu == "Yes") ? true : false;
            }
        }

        public bool VisibleInMenuEnabled
        {
            get
            {
                return m_visibleInMenuEnabled;
            }
            set
            {
                // Disabling the option resets visibility to "Yes", so a file cannot stay hidden
                // while the control is turned off.
                m_visibleInMenuEnabled = value;
                if (!m_visibleInMenuEnabled)
                {
                    m_visibleInMenu = "Yes";
                }
            }
        }

        public string EmulatorRequired
        {
            get
            {
                return m_emulatorRequired;
            }
            set
            {
                m_emulatorRequired = value;
            }
        }

        public bool EmulatorRequiredEnabled
        {
            get
            {
                return ((FileType.TYPE_ZX80 == m_fileType || FileType.TYPE_ZX81 == m_fileType) && DisplayInMenu);
            }
        }

        public virtual string RAMSize
        {
            get
            {
                return m_RAMSize;
            }
            set
            {
                m_RAMSize = value;
                // The RAM-size text is part of the menu entry, so its length feeds the menu space.
                DetermineMenuEntryLength();
            }
        }

        public uint RAMSizeValue
        {
            get
            {
                // Falls back to 16K when the text is not a key, for example while m_RAMSizes is
                // still empty after LoadFile.
                if (m_RAMSizes.ContainsKey(m_RAMSize))
                {
                    return m_RAMSizes[m_RAMSize];
                }
                else
                {
                    return FileProgram.SIZE_16K;
                }
            }
        }

        public bool RAMSizeEnabled
        {
            get
            {
                return ((FileType.TYPE_ROM == m_fileType || FileType.TYPE_ZX80 == m_fileType || FileType.TYPE_ZX81 == m_fileType) && DisplayInMenu);
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                // An empty title or one longer than 32 characters is ignored silently and the old
                // title is kept.
                if (value.Length > 0 && value.Length <= MAX_TITLE_LENGTH)
                {
                    m_title = value;
                    DetermineMenuEntryLength();
                }
            }
        }

        public bool TitleEnabled
        {
            get
            {
                return ((int)m_fileType != 0 && DisplayInMenu);
            }
        }

        public uint MaxPublisherLength
        {
            get
            {
                return m_maxPublisherLength;
            }
            set
            {
                m_maxPublisherLength = value;
            }
        }

        public string Publisher
        {
            get
            {
                return m_publisher;
            }
            set
            {
                // The first test always holds, so an empty publisher is accepted; anything longer
                // than m_maxPublisherLength is ignored.
                if (value.Length >= 0 && value.Length <= m_maxPublisherLength)
                {
                    m_publisher = value;
                    DetermineMenuEntryLength();
                }
            }
        }

        public bool PublisherEnabled
        {
            get
            {
                return ((int)m_fileType != 0 && DisplayInMenu);
            }
        }

        public uint MaxReferenceLength
        {
            get
            {
                return m_maxReferenceLength;
            }
            set
            {
                m_maxReferenceLength = value;
            }
        }

        public string Reference
        {
            get
            {
                return m_reference;
            }
            set
            {
                uint maxRef = m_maxReferenceLength;
                // Snapshot types allow one character less, e.g. with the default maximum of 10 a
                // snapshot reference may have at most 9 characters.
                if ((Type == FileType.TYPE_SNAPSHOT_Z80) || (Type == FileType.TYPE_SNAPSHOT_SNA) || (Type == FileType.TYPE_SNAPSHOT_SZX))
                {
                    maxRef -= 1;
                }

                if (value.Length >= 0 && value.Length <= maxRef)
                {
                    m_reference = value;
                    DetermineMenuEntryLength();
                }
            }
        }

        public bool ReferenceEnabled
        {
            get
            {
                return ((int)m_fileType != 0 && DisplayInMenu);
            }
        }

        public string Year
        {
            get
            {
                return m_year;
            }
            set
            {
                // blank year is allowed, or four characters are required
                if ((value.Length == 0) || (value.Length == YEAR_LENGTH))
                {
                    m_year = value;
                    DetermineMenuEntryLength();
                }
            }
        }

        public bool YearEnabled
        {
            get
            {
                return ((int)m_fileType != 0 && DisplayInMenu);
            }
        }

        public bool Pause
        {
            get
            {
                return m_pause;
            }
            set
            {
                m_pause = value;
            }
        }

        public bool PauseEnabled
        {
            get
            {
                // Pause applies only to the three snapshot formats.
                return (FileType.TYPE_SNAPSHOT_Z80 == m_fileType || FileType.TYPE_SNAPSHOT_SNA == m_fileType || FileType.TYPE_SNAPSHOT_SZX == Type);
            }
        }

        public bool Spectrum128PagingLocked
        {
            get
            {
                return m_Spectrum128PagingLocked;
            }
            set
            {
                m_Spectrum128PagingLocked = value;
            }
        }

        public bool CartridgePagingLocked
        {
            get
            {
                return m_cartridgePagingLocked;
            }
            set
            {
                m_cartridgePagingLocked = value;
            }
        }

        public bool PagingEnabled
        {
            get
            {
                // Paging options apply to any typed file except ZX80 and ZX81 programs, and only
                // while it is shown in the menu.
                bool enabled = ((int)m_fileType != 0 && 
                                    FileType.TYPE_ZX80 != m_fileType && 
                                    FileType.TYPE_ZX81 != m_fileType &&
                                    DisplayInMenu);

                // A ROM image whose IsEmulator is true also gets no paging option.
                if(FileType.TYPE_ROM == m_fileType && ((FileROMImage)this).IsEmulator)
                {
                    enabled = false;
                }
                return enabled;
            }
        }

        public PROM.Location Location
        {
            get
            {
                return m_currentLocation;
            }

            // Copies bank and address field by field instead of storing value, so the held
            // location is updated in place.
            set
            {
                m_currentLocation.bank = value.bank;
                m_currentLocation.address = value.address;
            }
        }

        public PROM.Location CharacterLocation
        {
            get
            {
                return m_characterLocation;
            }

            set
            {
                m_characterLocation.bank = value.bank;
                m_characterLocation.address = value.address;
            }
        }

        public PROM.Location ColourJumpLocation
        {
            get
            {
                return m_colourJumpLocation;
            }

            set
            {
                m_colourJumpLocation.bank = value.bank;
                m_colourJumpLocation.address = value.address;
            }
        }

        public PROM.Location CharactersJumpLocation
        {
            get
            {
                return m_characterJumpLocation;
            }

            set
            {
                m_characterJumpLocation.bank = value.bank;
                m_characterJumpLocation.address = value.address;
            }
        }

        public int FileSize
        {
            get
            {
                // Asks the file system on each call, so the value follows the file on disk rather
                // than the m_fileSize captured at load; a missing file makes FileInfo.Length
                // throw.
                return (int)(new FileInfo(m_filePath).Length);
            }
        }

        public virtual Status Load(bool menuUsed)
        {
            string reason = "";
            // Overload for callers that do not need the reason text; it is discarded.
            return Load(menuUsed, ref reason);
        }

        protected Status LoadFile()
        {
            try
            {
                // Any exception while reading or measuring the file becomes
                // STATUS_COULD_NOT_READ_FILE, and m_fileBytes may already hold the new bytes when
                // that happens.
                m_fileBytes = File.ReadAllBytes(m_filePath);
                m_fileSize = (int)(new FileInfo(m_filePath).Length);
                // A file loaded again offers its RAM sizes afresh.
                m_RAMSizes.Clear();
            }
            catch
            {
                return Status.STATUS_COULD_NOT_READ_FILE;
            }
            return Status.STATUS_OK;
        }

        public string ErrorMessage(Status status, string reason = "")
        {
            string message;
            switch (status)
            {
                case Status.STATUS_OK:
                    message = "Success";
                    break;
                case Status.STATUS_COULD_NOT_OPEN_FILE:
                    message = ("Could not open file: " + Path.GetFileName(m_filePath));
                    break;
                case Status.STATUS_FILE_NOT_FOUND:
                    message = ("File not found: " + Path.GetFileName(m_filePath));
                    break;
                case Status.STATUS_INVALID_FILE:
                    message = ("Invalid file: " + Path.GetFileName(m_filePath));
                    break;
                case Status.STATUS_COULD_NOT_READ_FILE:
                    message = ("Could not read file: " + Path.GetFileName(m_filePath));
                    break;
                case Status.STATUS_UNSUPPORTED_FILE:
                    message = ("Unsupported file: " + Path.GetFileName(m_filePath));
                    break;
                case Status.STATUS_FILE_TOO_LARGE:
                    message = ("File too large: " + Path.GetFileName(m_filePath));
                    break;
                default:
                    message = "Unknown Error";
                    break;
            }

            // A non-empty reason goes below the main message after a blank line, e.g. "Invalid
            // file: GAME.Z80" followed by the reason.
            if (reason != "")
            {
                message = (message + "\n\n" + reason);
            }
            return message;
        }

        /// <summary>
        /// Builds a new list so that callers may change it without altering the dictionary.
        /// </summary>
        public List<string> GetRAMSizes()
        {
            List<string> theKeys = new List<string>();
            foreach (string key in m_RAMSizes.Keys)
            {
                theKeys.Add(key);
            }
            return theKeys;
        }


        public List<string> GetLineNumbers()
        {
            List<string> theKeys = new List<string>();
            foreach (string key in m_lineNumbers.Keys)
            {
                theKeys.Add(key);
            }
            return theKeys;
        }

        protected void CompressFile(bool menuUsed)
        {
            // Reallocated on each call, so earlier compressed data is dropped; each 32K row must
            // be able to hold one bank's full stream including the terminator.
            m_compressedBankBytes = new byte[S128_NUMBER_OF_BANKS, FileProgram.SIZE_32K];
            m_compressedBankSize = new uint[S128_NUMBER_OF_BANKS];

            for (byte bank = 0; bank < S128_NUMBER_OF_BANKS; bank++)
            {
                if (m_bankUsed[bank])
                {
                    uint bytesToTransfer;

                    // Each bank is compressed against the Spectrum address it is paged at,
                    // matching FetchByte: bank 5 at 0x4000 (16K), bank 2 at 0x8000 (32K), and
                    // every other bank at 0xC000 (48K).
                    if (bank == 5)
                    {
                        bytesToTransfer = SIZE_16K;
                    }
                    else if (bank == 2)
                    {
                        bytesToTransfer = SIZE_32K;
                    }
                    else
                    {
                        bytesToTransfer = SIZE_48K;
                    }

                    CompressBank(menuUsed, bytesToTransfer, bank, ref m_compressedBankBytes, ref m_compressedBankSize);
                }
                else
                {
                    m_compressedBankSize[bank] = 0;
                }
            }
        }

        /// <summary>
        /// Compresses one 16K RAM bank into the stream the image builder stores. The stream is a
        /// run of blocks, each a BLOCK_HEADER_LEN header (type, Spectrum address, length, both
        /// little-endian) followed by the bytes to copy; a type with DATA_FILL_INDICATOR set
        /// marks a fill block, whose single byte is repeated length times, so the smallest block
        /// is SMALLEST_BLOCK_SIZE bytes. The first block's type carries the bank number. Zero
        /// bytes are not stored, because the loader clears RAM first, and DATA_TERMINATOR ends
        /// the stream. bytesToTransfer is the address the bank is paged at (16K, 32K or 48K).
        /// When the menu is used it keeps its variables in the first MENU_RAM_* bytes at
        /// MENU_RAM_ADDRESS while it loads, so those bytes go in a last block of their own.
        /// </summary>
        private void CompressBank(bool menuUsed, uint bytesToTransfer, byte bank, ref byte[,] compressedBankBytes, ref uint[] compressedBankSize)
        {
            byte[] bankBytes = UncompressedData(bank);
            uint menuRamLength = 0;
            // Only the bank at 16384, that is bank 5, holds the menu's variables, and only when
            // the menu is used; otherwise menuRamLength stays 0 and the copy and clear below do
            // nothing.
            if (menuUsed && bytesToTransfer == MENU_RAM_ADDRESS)
            {
                bool zx8x = (m_fileType == FileType.TYPE_ZX80 || m_fileType == FileType.TYPE_ZX81);
                menuRamLength = zx8x ? MENU_RAM_LENGTH_ZX81 : MENU_RAM_LENGTH_SPECTRUM;
            }

            byte[] menuRamBytes = new byte[menuRamLength];
            Array.Copy(bankBytes, menuRamBytes, menuRamLength);
            // Zeroing these bytes in the copy leaves them out of the main stream, so the
            // compressor cannot emit them before the separate block added below.
            Array.Clear(bankBytes, 0, (int)menuRamLength);

            // The stream comes back without the terminator, so more blocks can be appended before
            // DATA_TERMINATOR.
            List<byte> stream = ZXC1.ZX80Image.CompressProgram((int)bytesToTransfer, bank, bankBytes);
            if (menuRamLength > 0)
            {
                // A copy block: type 0, then the address 16384 as 0x00, 0x40, then the length as
                // low byte and a zero high byte, which holds since both lengths are below 256;
                // e.g. a Spectrum program gives 0, 0x00, 0x40, 0x0D, 0 followed by 13 bytes.
                stream.Add(0);
                stream.Add((byte)(MENU_RAM_ADDRESS & 0xFF));
                stream.Add((byte)(MENU_RAM_ADDRESS >> 8));
                stream.Add((byte)menuRamLength);
                stream.Add(0);
                stream.AddRange(menuRamBytes);
            }
            stream.Add(DATA_TERMINATOR);

            // The stream is copied into this bank's row, and its byte count becomes the size that
            // consumers read.
            for (int i = 0; i < stream.Count; i++)
            {
                compressedBankBytes[bank, i] = stream[i];
            }
            compressedBankSize[bank] = (uint)stream.Count;
        }

        protected byte FetchByte(int address, int upperBank)
        {
            // Addresses 0x4000 to 0x7FFF map to bank 5; address must be at least 0x4000 or the
            // offset is negative.
            if (address < 0x8000)
            {
                return m_bankBytes[5, address - 0x4000];
            }
            // Addresses 0x8000 to 0xBFFF map to bank 2, e.g. 0x9000 reads bank 2 at offset 0x1000.
            if (address < 0xC000)
            {
                return m_bankBytes[2, address - 0x8000];
            }
            // Addresses 0xC000 and up map to the caller's upper bank, e.g. 0xC123 with upper bank
            // 7 reads bank 7 at offset 0x123.
            return m_bankBytes[upperBank, address - 0xC000];
        }

        /// <summary>
        /// Uses the same address-to-bank mapping as FetchByte; the snapshot return-code writer
        /// places its bytes through this.
        /// </summary>
        protected void StoreByte(int address, int upperBank, byte val)
        {
            if (address < 0x8000)
            {
                m_bankBytes[5, address - 0x4000] = val;
                return;
            }
            if (address < 0xC000)
            {
                m_bankBytes[2, address - 0x8000] = val;
                return;
            }
            m_bankBytes[upperBank, address - 0xC000] = val;
        }

        public uint IF1DeadSpace
        {
            get
            {
                return m_if1DeadSpace;
            }
            set
            {
                m_if1DeadSpace = value;
            }
        }

        public uint AvailableSpace
        {
            get
            {
                return m_availableSpace;
            }
            set
            {
                m_availableSpace = value;
            }
        }

        public uint DeadSpace
        {
            get
            {
                return m_deadSpace;
            }
            set
            {
                m_deadSpace = value;
            }
        }

        public double DeadSpaceKB
        {
            get
            {
                return m_deadSpace / 1024.0;
            }
        }

        public uint MenuSpace
        {
            get
            {
                // Recomputes before returning, unlike MenuSpaceKB and Size, which read the last
                // value computed.
                DetermineMenuEntryLength();
                return m_menuSpace;
            }
        }

        public double MenuSpaceKB
        {
            get
            {
                return m_menuSpace / 1024.0;
            }
        }

        public uint PagingSpace
        {
            get
            {
                return m_pagingSpace;
            }
            set
            {
                m_pagingSpace = value;
            }
        }

        public double PagingSpaceKB
        {
            get
            {
                return m_pagingSpace / 1024.0;
            }
        }

        public uint ProgramSpace
        {
            get
            {
                return m_programSpace;
            }
            set
            {
                m_programSpace = value;
            }
        }

        public double ProgramSpaceKB
        {
            get
            {
                return m_programSpace / 1024.0;
            }
        }

        public uint Size
        {
            get
            {
                // m_menuSpace is whatever the last DetermineMenuEntryLength call left, so read
                // MenuSpace first if menu text may have changed.
                return m_deadSpace + m_menuSpace + m_pagingSpace + m_programSpace;
            }
        }

        public double SizeKB
        {
            get
            {
                return Size / 1024.0;
            }
        }

        protected void DetermineMenuEntryLength()
        {
            uint menuEntryLen = 0;

            // Without an inserted menu the file takes no menu space, however much text it has.
            if (m_insertMenu == false)
            {
                m_menuSpace = 0;
                return;
            }

            uint publisherLength = (uint)m_publisher.Length;
            uint referenceLength = (uint)m_reference.Length;

            // Title and publisher share one terminator, e.g. an 11-character title with no
            // publisher gives overhead + 11 + 0 + 1.
            menuEntryLen = m_menuTableEntryLength + (uint)m_title.Length + publisherLength + DATA_TERMINATOR_LEN;

            // if publisher is blank, it automatically defaults to (C)
            if (publisherLength == 0)
            {
                menuEntryLen++;
            }

            if (Year.Length > 0)
            {
                menuEntryLen += m_discreteCopyrightLength + ((uint)Year.Length) + DATA_TERMINATOR_LEN;
                if (FileType.TYPE_DISABLE != m_fileType && FileType.TYPE_PROGRAMMER != m_fileType)
                {
                    menuEntryLen += 1;
                }
            }

            // The RAM-size text is always counted, and 4 more bytes unless the type is
            // TYPE_DISABLE or TYPE_PROGRAMMER.
            menuEntryLen += ((uint)m_RAMSize.Length);
            if (FileType.TYPE_DISABLE != m_fileType && FileType.TYPE_PROGRAMMER != m_fileType)
            {
                menuEntryLen += 4;
            }

            // A reference adds two bytes around its text; an empty reference adds nothing.
            if (referenceLength > 0)
            {
                menuEntryLen += 2 + referenceLength;
            }

            // Example with an overhead of 5, an 11-character title, no publisher, year "1983", RAM
            // size "16K", no reference and a snapshot type: 5+11+0+1 = 17, +1 = 18, +1+4+1+1 = 25,
            // +3+4 = 32 bytes.
            m_menuSpace = menuEntryLen;
        }

        protected uint GetRAMSize()
        {
            uint ramLen = 0;

            // Only these four texts are recognised; any other text, e.g. "48K", gives 0, unlike
            // RAMSizeValue, which falls back to 16K.
            switch (m_RAMSize)
            {
                case "1K":
                    ramLen = SIZE_1K;
                    break;

                case "4K":
                    ramLen = SIZE_4K;
                    break;

                case "16K":
                    ramLen = SIZE_16K;
                    break;

                case "32K":
                    ramLen = SIZE_32K;
                    break;

                default:
                    break;
            }
            return ramLen;
        }
    }
}
