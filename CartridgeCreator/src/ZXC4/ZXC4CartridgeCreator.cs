/*
 * Provides a Windows Forms panel that builds a compilation cartridge image for one computer and
 * board pair, keeping the list of chosen program files and showing their space use and per-program
 * options. Initialise must run before anything else: it creates the PROM model, loads the menu and
 * flash code (which sets the program limit), loads emulator ROMs on the Spectrum, then sets up the
 * controls and clears the configuration. Menu and toolbar handlers lead to AddFile, which shows a
 * dialog filtered to the types the computer takes. AddFile passes the chosen files to AddNewFiles,
 * and LoadProgramFile passes a single file; both go through InsertFileIntoMenu, which checks the
 * program limit and calls InsertFile. For ZX80 and ZX81 programs, InsertFileIntoMenu also makes
 * the needed emulator selectable and sets the paging lock box. When a program cannot be placed,
 * RevertFile takes it back out, together with any emulator just added, and asks whether to carry
 * on with the remaining files.
 */
using System;
using System.IO;
using System.Windows.Forms;


namespace CartridgeCreator.ZXC4
{
	public partial class ZXC4CartridgeCreator : System.Windows.Forms.UserControl, TargetPCB
	{	
		/// <summary>
		/// Column indexes of lstFiles, in the same order InitControls adds the columns: 0 is Title
		/// and 7 is File.
		/// </summary>
		public const int COLUMN_TITLE = 0;
		public const int COLUMN_TYPE = 1;
		public const int COLUMN_RAM = 2;
		public const int COLUMN_PUBLISHER = 3;
		public const int COLUMN_YEAR = 4;
		public const int COLUMN_REFERENCE = 5;
		public const int COLUMN_SIZE = 6;
		public const int COLUMN_FILE = 7;

		/// <summary>
		/// Windows Forms treats a column width of -2 as "size to the header"; it is given only to
		/// File, the last column.
		/// </summary>
		const int VARIABLE_WIDTH = -2;

		public const byte SOF = 0xB5;
		public const byte EOF = 0x46;
		
		/// <summary>
		/// The limit on visible programs when menu code is available; without menu code Initialise
		/// lowers the limit to 1.
		/// </summary>
		public const uint MAX_PROGRAMS = 254;

		private const string DEFAULT_CARTRIDGE_TITLE = "ZX Compilation Cartridge";
		
		public const int HEADER_LENGTH = 12;

		/// <summary>
		/// Text values shown in cbxPagingLocked; InsertFileIntoMenu picks one from the program's
		/// two paging lock flags.
		/// </summary>
		private const string PAGING_NONE = "None";
		private const string PAGING_128 = "128 Only";
		private const string PAGING_ZXC = "ZXC Only";
		private const string PAGING_128_ZXC = "128 + ZXC";

		/// <summary>
		/// InsertFileIntoMenu returns only STATUS_OK or STATUS_FULL; RevertFile returns
		/// STATUS_FULL, STATUS_INVALID_FILE, STATUS_ABORT or STATUS_OK.
		/// </summary>
		public enum Status { STATUS_OK, STATUS_FULL, STATUS_ABORT, STATUS_IGNORE, STATUS_INVALID_FILE, STATUS_FILE_NOT_FOUND, STATUS_CANCEL,
							 STATUS_COULD_NOT_SAVE, STATUS_OTHER_PCB, STATUS_OTHER_COMPUTER, STATUS_UNSUPPORTED_PCB, STATUS_UNSUPPORTED_VERSION }

		/// <summary>
		/// The kinds of tape file the image can be written as.
		/// </summary>
		public enum FileT { TAP_FILE, TZX_FILE, TAPE_MENU }

		/// <summary>
		/// A run of populated bytes in one bank, sent or written as one programming block.
		/// </summary>
		public struct Block
		{
			public int number;
			public int bank;
			public int startAddress;
			public int length;
			public bool erase;
		}

		/// <summary>
		/// The computer ("Spectrum", "ZX81", "ZX80 4K" or "ZX80 8K") and the board this panel serves.
		/// </summary>
		private readonly string m_computer;
		/// <summary>
		/// Passed with m_computer to the PROM constructor in Initialise.
		/// </summary>
		private readonly string m_pcb;

		/// <summary>
		/// Created in Initialise; every method that counts files or space depends on it, so none of
		/// them may run before Initialise.
		/// </summary>
		private PROM m_prom;
		/// <summary>
		/// Either MAX_PROGRAMS or 1, depending on whether the menu code loaded; InsertFileIntoMenu
		/// compares the visible file count against it.
		/// </summary>
		private uint m_maxPrograms;
		private bool m_menuAvailable;
		/// <summary>
		/// Decides whether the Include Flash box starts as "Hidden" or "No".
		/// </summary>
		private bool m_flashAvailable;
				
		/// <summary>
		/// Emulator ROM file names, looked up in the application's startup folder; a name whose
		/// file fails to load is skipped.
		/// </summary>
		private string[] ZX80Emulators = { "S128_ZX80_ROM.BIN", 
										   "S128_ZX80+_ROM.BIN" };

