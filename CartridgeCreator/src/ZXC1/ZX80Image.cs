using System;
using System.Collections.Generic;
using System.Linq;

namespace CartridgeCreator.ZXC1
{
    // --------------------------------------------------------------------
    // Class: ZX80Image
    // --------------------------------------------------------------------
    // This class generates a set of 16K ROM images, one for each RAM bank
    // required for storage of the ZX80 file to be loaded. ZX81Image derives
    // from it and replaces only ProgramBytes and AppendReturnToRomCode.
    // --------------------------------------------------------------------
    internal class ZX80Image
    {
        // return codes used to identify the outcome of attempts to generate
        // one of more image files.
        public enum Status
        {
            GENERATE_SUCCESS = 0,       // generation of the image(s) was successful
            GENERATE_NO_FREE_ROM = 1,   // no free space in the ROM image
            GENERATE_NO_FREE_RAM = 2,   // the available RAM is not big enough
            GENERATE_ERROR = 3,         // the generation failed for other reasons
            GENERATE_TOO_LARGE = 4,     // too many RAM pages
            GENERATE_ROM_NOT_FOUND = 5  // the ROM specified could not be retrieved
        }

        // constants: addresses, sizes, bytes
        private const int END_OF_ROM_ADDR = 4091; // last byte of an original ROM
        private const int SYSVARS_ADDR = 16384;   // SYSVARS start in the ZX80
        private const int SYSVAR_ELINE = 16394;   // base address for ELINE sysvar
        private const int BASIC_PROG_ADDR = 16424;// BASIC prog. start in the ZX80
        private const int SYSVARS_SIZE = 40;      // size of SYSVARS in bytes
        private const int STACK_SIZE = 2;         // amount of stack required
        private const int STACK_SIZE_AUTO_RUN = 6;// amount of stack when AUTO_RUN
        private const int MAX_NUMBER_OF_BANKS = 4;// largest number of pages allowed
        private const int BANK_SIZE_16K = 0x4000; // size of one ZX80 RAM bank
        // end of constants

        // private data members
        private FileZX80 m_zx80File;                               // ZX80 file to be processed
        private FileROMImage m_zx80Rom;                            // ROM file to be processed
        private List<byte> m_imageBytes = new List<byte>();        // holds current generated ROM image
        // end of private data members


        //  FUNCTION: ZX80Image(FileZX80, FileROMImage)
        // --------------------------------------------------------------------
        //  PURPOSE: Constructor of this class.
        // --------------------------------------------------------------------
        //  INPUT: zx80File: the ZX80 program that is to be converted.
        //  zx80Rom: the file object for the ROM that will be used.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        public ZX80Image(FileZX80 zx80File, FileROMImage zx80Rom)
        {
            // save details
            m_zx80File = zx80File;
            m_zx80Rom = zx80Rom;
        }
        // --------------------------------------------------------------------
        //  End: ZX80Image(FileZX80, FileROMImage)
        // --------------------------------------------------------------------

        //  FUNCTION: DetermineBanksRequired(int, int, bool, ref int)
        // --------------------------------------------------------------------
        //  PURPOSE: Calculates the number of 16K banks required for the ZX80 file.
        // --------------------------------------------------------------------
        //  INPUT: ramSize: the size of the RAM available to the ZX80.
        //  autoRunLineNumber: if the program should automatically run on load
        //                      this is the line that execution will commence.
        //  useSpareArea: the spare part of ROM is to be utilised for code.
        // --------------------------------------------------------------------
        //  OUTPUT: numberOfBanksRequired: the number of banks calculated as being
        //                                 required.
        // --------------------------------------------------------------------
        //  RETURNS: Status: GENERATE_SUCCESS on success, an error code otherwise.
        // --------------------------------------------------------------------
        public Status DetermineBanksRequired(int ramSize, int autoRunLineNumber, bool useSpareArea, ref int numberOfBanksRequired)
        {
            // Stays GENERATE_ERROR if GenerateImage throws, so any unexpected exception during a
            // trial run is reported as a plain error.
            Status result = Status.GENERATE_ERROR;

            // wrap in a try/catch here since we simply want odd cases to 'fail'
            // gracefully by default instead of forcing explicit fail cases everywhere
            try
            {
                // Throwaway list: a full generation is run only to count the banks, and the images
                // it builds are discarded.
                List<byte[]> tempBanks = new List<byte[]>();
                result = GenerateImage(ramSize, autoRunLineNumber, useSpareArea, tempBanks);
                // Reached only if GenerateImage returns normally; after an exception the caller's
                // numberOfBanksRequired is left as it was.
                numberOfBanksRequired = tempBanks.Count;
            }
            catch
            {
                // do nothing
            }

            return result;
        }
        // --------------------------------------------------------------------
        //  End: DetermineBanksRequired(int, int, bool, ref int)
        // --------------------------------------------------------------------

