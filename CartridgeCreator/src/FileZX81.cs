/*
 * Converts a ZX81 program file into a 128K-style memory image and compresses it for the cartridge.
 * Load reads the file and strips a .P81 name prefix. It then validates the E_LINE-derived length
 * and builds the BASIC line-number list. Next it lays out the system variables and file bytes in
 * banks 5 and 2, offers the RAM sizes that fit, and calls GenerateFile. GenerateFile patches
 * NXTLIN, ERR_SP and RAMTOP in bank 5 before compressing, so those three bytes always reflect the
 * latest autorun line and RAM size. File offsets are addresses minus SYSVAR_VERSN, while bank 5
 * offsets are addresses minus SYSVARS_ADDR.
 */
using System;
using System.Collections.Generic;
using System.Linq;

//////////////////////////////////////////////////////////////////////////////////////////

namespace CartridgeCreator
{    
  class FileZX81 : FileProgram
  {
    const int SYSVARS_ADDR = 0x4000;
    /// <summary>
    /// Covers the system variables 0x4000 to 0x4008, which the file does not contain and
    /// ProcessFile writes itself.
    /// </summary>
    const int SYSVARS_SIZE = 9;
    const int SYSVAR_ERR_NR = 0x4000;
    const int SYSVAR_FLAGS = 0x4001;
    const int SYSVAR_ERR_SP = 0x4002;
    const int SYSVAR_RAMTOP = 0x4004;
    const int SYSVAR_MODE = 0x4006;
    const int SYSVAR_PPC = 0x4007;
    const int SYSVAR_VERSN = 0x4009;
    const int SYSVAR_DFILE = 0x400C;
    const int SYSVAR_ELINE = 0x4014;
    const int SYSVAR_NXTLIN = 0x4029;
    const int BASIC_PROG_ADDR = 0x407D;
    const int STACK_SIZE = 4;
    const int END_OF_BASIC_MARKER = 0x76;
    /// <summary>
    /// 0x407D - 0x4009 = 0x74 = 116 bytes: the system variables saved in the file, before the first
    /// BASIC line.
    /// </summary>
    const int MIN_PROGRAM_LENGTH = BASIC_PROG_ADDR - SYSVAR_VERSN;
    const int NEWLINE = 0x76;

    uint                           m_ramTop;
    PROM.Location                  m_emulatorReferenceLocation;
    FileROMImage                   m_emulator;
    /// <summary>
    /// When false, files over 16K are rejected, 32K is not offered and the default RAM size is
    /// forced to 16K.
    /// </summary>
    bool                           m_zx81Emulator;
    
    public FileZX81( string filePath, uint menuTableEntryLength ) : base( filePath, menuTableEntryLength )
    {
      Type = FileType.TYPE_ZX81;
      m_ramTop = SIZE_32K;
      m_emulatorReferenceLocation = new PROM.Location( );
      m_emulator = null;
      m_zx81Emulator = true;
    }

    public uint RAMTop
    {
      get { return m_ramTop; }
    }

    public FileROMImage Emulator
    {
      set
      {
        m_emulator = value;
      }

      get
      {
        return m_emulator;
      }
    }

    public PROM.Location EmulatorReference
    {
      set
      {
        m_emulatorReferenceLocation = value;
      }

      get
      {
        return m_emulatorReferenceLocation;
      }
    }

