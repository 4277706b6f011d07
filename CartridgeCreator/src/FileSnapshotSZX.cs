/*
 * Parses an SZX snapshot held in the base class's file bytes into machine state (model, Z80
 * registers, port values, RAM banks and AY registers), then hands that state to the base class to
 * build a cartridge image. Load calls LoadFile and then ProcessFile, which walks the block list
 * after the 8-byte header. Each block is dispatched by its four-character tag to a handler that
 * reads its fields and advances a shared byte position passed by ref. A handler returns false with
 * a reason on bad data, which ends the walk. RAMP blocks and the zlib callback DataAvailable share
 * m_bankNo, so the bank number is set before any inflation starts.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;


namespace CartridgeCreator
{
   internal class FileSnapshotSZX : FileSnapshot
   {
      /// <summary>
      /// Bank number of the RAMP block being read; ProcessRAMP sets it before inflating so the
      /// DataAvailable callback knows which bank to fill.
      /// </summary>
      private byte m_bankNo ;

      // Constructors

      public FileSnapshotSZX(string filePath, UInt32 menuTableEntryLength)
         : base(filePath, menuTableEntryLength)
      {
         Type = FileType.TYPE_SNAPSHOT_SZX ;
      }

      // Load
      // Notes : Status OK on exit if file loaded ok, or not a suitable file

      public override Status Load(bool menuUsed, ref string reason)
      {
         // Any non-OK status from loading or parsing is returned unchanged; only ProcessFile fills
         // in reason.
         Status status = LoadFile() ;
         if (status != Status.STATUS_OK)
         {
            return status ;
         }

         status = ProcessFile(ref reason) ;
         if (status != Status.STATUS_OK)
         {
            return status ;
         }

         // Assume program header not present

         m_identified = false ;
         m_cartridgePagingLocked = true ;
         // 128 paging stays unlocked only for a 128K model; a +3 file reaching here has already
         // been turned into SPEC_128K by ProcessFile, so it counts as 128K too.
         m_Spectrum128PagingLocked = (m_specMode != SpecMode.SPEC_128K) ;

         // Insert snapshot at 0x4000 as fake Spectrum

         status = InsertSnapshot_ReturnCode() ;
         if (status != Status.STATUS_OK)
         {
            return status ;
         }
         // Compression runs only after the snapshot has been inserted without error.
         CompressFile(menuUsed) ;

         // Mimic SZX file 16, 48 or 128 K Spectrum

         switch (m_specMode)
         {
         // On success ProcessFile never leaves SPEC_PLUS3 set, so these three cases cover every
         // mode that can reach this switch.
         case SpecMode.SPEC_16K:
            m_RAMSizes.Add("16K", SIZE_16K) ;
            m_RAMSize = "16K" ;
            break ;
         case SpecMode.SPEC_48K:
            m_RAMSizes.Add("48K", SIZE_48K) ;
            m_RAMSize = "48K" ;
            break ;
         case SpecMode.SPEC_128K:
            m_RAMSizes.Add("128K", SIZE_128K) ;
            m_RAMSize = "128K" ;
            break ;
         }

         return Status.STATUS_OK ;
      }

      // ProcessFile
      // Notes : Check that file looks okay and record useful info

      private Status ProcessFile(ref string reason)
      {
         // Check header

         if (m_fileSize < 16)
         {
            // Sixteen bytes is the 8-byte file header plus one 8-byte block header.
            reason = "File too short" ;
            return Status.STATUS_UNSUPPORTED_FILE ;
         }

         if (m_fileBytes[0] != 'Z' || m_fileBytes[1] != 'X' || m_fileBytes[2] != 'S' || m_fileBytes[3] != 'T')
         {
            reason = "Not a SZX file" ;
            return Status.STATUS_UNSUPPORTED_FILE ;
         }

         // Byte 4 is the major version and only 1 is accepted; byte 5 is not checked.
         if (m_fileBytes[4] != 1)
         {
            reason = "Unsupported version" ;
            return Status.STATUS_UNSUPPORTED_FILE ;
         }

         // Get Spectrum model

         switch (m_fileBytes[6])
         {
         // Byte 6 selects the model; +3 values are accepted here but must pass the port 1FFD check
         // after the block walk.
         case 0:
            m_specMode = SpecMode.SPEC_16K ;
            break ;
         case 1:
            m_specMode = SpecMode.SPEC_48K ;
            break ;
         case 2:
         case 3:
            m_specMode = SpecMode.SPEC_128K ;
            break ;
         case 4:
         case 5:
            m_specMode = SpecMode.SPEC_PLUS3 ;
            break ;
         default:
            reason = "Unsupported Spectrum model" ;
            return Status.STATUS_UNSUPPORTED_FILE ;
         }

         // Set base state

         m_bankBytes = new byte[S128_NUMBER_OF_BANKS,SIZE_16K] ;
         m_bankUsed = new bool[S128_NUMBER_OF_BANKS] ;

         m_port1FFD = 0 ;
         m_port7FFD = 0 ;

         m_portFFFD = 255 ;
         m_soundReg = new int[NUMBER_OF_SOUND_REGISTERS] ;

         // Blocks start right after the 8-byte header.
         UInt32 bytePos = 8 ;
         UInt32 blockLength ;
         UInt32 blockName ;
         bool ok = false ;

         do
         {
            // Each block needs an 8-byte header; the UInt64 sum cannot wrap for a position near
            // the top of the UInt32 range.
            if ((UInt64)bytePos + 8 > (UInt64)m_fileSize)
            {
               reason = "Premature end of file" ;
               return Status.STATUS_UNSUPPORTED_FILE ;
            }

            // The tag is read big-endian so it compares directly with the case constants; for
            // example, "Z80R" gives 0x5A383052. The length that follows is little-endian.
            blockName = (UInt32)((m_fileBytes[bytePos++] << 24) + (m_fileBytes[bytePos++] << 16) + (m_fileBytes[bytePos++] << 8) + m_fileBytes[bytePos++]) ;
            blockLength = (UInt32)((m_fileBytes[bytePos++]) + (m_fileBytes[bytePos++] << 8) + (m_fileBytes[bytePos++] << 16) + (m_fileBytes[bytePos++] << 24)) ;

            switch (blockName)
            {
            case 'Z' << 24 | '8' << 16 | '0' << 8 | 'R':
               ok = ProcessZ80R(ref bytePos, blockLength, ref reason) ;
               break ;
            case 'S' << 24 | 'P' << 16 | 'C' << 8 | 'R':
               ok = ProcessSPCR(ref bytePos, blockLength, ref reason) ;
               break ;
            case 'R' << 24 | 'A' << 16 | 'M' << 8 | 'P':
               ok = ProcessRAMP(ref bytePos, blockLength, ref reason) ;
               break ;
            // Tags shorter than four characters are padded with zero bytes, as in "AY" and "IF1".
            case 'A' << 24 | 'Y' << 16 | 0 << 8 | 0:
               ok = ProcessAY(ref bytePos, blockLength, ref reason) ;
               break ;
            case 'I' << 24 | 'F' << 16 | '1' << 8 | 0:
               ok = ProcessIF1(ref bytePos, blockLength, ref reason) ;
               break ;
            // Known blocks whose contents are not needed are stepped over by their length; any
            // other tag rejects the whole file.
            case 'A' << 24 | 'M' << 16 | 'X' << 8 | 0:
            case 'C' << 24 | 'R' << 16 | 'T' << 8 | 'R':
            case 'J' << 24 | 'O' << 16 | 'Y' << 8 | 0:
            case 'K' << 24 | 'E' << 16 | 'Y' << 8 | 'B':
            case 'T' << 24 | 'A' << 16 | 'P' << 8 | 'E':
            case 'Z' << 24 | 'X' << 16 | 'P' << 8 | 'R':
               ok = SkipBlock(ref bytePos, blockLength, ref reason) ;
               break ;
            default:
               reason = "Unsupported block" ;
               return Status.STATUS_UNSUPPORTED_FILE ;
            }
         } while (ok && bytePos < m_fileSize) ;

         // A handler failure gives STATUS_INVALID_FILE, whereas an unknown tag has already
         // returned STATUS_UNSUPPORTED_FILE.
         if (!ok)
         {
            return Status.STATUS_INVALID_FILE ;
         }

         if (m_specMode == SpecMode.SPEC_PLUS3)
         {
            // Check ROM paged in

            if (m_port1FFD == 4)
            {
               // A +3 snapshot is accepted only when port 1FFD holds exactly 4, and from then on
               // it is handled as a 128K machine.
               m_specMode = SpecMode.SPEC_128K ;
            }
            else
            {
               reason = "Unsupported ROM paged in" ;
               return Status.STATUS_UNSUPPORTED_FILE ;
            }
         }

         return Status.STATUS_OK ;
      }

      // ProcessZ80R

      private bool ProcessZ80R(ref UInt32 bytePos, UInt32 blockLength, ref string reason)
      {
         if (bytePos + 36 > m_fileSize)
         {
            reason = "Z80R block too short" ;
            return false ;
         }

         // Register pairs are stored low byte first.
         m_regAF = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regBC = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regDE = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regHL = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;

         m_regAF_ = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regBC_ = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regDE_ = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regHL_ = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;

         m_regIX = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regIY = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regSP = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;
         m_regPC = m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8) ;

         m_regI = m_fileBytes[bytePos++] ;
         m_regR = m_fileBytes[bytePos++] ;

         // Any nonzero byte means the flip-flop is set.
         m_intIFF1 = (m_fileBytes[bytePos++] > 0) ;
         m_intIFF2 = (m_fileBytes[bytePos++] > 0) ;

         // Only the low two bits are kept, so the mode is always 0 to 3.
         m_intIM = m_fileBytes[bytePos++] & 3 ;

         // The remaining bytes of the fixed layout are skipped unread; blockLength is not used, so
         // this handler always advances by a fixed amount.
         bytePos += 8 ;

         return true ;
      }

      // ProcessSPCR

      private bool ProcessSPCR(ref UInt32 bytePos, UInt32 blockLength, ref string reason)
      {
         if (bytePos + 8 > m_fileSize)
         {
            reason = "SPCR block too short" ;
            return false ;
         }

         // Only the low three bits are kept, giving a border colour from 0 to 7.
         m_borderColour = (byte)(m_fileBytes[bytePos++] & 7) ;
         m_port7FFD = m_fileBytes[bytePos++] ;
         m_port1FFD = m_fileBytes[bytePos++] ;

         // Five more bytes are skipped, making 8 in all; blockLength is not consulted.
         bytePos += 5 ;

         return true ;
      }

      // ProcessRAMP

      private bool ProcessRAMP(ref UInt32 bytePos, UInt32 blockLength, ref string reason)
      {
         if (bytePos + 3 > m_fileSize)
         {
            reason = "RAMP block too short" ;
            return false ;
         }

         // A RAMP block begins with two flag bytes and a bank number, so anything shorter than 3
         // bytes cannot hold a page.
         if (blockLength < 3)
         {
            reason = "RAMP block too short" ;
            return false ;
         }

         ushort flags = (ushort)(m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8)) ;
         m_bankNo = m_fileBytes[bytePos++] ;
         UInt32 dataLength = blockLength - 3 ;

         // The bank number must index the first dimension of m_bankBytes.
         if (m_bankNo >= m_bankBytes.GetLength(0))
         {
            reason = "Unsupported RAM bank" ;
            return false ;
         }

         if ((UInt64)bytePos + dataLength > (UInt64)m_fileSize)
         {
            reason = "RAMP block too short" ;
            return false ;
         }

         // When flag bit 0 is clear the page is stored raw and must hold at least a full bank;
         // only SIZE_16K bytes are copied, and bytePos advances by that many.
         if ((flags & 1) == 0)
         {
            if (dataLength < m_bankBytes.GetLength(1))
            {
               reason = "RAMP block too short" ;
               return false ;
            }
            for (int i = 0 ; i < SIZE_16K ; ++i)
            {
               m_bankBytes[m_bankNo, i] = m_fileBytes[bytePos++] ;
            }

            m_bankUsed[m_bankNo] = true ;
         }
         else
         {
            // When the page is compressed, the inflater passes its output to DataAvailable. Any
            // exception returns false and leaves reason unchanged.
            try
            {
               DotZLib.Inflater inflater = new DotZLib.Inflater() ;
               inflater.DataAvailable += new DotZLib.DataAvailableHandler(DataAvailable) ;
               inflater.Add(m_fileBytes, (Int32)bytePos, (Int32)dataLength) ;
               inflater.Finish() ;
               bytePos += dataLength ;
            }
            catch (System.Exception)
            {
               return false ;
            }
         }

         return true ;
      }

      // DataAvailable
      // Notes : Called by ZLib for decompressed block

      protected void DataAvailable(Byte[] data, int startIndex, int count)
      {
         // Each call copies into the bank from index 0, stops at the bank size, and marks the bank
         // used.
         int bankSize = m_bankBytes.GetLength(1) ;
         for (int i = 0 ; i < count && i < bankSize ; ++i)
         {
            m_bankBytes[m_bankNo, i] = data[startIndex + i] ;
         }

         m_bankUsed[m_bankNo] = true ;
      }

      // ProcessAY
      // Notes : Flags byte, the selected register (port FFFD) and the 16 AY registers

      private bool ProcessAY(ref UInt32 bytePos, UInt32 blockLength, ref string reason)
      {
         // The block must hold the flags byte, the selected register byte and every sound
         // register, and it must fit inside the file.
         if (blockLength < 2 + NUMBER_OF_SOUND_REGISTERS || (UInt64)bytePos + blockLength > (UInt64)m_fileSize)
         {
            reason = "AY block too short" ;
            return false ;
         }

         // The end is computed before reading, so any extra bytes in the block are skipped.
         UInt32 blockEnd = bytePos + blockLength ;

         // The flags byte (fuller box, 128 AY on a 48K machine) is not needed.
         bytePos++ ;
         m_portFFFD = m_fileBytes[bytePos++] ;

         for (int i = 0 ; i < NUMBER_OF_SOUND_REGISTERS ; ++i)
         {
            m_soundReg[i] = m_fileBytes[bytePos++] ;
         }

         bytePos = blockEnd ;
         return true ;
      }

      // ProcessIF1

      private bool ProcessIF1(ref UInt32 bytePos, UInt32 blockLength, ref string reason)
      {
         // The two flag bytes must be present and the whole block must fit inside the file.
         if (blockLength < 2 || (UInt64)bytePos + blockLength > (UInt64)m_fileSize)
         {
            reason = "IF1 block too short" ;
            return false ;
         }

         // As in ProcessAY, the end is fixed first and the position jumps there after the flags
         // are checked.
         UInt32 blockEnd = bytePos + blockLength ;
         ushort flags = (ushort)(m_fileBytes[bytePos++] + (m_fileBytes[bytePos++] << 8)) ;

         // Flag bits 0 and 2 both set mean the Interface 1 is present with its ROM paged in, which
         // rejects the snapshot.
         if ((flags & 5) == 5)
         {
            reason = "Interface 1 ROM paged in" ;
            return false ;
         }

         // The rest of the block (drive count, reserved bytes and any custom ROM) is not needed.
         bytePos = blockEnd ;
         return true ;
      }

      // SkipBlock
      // Notes : Skip a block we aren't interested in

      private bool SkipBlock(ref UInt32 bytePos, UInt32 blockLength, ref string reason)
      {
         // The sum is taken in UInt64 because a 32-bit sum can wrap. For example, bytePos 100 plus
         // length 0xFFFFFFF0 would give 84 in 32 bits and pass the check.
         bool ok = ((UInt64)bytePos + blockLength <= (UInt64)m_fileSize) ;
         if (!ok)
         {
            reason = "Premature end of file" ;
         }
         else
         {
            bytePos += blockLength ;
         }

         return ok ;
      }
   }
}