		private string[] ZX81Emulators = { "S128_ZX81_ED2_ROM.BIN", 
										   "S128_ZX81_ED1_ROM.BIN", 
										   "S128_ZX81+_ROM.BIN", 
										   "S128_ZX81_ED2_QS_ROM.BIN", 
										   "S128_ZX81_ED2_DK_ROM.BIN", 
										   "S128_ZX81_ED2_KA_ROM.BIN",
										   "S128_ZX80_8K_ROM.BIN",
										   "S128_TS1500_ROM.BIN"};
				
		/// <summary>
		/// The programs placed in the cartridge; an emulator image may also be held here, since
		/// RevertFile removes one from this list.
		/// </summary>
		private System.Collections.Generic.List<FileProgram> m_files = new System.Collections.Generic.List<FileProgram>();
		/// <summary>
		/// Only the emulator ROMs that loaded with STATUS_OK, searched by Description when a
		/// program names the emulator it needs.
		/// </summary>
		private System.Collections.Generic.List<FileROMImage> m_ZX80Emulators = new System.Collections.Generic.List<FileROMImage>();
		private System.Collections.Generic.List<FileROMImage> m_ZX81Emulators = new System.Collections.Generic.List<FileROMImage>();

		private CartridgeCreator.Common.PathRemapper m_remapper = new CartridgeCreator.Common.PathRemapper();

		/// <summary>
		/// Snapshots of the Startup and Include Flash texts, taken in Initialise after InitControls
		/// has set their defaults.
		/// </summary>
		private string m_editedText;
		private string m_editedIncludeFlashText;
		private bool m_blankConfig;
		/// <summary>
		/// Set true by ClearConfiguration only while it resets the controls; RevertFile clears it
		/// before marking the configuration changed.
		/// </summary>
		private bool m_ignoreDirtyFlag;

		private ListViewColumnSorter lvwColumnSorter;

		private frmCartridgeCreator m_mainForm;
		private bool m_searchSelectedFolderForOtherMissingFiles;
		private bool m_skipAllMissingFiles;

		private System.ComponentModel.IContainer components;
		private GroupBox grpCartridgeDetails;
		private Label lblFlash;
		private TextBox tbxFlash;
		private Label lblIncludeFlash;
		private ComboBox cbxIncludeFlash;
		private Label lblMemoryType;
		private ComboBox cbxMemoryType;
		private Label lblStartup;
		private ComboBox cbxStartup;
		private Label lblMenu;
		private TextBox tbxMenu;
		private TextBox tbxNumberOfPrograms;
		private TextBox tbxCartridgeTitle;
		private Label lblCartridgeTitle;
		private TextBox tbxFree;
		private Label lblNumberOfPrograms;
		private Label lblPrograms;
		private Label lblMinPROM;
		private TextBox tbxMinPROM;
		private Label lblFree;
		private TextBox tbxPrograms;
		private Label label3;
		private Label label2;
		private Label lblSize;
		private Label lblFileRAM;
		private Label lblFilePublisher;
		private Label lblListFile;
		private ListView lstFiles;
		private GroupBox grpProgramDetails;
		private ComboBox cbxPause;
		private Label lblPause;
		private Label lblVisibleInMenu;
		private ComboBox cbxVisibleInMenu;
		private Label lblFileMenu;
		private TextBox tbxFileMenu;
		private Label lblFileProgram;
		private TextBox tbxFileProgram;
		private TextBox tbxFileDead;
		private Label lblFilePaging;
		private Label lblFileDead;
		private TextBox tbxFilePaging;
		private ComboBox cbxEmulator;
		private Label lblEmulator;
		private TextBox tbxFile;
		private Label lblFile;
		private ComboBox cbxYear;
		private ComboBox cbxPagingLocked;
		private Label lblPagingLocked;
		private ComboBox cbxAutorun;
		private Label lblAutorun;
		private TextBox tbxReference;
		private Label lblReference;
		private Label lblYear;
		private TextBox tbxPublisher;
		private Label lblPublisher;
		private ComboBox cbxRAMSize;
		private Label lblRAM;
		private TextBox tbxType;
		private Label lblType;
		private TextBox tbxTitle;
		private Label lblTitle;
		private Label lblListType;
		private Label lblListTitle;
		private Label lblIncludeChars;
		private ComboBox cbxIncludeChars;
		private Label lblColourFile;
		private TextBox tbxColourFile;
		private Button btnColourFile;
		private Button btnClearColourFile;
		private Label lblCharactersFile;
		private TextBox tbxCharactersFile;
		private Button btnCharactersFile;
		private Button btnClearCharactersFile;
		private OpenFileDialog browseFileDialog;

		/// <summary>
		/// The Spectrum panel for the ZXC4 board; other computer or board panels go through the
		/// protected constructor.
		/// </summary>
		public ZXC4CartridgeCreator() : this("Spectrum", "ZXC4")
		{
		}

		/// <summary>
		/// InitializeComponent must run first, because it creates lstFiles, which the sorter is
		/// attached to.
		/// </summary>
		protected ZXC4CartridgeCreator(string computer, string pcb)
		{
			m_computer = computer;
			m_pcb = pcb;
			InitializeComponent();

			// Create an instance of a ListView column sorter and assign it 
			// to the ListView control.
			lvwColumnSorter = new ListViewColumnSorter();
			lstFiles.ListViewItemSorter = lvwColumnSorter;
			// Leave the list unsorted initially.
			lvwColumnSorter.Order = SortOrder.None;
			lvwColumnSorter.SortColumn = 0;
		}