    public override Status Load( bool menuUsed, ref string reason )
    {
      try
      {
        // If reading FileSize throws, the failure is reported as file not found.
        if ( ( FileSize > SIZE_32K ) ||
             ( ( m_zx81Emulator == false ) && ( FileSize > SIZE_16K ) ) )
        {
          return Status.STATUS_FILE_TOO_LARGE;
        }
      }
      catch
      {
        return Status.STATUS_FILE_NOT_FOUND;
      }

      Status status = LoadFile( );
      if ( status != Status.STATUS_OK )
      {
        return status;
      }

      status = RemoveProgramName( );
      if ( status != Status.STATUS_OK )
      {
        return status;
      }

      // Any validation or line-list failure is reported as an invalid file, whatever the inner
      // status was.
      status = ValidateProgram( );
      if ( status != Status.STATUS_OK )
      {
        return Status.STATUS_INVALID_FILE;
      }

      status = FetchLineNumberList( );
      if ( status != Status.STATUS_OK )
      {
        return Status.STATUS_INVALID_FILE;
      }

      ProcessFile( );

      m_specMode = SpecMode.SPEC_128K;
      long sizeRequired;
      // Example: a 1000 byte file needs 1009 bytes and, with the 4 byte stack, 1013 of 1024, so
      // 1K, 4K and 16K are offered, plus 32K when emulating.
      sizeRequired = m_fileBytes.GetLength( 0 ) + SYSVARS_SIZE;
      if ( sizeRequired + STACK_SIZE <= SIZE_1K )
      {
        m_RAMSizes.Add( "1K", SIZE_1K );
      }
      if ( sizeRequired + STACK_SIZE <= SIZE_4K )
      {
        m_RAMSizes.Add( "4K", SIZE_4K );
      }
      if ( sizeRequired + STACK_SIZE <= SIZE_16K )
      {
        m_RAMSizes.Add( "16K", SIZE_16K );
      }
      if ( m_zx81Emulator )
      {
        m_RAMSizes.Add( "32K", SIZE_32K );
      }

      // The default RAM size is the smallest size that holds sizeRequired, checked without the
      // stack, or always 16K when emulation is off.
      if ( ( sizeRequired <= SIZE_1K ) && m_zx81Emulator )
      {
        m_RAMSize = "1K";
      }
      else if ( ( sizeRequired <= SIZE_4K ) && m_zx81Emulator )
      {
        m_RAMSize = "4K";
      }
      else if ( ( sizeRequired <= SIZE_16K ) || !m_zx81Emulator )
      {
        m_RAMSize = "16K";
      }
      else
      {
        m_RAMSize = "32K";
      }

      m_Spectrum128PagingLocked = true;
      m_cartridgePagingLocked = false;
      GenerateFile( menuUsed );

      return Status.STATUS_OK;
    }

    public bool ZX81Emulation
    {
      set
      {
        m_zx81Emulator = value;
      }
    }

    public uint GetLineNumberAddress( string lineNumberTest )
    {
      uint lineNumberAddr;
      // Unknown line numbers also give 0, because TryGetValue leaves the out value at its default.
      if ( lineNumberTest == "None" )
      {
        lineNumberAddr = 0;
      }
      else
      {
        m_lineNumbers.TryGetValue( lineNumberTest, out lineNumberAddr );
      }
      return lineNumberAddr;
    }

    public byte[] ModifiedProgramData( )
    {
      // Bank 5 offset 20 holds E_LINE (0x4014 - 0x4000). Bytes from VERSN up to E_LINE are copied
      // back out, which gives the same layout as a loaded file but with the patched system
      // variables.
      byte[] programBytes = UncompressedData( 5 );
      int bytePtr = programBytes[20] + ( programBytes[21] << 8 );
      int byteCount = bytePtr - SYSVAR_VERSN;
      byte[] vars = new byte[byteCount];
      for ( int ptr = SYSVAR_VERSN; ptr < bytePtr; ptr++ )
      {
        vars[ptr - SYSVAR_VERSN] = programBytes[ptr - SYSVARS_ADDR];
      }
      return vars;
    }

