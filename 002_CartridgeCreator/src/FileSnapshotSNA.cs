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
			ModifyReturnMechanism();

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
			Status ret = InsertSnapshot_ReturnCode();

			return ret;
		}

	}

}