		private void ZXC4CartridgeCreator_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The steps run in a fixed order: InitControls reads m_prom.CharsetAvailable and
		/// m_flashAvailable, so PROM loading comes first, and ClearConfiguration and the handlers
		/// reach m_mainForm, so it is stored before anything else.
		/// </summary>
		public void Initialise(frmCartridgeCreator mainForm)
		{			
			m_mainForm = mainForm;
			m_prom = new PROM(m_computer, m_pcb);
			m_menuAvailable = m_prom.LoadMenuCode();
			m_flashAvailable = m_prom.LoadFlashCode();
			// If the menu code loads, up to 254 programs are allowed; if not, the limit is one.
			m_maxPrograms = m_menuAvailable ? MAX_PROGRAMS : 1;
								
			// Only the Spectrum runs ZX80 and ZX81 programs through emulator ROMs.
			if (m_computer == "Spectrum")
			{
				LoadZX80Emulators(Application.StartupPath);
				LoadZX81Emulators(Application.StartupPath);
			}

			m_ignoreDirtyFlag = false;

			InitControls();
			
			// Taken after InitControls and before ClearConfiguration, so these hold the default
			// texts ("Auto" for Startup, "Hidden" or "No" for Include Flash).
			m_editedText = cbxStartup.Text;
			m_editedIncludeFlashText = cbxIncludeFlash.Text;

			ClearConfiguration();	
			
			// Reset serial port options in case the user has switched hardware types
			m_mainForm.tsbComPort_Click(null, null);

			// Make sure that the menu and flash dependent options are correct
			UpdateOptions();
		}
		
		public int GetFileCount()
		{
			return lstFiles.Items.Count;
		}
		
		/// <summary>
		/// Builds a fixed subfolder under the local application data folder and creates it on first
		/// use, so the returned path always exists.
		/// </summary>
		private string GetUserDataPath()
		{
			string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			
			path = System.IO.Path.Combine(path, @"ExampleWorks\ZX ROM Cartridge Creator");
						
			if (!System.IO.Directory.Exists(path))
			{
				System.IO.Directory.CreateDirectory(path);
			}
			
			return path;
		}

		/// <summary>
		/// The last-used folders and recent lists of this panel's computer.
		/// </summary>
		private FilesAndDirectories FileAndDirectories
		{
			// Any computer name other than the three listed, "Spectrum" included, uses the
			// Spectrum set.
			get
			{
				switch (m_computer)
				{
					case "ZX81":
						return m_mainForm.m_FileAndDirectoriesZX81;
					case "ZX80 4K":
						return m_mainForm.m_FileAndDirectoriesZX80_4K;
					case "ZX80 8K":
						return m_mainForm.m_FileAndDirectoriesZX80_8K;
					default:
						return m_mainForm.m_FileAndDirectoriesSpectrum;
				}
			}
		}

		/// <summary>
		/// The add dialog's filters after "All Programs", in the order of the filter indexes the
		/// menu items choose (2 snapshots, 3 ZX80, 4 ZX81, 5 ROM images), and a type of each.
		/// </summary>
		private static readonly string[] ADD_FILTERS = {
			"Snapshots (*.z80;*.sna;*.szx)|*.z80;*.sna;*.szx",
			"ZX80 Programs (*.o;*.80;*.p80)|*.o;*.80;*.p80",
			"ZX81 Programs (*.p;*.81;*.p81)|*.p;*.81;*.p81",
			"ROM Images (*.rom;*.bin)|*.rom;*.bin" };
		/// <summary>
		/// Pairs entry for entry with ADD_FILTERS; only ComputerTakes reads it, and the snapshot
		/// entry uses the Z80 type to stand for the whole snapshot filter.
		/// </summary>
		private static readonly FileProgram.FileType[] ADD_FILTER_TYPES = {
			FileProgram.FileType.TYPE_SNAPSHOT_Z80, FileProgram.FileType.TYPE_ZX80, FileProgram.FileType.TYPE_ZX81, FileProgram.FileType.TYPE_ROM };

		/// <summary>
		/// The Spectrum takes every type; the ZX81 its programs and ROM images; the ZX80 with the 8K
		/// ROM ZX81 programs; the ZX80 with the 4K ROM ZX80 programs.
		/// </summary>
		private bool ComputerTakes(FileProgram.FileType type)
		{
			// An unrecognised computer name falls to the default and takes every type, the same as
			// the Spectrum.
			switch (m_computer)
			{
				case "ZX81":
					return type == FileProgram.FileType.TYPE_ZX81 || type == FileProgram.FileType.TYPE_ROM;
				case "ZX80 8K":
					return type == FileProgram.FileType.TYPE_ZX81;
				case "ZX80 4K":
					return type == FileProgram.FileType.TYPE_ZX80;
				default:
					return true;
			}
		}