    public void GenerateFile( bool menuUsed )
    {
      uint lineNumberAddr = 0;
      lineNumberAddr = GetLineNumberAddress( m_autoRunLineNumber );

      bool autoRuns;
      // AutoRuns reads the original file bytes, not the banks, and its status is ignored here.
      AutoRuns( out autoRuns );
      if ( !autoRuns )
      {
        // A chosen line only replaces NXTLIN when the program is non-empty, meaning the first
        // BASIC byte is not the 0x76 end marker. Otherwise NXTLIN gets a copy of D_FILE.
        if ( ( lineNumberAddr > 0 ) && ( m_bankBytes[5, BASIC_PROG_ADDR + 0x0000-SYSVARS_ADDR] != END_OF_BASIC_MARKER ) )
        {
          m_bankBytes[5, SYSVAR_NXTLIN - SYSVARS_ADDR + 0] = (byte)( lineNumberAddr & 0xFF );
          m_bankBytes[5, SYSVAR_NXTLIN - SYSVARS_ADDR + 1] = (byte)( lineNumberAddr >> 8 );
        }
        else
        {
          m_bankBytes[5, SYSVAR_NXTLIN - SYSVARS_ADDR + 0] = m_bankBytes[5, SYSVAR_DFILE - SYSVARS_ADDR + 0];
          m_bankBytes[5, SYSVAR_NXTLIN - SYSVARS_ADDR + 1] = m_bankBytes[5, SYSVAR_DFILE - SYSVARS_ADDR + 1];
        }
      }

      // Example: if GetRAMSize returns 0x4000 and SIZE_16K is 0x4000, RAMTOP becomes 0x8000 and
      // ERR_SP becomes 0x7FFC.
      m_ramTop = SIZE_16K + GetRAMSize( );
      uint stackTop;
      stackTop = m_ramTop - STACK_SIZE;
      m_bankBytes[5, SYSVAR_ERR_SP - SYSVARS_ADDR + 0] = (byte)( stackTop & 0xFF );
      m_bankBytes[5, SYSVAR_ERR_SP - SYSVARS_ADDR + 1] = (byte)( stackTop >> 8 );
      m_bankBytes[5, SYSVAR_RAMTOP-SYSVARS_ADDR+0] = (byte)( m_ramTop & 0xFF );
      m_bankBytes[5, SYSVAR_RAMTOP-SYSVARS_ADDR+1] = (byte)( m_ramTop >> 8 );

      CompressFile( menuUsed );
    }

    void ProcessFile( )
    {
      // Allocates fresh banks on each call, so any earlier image is discarded.
      m_bankBytes = new byte[S128_NUMBER_OF_BANKS, SIZE_16K];
      m_bankUsed = new bool[S128_NUMBER_OF_BANKS];

      // ERR_NR
      m_bankBytes[5, SYSVAR_ERR_NR-SYSVARS_ADDR] = 0xFF;

      // FLAGS
      m_bankBytes[5, SYSVAR_FLAGS-SYSVARS_ADDR] = 0x80;         // Flags - have to set otherwise inverse effect applied

      // ERR_SP
      uint stackTop = m_ramTop-STACK_SIZE;
      m_bankBytes[5, SYSVAR_ERR_SP-SYSVARS_ADDR + 0] = (byte)( stackTop & 0xFF );
      m_bankBytes[5, SYSVAR_ERR_SP-SYSVARS_ADDR + 1] = (byte)( stackTop >> 8 );

      // RAMTOP
      m_bankBytes[5, SYSVAR_RAMTOP-SYSVARS_ADDR + 0] = (byte)( m_ramTop & 0xFF );
      m_bankBytes[5, SYSVAR_RAMTOP-SYSVARS_ADDR + 1] = (byte)( m_ramTop >> 8 );

      // MODE
      m_bankBytes[5, SYSVAR_MODE-SYSVARS_ADDR] = 0x00;

      // PPC
      m_bankBytes[5, SYSVAR_PPC-SYSVARS_ADDR + 0] = 0xFE;
      m_bankBytes[5, SYSVAR_PPC-SYSVARS_ADDR + 1] = 0xFF;

      // Bank 5 holds at most 16K minus the 9 system-variable bytes of the file. Example: a 16400
      // byte file puts 16375 bytes in bank 5 and the remaining 25 at the start of bank 2.
      uint bankParts = (uint)Math.Min( m_fileBytes.GetUpperBound( 0 )+1, 
                                       SIZE_16K - SYSVARS_SIZE );
      for ( uint part = 0; part < bankParts; part++ )
      {
        m_bankBytes[5, SYSVARS_SIZE + part] = 
          m_fileBytes[part];
      }
      m_bankUsed[5] = true;

      uint bytesProcessed = (uint)( m_fileBytes.GetUpperBound( 0 )+1 ) - bankParts;
      for ( uint i = 0; i < bytesProcessed; i++ )
      {
        m_bankBytes[2, i] = m_fileBytes[i + bankParts];
      }
      // Bank 2 is only marked used when the file spills past bank 5.
      m_bankUsed[2] = bytesProcessed != 0;
    }
    
