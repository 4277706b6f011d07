namespace CartridgeCreator
{
   /* 
    * Snapshot SNA files
    * 
    * https://faqwiki.zxnet.co.uk/wiki/SNA_format
    * 
    * SNA files are a raw memory snapshot (compressed files not supported)
    * 
    * Two different types are required for 48K and 128K versions of the Spectrum
    * 
    * 48K  : 49179 bytes (27 byte header + 49152 bytes RAM).
    * 128K : Meant to be 131103 bytes but some 128K .sna files are 131091 bytes 
    *        (same header, then the 5 remaining 16k RAM pages in ascending order, 
    *        then 2 bytes with the PC, then 2 bytes containing #7ffd and that's it.)
    * 
    * SNA header (27 bytes)
    * 
    * NB: Values are stored in Little Endian format
    * 
    * Address   Size       Description
    * #00       1          I
    * #01       8          HL',DE',BC',AF'
    * #09       10         HL,DE,BC,IY,IX
    * #13       1          Interrupt (bit 2 contains IFF2, 1=EI/0=DI)
    * #14       1          R
    * #15       4          AF,SP
    * #19       1          IntMode (0=IM0/1=IM1/2=IM2)
    * #1a       1          BorderColor (0..7, not used by Spectrum 1.7)
    * 
    *
    * Non-SNA header
    * 
    * NB: Values are stored in Little Endian format
    *     Data after main RAM dump at 48k boundary (49152 bytes)
    * 
    * Address   Size       Description
    * #0        2          PC 
    * #1        2          #7ffd            
    * 
    */
    internal partial class FileSnapshotSNA : FileSnapshot
	{
		public FileSnapshotSNA( string filePath, uint menuTableEntryLength ) : base ( filePath, menuTableEntryLength )
		{
			Type = FileType.TYPE_SNAPSHOT_SNA;
		}

		//-------------------------------------------------------------------------
		// Load
		//-------------------------------------------------------------------------
		public override Status Load( bool menuUsed, ref string reason )
		{
			// Stops at the first failing stage and returns its status.
			Status ret = LoadFile();

			if ( ret != Status.STATUS_OK )
			{
				return ret;
			}

			ret = ProcessFile( ref reason );

			if ( ret != Status.STATUS_OK)
			{
				return ret;
			}

			// Only 128K snapshots keep Spectrum paging unlocked; 16K and 48K machines have no
			// paging to restore.
			m_Spectrum128PagingLocked = ! ( m_specMode == SpecMode.SPEC_128K );
			m_cartridgePagingLocked   = true;

			// Must run before compression, since it writes return code and PC/SP changes into the
			// snapshot data that gets compressed.
			ret = ModifyReturnMechanism();

			if ( ret != Status.STATUS_OK )
			{
				return ret;
			}

			CompressFile( menuUsed );

			// Each load adds one size entry matching the detected mode; any other mode leaves the
			// size list and m_RAMSize untouched.
			switch ( m_specMode )
			{
                case SpecMode.SPEC_16K:
                    m_RAMSizes.Add( "16K", SIZE_16K );
                    m_RAMSize = "16K";
                    break;

				case SpecMode.SPEC_48K:
					m_RAMSizes.Add( "48K", SIZE_48K );
					m_RAMSize = "48K";
					break;

				case SpecMode.SPEC_128K:
					m_RAMSizes.Add( "128K", SIZE_128K );
					m_RAMSize = "128K";
					break;
			}

			return Status.STATUS_OK;
		}
		//-------------------------------------------------------------------------
		// ProcessFile
		// Reads the header into the registers and the RAM dump into the banks:
		// 0x4000 is bank 5, 0x8000 bank 2 and 0xC000 bank 0, or on a 128K file the
		// bank paged in by #7ffd; the other 128K banks follow in ascending order.
		//-------------------------------------------------------------------------
		private const int SNA_HEADER_SIZE = 27;
		private const int SNA_48K_SIZE = SNA_HEADER_SIZE + (int)SIZE_48K;
		private const int SNA_128K_EXTRA_SIZE = 4;

		private Status ProcessFile( ref string reason )
		{
			m_bankBytes = new byte[S128_NUMBER_OF_BANKS, SIZE_16K];
			m_bankUsed = new bool[S128_NUMBER_OF_BANKS];
			m_port7FFD = 0;
			m_portFFFD = 0xFF;
			m_soundReg = new int[NUMBER_OF_SOUND_REGISTERS];

			if ( m_fileSize < SNA_48K_SIZE )
			{
				reason = "Incorrect length";
				return Status.STATUS_INVALID_FILE;
			}

			m_regI   = m_fileBytes[0];
			m_regHL_ = m_fileBytes[1]  + ( m_fileBytes[2]  << 8 );
			m_regDE_ = m_fileBytes[3]  + ( m_fileBytes[4]  << 8 );
			m_regBC_ = m_fileBytes[5]  + ( m_fileBytes[6]  << 8 );
			m_regAF_ = m_fileBytes[7]  + ( m_fileBytes[8]  << 8 );
			m_regHL  = m_fileBytes[9]  + ( m_fileBytes[10] << 8 );
			m_regDE  = m_fileBytes[11] + ( m_fileBytes[12] << 8 );
			m_regBC  = m_fileBytes[13] + ( m_fileBytes[14] << 8 );
			m_regIY  = m_fileBytes[15] + ( m_fileBytes[16] << 8 );
			m_regIX  = m_fileBytes[17] + ( m_fileBytes[18] << 8 );
			// Only IFF2 is saved; IFF1 had the same value when the snapshot was taken.
			m_intIFF2 = ( m_fileBytes[19] & 0x04 ) != 0;
			m_intIFF1 = m_intIFF2;
			m_regR   = m_fileBytes[20];
			m_regAF  = m_fileBytes[21] + ( m_fileBytes[22] << 8 );
			m_regSP  = m_fileBytes[23] + ( m_fileBytes[24] << 8 );
			m_intIM  = m_fileBytes[25] & 0x03;
			m_borderColour = (byte)( m_fileBytes[26] & 0x07 );

			if ( m_fileSize == SNA_48K_SIZE )
			{
				m_specMode = SpecMode.SPEC_48K;
				LoadBank( 5, SNA_HEADER_SIZE );
				LoadBank( 2, SNA_HEADER_SIZE + (int)SIZE_16K );
				LoadBank( 0, SNA_HEADER_SIZE + (int)SIZE_32K );

				// As for .z80 files, a 48K snapshot whose upper banks are unused is a 16K one.
				if ( !m_bankUsed[0] && !m_bankUsed[2] )
				{
					m_specMode = SpecMode.SPEC_16K;
				}
				return Status.STATUS_OK;
			}

			if ( m_fileSize < SNA_48K_SIZE + SNA_128K_EXTRA_SIZE )
			{
				reason = "Incorrect length";
				return Status.STATUS_INVALID_FILE;
			}

			m_specMode = SpecMode.SPEC_128K;
			m_regPC = m_fileBytes[SNA_48K_SIZE] + ( m_fileBytes[SNA_48K_SIZE + 1] << 8 );
			m_port7FFD = m_fileBytes[SNA_48K_SIZE + 2];
			int pagedBank = m_port7FFD & 0x07;

			// A paged bank of 2 or 5 is stored twice, so six banks follow instead of five.
			int remainingBanks = 0;
			for ( int bank = 0; bank < S128_NUMBER_OF_BANKS; bank++ )
			{
				if ( bank != 2 && bank != 5 && bank != pagedBank )
				{
					remainingBanks++;
				}
			}

			if ( m_fileSize != SNA_48K_SIZE + SNA_128K_EXTRA_SIZE + remainingBanks * SIZE_16K )
			{
				reason = "Incorrect length";
				return Status.STATUS_INVALID_FILE;
			}

			LoadBank( 5, SNA_HEADER_SIZE );
			LoadBank( 2, SNA_HEADER_SIZE + (int)SIZE_16K );
			LoadBank( pagedBank, SNA_HEADER_SIZE + (int)SIZE_32K );

			int filePos = SNA_48K_SIZE + SNA_128K_EXTRA_SIZE;
			for ( int bank = 0; bank < S128_NUMBER_OF_BANKS; bank++ )
			{
				if ( bank != 2 && bank != 5 && bank != pagedBank )
				{
					LoadBank( bank, filePos );
					filePos += (int)SIZE_16K;
				}
			}

			return Status.STATUS_OK;
		}

		// A bank counts as used when any byte differs from 0xFF, as for .z80 files.
		private void LoadBank( int bank, int filePos )
		{
			bool bankUsed = false;
			for ( int i = 0; i < SIZE_16K; i++ )
			{
				m_bankBytes[bank, i] = m_fileBytes[filePos + i];
				bankUsed |= ( m_bankBytes[bank, i] != 0xFF );
			}
			m_bankUsed[bank] = bankUsed;
		}

		private Status ModifyReturnMechanism()
		{
			// Nothing to do if no return code to add
			if ( ! m_insertReturnCode )
			{
				return Status.STATUS_OK;
			}

			// pop PC, and adjust regSP
			if ( m_specMode != SpecMode.SPEC_128K )
			{
				// The 48K SNA header stores no PC: the resume address sits on the snapshot's
				// stack, low byte first, so it is read here and SP moves up by two as a RET would
				// leave it. 128K files carry PC after the RAM dump, so they skip this.
				m_regPC	 = FetchByte( m_regSP, 0 ) + ( FetchByte( m_regSP + 1, 0 ) << 8 );
				m_regSP += 2	;
			}

			// bank in RAM and insert return code
			return InsertSnapshot_ReturnCode();
		}

	}

}
