/*
 * Reads a .z80 ZX Spectrum snapshot into 16K RAM bank arrays and CPU register fields. Load drives
 * the sequence: the raw bytes are loaded, then ProcessFile decodes the 30-byte header. It then
 * passes the memory image to one of three paths: the version 1 decoder, a plain 48K copy, or the
 * version 2/3 block decoder. A recognised file name can then override the title, year and model,
 * after which paging locks, insertion, compression and the RAM size entry follow. The decoders
 * share m_bankBytes, m_bankUsed and m_specMode, and a bank counts as used only when some byte in
 * it differs from 0xFF.
 */
using System;
using System.Text;

namespace CartridgeCreator
{
    class FileSnapshotZ80 : FileSnapshot
    {
        /// <summary>
        /// Length of the fixed header at the start of every .z80 file, bytes 0 to 29; in version 2
        /// and 3 files the extended header and then the page blocks follow it.
        /// </summary>
        const int SNAPSHOT_HEADER_SIZE = 30;

        /// <summary>
        /// Set from bit 5 of header byte 12, or forced true when PC is zero; it is read only to
        /// choose between the version 1 decoder and the plain 48K copy.
        /// </summary>
        bool m_compressed;

        public FileSnapshotZ80(string filePath, uint menuTableEntryLength)
            : base(filePath, menuTableEntryLength)
        {
            Type = FileProgram.FileType.TYPE_SNAPSHOT_Z80;
        }

        /// <summary>
        /// Each step returns at the first status other than OK, leaving reason as the failing step
        /// set it. IdentifySnapshotFile must run after ProcessFile so a recognised name can replace
        /// the model read from the header, and the 128K paging lock is computed only after that
        /// replacement.
        /// </summary>
        public override FileProgram.Status Load(bool menuUsed, ref string reason)
        {
            FileProgram.Status fileStat = LoadFile();
            if (fileStat != FileProgram.Status.STATUS_OK)
            {
                return fileStat;
            }

            fileStat = ProcessFile(ref reason);
            if (fileStat != FileProgram.Status.STATUS_OK)
            {
                return fileStat;
            }

            m_identified = IdentifySnapshotFile();

            m_cartridgePagingLocked = true;

            // 128K paging stays unlocked only for a 128K model; 16K and 48K snapshots lock it.
            m_Spectrum128PagingLocked = !(m_specMode == FileProgram.SpecMode.SPEC_128K);

            fileStat = InsertSnapshot_ReturnCode();
            if (fileStat != FileProgram.Status.STATUS_OK)
            {
                return fileStat;
            }

            CompressFile(menuUsed);

            // SPEC_PLUS3 never reaches this switch, because ProcessZ80V2OrV3Snap returns an
            // unsupported status for it.
            switch (m_specMode)
            {
                case FileProgram.SpecMode.SPEC_16K:
                    m_RAMSizes.Add("16K", SIZE_16K);
                    m_RAMSize = "16K";
                    break;

                case FileProgram.SpecMode.SPEC_48K:
                    m_RAMSizes.Add("48K", SIZE_48K);
                    m_RAMSize = "48K";
                    break;

                case FileProgram.SpecMode.SPEC_128K:
                    m_RAMSizes.Add("128K", SIZE_128K);
                    m_RAMSize = "128K";
                    break;
            }

            return FileProgram.Status.STATUS_OK;
        }

        /// <summary>
        /// The name must match exactly, so any other spelling or letter case falls to the default,
        /// which returns false and leaves the header-derived model in place.
        /// </summary>
        private bool IdentifySnapshotFile()
        {
            bool identified = true;

            switch (m_fileName)
            {
                case "COPIER.Z80":
                    SetTypeCopier();
                    break;

                case "TEST_PROGRAM.Z80":
                    SetType("Spectrum Test Program", "Sinclair Research Ltd", "1985", "16K", "V1.04a", FileProgram.SpecMode.SPEC_16K);
                    break;

                default:
                    identified = false;
                    break;
            }

            return identified;
        }

        /// <summary>
        /// Overwrites the model as well as the text fields, so a recognised file loads in the given
        /// mode whatever its header said.
        /// </summary>
        private void SetType(string title, string publisher, string year, string ram, string reference, FileProgram.SpecMode specMode)
        {
            Title = title;
            Publisher = publisher;
            RAMSize = ram;
            Reference = reference;
            Year = year;
            m_specMode = specMode;
        }

