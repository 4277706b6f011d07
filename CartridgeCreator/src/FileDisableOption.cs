namespace CartridgeCreator
{
    /// <summary>
    /// Built-in menu entry that turns the cartridge off, so it has no file behind it.
    /// </summary>
    internal class FileDisableOption : FileProgram
    {
        /// <summary>
        /// The empty path passed to the base marks an entry not backed by a file.
        /// </summary>
        public FileDisableOption(uint menuTableEntryLength)
        : base("", menuTableEntryLength)
        {
            Type = FileType.TYPE_DISABLE;
            Title = "Disable ROM Cartridge";     // must not exceed 32 chars
            Year = "2009";                          // must not exceed 4 chars
            RAMSize = "John Smith";                 // must not exceed 20 chars
            Reference = "V1.07";                    // must not exceed 9 chars
            Publisher = "www.retrotools.example";   // must not exceed 32 chars

            m_Spectrum128PagingLocked = false;
            // Cartridge paging stays locked while Spectrum 128 paging stays free.
            m_cartridgePagingLocked = true;

            m_specMode = SpecMode.SPEC_16K;
        }

        /// <summary>
        /// There is no file data to read, so loading always succeeds.
        /// </summary>
        public override Status Load
        (
            bool menuUsed,
            ref string reason
        )
        {
            // Nothing to do
            return Status.STATUS_OK;
        }
    }
}