		/// <summary>
		/// The dirty-suppression flag stays raised while the title, startup text and file list are
		/// reset, and it is lowered again only at the end. m_configChanged is set to false and
		/// m_blankConfig to true, so a fresh compilation counts as unchanged.
		/// </summary>
		private void ClearConfiguration()
		{
			m_ignoreDirtyFlag = true;

			// Clear the configuration back to the blank default
			tbxCartridgeTitle.Text = DEFAULT_CARTRIDGE_TITLE;
			m_mainForm.m_configChanged = false;
			m_blankConfig = true;
			cbxStartup.Text = "Auto";
			// Set before UpdateConfigName so that the main window shows the new default name.
			FileAndDirectories.m_lastCompilationName = "New Compilation.zxc";
			
			m_mainForm.UpdateConfigName();

			RemoveAllFiles();

			m_ignoreDirtyFlag = false;
		}

		/// <summary>
		/// Needs m_mainForm and m_prom, so it is called only from Initialise once both are set.
		/// </summary>
		private void InitControls()
		{
			// Initialise the files list view
			lstFiles.Columns.Clear();
			lstFiles.Columns.Add("Title", 225, HorizontalAlignment.Left);
			lstFiles.Columns.Add("Type", 100, HorizontalAlignment.Center);
			lstFiles.Columns.Add("RAM", 55, HorizontalAlignment.Center);
			lstFiles.Columns.Add("Publisher", 210, HorizontalAlignment.Left);
			lstFiles.Columns.Add("Year", 60, HorizontalAlignment.Center);
			lstFiles.Columns.Add("Reference", 100, HorizontalAlignment.Center);
			lstFiles.Columns.Add("Size", 55, HorizontalAlignment.Center);
			lstFiles.Columns.Add("File", VARIABLE_WIDTH, HorizontalAlignment.Left);
			 
			// Initialise the combo boxes
			cbxYear.Items.Clear();
			cbxYear.Items.Add("");
			// The year list holds a blank entry, then every year from 1980 up to the current year,
			// in order.
			for (uint i = 1980; i <= DateTime.Now.Year; i++)
			{
				cbxYear.Items.Add(i.ToString());
			}
			
			cbxStartup.Text = "Auto";
			cbxMemoryType.Text = "FLASH";
			// The Programmer utility defaults to hidden when its code loaded, and otherwise cannot
			// be included.
			cbxIncludeFlash.Text = m_flashAvailable ? "Hidden" : "No";
			cbxIncludeChars.Text = "No";
			cbxIncludeChars.Enabled = m_prom.CharsetAvailable;

			// Colour and character files are for programs on the ZX80 and ZX81 themselves.
			bool native = (m_computer != "Spectrum");
			lblColourFile.Visible = native;
			tbxColourFile.Visible = native;
			btnColourFile.Visible = native;
			btnClearColourFile.Visible = native;
			lblCharactersFile.Visible = native;
			tbxCharactersFile.Visible = native;
			btnCharactersFile.Visible = native;
			btnClearCharactersFile.Visible = native;

			// The editable boxes take the main window's Undo, Cut, Copy, Paste and Delete menu.
			tbxCartridgeTitle.ContextMenuStrip = m_mainForm.contextMenuStrip;
			tbxTitle.ContextMenuStrip = m_mainForm.contextMenuStrip;
			tbxPublisher.ContextMenuStrip = m_mainForm.contextMenuStrip;
			tbxReference.ContextMenuStrip = m_mainForm.contextMenuStrip;
			// Mono gives each text box a context menu of its own, which would be shown instead.
			tbxCartridgeTitle.ContextMenu = null;
			tbxTitle.ContextMenu = null;
			tbxPublisher.ContextMenu = null;
			tbxReference.ContextMenu = null;

			tbxCartridgeTitle.BackColor = System.Drawing.SystemColors.Window;
			tbxTitle.BackColor = System.Drawing.SystemColors.Window;
			tbxPublisher.BackColor = System.Drawing.SystemColors.Window;
			tbxReference.BackColor = System.Drawing.SystemColors.Window;
			cbxRAMSize.BackColor = System.Drawing.SystemColors.Window;
			cbxYear.BackColor = System.Drawing.SystemColors.Window;
			cbxAutorun.BackColor = System.Drawing.SystemColors.Window;
			cbxPagingLocked.BackColor = System.Drawing.SystemColors.Window;
			cbxEmulator.BackColor = System.Drawing.SystemColors.Window;
			cbxStartup.BackColor = System.Drawing.SystemColors.Window;
			cbxVisibleInMenu.BackColor = System.Drawing.SystemColors.Window;
			cbxPause.BackColor = System.Drawing.SystemColors.Window;
			
			// An empty ContextMenu takes the place of the built-in edit menu on these display and
			// read-only boxes, so right-clicking them shows no menu.
			tbxType.ContextMenu = new ContextMenu();
			cbxYear.ContextMenu = new ContextMenu();
			tbxMinPROM.ContextMenu = new ContextMenu();
			tbxPrograms.ContextMenu = new ContextMenu();
			tbxFree.ContextMenu = new ContextMenu();
			tbxMenu.ContextMenu = new ContextMenu();
			tbxFileDead.ContextMenu = new ContextMenu();
			tbxFilePaging.ContextMenu = new ContextMenu();
			tbxFileMenu.ContextMenu = new ContextMenu();
			tbxFileProgram.ContextMenu = new ContextMenu();
			tbxFile.ContextMenu = new ContextMenu();
			tbxNumberOfPrograms.ContextMenu = new ContextMenu();
			cbxPause.ContextMenu = new ContextMenu();
			
			m_mainForm.EnableCopyPasteControls(false);
			
			ToolTip toolTip1 = new ToolTip();
			
			// The delays are in milliseconds: a tip appears after 0.3 s, stays for 5 s, and
			// follows from one label to the next after 0.5 s; ShowAlways shows tips even when the
			// form is inactive.
			toolTip1.AutoPopDelay = 5000;
			toolTip1.InitialDelay = 300;
			toolTip1.ReshowDelay = 500;
			toolTip1.ShowAlways = true;
			
			toolTip1.SetToolTip(lblCartridgeTitle, "The text displayed as the title of the cartridge in the menu");
			toolTip1.SetToolTip(lblStartup, "Selects whether to insert a menu even if there is only a single program");
			toolTip1.SetToolTip(lblNumberOfPrograms, "The number of programs that will be visible in the menu");
			toolTip1.SetToolTip(lblMinPROM, "The minimum capacity ROM required for the selected programs");
			toolTip1.SetToolTip(lblMenu, "The space occupied by the startup or menu code");
			toolTip1.SetToolTip(lblPrograms, "The space occupied by all of the selected programs");
			toolTip1.SetToolTip(lblFree, "The amount of space available for storage of other programs within the current ROM");
			toolTip1.SetToolTip(lblTitle, "The name of the selected program as it will appear in the menu");
			toolTip1.SetToolTip(lblPublisher, "The publisher of the selected program, used within the menu");
			toolTip1.SetToolTip(lblFile, "The full path to the selected program");
			toolTip1.SetToolTip(lblType, "The type of the program currently selected");
			toolTip1.SetToolTip(lblReference, "A free-form reference number for the selected program, such as an ID or a version number");
			toolTip1.SetToolTip(lblRAM, "The amount of RAM required for a snapshot or ROM program, or the emulated RAM pack capacity for a ZX80 or ZX81 program");
			toolTip1.SetToolTip(lblYear, "The year that the selected program was produced");
			toolTip1.SetToolTip(lblAutorun, "The line number within the selected ZX80 or ZX81 program to run the program from");
			toolTip1.SetToolTip(lblPagingLocked, "Specifies whether to lock the Spectrum 128 paging mechanism, and also the ZXC paging mechanism");
			toolTip1.SetToolTip(lblEmulator, "The emulator to use to run the selected ZX80 or ZX81 program");
			toolTip1.SetToolTip(lblVisibleInMenu, "Selects the emulator used by a ZX80 or ZX81 program to also be made visible within the menu");
			toolTip1.SetToolTip(lblFileProgram, "The space occupied by the selected program");
			toolTip1.SetToolTip(lblFileMenu, "The space required by the menu configuration for the selected program");
			toolTip1.SetToolTip(lblFilePaging, "The amount of unusable space spanned by the selected program, i.e. that reserved for the ZXC memory mapped paging mechanism");
			toolTip1.SetToolTip(lblFileDead, "The amount of void space caused by the insertion the selected program, e.g. to avoid paging the ZX Interface 2 at 1708h");
			toolTip1.SetToolTip(lblPause, "Selects whether to wait for a key after the program loads, useful for allowing a loading screen to remain visible");
			toolTip1.SetToolTip(lblFlash, "The space occupied by the Programmer utility code");
			toolTip1.SetToolTip(lblIncludeFlash, "Selects whether to include the Programmer utility (hidden or displayed in the menu)");
		}
				