        //  FUNCTION: GenerateImage(int, int, bool, List<byte[]>)
        // --------------------------------------------------------------------
        //  PURPOSE: Generates bank files for loading of the ZX80 file.
        // --------------------------------------------------------------------
        //  INPUT: ramSize: the size of the RAM available to the ZX80.
        //  autoRunLineNumber: if the program should automatically run on load
        //                      this is the line that execution will commence.
        //  useSpareRomArea: the spare part of ROM is to be utilised for code.
        // --------------------------------------------------------------------
        //  OUTPUT: pageBanks: the generated bank images.
        // --------------------------------------------------------------------
        //  RETURNS: Status: GENERATE_SUCCESS on success, an error code otherwise.
        // --------------------------------------------------------------------
        public Status GenerateImage(int ramSize, int autoRunLineNumber, bool useSpareRomArea, List<byte[]> pageBanks)
        {
            // some declarations
            byte[] RAMBankNumber = new byte[5];             // RAM bank number recorded for each bank
            // Reset for each pass of the distribution loop; the value from the last pass also
            // decides cartFirst after the loop.
            bool swapFlag = false;                          // the remaining blocks are kept in the spare ROM area
            int swapInASide = 0;                            // size of the spare ROM area
            int swapIn = 0;                                 // start address of the spare ROM area
            int memBlockLength = 0;                         // free space left in the current bank
            int startAddress;                               // start address of the block being split
            int blockLength;                                // length of the block being split
            int blockDataLength;                            // bytes stored after the header of that block
            byte blockType;                                 // header byte of that block
            int tempBlockLength;                            // length of the part kept in the current bank
            int startAddressInc;                            // start address of the split-off part
            int remainingLength;                            // length of the split-off part
            int loaderSize;                                 // space reserved for the loader in the first bank
            int loaderOffset;                               // offset of the loader code
            int programStart;                               // start address of the program
            int programStartMachineCode = 0;                // source address for the first bank copy
            int postLoaderStart;                            // address to continue at after the blocks are copied
            int autorunCodeLength;                          // number of bytes needed to auto-run the PROG
            bool cartFirst;     // set to true if everything fits into the spare ROM area of the first bank
            bool cartLast;      // set to true for the last bank
            bool isFirstBank;   // set to true for the first bank
            bool intermediateBank; // set to true for a bank that is neither the first nor the last
            int lastROMBorrow = 0; // spare ROM space available to the first bank
            // Holds a byte count while the blocks are distributed, then is reused as the jump
            // target after loading.
            int secondBankStart = 0; // spare ROM space available to later banks; then the address to continue at
            int copyTempLastBytesAddress; // address of the block copier in the bank
            bool copyTempLastBytes; // the block copier ends the loading
            int bankCounter;            // index of the last bank
            int currentImageFillCount;  // size of the area reserved below 49152
            int reservedAreaAddress;    // start of the area reserved below 49152
            int blockDataAddress;       // address of the block data in the bank
            List<byte> byteBlock;       // utility list

            // program blocks are parsed in the order of the program listing as they are saved; for each
            // bank a new list is generated
            List<byte>[] programBlocksPerBank = new List<byte>[5];
            for (int j = 0; j <= MAX_NUMBER_OF_BANKS; j++)
            {
                programBlocksPerBank[j] = new List<byte>();
            }

            // get a reference to the ROM
            byte[] ROM;
            try
            {
                // Any failure to read the ROM is reported as GENERATE_ROM_NOT_FOUND rather than as
                // a general error.
                m_zx80Rom.FileData(out ROM);
            }
            catch
            {
                return Status.GENERATE_ROM_NOT_FOUND;
            }

            // Copied into a list so that GetRange can slice the kept ROM contents into each image.
            List<byte> ROMBytes = ROM.ToList();

            // calculate the required size of auto run code by generating it once
            m_imageBytes.Clear();
            AppendReturnToRomCode(0, autoRunLineNumber);
            autorunCodeLength = m_imageBytes.Count;

            // if spare ROM area is used, calculate available storage in ROM
            if (useSpareRomArea)
            {
                // determine first address of spare ROM area
                swapIn = FindSpareRomSpace(ROM);
                swapInASide = BANK_SIZE_16K - swapIn;
                // Rejects a spare area too small for the block copier, the return-to-ROM code
                // and the terminator.
                if (swapInASide < 38 + autorunCodeLength + 1)
                {
                    return Status.GENERATE_NO_FREE_ROM;
                }
            }

            // top of the RAM available to the ZX80
            int stackAdr = SYSVARS_ADDR + ramSize;

            // reserve space below 49152
            if (!useSpareRomArea)
            {
                // Without the spare ROM area, the return-to-ROM code is copied below 49152 with
                // the loader and needs room there.
                currentImageFillCount = 18 + autorunCodeLength;
            }
            else
            {
                currentImageFillCount = 18;
            }

            // The reserved area ends exactly at 49152 (0xC000), the start of the RAM range that
            // the first bank clears.
            reservedAreaAddress = 49152 - currentImageFillCount;

            // the RAM must not reach the reserved area
            if (stackAdr >= reservedAreaAddress)
            {
                return Status.GENERATE_NO_FREE_RAM;
            }

            // calculate the space available in the spare ROM area
            if (useSpareRomArea)
            {
                // Budget of compressed bytes that may go in the spare area of the first bank,
                // which also holds the loader.
                lastROMBorrow = swapInASide - 36 - 63 - autorunCodeLength - 1;
                // Budget of compressed bytes that may go in the spare area of a later bank.
                secondBankStart = swapInASide - 38 - autorunCodeLength - 1;
            }
            // space reserved for the loader in the first bank
            loaderSize = (SYSVARS_SIZE + 45) + 6 + autorunCodeLength + 1;

            // get program bytes into a usable form
            byte[] programBytes = ProgramBytes(stackAdr);

            // compress the file
            List<byte> programBlocksCompressed = CompressProgram(SYSVARS_ADDR, 0, programBytes);

            // check the file size is greater than 5, otherwise something odd is occurring
            if (programBlocksCompressed.Count <= 5)
            {
                return Status.GENERATE_ERROR;
            }

            // distribute the blocks over the banks
            int thisPages = 0;
            // Each pass either places all remaining blocks and ends, places one whole block, or
            // splits one block across the bank boundary.
            while (programBlocksCompressed.Count > 0)
            {
                swapFlag = false;
                // check whether the remaining blocks fit into the spare ROM area
                if (useSpareRomArea && programBlocksPerBank[thisPages].Count <= 1)
                {
                    if (thisPages == 0 && programBlocksCompressed.Count <= lastROMBorrow)
                    {
                        swapFlag = true;
                    }
                    else if (thisPages > 0 && programBlocksCompressed.Count <= secondBankStart)
                    {
                        swapFlag = true;
                    }
                }

                if (thisPages == 0)
                {
                    loaderOffset = loaderSize;
                }
                else
                {
                    loaderOffset = 0;
                }

                // free space in the current bank
                memBlockLength = 16345 - loaderOffset - programBlocksPerBank[thisPages].Count;

                if (swapFlag || programBlocksCompressed.Count <= memBlockLength)
                {
                    // append to the current bank list and clear the compressed blocks
                    if (programBlocksCompressed.Count > 0)
                    {
                        programBlocksPerBank[thisPages].AddRange(programBlocksCompressed);
                        // terminate the blocks of this bank
                        programBlocksPerBank[thisPages].Add(0x80);
                        programBlocksCompressed.Clear();
                    }

                    // advance the PAGE/BANK reference to the next page (if needed)
                    if (!swapFlag || (swapFlag && thisPages != 0))
                    {
                        if (swapFlag && thisPages > 0)
                        {
                            RAMBankNumber[thisPages] = ROM[0];
                            // Removes the leading marker byte of a spare-area bank.
                            programBlocksPerBank[thisPages].RemoveRange(0, 1);
                        }
                        else
                        {
                            // A trailing bank holding only the 0x80 terminator is opened after the
                            // data banks.
                            thisPages++;
                            if (thisPages > MAX_NUMBER_OF_BANKS)
                            {
                                // Stops before indexing past the five per-bank lists.
                                return Status.GENERATE_TOO_LARGE;
                            }
                            programBlocksPerBank[thisPages].Clear();
                            programBlocksPerBank[thisPages].Add(0x80);
                            RAMBankNumber[thisPages] = ROM[0];
                        }
                    }
                }
                else
                {
                    // the blocks don't fit into the remaining space; take the next block
                    startAddress = programBlocksCompressed[1] + (programBlocksCompressed[2] << 8);
                    blockLength = programBlocksCompressed[3] + (programBlocksCompressed[4] << 8);
                    // a repeated byte block stores its one byte only, whatever its length
                    blockType = programBlocksCompressed[0];
                    blockDataLength = ((blockType & 0x08) == 0x08) ? 1 : blockLength;

                    // The whole block, header included, still fits in this bank.
                    if (5 + blockDataLength <= memBlockLength)
                    {
                        // the whole block fits into this bank
                        programBlocksPerBank[thisPages].AddRange(programBlocksCompressed.GetRange(0, 5 + blockDataLength));
                        programBlocksCompressed.RemoveRange(0, 5 + blockDataLength);
                    }
                    else
                    {
                        // split the block; the first part stays in this bank
                        tempBlockLength = memBlockLength - 5;
                        // The space left can be smaller than a header; in that case nothing of the
                        // block stays in this bank.
                        if (tempBlockLength < 0)
                        {
                            tempBlockLength = 0;
                        }

                        // The remainder continues in RAM right after the part kept here. For
                        // example, a block at 16424 of length 300 with 100 bytes kept resumes at
                        // 16524 with 200 bytes.
                        startAddressInc = startAddress + tempBlockLength;
                        remainingLength = blockLength - tempBlockLength;

                        if (tempBlockLength > 0)
                        {
                            // The first part gets a header with type byte 0, which means a plain
                            // byte copy.
                            programBlocksPerBank[thisPages].Add(0);
                            programBlocksPerBank[thisPages].Add((byte)(startAddress & 0x00ff));
                            programBlocksPerBank[thisPages].Add((byte)(startAddress >> 8));
                            programBlocksPerBank[thisPages].Add((byte)(tempBlockLength & 0x00ff));
                            programBlocksPerBank[thisPages].Add((byte)(tempBlockLength >> 8));
                            // The data is taken from offset 5, after the original header, which is
                            // dropped.
                            programBlocksPerBank[thisPages].AddRange(programBlocksCompressed.GetRange(5, tempBlockLength));
                        }

                        // append the termination character
                        programBlocksPerBank[thisPages].Add(0x80);

                        // advance the page
                        thisPages++;
                        if (thisPages > MAX_NUMBER_OF_BANKS)
                        {
                            return Status.GENERATE_TOO_LARGE;
                        }

                        // A bank opened by a split starts with its own index as a marker byte;
                        // this byte is written before its blocks in the image.
                        programBlocksPerBank[thisPages].Add((byte)thisPages);
                        RAMBankNumber[thisPages] = (byte)thisPages;

                        // replace the block by its remainder, of the same type
                        programBlocksCompressed.RemoveRange(0, 5 + tempBlockLength);
                        byteBlock = new List<byte>(programBlocksCompressed);
                        programBlocksCompressed.Clear();
                        programBlocksCompressed.Add(blockType);
                        programBlocksCompressed.Add((byte)(startAddressInc & 0x00ff));
                        programBlocksCompressed.Add((byte)(startAddressInc >> 8));
                        programBlocksCompressed.Add((byte)(remainingLength & 0x00ff));
                        programBlocksCompressed.Add((byte)(remainingLength >> 8));
                        programBlocksCompressed.AddRange(byteBlock);
                    }
                }
            }

            // index of the last bank
            bankCounter = thisPages;
            thisPages = 0;

            // everything fits into the spare ROM area of the first bank
            cartFirst = (swapFlag && bankCounter == 0);
            if (cartFirst)
            {
                programStart = swapIn;
            }
            else
            {
                programStart = 0;
            }

            if (cartFirst)
            {
                // Offset of the loader code after the 3-byte jump in a first bank that keeps all
                // of its blocks in the spare area.
                loaderOffset = 63;
            }
            else
            {
                loaderOffset = 74;
            }

            // Without cartFirst, the first bank's loader tail is copied into RAM and run from
            // there.
            if (!cartFirst)
            {
                programStartMachineCode = programStart + loaderOffset;
            }
            if (cartFirst)
            {
                postLoaderStart = programStart + loaderOffset;
            }
            else if (useSpareRomArea)
            {
                postLoaderStart = swapIn;
            }
            else
            {
                // Continue just past the 18-byte loop that is copied to reservedAreaAddress.
                postLoaderStart = reservedAreaAddress + 18;
            }

            // generate an image for each page
            do
            {
                // clear the current ROM image bytes before generation
                m_imageBytes.Clear();

                isFirstBank = (thisPages == 0);
                cartLast = (bankCounter == thisPages);

                // determine the address of the block copier
                if (cartFirst || (useSpareRomArea && cartLast))
                {
                    copyTempLastBytesAddress = 16348;
                    copyTempLastBytes = true;
                }
                else
                {
                    copyTempLastBytesAddress = 16346;
                    copyTempLastBytes = false;
                }

                // obtain address where to continue after loading
                if (useSpareRomArea)
                {
                    secondBankStart = 16348;
                }
                else
                {
                    secondBankStart = postLoaderStart;
                }

                intermediateBank = (!cartFirst && !cartLast && !isFirstBank);
                if (intermediateBank)
                {
                    // Intermediate banks write their marker byte at offset 0 instead of before the
                    // blocks, so the data starts one byte later.
                    blockDataAddress = copyTempLastBytesAddress - programBlocksPerBank[thisPages].Count + 1;
                }
                else
                {
                    blockDataAddress = copyTempLastBytesAddress - programBlocksPerBank[thisPages].Count;
                }

                // the ROM contents that are kept in the bank
                if (cartFirst)
                {
                    AppendHexBytes(0xC3);                       // JP
                    AppendInteger(programStart);
                    m_imageBytes.AddRange(ROMBytes.GetRange(3, programStart - 3));
                }
                else if (cartLast)
                {
                    if (useSpareRomArea)
                    {
                        // Keeps the original ROM up to the spare area; the loader and the blocks
                        // overwrite the spare area.
                        m_imageBytes.AddRange(ROMBytes.GetRange(0, postLoaderStart));
                    }
                    else
                    {
                        // A last bank without the spare area is the ROM image unchanged.
                        m_imageBytes.AddRange(ROMBytes);
                    }
                }

                // first bank: set up the hardware and clear the RAM
                if (isFirstBank)
                {
                    // Clears RAM from 0x4000 for 0x8236 bytes, so every byte not written by a
                    // block is zero. This is why the compressor never stores runs of zero.
                    AppendHexBytes(0x3e, 8);                    // LD A,8
                    AppendHexBytes(0xf3);                       // DI
                    AppendHexBytes(0xd3, 0xfe);                 // OUT (254),A
                    AppendHexBytes(0x21, 0x00, 0x40);           // LD HL,&4000
                    AppendHexBytes(0x75);                       // LD (HL),L
                    AppendHexBytes(0x11, 0x01, 0x40);           // LD DE,&4001
                    AppendHexBytes(0x01, 0x35, 0x82);           // LD BC,&8235
                    AppendHexBytes(0xED, 0xB0);                 // LDIR
                    // Port writes through 0x7FFD, 0xFFFD and 0xBFFD. The values written are taken
                    // as they stand.
                    AppendHexBytes(0x01, 0xFD, 0x7F);           // LD BC,&7FFD
                    AppendHexBytes(0x3E, 0x2F);                 // LD A,&2F
                    AppendHexBytes(0xED, 0x79);                 // OUT (C),A
                    AppendHexBytes(0x06, 0xFF);                 // LD B,&FF
                    AppendHexBytes(0x3E, 0x0E);                 // LD A,&0E
                    AppendHexBytes(0xED, 0x79);                 // OUT (C),A
                    AppendHexBytes(0x06, 0xBF);                 // LD B,&BF
                    AppendHexBytes(0x3E, 0xFF);                 // LD A,&FF
                    AppendHexBytes(0xED, 0x79);                 // OUT (C),A
                    AppendHexBytes(0x06, 0xFF);                 // LD B,&FF
                    AppendHexBytes(0x3E, 0x07);                 // LD A,&07
                    AppendHexBytes(0xED, 0x79);                 // OUT (C),A
                    AppendHexBytes(0x06, 0xBF);                 // LD B,&BF
                    AppendHexBytes(0x3E, 0xFF);                 // LD A,&FF
                    AppendHexBytes(0xED, 0x79);                 // OUT (C),A
                    // Second clear: 16384 bytes from 0xC000.
                    AppendHexBytes(0x21, 0x00, 0xC0);           // LD HL,&C000
                    AppendHexBytes(0x75);                       // LD (HL),L
                    AppendHexBytes(0x11, 0x01, 0xC0);           // LD DE,&C001
                    AppendHexBytes(0x01, 0xFF, 0x3F);           // LD BC,&3FFF
                    AppendHexBytes(0xED, 0xB0);                 // LDIR
                    if (!cartFirst)
                    {
                        // copy the code to the reserved area
                        AppendHexBytes(0x21);                           // LD HL,
                        AppendInteger(programStartMachineCode);
                        AppendHexBytes(0x11);                           // LD DE,
                        AppendInteger(reservedAreaAddress);
                        AppendHexBytes(0x01);                           // LD BC,
                        AppendInteger(currentImageFillCount);
                        AppendHexBytes(0xED, 0xB0);                     // LDIR
                    }

                    AppendHexBytes(0xC3);           // JP
                    AppendInteger(copyTempLastBytesAddress);

                    // This 18-byte loop waits for the first byte of ROM to equal E, the next
                    // bank's number, by polling address 0. It jumps back to the copier until it
                    // sees a match, then jumps to secondBankStart.
                    if (!cartFirst)
                    {
                        AppendHexBytes(0x7B);                       // LD A,E
                        AppendHexBytes(0x21, 0x00, 0x00);           // LD HL,0
                        AppendHexBytes(0x44);                       // LD B,H
                        AppendHexBytes(0xBE);                       // CP (HL)
                        AppendHexBytes(0x20, 0xFC);                 // JR NZ
                        AppendHexBytes(0x10, 0xFB);                 // DJNZ
                        AppendHexBytes(0xFE);                       // CP
                        AppendHexBytes(ROM[0]);
                        AppendHexBytes(0xC2);                       // JP NZ
                        AppendInteger(copyTempLastBytesAddress);
                        AppendHexBytes(0xC3);                       // JP
                        AppendInteger(secondBankStart);
                    }
                }

                // return to the ROM
                if (cartFirst || (isFirstBank && !useSpareRomArea) || (cartLast && useSpareRomArea))
                {
                    AppendReturnToRomCode(stackAdr, autoRunLineNumber);
                }

                // the program blocks and the block copier
                if (!cartLast || cartFirst || useSpareRomArea)
                {
                    // Code after this point is omitted only from a last bank without the spare
                    // area, which keeps the whole ROM.
                    if (!intermediateBank)
                    {
                        // pad up to the blocks
                        for (int i1 = copyTempLastBytesAddress - m_imageBytes.Count - programBlocksPerBank[thisPages].Count, i = 0; i < i1; i++)
                        {
                            AppendHexBytes(0xff);
                        }
                        m_imageBytes.AddRange(programBlocksPerBank[thisPages]);
                    }
                    else
                    {
                        // the bank number goes first
                        AppendHexBytes(programBlocksPerBank[thisPages][0]);

                        for (int i2 = copyTempLastBytesAddress - m_imageBytes.Count - (programBlocksPerBank[thisPages].Count - 1), i = 0; i < i2; i++)
                        {
                            AppendHexBytes(0xff);
                        }
                        m_imageBytes.AddRange(programBlocksPerBank[thisPages].GetRange(1, programBlocksPerBank[thisPages].Count - 1));
                    }
                    AppendHexBytes(0x21);                       // LD HL,
                    AppendInteger(blockDataAddress);
                    AppendHexBytes(0x7E);                       // LD A,(HL)
                    // A header byte of 0x80 or above (the terminator) leaves the block loop.
                    AppendHexBytes(0xFE, 0x80);                 // CP &80 ; check the terminator
                    if (!copyTempLastBytes)
                    {
                        AppendHexBytes(0x1E);                   // LD E,
                        // Passes the number of the next bank in E to the waiting loop at
                        // reservedAreaAddress.
                        AppendHexBytes(RAMBankNumber[thisPages + 1]);
                        AppendHexBytes(0xD2);                   // JP NC,
                        AppendInteger(reservedAreaAddress);
                    }
                    else
                    {
                        AppendHexBytes(0xD2);                   // JP NC,
                        AppendInteger(postLoaderStart);
                    }
                    AppendHexBytes(0x23);                       // INC HL
                    AppendHexBytes(0x5E);                       // LD E,(HL)
                    AppendHexBytes(0x23);                       // INC HL
                    AppendHexBytes(0x56);                       // LD D,(HL)
                    AppendHexBytes(0x23);                       // INC HL
                    AppendHexBytes(0x4E);                       // LD C,(HL)
                    AppendHexBytes(0x23);                       // INC HL
                    AppendHexBytes(0x46);                       // LD B,(HL)
                    AppendHexBytes(0x23);                       // INC HL
                    // Bit 3 of the header byte marks a run block, which holds a single byte to be
                    // repeated instead of data.
                    AppendHexBytes(0xE6, 0x08);                 // AND 8
                    AppendHexBytes(0x20, 0x04);                 // JR NZ ; repeated byte block
                    AppendHexBytes(0xED, 0xB0);                 // LDIR
                    if (!copyTempLastBytes)
                    {
                        // The relative jumps differ by 2 because the 2-byte LD E,n is present only
                        // in the non-final copier.
                        AppendHexBytes(0x18, 0xE7);             // JR
                    }
                    else
                    {
                        AppendHexBytes(0x18, 0xE9);             // JR
                    }
                    // Repeats one byte by copying it and stepping HL back, until BC reaches zero.
                    AppendHexBytes(0xED, 0xA0);                 // LDI
                    AppendHexBytes(0x2B);                       // DEC HL
                    AppendHexBytes(0x78);                       // LD A,B
                    AppendHexBytes(0xB1);                       // OR C
                    AppendHexBytes(0x20, 0xF9);                 // JR NZ
                    AppendHexBytes(0x23);                       // INC HL
                    if (!copyTempLastBytes)
                    {
                        AppendHexBytes(0x18, 0xDD);             // JR
                    }
                    else
                    {
                        AppendHexBytes(0x18, 0xDF);             // JR
                    }
                }

                // check correct size
                if (m_imageBytes.Count != BANK_SIZE_16K)
                {
                    return Status.GENERATE_ERROR;
                }

                // save the bank image
                pageBanks.Add(m_imageBytes.ToArray());

                // The loop ends after writing the last bank, so bankCounter + 1 images are added.
                thisPages++;
            } while (!cartLast);

            return Status.GENERATE_SUCCESS;
        }
        // --------------------------------------------------------------------
        //  End: GenerateImage(int, int, bool, List<byte[]>)
        // --------------------------------------------------------------------

