using System.Linq;

namespace CartridgeCreator.ZXC1
{
    // --------------------------------------------------------------------
    // Class: ZX81Image
    // --------------------------------------------------------------------
    // This class generates a set of 16K ROM images, one for each RAM bank
    // required for storage of the ZX81 file to be loaded. The loader, the
    // bank layout, the compression and the Status codes are ZX80Image's;
    // only the bytes put in RAM and the return to the ROM differ.
    // --------------------------------------------------------------------
    internal class ZX81Image : ZX80Image
    {
        // constants: addresses, sizes, bytes
        private const int STACK_SIZE = 4;         // ERR_SP lies this far below RAMTOP
        // end of constants

        // private data members
        private FileZX81 m_zx81File;                               // ZX81 file to be processed
        // end of private data members


        //  FUNCTION: ZX81Image(FileZX81, FileROMImage)
        // --------------------------------------------------------------------
        //  PURPOSE: Constructor of this class.
        // --------------------------------------------------------------------
        //  INPUT: zx81File: the ZX81 program that is to be converted.
        //  zx81Rom: the file object for the ROM that will be used.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        public ZX81Image(FileZX81 zx81File, FileROMImage zx81Rom)
            : base(null, zx81Rom)
        {
            // save details
            m_zx81File = zx81File;
        }
        // --------------------------------------------------------------------
        //  End: ZX81Image(FileZX81, FileROMImage)
        // --------------------------------------------------------------------

        //  FUNCTION: ProgramBytes(int)
        // --------------------------------------------------------------------
        //  PURPOSE: Gives the bytes to be loaded into RAM from 16384 on.
        // --------------------------------------------------------------------
        //  INPUT: ramTop: the top of the RAM available to the ZX81.
        // --------------------------------------------------------------------
        //  RETURNS: byte[]: the bytes of the program.
        // --------------------------------------------------------------------
        protected override byte[] ProgramBytes(int ramTop)
        {
            // A .p file starts at VERSN (16393) and ends at E_LINE; it holds the
            // display file, which the ZX80's does not. NXTLIN in it already points
            // at the line chosen to run (FileZX81.GenerateFile). The nine system
            // variables below VERSN are put in front as FileZX81 sets them:
            // ERR_NR, FLAGS, ERR_SP, RAMTOP, MODE, PPC.
            int errSP = ramTop - STACK_SIZE;
            byte[] sysvars = { 0xFF, 0x80, (byte)(errSP & 0xff), (byte)(errSP >> 8),
                               (byte)(ramTop & 0xff), (byte)(ramTop >> 8), 0x00, 0xFE, 0xFF };
            return sysvars.Concat(m_zx81File.ModifiedProgramData()).ToArray();
        }
        // --------------------------------------------------------------------
        //  End: ProgramBytes(int)
        // --------------------------------------------------------------------

        //  FUNCTION: AppendReturnToRomCode(int, int)
        // --------------------------------------------------------------------
        //  PURPOSE: Appends the code that returns to the ZX81 ROM once the
        //           program is in RAM, as a tape LOAD ends.
        // --------------------------------------------------------------------
        //  INPUT: stackAdr: the top of the RAM available to the ZX81.
        //  autoRunLineNumber: the address of the line to run; it is already
        //                      in NXTLIN, so no code is needed for it.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        protected override void AppendReturnToRomCode(int stackAdr, int autoRunLineNumber)
        {
            AppendHexBytes(0xFD, 0x21, 0x00, 0x40);     // LD IY,&4000
            AppendHexBytes(0x3E, 0x1E);                 // LD A,&1E ; character set at &1E00
            AppendHexBytes(0xED, 0x47);                 // LD I,A
            AppendHexBytes(0xED, 0x56);                 // IM 1
            AppendHexBytes(0x31);                       // LD SP,
            AppendInteger(stackAdr);
            AppendHexBytes(0x21, 0xAA, 0x3E);           // LD HL,&3EAA ; GO SUB end-marker &3E
            AppendHexBytes(0xE5);                       // PUSH HL ; SP is now ERR_SP + 2
            AppendHexBytes(0xCD, 0x07, 0x02);           // CALL &0207 ; SLOW/FAST sets the mode in CDFLAG
            // back into the ZX81 where a BASIC line has run: it runs the line at NXTLIN,
            // or stops with report 0 when NXTLIN holds the display file
            AppendHexBytes(0xC3, 0x76, 0x06);           // JP &0676
        }
        // --------------------------------------------------------------------
        //  End: AppendReturnToRomCode(int, int)
        // --------------------------------------------------------------------
    }
}
