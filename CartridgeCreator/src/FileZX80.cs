using System;
using System.Collections.Generic;

namespace CartridgeCreator
{
    // --------------------------------------------------------------------
    // Class: FileZX80
    // --------------------------------------------------------------------
    // This class provides access to a ZX80 program file.
    // --------------------------------------------------------------------
    internal class FileZX80 : FileProgram
    {
        // constants not dependent upon associated ROM
        private const int SYSVARS_ADDR = 0x4000;                    // SYSVARS start in the ZX80
        private const int SYSVAR_ELINE = 0x400a;                    // base address for ELINE sysvar
        private const int BASIC_PROG_ADDR = 0x4028;                 // BASIC program start in the ZX80
        private const int SYSVARS_SIZE = 40;                        // size of SYSVARS in bytes
        private const int STACK_SIZE_AUTO_RUN = 6;                  // amount of stack when AUTO_RUN
        private const int NEWLINE = 0x76;                           // end of line character
        private const int TERMINATOR = 40;                          // line numbers start below this value

        // private data members
        private uint m_ramTop;                                      // top address of RAM available to the ZX80
        /// <summary>
        /// Left at its default until assigned through EmulatorReference.
        /// </summary>
        private PROM.Location m_emulatorReferenceLocation;          // all Emulators map the reference to one of these locations
        private FileROMImage m_emulator;                            // location of associated emulator ROM image
        // end of private data members


        //  FUNCTION: FileZX80(string, uint)
        // --------------------------------------------------------------------
        //  PURPOSE: Constructor of this class.
        // --------------------------------------------------------------------
        //  INPUT: filePath: the path to the file.
        //  menuTableEntryLength: the length of the current menu template's
        //                        entries; put here to use menu name length
        //                        in product file name in a consistent manner.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        public FileZX80(string filePath, uint menuTableEntryLength)
            : base(filePath, menuTableEntryLength)
        {
            // data member initialisation
            Type = FileProgram.FileType.TYPE_ZX80;
            m_ramTop = SIZE_32K;
            m_emulatorReferenceLocation = default(PROM.Location);
            m_emulator = null;
        }
        // --------------------------------------------------------------------
        //  End: FileZX80(string, uint)
        // --------------------------------------------------------------------

        // public property accessors
        public uint RAMTop
        {
            // read only
            get { return m_ramTop; }
        }

        public FileROMImage Emulator
        {
            // read-write access
            set { m_emulator = value; }
            get { return m_emulator; }
        }

        public PROM.Location EmulatorReference
        {
            // read-write access
            set { m_emulatorReferenceLocation = value; }
            get { return m_emulatorReferenceLocation; }
        }
        // end of public property accessors


