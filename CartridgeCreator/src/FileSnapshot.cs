using System;

namespace CartridgeCreator
{
    abstract class FileSnapshot : FileProgram
    {
        protected const uint NUMBER_OF_SOUND_REGISTERS = 16;

        public Int32 m_regAF;
        public Int32 m_regBC;
        public Int32 m_regHL;
        public Int32 m_regPC;
        public Int32 m_regSP;
        public Int32 m_regI;
        public Int32 m_regR;
        public Int32 m_regDE;
        public Int32 m_regBC_;
        public Int32 m_regDE_;
        public Int32 m_regHL_;
        public Int32 m_regAF_;
        public Int32 m_regIY;
        public Int32 m_regIX;

        public byte m_borderColour;
        public bool m_intIFF1;
        public bool m_intIFF2;

        public Int32 m_intIM;
        public Int32 m_port7FFD;

        public Int32 m_portFFFD;
        public Int32 m_port1FFD;
        public int[] m_soundReg;

        public FileSnapshot(string filePath, uint menuTableEntryLength) : base(filePath, menuTableEntryLength)
        {
        }

        /// <summary>
        /// Puts AF and a 10-byte stub just below the snapshot's stack. The stub writes A to the
        /// cartridge control address, copies A to I, pops the saved AF, sets the interrupt state
        /// and jumps to the saved PC.
        /// </summary>
        protected Status InsertSnapshot_ReturnCode()
        {
            if (m_insertReturnCode == false)
            {
                return Status.STATUS_OK;
            }


            Int32 upperBank = 0;
            if (m_specMode == SpecMode.SPEC_128K)
            {
                // On 128K machines the low three bits of port 7FFD choose the bank mapped at
                // 0xC000, so the stub lands in the bank paged in at run time.
                upperBank = m_port7FFD & 0x07;
            }

            m_regSP -= 2;
            if (m_regSP < 0)
            {
                // Keeps SP within 16 bits; for example, SP 0x0000 becomes 0xFFFE.
                m_regSP += 0x10000;
            }

            // the return code placed below SP must lie in RAM (at or above 0x4000)
            if (m_regSP < (0x4000 + 10))
            {
                return Status.STATUS_INVALID_FILE;
            }

            // push AF so the return code can restore it
            StoreByte((m_regSP    ), upperBank, (byte)((m_regAF     ) & 0xFF));        // low byte of AF
            StoreByte((m_regSP + 1), upperBank, (byte)((m_regAF >> 8) & 0xFF));        // high byte of AF

            // return code
            Int32 start  = m_regSP - 10;
            StoreByte( start,     upperBank, 0x32);                       // 'ld (aa),a'
            // The paging-lock setting decides which control address is written: 0x3FF0 when
            // locked, 0x3FD0 otherwise.
            if (m_cartridgePagingLocked)
            {
                 StoreByte(start + 1, upperBank, 0xF0);       // low byte is 'F0' when cartridge paging is locked
            }
            else
            {
                 StoreByte(start + 1, upperBank, 0xD0);       // low byte is 'D0' otherwise
            }
            StoreByte( start + 2, upperBank, 0x3F);                       //                  high byte is '3F'
            StoreByte( start + 3, upperBank, 0xED);                       // 'ld i,a'
            StoreByte( start + 4, upperBank, 0x47);                       //
            StoreByte( start + 5, upperBank, 0xF1);                       // 'pop af'

            if (m_intIFF1 == false)
            {
                StoreByte( start + 6, upperBank, 0xF3);                       // 'di': set interrupt flipflop 1 to zero
            }
            else
            {
                StoreByte( start + 6, upperBank, 0xFB);                       // 'ei': set interrupt flipflop 1 to one
            }

            StoreByte( start + 7, upperBank, 0xC3);                       // 'jp aaaa': jump to the start of the game
            StoreByte( start + 8, upperBank, (byte)((m_regPC     ) & 0xFF)); // low byte of the program counter
            StoreByte( start + 9, upperBank, (byte)((m_regPC >> 8) & 0xFF)); // high byte of the program counter

            return Status.STATUS_OK;
        }
    }
}