		/// <summary>
		/// Each name is joined to the folder with a backslash and loaded; only images that return
		/// STATUS_OK are added, in table order. The list is appended to and never cleared here.
		/// </summary>
		public void LoadZX80Emulators(string path)
		{
			for (int i = 0; i <= ZX80Emulators.GetUpperBound(0); i++) 
			{
				FileROMImage emulator = new FileROMImage(path + "\\" + ZX80Emulators[i], PROM.MENU_TABLE_ENTRY_LENGTH);
				FileProgram.Status status = emulator.Load(false);
				
				if (status == FileProgram.Status.STATUS_OK)
				{
					m_ZX80Emulators.Add(emulator);
				}
			}
		}

		/// <summary>
		/// Works the same way as LoadZX80Emulators, but for the ZX81 ROM table and list.
		/// </summary>
		public void LoadZX81Emulators(string path)
		{
			for (int i = 0; i <= ZX81Emulators.GetUpperBound(0); i++) 
			{
				FileROMImage emulator = new FileROMImage(path + "\\" + ZX81Emulators[i], PROM.MENU_TABLE_ENTRY_LENGTH);
				FileProgram.Status status = emulator.Load(false);
				
				if (status == FileProgram.Status.STATUS_OK)
				{
					m_ZX81Emulators.Add(emulator);
				}
			}
		}

		/// <summary>
		/// Returns the first loaded image whose Description matches exactly, or null if none does;
		/// InsertFileIntoMenu allows for the null.
		/// </summary>
		private FileROMImage FindZX80Emulator(string emulatorRequired)
		{
			foreach (FileROMImage image in m_ZX80Emulators)	
			{
				if (image.Description == emulatorRequired)
					return image;	
			}
			return null;
		}