    Status RemoveProgramName( )
    {
      bool start = false;

      // Only the exact ".P81" extension is processed; the comparison is case-sensitive.
      if ( m_fileExt != ".P81" )
      {
        return Status.STATUS_OK;
      }

      int progStart, fileSize;
      fileSize = m_fileBytes.GetLength( 0 );
      // The name ends at the first byte with bit 7 set, and the program starts right after it.
      // Example: a five-character name whose last byte has bit 7 set gives progStart 5.
      for ( progStart = 0; progStart < fileSize; progStart++ )
      {
        if ( ( m_fileBytes[progStart] & 0x80 ) > 0 )
        {
          progStart++;
          start = true;
          break;
        }
      }

      if ( !start )
      {
        return Status.STATUS_INVALID_FILE;
      }

      int newFileSize;
      newFileSize = fileSize - progStart;
      if ( newFileSize < MIN_PROGRAM_LENGTH )
      {
        return Status.STATUS_INVALID_FILE;
      }

      int newProgSize;
      // The length is read from E_LINE relative to progStart, because the name has not been
      // removed yet.
      newProgSize = GetProgramLength( progStart );

      if ( newProgSize < 1 )
      {
        return Status.STATUS_INVALID_FILE;
      }

      if ( newProgSize > newFileSize )
      {
        return Status.STATUS_INVALID_FILE;
      }

      byte[] tempFileBytes = new byte[newProgSize];

      // Bytes after E_LINE are dropped, so the file shrinks to exactly the saved program.
      Array.Copy( m_fileBytes, progStart, tempFileBytes, 0, newProgSize );
      m_fileBytes = tempFileBytes;
      tempFileBytes = null;
      m_fileSize = m_fileBytes.GetLength( 0 );

      return Status.STATUS_OK;
    }

    Status ValidateProgram( )
    {
      if ( m_fileSize < MIN_PROGRAM_LENGTH )
      {
        return Status.STATUS_INVALID_FILE;
      }
      int progLength;
      progLength = GetProgramLength( 0 );
      if ( m_fileSize < progLength )
      {
        return Status.STATUS_INVALID_FILE;
      }
      return Status.STATUS_OK;
    }

    /// <summary>
    /// Returns E_LINE minus VERSN, which is the file offset of E_LINE. Example: E_LINE 0x4200 gives
    /// 503.
    /// </summary>
    int GetProgramLength( int offset )
    {
      return m_fileBytes[offset + SYSVAR_ELINE-SYSVAR_VERSN] +
             ( m_fileBytes[offset + SYSVAR_ELINE-SYSVAR_VERSN+1] << 8 ) -
             SYSVAR_VERSN;
    }

