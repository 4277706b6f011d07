/*
 * Defines the contract a board implementation fulfils so the main window can stay board-neutral.
 * The board receives the form through Initialise, and the form relays its menu, toolbar and
 * context-menu events to it through members named after those handlers. The members take no event
 * arguments, and only the context-menu pair gets the sender. The board also handles loading,
 * saving, exporting and flashing, and answers the form's queries such as file count, compilation
 * name and export folder.
 */
namespace CartridgeCreator
{
	/// <summary>
	/// Delegate taking the path of a file to load.
	/// </summary>
	public delegate void FileToLoad(string filePath);

	/// <summary>
	/// Per-board operations behind the editing window. Most members mirror a menu or toolbar
	/// handler, so the form can forward each click to the board selected.
	/// </summary>
	internal interface TargetPCB
	{
		void LoadConfigFile(string filePath);
		void Initialise(frmCartridgeCreator mainForm);

		/// <summary>
		/// Each menu item and its matching toolbar button are separate members, so an
		/// implementation may route both to one action or handle them differently.
		/// </summary>
		void addFileMenuItem_Click();
		void anyFileMenuItem_Click();
		void addSnapshotMenuItem_Click();
		void addROMImageMenuItem_Click();
		void addZX80ProgramMenuItem_Click();
		void addZX81ProgramMenuItem_Click();
		void tsbAdd_ButtonClick();
		void tsmAnyFile_Click();
		void tsmSnapshot_Click();
		void tsmROM_Click();
		/// <summary>
		/// This member takes a path, so it can be called with a known file rather than from a
		/// click.
		/// </summary>
		void LoadProgramFile(string filePath);
		void tsmZX80Program_Click();
		void tsmZX81Program_Click();
		void tsbRemove_Click();
		void deleteFileToolStripMenuItem_Click();
		void removeAllFilesToolStripMenuItem_Click();
		void tsbMoveUp_Click();
		void tsbMoveDown_Click();
		void moveUpToolStripMenuItem_Click();
		void moveDownToolStripMenuItem_Click();
		void tsbCreate_Click();
		void createImageToolStripMenuItem_Click();

		/// <summary>
		/// The return value indicates whether the window may close.
		/// </summary>
		bool FormClosing();

		void saveToolStripButton_Click();
		void saveToolStripMenuItem_Click();
		void saveAsToolStripMenuItem_Click();
		void newToolStripButton_Click();
		void newToolStripMenuItem_Click();
		void openToolStripButton_Click();
		void openToolStripMenuItem_Click();

		void aboutToolStripMenuItem_Click();
		void helpToolStripButton_Click();

		/// <summary>
		/// These are the only handlers that receive the sender, so an implementation can tell which
		/// context menu is opening or closing.
		/// </summary>
		void contextMenuStrip_Opening(object sender);
		void contextMenuStrip_Closing(object sender);
		void cutTextContextMenuItem_Click();
		void cutTextToolStripMenuItem_Click();
		void copyTextContextMenuItem_Click();
		void copyTextToolStripMenuItem_Click();
		void pasteTextContextMenuItem_Click();
		void pasteTextToolStripMenuItem_Click();
		void deleteTextContextMenuItem_Click();
		void deleteTextToolStripMenuItem_Click();
		void undoTextContextMenuItem_Click();
		void undoTextToolStripMenuItem_Click();

		/// <summary>
		/// Four groups cover the same six fields (title, program type, RAM, publisher, year and
		/// reference): the asc set, the dsc set, and two unprefixed sets, the second with a 1
		/// suffix.
		/// </summary>
		void ascTitleToolStripMenuItem_Click();
		void ascProgramTypeToolStripMenuItem_Click();
		void ascRAMToolStripMenuItem_Click();
		void ascPublisherToolStripMenuItem_Click();
		void ascYearToolStripMenuItem_Click();
		void ascReferenceToolStripMenuItem_Click();
		void dscTitleToolStripMenuItem_Click();
		void dscProgramTypeToolStripMenuItem_Click();
		void dscRAMToolStripMenuItem_Click();
		void dscPublisherToolStripMenuItem_Click();
		void dscYearToolStripMenuItem_Click();
		void dscReferenceToolStripMenuItem_Click();
		void titleToolStripMenuItem_Click();
		void programTypeToolStripMenuItem_Click();
		void RAMToolStripMenuItem_Click();
		void publisherToolStripMenuItem_Click();
		void referenceToolStripMenuItem_Click();
		void yearToolStripMenuItem_Click();
		void titleToolStripMenuItem1_Click();
		void programTypeToolStripMenuItem1_Click();
		void RAMToolStripMenuItem1_Click();
		void publisherToolStripMenuItem1_Click();
		void referenceToolStripMenuItem1_Click();
		void yearToolStripMenuItem1_Click();

		void toolStripWebsiteLink_Click();

		void tsbSend_Click();
		void uploadImageToolStripMenuItem_Click();
		void tsbComPort_DropDownClosed();

		void LoadRecentConfigFile(string filePath);
		int GetFileCount();
		void UpdateOptions();
		/// <summary>
		/// Both return bool, so the form can stop what it is doing when the board reports false.
		/// </summary>
		bool FlashPROM();
		bool PromptSaveConfig();
		/// <summary>
		/// On failure, returns false and sets errorMessage.
		/// </summary>
		bool ExportCompilation(string zipFilePath, out string errorMessage);
		/// <summary>
		/// Both are read-only properties even though they are named like methods.
		/// </summary>
		string GetCompilationName { get; }
		string GetExportDirectory { get; }
		void ImportFile();
	}
}
