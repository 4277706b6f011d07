/*
 * Turns a loaded snapshot into a set of 16 KB cartridge bank images whose emitted code rebuilds
 * the snapshot's RAM and registers. GenerateImage reads the ROM and the snapshot's RAM banks. It
 * uses FindSpareRomSpace and FindFreeSpace to choose where helper code may sit, then encodes RAM
 * with CompressProgram into records made of a five-byte header plus data. It splits that record
 * stream across at most five banks, then builds each bank in the shared m_imageBytes buffer
 * through the AppendHexBytes and AppendInteger helpers. DetermineBanksRequired runs the same path
 * into a throwaway list only to count the banks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CartridgeCreator.ZXC1
{
class SpectrumImage
{
   /// <summary>
   /// Result codes returned by GenerateImage and DetermineBanksRequired. GENERATE_NO_FREE_ROM is
   /// returned both when the spare ROM run is too short and when FindFreeSpace finds no zero run in
   /// RAM.
   /// </summary>
   public enum Status : int
   {
      GENERATE_SUCCESS = 0,
      GENERATE_NO_FREE_ROM = 1,
      GENERATE_NO_FREE_RAM = 2,
      GENERATE_ERROR = 3,
      GENERATE_TOO_LARGE = 4,
      GENERATE_UNSUPPORTED_FORMAT = 5,
   }

   /// <summary>
   /// The single byte spectrumRomBytes holds when the ROM is not embedded, so later code that reads
   /// spectrumRomBytes still finds a first byte.
   /// </summary>
   const byte SPEC_ROM_FIRST_BYTE = 0xF3;
   /// <summary>
   /// Address of index 0 of the combined RAM list, so a list index i maps to address 16384 + i.
   /// </summary>
   const int SPEC_START_RAM       = 16384;
   /// <summary>
   /// Base address CompressProgram is given for each extra 128K bank, and the upper limit passed to
   /// the 16K startup variant.
   /// </summary>
   const int SPEC_BANK_RAM        = 49152;
   /// <summary>
   /// Upper end (exclusive) of the spare ROM search, the top of the decompressor when it sits in
   /// ROM, and the offset from which the ROM tail is appended to an image.
   /// </summary>
   const int SPEC_CHAR_SET_ADDR   = 15616;
   /// <summary>
   /// Lowest address FindSpareRomSpace will scan down to; it is also returned when the whole range
   /// is 0xFF.
   /// </summary>
   const int SPEC_SPARE_ROM_START_ADDR = 14446;

   /// <summary>
   /// Highest bank index, so the per-bank arrays have five slots, 0 to 4.
   /// </summary>
   const int MAX_NUMBER_OF_BANKS  = 4;
   const int NUMBER_RAM_BANKS     = 8;
   const int BANK_SIZE_16K        = 16384;

   FileSnapshot          m_spectrumFile;
   FileROMImage          m_spectrumRom;
   /// <summary>
   /// Scratch buffer for the bank being assembled. GenerateImage clears it at the start of each
   /// bank, and every Append helper writes into it.
   /// </summary>
   List<byte>            m_imageBytes = new List<byte>();

   public SpectrumImage(FileProgram spectrumFile, FileROMImage spectrumRom)
   {
      // The cast throws InvalidCastException if the program passed in is not a FileSnapshot, so
      // only snapshots can be imaged.
      m_spectrumFile = (FileSnapshot)spectrumFile;
      m_spectrumRom  = spectrumRom;
   }

   /// <summary>
   /// Reports how many bank images GenerateImage would produce for these options by running it in
   /// full and counting the result. Any exception leaves the status at GENERATE_ERROR and leaves
   /// numberOfBanksRequired unchanged. On a non-success status the count is only the banks built
   /// before the failure.
   /// </summary>
   public Status DetermineBanksRequired(FileProgram.FileType fileType, int ramSize,
                                        bool embedSpectrumROM, bool useSpareArea,
                                        ref int numberOfBanksRequired)
   {
      Status statusReturned = Status.GENERATE_ERROR;
      try
      {
         List<byte[]> banks = new List<byte[]>();
         statusReturned = GenerateImage(ramSize, embedSpectrumROM, useSpareArea, banks);
         numberOfBanksRequired = banks.Count;
      }
      catch (Exception)
      {
      }
      return statusReturned;
   }

   /// <summary>
   /// Builds the bank images into pageBanks and returns a Status. The work runs in two passes. The
   /// first pass compresses RAM and packs the records into compressedImageByteArray, one list per
   /// bank, filling pagingInformation as it goes. The second pass emits one 16384-byte image per
   /// bank, from 0 to lastBankNumber. On an error return, pageBanks may already hold the earlier
   /// banks. When ramSize is 16384, the snapshot is asked to clear banks 2 and 0 before reading.
   /// </summary>
   public Status GenerateImage(int ramSize, bool includeSpectrumRom, bool useSpareRomArea,
                               List<byte[]> pageBanks)
   {
      // pagingInformation[k] is the byte written for bank k. The decompressor emitted into bank k
      // carries pagingInformation[k + 1], the entry for the bank that follows.
      byte[] pagingInformation = new byte[MAX_NUMBER_OF_BANKS + 1];
      bool   dataInSpareArea   = false;
      bool   isFirstBank;
      bool   isLastCompressedBlock;
      List<byte> compressedProgram;
      int    i2;
      int    lowAddress;
      int    highAddress;
      int    totalBlockSize;
      int    totalLength;
      int    bankCounter;
      int    lastBankNumber;
      int    spareRomEndAddress       = 0;
      int    spareRomStartAddress     = 0;
      int    spareSpaceAvailable      = 0;
      bool   lowAddressHighPageUsed;
      int    spareCodeAddress;
      int    decompressEndAddress     = 0;
      int    spectrumRomEndAddress;
      int    compressedDataAddress;
      int    decompressorAddress;
      bool   pageByteFirst;
      int    highPageDataSize         = 0;
      int    highPageDataSizeAdjusted = 0;
      int    firstBankOverhead;
      int    ramRequired;
      int    spaceLeftInBank;
      bool   dataIsInHighPage;
      int    freeSpaceLim1            = 0;
      int    freeSpaceLim2            = 0;
      bool   freeRamAreaWithinPage;
      int    decompressRomPointer;
      int    decompressRomLength;
      int    ramCopyLength;
      int    dataAddress;
      int    recordType = 0;

      // One record list per bank. A list that starts with a bank-number byte marks a bank opened
      // by a split, and each list ends with the 0x80 terminator.
      List<byte>[] compressedImageByteArray = new List<byte>[MAX_NUMBER_OF_BANKS + 1];
      for (int i = 0; i <= MAX_NUMBER_OF_BANKS; i++)
      {
         compressedImageByteArray[i] = new List<byte>();
      }

      List<byte> completeMemoryBytes = new List<byte>();

      // Note if we're not including the Spectrum ROM we're still assuming
      // it's in appropriate memory location when generating the
      // decompression mechanism
      byte[] rom;
      // The ROM is read even when it will not be embedded: rom[0] goes into paging bytes and
      // emitted code, and the spare-area search scans rom.
      m_spectrumRom.FileData(out rom);
      List<byte> spectrumRomBytes;
      if (includeSpectrumRom == true)
      {
         spectrumRomBytes = rom.ToList();
      }
      else
      {
         spectrumRomBytes = new List<byte>();
         spectrumRomBytes.Add(SPEC_ROM_FIRST_BYTE);
      }

      // Mode-dependent sizes used only in the space and address arithmetic below. Later steps
      // adjust decompressRomLength and decompressRomPointer, so their final values also depend on
      // the spare area and the file type.
      if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
      {
         decompressRomLength = 194;
      }
      else if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_48K)
      {
         decompressRomLength = 177;
      }
      else
      {
         decompressRomLength = 59;
      }

      if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
      {
         totalLength = 50;
      }
      else
      {
         totalLength = 38;
      }

      if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
      {
         decompressRomPointer = 76;
      }
      else
      {
         decompressRomPointer = 63;
      }

      if (useSpareRomArea == true)
      {
         spareRomEndAddress = SPEC_CHAR_SET_ADDR - 1;
         spareRomStartAddress = FindSpareRomSpace(rom, spareRomEndAddress);
         spareSpaceAvailable = spareRomEndAddress - spareRomStartAddress + 1;
         // Example in 48K mode: totalLength 38 and decompressRomPointer 63 need at least 38 + 63 +
         // 4 + 1 = 106 spare bytes.
         if (spareSpaceAvailable < (totalLength + decompressRomPointer + 4 + 1))
         {
            return Status.GENERATE_NO_FREE_ROM;
         }
      }

      // Find high address of Spectrum ROM
      if (useSpareRomArea == false)
      {
         // The size of the zero run FindFreeSpace must find in RAM: 18 + 63 + 4 = 85 for 48K
         // without the spare area, and only 18 when the spare ROM area is used.
         ramCopyLength = 18 + decompressRomPointer + 4;
      }
      else
      {
         ramCopyLength = 18;
      }

      if (ramSize == BANK_SIZE_16K)
      {
         // With 16 KB of RAM, emptying banks 2 and 0 means only addresses 16384 to 32767 produce
         // records.
         m_spectrumFile.ClearBankBytes(2);
         m_spectrumFile.ClearBankBytes(0);
      }

      List<byte> bank2Bytes = m_spectrumFile.GetBankBytes(2).ToList();
      List<byte> bank5Bytes = m_spectrumFile.GetBankBytes(5).ToList();
      List<byte> bank0Bytes = m_spectrumFile.GetBankBytes(0).ToList();

      // Order matters: bank 5, then 2, then 0 makes the list one flat block from address 16384 up
      // to 65535.
      completeMemoryBytes.AddRange(bank5Bytes);
      completeMemoryBytes.AddRange(bank2Bytes);
      completeMemoryBytes.AddRange(bank0Bytes);

      bool foundFreeSpace;
      if (m_spectrumFile.m_specMode != FileProgram.SpecMode.SPEC_128K)
      {
         foundFreeSpace = FindFreeSpace(completeMemoryBytes, ramSize, ramCopyLength,
                                        ref freeSpaceLim1, ref freeSpaceLim2);
      }
      else
      {
         // In 128K mode only the first 32768 bytes, banks 5 and 2, are searched. This keeps the
         // free area below SPEC_BANK_RAM, where the extra banks are addressed.
         foundFreeSpace = FindFreeSpace(completeMemoryBytes, 32768, ramCopyLength,
                                        ref freeSpaceLim1, ref freeSpaceLim2);
      }
      if (foundFreeSpace == false)
      {
         return Status.GENERATE_NO_FREE_ROM;
      }

      // This is true when the zero run starts below the top of the RAM size in use; it later
      // decides whether decompressRomPointer is cut by 13 and whether the area-clearing block is
      // emitted.
      freeRamAreaWithinPage = (freeSpaceLim1 < ramSize + SPEC_START_RAM);

      if (useSpareRomArea == true)
      {
         // Example in 48K mode with 615 spare bytes: 615 - 36 - 166 - 50 - 4 - 1 gives 358 bytes
         // of records that bank 0 may put in the spare area, and the adjusted limit for later
         // banks is 615 - 38 - 63 - 4 - 1 = 509.
         highPageDataSize         = spareSpaceAvailable - (totalLength - 2) - (decompressRomLength - 11) - (decompressRomPointer - 13) - 4 - 1;
         highPageDataSizeAdjusted = spareSpaceAvailable - totalLength - decompressRomPointer - 4 - 1;
      }

      // Space bank 0 reserves for its extra code, for example 177 + 18 + 63 + 4 = 262 in 48K mode.
      firstBankOverhead = decompressRomLength + 18 + decompressRomPointer + 4;

      compressedProgram = CompressProgram(SPEC_START_RAM, 0, completeMemoryBytes);

      // Five bytes or fewer means no record carries data; all-zero RAM yields an empty list.
      if (compressedProgram.Count <= 5)
      {
         return Status.GENERATE_ERROR;
      }

      bankCounter = 0;
      byte nextBank = 1;
      // Packs the record stream into banks. Each pass either places the whole rest of the stream
      // in the current bank, or moves one record (or the part of one that fits) and splits the
      // remainder into the next bank.
      while (compressedProgram.Count > 0)
      {
         if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
         {
            // In 128K mode the other RAM banks are compressed and appended while the pending
            // stream is at most 16384 bytes, so a bank is only compressed once there is room it
            // could be needed for.
            while (nextBank < NUMBER_RAM_BANKS && compressedProgram.Count <= BANK_SIZE_16K)
            {
               List<byte> bankBytes = m_spectrumFile.GetBankBytes(nextBank).ToList();
               compressedProgram.AddRange(CompressProgram(SPEC_BANK_RAM, nextBank, bankBytes));
               // Banks 2 and 5 are already in completeMemoryBytes, so they are skipped: the order
               // is 1, 3, 4, 6, 7.
               do
               {
                  nextBank++;
               } while (nextBank == 2 || nextBank == 5);
            }
         }

         dataInSpareArea = false;
         if (useSpareRomArea == true)
         {
            // The spare area is only tried for a bank with no records yet, which is an empty list
            // or one holding only its bank-number byte.
            if (compressedImageByteArray[bankCounter].Count <= 1)
            {
               if (bankCounter == 0 && compressedProgram.Count <= highPageDataSize)
               {
                  dataInSpareArea = true;
               }
               else if (bankCounter > 0 && compressedProgram.Count <= highPageDataSizeAdjusted)
               {
                  dataInSpareArea = true;
               }
            }
         }

         if (bankCounter == 0)
         {
            highAddress = firstBankOverhead;
         }
         else
         {
            highAddress = 0;
         }

         // Room left for records, keeping totalLength + 1 bytes for the decompressor. Example for
         // an empty bank 0 in 48K mode: 16384 - 38 - 1 - 262 - 0 = 16083.
         spaceLeftInBank = BANK_SIZE_16K - totalLength - 1 - highAddress - compressedImageByteArray[bankCounter].Count;

         if (dataInSpareArea == true || compressedProgram.Count <= spaceLeftInBank)
         {
            compressedImageByteArray[bankCounter].AddRange(compressedProgram);
            // 0x80 closes this bank's record list.
            compressedImageByteArray[bankCounter].Add(0x80);
            compressedProgram.Clear();         // Determines out of loop

            if (dataInSpareArea == false)
            {
               if (includeSpectrumRom == true)
               {
                  // With the ROM embedded, the stream is closed by one more bank holding just a
                  // terminator with rom[0] as its paging byte; that bank becomes the last one, and
                  // the ROM is copied into it.
                  bankCounter++;
                  if (bankCounter > MAX_NUMBER_OF_BANKS)
                  {
                     return Status.GENERATE_TOO_LARGE;
                  }

                  compressedImageByteArray[bankCounter].Clear();
                  compressedImageByteArray[bankCounter].Add(0x80);
                  pagingInformation[bankCounter] = rom[0];
               }
               else
               {
                  if (bankCounter == MAX_NUMBER_OF_BANKS)
                  {
                     return Status.GENERATE_TOO_LARGE;
                  }
                  // Without the ROM, no bank is added, but the next slot's paging byte is still
                  // set to rom[0] so the last decompressor has an entry to emit.
                  pagingInformation[bankCounter + 1] = rom[0];
               }
            }
            else if (dataInSpareArea == true && bankCounter > 0)
            {
               pagingInformation[bankCounter] = rom[0];
               // A later bank placed in the spare area loses its leading bank-number byte, and its
               // paging entry becomes rom[0].
               compressedImageByteArray[bankCounter].RemoveRange(0, 1);        // So format can be continuous when stored in spare area
            }
         }
         else
         {
            // Header layout: byte 0 is the type, bytes 1 and 2 are the address (here held in
            // totalBlockSize), and bytes 3 and 4 are the length (here held in lowAddress), all
            // little-endian.
            recordType = compressedProgram[0];
            totalBlockSize = compressedProgram[1] + (compressedProgram[2] << 8);
            lowAddress = compressedProgram[3] + (compressedProgram[4] << 8);

            // Bit 3 of the type marks a fill record, which stores a single value byte whatever its
            // run length.
            if ((recordType & 0x08) == 0x08)
            {
               lowAddress = 1;
            }

            // A whole record that fits is moved as it is.
            if (5 + lowAddress <= spaceLeftInBank)
            {
               compressedImageByteArray[bankCounter].AddRange(compressedProgram.GetRange(0, 5 + lowAddress));
               compressedProgram.RemoveRange(0, 5 + lowAddress);
            }
            else
            {
               // Splits a record that does not fit. Example: 100 bytes left and a 300-byte literal
               // at 0x8000 gives indexOfLastByte 95. A 95-byte record at 0x8000 is written here,
               // then the next bank starts with a header for 0x805F and 205 bytes.
               int temporaryStartAddress = totalBlockSize;
               int indexOfLastByte = spaceLeftInBank - 5;

               // Fewer than five bytes left means only the terminator goes in this bank and the
               // whole record moves on.
               if (indexOfLastByte < 0)
               {
                  indexOfLastByte = 0;
               }

               highAddress = temporaryStartAddress + indexOfLastByte;
               // The remainder keeps the record's own length, which for a fill record is its run
               // length and not the one stored byte.
               int temporaryDataSize = compressedProgram[3] + (compressedProgram[4] << 8) - indexOfLastByte;

               if (indexOfLastByte > 0)
               {
                  compressedImageByteArray[bankCounter].Add((byte)recordType);
                  compressedImageByteArray[bankCounter].Add((byte)(temporaryStartAddress & 0xFF));
                  compressedImageByteArray[bankCounter].Add((byte)(temporaryStartAddress >> 8));
                  compressedImageByteArray[bankCounter].Add((byte)(indexOfLastByte & 0xFF));
                  compressedImageByteArray[bankCounter].Add((byte)(indexOfLastByte >> 8));
                  compressedImageByteArray[bankCounter].AddRange(compressedProgram.GetRange(5, indexOfLastByte));
               }
               compressedImageByteArray[bankCounter].Add(0x80);
               bankCounter++;
               if (bankCounter > MAX_NUMBER_OF_BANKS)
               {
                  return Status.GENERATE_TOO_LARGE;
               }

               // A bank opened by a split starts with its own number as its first byte and paging
               // entry; assembly uses this as pageByteFirst.
               compressedImageByteArray[bankCounter].Add((byte)bankCounter);
               pagingInformation[bankCounter] = (byte)bankCounter;
               compressedProgram.RemoveRange(0, 5 + indexOfLastByte);

               List<byte> temporaryByteArray = compressedProgram;
               compressedProgram = new List<byte>();
               // The remainder gets a fresh header with the record's own type byte, so it keeps
               // its RAM bank and stays a fill record if it was one.
               compressedProgram.Add((byte)recordType);
               compressedProgram.Add((byte)(highAddress & 0xFF));
               compressedProgram.Add((byte)(highAddress >> 8));
               compressedProgram.Add((byte)(temporaryDataSize & 0xFF));
               compressedProgram.Add((byte)(temporaryDataSize >> 8));
               compressedProgram.AddRange(temporaryByteArray);
            }
         }
      }

      lastBankNumber = bankCounter;
      // Returns GENERATE_TOO_LARGE when packing ended in bank 3 without the ROM embedded.
      if (bankCounter == (MAX_NUMBER_OF_BANKS - 1) && includeSpectrumRom == false)
      {
         return Status.GENERATE_TOO_LARGE;
      }

      bankCounter = 0;
      // True only when every record went to the spare area of bank 0, so the image is a single
      // bank with the decompressor in ROM space.
      lowAddressHighPageUsed = (dataInSpareArea == true && lastBankNumber == 0);
      if (lowAddressHighPageUsed == true)
      {
         spareCodeAddress = spareRomStartAddress;
      }
      else
      {
         spareCodeAddress = 0;
      }

      if (lowAddressHighPageUsed == true)
      {
         // In that layout the decompressor code counted 11 bytes fewer, the same 11 taken off in
         // highPageDataSize.
         decompressRomLength = decompressRomLength - 11;
      }

      if (lowAddressHighPageUsed == false)
      {
         // spareCodeAddress is 0 on this path, so decompressEndAddress equals decompressRomLength.
         decompressEndAddress = spareCodeAddress + decompressRomLength;     // Endaddress of stored decompression code/
      }

      // The end of the ROM bytes kept at the start of the image, which is also the address the
      // high-page decompressor's exit points at.
      if (lowAddressHighPageUsed == true)
      {
         spectrumRomEndAddress = spareCodeAddress + decompressRomLength;
      }
      else if (useSpareRomArea == true)
      {
         spectrumRomEndAddress = spareRomStartAddress;
      }
      else
      {
         spectrumRomEndAddress = freeSpaceLim1 + 18;
      }

      /////////////////////
      // Create file array
      /////////////////////

      switch (m_spectrumFile.Type)
      {
      // The file type is checked only here, after packing, so an unsupported type still runs the
      // whole packing pass first. SNA takes 2 off decompressRomPointer.
      case FileProgram.FileType.TYPE_SNAPSHOT_SNA:
         decompressRomPointer = decompressRomPointer - 2;
         break;

      case FileProgram.FileType.TYPE_SNAPSHOT_Z80:
      case FileProgram.FileType.TYPE_SNAPSHOT_SZX:
         break;

      default:
         return Status.GENERATE_UNSUPPORTED_FORMAT;
      }

      // The 13-byte cut matches the 13 subtracted for this layout in highPageDataSize.
      if (freeRamAreaWithinPage == false || lowAddressHighPageUsed == true)
      {
         decompressRomPointer = decompressRomPointer - 13;
      }

      if (useSpareRomArea == true)
      {
         ramRequired = ramCopyLength;
      }
      else
      {
         ramRequired = 58;
      }

      // 128K mode needs 13 more bytes to hold the two port writes.
      if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
      {
         ramRequired = ramRequired + 13;
      }

      // A 16-bit operand written at the head of the restore block.
      lowAddress = spectrumRomEndAddress + decompressRomPointer;

      if (useSpareRomArea == true)
      {
         dataAddress = SPEC_CHAR_SET_ADDR - (totalLength - 2);     // Format only
      }
      else
      {
         dataAddress = spectrumRomEndAddress;    // Format only
      }

      // Emits one image per bank, in bank order, until lastBankNumber has been written.
      do
      {
         m_imageBytes.Clear();
         isFirstBank = (bankCounter == 0);
         isLastCompressedBlock = (bankCounter == lastBankNumber);

         // The decompressor either ends at the top of the bank or sits just below the ROM
         // character set. In 48K mode, for example, it starts at 16384 - 38 = 16346 or at 15616 -
         // 36 = 15580.
         if (lowAddressHighPageUsed == true || (useSpareRomArea == true && isLastCompressedBlock == true))
         {
            decompressorAddress = SPEC_CHAR_SET_ADDR - (totalLength - 2);
            dataIsInHighPage = true;
         }
         else
         {
            decompressorAddress = BANK_SIZE_16K - totalLength;
            dataIsInHighPage = false;
         }

         // True for later banks that begin with a bank-number byte. The exception is the final
         // ROM-carrying bank and the single high-page layout.
         pageByteFirst = (lowAddressHighPageUsed == false &&
                          (includeSpectrumRom == false || isLastCompressedBlock == false) &&
                          isFirstBank == false);
         if (pageByteFirst == true)
         {
            // For a bank that begins with its bank-number byte, the page byte is stored apart from
            // the records, so the data start one byte later.
            compressedDataAddress = decompressorAddress - compressedImageByteArray[bankCounter].Count + 1;
         }
         else
         {
            compressedDataAddress = decompressorAddress - compressedImageByteArray[bankCounter].Count;
         }

         if (lowAddressHighPageUsed == true)
         {
            // Three bytes carrying spareCodeAddress, followed by ROM bytes from offset 8 up to
            // spareCodeAddress.
            AppendHexBytes(0xC3);
            AppendInteger(spareCodeAddress);
            m_imageBytes.AddRange(spectrumRomBytes.GetRange(8, spareCodeAddress - 8));
         }
         else if (isLastCompressedBlock == true)
         {
            if (useSpareRomArea == true)
            {
               // With the spare area in use, the last bank keeps the ROM up to
               // spectrumRomEndAddress, and the ROM tail is added after the decompressor.
               m_imageBytes.AddRange(spectrumRomBytes.GetRange(0, spectrumRomEndAddress));
            }
            else if (includeSpectrumRom == true)
            {
               m_imageBytes.AddRange(spectrumRomBytes);
            }
         }

         if (isFirstBank == true)
         {
            // Fixed startup bytes shared by every snapshot, followed by one of three mode-specific
            // blocks.
            AppendHexBytes(0x3E, 0x08);
            AppendHexBytes(0xF3);
            AppendHexBytes(0xD3, 0xFE);
            AppendHexBytes(0x18, 0x03);
            AppendHexBytes(0xFF, 0xFF, 0xFF);
            AppendHexBytes(0x21, 0x00, 0x40);
            AppendHexBytes(0x75);
            AppendHexBytes(0x11, 0x01, 0x40);
            AppendHexBytes(0x01, 0x35, 0x82);
            AppendHexBytes(0xED, 0xB0);

            // A snapshot in SPEC_16K mode uses this variant only when ramSize is below 49152;
            // otherwise it falls through to the last branch with the non-48K modes.
            if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_16K && ramSize < SPEC_BANK_RAM)
            {
               AppendHexBytes(0x01, 0xFD, 0x7F);
               AppendHexBytes(0x3E, 0x30);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x21, 0x00, 0x40);
               AppendHexBytes(0x75);
               AppendHexBytes(0x11, 0x01, 0x40);
               AppendHexBytes(0x01, 0xFF, 0x3F);
               AppendHexBytes(0xED, 0xB0);
            }
            else if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_48K)
            {
               AppendHexBytes(0x01, 0xFD, 0x7F);
               AppendHexBytes(0x3E, 0x10);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x3E, 0xA5);
               AppendHexBytes(0x21, 0xFF, 0xFF);
               AppendHexBytes(0x77);
               AppendHexBytes(0xBE);
               AppendHexBytes(0x28, 0x66);
               AppendHexBytes(0x3E, 0x06);
               AppendHexBytes(0x21, 0x44, 0x00);
               AppendHexBytes(0x16, 0x49);
               AppendHexBytes(0x01, 0x0C, 0x00);
               AppendHexBytes(0x1E, 0x89);
               AppendHexBytes(0xED, 0xB0);
               AppendHexBytes(0x14);
               AppendHexBytes(0x3D);
               AppendHexBytes(0x20, 0xF5);
               AppendHexBytes(0x21, 0x89, 0x59);
               AppendHexBytes(0x0E, 0x0C);
               AppendHexBytes(0x36, 0xC7);
               AppendHexBytes(0x23);
               AppendHexBytes(0x0D);
               AppendHexBytes(0x20, 0xFA);
               AppendHexBytes(0x76);
               AppendHexBytes(0x7C, 0x7E, 0x3C, 0x42, 0x3E, 0x7C, 0x7E, 0x3C, 0x00, 0x08, 0x3C, 0x44);
               AppendHexBytes(0x42, 0x40, 0x42, 0x42, 0x08, 0x42, 0x40, 0x40, 0x00, 0x18, 0x42, 0x48);
               AppendHexBytes(0x42, 0x7C, 0x42, 0x42, 0x08, 0x42, 0x7C, 0x3C, 0x00, 0x28, 0x3C, 0x70);
               AppendHexBytes(0x7C, 0x40, 0x52, 0x42, 0x08, 0x7C, 0x40, 0x02, 0x00, 0x48, 0x42, 0x48);
               AppendHexBytes(0x44, 0x40, 0x4A, 0x42, 0x08, 0x44, 0x40, 0x42, 0x00, 0x7E, 0x42, 0x44);
               AppendHexBytes(0x42, 0x7E, 0x3C, 0x3C, 0x3E, 0x42, 0x7E, 0x3C, 0x00, 0x08, 0x3C, 0x42);
               AppendHexBytes(0x01, 0xFD, 0x7F);
               AppendHexBytes(0x3E, 0x30);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x21, 0x00, 0x40);
               AppendHexBytes(0x75);
               AppendHexBytes(0x11, 0x01, 0x40);
               AppendHexBytes(0x01, 0xFF, 0xBF);
               AppendHexBytes(0xED, 0xB0);
            }
            else
            {
               AppendHexBytes(0x01, 0xFD, 0x7F);
               AppendHexBytes(0x3E, 0x10);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x21, 0x00, 0x5B);
               AppendHexBytes(0x36, 0xA5);
               AppendHexBytes(0x3E, 0x15);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x3A, 0x00, 0xDB);
               AppendHexBytes(0xFE, 0xA5);
               AppendHexBytes(0x28, 0x6C);
               AppendHexBytes(0x3E, 0x06);
               AppendHexBytes(0x21, 0x4B, 0x00);
               AppendHexBytes(0x16, 0x49);
               AppendHexBytes(0x01, 0x0D, 0x00);
               AppendHexBytes(0x1E, 0x89);
               AppendHexBytes(0xED, 0xB0);
               AppendHexBytes(0x14);
               AppendHexBytes(0x3D);
               AppendHexBytes(0x20, 0xF5);
               AppendHexBytes(0x21, 0x89, 0x59);
               AppendHexBytes(0x0E, 0x0D);
               AppendHexBytes(0x36, 0xC7);
               AppendHexBytes(0x23);
               AppendHexBytes(0x0D);
               AppendHexBytes(0x20, 0xFA);
               AppendHexBytes(0x76);
               AppendHexBytes(0x7C, 0x7E, 0x3C, 0x42, 0x3E, 0x7C, 0x7E, 0x3C, 0x00, 0x18, 0x3C, 0x3C, 0x44);
               AppendHexBytes(0x42, 0x40, 0x42, 0x42, 0x08, 0x42, 0x40, 0x40, 0x00, 0x28, 0x42, 0x42, 0x48);
               AppendHexBytes(0x42, 0x7C, 0x42, 0x42, 0x08, 0x42, 0x7C, 0x3C, 0x00, 0x08, 0x02, 0x3C, 0x70);
               AppendHexBytes(0x7C, 0x40, 0x52, 0x42, 0x08, 0x7C, 0x40, 0x02, 0x00, 0x08, 0x3C, 0x42, 0x48);
               AppendHexBytes(0x44, 0x40, 0x4A, 0x42, 0x08, 0x44, 0x40, 0x42, 0x00, 0x08, 0x40, 0x42, 0x44);
               AppendHexBytes(0x42, 0x7E, 0x3C, 0x3C, 0x3E, 0x42, 0x7E, 0x3C, 0x00, 0x3E, 0x7E, 0x3C, 0x42);
               AppendHexBytes(0x3E, 0x08);
               AppendHexBytes(0x3D);
               AppendHexBytes(0x01, 0xFD, 0x7F);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x21, 0x00, 0xC0);
               AppendHexBytes(0x75);
               AppendHexBytes(0x11, 0x01, 0xC0);
               AppendHexBytes(0x01, 0xFF, 0x3F);
               AppendHexBytes(0xED, 0xB0);
               AppendHexBytes(0xA7);
               AppendHexBytes(0x20, 0xEB);
            }

            if (lowAddressHighPageUsed == false)
            {
               // Its three operands are decompressEndAddress, freeSpaceLim1 and ramCopyLength, so
               // it links the helper code to the zero run FindFreeSpace found.
               AppendHexBytes(0x21);
               AppendInteger(decompressEndAddress);
               AppendHexBytes(0x11);
               AppendInteger(freeSpaceLim1);
               AppendHexBytes(0x01);
               AppendInteger(ramCopyLength);
               AppendHexBytes(0xED, 0xB0);
            }

            AppendHexBytes(0x3E);
            // The border byte is 8 plus the snapshot border value, for example 10 for border
            // colour 2.
            AppendHexBytes((byte)(8 + m_spectrumFile.m_borderColour));
            AppendHexBytes(0xD3, 0xFE);
            AppendHexBytes(0xC3);
            AppendInteger(decompressorAddress);

            // Operands here are decompressorAddress and dataAddress, with rom[0] as a compared
            // byte.
            if (lowAddressHighPageUsed == false)
            {
               AppendHexBytes(0x7B);
               AppendHexBytes(0x21, 0x00, 0x00);
               AppendHexBytes(0x44);
               AppendHexBytes(0xBE);
               AppendHexBytes(0x20, 0xFC);
               AppendHexBytes(0x10, 0xFB);
               AppendHexBytes(0xFE);
               AppendHexBytes(rom[0]);
               AppendHexBytes(0xC2);
               AppendInteger(decompressorAddress);
               AppendHexBytes(0xC3);
               AppendInteger(dataAddress);
            }
         }

         // The restore block goes into exactly one bank: the single high-page bank, bank 0 when
         // the spare area is unused, or the last bank when it is used.
         if (lowAddressHighPageUsed == true ||
             (isFirstBank == true && useSpareRomArea == false) ||
             (isLastCompressedBlock == true && useSpareRomArea == true))
         {
            AppendHexBytes(0x31);
            AppendInteger(lowAddress);

            //
            // Restore registers
            //

            AppendHexBytes(0xF1);
            AppendHexBytes(0x08);
            AppendHexBytes(0x21);
            AppendInteger(m_spectrumFile.m_regHL_);
            AppendHexBytes(0x01);
            AppendInteger(m_spectrumFile.m_regBC_);
            AppendHexBytes(0x11);
            AppendInteger(m_spectrumFile.m_regDE_);
            AppendHexBytes(0xD9);
            // One of three fixed byte pairs, chosen by m_intIM: 0, 1, or any other value.
            if (m_spectrumFile.m_intIM == 0)
            {
               AppendHexBytes(0xED, 0x46);
            }
            else if (m_spectrumFile.m_intIM == 1)
            {
               AppendHexBytes(0xED, 0x56);
            }
            else
            {
               AppendHexBytes(0xED, 0x5E);
            }
            AppendHexBytes(0x3E);
            AppendHexBytes((byte)m_spectrumFile.m_regI);
            AppendHexBytes(0xED, 0x47);
            AppendHexBytes(0xDD, 0x21);
            AppendInteger(m_spectrumFile.m_regIX);
            AppendHexBytes(0xFD, 0x21);
            AppendInteger(m_spectrumFile.m_regIY);

            if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
            {
               // 128K mode also writes the saved m_portFFFD and m_port7FFD values.
               AppendHexBytes(0x3E);
               AppendHexBytes((byte)m_spectrumFile.m_portFFFD);
               AppendHexBytes(0x01, 0xFD, 0xFF);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x3E);
               AppendHexBytes((byte)m_spectrumFile.m_port7FFD);
               AppendHexBytes(0x06, 0x7F);
               AppendHexBytes(0xED, 0x79);
            }

            // Emitted only when the zero run lies within the RAM size and the code is not in the
            // spare area. Its operands are freeSpaceLim1, freeSpaceLim1 + 1 and ramRequired - 1.
            if (freeRamAreaWithinPage == true && lowAddressHighPageUsed == false)
            {
               AppendHexBytes(0x21);
               AppendInteger(freeSpaceLim1);
               AppendHexBytes(0x36, 0x00);
               AppendHexBytes(0x11);
               AppendInteger(freeSpaceLim1 + 1);
               AppendHexBytes(0x01);
               AppendInteger(ramRequired - 1);
               AppendHexBytes(0xED, 0xB0);
            }

            AppendHexBytes(0x01);
            AppendInteger(m_spectrumFile.m_regBC);
            AppendHexBytes(0x11);
            AppendInteger(m_spectrumFile.m_regDE);
            AppendHexBytes(0x21);
            AppendInteger(m_spectrumFile.m_regHL);
            AppendHexBytes(0x3E);

            // The top bit of R is kept, and the low seven bits are lowered by 4 with wraparound.
            // Example: 0x82 gives 0x80 | 0x7E = 0xFE, and 0x05 gives 0x01.
            byte r1 = (byte)(m_spectrumFile.m_regR & 0x80);
            byte r2 = (byte)(m_spectrumFile.m_regR & 0x7F);
            r2 = (byte)((r2 - 4) & 0x7F);
            if (r2 < 0)
            {
               r2 |= 0x80;
            }

            r2 |= r1;
            AppendHexBytes(r2);

            AppendHexBytes(0xED, 0x4F);
            AppendHexBytes(0xF1);
            AppendHexBytes(0x31);
            AppendInteger(m_spectrumFile.m_regSP);

            // One of two bytes, chosen by the saved IFF1 flag.
            if (m_spectrumFile.m_intIFF1 != true)
            {
               AppendHexBytes(0xF3);
            }
            else
            {
               AppendHexBytes(0xFB);
            }

            if (m_spectrumFile.Type == FileProgram.FileType.TYPE_SNAPSHOT_Z80 ||
                m_spectrumFile.Type == FileProgram.FileType.TYPE_SNAPSHOT_SZX)
            {
               AppendHexBytes(0xC3);
               AppendInteger(m_spectrumFile.m_regPC);
            }
            else if (m_spectrumFile.Type == FileProgram.FileType.TYPE_SNAPSHOT_SNA)
            {
               AppendHexBytes(0xC9);
            }
            else
            {
               return Status.GENERATE_UNSUPPORTED_FORMAT;
            }

            // AF' and then AF follow the code as two little-endian data words.
            AppendInteger(m_spectrumFile.m_regAF_);
            AppendInteger(m_spectrumFile.m_regAF);
         }

         /////////////////////
         // 255 Bytes/Filler
         /////////////////////

         if (isLastCompressedBlock == false || includeSpectrumRom == false || useSpareRomArea == true)
         {
            if (pageByteFirst == false)
            {
               // Padding puts the records so they end right before the decompressor. Example: 400
               // code bytes, 1000 record bytes and a decompressor at 16346 give 14946 bytes of
               // 0xFF.
               totalBlockSize = decompressorAddress - m_imageBytes.Count - compressedImageByteArray[bankCounter].Count;
               for (i2 = 0; i2 < totalBlockSize; i2++)
               {
                  AppendHexBytes(0xFF);
               }

               m_imageBytes.AddRange(compressedImageByteArray[bankCounter]);
            }
            else
            {
               // The page byte goes right after the code, and padding plus the remaining records
               // still end at decompressorAddress.
               AppendHexBytes(compressedImageByteArray[bankCounter][0]);
               totalBlockSize = decompressorAddress - m_imageBytes.Count - (compressedImageByteArray[bankCounter].Count - 1);

               for (i2 = 0; i2 < totalBlockSize; i2++)
               {
                  AppendHexBytes(0xFF);
               }

               m_imageBytes.AddRange(compressedImageByteArray[bankCounter].GetRange(1, compressedImageByteArray[bankCounter].Count - 1));
            }

            // Decompressor operands are compressedDataAddress and either the next bank's paging
            // byte with freeSpaceLim1, or spectrumRomEndAddress for data in the high page.
            AppendHexBytes(0x21);
            AppendInteger(compressedDataAddress);
            AppendHexBytes(0x7E);                     // 126
            AppendHexBytes(0xFE);                     // 254
            AppendHexBytes(0x80);                     // 128

            if (dataIsInHighPage == false)
            {
               AppendHexBytes(0x1E);
               AppendHexBytes(pagingInformation[bankCounter + 1]);
               AppendHexBytes(0xD2);
               AppendInteger(freeSpaceLim1);
            }
            else
            {
               AppendHexBytes(0xD2);
               AppendInteger(spectrumRomEndAddress);
            }

            if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
            {
               AppendHexBytes(0xE6, 0x07);   // Memory bank 2
               AppendHexBytes(0x20, 0x1C);
               AppendHexBytes(0x7E);         // Look for memory bank 5 next time if set
            }

            AppendHexBytes(0x23);
            AppendHexBytes(0x5E);
            AppendHexBytes(0x23);
            AppendHexBytes(0x56);
            AppendHexBytes(0x23);
            AppendHexBytes(0x4E);
            AppendHexBytes(0x23);
            AppendHexBytes(0x46);
            AppendHexBytes(0x23);
            AppendHexBytes(0xE6, 0x08);
            AppendHexBytes(0x20, 0x04);
            AppendHexBytes(0xED, 0xB0);
            if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
            {
               if (dataIsInHighPage == false)
               {
                  AppendHexBytes(0x18, 0xE2);
               }
               else
               {
                  AppendHexBytes(0x18, 0xE4);
               }
            }
            else
            {
               if (dataIsInHighPage == false)
               {
                  AppendHexBytes(0x18, 0xE7);
               }
               else
               {
                  AppendHexBytes(0x18, 0xE9);
               }
            }

            AppendHexBytes(0xED, 0xA0);
            AppendHexBytes(0x2B);
            AppendHexBytes(0x78);
            AppendHexBytes(0xB1);
            AppendHexBytes(0x20, 0xF9);
            AppendHexBytes(0x23);

            if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
            {
               if (dataIsInHighPage == false)
               {
                  AppendHexBytes(0x18, 0xD8);
               }
               else
               {
                  AppendHexBytes(0x18, 0xDA);
               }
            }
            else
            {
               if (dataIsInHighPage == false)
               {
                  AppendHexBytes(0x18, 0xDD);
               }
               else
               {
                  AppendHexBytes(0x18, 0xDF);
               }
            }

            if (m_spectrumFile.m_specMode == FileProgram.SpecMode.SPEC_128K)
            {
               AppendHexBytes(0x01, 0xFD, 0x7F);
               AppendHexBytes(0xED, 0x79);
               AppendHexBytes(0x18, 0xDD);
            }
         }

         // In the ROM-area layouts the image ends with the ROM from 15616 onward, directly above
         // the decompressor.
         if (lowAddressHighPageUsed == true || (isLastCompressedBlock == true && useSpareRomArea == true))
         {
            m_imageBytes.AddRange(spectrumRomBytes.GetRange(SPEC_CHAR_SET_ADDR, spectrumRomBytes.Count - SPEC_CHAR_SET_ADDR));
         }

         // Every image must come out at exactly 16384 bytes; any miscount in the sizes above
         // surfaces here as GENERATE_ERROR.
         if (m_imageBytes.Count != BANK_SIZE_16K)
         {
            return Status.GENERATE_ERROR;
         }

         pageBanks.Add(m_imageBytes.ToArray());
         bankCounter++;
      } while (isLastCompressedBlock == false);

      return Status.GENERATE_SUCCESS;
   }

   /// <summary>
   /// Scans the first ramSize bytes of the RAM list downward for the highest run of spaceRequired
   /// zero bytes. It returns both ends as addresses (index + 16384), with lowAddress as the bottom
   /// of the run and highAddress as its top.
   /// </summary>
   private bool FindFreeSpace(List<byte> programBytesList, int ramSize, int spaceRequired,
                              ref int lowAddress, ref int highAddress)
   {
      int contiguousCounter = 0;
      int contiguousFound   = 0;
      int i1;
      bool foundStartPos = false;

      // The scan stops above index spaceRequired, so the lowest spaceRequired bytes are never
      // examined.
      for (i1 = ramSize; i1 > spaceRequired; i1--)
      {
         if (programBytesList[i1 - 1] == 0)
         {
            if (foundStartPos == false)
            {
               foundStartPos = true;
               // A non-zero byte ends a run, so highAddress is reset whenever a new run of zeros
               // starts.
               highAddress   = i1 + SPEC_START_RAM - 1;
               if (spaceRequired == 1)
               {
                  lowAddress = highAddress;
                  return true;
               }
               else
               {
                  contiguousCounter = 1;
               }
            }
            else
            {
               contiguousCounter += 1;
               if (contiguousCounter >= spaceRequired)
               {
                  // Example with ramSize 49152 and spaceRequired 85, where the top 85 bytes are
                  // zero: highAddress is 65535 and lowAddress is 65451.
                  lowAddress = i1 + SPEC_START_RAM - 1;
                  return true;
               }
            }
         }
         else
         {
            foundStartPos = false;
            if (contiguousCounter > contiguousFound)
            {
               contiguousFound = contiguousCounter;
            }
         }
      }

      return false;
   }

   /// <summary>
   /// Walks down from highAddress while the byte below is 0xFF and returns the first address of the
   /// spare run. Example: if index 14999 is the highest non-0xFF byte, it returns 15001. If no such
   /// byte exists down to 14446, it returns 14446.
   /// </summary>
   private int FindSpareRomSpace(byte[] ROMBytes, int highAddress)
   {
      for (int i1 = highAddress; i1 >= SPEC_SPARE_ROM_START_ADDR; i1--)
      {
         if (ROMBytes[i1 - 1] != 0xFF)
         {
            return i1 + 1;
         }
      }
      return SPEC_SPARE_ROM_START_ADDR;
   }

   /// <summary>
   /// Encodes memoryBytes as records, each a type byte, a 16-bit address, a 16-bit length, then
   /// data. Literal records carry their bytes. Fill records, type 8 plus bank, carry one value.
   /// Zero bytes are never stored, and only the first record of a call carries ramBankNumber, with
   /// later ones using 0. Example: base 16384 and bytes 0,0, then eight 5s, then 1 yield a fill
   /// record at 16386 of length 8 with value 5, then a fill record at 16394 of length 1 with value
   /// 1.
   /// </summary>
   private List<byte> CompressProgram(int baseAddress, byte ramBankNumber, List<byte> memoryBytes)
   {
      List<byte> compressedImageByteArray = new List<byte>();
      byte byteBeingEvaluated;
      bool compress;
      bool foundStartOfBlock = false;
      int  noContiguousBytes = 0;
      int  startOfBlock = 0;
      byte valueToCompress = 0;

      int i2 = 1;
      byte activeRamBankNumber = ramBankNumber;
      // i2 is 1-based, so memoryBytes[i2 - 1] is the current byte and addresses use baseAddress +
      // index.
      for (i2 = 1; i2 <= memoryBytes.Count; i2++)
      {
         byteBeingEvaluated = memoryBytes[i2 - 1];

         if (foundStartOfBlock == false)
         {
            if (byteBeingEvaluated != 0)
            {
               foundStartOfBlock = true;
               startOfBlock = i2;
               noContiguousBytes = 1;
               valueToCompress = byteBeingEvaluated;
            }
         }
         else
         {
            if (byteBeingEvaluated != valueToCompress)
            {
               // A run is cut out when it is over 6 zeros, over 6 bytes starting the block, or
               // over 11 bytes after literal data. Shorter runs stay in the literal.
               if ((noContiguousBytes > 6 && valueToCompress == 0) ||
                   (noContiguousBytes > 6 && i2 - noContiguousBytes - startOfBlock == 0) ||
                   (noContiguousBytes > 11 && i2 - noContiguousBytes - startOfBlock > 0))
               { 
                  compress = true;
               }
               else
               {
                  compress = false;
               }

               if (compress == true)
               {
                  // i2 - noContiguousBytes - startOfBlock is the count of literal bytes before the
                  // run.
                  if (i2 - noContiguousBytes - startOfBlock > 0)
                  {
                     compressedImageByteArray.Add(activeRamBankNumber);
                     compressedImageByteArray.Add((byte)(startOfBlock + baseAddress - 1 & 0xFF));
                     compressedImageByteArray.Add((byte)(startOfBlock + baseAddress - 1 >> 8));
                     compressedImageByteArray.Add((byte)((i2 - noContiguousBytes - startOfBlock) & 0xFF));
                     compressedImageByteArray.Add((byte)((i2 - noContiguousBytes - startOfBlock) >> 8));
                     compressedImageByteArray.AddRange(memoryBytes.GetRange(startOfBlock - 1, i2 - noContiguousBytes - startOfBlock));
                     activeRamBankNumber = 0;
                  }

                  if (valueToCompress != 0)
                  {
                     compressedImageByteArray.Add((byte)(8 + activeRamBankNumber));
                     compressedImageByteArray.Add((byte)((i2 - noContiguousBytes + baseAddress - 1) & 0xFF));
                     compressedImageByteArray.Add((byte)((i2 - noContiguousBytes + baseAddress - 1) >> 8));
                     compressedImageByteArray.Add((byte)(noContiguousBytes & 0xFF));
                     compressedImageByteArray.Add((byte)(noContiguousBytes >> 8));
                     compressedImageByteArray.Add(valueToCompress);
                     activeRamBankNumber = 0;
                  }

                  // After a zero run, scanning drops back to skipping zeros until the next
                  // non-zero byte.
                  if (byteBeingEvaluated != 0)
                  {
                     startOfBlock = i2;
                     noContiguousBytes = 1;
                     valueToCompress = byteBeingEvaluated;
                  }
                  else
                  {
                     startOfBlock = 0;
                     noContiguousBytes = 0;
                     valueToCompress = 0;
                     foundStartOfBlock = false;
                  }
               }
               else
               {
                  // A run too short to compress is absorbed into the literal, and counting
                  // restarts at the new value.
                  valueToCompress = byteBeingEvaluated;
                  noContiguousBytes = 1;
               }
            }
            else
            {
               noContiguousBytes++;
            }
         }
      }

      // After the loop, i2 is memoryBytes.Count + 1, so the same arithmetic flushes the last
      // block. A trailing non-zero run is stored as a fill record even if it is one byte, and a
      // trailing zero run is dropped.
      if (foundStartOfBlock == true)
      {
         if (i2 - noContiguousBytes - startOfBlock > 0)
         {
            compressedImageByteArray.Add(activeRamBankNumber);
            compressedImageByteArray.Add((byte)(startOfBlock + baseAddress - 1 & 0xFF));
            compressedImageByteArray.Add((byte)(startOfBlock + baseAddress - 1 >> 8));
            compressedImageByteArray.Add((byte)((i2 - noContiguousBytes - startOfBlock) & 0xFF));
            compressedImageByteArray.Add((byte)((i2 - noContiguousBytes - startOfBlock) >> 8));
            compressedImageByteArray.AddRange(memoryBytes.GetRange(startOfBlock - 1, i2 - noContiguousBytes - startOfBlock));
            activeRamBankNumber = 0;
         }

         if (valueToCompress != 0)
         {
            compressedImageByteArray.Add((byte)(8 + activeRamBankNumber));
            compressedImageByteArray.Add((byte)((i2 - noContiguousBytes + baseAddress - 1) & 0xFF));
            compressedImageByteArray.Add((byte)((i2 - noContiguousBytes + baseAddress - 1) >> 8));
            compressedImageByteArray.Add((byte)(noContiguousBytes & 0xFF));
            compressedImageByteArray.Add((byte)(noContiguousBytes >> 8));
            compressedImageByteArray.Add(valueToCompress);
            activeRamBankNumber = 0;
         }
      }

      return (compressedImageByteArray);
   }

   /// <summary>
   /// Every overload appends to m_imageBytes in argument order.
   /// </summary>
   private void AppendHexBytes(byte b)
   {
      m_imageBytes.Add(b);
   }

   private void AppendHexBytes(byte b1, byte b2)
   {
      AppendHexBytes(b1);
      AppendHexBytes(b2);
   }

   private void AppendHexBytes(byte b1, byte b2, byte b3)
   {
      AppendHexBytes(b1);
      AppendHexBytes(b2);
      AppendHexBytes(b3);
   }

   private void AppendHexBytes(byte b1, byte b2, byte b3, byte b4)
   {
      AppendHexBytes(b1);
      AppendHexBytes(b2);
      AppendHexBytes(b3);
      AppendHexBytes(b4);
   }

   /// <summary>
   /// Writes the value's low byte and then bits 8 to 15, so only 16 bits reach the image.
   /// </summary>
   private void AppendInteger(int w)
   {
      AppendHexBytes((byte)(w & 0xFF));
      AppendHexBytes((byte)(w >> 8));
   }

   private void AppendHexBytes(byte b1, byte b2, byte b3, byte b4, byte b5, byte b6,
                               byte b7, byte b8, byte b9, byte b10, byte b11, byte b12)
   {
      AppendHexBytes(b1, b2, b3, b4);
      AppendHexBytes(b5, b6, b7, b8);
      AppendHexBytes(b9, b10, b11, b12);
   }

   private void AppendHexBytes(byte b1, byte b2, byte b3, byte b4, byte b5, byte b6,
                               byte b7, byte b8, byte b9, byte b10, byte b11, byte b12,
                               byte b13)
   {
      AppendHexBytes(b1, b2, b3, b4, b5, b6, b7, b8, b9, b10, b11, b12);
      AppendHexBytes(b13);
   }
}
}