		private FileROMImage FindZX81Emulator(string emulatorRequired)
		{
			foreach (FileROMImage image in m_ZX81Emulators)	
			{
				if (image.Description == emulatorRequired)
					return image;	
			}
			return null;
		}
		
		/// <summary>
		/// While the wait cursor is showing, every edit control is disabled. Otherwise each control
		/// is enabled only when the program allows it and there is something to choose: the text
		/// fields need at least one visible file, and the combo boxes need items. With no program
		/// selected, all fields are blanked and disabled. In every case the space figures are
		/// refreshed through DisplayProgramSpaceUsage, which receives null in that case.
		/// </summary>
		private void UpdateProgramDetails(FileProgram prog)
		{			
			bool enabled = this.Cursor != Cursors.WaitCursor;
			
			if (prog != null)
			{
				uint cVisible = m_prom.CountVisibleFiles(m_files);
				
				tbxTitle.Enabled = enabled && prog.TitleEnabled && (cVisible >= 1);
				tbxPublisher.Enabled = enabled && prog.PublisherEnabled && (cVisible >= 1);
				tbxReference.Enabled = enabled && prog.ReferenceEnabled && (cVisible >= 1);
				cbxRAMSize.Enabled = enabled && prog.RAMSizeEnabled && (cbxRAMSize.Items.Count >= 1);
				cbxYear.Enabled = enabled && prog.YearEnabled && (cVisible >= 1);
				cbxAutorun.Enabled = enabled && prog.AutoRunEnabled && (cbxAutorun.Items.Count >= 1);
				cbxPagingLocked.Enabled = enabled && prog.PagingEnabled && (cbxPagingLocked.Items.Count >= 1);
				cbxEmulator.Enabled = enabled && prog.EmulatorRequiredEnabled && (cbxEmulator.Items.Count >= 1);
				cbxVisibleInMenu.Enabled = enabled && prog.VisibleInMenuEnabled;
				bool zx8x = (prog.Type == FileProgram.FileType.TYPE_ZX80 || prog.Type == FileProgram.FileType.TYPE_ZX81);
				btnColourFile.Enabled = enabled && zx8x;
				// The Clear buttons are enabled only when a colour or character file is already
				// set.
				btnClearColourFile.Enabled = enabled && zx8x && prog.ColourFilePath != "";
				btnCharactersFile.Enabled = enabled && zx8x;
				btnClearCharactersFile.Enabled = enabled && zx8x && prog.CharactersFilePath != "";
				cbxPause.Enabled = enabled && prog.PagingEnabled;
				
				ListViewItem item = GetCurrentItem();
				SetProgramVisibility(item, prog.DisplayInMenu);
			}
			else
			{
				tbxTitle.Text = "";
				tbxPublisher.Text = "";
				tbxReference.Text = "";
				cbxRAMSize.Items.Clear();
				cbxYear.Text = "";
				cbxAutorun.Items.Clear();
				cbxPagingLocked.Items.Clear();
				tbxFile.Text = "";
				tbxType.Text = "";
				cbxEmulator.Items.Clear();
				cbxVisibleInMenu.Items.Clear();
				cbxPause.Text = "No";

				tbxTitle.Enabled = false;
				tbxPublisher.Enabled = false;
				tbxReference.Enabled = false;
				cbxRAMSize.Enabled = false;
				cbxYear.Enabled = false;
				cbxAutorun.Enabled = false;
				cbxPagingLocked.Enabled = false;
				cbxEmulator.Enabled = false;
				cbxVisibleInMenu.Enabled = false;
				cbxPause.Enabled = false;
				tbxColourFile.Text = "";
				tbxCharactersFile.Text = "";
				btnColourFile.Enabled = false;
				btnClearColourFile.Enabled = false;
				btnCharactersFile.Enabled = false;
				btnClearCharactersFile.Enabled = false;
			}

			DisplayProgramSpaceUsage(prog);
		}

		/// <summary>
		/// Keeps the last filter index. The other handlers set the menu numbering before AddFile: 1
		/// all, 2 snapshots, 3 ZX80, 4 ZX81, 5 ROM images. The toolbar versions focus the file list
		/// first.
		/// </summary>
		public void addFileMenuItem_Click()
		{
			AddFile();
		}

		public void anyFileMenuItem_Click()
		{
			FileAndDirectories.m_lastAddProgramFilterIndex = 1;
			AddFile();
		}

		public void addSnapshotMenuItem_Click()
		{
			FileAndDirectories.m_lastAddProgramFilterIndex = 2;
			AddFile();
		}

		public void addROMImageMenuItem_Click()
		{
			FileAndDirectories.m_lastAddProgramFilterIndex = 5;
			AddFile();
		}

		public void addZX80ProgramMenuItem_Click()
		{
			FileAndDirectories.m_lastAddProgramFilterIndex = 3;
			AddFile();
		}
		
		public void addZX81ProgramMenuItem_Click()
		{
			FileAndDirectories.m_lastAddProgramFilterIndex = 4;
			AddFile();
		}
		