    /// <summary>
    /// Returns invalid when NXTLIN is zero or not below E_LINE. Otherwise the program autoruns
    /// unless the byte at NXTLIN is 0x76.
    /// </summary>
    public Status AutoRuns( out bool autoRuns )
    {
      autoRuns = false;

      int assembledProgAddr = m_fileBytes[SYSVAR_NXTLIN-SYSVAR_VERSN] +
                             ( m_fileBytes[SYSVAR_NXTLIN-SYSVAR_VERSN+1] << 8 );
      if ( assembledProgAddr == 0 )
      {
        return Status.STATUS_INVALID_FILE;
      }
      int vartEnd = m_fileBytes[SYSVAR_ELINE-SYSVAR_VERSN] +
                    ( m_fileBytes[SYSVAR_ELINE-SYSVAR_VERSN+1] << 8 );
      if ( assembledProgAddr >= vartEnd )
      {
        return Status.STATUS_INVALID_FILE;
      }

      if ( m_fileBytes[assembledProgAddr - SYSVAR_VERSN] != END_OF_BASIC_MARKER )
      {
        autoRuns = true;
      }

      return Status.STATUS_OK;
    }

    Status FetchLineNumberList( )
    {
      m_lineNumbers = new Dictionary<string, uint>( );
      // "None" maps to address 0 and is removed again if an autorun line is found.
      m_lineNumbers.Add( "None", 0 );
      m_autoRunLineNumber = "None";

      int assembledProgAddr = m_fileBytes[SYSVAR_NXTLIN - SYSVAR_VERSN] +
                             ( m_fileBytes[SYSVAR_NXTLIN - SYSVAR_VERSN + 1] << 8 );
      bool autoRun;
      Status status = AutoRuns( out autoRun );
      if ( status != Status.STATUS_OK )
      {
        return status;
      }
      int vartEnd = GetProgramLength( 0 );
      int pos = MIN_PROGRAM_LENGTH;
      int lineNumber, lineLength, lineNumberCount = 0;
      // Each line is a 2-byte big-endian number, a 2-byte little-endian length, then that many
      // bytes. Parsing stops at a byte of 0x76 or more, a number above 9999, or a line reaching
      // E_LINE - 1.
      while ( ( pos < vartEnd-1 ) && ( m_fileBytes[pos] < NEWLINE ) )
      {
        lineNumber = ( m_fileBytes[pos] << 8 ) + m_fileBytes[pos + 1];

        if ( lineNumber > 9999 )
        {
          break;
        }
        lineLength = m_fileBytes[pos + 2] + ( m_fileBytes[pos + 3] << 8 );
        if ( pos + lineLength + 4 >= vartEnd - 1 )
        {
          break;
        }
        // For an autorunning program only the line that NXTLIN points at is listed. Otherwise
        // every line is, keeping the first address of duplicate numbers.
        if ( !autoRun || ( autoRun && pos == assembledProgAddr-SYSVAR_VERSN ) )
        {
          lineNumberCount++;
          try
          {
            if ( !m_lineNumbers.ContainsKey( lineNumber.ToString( ) ) )
            {
              // Stores the address, not the offset. Example: the first line at offset 116 maps to
              // 0x407D.
              m_lineNumbers.Add( lineNumber.ToString( ), (uint)( pos + SYSVAR_VERSN ) );
            }
          }
          catch
          {
          }
          if ( autoRun && pos == assembledProgAddr - SYSVAR_VERSN )
          {
            m_autoRunLineNumber = lineNumber.ToString( );
          }
        }
        // Example: a line of length 20 at offset 116 moves the next read to offset 140.
        pos = pos + lineLength + 4;
      }
      // The walk must stop on an end byte or an out-of-range line number before E_LINE - 1;
      // running into E_LINE marks the file invalid.
      if ( ( pos >= vartEnd - 1 ) || ( ( pos == vartEnd ) && ( m_fileBytes[pos] < NEWLINE ) ) )
      {
        return Status.STATUS_INVALID_FILE;
      }

      // Once an autorun line is found, "None" can no longer be selected.
      if ( m_autoRunLineNumber != "None" )
      {
        m_lineNumbers.Remove( "None" );
      }

      return Status.STATUS_OK;
    }
  }
}