        //  FUNCTION: ProgramBytes(int)
        // --------------------------------------------------------------------
        //  PURPOSE: Gives the bytes to be loaded into RAM from 16384 on. For
        //           the ZX80 these are the file itself. ZX81Image gives its own.
        // --------------------------------------------------------------------
        //  INPUT: ramTop: the top of the RAM available to the machine.
        // --------------------------------------------------------------------
        //  RETURNS: byte[]: the bytes of the program.
        // --------------------------------------------------------------------
        protected virtual byte[] ProgramBytes(int ramTop)
        {
            byte[] programBytes;
            m_zx80File.FileData(out programBytes);
            return programBytes;
        }
        // --------------------------------------------------------------------
        //  End: ProgramBytes(int)
        // --------------------------------------------------------------------

        //  FUNCTION: AppendReturnToRomCode(int, int)
        // --------------------------------------------------------------------
        //  PURPOSE: Appends the code that returns to the ZX80 ROM once the
        //           program is in RAM. ZX81Image appends its own.
        // --------------------------------------------------------------------
        //  INPUT: stackAdr: the top of the RAM available to the machine.
        //  autoRunLineNumber: if the program should automatically run on load
        //                      this is the line that execution will commence.
        // --------------------------------------------------------------------
        //  RETURNS: N/A.
        // --------------------------------------------------------------------
        protected virtual void AppendReturnToRomCode(int stackAdr, int autoRunLineNumber)
        {
            AppendHexBytes(0xFD, 0x21, 0x00, 0x40);     // LD IY,&4000
            AppendHexBytes(0x3E, 0x0E);                 // LD A,&0E
            AppendHexBytes(0xED, 0x47);                 // LD I,A
            AppendHexBytes(0xED, 0x56);                 // IM 1
            AppendHexBytes(0x31);                       // LD SP,
            AppendInteger(stackAdr);
            AppendHexBytes(0x21, 0xAA, 0x3F);           // LD HL,&3FAA
            AppendHexBytes(0xE5);                       // PUSH HL
            AppendHexBytes(0xCD, 0x47, 0x07);           // CALL &0747
            AppendHexBytes(0xD9);                       // EXX
            if (autoRunLineNumber > 0)
            {
                // return into the ZX80 and run from the line
                AppendHexBytes(0x21, 0xFF, 0x88);       // LD HL,&88FF
                AppendHexBytes(0x22, 0x00, 0x40);       // LD (&4000),HL
                AppendHexBytes(0x21, 0x47, 0x04);       // LD HL,&0447
                AppendHexBytes(0xE5);                   // PUSH HL
                AppendHexBytes(0x01);
                AppendInteger(autoRunLineNumber);       // LD BC,LINE NUMBER
                AppendHexBytes(0xC3, 0x34, 0x09);       // JP &0934
            }
            else
            {
                // if no autorun is required; back to ZX80
                AppendHexBytes(0xC3, 0x83, 0x02);       // JP &0283
            }
        }
        // --------------------------------------------------------------------
        //  End: AppendReturnToRomCode(int, int)
        // --------------------------------------------------------------------