        /// <summary>
        /// Title, publisher and 16K mode are fixed here; year and version are read out of the
        /// snapshot's own bytes.
        /// </summary>
        private void SetTypeCopier()
        {
            Title = "Microdrive/Cassette Copier";
            Publisher = "Jon Whitby";
            RAMSize = "16K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);

            Reference = reference;
            Year = year;

            m_specMode = FileProgram.SpecMode.SPEC_16K;
        }

        /// <summary>
        /// Scans for a fixed eight-byte text marker, then reads the version from 9 bytes past its
        /// start and the year from 10 bytes before it. Both strings come back empty when the marker
        /// is not found. This runs only after ProcessFile has accepted at least 30 bytes.
        /// </summary>
        private void ExtractInfo(out string year, out string reference)
        {
            uint verLocation = 0;
            uint yearLocation = 0;

            StringBuilder s = new StringBuilder();
            StringBuilder r = new StringBuilder();

            uint fileSize = (uint)m_fileSize;

            // Stopping 7 short keeps i + 7 inside the array for the last comparison of the marker.
            fileSize -= 7;

            for (uint i = 0; i < fileSize; i++)
            {
                if (m_fileBytes[i] == 'F' && m_fileBytes[i + 1] == 'a' && m_fileBytes[i + 2] == 'r' && m_fileBytes[i + 3] == 'r' &&
                    m_fileBytes[i + 4] == 'o' && m_fileBytes[i + 5] == 'w' && m_fileBytes[i + 6] == ',' && m_fileBytes[i + 7] == ' ')
                {
                    // A found marker gives verLocation of at least 9, so zero can stand for not
                    // found.
                    verLocation = i + 9;
                    yearLocation = i - 10;
                    break;
                }
            }

            if (verLocation != 0)
            {
                // Example: if the bytes from verLocation are '1', any byte, '0', then '4' with bit
                // 7 set, the result is "V1.04"; the byte at verLocation + 1 is skipped and the
                // mask clears bit 7 of the last character.
                r.Append("V");
                r.Append(Convert.ToChar(m_fileBytes[verLocation]));
                r.Append(".");
                r.Append(Convert.ToChar(m_fileBytes[verLocation + 2]));
                r.Append(Convert.ToChar(m_fileBytes[verLocation + 3] & 0x7f));
            }

            reference = r.ToString();

            if (yearLocation != 0)
            {
                // Four bytes are copied as characters, such as "1985", with no check that they are
                // digits.
                s.Append(Convert.ToChar(m_fileBytes[yearLocation]));
                s.Append(Convert.ToChar(m_fileBytes[yearLocation + 1]));
                s.Append(Convert.ToChar(m_fileBytes[yearLocation + 2]));
                s.Append(Convert.ToChar(m_fileBytes[yearLocation + 3]));
            }

            year = s.ToString();
        }