        //  FUNCTION: Load(bool, ref string)
        // --------------------------------------------------------------------
        //  PURPOSE: Sets-up for the specific processing that is required when the
        //           file to be processed is of this type.
        // --------------------------------------------------------------------
        //  INPUT: menuUsed: a menu option is to be used.
        // --------------------------------------------------------------------
        //  OUTPUT: reason: a textual reason for failure.
        // --------------------------------------------------------------------
        //  RETURNS: Status: STATUS_OK on success, an error code otherwise.
        // --------------------------------------------------------------------
        public override FileProgram.Status Load(bool menuUsed, ref string reason)
        {
            // file must exist
            try
            {
                // Files over 16K are rejected before loading. A failure to read the size is
                // reported as a missing file.
                if (FileSize > SIZE_16K)
                {
                    return FileProgram.Status.STATUS_FILE_TOO_LARGE;
                }
            }
            catch
            {
                return FileProgram.Status.STATUS_FILE_NOT_FOUND;
            }

            // then try to load it
            Status status = LoadFile();
            if (status != FileProgram.Status.STATUS_OK)
            {
                return status;
            }

            // file must be a valid ZX80 program
            status = ValidateProgram();
            if (status != FileProgram.Status.STATUS_OK)
            {
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            // get the line numbers for use on a menu
            status = FetchLineNumberList();
            if (status != FileProgram.Status.STATUS_OK)
            {
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            // parse the file so we know its layout
            ProcessFile();

            // fake out the Spectrum 128K mode so the UI updates properly
            m_specMode = FileProgram.SpecMode.SPEC_128K;

            // offer the RAM sizes that the program fits into
            if (m_fileSize + STACK_SIZE_AUTO_RUN <= SIZE_1K)
            {
                m_RAMSizes.Add("1K", SIZE_1K);
            }
            if (m_fileSize + STACK_SIZE_AUTO_RUN <= SIZE_4K)
            {
                m_RAMSizes.Add("4K", SIZE_4K);
            }
            m_RAMSizes.Add("16K", SIZE_16K);

            m_RAMSize = "16K";

            // fake out some Spectrum features
            m_Spectrum128PagingLocked = true;
            m_cartridgePagingLocked = false;

            // generate the file contents; layout of the file may depend upon
            // any attached menu
            GenerateFile(menuUsed);

            return FileProgram.Status.STATUS_OK;
        }
        // --------------------------------------------------------------------
        //  End: Load(bool, ref string)
        // --------------------------------------------------------------------

        //  FUNCTION: GenerateFile(bool)
        // --------------------------------------------------------------------
        //  PURPOSE: Writes out the contents of the file.
        // --------------------------------------------------------------------
        //  INPUT: menuUsed: a menu option is to be used.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        public void GenerateFile(bool menuUsed)
        {
            // spectrum-specific output
            CompressFile(menuUsed);
        }
        // --------------------------------------------------------------------
        //  End: GenerateFile(bool)
        // --------------------------------------------------------------------


        //  FUNCTION: ProcessFile()
        // --------------------------------------------------------------------
        //  PURPOSE: Determines the file contents.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        private void ProcessFile()
        {
            // Only the value set last, 2, is left in use.
            byte pageNumber;

            // copy the file contents into the banks
            m_bankBytes = new byte[S128_NUMBER_OF_BANKS, SIZE_16K];
            m_bankUsed = new bool[S128_NUMBER_OF_BANKS];

            // initial block
            uint fileBytesRead = (uint)Math.Min(m_fileSize, SIZE_16K);
            for (uint bp = 0; bp < fileBytesRead; bp++)
            {
                m_bankBytes[5, bp] = m_fileBytes[bp];
            }
            pageNumber = 5;
            m_bankUsed[pageNumber] = true;

            // remainder of image
            fileBytesRead = (uint)m_fileSize - fileBytesRead;
            for (uint bp = 0; bp < fileBytesRead; bp++)
            {
                m_bankBytes[2, bp] = m_fileBytes[SIZE_16K + bp];
            }
            pageNumber = 2;
            m_bankUsed[pageNumber] = (fileBytesRead != 0);
        }
        // --------------------------------------------------------------------
        //  End: ProcessFile()
        // --------------------------------------------------------------------

        //  FUNCTION: ValidateProgram()
        // --------------------------------------------------------------------
        //  PURPOSE: Checks the program size.
        // --------------------------------------------------------------------
        //  RETURNS: Status: STATUS_OK if the program is valid, an error code
        //                   otherwise.
        // --------------------------------------------------------------------
        private FileProgram.Status ValidateProgram()
        {
            // check program length is aligned with other variables etc.
            if (m_fileSize < SYSVARS_SIZE)
            {
                return FileProgram.Status.STATUS_INVALID_FILE;
            }
            int programLength = GetProgramLength();
            if (programLength < SYSVARS_SIZE || m_fileSize < programLength)
            {
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            // trim the file to its actual size
            if (m_fileSize > programLength)
            {
                m_fileSize = programLength;
            }

            // all good
            return FileProgram.Status.STATUS_OK;
        }


        //  FUNCTION: AutoRuns
        // --------------------------------------------------------------------
        //  PURPOSE: Utility function to determine if this file automatically
        //           runs (instead of being brought up on screen).
        // --------------------------------------------------------------------
        //  RETURNS: bool: true if it will auto-run, false otherwise.
        // --------------------------------------------------------------------
        public bool AutoRuns()
        {
            // True only when a numeric line was selected; "None" and "Auto" are the two
            // non-numeric menu entries.
            return ((m_autoRunLineNumber != "None") && (m_autoRunLineNumber != "Auto"));
        }
        // --------------------------------------------------------------------
        //  End: AutoRuns
        // --------------------------------------------------------------------

        //  FUNCTION: GetProgramLength()
        // --------------------------------------------------------------------
        //  PURPOSE: Calculates the in-memory program length.
        // --------------------------------------------------------------------
        //  RETURNS: int: the length of the program in bytes.
        // --------------------------------------------------------------------
        private int GetProgramLength()
        {
            // the E_LINE system variable marks the end of the program
            int programEnd = m_fileBytes[10] +
                             (m_fileBytes[11] << 8);

            return programEnd - SYSVARS_ADDR;
        }
        // --------------------------------------------------------------------
        //  End: GetProgramLength()
        // --------------------------------------------------------------------


        //  FUNCTION: FetchLineNumberList()
        // --------------------------------------------------------------------
        //  PURPOSE: Parses the file finding the line numbers in it for use on a
        //           menu.
        // --------------------------------------------------------------------
        //  RETURNS: Status: STATUS_OK on success, an error code otherwise.
        // --------------------------------------------------------------------
        private FileProgram.Status FetchLineNumberList()
        {
            m_lineNumbers = new Dictionary<string, uint>();

            int programLength = GetProgramLength();

            // see if its auto run with line number determination
            bool autoRun;
            // Checks the first program line: a high line-number byte of 0x3F or less, 0x65 at
            // offset 2 and a newline at offset 3. If it matches, only "Auto" is offered.
            if (programLength >= SYSVARS_SIZE + 4)
            {
                autoRun = (m_fileBytes[SYSVARS_SIZE] <= 0x3f)
                    && (m_fileBytes[SYSVARS_SIZE + 2] == 0x65)
                    && (m_fileBytes[SYSVARS_SIZE + 3] == NEWLINE);
                if (autoRun)
                {
                    m_lineNumbers.Add("Auto", 0);
                    m_autoRunLineNumber = "Auto";
                    return FileProgram.Status.STATUS_OK;
                }
            }

            // not auto run on screen display
            m_lineNumbers.Add("None", 0);
            m_autoRunLineNumber = "None";

            // iterate over the program body
            int byteIdx = SYSVARS_SIZE;
            int lineCount = 0;
            int lineNumber = 0;
            // Line numbers are stored big-endian, and a high byte below 40 is taken as the start
            // of a line.
            while ((byteIdx < programLength) && (m_fileBytes[byteIdx] < TERMINATOR))
            {
                // get line number, if its a real number
                lineNumber = (m_fileBytes[byteIdx] << 8) + m_fileBytes[byteIdx + 1];
                // 9999 is the largest line number accepted; a bigger value ends the scan.
                if (lineNumber > 9999)
                {
                    break;
                }
                lineCount++;

                // add it to the menu list
                if (!m_lineNumbers.ContainsKey(lineNumber.ToString()))
                {
                    m_lineNumbers.Add(lineNumber.ToString(), (uint)(byteIdx + SYSVARS_ADDR));
                }

                // skip line numbers
                byteIdx += 2;

                // skip line contents
                while ((byteIdx < programLength - 1) && m_fileBytes[byteIdx] != NEWLINE)
                {
                    byteIdx++;
                }
                if (byteIdx < programLength - 1)
                {
                    byteIdx++;
                }
            }

            if (byteIdx == programLength && (byteIdx >= m_fileBytes.Length || m_fileBytes[byteIdx] < TERMINATOR))
            {
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            return FileProgram.Status.STATUS_OK;
        }
        // --------------------------------------------------------------------
        //  End: FetchLineNumberList()
        // --------------------------------------------------------------------

    }
}