        //  FUNCTION: FindSpareRomSpace(byte[])
        // --------------------------------------------------------------------
        //  PURPOSE: Determines if there is any unused area at the top of the 
        //  ROM that can be used.
        // --------------------------------------------------------------------
        //  INPUT: ROMBytes: a byte array containing the contents the ROM to 
        //                    examine.
        // --------------------------------------------------------------------
        //  RETURNS: int: the address where unused space in the ROM will begin
        //                 at.  If there isn't actually any, returns 4092.
        // --------------------------------------------------------------------
        private int FindSpareRomSpace(byte[] ROMBytes)
        {
            // Scans downward from the top of the 16K ROM for the last byte that is not 0xFF. It
            // requires at least 16383 bytes of ROM data.
            for (int l = 16383; l >= 4092; l--)
            {
                if (ROMBytes[l - 1] != 0xff)
                {
                    // The returned address is one byte beyond the 0xFF run start. For example, a
                    // non-FF byte at index 4999 gives 5001.
                    return l + 1;
                }
            }

            // Returned when every byte above 4091 is 0xFF.
            return 4092;
        }
        // --------------------------------------------------------------------
        //  End: FindSpareRomSpace(byte[])
        // --------------------------------------------------------------------

        //  FUNCTION: CompressProgram(int, int, byte[])
        // --------------------------------------------------------------------
        //  PURPOSE: Compresses the ZX80 program into memory blocks.
        // --------------------------------------------------------------------
        //  INPUT: baseAddress: the address where the program commences.
        //  ramBankNumber: the bank number written into the first block.
        //  memoryBytesArray: a byte array containing the bytes of the program.
        // --------------------------------------------------------------------
        //  RETURNS: List<Byte>: the bytes for the program that will be written into
        //                       the ROM image.
        // --------------------------------------------------------------------
        internal static List<Byte> CompressProgram(int baseAddress, byte ramBankNumber, byte[] memoryBytesArray)
        {
            // some declarations
            byte b;
            // Set when the current run is long enough to end the block.
            bool writeBlocks;

            List<Byte> destinationBytes = new List<byte>();
            bool newBlock = false;
            int reps = 0;
            byte rep = 0;
            int repstart = 0;
            // Positions are 1-based, so memoryBytes[j - 1] is the current byte and addresses subtract 1.
            int j = 1;
            // Only the first emitted block carries the given bank number; every later block gets
            // 0.
            byte activeRamBankNumber = ramBankNumber;
            List<byte> memoryBytes = memoryBytesArray.ToList();

            // parse the RAM contents building compressed memory blocks as we go
            for (; j <= memoryBytes.Count; j++)
            {
                b = memoryBytes[j - 1];
                // ignore empty bytes that are at the start of the block
                if (!newBlock)
                {
                    // Leading zeros are skipped, because the loader has already cleared RAM to
                    // zero.
                    if (b != 0)
                    {
                        newBlock = true;
                        repstart = j;
                        reps = 1;
                        rep = b;
                    }
                }
                else
                {
                    if (b == rep)
                    {
                        reps++;
                    }
                    else
                    {
                        // write out the blocks when the run of repeated bytes is long enough
                        if ((reps > 6 && rep == 0) ||
                            ((reps > 6 && (j - reps) - repstart == 0)
                            || (reps > 11 && ((j - reps) - repstart) > 0)))
                        {
                            writeBlocks = true;
                        }
                        else
                        {
                            writeBlocks = false;
                        }

                        if (writeBlocks)
                        {
                            // block of plain bytes before the run
                            if ((j - reps) - repstart > 0)
                            {
                                // Plain block: header, then the bytes from repstart up to the
                                // start of the run. For example, with baseAddress 16384 and
                                // repstart 1, the target address is 16384.
                                destinationBytes.Add(activeRamBankNumber);
                                destinationBytes.Add((byte)(((repstart + baseAddress) - 1) & 0xff));
                                destinationBytes.Add((byte)(((repstart + baseAddress) - 1) >> 8));
                                destinationBytes.Add((byte)(((j - reps) - repstart) & 0x00ff));
                                destinationBytes.Add((byte)(((j - reps) - repstart) >> 8));
                                destinationBytes.AddRange(memoryBytes.GetRange(repstart - 1, (j - reps) - repstart));
                                activeRamBankNumber = 0;
                            }

                            // block of repeated bytes
                            if (rep != 0)
                            {
                                // Adding 8 sets the bit that the copier tests with AND 8 to select
                                // a repeat.
                                destinationBytes.Add((byte)(8 + activeRamBankNumber));
                                destinationBytes.Add((byte)((((j - reps) + baseAddress) - 1) & 0xff));
                                destinationBytes.Add((byte)((((j - reps) + baseAddress) - 1) >> 8));
                                destinationBytes.Add((byte)(reps & 0x00ff));
                                destinationBytes.Add((byte)(reps >> 8));
                                destinationBytes.Add(rep);
                                activeRamBankNumber = 0;
                            }

                            // start a new block unless the current byte is empty
                            if (b != 0)
                            {
                                repstart = j;
                                reps = 1;
                                rep = b;
                            }
                            else
                            {
                                repstart = 0;
                                reps = 0;
                                rep = 0;
                                newBlock = false;
                            }
                        }
                        else
                        {
                            // A short run is absorbed into the current plain block, and counting
                            // restarts at this byte.
                            rep = b;
                            reps = 1;
                        }
                    }
                }
            }
            // write in left over part of block
            if (newBlock)
            {
                if ((j - reps) - repstart > 0)
                {
                    destinationBytes.Add(activeRamBankNumber);
                    destinationBytes.Add((byte)(((repstart + baseAddress) - 1) & 0xff));
                    destinationBytes.Add((byte)(((repstart + baseAddress) - 1) >> 8));
                    destinationBytes.Add((byte)(((j - reps) - repstart) & 0x00ff));
                    destinationBytes.Add((byte)(((j - reps) - repstart) >> 8));
                    destinationBytes.AddRange(memoryBytes.GetRange(repstart - 1, (j - reps) - repstart));
                    activeRamBankNumber = 0;
                }

                if (rep != 0)
                {
                    destinationBytes.Add((byte)(8 + activeRamBankNumber));
                    destinationBytes.Add((byte)((((j - reps) + baseAddress) - 1) & 0xff));
                    destinationBytes.Add((byte)((((j - reps) + baseAddress) - 1) >> 8));
                    destinationBytes.Add((byte)(reps & 0x00ff));
                    destinationBytes.Add((byte)(reps >> 8));
                    destinationBytes.Add(rep);
                    activeRamBankNumber = 0;
                }
            }
            return destinationBytes;
        }
        // --------------------------------------------------------------------
        //  End: CompressProgram(int, int, byte[])
        // --------------------------------------------------------------------