        /// <summary>
        /// Every call starts from fresh banks and sound registers; port 7FFD is 0 and port FFFD is
        /// 0xFF unless a version 2/3 header supplies them.
        /// </summary>
        private FileProgram.Status ProcessFile(ref string reason)
        {
            m_bankBytes = new byte[S128_NUMBER_OF_BANKS, SIZE_16K];
            m_bankUsed = new bool[S128_NUMBER_OF_BANKS];

            m_port7FFD = 0;
            m_portFFFD = 0xFF;
            m_soundReg = new int[NUMBER_OF_SOUND_REGISTERS];

            // Shorter files cannot hold the fixed header, and every index read below reaches byte
            // 29.
            if (m_fileSize < SNAPSHOT_HEADER_SIZE)
            {
                reason = "Incorrect length";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            // A is in byte 0 and F in byte 1, the reverse of the little-endian pairs that follow,
            // so byte 0 becomes the high byte.
            m_regAF = m_fileBytes[1] + ((int)m_fileBytes[0] << 8);
            m_regBC = m_fileBytes[2] + ((int)m_fileBytes[3] << 8);
            m_regHL = m_fileBytes[4] + ((int)m_fileBytes[5] << 8);
            m_regPC = m_fileBytes[6] + ((int)m_fileBytes[7] << 8);
            m_regSP = m_fileBytes[8] + ((int)m_fileBytes[9] << 8);
            m_regI = m_fileBytes[10];

            // Only the low seven bits of R are stored here; bit 7 comes from bit 0 of byte 12.
            m_regR = m_fileBytes[11] & 0x7f;

            // A byte 12 of 255 is treated as 1 further down; any other value with bit 4 set is
            // rejected.
            if ((m_fileBytes[12] & 0x10) == 0x10 && m_fileBytes[12] != 255)
            {
                reason = "SAM ROM not supported";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            int b12 = m_fileBytes[12];
            if (b12 == 255)
            {
                b12 = 1;
            }
            if ((b12 & 0x01) == 0x01)
            {
                m_regR |= 0x80;
            }

            // Bits 1 to 3 give the border colour. Example: byte 12 = 0x25 sets R bit 7, gives
            // border 2 and marks the data compressed.
            m_borderColour = (byte)((b12 >> 1) & 0x07);
            // A PC of zero marks a version 2/3 file, whose memory blocks carry their own
            // compression flags, so compressed is forced true.
            m_compressed = ((b12 & 0x20) == 0x20) || m_regPC == 0;

            m_regDE = m_fileBytes[13] + ((int)m_fileBytes[14] << 8);
            m_regBC_ = m_fileBytes[15] + ((int)m_fileBytes[16] << 8);
            m_regDE_ = m_fileBytes[17] + ((int)m_fileBytes[18] << 8);
            m_regHL_ = m_fileBytes[19] + ((int)m_fileBytes[20] << 8);
            // A' is in byte 21 and F' in byte 22, the same high-first order as AF.
            m_regAF_ = m_fileBytes[22] + ((int)m_fileBytes[21] << 8);
            m_regIY = m_fileBytes[23] + ((int)m_fileBytes[24] << 8);
            m_regIX = m_fileBytes[25] + ((int)m_fileBytes[26] << 8);
            m_intIFF1 = m_fileBytes[27] > 0;
            m_intIFF2 = m_fileBytes[28] > 0;
            // Only the low two bits of byte 29 give the interrupt mode.
            m_intIM = m_fileBytes[29] & 0x03;

            // A zero PC means the real PC is in the extended header, which ProcessZ80V2OrV3Snap
            // reads.
            if (m_regPC == 0)
            {
                FileProgram.Status stat = ProcessZ80V2OrV3Snap(ref reason);
                if (stat != FileProgram.Status.STATUS_OK)
                {
                    return stat;
                }
            }
            else
            {
                // Version 1 files are taken as 48K here; the scan below may still lower this to
                // 16K.
                m_specMode = FileProgram.SpecMode.SPEC_48K;

                if (m_compressed)
                {
                    FileProgram.Status stat = ProcessZ80V1Snap(ref reason);
                    if (stat != FileProgram.Status.STATUS_OK)
                    {
                        return stat;
                    }
                }
                else
                {
                    // An uncompressed image must be exactly 30 + 49152 = 49182 bytes. Its three
                    // 16K thirds go to banks 5, 2 and 0 in that order, the same banks the other
                    // decoders use for a 48K model.
                    if (m_fileSize != SIZE_48K + SNAPSHOT_HEADER_SIZE)
                    {
                        reason = "Incorrect length";
                        return FileProgram.Status.STATUS_INVALID_FILE;
                    }

                    for (uint i = 0; i < SIZE_16K; i++)
                    {
                        m_bankBytes[5, i] = m_fileBytes[SNAPSHOT_HEADER_SIZE + i];
                    }
                    m_bankUsed[5] = true;

                    for (uint i = 0; i < SIZE_16K; i++)
                    {
                        m_bankBytes[2, i] = m_fileBytes[SIZE_16K + SNAPSHOT_HEADER_SIZE + i];
                    }
                    m_bankUsed[2] = true;

                    for (uint i = 0; i < SIZE_16K; i++)
                    {
                        m_bankBytes[0, i] = m_fileBytes[SIZE_32K + SNAPSHOT_HEADER_SIZE + i];
                    }
                    m_bankUsed[0] = true;
                }
            }

            // For a 48K model, banks 0 and 2 are rescanned and count as used only if some byte is
            // not 0xFF. This corrects the plain copy above, which marks them used unconditionally.
            // If both banks are all 0xFF the model becomes 16K; bank 5 is not checked.
            if (m_specMode == FileProgram.SpecMode.SPEC_48K)
            {
                m_bankUsed[0] = false;
                for (uint i = 0; i < SIZE_16K; i++)
                {
                    if (m_bankBytes[0, i] != 0xff)
                    {
                        m_bankUsed[0] = true;
                        break;
                    }
                }

                m_bankUsed[2] = false;
                for (uint i = 0; i < SIZE_16K; i++)
                {
                    if (m_bankBytes[2, i] != 0xff)
                    {
                        m_bankUsed[2] = true;
                        break;
                    }
                }

                if (!m_bankUsed[0] && !m_bankUsed[2])
                {
                    m_specMode = FileProgram.SpecMode.SPEC_16K;
                }
            }

            return FileProgram.Status.STATUS_OK;
        }

        /// <summary>
        /// The compressed data runs from byte 30 up to 4 bytes before the end, where the marker 00
        /// ED ED 00 must sit, and the output is capped at 48K. ED ED nn bb expands to nn copies of
        /// bb; an ED followed by any other byte is copied as a literal.
        /// </summary>
        private FileProgram.Status ProcessZ80V1Snap(ref string reason)
        {
            var fileBytes = new byte[SIZE_48K];
            int idxIn = SNAPSHOT_HEADER_SIZE;
            int idxOut = 0;
            int fileEnd = m_fileSize - 4;

            // Rejects the file before decoding when the end of the data region lies beyond 48K.
            if (fileEnd > SIZE_48K)
            {
                reason = "File too large";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            while (idxIn < fileEnd)
            {
                // This check at the top of the loop guards literal writes; runs are checked
                // separately against their full count.
                if (idxOut == SIZE_48K)
                {
                    reason = "Decompressed file too large";
                    return FileProgram.Status.STATUS_INVALID_FILE;
                }

                if (m_fileBytes[idxIn] == 0xed)
                {
                    if (m_fileBytes[idxIn + 1] == 0xed)
                    {
                        // Example: ED ED 05 00 writes five zero bytes. idxIn advances 3 here and 1
                        // at the loop end, consuming four input bytes; a count of zero writes
                        // nothing.
                        int blockSize = m_fileBytes[idxIn + 2];

                        if (idxOut + blockSize > SIZE_48K)
                        {
                            reason = "Decompressed file too large";
                            return FileProgram.Status.STATUS_INVALID_FILE;
                        }

                        idxIn += 3;

                        for (int i = 0; i < blockSize; i++)
                        {
                            fileBytes[idxOut] = m_fileBytes[idxIn];
                            idxOut++;
                        }
                    }
                    else
                    {
                        fileBytes[idxOut] = 0xed;
                        idxOut++;
                    }
                }
                else
                {
                    fileBytes[idxOut] = m_fileBytes[idxIn];
                    idxOut++;
                }
                idxIn++;
            }

            // The length test comes first, so the four marker bytes are read only when they lie
            // inside the file. A run that carries idxIn past fileEnd leaves the marker out of line
            // and the file is rejected.
            if (idxIn + 4 > m_fileSize ||
                (m_fileBytes[idxIn] != 0x00 || m_fileBytes[idxIn + 1] != 0xed || m_fileBytes[idxIn + 2] != 0xed || m_fileBytes[idxIn + 3] != 0x00))
            {
                reason = "End of block marker not found";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            // Each bank's used flag comes from its content. Output shorter than 48K leaves zero
            // bytes in the fresh array, and these also count as used.
            bool bankUsed = false;
            for (uint i = 0; i < SIZE_16K; i++)
            {
                m_bankBytes[5, i] = fileBytes[i];
                if (m_bankBytes[5, i] != 0xff)
                {
                    bankUsed = true;
                }
            }
            m_bankUsed[5] = bankUsed;

            bankUsed = false;
            for (uint i = 0; i < SIZE_16K; i++)
            {
                m_bankBytes[2, i] = fileBytes[i + SIZE_16K];
                if (m_bankBytes[2, i] != 0xff)
                {
                    bankUsed = true;
                }
            }
            m_bankUsed[2] = bankUsed;

            bankUsed = false;
            for (uint i = 0; i < SIZE_16K; i++)
            {
                m_bankBytes[0, i] = fileBytes[i + SIZE_32K];
                if (m_bankBytes[0, i] != 0xff)
                {
                    bankUsed = true;
                }
            }
            m_bankUsed[0] = bankUsed;

            return FileProgram.Status.STATUS_OK;
        }

        /// <summary>
        /// Bytes 30 and 31 give the extended header length. PC, model, the 7FFD byte, the byte
        /// tested at 36, the flag byte at 37, the FFFD byte and the sound registers follow. Page
        /// blocks start right after the extended header, each with a 2-byte length, a page number
        /// and its data.
        /// </summary>
        private FileProgram.Status ProcessZ80V2OrV3Snap(ref string reason)
        {
            if (m_fileSize < SNAPSHOT_HEADER_SIZE + 2)
            {
                reason = "Incorrect length";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            int headerSizeOfRemainder = m_fileBytes[SNAPSHOT_HEADER_SIZE] + ((int)m_fileBytes[SNAPSHOT_HEADER_SIZE + 1] << 8);
            // The extended header is accepted only at lengths 23, 54, 55 or 58. Length 23 is the
            // shortest, and the model codes are read according to it; the 0x1FFD byte is there
            // only from length 55.
            if (headerSizeOfRemainder != 23 && headerSizeOfRemainder != 54 && headerSizeOfRemainder != 55 && headerSizeOfRemainder != 58)
            {
                reason = "Unsuppported header length";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            // The whole extended header must be present; for example, length 54 needs at least 30
            // + 2 + 54 = 86 bytes.
            if (m_fileSize < SNAPSHOT_HEADER_SIZE + 2 + headerSizeOfRemainder)
            {
                reason = "Incorrect length";
                return FileProgram.Status.STATUS_INVALID_FILE;
            }

            m_regPC = m_fileBytes[SNAPSHOT_HEADER_SIZE + 2] + ((int)m_fileBytes[SNAPSHOT_HEADER_SIZE + 3] << 8);

            // Codes 0 and 1 give 48K; 4, 5, 6 and 12 give 128K; 7 and 13 give +3. Code 3 depends
            // on the header length, and any other code is unsupported.
            int model = m_fileBytes[SNAPSHOT_HEADER_SIZE + 4];
            switch (model)
            {
                case 0:
                    m_specMode = FileProgram.SpecMode.SPEC_48K;
                    break;

                case 1:
                    m_specMode = FileProgram.SpecMode.SPEC_48K;
                    break;

                case 4:
                    m_specMode = FileProgram.SpecMode.SPEC_128K;
                    break;

                case 5:
                    m_specMode = FileProgram.SpecMode.SPEC_128K;
                    break;

                case 6:
                    m_specMode = FileProgram.SpecMode.SPEC_128K;
                    break;

                // Example: model 3 with header length 23 gives 128K, and with length 54 it gives
                // 48K.
                case 3:
                    if (headerSizeOfRemainder != 23)
                    {
                        m_specMode = FileProgram.SpecMode.SPEC_48K;
                    }
                    else
                    {
                        m_specMode = FileProgram.SpecMode.SPEC_128K;
                    }
                    break;

                case 12:
                    m_specMode = FileProgram.SpecMode.SPEC_128K;
                    break;

                case 7:
                case 13:
                    m_specMode = FileProgram.SpecMode.SPEC_PLUS3;
                    break;

                default:
                    reason = "Unsupported Spectrum model";
                    return FileProgram.Status.STATUS_UNSUPPORTED_FILE;
            }

            // The 7FFD byte is kept only for 128K and +3 models; 48K models get 0.
            if (m_specMode == FileProgram.SpecMode.SPEC_128K || m_specMode == FileProgram.SpecMode.SPEC_PLUS3)
            {
                m_port7FFD = m_fileBytes[SNAPSHOT_HEADER_SIZE + 5];
            }
            else
            {
                m_port7FFD = 0;
            }

            // A value of 255 in byte 36 is reported as an Interface 1 ROM being paged in, and the
            // file is rejected.
            if (m_fileBytes[SNAPSHOT_HEADER_SIZE + 6] == 255)
            {
                reason = "Interface 1 ROM paged in";
                return FileProgram.Status.STATUS_UNSUPPORTED_FILE;
            }

            // Bit 7 of byte 37 lowers a 48K model to 16K and is ignored for other models.
            if ((m_fileBytes[SNAPSHOT_HEADER_SIZE + 7] & 0x80) > 0 && m_specMode == FileProgram.SpecMode.SPEC_48K)
            {
                m_specMode = FileProgram.SpecMode.SPEC_16K;
            }

            m_portFFFD = m_fileBytes[SNAPSHOT_HEADER_SIZE + 8];
            // The sound register values start at byte 39 and run for NUMBER_OF_SOUND_REGISTERS
            // bytes.
            for (uint i = 0; i < NUMBER_OF_SOUND_REGISTERS; i ++)
            {
                m_soundReg[i] = m_fileBytes[SNAPSHOT_HEADER_SIZE + 9 + i];
            }

            // The 1FFD byte sits at byte 86 (30 + 56), which exists only for header lengths 55 and
            // 58; a file that ends at or before it is rejected.
            if (headerSizeOfRemainder >= 55)
            {
                if (SNAPSHOT_HEADER_SIZE + 56 >= m_fileSize)
                {
                    reason = "Incorrect length";
                    return FileProgram.Status.STATUS_INVALID_FILE;
                }

                m_port1FFD = m_fileBytes[SNAPSHOT_HEADER_SIZE + 56];
                // A +3 snapshot whose 1FFD byte is exactly 0x04 is handled as 128K; any other +3
                // snapshot is rejected at the next check.
                if (m_specMode == FileProgram.SpecMode.SPEC_PLUS3 && m_port1FFD == 0x04)
                {
                    m_specMode = FileProgram.SpecMode.SPEC_128K;
                }
            }
            else
            {
                m_port1FFD = 0;
            }

            if (m_specMode == FileProgram.SpecMode.SPEC_PLUS3)
            {
                reason = "Unsupported ROM paged in";
                return FileProgram.Status.STATUS_UNSUPPORTED_FILE;
            }

            // Blocks start after the 30-byte header, the 2-byte length field and the extended
            // header; for example, length 54 puts the first block at byte 86.
            int srcIdx = headerSizeOfRemainder + 32;
            while (srcIdx < m_fileSize)
            {
                // Each block needs its full 3-byte header inside the file.
                if (srcIdx + 3 > m_fileSize)
                {
                    reason = "Incorrect length";
                    return FileProgram.Status.STATUS_INVALID_FILE;
                }

                int compressedLength = m_fileBytes[srcIdx++] + ((int)m_fileBytes[srcIdx++] << 8);
                // Page numbers are stored offset by 3, so page 3 gives index 0. Pages below 3 give
                // negative indexes, which fall to the default case and are skipped. For 128K the
                // index is the bank number; for 48K only indexes 1, 2 and 5 are accepted.
                int pageIndex = m_fileBytes[srcIdx++] - 3;

                switch (pageIndex)
                {
                    // Indexes 0, 3, 4, 6 and 7 name banks only a 128K model has. They jump to the
                    // shared decode for 128K and are rejected for any other model.
                    case 0:
                        if (m_specMode == FileProgram.SpecMode.SPEC_128K)
                        {
                            goto case 1;
                        }
                        reason = "RAM page 0 not valid for 48K Spectrum";
                        return FileProgram.Status.STATUS_UNSUPPORTED_FILE;

                    case 3:
                        if (m_specMode == FileProgram.SpecMode.SPEC_128K)
                        {
                            goto case 1;
                        }
                        reason = "RAM page 3 not valid for 48K Spectrum";
                        return FileProgram.Status.STATUS_UNSUPPORTED_FILE;

                    case 4:
                        if (m_specMode == FileProgram.SpecMode.SPEC_128K)
                        {
                            goto case 1;
                        }
                        reason = "RAM page 4 not valid for 48K Spectrum";
                        return FileProgram.Status.STATUS_UNSUPPORTED_FILE;

                    case 6:
                        if (m_specMode == FileProgram.SpecMode.SPEC_128K)
                        {
                            goto case 1;
                        }
                        reason = "RAM page 6 not valid for 48K Spectrum";
                        return FileProgram.Status.STATUS_UNSUPPORTED_FILE;

                    case 7:
                        if (m_specMode == FileProgram.SpecMode.SPEC_128K)
                        {
                            goto case 1;
                        }
                        reason = "RAM page 7 not valid for 48K Spectrum";
                        return FileProgram.Status.STATUS_UNSUPPORTED_FILE;

                    case 1:
                    case 2:
                    case 5:
                    case 10:
                    case 11:
                        var blockBytes = new byte[SIZE_16K];

                        // A length of 0xFFFF marks an uncompressed block of exactly 16K, which is
                        // copied byte for byte.
                        if (compressedLength == 0xffff)
                        {
                            if (srcIdx + SIZE_16K > m_fileSize)
                            {
                                reason = "Incorrect length";
                                return FileProgram.Status.STATUS_INVALID_FILE;
                            }

                            for (uint i = 0; i < SIZE_16K; i++)
                            {
                                blockBytes[i] = m_fileBytes[srcIdx++];
                            }
                        }
                        else
                        {
                            // Uses the same ED ED nn bb scheme as version 1, bounded by the block
                            // length instead of an end marker. A block that decodes to fewer than
                            // 16K bytes leaves the rest of blockBytes at zero.
                            int blockIdx = 0;
                            int i = 0;

                            if (srcIdx + compressedLength > m_fileSize)
                            {
                                reason = "Incorrect length";
                                return FileProgram.Status.STATUS_INVALID_FILE;
                            }

                            for (; i < compressedLength; i++)
                            {
                                if (blockIdx == SIZE_16K)
                                {
                                    reason = "Decompressed file too large";
                                    return FileProgram.Status.STATUS_INVALID_FILE;
                                }

                                if (m_fileBytes[srcIdx + i] == 0xed)
                                {
                                    if (srcIdx + i + 1 < m_fileSize && m_fileBytes[srcIdx + i + 1] == 0xed)
                                    {
                                        // All four bytes of a run must lie inside the file before
                                        // the count and value are read.
                                        if (srcIdx + i + 3 >= m_fileSize)
                                        {
                                            reason = "Incorrect length";
                                            return FileProgram.Status.STATUS_INVALID_FILE;
                                        }

                                        int blockSize = m_fileBytes[srcIdx + i + 2];

                                        if (blockIdx + blockSize > SIZE_16K)
                                        {
                                            reason = "Decompressed file too large";
                                            return FileProgram.Status.STATUS_INVALID_FILE;
                                        }

                                        // Together with the loop's own increment, this consumes
                                        // the four bytes of the run.
                                        i += 3;

                                        for (int j = 0; j < blockSize; j++)
                                        {
                                            blockBytes[blockIdx] = m_fileBytes[srcIdx + i];
                                            blockIdx++;
                                        }
                                    }
                                    else
                                    {
                                        blockBytes[blockIdx] = 0xed;
                                        blockIdx++;
                                    }
                                }
                                else
                                {
                                    blockBytes[blockIdx] = m_fileBytes[srcIdx + i];
                                    blockIdx++;
                                }
                            }

                            // srcIdx moves past exactly compressedLength input bytes, so it lands
                            // on the next block header.
                            srcIdx += i;
                        }

                        int destBank;
                        // For 48K models, index 1 goes to bank 2, index 2 to bank 0 and index 5
                        // stays bank 5, matching the version 1 paths. For 128K models the index is
                        // the bank itself.
                        switch (pageIndex)
                        {
                            case 1:
                                destBank = m_specMode == FileProgram.SpecMode.SPEC_128K ? 1 : 2;
                                break;

                            case 2:
                                destBank = m_specMode == FileProgram.SpecMode.SPEC_128K ? 2 : 0;
                                break;

                            default:
                                destBank = pageIndex;
                                break;
                        }

                        // Indexes 10 and 11 are decoded, so their input is consumed, but they are
                        // not stored because they are not below 10.
                        if (destBank < 10)
                        {
                            bool bankUsed = false;
                        
                            for (uint i = 0; i < SIZE_16K; i++)
                            {
                                m_bankBytes[destBank, i] = blockBytes[i];
                                if (m_bankBytes[destBank, i] != 0xff)
                                {
                                    bankUsed = true;
                                }
                            }
                            // As in the version 1 paths, a bank holding only 0xFF bytes is marked
                            // unused.
                            m_bankUsed[destBank] = bankUsed;
                        }
                        break;

                    // Any other page, such as a ROM page, is not needed, so its data is stepped over.
                    default:
                        // Skips the block by its stored length, or by 16K for 0xFFFF, without
                        // reading it. If this moves past the end of the file, the while condition
                        // ends the loop.
                        srcIdx += (compressedLength == 0xffff) ? (int)SIZE_16K : compressedLength;
                        break;
                }
            }

            return FileProgram.Status.STATUS_OK;
        }
    }
}
