namespace CartridgeCreator
{
    //----------------------------------------------------------------------------------

    // Stores the directories that were last accessed
    public class FilesAndDirectories
    {
        // List of most recent compilation files
        public MostRecent m_compilationMostRecent;

        // List of most recent program files
        public MostRecent m_fileMostRecent;

        // Default directory for compilation files
        public string m_lastSaveCompilationDirectory;

        // Default directory for compilation files
        public string m_lastOpenCompilationDirectory;

        // Default directory to load from
        public string m_lastAddProgramDirectory;

        // Default directory to load from
        public string m_lastAddColourDirectory;

        // Default directory to load from
        public string m_lastAddCharactersDirectory;

        // Default directory to which the cartridge is saved
        public string m_lastCreateDirectory;

        /// <summary>
        /// Extension of the last cartridge type created, stored with its leading dot, for example
        /// ".bin".
        /// </summary>
        public string m_lastCreateType;

        // Default directory to save to
        public string m_lastExportCompilationDirectory;

        // Default directory to import from
        public string m_lastImportCompilationDirectory;

        // Last type of file used when adding a program
        public int m_lastAddProgramFilterIndex;

        // Name of last compilation opened/saved
        public string m_lastCompilationName;

        //-------------------------------------------------------------------------

        // Set the default directories to the data path
        public void Initialise
        (
            string dataPath
        )
        {
            // Every listed directory starts at the data path so the first file dialog opens there.
            m_lastSaveCompilationDirectory = dataPath;
            m_lastOpenCompilationDirectory = dataPath;
            m_lastAddProgramDirectory = dataPath;
            m_lastCreateDirectory = dataPath;
            m_lastExportCompilationDirectory = dataPath;
            m_lastImportCompilationDirectory = dataPath;
            m_lastAddColourDirectory = dataPath;
            m_lastAddCharactersDirectory = dataPath;
            m_lastCreateType = ".bin";
            // FileDialog.FilterIndex is 1-based, so 1 selects the first filter entry.
            m_lastAddProgramFilterIndex = 1;                           // 'tap' type program file
        }
    }
}