		public void tsbAdd_ButtonClick()
		{
			lstFiles.Focus();
			AddFile();
		}

		public void tsmAnyFile_Click()
		{
			lstFiles.Focus();
			FileAndDirectories.m_lastAddProgramFilterIndex = 1;
			AddFile();
		}

		public void tsmSnapshot_Click()
		{
			lstFiles.Focus();
			FileAndDirectories.m_lastAddProgramFilterIndex = 2;
			AddFile();
		}

		public void tsmROM_Click()
		{
			lstFiles.Focus();
			FileAndDirectories.m_lastAddProgramFilterIndex = 5;
			AddFile();
		}

		public void tsmZX80Program_Click()
		{
			lstFiles.Focus();
			FileAndDirectories.m_lastAddProgramFilterIndex = 3;
			AddFile();
		}
		
		public void tsmZX81Program_Click()
		{
			lstFiles.Focus();
			FileAndDirectories.m_lastAddProgramFilterIndex = 4;
			AddFile();
		}
		
		/// <summary>
		/// Builds the dialog filter from the types ComputerTakes allows. filterIndexes maps each
		/// dialog position back to the menu numbering. For the ZX81, snapshots and ZX80 are
		/// dropped, so filterIndexes is {1,4,5}, and "All Programs" lists
		/// *.p;*.81;*.p81;*.rom;*.bin.
		/// </summary>
		private void AddFile()
		{
			lstFiles.Select();
			
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Title = "Select Program";
			// Only the types this computer takes are offered; the filter indexes the menu items
			// choose are mapped onto the entries shown.
			System.Collections.Generic.List<int> filterIndexes = new System.Collections.Generic.List<int> { 1 };
			string filters = "";
			string extensions = "";
			for (int index = 2; index <= ADD_FILTERS.Length + 1; index++)
			{
				if (ComputerTakes(ADD_FILTER_TYPES[index - 2]))
				{
					filterIndexes.Add(index);
					string filter = ADD_FILTERS[index - 2];
					filters += "|" + filter;
					// Each filter's extension list is the text after its '|', and the lists are
					// joined with ';' into the "All Programs" entry.
					extensions += ((extensions == "") ? "" : ";") + filter.Substring(filter.IndexOf('|') + 1);
				}
			}
			openFileDialog.Filter = "All Programs (" + extensions + ")|" + extensions + filters;
			openFileDialog.DefaultExt = "z80";
			// The stored menu index is converted to its dialog position. In the ZX81 case, 5 is at
			// position 2, so the dialog opens on entry 3. An index not offered, such as 2, gives
			// -1 + 1 = 0, so Math.Max falls back to entry 1.
			openFileDialog.FilterIndex = Math.Max(1, filterIndexes.IndexOf(FileAndDirectories.m_lastAddProgramFilterIndex) + 1);
			openFileDialog.CheckFileExists = true;
			openFileDialog.Multiselect = true;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.InitialDirectory = FileAndDirectories.m_lastAddProgramDirectory;
			
			if (openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			// Converts back to menu numbering, so dialog entry 3 in the ZX81 case is stored as 5
			// for the next time the dialog opens.
			FileAndDirectories.m_lastAddProgramFilterIndex = filterIndexes[openFileDialog.FilterIndex - 1];
			// The folder is taken from FileName, which is the first selected file when several are
			// chosen.
			FileAndDirectories.m_lastAddProgramDirectory = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
			
			string[] filenames = openFileDialog.FileNames;
					
			AddNewFiles(ref filenames);
		}
		
		/// <summary>
		/// DoEvents and Refresh let the wait cursor and the disabled controls appear before the
		/// possibly long loop starts. Files go in one at a time. Only a file inserted with
		/// STATUS_OK is recorded as recent and marks a change, and the first failure stops the
		/// remaining files. Options and display are refreshed once, after the loop.
		/// </summary>
		private void AddNewFiles(ref string[] filenames)
		{
			this.Cursor = Cursors.WaitCursor;
			Application.DoEvents();
			this.Refresh();
						
			FileProgram prog;
			bool morePrograms; 

			Status result= Status.STATUS_OK;

			for (uint i = 0; i < filenames.Length; i++)
			{
				string filename = filenames[i];
				
				// True for every file but the last, so a failure partway through can offer to
				// continue: with three files, i = 0 and 1 give true and i = 2 gives false. An
				// empty array skips the loop.
				morePrograms = ((i != (filenames.Length - 1)));

				result = InsertFileIntoMenu(filename, morePrograms, out prog, null, "", false);
				
				if (result != Status.STATUS_OK)
				{
					// Major error so abort.
					break;
				}
				else
				{
					// File added OK so add to recent files list.
					m_mainForm.AddMostRecentFile(filename);
					// Mark the configuration as having changed.
					ConfigurationChanged();
				}
			}
			
			this.Cursor = Cursors.Default;
			UpdateOptions();
			UpdateDisplay();
		}
		
		/// <summary>
		/// A single file is passed with morePrograms false, so a failure is only reported and never
		/// offers to continue.
		/// </summary>
		public void LoadProgramFile(string filePath)
		{
			this.Cursor = Cursors.WaitCursor;
			Application.DoEvents();
			this.Refresh();

			FileProgram prog;
			// As in AddNewFiles, only a file that went in is recorded as recent and marks the
			// configuration as changed.
			if (InsertFileIntoMenu(filePath, false, out prog, null, "", false) == Status.STATUS_OK)
			{
				ConfigurationChanged();
				m_mainForm.AddMostRecentFile(filePath);
			}
			
			this.Cursor = Cursors.Default;
			UpdateOptions();
			UpdateDisplay();
		}

		/// <summary>
		/// The limit check runs before any loading. With no menu code the limit is 1, so once one
		/// visible program exists, every later one is refused with a message and STATUS_FULL. After
		/// a successful insert, a ZX80 or ZX81 program makes its required emulator available for
		/// the Visible In Menu option, and the paging lock box is set from the program's two flags.
		/// </summary>
		private Status InsertFileIntoMenu(string filename, bool morePrograms, out FileProgram prog, FileProgram oldProg, string setEmulator, bool changingEmulator)
		{
			uint count = m_prom.CountVisibleFiles(m_files);
			
			if (count >= m_maxPrograms)
			{
				if (m_menuAvailable)
				{
					MessageBox.Show("The cartridge menu can support a maximum of " + m_maxPrograms.ToString() + " programs.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show("There is no menu code available and therefore the cartridge can only support a single program.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				prog = null;
				
				return Status.STATUS_FULL;
			}

			// Any status other than STATUS_OK is reported to the caller as STATUS_FULL, whatever the
			// underlying cause.
			if (InsertFile(filename, morePrograms, out prog, true, false, oldProg, setEmulator, changingEmulator, false) != Status.STATUS_OK)
			{
				return Status.STATUS_FULL;
			}
						
			// prog can still be null after STATUS_OK, so it is checked before use.
			if (prog != null)
			{
				if (prog.Type == FileProgram.FileType.TYPE_ZX80 || prog.Type == FileProgram.FileType.TYPE_ZX81)
				{
					FileROMImage emulator;
					if (prog.Type == FileProgram.FileType.TYPE_ZX80)
					{
						emulator = FindZX80Emulator(prog.EmulatorRequired);					
					}
					else
					{
						emulator = FindZX81Emulator(prog.EmulatorRequired);		
					}
						
					if (emulator != null)
					{
						// Sets the flag on the shared image in the emulator list, so every later
						// program using the same emulator sees it enabled.
						emulator.VisibleInMenuEnabled = true;
					}
					
	            	// Make sure that the Cartridge Paging Lock setting and the Spectrum 128 Paging Lock setting are correctly represented
	            	if ((prog.Spectrum128PagingLocked) && (prog.CartridgePagingLocked))
		            {
	            		cbxPagingLocked.Text = PAGING_128_ZXC;
		            }
	            	else if (prog.Spectrum128PagingLocked)
		            {
	            		cbxPagingLocked.Text = PAGING_128;
		            }
	            	else if (prog.CartridgePagingLocked)
		            {
	            		cbxPagingLocked.Text = PAGING_ZXC;
		            }
	            	else
		            {
	            		cbxPagingLocked.Text = PAGING_NONE;
		            }
				}
			}
			
			UpdateDisplay();
			return Status.STATUS_OK;
		}
		
		/// <summary>
		/// Undoes a placement that the PROM rejected. The configuration is marked changed before
		/// the program is removed, and also the emulator when it was added for this program.
		/// UpdatePromDetails then recomputes the layout without them. The message depends on
		/// promStatus: STATUS_FULL means no space, and any other status means data in the ZXC
		/// paging address range.
		/// </summary>
		private Status RevertFile(PROM.Status promStatus, bool morePrograms, FileProgram prog, bool emulatorJustAdded, FileROMImage emulator)
		{
			m_ignoreDirtyFlag = false;
			ConfigurationChanged();

			m_files.Remove(prog);
			if (emulatorJustAdded)
			{
				m_files.Remove(emulator);
			}			
			UpdatePromDetails();

			string message;
			DialogResult result;
			
			if (promStatus == PROM.Status.STATUS_FULL)
			{
				message = "Not enough free space to add " + prog.FileName + "." + 
					"\n\nAt present, a maximum of " + MAX_PROGRAMS + " programs can be included in a compilation, subject to the menu code, programmer code and all menu entry details fitting with the first 16K bank.";
			}
			else
			{
				message = "Cannot insert " + prog.Title + " because it contains data within the ZXC paging mechanism address range.";					
			}
				
			// For the last or only file, the error is shown and STATUS_FULL or STATUS_INVALID_FILE
			// is returned. Otherwise the user chooses: No gives STATUS_ABORT, and Yes gives
			// STATUS_OK so that the caller's loop carries on.
			if (!morePrograms)
			{
				MessageBox.Show(message, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (promStatus == PROM.Status.STATUS_FULL)
				{
					return Status.STATUS_FULL;
				}
				else
				{
					return Status.STATUS_INVALID_FILE;
				}
			}
			else
			{
				result = MessageBox.Show(message + "\n\nContinue with remaining files?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
				
				if (result == DialogResult.No)
				{
					return Status.STATUS_ABORT;
				}
			}
			
			return Status.STATUS_OK;
		}
	}
}