        // helper/utility methods for appending hex bytes and words to the image byte array
        protected void AppendHexBytes(byte b)
        {
            // append a single byte
            m_imageBytes.Add(b);
        }

        protected void AppendHexBytes(byte b1, byte b2)
        {
            // append two bytes in sequence
            AppendHexBytes(b1);
            AppendHexBytes(b2);
        }

        protected void AppendHexBytes(byte b1, byte b2, byte b3)
        {
            // appending three bytes in sequence
            AppendHexBytes(b1);
            AppendHexBytes(b2);
            AppendHexBytes(b3);
        }

        protected void AppendHexBytes(byte b1, byte b2, byte b3, byte b4)
        {
            // appending four bytes in sequence
            AppendHexBytes(b1);
            AppendHexBytes(b2);
            AppendHexBytes(b3);
            AppendHexBytes(b4);
        }

        /// <summary>
        /// Little-endian order, as Z80 word operands require; only the low 16 bits are kept.
        /// </summary>
        protected void AppendInteger(int w)
        {
            // appending a word value, LSB:MSB
            AppendHexBytes((byte)(w & 0x00ff));
            AppendHexBytes((byte)(w >> 8));
        }
        // --------------------------------------------------------------------
        //  End: Generator Utility/Helper function
        // --------------------------------------------------------------------
    }
}
