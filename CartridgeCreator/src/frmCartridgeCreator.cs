/*
 * Hosts the main window, where one compilation panel at a time is edited, built and sent, and
 * keeps the user's settings between runs. Form_Load creates and initialises every panel and then
 * sets the computer and cartridge combo texts, so their change handlers pick the visible panel. It
 * then applies the saved settings and finally opens a file named on the command line. Switching
 * computer rebuilds the cartridge list and forces the cartridge handler to reselect, and both
 * handlers first ask the current panel to close. Settings are read through the Windows profile API
 * from one file in the per-user data folder and written back only when closing is allowed, with
 * each computer's folders and recent lists held in its own FilesAndDirectories set.
 */
#region Using directives

using System;
using System.IO;
using System.ComponentModel;
using System.Text;
using System.Drawing;
using System.Resources;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO.Ports;

using CartridgeCreator.Utilities;

#endregion

namespace CartridgeCreator
{
	/// <summary>
	/// Main window. It holds one cartridge panel for each computer and board pair, thirteen in all,
	/// and only one of them is visible at a time. m_targetPCB is the visible panel. Almost every
	/// menu and toolbar handler passes straight through to it, so it must never be null once
	/// Form_Load has started.
	/// </summary>
	public class frmCartridgeCreator : System.Windows.Forms.Form
	{
		#region CONSTANTS
		/// <summary>
		/// Every profile read and write, and every MostRecent list, uses GetUserDataPath plus a
		/// backslash plus this name. Renaming it starts a fresh settings file, so every value falls
		/// back to its default on the next start.
		/// </summary>
		internal const string SETTINGS_FILE_NAME = "ZX ROM Cartridge Creator.ini";
		/// <summary>
		/// Built-in Interface 2 timing values. LoadIniFile falls back to them when a key is
		/// missing. The settings dialog also receives them so it can offer a reset.
		/// </summary>
		private const int IF2_DELAY_HEADER = 15;
		/// <summary>
		/// Default for m_interface2ByteDelay. It is passed both as the GetPrivateProfileString
		/// default in LoadIniFile and as the first argument to the settings dialog, so the two
		/// defaults cannot drift apart.
		/// </summary>
		private const int IF2_DELAY_BYTE = 2;
		/// <summary>
		/// Default for m_interface2BlockDelay, used the same way as the byte and header delays. The
		/// dialog receives it as the third constructor argument.
		/// </summary>
		private const int IF2_DELAY_BLOCK = 3500;

		/// <summary>
		/// Given without a leading dot, and it matches the ending of DEFAULT_FILENAME.
		/// </summary>
		public const string CONFIG_FILE_EXTENSION = "zxc";
		public const string DEFAULT_FILENAME = "New Compilation.zxc";
		public const string CONFIG_VERSION = "1";

		/// <summary>
		/// UpdateConfigName rebuilds the title from this constant on every call. The designer sets
		/// the same text as the form's initial Text, so a change here should be made there too.
		/// </summary>
		public const string PROGRAM_TITLE = "ZX ROM Cartridge Creator";
		#endregion

		/// <summary>
		/// Persisted under [Preferences]; the default is True when the key is absent.
		/// </summary>
		public bool m_appendFilenameInfo;

		/// <summary>
		/// The three delay fields are read from [Settings] in LoadIniFile, edited through the
		/// Interface 2 dialog and written by SaveIniFile. They are public fields, so code outside
		/// this form can read them.
		/// </summary>
		public int m_interface2ByteDelay;
		public int m_interface2HeaderDelay;
		public int m_interface2BlockDelay;
		/// <summary>
		/// Read by UpdateConfigName, export and the update check to decide whether the compilation
		/// has unsaved edits.
		/// </summary>
		public bool m_configChanged;

		/// <summary>
		/// Handlers dereference this without null checks. Form_Load assigns it before anything that
		/// can fire a combo box change event.
		/// </summary>
		TargetPCB m_targetPCB = null;

		/// <summary>
		/// Each of the thirteen panel fields is constructed and initialised in Form_Load, then
		/// added to displayPanel. The Select methods assign one of them to m_targetPCB. The ZX81
		/// and ZX80 namespaces reuse the class names ZXC2/3/4CartridgeCreator, so the namespace
		/// alone decides which computer a panel serves.
		/// </summary>
		CartridgeCreator.ZXC1.ZXC1CartridgeCreator m_zxc1CartridgeCreator = null;
		CartridgeCreator.ZXC2.ZXC2CartridgeCreator m_zxc2CartridgeCreator = null;
		CartridgeCreator.ZXC3.ZXC3CartridgeCreator m_zxc3CartridgeCreator = null;
		CartridgeCreator.ZXC4.ZXC4CartridgeCreator m_zxc4CartridgeCreator = null;
		CartridgeCreator.ZX81_ZXC4.ZXC4CartridgeCreator m_zx81_zxc4CartridgeCreator = null;
		CartridgeCreator.ZX81_ZXC3.ZXC3CartridgeCreator m_zx81_zxc3CartridgeCreator = null;
		CartridgeCreator.ZX81_ZXC2.ZXC2CartridgeCreator m_zx81_zxc2CartridgeCreator = null;
		CartridgeCreator.ZX80_4K_ZXC4.ZXC4CartridgeCreator m_zx80_4k_zxc4CartridgeCreator = null;
		CartridgeCreator.ZX80_4K_ZXC3.ZXC3CartridgeCreator m_zx80_4k_zxc3CartridgeCreator = null;
		CartridgeCreator.ZX80_4K_ZXC2.ZXC2CartridgeCreator m_zx80_4k_zxc2CartridgeCreator = null;
		CartridgeCreator.ZX80_8K_ZXC4.ZXC4CartridgeCreator m_zx80_8k_zxc4CartridgeCreator = null;
		CartridgeCreator.ZX80_8K_ZXC3.ZXC3CartridgeCreator m_zx80_8k_zxc3CartridgeCreator = null;
		CartridgeCreator.ZX80_8K_ZXC2.ZXC2CartridgeCreator m_zx80_8k_zxc2CartridgeCreator = null;

		/// <summary>
		/// Disposed in Dispose. The context menu and the serial port component are created with it
		/// as their container, so they are disposed along with it.
		/// </summary>
		private IContainer components;

		private MenuStrip menuStrip;
		private ToolStripMenuItem buildToolStripMenuItem;
		private ToolStripMenuItem createImageToolStripMenuItem;

		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem mnuExit;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem contentsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator aboutSeparator;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeAllFilesToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem moveUpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem moveDownToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.ToolStrip tsButtons;
		private System.Windows.Forms.ToolStripButton tsbRemove;
		public System.Windows.Forms.ToolStripButton tsbCreate;
		private System.Windows.Forms.ToolStripSplitButton tsbAdd;
		private System.Windows.Forms.ToolStripMenuItem tsmSnapshot;
		private System.Windows.Forms.ToolStripMenuItem tsmROM;
		private System.Windows.Forms.ToolStripMenuItem tsmZX80Program;
		private System.Windows.Forms.ToolStripMenuItem tsmZX81Program;
		private System.Windows.Forms.ToolStripButton newToolStripButton;
		private System.Windows.Forms.ToolStripButton openToolStripButton;
        private System.Windows.Forms.ToolStripButton saveToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripButton helpToolStripButton;
		private System.Windows.Forms.ToolStripMenuItem addAnyFileMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addROMImageMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addZX80ProgramMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addZX81ProgramMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addSnapshotMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addFileMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem tsmAnyFile;
		public System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem copyTextContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cutTextContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteTextContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteTextContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cutTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem undoTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem undoTextContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sortAscendingToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripMenuItem ascTitleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ascProgramTypeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ascPublisherToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ascYearToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ascReferenceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sortDescendingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dscTitleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dscProgramTypeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dscPublisherToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dscYearToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dscReferenceToolStripMenuItem;
		private System.Windows.Forms.ToolStripDropDownButton tsbSortAscending;
		private System.Windows.Forms.ToolStripDropDownButton tsbSortDescending;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
		private System.Windows.Forms.ToolStripMenuItem titleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem programTypeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem publisherToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem referenceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem yearToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem titleToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem programTypeToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem publisherToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem referenceToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem yearToolStripMenuItem1;
		private System.Windows.Forms.ToolStripButton tsbMoveUp;
		private System.Windows.Forms.ToolStripButton tsbMoveDown;

		private System.Windows.Forms.ToolStripMenuItem ascRAMToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem dscRAMToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RAMToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RAMToolStripMenuItem1;

		/// <summary>
		/// No CharSet is given, so the strings are marshalled as ANSI and the ANSI entry point is
		/// bound. The key is written under the named section, and the file is created if it does
		/// not exist.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool  WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName );

		/// <summary>
		/// The looked-up value, or lpDefault when the section or key is absent, is copied into
		/// lpReturnedString. LoadIniFile ignores the returned count and reads the text from the
		/// StringBuilder instead.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern int GetPrivateProfileString(String lpAppName, String lpKeyName, String lpDefault, StringBuilder lpReturnedString, int nSize, String lpFileName);

		/// <summary>
		/// Each target computer keeps its own last-used directories and its own recent-file lists.
		/// The MostRecent members are replaced in LoadIniFile.
		/// </summary>
		public FilesAndDirectories m_FileAndDirectoriesSpectrum = new FilesAndDirectories();
		public FilesAndDirectories m_FileAndDirectoriesZX81 = new FilesAndDirectories();
		public FilesAndDirectories m_FileAndDirectoriesZX80_4K = new FilesAndDirectories();
		public FilesAndDirectories m_FileAndDirectoriesZX80_8K = new FilesAndDirectories();

		/// <summary>
		/// The designer sets Visible to false. A click is passed straight to the current panel.
		/// </summary>
		private ToolStripLabel toolStripWebsiteLink;
		private ToolStripMenuItem uploadImageToolStripMenuItem;

		/// <summary>
		/// Public, as are tsbCreate and tsbComPort, so code outside this form can read or change
		/// these toolbar items.
		/// </summary>
		public ToolStripButton tsbSend;
		public ToolStripComboBox tsbComPort;
		private SerialPort comPort;
		private ToolStripSeparator toolStripMenuItem2;

		private ToolStripMenuItem recentConfigurationsSpectrumToolStripMenuItem;
		private ToolStripMenuItem recentProgramFilesSpectrumToolStripMenuItem;
		private ToolStripSeparator forceBytesSeparatorToolStripMenuItem;
		/// <summary>
		/// CheckOnClick is set, so a click toggles it before targetIF2PortToolStripMenuItem_Click
		/// runs. Its state is persisted as TargetInterface2Port.
		/// </summary>
		public ToolStripMenuItem targetIF2PortToolStripMenuItem;
		private ToolStripMenuItem interface2SettingsToolStripMenuItem;
		private Panel displayPanel;

		private ToolStripComboBox tsCartridge;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator10;
		/// <summary>
		/// Persisted as ForceSingleByteWrites. The menu opening handler disables it while the
		/// Interface 2 port is targeted, and the Interface 2 click handler can force it on.
		/// </summary>
		public ToolStripMenuItem forceSingleByteWritesToolStripMenuItem;
		private ToolStripSeparator separatorToolStripMenuItem;

		/// <summary>
		/// The designer gives it a fixed drop-down list of the four computer names. Its Text
		/// doubles as the Target property that every per-computer switch reads.
		/// </summary>
		private ToolStripComboBox tsComputer;
		/// <summary>
		/// Persisted as BaudRate "19200" or "57600". It is forced on whenever the Cartridge menu
		/// opens with the Interface 2 port checked.
		/// </summary>
		public ToolStripMenuItem transmit19200BaudToolStripMenuItem;
		private ToolStripMenuItem restoreProgrammerToolStripMenuItem;
		private ToolStripMenuItem zxc3ToolStripMenuItem;
		private ToolStripMenuItem zxc4ToolStripMenuItem;

		private ToolStripMenuItem recentProgramFilesZX81ToolStripMenuItem;
		private ToolStripMenuItem recentProgramFilesZX804KToolStripMenuItem;
		private ToolStripMenuItem recentProgramFilesZX808KToolStripMenuItem;
		private ToolStripMenuItem recentConfigurationsZX81ToolStripMenuItem;
		private ToolStripMenuItem recentConfigurationsZX804KToolStripMenuItem;
		private ToolStripMenuItem recentConfigurationsZX808KToolStripMenuItem;

		private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem3;
		private ToolStripSeparator toolStripMenuItem4;
		private ToolStripMenuItem exportToolStripMenuItem;
		private ToolStripMenuItem importToolStripMenuItem;
		private ToolStripMenuItem preferencesToolStripMenuItem;

		/// <summary>
		/// InitializeComponent builds the controls and wires handlers but selects no combo item.
		/// The SelectedIndexChanged handlers, which use m_targetPCB, therefore first run when
		/// Form_Load sets the combo texts.
		/// </summary>
		public frmCartridgeCreator()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Order matters here. The panels and m_targetPCB must exist before any combo box text is
		/// set, because each text change runs a handler that calls m_targetPCB. The settings file
		/// is read after the defaults are applied so that saved values override them.
		/// </summary>
		private void Form_Load(object sender, System.EventArgs e)
		{
			// Get the location of the user application data
			string appDataCC = GetUserDataPath();

			// All four sets get the same per-user folder. This happens before LoadIniFile, which
			// later replaces their folder fields and recent lists with the saved values.
			m_FileAndDirectoriesSpectrum.Initialise(appDataCC);
			m_FileAndDirectoriesZX81.Initialise (appDataCC);
			m_FileAndDirectoriesZX80_4K.Initialise (appDataCC);
			m_FileAndDirectoriesZX80_8K.Initialise (appDataCC);

			// Each panel is constructed and receives this form through Initialise before it is
			// added to displayPanel. The panels are not shown until a Select method makes one of
			// them visible.
			m_zxc1CartridgeCreator = new CartridgeCreator.ZXC1.ZXC1CartridgeCreator();
			m_zxc1CartridgeCreator.Initialise(this);
			m_zxc2CartridgeCreator = new CartridgeCreator.ZXC2.ZXC2CartridgeCreator();
			m_zxc2CartridgeCreator.Initialise(this);
			m_zxc3CartridgeCreator = new CartridgeCreator.ZXC3.ZXC3CartridgeCreator();
			m_zxc3CartridgeCreator.Initialise(this);
			m_zxc4CartridgeCreator = new CartridgeCreator.ZXC4.ZXC4CartridgeCreator();
			m_zxc4CartridgeCreator.Initialise(this);

			// The ZX81 and both ZX80 targets get only ZXC4, ZXC3 and ZXC2 panels. This matches the
			// three-item cartridge list that tsComputer_SelectedIndexChanged builds for those
			// computers.
			m_zx81_zxc4CartridgeCreator = new CartridgeCreator.ZX81_ZXC4.ZXC4CartridgeCreator();
			m_zx81_zxc4CartridgeCreator.Initialise(this);
			m_zx81_zxc3CartridgeCreator = new CartridgeCreator.ZX81_ZXC3.ZXC3CartridgeCreator();
			m_zx81_zxc3CartridgeCreator.Initialise(this);
			m_zx81_zxc2CartridgeCreator = new CartridgeCreator.ZX81_ZXC2.ZXC2CartridgeCreator();
			m_zx81_zxc2CartridgeCreator.Initialise(this);

			m_zx80_4k_zxc4CartridgeCreator = new CartridgeCreator.ZX80_4K_ZXC4.ZXC4CartridgeCreator();
			m_zx80_4k_zxc4CartridgeCreator.Initialise(this);
			m_zx80_4k_zxc3CartridgeCreator = new CartridgeCreator.ZX80_4K_ZXC3.ZXC3CartridgeCreator();
			m_zx80_4k_zxc3CartridgeCreator.Initialise(this);
			m_zx80_4k_zxc2CartridgeCreator = new CartridgeCreator.ZX80_4K_ZXC2.ZXC2CartridgeCreator();
			m_zx80_4k_zxc2CartridgeCreator.Initialise(this);

			m_zx80_8k_zxc4CartridgeCreator = new CartridgeCreator.ZX80_8K_ZXC4.ZXC4CartridgeCreator();
			m_zx80_8k_zxc4CartridgeCreator.Initialise(this);
			m_zx80_8k_zxc3CartridgeCreator = new CartridgeCreator.ZX80_8K_ZXC3.ZXC3CartridgeCreator();
			m_zx80_8k_zxc3CartridgeCreator.Initialise(this);
			m_zx80_8k_zxc2CartridgeCreator = new CartridgeCreator.ZX80_8K_ZXC2.ZXC2CartridgeCreator();
			m_zx80_8k_zxc2CartridgeCreator.Initialise(this);

			// Setting the combo texts just below fires the change handlers, which call
			// m_targetPCB.FormClosing(). Without this assignment that call would dereference null.
			m_targetPCB = m_zxc4CartridgeCreator;

			// Add all of the panels to the display panel
			displayPanel.Controls.Clear();

			// Every panel stays inside displayPanel for the life of the form. Switching boards or
			// computers only toggles Visible.
			displayPanel.Controls.Add(m_zxc1CartridgeCreator);
			displayPanel.Controls.Add(m_zxc2CartridgeCreator);
			displayPanel.Controls.Add(m_zxc3CartridgeCreator);
			displayPanel.Controls.Add(m_zxc4CartridgeCreator);
			displayPanel.Controls.Add(m_zx81_zxc4CartridgeCreator);
			displayPanel.Controls.Add(m_zx81_zxc3CartridgeCreator);
			displayPanel.Controls.Add(m_zx81_zxc2CartridgeCreator);
			displayPanel.Controls.Add(m_zx80_4k_zxc4CartridgeCreator);
			displayPanel.Controls.Add(m_zx80_4k_zxc3CartridgeCreator);
			displayPanel.Controls.Add(m_zx80_4k_zxc2CartridgeCreator);
			displayPanel.Controls.Add(m_zx80_8k_zxc4CartridgeCreator);
			displayPanel.Controls.Add(m_zx80_8k_zxc3CartridgeCreator);
			displayPanel.Controls.Add(m_zx80_8k_zxc2CartridgeCreator);

			// m_previousPCB starts as null, so this assignment runs the full cartridge handler and
			// shows the Spectrum ZXC4 panel. The next line does the same for the computer handler.
			tsCartridge.Text = "ZXC4";
			// At this point the cartridge list still holds the designer's four items. ZXC4 is
			// therefore at index 3 and item 0 is ZXC1, so the Spectrum branch keeps index 3 and
			// the forced cartridge reselect ends on the Spectrum ZXC4 panel.
			tsComputer.Text = "Spectrum";

			// Now initialise from the options in the INI file
			LoadIniFile();

			// Get the command line arguments
			string[] args = System.Environment.GetCommandLineArgs();

			// Process the arguments
			// The first argument is always the name of the executable being run so if there is
			// more than one command line argument then process it
			if (args.Length > 1)
			{
				// Only the first argument after the executable is used; any others are ignored. It
				// runs after LoadIniFile, so the file loads into whichever computer and board the
				// saved settings restored.
				m_targetPCB.LoadRecentConfigFile(args[1]);
			}
		}

		/// <summary>
		/// The title format is "ZX ROM Cartridge Creator - Games.zxc", with "*" appended while
		/// there are unsaved changes. For an unknown computer the name is empty and the title ends
		/// in " - ".
		/// </summary>
		public void UpdateConfigName()
		{
			// Display the filename in the title bar
			Text = PROGRAM_TITLE;

			// Path.GetFileName drops the folder, so a stored C:\Work\Games.zxc shows as Games.zxc.
			// An empty name leaves just the separator.
			Text += " - " + Path.GetFileName(GetLastCompilationName());

			// If the configuration has changed then indicate this
			if (m_configChanged) Text += "*";
		}

		/// <summary>
		/// The name comes from the set for the computer selected at the time of the call, so the
		/// title reflects that computer's last compilation.
		/// </summary>
		string GetLastCompilationName()
		{
			// Stays empty when tsComputer holds none of the four known targets.
			string name = "";
			// This reads tsComputer.Text directly. That is the same value that the Target property
			// returns to the other per-computer methods.
			switch (tsComputer.Text)
			{
				case "Spectrum":
					name = m_FileAndDirectoriesSpectrum.m_lastCompilationName;
					break;
				case "ZX81":
					name = m_FileAndDirectoriesZX81.m_lastCompilationName;
					break;
				case "ZX80 4K":
					name = m_FileAndDirectoriesZX80_4K.m_lastCompilationName;
					break;
				case "ZX80 8K":
					name = m_FileAndDirectoriesZX80_8K.m_lastCompilationName;
					break;
			}
			return name;
		}

		/// <summary>
		/// The list is chosen by the current Target text. A target outside the four known names
		/// adds nothing.
		/// </summary>
		public void AddMostRecentFile(string filename)
		{
			// This list backs the Add Recent item in the Edit menu for the current computer. The
			// lists are created in LoadIniFile, which binds them to LoadProgramFile.
			switch (Target)
			{
				case "Spectrum":
					m_FileAndDirectoriesSpectrum.m_fileMostRecent.Add(filename);
					break;
				case "ZX81":
					m_FileAndDirectoriesZX81.m_fileMostRecent.Add(filename);
					break;
				case "ZX80 4K":
					m_FileAndDirectoriesZX80_4K.m_fileMostRecent.Add(filename);
					break;
				case "ZX80 8K":
					m_FileAndDirectoriesZX80_8K.m_fileMostRecent.Add(filename);
					break;
			}
		}

		/// <summary>
		/// Compilations are recorded per target computer, so a ZX81 compilation never appears in
		/// the Spectrum recent list.
		/// </summary>
		public void AddMostRecentCompilation(string configName)
		{
			// This list backs the Open Recent item in the File menu. Each computer has its own
			// list and its own section in the settings file.
			switch (Target)
			{
				case "Spectrum":
					m_FileAndDirectoriesSpectrum.m_compilationMostRecent.Add(configName);
					break;
				case "ZX81":
					m_FileAndDirectoriesZX81.m_compilationMostRecent.Add(configName);
					break;
				case "ZX80 4K":
					m_FileAndDirectoriesZX80_4K.m_compilationMostRecent.Add(configName);
					break;
				case "ZX80 8K":
					m_FileAndDirectoriesZX80_8K.m_compilationMostRecent.Add(configName);
					break;
			}
		}

		/// <summary>
		/// Only the current computer's list is searched. The same path stored under another
		/// computer's list is left in place.
		/// </summary>
		public void RemoveMostRecentCompilation(string configName)
		{
			switch (Target)
			{
				case "Spectrum":
					m_FileAndDirectoriesSpectrum.m_compilationMostRecent.Remove(configName);
					break;
				case "ZX81":
					m_FileAndDirectoriesZX81.m_compilationMostRecent.Remove(configName);
					break;
				case "ZX80 4K":
					m_FileAndDirectoriesZX80_4K.m_compilationMostRecent.Remove(configName);
					break;
				case "ZX80 8K":
					m_FileAndDirectoriesZX80_8K.m_compilationMostRecent.Remove(configName);
					break;
			}
		}

		/// <summary>
		/// Returns false when the target text is none of the four known computers.
		/// </summary>
		public bool IsPresentInMostRecentCompilation(string configName)
		{
			// Stays false when Target names none of the four computers, because no case runs.
			bool present = false;

			switch (Target)
			{
				case "Spectrum":
					present = m_FileAndDirectoriesSpectrum.m_compilationMostRecent.Exists(configName);
					break;
				case "ZX81":
					present = m_FileAndDirectoriesZX81.m_compilationMostRecent.Exists(configName);
					break;
				case "ZX80 4K":
					present = m_FileAndDirectoriesZX80_4K.m_compilationMostRecent.Exists(configName);
					break;
				case "ZX80 8K":
					present = m_FileAndDirectoriesZX80_8K.m_compilationMostRecent.Exists(configName);
					break;
			}

			return present;
		}

		/// <summary>
		/// Per-user, per-machine (non-roaming) folder. It is checked on every load and save, so it
		/// is recreated if it was deleted while the program ran. CreateDirectory also creates any
		/// missing parent folders.
		/// </summary>
		internal static string GetUserDataPath()
		{
			// Get the local Application Data path
			string userDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

			// Cartridge Creator subfolder
			userDataPath = Path.Combine(userDataPath, @"Brightforge\ZX ROM Cartridge Creator");

			// Create it if it doesn't exist
			if (!Directory.Exists(userDataPath))
				Directory.CreateDirectory(userDataPath);

			return userDataPath;
		}

		/// <summary>
		/// Every key written here must have the same section and key name as its read in
		/// LoadIniFile, or the value silently reverts to its default on the next start. Booleans
		/// are written with ToString(), giving "True" or "False", which Convert.ToBoolean reads
		/// back.
		/// </summary>
		private void SaveIniFile()
		{
			// The folder is fetched again here, so it is recreated before writing if it was
			// removed while the program ran.
			string appDataCC = GetUserDataPath();

			// The computer and cartridge are stored as their visible combo texts, not as indexes.
			// LoadIniFile assigns them back as text in the order computer first, then cartridge.
			WritePrivateProfileString("Settings", "Target", tsComputer.Text, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Settings", "Cartridge", tsCartridge.Text, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The saved port may no longer exist at the next start. tsbComPort_Click rebuilds the
			// list from the ports present when the box is clicked.
			WritePrivateProfileString("Settings", "Port", tsbComPort.Text, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// Only two rates are stored. Anything other than 19200 is treated as 57600 on load.
			WritePrivateProfileString("Settings", "BaudRate", transmit19200BaudToolStripMenuItem.Checked ? "19200" : "57600", appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Settings", "ForceSingleByteWrites", forceSingleByteWritesToolStripMenuItem.Checked.ToString(), appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Settings", "TargetInterface2Port", targetIF2PortToolStripMenuItem.Checked.ToString(), appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The delays are written as decimal text, which Convert.ToInt32 reads back in
			// LoadIniFile.
			WritePrivateProfileString("Settings", "Interface2ByteDelay", m_interface2ByteDelay.ToString(), appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Settings", "Interface2HeaderDelay", m_interface2HeaderDelay.ToString(), appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Settings", "Interface2BlockDelay", m_interface2BlockDelay.ToString(), appDataCC + "\\" + SETTINGS_FILE_NAME);

			// This is the only key in the Preferences section. The preferences dialog changes the
			// field in memory, and it reaches the file only here.
			WritePrivateProfileString("Preferences", "AppendFilenameInfo", m_appendFilenameInfo.ToString(), appDataCC + "\\" + SETTINGS_FILE_NAME);

			// Spectrum
			WritePrivateProfileString("Spectrum Paths", "SaveCompilation", m_FileAndDirectoriesSpectrum.m_lastSaveCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The Spectrum section has no ColourisationFile or CharactersFile keys. The other
			// three computers have them, and LoadIniFile reads the same set for each computer.
			WritePrivateProfileString("Spectrum Paths", "OpenCompilation", m_FileAndDirectoriesSpectrum.m_lastOpenCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Spectrum Paths", "AddProgram", m_FileAndDirectoriesSpectrum.m_lastAddProgramDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Spectrum Paths", "Create", m_FileAndDirectoriesSpectrum.m_lastCreateDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Spectrum Paths", "CreateType", m_FileAndDirectoriesSpectrum.m_lastCreateType, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Spectrum Paths", "ImportCompilation", m_FileAndDirectoriesSpectrum.m_lastImportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("Spectrum Paths", "ExportCompilation", m_FileAndDirectoriesSpectrum.m_lastExportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);

			// The recent lists were built in LoadIniFile with this same settings file path. They
			// therefore save into the same file, under their own sections.
			m_FileAndDirectoriesSpectrum.m_compilationMostRecent.SaveList();
			// Each SaveList writes into the settings file under the section name given when
			// LoadIniFile created that list.
			m_FileAndDirectoriesSpectrum.m_fileMostRecent.SaveList();

			// ZX81
			WritePrivateProfileString("ZX81 Paths", "SaveCompilation", m_FileAndDirectoriesZX81.m_lastSaveCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX81 Paths", "OpenCompilation", m_FileAndDirectoriesZX81.m_lastOpenCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX81 Paths", "AddProgram", m_FileAndDirectoriesZX81.m_lastAddProgramDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX81 Paths", "Create", m_FileAndDirectoriesZX81.m_lastCreateDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX81 Paths", "CreateType", m_FileAndDirectoriesZX81.m_lastCreateType, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX81 Paths", "ImportCompilation", m_FileAndDirectoriesZX81.m_lastImportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX81 Paths", "ExportCompilation", m_FileAndDirectoriesZX81.m_lastExportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The key is ColourisationFile while the field is m_lastAddColourDirectory.
			// LoadIniFile uses the same key, so the two must be renamed together.
			WritePrivateProfileString("ZX81 Paths", "ColourisationFile", m_FileAndDirectoriesZX81.m_lastAddColourDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The CharactersFile key holds the folder last used for adding a character file. Like
			// the other paths it defaults to the user data folder.
			WritePrivateProfileString("ZX81 Paths", "CharactersFile", m_FileAndDirectoriesZX81.m_lastAddCharactersDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);

			m_FileAndDirectoriesZX81.m_compilationMostRecent.SaveList();
			m_FileAndDirectoriesZX81.m_fileMostRecent.SaveList();

			// ZX80 4K
			WritePrivateProfileString("ZX80 4K Paths", "SaveCompilation", m_FileAndDirectoriesZX80_4K.m_lastSaveCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The section names contain spaces. Both the writes and the reads spell them the same
			// way, including the "4K" and "8K" suffixes.
			WritePrivateProfileString("ZX80 4K Paths", "OpenCompilation", m_FileAndDirectoriesZX80_4K.m_lastOpenCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "AddProgram", m_FileAndDirectoriesZX80_4K.m_lastAddProgramDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "Create", m_FileAndDirectoriesZX80_4K.m_lastCreateDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "CreateType", m_FileAndDirectoriesZX80_4K.m_lastCreateType, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "ImportCompilation", m_FileAndDirectoriesZX80_4K.m_lastImportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "ExportCompilation", m_FileAndDirectoriesZX80_4K.m_lastExportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "ColourisationFile", m_FileAndDirectoriesZX80_4K.m_lastAddColourDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 4K Paths", "CharactersFile", m_FileAndDirectoriesZX80_4K.m_lastAddCharactersDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);

			m_FileAndDirectoriesZX80_4K.m_compilationMostRecent.SaveList();
			m_FileAndDirectoriesZX80_4K.m_fileMostRecent.SaveList();

			// ZX80 8K
			WritePrivateProfileString("ZX80 8K Paths", "SaveCompilation", m_FileAndDirectoriesZX80_8K.m_lastSaveCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "OpenCompilation", m_FileAndDirectoriesZX80_8K.m_lastOpenCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "AddProgram", m_FileAndDirectoriesZX80_8K.m_lastAddProgramDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "Create", m_FileAndDirectoriesZX80_8K.m_lastCreateDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "CreateType", m_FileAndDirectoriesZX80_8K.m_lastCreateType, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "ImportCompilation", m_FileAndDirectoriesZX80_8K.m_lastImportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "ExportCompilation", m_FileAndDirectoriesZX80_8K.m_lastExportCompilationDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "ColourisationFile", m_FileAndDirectoriesZX80_8K.m_lastAddColourDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			WritePrivateProfileString("ZX80 8K Paths", "CharactersFile", m_FileAndDirectoriesZX80_8K.m_lastAddCharactersDirectory, appDataCC + "\\" + SETTINGS_FILE_NAME);
			
			// The ZX80 8K lists are saved last. Nothing in this method depends on that order,
			// because each list writes only its own section.
			m_FileAndDirectoriesZX80_8K.m_compilationMostRecent.SaveList();
			m_FileAndDirectoriesZX80_8K.m_fileMostRecent.SaveList();
		}

		/// <summary>
		/// Reads every persisted setting and builds the recent-file lists. It runs only from
		/// Form_Load, after the panels and m_targetPCB exist.
		/// </summary>
		private void LoadIniFile()
		{
			// GetPrivateProfileString copies at most nSize minus 1 characters. A stored path
			// longer than 1023 characters comes back truncated.
			const int maxreturn = 1024;
			// The one buffer is reused for every read. Each call replaces its contents, so
			// ToString is taken immediately after each call, before the next read.
			StringBuilder sb = new StringBuilder(maxreturn);
			string appDataCC = GetUserDataPath();

			// General settings
			GetPrivateProfileString("Settings", "Target", "Spectrum", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The computer must be applied before the cartridge. Its change handler rebuilds the
			// cartridge list (ZXC1 exists only for Spectrum), and the saved cartridge text is then
			// matched against that rebuilt list.
			tsComputer.Text = sb.ToString();
			// The default is ZXC4. The saved text is applied after tsComputer has rebuilt the
			// list, so it is matched against the boards offered for the restored computer.
			GetPrivateProfileString("Settings", "Cartridge", "ZXC4", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			tsCartridge.Text = sb.ToString();
			// COM1 is used only when the key is absent. The actual ports are listed later, when
			// the port box is clicked.
			GetPrivateProfileString("Settings", "Port", "COM1", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			tsbComPort.Text = sb.ToString();
			GetPrivateProfileString("Settings", "BaudRate", "57600", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// Surrounding spaces are ignored. Any other value, including an empty one, leaves
			// 19200 unchecked, which means 57600.
			transmit19200BaudToolStripMenuItem.Checked = sb.ToString().Trim().Equals("19200");

			// Single byte writes
			GetPrivateProfileString("Settings", "ForceSingleByteWrites", "False", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// Convert.ToBoolean accepts only "True" or "False", ignoring case and surrounding
			// spaces. Any other text, such as "1" or "yes", throws FormatException, and Form_Load
			// stops at that point.
			forceSingleByteWritesToolStripMenuItem.Checked = Convert.ToBoolean(sb.ToString());

			// Interface-2 port support
			GetPrivateProfileString("Settings", "TargetInterface2Port", "False", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The stored text is parsed the same way as ForceSingleByteWrites. The Cartridge menu
			// then uses it to lock single byte writes and the 19200 rate on.
			targetIF2PortToolStripMenuItem.Checked = Convert.ToBoolean(sb.ToString());
			GetPrivateProfileString("Settings", "Interface2ByteDelay", IF2_DELAY_BYTE.ToString(), sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// Convert.ToInt32 throws on non-numeric text, and the same Form_Load rule applies.
			// Negative values are accepted as they stand.
			m_interface2ByteDelay = Convert.ToInt32(sb.ToString());
			// The same parsing applies to the header and block delays. A missing key yields the
			// matching built-in constant, for example 3500 for the block delay.
			GetPrivateProfileString("Settings", "Interface2HeaderDelay", IF2_DELAY_HEADER.ToString(), sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_interface2HeaderDelay = Convert.ToInt32(sb.ToString());
			GetPrivateProfileString("Settings", "Interface2BlockDelay", IF2_DELAY_BLOCK.ToString(), sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_interface2BlockDelay = Convert.ToInt32(sb.ToString());

			GetPrivateProfileString("Preferences", "AppendFilenameInfo", "True", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			// The default is "True", so a settings file without a Preferences section turns the
			// option on.
			m_appendFilenameInfo = Convert.ToBoolean(sb.ToString());

			// Spectrum
			GetPrivateProfileString("Spectrum Paths", "SaveCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastSaveCompilationDirectory = sb.ToString();
			GetPrivateProfileString("Spectrum Paths", "OpenCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastOpenCompilationDirectory = sb.ToString();
			GetPrivateProfileString("Spectrum Paths", "AddProgram", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastAddProgramDirectory = sb.ToString();
			GetPrivateProfileString("Spectrum Paths", "Create", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastCreateDirectory = sb.ToString();
			// CreateType defaults to ".bin", with a leading dot. This differs from
			// CONFIG_FILE_EXTENSION, which has none.
			GetPrivateProfileString("Spectrum Paths", "CreateType", ".bin", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastCreateType = sb.ToString();
			GetPrivateProfileString("Spectrum Paths", "ImportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastImportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("Spectrum Paths", "ExportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesSpectrum.m_lastExportCompilationDirectory = sb.ToString();

			// The section name sets where the list is stored in the settings file. The delegate
			// runs when an entry in the given menu is clicked. Each computer gets its own pair of
			// menus, and tsComputer_SelectedIndexChanged shows only the pair for the current
			// target.
			m_FileAndDirectoriesSpectrum.m_compilationMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "Spectrum Compilations", recentConfigurationsSpectrumToolStripMenuItem, new FileToLoad (LoadRecentConfigFile));
			// A click on an entry in this list goes to LoadProgramFile, which hands the path to
			// whichever panel is current at click time.
			m_FileAndDirectoriesSpectrum.m_fileMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "Spectrum Program Files", recentProgramFilesSpectrumToolStripMenuItem, new FileToLoad (LoadProgramFile));

			// ZX81
			GetPrivateProfileString("ZX81 Paths", "SaveCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastSaveCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "OpenCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastOpenCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "AddProgram", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastAddProgramDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "Create", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastCreateDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "CreateType", ".bin", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastCreateType = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "ImportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastImportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "ExportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastExportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "ColourisationFile", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastAddColourDirectory = sb.ToString();
			GetPrivateProfileString("ZX81 Paths", "CharactersFile", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX81.m_lastAddCharactersDirectory = sb.ToString();

			// The ZX81 lists follow the Spectrum pattern with their own section names. The lists
			// are built only after all of that computer's folder keys are read.
			m_FileAndDirectoriesZX81.m_compilationMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "ZX81 Compilations", recentConfigurationsZX81ToolStripMenuItem, new FileToLoad (LoadRecentConfigFile));
			m_FileAndDirectoriesZX81.m_fileMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "ZX81 Program Files", recentProgramFilesZX81ToolStripMenuItem, new FileToLoad (LoadProgramFile));

			// ZX80 4K
			GetPrivateProfileString("ZX80 4K Paths", "SaveCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastSaveCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "OpenCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastOpenCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "AddProgram", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastAddProgramDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "Create", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastCreateDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "CreateType", ".bin", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastCreateType = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "ImportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastImportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "ExportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastExportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "ColourisationFile", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastAddColourDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 4K Paths", "CharactersFile", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_4K.m_lastAddCharactersDirectory = sb.ToString();
			// The ZX80 4K lists are bound to the ZX80 4K menu items.
			// tsComputer_SelectedIndexChanged shows those items only while that computer is
			// selected.
			m_FileAndDirectoriesZX80_4K.m_compilationMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "ZX80 4K Compilations", recentConfigurationsZX804KToolStripMenuItem, new FileToLoad (LoadRecentConfigFile));
			m_FileAndDirectoriesZX80_4K.m_fileMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "ZX80 4K Program Files", recentProgramFilesZX804KToolStripMenuItem, new FileToLoad (LoadProgramFile));

			// ZX80 8K
			GetPrivateProfileString("ZX80 8K Paths", "SaveCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastSaveCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "OpenCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastOpenCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "AddProgram", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastAddProgramDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "Create", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastCreateDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "CreateType", ".bin", sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastCreateType = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "ImportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastImportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "ExportCompilation", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastExportCompilationDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "ColourisationFile", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastAddColourDirectory = sb.ToString();
			GetPrivateProfileString("ZX80 8K Paths", "CharactersFile", appDataCC, sb, maxreturn, appDataCC + "\\" + SETTINGS_FILE_NAME);
			m_FileAndDirectoriesZX80_8K.m_lastAddCharactersDirectory = sb.ToString();
			// These lists are bound to the last pair of recent menus. After this, every MostRecent
			// member has been replaced, and SaveIniFile can save all eight lists.
			m_FileAndDirectoriesZX80_8K.m_compilationMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "ZX80 8K Compilations", recentConfigurationsZX808KToolStripMenuItem, new FileToLoad (LoadRecentConfigFile));
			m_FileAndDirectoriesZX80_8K.m_fileMostRecent = new MostRecent(appDataCC + "\\" + SETTINGS_FILE_NAME, "ZX80 8K Program Files", recentProgramFilesZX808KToolStripMenuItem, new FileToLoad (LoadProgramFile));
		}

		// Called within the Recent Files menu
		private void LoadRecentConfigFile(string filePath)
		{
			// The toolbar is disabled so no other action can start during the load. Refresh
			// repaints immediately, because the load runs on the UI thread and no paint would
			// otherwise be processed until it returns.
			tsButtons.Enabled = false;
			Refresh();
			// The file goes to the current panel, so a compilation picked from a computer's recent
			// list loads into the board currently chosen for that computer.
			m_targetPCB.LoadRecentConfigFile(filePath);
			tsButtons.Enabled = true;
		}
		
		/// <summary>
		/// Unlike LoadRecentConfigFile, this leaves the toolbar enabled while the panel adds the
		/// file.
		/// </summary>
		private void LoadProgramFile(string filePath)
		{
			m_targetPCB.LoadProgramFile(filePath);
		}

		/// <summary>
		/// Each value names one command. Most have both a toolbar button and a menu item, but
		/// OPT_SAVEAS, OPT_IMPORT and OPT_EXPORT have only a menu item.
		/// </summary>
		public enum Option
		{
			OPT_ADD,
			OPT_REMOVE,
			OPT_CREATE,
			OPT_SEND,
			OPT_MOVE_UP,
			OPT_MOVE_DOWN,
			OPT_SORT_ASCENDING,
			OPT_SORT_DESCENDING,
			OPT_NEW,
			OPT_OPEN,
			OPT_SAVE,
			OPT_SAVEAS,
			OPT_IMPORT,
			OPT_EXPORT,
		};
		
		/// <summary>
		/// Each option drives both its toolbar button and its menu item so the two stay in step. An
		/// option with no case here, for example OPT_CREATE's siblings added later, is ignored.
		/// </summary>
		public void EnableOption(Option option, bool enabled)
		{
			switch (option)
			{
				case Option.OPT_ADD:
					{
						// tsbAdd is the split button, so disabling it also blocks its drop-down
						// file-type items, whatever their own Enabled state.
						tsbAdd.Enabled = enabled;
						addFileToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_REMOVE:
					{
						tsbRemove.Enabled = enabled;
						deleteFileToolStripMenuItem.Enabled = enabled;
						// Remove All does not follow the enabled flag. It is enabled only when the
						// current board holds more than one file, e.g. 2 files gives enabled and 1
						// file gives disabled.
						removeAllFilesToolStripMenuItem.Enabled = (m_targetPCB != null && m_targetPCB.GetFileCount() > 1);
						break;
					}
				case Option.OPT_CREATE:
					{
						tsbCreate.Enabled = enabled;
						createImageToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_SEND:
					{
						tsbSend.Enabled = enabled;
						// The port selector is tied to Send because a port is only needed for
						// transmission.
						tsbComPort.Enabled = enabled;
						// The Send command in the Cartridge menu follows the same flag as the
						// toolbar Send button.
						uploadImageToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_MOVE_UP:
					{
						moveUpToolStripMenuItem.Enabled = enabled;
						tsbMoveUp.Enabled = enabled;
						break;
					}
				case Option.OPT_MOVE_DOWN:
					{
						moveDownToolStripMenuItem.Enabled = enabled;
						tsbMoveDown.Enabled = enabled;
						break;
					}
				case Option.OPT_SORT_ASCENDING:
					{
						tsbSortAscending.Enabled = enabled;
						sortAscendingToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_SORT_DESCENDING:
					{
						tsbSortDescending.Enabled = enabled;
						sortDescendingToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_SAVE:
					{
						saveToolStripButton.Enabled = enabled;
						saveToolStripMenuItem.Enabled = enabled;
						break;
					}
				// Save As has no toolbar button, so only the menu item is set.
				case Option.OPT_SAVEAS:
					{
						saveAsToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_IMPORT:
					{
						importToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_EXPORT:
					{
						exportToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_NEW:
					{
						newToolStripButton.Enabled = enabled;
						newToolStripMenuItem.Enabled = enabled;
						break;
					}
				case Option.OPT_OPEN:
					{
						openToolStripButton.Enabled = enabled;
						openToolStripMenuItem.Enabled = enabled;
						break;
					}
			}
		}
		
		#region User interface controls
		/// <summary>
		/// The menu item and the toolbar button for one command call separate panel methods of
		/// matching names. The panel class decides which of them behave alike.
		/// </summary>
		private void addFileMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.addFileMenuItem_Click();
		}
		private void anyFileMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.anyFileMenuItem_Click();
		}
		private void addSnapshotMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.addSnapshotMenuItem_Click();
		}
		private void addROMImageMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.addROMImageMenuItem_Click();
		}
		private void addZX80ProgramMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.addZX80ProgramMenuItem_Click();
		}
		private void addZX81ProgramMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.addZX81ProgramMenuItem_Click();
		}
		/// <summary>
		/// ButtonClick fires only for the main part of the split button. Its drop-down entries
		/// raise their own Click events, handled by the tsm handlers below.
		/// </summary>
		private void tsbAdd_ButtonClick(object sender, System.EventArgs e)
		{
			m_targetPCB.tsbAdd_ButtonClick();
		}
		private void tsmAnyFile_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsmAnyFile_Click();
		}
		private void tsmSnapshot_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsmSnapshot_Click();
		}
		private void tsmROM_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsmROM_Click();
		}
		private void tsmZX80Program_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsmZX80Program_Click();
		}
		private void tsmZX81Program_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsmZX81Program_Click();
		}
		private void tsbRemove_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsbRemove_Click();
		}
		private void deleteFileToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.deleteFileToolStripMenuItem_Click();
		}
		private void removeAllFilesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.removeAllFilesToolStripMenuItem_Click();
		}
		private void tsbMoveUp_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsbMoveUp_Click();
		}
		private void tsbMoveDown_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsbMoveDown_Click();
		}
		private void moveUpToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.moveUpToolStripMenuItem_Click();
		}
		private void moveDownToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.moveDownToolStripMenuItem_Click();
		}
		private void tsbCreate_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsbCreate_Click();
		}
		private void createImageToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.createImageToolStripMenuItem_Click();
		}
		/// <summary>
		/// Application.Exit raises FormClosing on the open forms, so the save prompt and
		/// SaveIniFile still run. If the panel declines, the exit is cancelled.
		/// </summary>
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}
		private void saveToolStripButton_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.saveToolStripButton_Click();
		}
		private void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.saveToolStripMenuItem_Click();			
		}
		private void saveAsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.saveAsToolStripMenuItem_Click();			
		}
		private void newToolStripButton_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.newToolStripButton_Click();
		}
		private void newToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.newToolStripMenuItem_Click();
		}
		private void openToolStripButton_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.openToolStripButton_Click();
		}
		private void openToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.openToolStripMenuItem_Click();
		}
		/// <summary>
		/// About is also forwarded, so its content comes from the current panel.
		/// </summary>
		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.aboutToolStripMenuItem_Click();
		}
		private void helpToolStripButton_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.helpToolStripButton_Click();			
		}

		private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Only the sender, the context menu itself, is forwarded. The CancelEventArgs stay
			// here, so the panel cannot cancel the opening through this call.
			m_targetPCB.contextMenuStrip_Opening(sender);
		}
		private void contextMenuStrip_Closing(object sender, System.Windows.Forms.ToolStripDropDownClosingEventArgs e)
		{
			// The closing arguments are likewise not passed on, so the panel cannot keep the menu
			// open from this call.
			m_targetPCB.contextMenuStrip_Closing(sender);
		}
		private void cutTextContextMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.cutTextContextMenuItem_Click();
		}
		private void cutTextToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.cutTextToolStripMenuItem_Click();
		}
		private void copyTextContextMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.copyTextContextMenuItem_Click();
		}
		private void copyTextToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.copyTextToolStripMenuItem_Click();
		}
		private void pasteTextContextMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.pasteTextContextMenuItem_Click();
		}
		private void pasteTextToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.pasteTextToolStripMenuItem_Click();
		}
		private void deleteTextContextMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.deleteTextContextMenuItem_Click();
		}
		private void deleteTextToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.deleteTextToolStripMenuItem_Click();
		}
		private void undoTextContextMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.undoTextContextMenuItem_Click();
		}
		private void undoTextToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.undoTextToolStripMenuItem_Click();
		}

		/// <summary>
		/// With enable false, every item is disabled and the clipboard is not queried. With enable
		/// true, Paste additionally requires text on the clipboard.
		/// </summary>
		public void EnableCopyPasteControls(bool enable)
		{
			// Starts false, so the disabled path never touches the clipboard.
			bool pasteEnable = false;
			if (enable == true)
			{
				// Mono gives no data object at all while the clipboard is empty.
				IDataObject clipboardData = Clipboard.GetDataObject();
				// The null check guards against a missing data object. Text must be present, so an
				// image on the clipboard leaves Paste disabled.
				pasteEnable = clipboardData != null && clipboardData.GetDataPresent(DataFormats.Text);
			}
			// Each command has a context-menu item and an Edit-menu item, and both are set
			// together, so right-click and the menu bar always agree.
			cutTextContextMenuItem.Enabled = enable;
			cutTextToolStripMenuItem.Enabled = enable;
			copyTextContextMenuItem.Enabled = enable;
			copyTextToolStripMenuItem.Enabled = enable;
			deleteTextContextMenuItem.Enabled = enable;
			deleteTextToolStripMenuItem.Enabled = enable;
			pasteTextContextMenuItem.Enabled = pasteEnable;
			pasteTextToolStripMenuItem.Enabled = pasteEnable;
			undoTextContextMenuItem.Enabled = enable;
			undoTextToolStripMenuItem.Enabled = enable;
		}
		/// <summary>
		/// The asc and dsc items belong to the Cartridge menu's sort submenus. The toolbar
		/// drop-downs use the title, programType and other items further down, with the suffix 1
		/// for descending.
		/// </summary>
		private void ascTitleToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ascTitleToolStripMenuItem_Click();
		}
		private void ascProgramTypeToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ascProgramTypeToolStripMenuItem_Click();
		}
		private void ascRAMToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ascRAMToolStripMenuItem_Click();
		}
		private void ascPublisherToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ascPublisherToolStripMenuItem_Click();
		}
		private void ascYearToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ascYearToolStripMenuItem_Click();
		}
		private void ascReferenceToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ascReferenceToolStripMenuItem_Click();
		}
		private void dscTitleToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.dscTitleToolStripMenuItem_Click();
		}
		private void dscProgramTypeToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.dscProgramTypeToolStripMenuItem_Click();
		}
		private void dscRAMToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.dscRAMToolStripMenuItem_Click();
		}
		private void dscPublisherToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.dscPublisherToolStripMenuItem_Click();
		}
		private void dscYearToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.dscYearToolStripMenuItem_Click();
		}
		private void dscReferenceToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.dscReferenceToolStripMenuItem_Click();
		}
		/// <summary>
		/// This item and its five siblings belong to tsbSortAscending's drop-down. The matching
		/// items with suffix 1 belong to tsbSortDescending.
		/// </summary>
		private void titleToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.titleToolStripMenuItem_Click();
		}
		private void programTypeToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.programTypeToolStripMenuItem_Click();
		}
		private void RAMToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.RAMToolStripMenuItem_Click();
		}
		private void publisherToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.publisherToolStripMenuItem_Click();
		}
		private void referenceToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.referenceToolStripMenuItem_Click();
		}
		private void yearToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.yearToolStripMenuItem_Click();
		}
		private void titleToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.titleToolStripMenuItem1_Click();
		}
		private void programTypeToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.programTypeToolStripMenuItem1_Click();
		}
		private void RAMToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.RAMToolStripMenuItem1_Click();
		}
		private void publisherToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.publisherToolStripMenuItem1_Click();
		}
		private void referenceToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.referenceToolStripMenuItem1_Click();
		}
		private void yearToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.yearToolStripMenuItem1_Click();
		}
		/// <summary>
		/// The designer hides this label, but its click is still routed to the panel.
		/// </summary>
		private void toolStripWebsiteLink_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.toolStripWebsiteLink_Click();
		}
		/// <summary>
		/// Send is forwarded without the chosen port. The panel reads it from the public
		/// tsbComPort.
		/// </summary>
		private void tsbSend_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.tsbSend_Click();
		}
		private void uploadImageToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.uploadImageToolStripMenuItem_Click();
		}

		/// <summary>
		/// The port list is rebuilt on every click so that adapters plugged in since the last click
		/// appear. The list is sorted as strings, so "COM10" comes before "COM2". If the previously
		/// chosen port is still present it is kept; otherwise the first listed port is selected.
		/// </summary>
		public void tsbComPort_Click(object sender, System.EventArgs e)
		{
			// The text is saved first, because clearing the items can also clear the displayed
			// selection.
			string port = tsbComPort.Text;
			// Ports are read from the system on each click. The combo box has Sorted set, which
			// orders them as strings.
			string[] ports = SerialPort.GetPortNames();
			tsbComPort.Items.Clear();
			foreach (string p in ports) tsbComPort.Items.Add(p);
			// With no ports, no index is set and the box stays empty.
			if (tsbComPort.Items.Count > 0) tsbComPort.SelectedIndex = 0;
			// Restores the earlier choice only when it is still listed. For example, COM3 stays
			// selected only if it is in the rebuilt list.
			if (tsbComPort.Items.Contains(port)) tsbComPort.Text = port;
		}

		private void interface2DelayToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The constructor receives the built-in defaults. The current values are assigned
			// separately, and whatever the dialog holds when it closes is copied back.
			using frmInterface2Settings dlg = new frmInterface2Settings(IF2_DELAY_BYTE, IF2_DELAY_HEADER, IF2_DELAY_BLOCK);
			// The dialog starts from the current values, not the defaults it was given. It can
			// still offer the constructor values as a reset.
			dlg.ByteDelay = m_interface2ByteDelay;
			dlg.HeaderDelay = m_interface2HeaderDelay;
			dlg.BlockDelay = m_interface2BlockDelay;
			dlg.ShowDialog();
			m_interface2ByteDelay = dlg.ByteDelay;
			m_interface2HeaderDelay = dlg.HeaderDelay;
			m_interface2BlockDelay = dlg.BlockDelay;
		}

		/// <summary>
		/// This is evaluated every time the Cartridge menu opens, so it always reflects the current
		/// computer and board. Worked cases: Spectrum ZXC3 shows the IF2 items and 19200. ZX81 ZXC4
		/// shows neither but allows single byte writes. ZXC1 and ZXC2 get none of these, because
		/// enableForceWrite is false for them.
		/// </summary>
		private void buildToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// The current panel is asked each time the menu opens. A board that reports false
			// hides or disables every communications option below.
			bool enableComms = m_targetPCB.FlashPROM();
			// ZXC2 and ZXC1 always give false here, even when enableComms is true.
			bool enableForceWrite = enableComms && (tsCartridge.Text == "ZXC3" || tsCartridge.Text == "ZXC4");
			bool enableIF2 = enableForceWrite && tsComputer.Text == "Spectrum" && tsCartridge.Text == "ZXC3";
			// Unlike the other flags, this does not depend on enableComms, which is why the 19200
			// item can be visible yet disabled.
			bool enable19200 = (tsComputer.Text == "Spectrum" && tsCartridge.Text == "ZXC3");

			// The settings item is enabled only when the Interface 2 items are offered and the
			// port option is checked.
			interface2SettingsToolStripMenuItem.Enabled = enableIF2 && targetIF2PortToolStripMenuItem.Checked;
			targetIF2PortToolStripMenuItem.Enabled = enableIF2;

			// All three Interface 2 items share one visibility, so the separator is never left
			// showing without them.
			interface2SettingsToolStripMenuItem.Visible = enableIF2;
			targetIF2PortToolStripMenuItem.Visible = enableIF2;
			separatorToolStripMenuItem.Visible = enableIF2;

			// While the IF2 port is targeted, single byte writes are locked on;
			// targetIF2PortToolStripMenuItem_Click sets them.
			forceSingleByteWritesToolStripMenuItem.Enabled = enableForceWrite && !targetIF2PortToolStripMenuItem.Checked;
			// The 19200 item is visible for Spectrum ZXC3 even when the board cannot communicate,
			// but it is enabled only when FlashPROM() is true and IF2 is unchecked.
			transmit19200BaudToolStripMenuItem.Enabled = enableComms && enable19200 && !targetIF2PortToolStripMenuItem.Checked;
			// Visibility depends only on the computer and board. The Enabled line above also needs
			// FlashPROM() and an unchecked Interface 2 option.
			transmit19200BaudToolStripMenuItem.Visible = enable19200;

			// If the target Interface-2 port is active then 19200 baud is forced
			if (targetIF2PortToolStripMenuItem.Checked) transmit19200BaudToolStripMenuItem.Checked = true;
		}

		/// <summary>
		/// The port choice is handed to the panel only once the list closes.
		/// </summary>
		private void tsbComPort_DropDownClosed(object sender, EventArgs e)
		{
			m_targetPCB.tsbComPort_DropDownClosed();
		}
		/// <summary>
		/// If the current panel declines to close (for example the user cancels a save prompt), the
		/// form stays open and the settings file is not written. Settings are saved only on a
		/// completed close.
		/// </summary>
		private void frmCartridgeCreator_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Give the controls a chance to prompt to save any changes first
			if (!m_targetPCB.FormClosing())
			{
				// Cancelling leaves the form and its current panel as they were.
				e.Cancel = true;
				return;
			}
			// The settings, including all eight recent lists, are written only once closing is
			// approved.
			SaveIniFile();
		}
		/// <summary>
		/// The box is painted in the Info colour while it has focus and returns to Window on Leave.
		/// tsComputer and tsbComPort follow the same pattern.
		/// </summary>
		private void tsCartridge_Enter(object sender, System.EventArgs e)
		{
			tsCartridge.BackColor = SystemColors.Info;
		}
		private void tsCartridge_Leave(object sender, System.EventArgs e)
		{
			tsCartridge.BackColor = SystemColors.Window;
		}

		/// <summary>
		/// Null until the first selection, so the first text assignment in Form_Load always passes
		/// the guard below.
		/// </summary>
		string m_previousPCB = null;
		/// <summary>
		/// The early return stops re-entry. Restoring the old text in the decline branch fires this
		/// handler again, and that call ends here because the text equals m_previousPCB. Set
		/// m_previousPCB to null to force a full reselect when the text has not changed.
		/// </summary>
		private void tsCartridge_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The guard compares texts, so reselecting the same board does nothing unless
			// m_previousPCB was cleared first.
			if (tsCartridge.Text == m_previousPCB) return;

			// Give the current option a chance to save any changes
			if (!m_targetPCB.FormClosing())
			{
				// Restore the old value
				tsCartridge.Text = m_previousPCB;
				// m_previousPCB is left unchanged, and the restored text matches it, so the
				// re-fired call returns at once.
				return;
			}

			// Hide them all
			m_zx80_8k_zxc2CartridgeCreator.Visible = false;
			m_zx80_8k_zxc3CartridgeCreator.Visible = false;
			m_zx80_8k_zxc4CartridgeCreator.Visible = false;
			m_zx80_4k_zxc2CartridgeCreator.Visible = false;
			m_zx80_4k_zxc3CartridgeCreator.Visible = false;
			m_zx80_4k_zxc4CartridgeCreator.Visible = false;
			m_zx81_zxc2CartridgeCreator.Visible = false;
			m_zx81_zxc3CartridgeCreator.Visible = false;
			m_zx81_zxc4CartridgeCreator.Visible = false;
			m_zxc1CartridgeCreator.Visible = false;
			m_zxc2CartridgeCreator.Visible = false;
			m_zxc3CartridgeCreator.Visible = false;
			m_zxc4CartridgeCreator.Visible = false;

			// Default the file options
			Enable_Option_ROM(false);
			Enable_Option_Snapshot(false);
			Enable_Option_ZX80(false);
			Enable_Option_ZX81(false);
			Enable_SingleByteWrites(false);
			Enable_19200(false);

			// The Add button itself is always enabled after a board change; only its file-type
			// entries vary.
			tsbAdd.Enabled = true;

			Enable_Option_Any(false);

			// What did the user select?
			switch (tsCartridge.Text) 
			{
				// If the text matches no board, every panel stays hidden and m_targetPCB keeps its
				// earlier panel, which still receives UpdateOptions below.
				case "ZXC1":
					SelectZXC1();
					break;
				case "ZXC2":
					SelectZXC2();
					break;
				case "ZXC3":
					SelectZXC3();
					break;
				case "ZXC4":
					SelectZXC4();
					break;
			}

			// Update the selection
			m_previousPCB = tsCartridge.Text;

			// The new panel refreshes the option states through EnableOption.
			m_targetPCB.UpdateOptions();
		}

		/// <summary>
		/// Each helper sets the toolbar drop-down item and the Edit-menu item together, so both
		/// places offer the same file types.
		/// </summary>
		private void Enable_Option_Any(bool enable)
		{
			tsmAnyFile.Enabled = enable;
			addAnyFileMenuItem.Enabled = enable;
		}
		private void Enable_Option_ROM(bool enable)
		{
			tsmROM.Enabled = enable;
			addROMImageMenuItem.Enabled = enable;
		}
		private void Enable_Option_Snapshot(bool enable)
		{
			tsmSnapshot.Enabled = enable;
			addSnapshotMenuItem.Enabled = enable;
		}
		private void Enable_Option_ZX80(bool enable)
		{
			tsmZX80Program.Enabled = enable;
			addZX80ProgramMenuItem.Enabled = enable;
		}
		private void Enable_Option_ZX81(bool enable)
		{
			tsmZX81Program.Enabled = enable;
			addZX81ProgramMenuItem.Enabled = enable;
		}
		/// <summary>
		/// This changes only Visible. Enabled is set when the Cartridge menu opens.
		/// </summary>
		private void Enable_SingleByteWrites(bool enable)
		{
			forceSingleByteWritesToolStripMenuItem.Visible = enable;
			forceBytesSeparatorToolStripMenuItem.Visible = enable;
		}
		/// <summary>
		/// Shows or hides the three Interface 2 items together, just as the menu opening handler
		/// does.
		/// </summary>
		private void Enable_IF2(bool enable)
		{
			separatorToolStripMenuItem.Visible = enable;
			targetIF2PortToolStripMenuItem.Visible = enable;
			interface2SettingsToolStripMenuItem.Visible = enable;
		}
		/// <summary>
		/// Only visibility is set. The menu opening handler sets Enabled and can force Checked on.
		/// </summary>
		private void Enable_19200(bool enable)
		{
			transmit19200BaudToolStripMenuItem.Visible = enable;
		}

		/// <summary>
		/// ZXC1 is only in the cartridge list for Spectrum, so its single panel is used without
		/// checking the computer.
		/// </summary>
		private void SelectZXC1()
		{
			// ZXC1 offers all five add types: ROM, snapshot, ZX80, ZX81 and any file.
			Enable_Option_ROM(true);
			Enable_Option_Snapshot(true);
			Enable_Option_ZX80(true);
			Enable_Option_ZX81(true);
			Enable_Option_Any(true);

			m_zxc1CartridgeCreator.Visible = true;
			m_targetPCB = m_zxc1CartridgeCreator;
		}
		/// <summary>
		/// If tsComputer holds none of the four names, no panel is shown and m_targetPCB is left
		/// unchanged.
		/// </summary>
		private void SelectZXC2()
		{
			switch (tsComputer.Text)
			{
				case "Spectrum":
					Enable_Option_ROM(true);
					Enable_Option_Snapshot(true);
					Enable_Option_ZX80(true);
					Enable_Option_ZX81(true);
					Enable_Option_Any(true);
					m_zxc2CartridgeCreator.Visible = true;
					m_targetPCB = m_zxc2CartridgeCreator;
					break;
				// A ZX80 4K board accepts only ZX80 program files, so the snapshot, ROM and
				// any-file items stay disabled.
				case "ZX80 4K":
					Enable_Option_ZX80(true);
					m_zx80_4k_zxc2CartridgeCreator.Visible = true;
					m_targetPCB = m_zx80_4k_zxc2CartridgeCreator;
					break;
				case "ZX80 8K":
					// The ZX80 8K target accepts ZX81 program files, so that is the only add
					// option enabled for it. The same holds for ZXC3 and ZXC4.
					Enable_Option_ZX81(true);
					m_zx80_8k_zxc2CartridgeCreator.Visible = true;
					m_targetPCB = m_zx80_8k_zxc2CartridgeCreator;
					break;
				// ZX81 boards accept ROM images, ZX81 programs and files of any type, but not
				// snapshots or ZX80 programs.
				case "ZX81":
					Enable_Option_ROM(true);
					Enable_Option_ZX81(true);
					Enable_Option_Any(true);
					m_zx81_zxc2CartridgeCreator.Visible = true;
					m_targetPCB = m_zx81_zxc2CartridgeCreator;
					break;
			}
		}
		/// <summary>
		/// This is the only Select method that can show the 19200 item, and it does so only for
		/// Spectrum.
		/// </summary>
		private void SelectZXC3()
		{
			// ZXC3 and ZXC4 both offer single byte writes. This matches enableForceWrite in
			// buildToolStripMenuItem_DropDownOpening.
			Enable_SingleByteWrites(true);

			switch (tsComputer.Text)
			{
				case "Spectrum":
					Enable_Option_ROM(true);
					Enable_Option_Snapshot(true);
					Enable_Option_ZX80(true);
					Enable_Option_ZX81(true);
					Enable_Option_Any(true);
					// Only Spectrum ZXC3 offers 19200 baud. This matches enable19200 in
					// buildToolStripMenuItem_DropDownOpening.
					Enable_19200(true);
					m_zxc3CartridgeCreator.Visible = true;
					m_targetPCB = m_zxc3CartridgeCreator;
					break;
				case "ZX80 4K":
					Enable_Option_ZX80(true);
					m_zx80_4k_zxc3CartridgeCreator.Visible = true;
					m_targetPCB = m_zx80_4k_zxc3CartridgeCreator;
					break;
				case "ZX80 8K":
					Enable_Option_ZX81(true);
					m_zx80_8k_zxc3CartridgeCreator.Visible = true;
					m_targetPCB = m_zx80_8k_zxc3CartridgeCreator;
					break;
				case "ZX81":
					Enable_Option_ROM(true);
					Enable_Option_ZX81(true);
					Enable_Option_Any(true);
					m_zx81_zxc3CartridgeCreator.Visible = true;
					m_targetPCB = m_zx81_zxc3CartridgeCreator;
					break;
			}
		}
		/// <summary>
		/// The same options as ZXC3, except that 19200 stays hidden for every computer.
		/// </summary>
		private void SelectZXC4()
		{
			Enable_SingleByteWrites(true);

			switch (tsComputer.Text)
			{
				case "Spectrum":
					Enable_Option_ROM(true);
					Enable_Option_Snapshot(true);
					Enable_Option_ZX80(true);
					Enable_Option_ZX81(true);
					Enable_Option_Any(true);
					m_zxc4CartridgeCreator.Visible = true;
					m_targetPCB = m_zxc4CartridgeCreator;
					break;
				case "ZX80 4K":
					Enable_Option_ZX80(true);
					m_zx80_4k_zxc4CartridgeCreator.Visible = true;
					m_targetPCB = m_zx80_4k_zxc4CartridgeCreator;
					break;
				case "ZX80 8K":
					Enable_Option_ZX81(true);
					m_zx80_8k_zxc4CartridgeCreator.Visible = true;
					m_targetPCB = m_zx80_8k_zxc4CartridgeCreator;
					break;
				case "ZX81":
					Enable_Option_ROM(true);
					Enable_Option_ZX81(true);
					Enable_Option_Any(true);
					m_zx81_zxc4CartridgeCreator.Visible = true;
					m_targetPCB = m_zx81_zxc4CartridgeCreator;
					break;
			}
		}


		#endregion

		#region Public functions used by the selected spectrum cartridge creator object
		/// <summary>
		/// The text is one of "Spectrum", "ZX81", "ZX80 4K" or "ZX80 8K". It is the key every
		/// per-computer switch in this class uses.
		/// </summary>
		public string Target
		{
			// Reads the combo text directly, so the value changes as soon as the user picks a
			// computer, before the change handler finishes.
			get { return tsComputer.Text; }
			// Assigning a different name fires tsComputer_SelectedIndexChanged, which can prompt
			// to save, rebuild the cartridge list and swap panels.
			set { tsComputer.Text = value; }
		}
		/// <summary>
		/// Any pcbType other than the four board names is ignored and nothing is loaded. The file
		/// is loaded into m_targetPCB as it stands after the cartridge handler has run.
		/// </summary>
		public void LoadConfigFileForPCB(string filePath, string pcbType)
		{
			// The board name must match the cartridge list exactly. Because the text is then
			// assigned to tsCartridge, a value such as ZXC1 only works while Spectrum is the
			// target.
			if (pcbType != "ZXC1"
			    && pcbType != "ZXC2"
			    && pcbType != "ZXC3"
			    && pcbType != "ZXC4")
				return;

			// This forces the Form_Closing routine to get called
			m_previousPCB = null;

			// This loads the recent config file for the PCB selected by the target
			tsCartridge.Text = pcbType;

			// Load the config
			m_targetPCB.LoadConfigFile(filePath);
		}
		#endregion

		/// <summary>
		/// CheckOnClick has already toggled Checked when Click fires, so this reads the new state.
		/// Unchecking IF2 leaves single byte writes checked.
		/// </summary>
		private void targetIF2PortToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// ZX Interface 2 port communication forces single byte writes
			if (targetIF2PortToolStripMenuItem.Checked && !forceSingleByteWritesToolStripMenuItem.Checked) forceSingleByteWritesToolStripMenuItem.Checked = true;
		}

		/// <summary>
		/// Focus colouring only, the same as for the cartridge box.
		/// </summary>
		private void tsComputer_Enter(object sender, EventArgs e)
		{
			tsComputer.BackColor = SystemColors.Info;

		}

		private void tsComputer_Leave(object sender, EventArgs e)
		{
			tsComputer.BackColor = SystemColors.Window;
		}

		/// <summary>
		/// Null until the first selection, so the Form_Load assignment passes the guard.
		/// </summary>
		string m_previousComputer = null;
		/// <summary>
		/// The same re-entry guard as the cartridge handler applies: restoring m_previousComputer
		/// re-fires this handler, and that call returns at the first check.
		/// </summary>
		private void tsComputer_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Choosing the computer already shown returns before the save prompt.
			if (tsComputer.Text == m_previousComputer) return;

			// Give the current method a chance to save any changes
			if (!m_targetPCB.FormClosing())
			{
				// The old name is put back, and the re-fired call stops at the guard because the
				// text now equals m_previousComputer.
				tsComputer.Text = m_previousComputer;
				return;
			}

			// Get the selected PCB type
			int selectedPCB = tsCartridge.SelectedIndex;

			// If the PCB type was ZXC1 then remember it
			string pcbTargetZXC1 = "" + tsCartridge.Items[0];

			// All recent-file menus are hidden, then only the pair belonging to the new target is
			// shown.
			recentProgramFilesSpectrumToolStripMenuItem.Visible = false;
			// The four program-file menus sit under Edit and the four configuration menus under
			// File. Hiding all eight first leaves only the new pair visible.
			recentProgramFilesZX81ToolStripMenuItem.Visible = false;
			recentProgramFilesZX804KToolStripMenuItem.Visible = false;
			recentProgramFilesZX808KToolStripMenuItem.Visible = false;
			
			recentConfigurationsSpectrumToolStripMenuItem.Visible = false;
			recentConfigurationsZX81ToolStripMenuItem.Visible = false;
			recentConfigurationsZX804KToolStripMenuItem.Visible = false;
			recentConfigurationsZX808KToolStripMenuItem.Visible = false;
			
			// A name outside the four leaves every recent menu hidden, and the cartridge list
			// keeps its old items.
			switch (tsComputer.Text)
			{
				case "Spectrum":
					recentProgramFilesSpectrumToolStripMenuItem.Visible = true;
					recentConfigurationsSpectrumToolStripMenuItem.Visible = true;
					break;
				case "ZX81":
					recentProgramFilesZX81ToolStripMenuItem.Visible = true;
					recentConfigurationsZX81ToolStripMenuItem.Visible = true;
					break;
				case "ZX80 4K":
					recentProgramFilesZX804KToolStripMenuItem.Visible = true;
					recentConfigurationsZX804KToolStripMenuItem.Visible = true;
					break;
				case "ZX80 8K":
					recentProgramFilesZX808KToolStripMenuItem.Visible = true;
					recentConfigurationsZX808KToolStripMenuItem.Visible = true;
					break;				
			}

			// Re-initialise the PCB types based on the target computer
			switch (tsComputer.Text)
			{
				// The Spectrum list is rebuilt with ZXC1 first, so its indexes run one higher than
				// those of the other computers.
				case "Spectrum":
					tsCartridge.Items.Clear();
					tsCartridge.Items.Add("ZXC1");
					tsCartridge.Items.Add("ZXC2");
					tsCartridge.Items.Add("ZXC3");
					tsCartridge.Items.Add("ZXC4");
					
					// The Spectrum list has ZXC1 in front, so indices are shifted to keep the same
					// board. For example, ZX81 with ZXC3 at index 1 becomes Spectrum index 2,
					// which is still ZXC3. Coming from Spectrum the index is kept as it is.
					if (pcbTargetZXC1 == "ZXC1")
					{
						// When coming from Spectrum, or at startup with the designer list, the
						// earlier index still names the same board.
						tsCartridge.SelectedIndex = selectedPCB;
						tsCartridge.Enabled = true;
					}
					else
					{
						// A previous index of -1, meaning nothing selected, becomes 0, which
						// selects ZXC1.
						tsCartridge.SelectedIndex = selectedPCB+1;
						tsCartridge.Enabled = true;
					}

					break;
				
				// The three non-Spectrum computers share one list, so switching among them never
				// shifts the index.
				case "ZX80 4K":
				case "ZX80 8K":
				case "ZX81":
					tsCartridge.Items.Clear();
					tsCartridge.Items.Add("ZXC2");
					tsCartridge.Items.Add("ZXC3");
					tsCartridge.Items.Add("ZXC4");
					
					// Dropping ZXC1 shifts indices down by one. Spectrum ZXC3 at index 2 becomes
					// index 1, which is still ZXC3. Spectrum ZXC1 at index 0 has no counterpart
					// and falls to index 0, which is ZXC2. Between non-Spectrum targets the index
					// is unchanged.
					if (pcbTargetZXC1 == "ZXC1" && selectedPCB > 0)
					{
						// Only indexes above 0 move down, so ZXC4 at Spectrum index 3 becomes
						// index 2, which is still ZXC4.
						tsCartridge.SelectedIndex = selectedPCB-1;
						tsCartridge.Enabled = true;
					}
					else
					{
						// This branch also covers ZXC1 at index 0, which maps to ZXC2 because both
						// lists start at index 0.
						tsCartridge.SelectedIndex = selectedPCB;
						tsCartridge.Enabled = true;
					}

					// The combo box is enabled in every branch. The cartridge handler then runs
					// again through the forced call below.
					break;
			}

			// Update the option buttons etc. by sending a fake index change event
			m_previousPCB = null;
			// The cartridge text can be unchanged, for example ZXC3 to ZXC3, while the panel must
			// still change because each panel belongs to one computer and board pair. Clearing
			// m_previousPCB beforehand makes the handler reselect instead of returning early.
			tsCartridge_SelectedIndexChanged(null, null);

			// Store the control name
			m_previousComputer = tsComputer.Text;

			// The panel chosen by the forced cartridge call refreshes its options once more, after
			// m_previousComputer is stored.
			m_targetPCB.UpdateOptions();
		}

		/// <summary>
		/// Sends the embedded ZXC3 programmer image through the port chosen in the toolbar. The
		/// toolbar's Create, Send and port controls are disabled while the dialog is open, then
		/// set from the current board's options again.
		/// </summary>
		private void zxc3ToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Disable the run buttons whilst it's open
			tsbCreate.Enabled = false;
			// Create, Send and the port box are turned off before the dialog opens.
			tsbSend.Enabled = false;
			tsbComPort.Enabled = false;

			using frmRestoreProgrammer dlg = new frmRestoreProgrammer();
			// The dialog receives the port name as shown in the toolbar. If the list was never
			// rebuilt, that is the name restored from settings.
			dlg.SerialPort = tsbComPort.Text;
			dlg.SetCartridgeType("ZXC3");
			// The image bytes come from the embedded resources compiled into the program, not from
			// a file.
			dlg.ProgrammerData = CartridgeCreator.Properties.Resources.ZXC3FlashProgrammer;
			// The dialog is modal, so the buttons stay off until it closes. Disposal follows
			// through the using declaration.
			dlg.ShowDialog();

			m_targetPCB.UpdateOptions();
		}

		/// <summary>
		/// Same as the ZXC3 case, with the embedded ZXC4 programmer image.
		/// </summary>
		private void zxc4ToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
			// Disable the run buttons whilst it's open
			tsbCreate.Enabled = false;
			tsbSend.Enabled = false;
			tsbComPort.Enabled = false;

			using frmRestoreProgrammer dlg = new frmRestoreProgrammer();
			dlg.SerialPort = tsbComPort.Text;
			dlg.SetCartridgeType("ZXC4");
			dlg.ProgrammerData = CartridgeCreator.Properties.Resources.ZXC4FlashProgrammer;
			dlg.ShowDialog();
            
			m_targetPCB.UpdateOptions();
        }

		/// <summary>
		/// Focus colouring for the port box, matching the two selector combo boxes.
		/// </summary>
		private void tsbComPort_Enter(object sender, System.EventArgs e)
		{
			tsbComPort.BackColor = SystemColors.Info;
		}

		private void tsbComPort_Leave(object sender, System.EventArgs e)
		{
			tsbComPort.BackColor = SystemColors.Window;
		}

		/// <summary>
		/// FormClosed runs only after FormClosing allowed the close, so the settings have already
		/// been written.
		/// </summary>
		private void frmCartridgeCreator_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Application.Exit ends the message loop, so any other open forms close as well.
			Application.Exit();
		}

		/// <summary>
		/// The user must save or discard pending edits before the update check runs. If the check
		/// returns false, the unsaved-changes flag is set back to its value from before the prompt.
		/// </summary>
		private void checkForUpdatesToolStripMenuItem_Click(System.Object sender,System.EventArgs e)
		{
			// Make sure that all changes have been saved before trying to download the latest updates
			bool prevConfigChanged = m_configChanged;
			// The flag is copied before any prompt, so it can be restored below.
			if (m_configChanged == true)
			{
				// If the user cancels the save prompt, the update check is skipped.
				if (!m_targetPCB.PromptSaveConfig()) return;
			}

			// The check gets this form as its owner and a new UpdaterDetails. A false return puts
			// the unsaved-changes flag back as it was.
			if (Utilities.UpdateChecker.PerformUpdateCheck(this, new UpdaterDetails()) == false)
				m_configChanged = prevConfigChanged;
		}

		private void exportToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Export only works on a saved compilation. OK runs the normal save path; Cancel, or
			// a save that is cancelled or fails, abandons the export.
			if (m_configChanged)
			{
				// OK means save first. Cancel leaves the compilation unchanged and skips the
				// export.
				DialogResult result = MessageBox.Show("A compilation with modifications can not be exported.\n\nSave the current compilation?", "Cartridge Creator", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (result == DialogResult.Cancel)
					return;

				// The normal Save path is used, so a compilation with no file name may still ask
				// for one.
				m_targetPCB.saveToolStripMenuItem_Click();
				// If the flag is still set, the save did not complete, so the export stops.
				if (m_configChanged)
					return;
			}

			using SaveFileDialog saveFileDialog = new SaveFileDialog();
			// AddExtension together with DefaultExt appends .zip when the typed name has no
			// extension.
			saveFileDialog.AddExtension = true;
			saveFileDialog.CheckPathExists = true;
			// The default name is the compilation's base name with the extension removed. For
			// example, "Games.zxc" becomes "Games", and AddExtension turns it into "Games.zip".
			saveFileDialog.FileName = Path.GetFileNameWithoutExtension(m_targetPCB.GetCompilationName);
			saveFileDialog.DefaultExt = "zip";
			// DereferenceLinks makes the dialog return the target of a chosen shortcut rather than
			// the shortcut file itself.
			saveFileDialog.DereferenceLinks = true;
			saveFileDialog.Filter = "Export Compilation (*.zip)|*.zip";
			saveFileDialog.FilterIndex = 1;
			// The user must confirm before an existing archive is replaced.
			saveFileDialog.OverwritePrompt = true;
			saveFileDialog.Title = "Export Cartridge Compilation";
			// The folder comes from the current panel, so each computer starts from its own export
			// folder.
			saveFileDialog.InitialDirectory = m_targetPCB.GetExportDirectory;
			// If the dialog is cancelled, nothing is exported.
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
				return;

			string errorMessage;
			// On failure the panel supplies the text to show. No exception reaches this handler
			// from a false return.
			if (!m_targetPCB.ExportCompilation(saveFileDialog.FileName, out errorMessage))
				MessageBox.Show(errorMessage, "Export Compilation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Import is handled entirely by the current panel, including any file dialog.
		/// </summary>
		private void importCompilationToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			m_targetPCB.ImportFile();
		}
		private void preferencesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			using frmPreferences prefs = new frmPreferences();
			// The setting is copied back whatever way the dialog closes. It is persisted only by
			// SaveIniFile when the form closes.
			prefs.AppendSetting = m_appendFilenameInfo;
			// The dialog result is not checked here.
			prefs.ShowDialog();
			m_appendFilenameInfo = prefs.AppendSetting;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a disposing call releases the components container. A finaliser call goes
			// straight to the base class.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCartridgeCreator));
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentConfigurationsSpectrumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentConfigurationsZX81ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentConfigurationsZX804KToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentConfigurationsZX808KToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
			this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.addAnyFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addSnapshotMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addROMImageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addZX80ProgramMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addZX81ProgramMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentProgramFilesSpectrumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentProgramFilesZX81ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentProgramFilesZX804KToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentProgramFilesZX808KToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeAllFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.undoTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cutTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.buildToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sortAscendingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ascTitleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ascProgramTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ascRAMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ascPublisherToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ascYearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ascReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sortDescendingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dscTitleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dscProgramTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dscRAMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dscPublisherToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dscYearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dscReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.createImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uploadImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.forceBytesSeparatorToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
			this.forceSingleByteWritesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.transmit19200BaudToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.separatorToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
			this.targetIF2PortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.interface2SettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
			this.restoreProgrammerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zxc3ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zxc4ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.undoTextContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cutTextContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyTextContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteTextContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteTextContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsButtons = new System.Windows.Forms.ToolStrip();
			this.tsComputer = new System.Windows.Forms.ToolStripComboBox();
			this.tsCartridge = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.newToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.openToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbAdd = new System.Windows.Forms.ToolStripSplitButton();
			this.tsmAnyFile = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmSnapshot = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmROM = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmZX80Program = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmZX81Program = new System.Windows.Forms.ToolStripMenuItem();
			this.tsbRemove = new System.Windows.Forms.ToolStripButton();
			this.tsbMoveUp = new System.Windows.Forms.ToolStripButton();
			this.tsbMoveDown = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbSortAscending = new System.Windows.Forms.ToolStripDropDownButton();
			this.titleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.programTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RAMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.publisherToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.referenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.yearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsbSortDescending = new System.Windows.Forms.ToolStripDropDownButton();
			this.titleToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.programTypeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.RAMToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.publisherToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.referenceToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.yearToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbCreate = new System.Windows.Forms.ToolStripButton();
			this.tsbSend = new System.Windows.Forms.ToolStripButton();
			this.tsbComPort = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.helpToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripWebsiteLink = new System.Windows.Forms.ToolStripLabel();
			this.comPort = new System.IO.Ports.SerialPort(this.components);
			this.displayPanel = new System.Windows.Forms.Panel();
			this.menuStrip.SuspendLayout();
			this.contextMenuStrip.SuspendLayout();
			this.tsButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip
			// 
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem1,
            this.editToolStripMenuItem,
            this.buildToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip.Location = new System.Drawing.Point(0, 0);
			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Size = new System.Drawing.Size(1018, 24);
			this.menuStrip.TabIndex = 2;
			this.menuStrip.Text = "menuStrip";
			// 
			// fileToolStripMenuItem1
			// 
			this.fileToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.recentConfigurationsSpectrumToolStripMenuItem,
            this.recentConfigurationsZX81ToolStripMenuItem,
            this.recentConfigurationsZX804KToolStripMenuItem,
            this.recentConfigurationsZX808KToolStripMenuItem,
            this.toolStripSeparator,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem4,
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.toolStripMenuItem2,
            this.preferencesToolStripMenuItem,
            this.toolStripSeparator2,
            this.mnuExit});
			this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
			this.fileToolStripMenuItem1.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem1.Text = "&File";
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripMenuItem.Image")));
			this.newToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this.newToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.newToolStripMenuItem.Text = "&New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripMenuItem.Image")));
			this.openToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// recentConfigurationsSpectrumToolStripMenuItem
			// 
			this.recentConfigurationsSpectrumToolStripMenuItem.Name = "recentConfigurationsSpectrumToolStripMenuItem";
			this.recentConfigurationsSpectrumToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.recentConfigurationsSpectrumToolStripMenuItem.Text = "Open Recent";
			// 
			// recentConfigurationsZX81ToolStripMenuItem
			// 
			this.recentConfigurationsZX81ToolStripMenuItem.Name = "recentConfigurationsZX81ToolStripMenuItem";
			this.recentConfigurationsZX81ToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.recentConfigurationsZX81ToolStripMenuItem.Text = "Open Recent";
			// 
			// recentConfigurationsZX804KToolStripMenuItem
			// 
			this.recentConfigurationsZX804KToolStripMenuItem.Name = "recentConfigurationsZX804KToolStripMenuItem";
			this.recentConfigurationsZX804KToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.recentConfigurationsZX804KToolStripMenuItem.Text = "Open Recent";
			// 
			// recentConfigurationsZX808KToolStripMenuItem
			// 
			this.recentConfigurationsZX808KToolStripMenuItem.Name = "recentConfigurationsZX808KToolStripMenuItem";
			this.recentConfigurationsZX808KToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.recentConfigurationsZX808KToolStripMenuItem.Text = "Open Recent";
			// 
			// toolStripSeparator
			// 
			this.toolStripSeparator.Name = "toolStripSeparator";
			this.toolStripSeparator.Size = new System.Drawing.Size(152, 6);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripMenuItem.Image")));
			this.saveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.saveAsToolStripMenuItem.Text = "Save &As...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(152, 6);
			// 
			// importToolStripMenuItem
			// 
			this.importToolStripMenuItem.Name = "importToolStripMenuItem";
			this.importToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.importToolStripMenuItem.Text = "I&mport...";
			this.importToolStripMenuItem.Click += new System.EventHandler(this.importCompilationToolStripMenuItem_Click);
			// 
			// exportToolStripMenuItem
			// 
			this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
			this.exportToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.exportToolStripMenuItem.Text = "Expor&t...";
			this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(152, 6);
			// 
			// preferencesToolStripMenuItem
			// 
			this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
			this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.preferencesToolStripMenuItem.Text = "P&references...";
			this.preferencesToolStripMenuItem.Click += new System.EventHandler(this.preferencesToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(152, 6);
			// 
			// mnuExit
			// 
			this.mnuExit.Name = "mnuExit";
			this.mnuExit.Size = new System.Drawing.Size(155, 22);
			this.mnuExit.Text = "E&xit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// editToolStripMenuItem
			// 
			this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFileToolStripMenuItem,
            this.recentProgramFilesSpectrumToolStripMenuItem,
            this.recentProgramFilesZX81ToolStripMenuItem,
            this.recentProgramFilesZX804KToolStripMenuItem,
            this.recentProgramFilesZX808KToolStripMenuItem,
            this.deleteFileToolStripMenuItem,
            this.removeAllFilesToolStripMenuItem,
            this.toolStripMenuItem1,
            this.undoTextToolStripMenuItem,
            this.cutTextToolStripMenuItem,
            this.copyTextToolStripMenuItem,
            this.pasteTextToolStripMenuItem,
            this.deleteTextToolStripMenuItem,
            this.toolStripSeparator7,
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
			this.editToolStripMenuItem.Text = "&Edit";
			// 
			// addFileToolStripMenuItem
			// 
			this.addFileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFileMenuItem,
            this.toolStripSeparator6,
            this.addAnyFileMenuItem,
            this.addSnapshotMenuItem,
            this.addROMImageMenuItem,
            this.addZX80ProgramMenuItem,
            this.addZX81ProgramMenuItem});
			this.addFileToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Add;
			this.addFileToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addFileToolStripMenuItem.Name = "addFileToolStripMenuItem";
			this.addFileToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.addFileToolStripMenuItem.Text = "&Add";
			// 
			// addFileMenuItem
			// 
			this.addFileMenuItem.Image = global::CartridgeCreator.Properties.Resources.Add;
			this.addFileMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addFileMenuItem.Name = "addFileMenuItem";
			this.addFileMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Insert;
			this.addFileMenuItem.Size = new System.Drawing.Size(245, 22);
			this.addFileMenuItem.Text = "Add &File (Last Selected Type)";
			this.addFileMenuItem.Click += new System.EventHandler(this.addFileMenuItem_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(242, 6);
			// 
			// addAnyFileMenuItem
			// 
			this.addAnyFileMenuItem.Image = global::CartridgeCreator.Properties.Resources.Add;
			this.addAnyFileMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addAnyFileMenuItem.Name = "addAnyFileMenuItem";
			this.addAnyFileMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
			this.addAnyFileMenuItem.Size = new System.Drawing.Size(245, 22);
			this.addAnyFileMenuItem.Text = "Add File (Any Typ&e)";
			this.addAnyFileMenuItem.Click += new System.EventHandler(this.anyFileMenuItem_Click);
			// 
			// addSnapshotMenuItem
			// 
			this.addSnapshotMenuItem.Image = global::CartridgeCreator.Properties.Resources.Snapshot;
			this.addSnapshotMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addSnapshotMenuItem.Name = "addSnapshotMenuItem";
			this.addSnapshotMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
			this.addSnapshotMenuItem.Size = new System.Drawing.Size(245, 22);
			this.addSnapshotMenuItem.Text = "Add Spectrum Snapsho&t";
			this.addSnapshotMenuItem.Click += new System.EventHandler(this.addSnapshotMenuItem_Click);
			// 
			// addROMImageMenuItem
			// 
			this.addROMImageMenuItem.Image = global::CartridgeCreator.Properties.Resources.ROMImage;
			this.addROMImageMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addROMImageMenuItem.Name = "addROMImageMenuItem";
			this.addROMImageMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
			this.addROMImageMenuItem.Size = new System.Drawing.Size(245, 22);
			this.addROMImageMenuItem.Text = "Add ROM &Image";
			this.addROMImageMenuItem.Click += new System.EventHandler(this.addROMImageMenuItem_Click);
			// 
			// addZX80ProgramMenuItem
			// 
			this.addZX80ProgramMenuItem.Image = global::CartridgeCreator.Properties.Resources.ZX80Program;
			this.addZX80ProgramMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addZX80ProgramMenuItem.Name = "addZX80ProgramMenuItem";
			this.addZX80ProgramMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D0;
			this.addZX80ProgramMenuItem.Size = new System.Drawing.Size(245, 22);
			this.addZX80ProgramMenuItem.Text = "Add ZX8&0 Program";
			this.addZX80ProgramMenuItem.Click += new System.EventHandler(this.addZX80ProgramMenuItem_Click);
			// 
			// addZX81ProgramMenuItem
			// 
			this.addZX81ProgramMenuItem.Image = global::CartridgeCreator.Properties.Resources.ZX81Program;
			this.addZX81ProgramMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.addZX81ProgramMenuItem.Name = "addZX81ProgramMenuItem";
			this.addZX81ProgramMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D1;
			this.addZX81ProgramMenuItem.Size = new System.Drawing.Size(245, 22);
			this.addZX81ProgramMenuItem.Text = "Add ZX8&1 Program";
			this.addZX81ProgramMenuItem.Click += new System.EventHandler(this.addZX81ProgramMenuItem_Click);
			// 
			// recentProgramFilesSpectrumToolStripMenuItem
			// 
			this.recentProgramFilesSpectrumToolStripMenuItem.Name = "recentProgramFilesSpectrumToolStripMenuItem";
			this.recentProgramFilesSpectrumToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.recentProgramFilesSpectrumToolStripMenuItem.Text = "Add Recent";
			// 
			// recentProgramFilesZX81ToolStripMenuItem
			// 
			this.recentProgramFilesZX81ToolStripMenuItem.Name = "recentProgramFilesZX81ToolStripMenuItem";
			this.recentProgramFilesZX81ToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.recentProgramFilesZX81ToolStripMenuItem.Text = "Add Recent";
			// 
			// recentProgramFilesZX804KToolStripMenuItem
			// 
			this.recentProgramFilesZX804KToolStripMenuItem.Name = "recentProgramFilesZX804KToolStripMenuItem";
			this.recentProgramFilesZX804KToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.recentProgramFilesZX804KToolStripMenuItem.Text = "Add Recent";
			// 
			// recentProgramFilesZX808KToolStripMenuItem
			// 
			this.recentProgramFilesZX808KToolStripMenuItem.Name = "recentProgramFilesZX808KToolStripMenuItem";
			this.recentProgramFilesZX808KToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.recentProgramFilesZX808KToolStripMenuItem.Text = "Add Recent";
			// 
			// deleteFileToolStripMenuItem
			// 
			this.deleteFileToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Delete;
			this.deleteFileToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.deleteFileToolStripMenuItem.Name = "deleteFileToolStripMenuItem";
			this.deleteFileToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.deleteFileToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.deleteFileToolStripMenuItem.Text = "&Remove Selected File";
			this.deleteFileToolStripMenuItem.Click += new System.EventHandler(this.deleteFileToolStripMenuItem_Click);
			// 
			// removeAllFilesToolStripMenuItem
			// 
			this.removeAllFilesToolStripMenuItem.Name = "removeAllFilesToolStripMenuItem";
			this.removeAllFilesToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Delete;
			this.removeAllFilesToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.removeAllFilesToolStripMenuItem.Text = "Remove All &Files...";
			this.removeAllFilesToolStripMenuItem.Click += new System.EventHandler(this.removeAllFilesToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(217, 6);
			// 
			// undoTextToolStripMenuItem
			// 
			this.undoTextToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Undo;
			this.undoTextToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.undoTextToolStripMenuItem.Name = "undoTextToolStripMenuItem";
			this.undoTextToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
			this.undoTextToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.undoTextToolStripMenuItem.Text = "U&ndo";
			this.undoTextToolStripMenuItem.Click += new System.EventHandler(this.undoTextToolStripMenuItem_Click);
			// 
			// cutTextToolStripMenuItem
			// 
			this.cutTextToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Cut;
			this.cutTextToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.cutTextToolStripMenuItem.Name = "cutTextToolStripMenuItem";
			this.cutTextToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
			this.cutTextToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.cutTextToolStripMenuItem.Text = "Cu&t";
			this.cutTextToolStripMenuItem.Click += new System.EventHandler(this.cutTextToolStripMenuItem_Click);
			// 
			// copyTextToolStripMenuItem
			// 
			this.copyTextToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Copy;
			this.copyTextToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.copyTextToolStripMenuItem.Name = "copyTextToolStripMenuItem";
			this.copyTextToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.copyTextToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.copyTextToolStripMenuItem.Text = "&Copy";
			this.copyTextToolStripMenuItem.Click += new System.EventHandler(this.copyTextToolStripMenuItem_Click);
			// 
			// pasteTextToolStripMenuItem
			// 
			this.pasteTextToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Paste;
			this.pasteTextToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.pasteTextToolStripMenuItem.Name = "pasteTextToolStripMenuItem";
			this.pasteTextToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			this.pasteTextToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.pasteTextToolStripMenuItem.Text = "&Paste";
			this.pasteTextToolStripMenuItem.Click += new System.EventHandler(this.pasteTextToolStripMenuItem_Click);
			// 
			// deleteTextToolStripMenuItem
			// 
			this.deleteTextToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.deleteTextToolStripMenuItem.Name = "deleteTextToolStripMenuItem";
			this.deleteTextToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.deleteTextToolStripMenuItem.Text = "&Delete";
			this.deleteTextToolStripMenuItem.Click += new System.EventHandler(this.deleteTextToolStripMenuItem_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(217, 6);
			// 
			// moveUpToolStripMenuItem
			// 
			this.moveUpToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.MoveUp;
			this.moveUpToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
			this.moveUpToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Up)));
			this.moveUpToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.moveUpToolStripMenuItem.Text = "Move &Up";
			this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.moveUpToolStripMenuItem_Click);
			// 
			// moveDownToolStripMenuItem
			// 
			this.moveDownToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.MoveDown;
			this.moveDownToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
			this.moveDownToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Down)));
			this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.moveDownToolStripMenuItem.Text = "Move D&own";
			this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.moveDownToolStripMenuItem_Click);
			// 
			// buildToolStripMenuItem
			// 
			this.buildToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortAscendingToolStripMenuItem,
            this.sortDescendingToolStripMenuItem,
            this.toolStripSeparator8,
            this.createImageToolStripMenuItem,
            this.uploadImageToolStripMenuItem,
            this.forceBytesSeparatorToolStripMenuItem,
            this.forceSingleByteWritesToolStripMenuItem,
            this.transmit19200BaudToolStripMenuItem,
            this.separatorToolStripMenuItem,
            this.targetIF2PortToolStripMenuItem,
            this.interface2SettingsToolStripMenuItem});
			this.buildToolStripMenuItem.Name = "buildToolStripMenuItem";
			this.buildToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
			this.buildToolStripMenuItem.Text = "C&artridge";
			this.buildToolStripMenuItem.DropDownOpening += new System.EventHandler(this.buildToolStripMenuItem_DropDownOpening);
			// 
			// sortAscendingToolStripMenuItem
			// 
			this.sortAscendingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ascTitleToolStripMenuItem,
            this.ascProgramTypeToolStripMenuItem,
            this.ascRAMToolStripMenuItem,
            this.ascPublisherToolStripMenuItem,
            this.ascYearToolStripMenuItem,
            this.ascReferenceToolStripMenuItem});
			this.sortAscendingToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.SortAscending;
			this.sortAscendingToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.sortAscendingToolStripMenuItem.Name = "sortAscendingToolStripMenuItem";
			this.sortAscendingToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.sortAscendingToolStripMenuItem.Text = "Sort &Ascending";
			// 
			// ascTitleToolStripMenuItem
			// 
			this.ascTitleToolStripMenuItem.Name = "ascTitleToolStripMenuItem";
			this.ascTitleToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.ascTitleToolStripMenuItem.Text = "&Title";
			this.ascTitleToolStripMenuItem.Click += new System.EventHandler(this.ascTitleToolStripMenuItem_Click);
			// 
			// ascProgramTypeToolStripMenuItem
			// 
			this.ascProgramTypeToolStripMenuItem.Name = "ascProgramTypeToolStripMenuItem";
			this.ascProgramTypeToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.ascProgramTypeToolStripMenuItem.Text = "&Program Type";
			this.ascProgramTypeToolStripMenuItem.Click += new System.EventHandler(this.ascProgramTypeToolStripMenuItem_Click);
			// 
			// ascRAMToolStripMenuItem
			// 
			this.ascRAMToolStripMenuItem.Name = "ascRAMToolStripMenuItem";
			this.ascRAMToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.ascRAMToolStripMenuItem.Text = "R&AM Size";
			this.ascRAMToolStripMenuItem.Click += new System.EventHandler(this.ascRAMToolStripMenuItem_Click);
			// 
			// ascPublisherToolStripMenuItem
			// 
			this.ascPublisherToolStripMenuItem.Name = "ascPublisherToolStripMenuItem";
			this.ascPublisherToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.ascPublisherToolStripMenuItem.Text = "Pu&blisher";
			this.ascPublisherToolStripMenuItem.Click += new System.EventHandler(this.ascPublisherToolStripMenuItem_Click);
			// 
			// ascYearToolStripMenuItem
			// 
			this.ascYearToolStripMenuItem.Name = "ascYearToolStripMenuItem";
			this.ascYearToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.ascYearToolStripMenuItem.Text = "&Year";
			this.ascYearToolStripMenuItem.Click += new System.EventHandler(this.ascYearToolStripMenuItem_Click);
			// 
			// ascReferenceToolStripMenuItem
			// 
			this.ascReferenceToolStripMenuItem.Name = "ascReferenceToolStripMenuItem";
			this.ascReferenceToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.ascReferenceToolStripMenuItem.Text = "&Reference";
			this.ascReferenceToolStripMenuItem.Click += new System.EventHandler(this.ascReferenceToolStripMenuItem_Click);
			// 
			// sortDescendingToolStripMenuItem
			// 
			this.sortDescendingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dscTitleToolStripMenuItem,
            this.dscProgramTypeToolStripMenuItem,
            this.dscRAMToolStripMenuItem,
            this.dscPublisherToolStripMenuItem,
            this.dscYearToolStripMenuItem,
            this.dscReferenceToolStripMenuItem});
			this.sortDescendingToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.SortDescending;
			this.sortDescendingToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.sortDescendingToolStripMenuItem.Name = "sortDescendingToolStripMenuItem";
			this.sortDescendingToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.sortDescendingToolStripMenuItem.Text = "Sort &Descending";
			// 
			// dscTitleToolStripMenuItem
			// 
			this.dscTitleToolStripMenuItem.Name = "dscTitleToolStripMenuItem";
			this.dscTitleToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.dscTitleToolStripMenuItem.Text = "&Title";
			this.dscTitleToolStripMenuItem.Click += new System.EventHandler(this.dscTitleToolStripMenuItem_Click);
			// 
			// dscProgramTypeToolStripMenuItem
			// 
			this.dscProgramTypeToolStripMenuItem.Name = "dscProgramTypeToolStripMenuItem";
			this.dscProgramTypeToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.dscProgramTypeToolStripMenuItem.Text = "&Program Type";
			this.dscProgramTypeToolStripMenuItem.Click += new System.EventHandler(this.dscProgramTypeToolStripMenuItem_Click);
			// 
			// dscRAMToolStripMenuItem
			// 
			this.dscRAMToolStripMenuItem.Name = "dscRAMToolStripMenuItem";
			this.dscRAMToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.dscRAMToolStripMenuItem.Text = "R&AM Size";
			this.dscRAMToolStripMenuItem.Click += new System.EventHandler(this.dscRAMToolStripMenuItem_Click);
			// 
			// dscPublisherToolStripMenuItem
			// 
			this.dscPublisherToolStripMenuItem.Name = "dscPublisherToolStripMenuItem";
			this.dscPublisherToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.dscPublisherToolStripMenuItem.Text = "Pu&blisher";
			this.dscPublisherToolStripMenuItem.Click += new System.EventHandler(this.dscPublisherToolStripMenuItem_Click);
			// 
			// dscYearToolStripMenuItem
			// 
			this.dscYearToolStripMenuItem.Name = "dscYearToolStripMenuItem";
			this.dscYearToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.dscYearToolStripMenuItem.Text = "&Year";
			this.dscYearToolStripMenuItem.Click += new System.EventHandler(this.dscYearToolStripMenuItem_Click);
			// 
			// dscReferenceToolStripMenuItem
			// 
			this.dscReferenceToolStripMenuItem.Name = "dscReferenceToolStripMenuItem";
			this.dscReferenceToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.dscReferenceToolStripMenuItem.Text = "&Reference";
			this.dscReferenceToolStripMenuItem.Click += new System.EventHandler(this.dscReferenceToolStripMenuItem_Click);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(287, 6);
			// 
			// createImageToolStripMenuItem
			// 
			this.createImageToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Build;
			this.createImageToolStripMenuItem.Name = "createImageToolStripMenuItem";
			this.createImageToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F7;
			this.createImageToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.createImageToolStripMenuItem.Text = "Crea&te Image";
			this.createImageToolStripMenuItem.Click += new System.EventHandler(this.createImageToolStripMenuItem_Click);
			// 
			// uploadImageToolStripMenuItem
			// 
			this.uploadImageToolStripMenuItem.Image = global::CartridgeCreator.Properties.Resources.Transmit;
			this.uploadImageToolStripMenuItem.Name = "uploadImageToolStripMenuItem";
			this.uploadImageToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F9;
			this.uploadImageToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.uploadImageToolStripMenuItem.Text = "&Send Image";
			this.uploadImageToolStripMenuItem.Click += new System.EventHandler(this.uploadImageToolStripMenuItem_Click);
			// 
			// forceBytesSeparatorToolStripMenuItem
			// 
			this.forceBytesSeparatorToolStripMenuItem.Name = "forceBytesSeparatorToolStripMenuItem";
			this.forceBytesSeparatorToolStripMenuItem.Size = new System.Drawing.Size(287, 6);
			// 
			// forceSingleByteWritesToolStripMenuItem
			// 
			this.forceSingleByteWritesToolStripMenuItem.CheckOnClick = true;
			this.forceSingleByteWritesToolStripMenuItem.Name = "forceSingleByteWritesToolStripMenuItem";
			this.forceSingleByteWritesToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.forceSingleByteWritesToolStripMenuItem.Text = "Force Single Byte Writes";
			// 
			// transmit19200BaudToolStripMenuItem
			// 
			this.transmit19200BaudToolStripMenuItem.CheckOnClick = true;
			this.transmit19200BaudToolStripMenuItem.Name = "transmit19200BaudToolStripMenuItem";
			this.transmit19200BaudToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.transmit19200BaudToolStripMenuItem.Text = "Transmit at 19200 Baud";
			// 
			// separatorToolStripMenuItem
			// 
			this.separatorToolStripMenuItem.Name = "separatorToolStripMenuItem";
			this.separatorToolStripMenuItem.Size = new System.Drawing.Size(287, 6);
			// 
			// targetIF2PortToolStripMenuItem
			// 
			this.targetIF2PortToolStripMenuItem.CheckOnClick = true;
			this.targetIF2PortToolStripMenuItem.Name = "targetIF2PortToolStripMenuItem";
			this.targetIF2PortToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.targetIF2PortToolStripMenuItem.Text = "Target ZX Interface 2 Port";
			this.targetIF2PortToolStripMenuItem.Click += new System.EventHandler(this.targetIF2PortToolStripMenuItem_Click);
			// 
			// interface2SettingsToolStripMenuItem
			// 
			this.interface2SettingsToolStripMenuItem.Enabled = false;
			this.interface2SettingsToolStripMenuItem.Name = "interface2SettingsToolStripMenuItem";
			this.interface2SettingsToolStripMenuItem.Size = new System.Drawing.Size(290, 22);
			this.interface2SettingsToolStripMenuItem.Text = "ZX Interface 2 Communication Settings...";
			this.interface2SettingsToolStripMenuItem.Click += new System.EventHandler(this.interface2DelayToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentsToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem,
            this.toolStripMenuItem3,
            this.restoreProgrammerToolStripMenuItem,
            this.aboutSeparator,
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// contentsToolStripMenuItem
			// 
			this.contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
			this.contentsToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.contentsToolStripMenuItem.Text = "&Contents";
			this.contentsToolStripMenuItem.Visible = false;
			// 
			// checkForUpdatesToolStripMenuItem
			// 
			this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
			this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.checkForUpdatesToolStripMenuItem.Text = "Check For &Updates...";
			this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(180, 6);
			// 
			// restoreProgrammerToolStripMenuItem
			// 
			this.restoreProgrammerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zxc3ToolStripMenuItem,
            this.zxc4ToolStripMenuItem});
			this.restoreProgrammerToolStripMenuItem.Name = "restoreProgrammerToolStripMenuItem";
			this.restoreProgrammerToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.restoreProgrammerToolStripMenuItem.Text = "&Restore Programmer";
			// 
			// zxc3ToolStripMenuItem
			// 
			this.zxc3ToolStripMenuItem.Name = "zxc3ToolStripMenuItem";
			this.zxc3ToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
			this.zxc3ToolStripMenuItem.Text = "ZXC3";
			this.zxc3ToolStripMenuItem.Click += new System.EventHandler(this.zxc3ToolStripMenuItem_Click);
			// 
			// zxc4ToolStripMenuItem
			// 
			this.zxc4ToolStripMenuItem.Name = "zxc4ToolStripMenuItem";
			this.zxc4ToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
			this.zxc4ToolStripMenuItem.Text = "ZXC4";
			this.zxc4ToolStripMenuItem.Click += new System.EventHandler(this.zxc4ToolStripMenuItem_Click);
			// 
			// aboutSeparator
			// 
			this.aboutSeparator.Name = "aboutSeparator";
			this.aboutSeparator.Size = new System.Drawing.Size(180, 6);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.aboutToolStripMenuItem.Text = "&About...";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.FileName = "openFileDialog";
			this.openFileDialog.Multiselect = true;
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoTextContextMenuItem,
            this.cutTextContextMenuItem,
            this.copyTextContextMenuItem,
            this.pasteTextContextMenuItem,
            this.deleteTextContextMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(145, 114);
			this.contextMenuStrip.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.contextMenuStrip_Closing);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
			// 
			// undoTextContextMenuItem
			// 
			this.undoTextContextMenuItem.Image = global::CartridgeCreator.Properties.Resources.Undo;
			this.undoTextContextMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.undoTextContextMenuItem.Name = "undoTextContextMenuItem";
			this.undoTextContextMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
			this.undoTextContextMenuItem.Size = new System.Drawing.Size(144, 22);
			this.undoTextContextMenuItem.Text = "&Undo";
			this.undoTextContextMenuItem.Click += new System.EventHandler(this.undoTextContextMenuItem_Click);
			// 
			// cutTextContextMenuItem
			// 
			this.cutTextContextMenuItem.Image = global::CartridgeCreator.Properties.Resources.Cut;
			this.cutTextContextMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.cutTextContextMenuItem.Name = "cutTextContextMenuItem";
			this.cutTextContextMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
			this.cutTextContextMenuItem.Size = new System.Drawing.Size(144, 22);
			this.cutTextContextMenuItem.Text = "Cu&t";
			this.cutTextContextMenuItem.Click += new System.EventHandler(this.cutTextContextMenuItem_Click);
			// 
			// copyTextContextMenuItem
			// 
			this.copyTextContextMenuItem.Image = global::CartridgeCreator.Properties.Resources.Copy;
			this.copyTextContextMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.copyTextContextMenuItem.Name = "copyTextContextMenuItem";
			this.copyTextContextMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.copyTextContextMenuItem.Size = new System.Drawing.Size(144, 22);
			this.copyTextContextMenuItem.Text = "&Copy";
			this.copyTextContextMenuItem.Click += new System.EventHandler(this.copyTextContextMenuItem_Click);
			// 
			// pasteTextContextMenuItem
			// 
			this.pasteTextContextMenuItem.Image = global::CartridgeCreator.Properties.Resources.Paste;
			this.pasteTextContextMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.pasteTextContextMenuItem.Name = "pasteTextContextMenuItem";
			this.pasteTextContextMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			this.pasteTextContextMenuItem.Size = new System.Drawing.Size(144, 22);
			this.pasteTextContextMenuItem.Text = "&Paste";
			this.pasteTextContextMenuItem.Click += new System.EventHandler(this.pasteTextContextMenuItem_Click);
			// 
			// deleteTextContextMenuItem
			// 
			this.deleteTextContextMenuItem.Name = "deleteTextContextMenuItem";
			this.deleteTextContextMenuItem.Size = new System.Drawing.Size(144, 22);
			this.deleteTextContextMenuItem.Text = "&Delete";
			this.deleteTextContextMenuItem.Click += new System.EventHandler(this.deleteTextContextMenuItem_Click);
			// 
			// tsButtons
			// 
			this.tsButtons.BackColor = System.Drawing.SystemColors.Control;
			this.tsButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsComputer,
            this.tsCartridge,
            this.toolStripSeparator1,
            this.newToolStripButton,
            this.openToolStripButton,
            this.saveToolStripButton,
            this.toolStripSeparator3,
            this.tsbAdd,
            this.tsbRemove,
            this.tsbMoveUp,
            this.tsbMoveDown,
            this.toolStripSeparator9,
            this.tsbSortAscending,
            this.tsbSortDescending,
            this.toolStripSeparator10,
            this.tsbCreate,
            this.tsbSend,
            this.tsbComPort,
            this.toolStripSeparator4,
            this.helpToolStripButton,
            this.toolStripWebsiteLink});
			this.tsButtons.Location = new System.Drawing.Point(0, 24);
			this.tsButtons.Name = "tsButtons";
			this.tsButtons.Padding = new System.Windows.Forms.Padding(8, 0, 1, 0);
			this.tsButtons.Size = new System.Drawing.Size(1018, 25);
			this.tsButtons.TabIndex = 3;
			this.tsButtons.Text = "toolStrip1";
			// 
			// tsComputer
			// 
			this.tsComputer.AutoSize = false;
			this.tsComputer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tsComputer.Items.AddRange(new object[] {
            "Spectrum",
            "ZX81",
            "ZX80 4K",
            "ZX80 8K"});
			this.tsComputer.Name = "tsComputer";
			this.tsComputer.Size = new System.Drawing.Size(76, 23);
			this.tsComputer.SelectedIndexChanged += new System.EventHandler(this.tsComputer_SelectedIndexChanged);
			this.tsComputer.Enter += new System.EventHandler(this.tsComputer_Enter);
			this.tsComputer.Leave += new System.EventHandler(this.tsComputer_Leave);
			// 
			// tsCartridge
			// 
			this.tsCartridge.AutoSize = false;
			this.tsCartridge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tsCartridge.Items.AddRange(new object[] {
            "ZXC1",
            "ZXC2",
            "ZXC3",
            "ZXC4"});
			this.tsCartridge.Name = "tsCartridge";
			this.tsCartridge.Size = new System.Drawing.Size(52, 23);
			this.tsCartridge.SelectedIndexChanged += new System.EventHandler(this.tsCartridge_SelectedIndexChanged);
			this.tsCartridge.Enter += new System.EventHandler(this.tsCartridge_Enter);
			this.tsCartridge.Leave += new System.EventHandler(this.tsCartridge_Leave);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// newToolStripButton
			// 
			this.newToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripButton.Image")));
			this.newToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newToolStripButton.Name = "newToolStripButton";
			this.newToolStripButton.Size = new System.Drawing.Size(51, 22);
			this.newToolStripButton.Text = "New";
			this.newToolStripButton.ToolTipText = "New compilation";
			this.newToolStripButton.Click += new System.EventHandler(this.newToolStripButton_Click);
			// 
			// openToolStripButton
			// 
			this.openToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripButton.Image")));
			this.openToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.openToolStripButton.Name = "openToolStripButton";
			this.openToolStripButton.Size = new System.Drawing.Size(56, 22);
			this.openToolStripButton.Text = "Open";
			this.openToolStripButton.ToolTipText = "Open existing compilation";
			this.openToolStripButton.Click += new System.EventHandler(this.openToolStripButton_Click);
			// 
			// saveToolStripButton
			// 
			this.saveToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripButton.Image")));
			this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveToolStripButton.Name = "saveToolStripButton";
			this.saveToolStripButton.Size = new System.Drawing.Size(51, 22);
			this.saveToolStripButton.Text = "Save";
			this.saveToolStripButton.ToolTipText = "Save compilation";
			this.saveToolStripButton.Click += new System.EventHandler(this.saveToolStripButton_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbAdd
			// 
			this.tsbAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmAnyFile,
            this.tsmSnapshot,
            this.tsmROM,
            this.tsmZX80Program,
            this.tsmZX81Program});
			this.tsbAdd.Image = global::CartridgeCreator.Properties.Resources.Add;
			this.tsbAdd.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbAdd.Name = "tsbAdd";
			this.tsbAdd.Size = new System.Drawing.Size(61, 22);
			this.tsbAdd.Text = "Add";
			this.tsbAdd.ToolTipText = "Add new program";
			this.tsbAdd.ButtonClick += new System.EventHandler(this.tsbAdd_ButtonClick);
			// 
			// tsmAnyFile
			// 
			this.tsmAnyFile.Image = global::CartridgeCreator.Properties.Resources.Add;
			this.tsmAnyFile.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmAnyFile.Name = "tsmAnyFile";
			this.tsmAnyFile.Size = new System.Drawing.Size(202, 22);
			this.tsmAnyFile.Text = "Add File (Any Type)";
			this.tsmAnyFile.Click += new System.EventHandler(this.tsmAnyFile_Click);
			// 
			// tsmSnapshot
			// 
			this.tsmSnapshot.Image = global::CartridgeCreator.Properties.Resources.Snapshot;
			this.tsmSnapshot.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmSnapshot.Name = "tsmSnapshot";
			this.tsmSnapshot.Size = new System.Drawing.Size(202, 22);
			this.tsmSnapshot.Text = "Add Spectrum Snapshot";
			this.tsmSnapshot.Click += new System.EventHandler(this.tsmSnapshot_Click);
			// 
			// tsmROM
			// 
			this.tsmROM.Image = global::CartridgeCreator.Properties.Resources.ROMImage;
			this.tsmROM.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmROM.Name = "tsmROM";
			this.tsmROM.Size = new System.Drawing.Size(202, 22);
			this.tsmROM.Text = "Add ROM Image";
			this.tsmROM.Click += new System.EventHandler(this.tsmROM_Click);
			// 
			// tsmZX80Program
			// 
			this.tsmZX80Program.Image = global::CartridgeCreator.Properties.Resources.ZX80Program;
			this.tsmZX80Program.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmZX80Program.Name = "tsmZX80Program";
			this.tsmZX80Program.Size = new System.Drawing.Size(202, 22);
			this.tsmZX80Program.Text = "Add ZX80 Program";
			this.tsmZX80Program.Click += new System.EventHandler(this.tsmZX80Program_Click);
			// 
			// tsmZX81Program
			// 
			this.tsmZX81Program.Image = global::CartridgeCreator.Properties.Resources.ZX81Program;
			this.tsmZX81Program.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmZX81Program.Name = "tsmZX81Program";
			this.tsmZX81Program.Size = new System.Drawing.Size(202, 22);
			this.tsmZX81Program.Text = "Add ZX81 Program";
			this.tsmZX81Program.Click += new System.EventHandler(this.tsmZX81Program_Click);
			// 
			// tsbRemove
			// 
			this.tsbRemove.Image = global::CartridgeCreator.Properties.Resources.Delete;
			this.tsbRemove.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbRemove.Name = "tsbRemove";
			this.tsbRemove.Size = new System.Drawing.Size(70, 22);
			this.tsbRemove.Text = "Remove";
			this.tsbRemove.ToolTipText = "Remove selected program";
			this.tsbRemove.Click += new System.EventHandler(this.tsbRemove_Click);
			// 
			// tsbMoveUp
			// 
			this.tsbMoveUp.Image = global::CartridgeCreator.Properties.Resources.MoveUp;
			this.tsbMoveUp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbMoveUp.Name = "tsbMoveUp";
			this.tsbMoveUp.Size = new System.Drawing.Size(75, 22);
			this.tsbMoveUp.Text = "Move Up";
			this.tsbMoveUp.ToolTipText = "Move selected program up";
			this.tsbMoveUp.Click += new System.EventHandler(this.tsbMoveUp_Click);
			// 
			// tsbMoveDown
			// 
			this.tsbMoveDown.Image = global::CartridgeCreator.Properties.Resources.MoveDown;
			this.tsbMoveDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbMoveDown.Name = "tsbMoveDown";
			this.tsbMoveDown.Size = new System.Drawing.Size(91, 22);
			this.tsbMoveDown.Text = "Move Down";
			this.tsbMoveDown.ToolTipText = "Move selected program down";
			this.tsbMoveDown.Click += new System.EventHandler(this.tsbMoveDown_Click);
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbSortAscending
			// 
			this.tsbSortAscending.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.titleToolStripMenuItem,
            this.programTypeToolStripMenuItem,
            this.RAMToolStripMenuItem,
            this.publisherToolStripMenuItem,
            this.referenceToolStripMenuItem,
            this.yearToolStripMenuItem});
			this.tsbSortAscending.Image = global::CartridgeCreator.Properties.Resources.SortAscending;
			this.tsbSortAscending.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbSortAscending.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSortAscending.Name = "tsbSortAscending";
			this.tsbSortAscending.Size = new System.Drawing.Size(92, 22);
			this.tsbSortAscending.Text = "Ascending";
			this.tsbSortAscending.ToolTipText = "Sort programs in ascending order";
			// 
			// titleToolStripMenuItem
			// 
			this.titleToolStripMenuItem.Name = "titleToolStripMenuItem";
			this.titleToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.titleToolStripMenuItem.Text = "&Title";
			this.titleToolStripMenuItem.Click += new System.EventHandler(this.titleToolStripMenuItem_Click);
			// 
			// programTypeToolStripMenuItem
			// 
			this.programTypeToolStripMenuItem.Name = "programTypeToolStripMenuItem";
			this.programTypeToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.programTypeToolStripMenuItem.Text = "&Program Type";
			this.programTypeToolStripMenuItem.Click += new System.EventHandler(this.programTypeToolStripMenuItem_Click);
			// 
			// RAMToolStripMenuItem
			// 
			this.RAMToolStripMenuItem.Name = "RAMToolStripMenuItem";
			this.RAMToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.RAMToolStripMenuItem.Text = "R&AM Size";
			this.RAMToolStripMenuItem.Click += new System.EventHandler(this.RAMToolStripMenuItem_Click);
			// 
			// publisherToolStripMenuItem
			// 
			this.publisherToolStripMenuItem.Name = "publisherToolStripMenuItem";
			this.publisherToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.publisherToolStripMenuItem.Text = "Pu&blisher";
			this.publisherToolStripMenuItem.Click += new System.EventHandler(this.publisherToolStripMenuItem_Click);
			// 
			// referenceToolStripMenuItem
			// 
			this.referenceToolStripMenuItem.Name = "referenceToolStripMenuItem";
			this.referenceToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.referenceToolStripMenuItem.Text = "&Reference";
			this.referenceToolStripMenuItem.Click += new System.EventHandler(this.referenceToolStripMenuItem_Click);
			// 
			// yearToolStripMenuItem
			// 
			this.yearToolStripMenuItem.Name = "yearToolStripMenuItem";
			this.yearToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
			this.yearToolStripMenuItem.Text = "&Year";
			this.yearToolStripMenuItem.Click += new System.EventHandler(this.yearToolStripMenuItem_Click);
			// 
			// tsbSortDescending
			// 
			this.tsbSortDescending.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.titleToolStripMenuItem1,
            this.programTypeToolStripMenuItem1,
            this.RAMToolStripMenuItem1,
            this.publisherToolStripMenuItem1,
            this.referenceToolStripMenuItem1,
            this.yearToolStripMenuItem1});
			this.tsbSortDescending.Image = global::CartridgeCreator.Properties.Resources.SortDescending;
			this.tsbSortDescending.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbSortDescending.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSortDescending.Name = "tsbSortDescending";
			this.tsbSortDescending.Size = new System.Drawing.Size(98, 22);
			this.tsbSortDescending.Text = "Descending";
			this.tsbSortDescending.ToolTipText = "Sort programs in descending order";
			// 
			// titleToolStripMenuItem1
			// 
			this.titleToolStripMenuItem1.Name = "titleToolStripMenuItem1";
			this.titleToolStripMenuItem1.Size = new System.Drawing.Size(147, 22);
			this.titleToolStripMenuItem1.Text = "&Title";
			this.titleToolStripMenuItem1.Click += new System.EventHandler(this.titleToolStripMenuItem1_Click);
			// 
			// programTypeToolStripMenuItem1
			// 
			this.programTypeToolStripMenuItem1.Name = "programTypeToolStripMenuItem1";
			this.programTypeToolStripMenuItem1.Size = new System.Drawing.Size(147, 22);
			this.programTypeToolStripMenuItem1.Text = "&Program Type";
			this.programTypeToolStripMenuItem1.Click += new System.EventHandler(this.programTypeToolStripMenuItem1_Click);
			// 
			// RAMToolStripMenuItem1
			// 
			this.RAMToolStripMenuItem1.Name = "RAMToolStripMenuItem1";
			this.RAMToolStripMenuItem1.Size = new System.Drawing.Size(147, 22);
			this.RAMToolStripMenuItem1.Text = "R&AM Size";
			this.RAMToolStripMenuItem1.Click += new System.EventHandler(this.RAMToolStripMenuItem1_Click);
			// 
			// publisherToolStripMenuItem1
			// 
			this.publisherToolStripMenuItem1.Name = "publisherToolStripMenuItem1";
			this.publisherToolStripMenuItem1.Size = new System.Drawing.Size(147, 22);
			this.publisherToolStripMenuItem1.Text = "Pu&blisher";
			this.publisherToolStripMenuItem1.Click += new System.EventHandler(this.publisherToolStripMenuItem1_Click);
			// 
			// referenceToolStripMenuItem1
			// 
			this.referenceToolStripMenuItem1.Name = "referenceToolStripMenuItem1";
			this.referenceToolStripMenuItem1.Size = new System.Drawing.Size(147, 22);
			this.referenceToolStripMenuItem1.Text = "&Reference";
			this.referenceToolStripMenuItem1.Click += new System.EventHandler(this.referenceToolStripMenuItem1_Click);
			// 
			// yearToolStripMenuItem1
			// 
			this.yearToolStripMenuItem1.Name = "yearToolStripMenuItem1";
			this.yearToolStripMenuItem1.Size = new System.Drawing.Size(147, 22);
			this.yearToolStripMenuItem1.Text = "&Year";
			this.yearToolStripMenuItem1.Click += new System.EventHandler(this.yearToolStripMenuItem1_Click);
			// 
			// toolStripSeparator10
			// 
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbCreate
			// 
			this.tsbCreate.Image = global::CartridgeCreator.Properties.Resources.Build;
			this.tsbCreate.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbCreate.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbCreate.Name = "tsbCreate";
			this.tsbCreate.Size = new System.Drawing.Size(61, 22);
			this.tsbCreate.Text = "Create";
			this.tsbCreate.ToolTipText = "Create PROM image file";
			this.tsbCreate.Click += new System.EventHandler(this.tsbCreate_Click);
			// 
			// tsbSend
			// 
			this.tsbSend.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.tsbSend.Image = global::CartridgeCreator.Properties.Resources.Transmit;
			this.tsbSend.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsbSend.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSend.Name = "tsbSend";
			this.tsbSend.Size = new System.Drawing.Size(53, 22);
			this.tsbSend.Text = "Send";
			this.tsbSend.ToolTipText = "Send PROM image file via RS232";
			this.tsbSend.Click += new System.EventHandler(this.tsbSend_Click);
			// 
			// tsbComPort
			// 
			this.tsbComPort.AutoSize = false;
			this.tsbComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tsbComPort.Name = "tsbComPort";
			this.tsbComPort.Size = new System.Drawing.Size(60, 23);
			this.tsbComPort.Sorted = true;
			this.tsbComPort.DropDownClosed += new System.EventHandler(this.tsbComPort_DropDownClosed);
			this.tsbComPort.Enter += new System.EventHandler(this.tsbComPort_Enter);
			this.tsbComPort.Leave += new System.EventHandler(this.tsbComPort_Leave);
			this.tsbComPort.Click += new System.EventHandler(this.tsbComPort_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
			this.toolStripSeparator4.Visible = false;
			// 
			// helpToolStripButton
			// 
			this.helpToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("helpToolStripButton.Image")));
			this.helpToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.helpToolStripButton.Name = "helpToolStripButton";
			this.helpToolStripButton.Size = new System.Drawing.Size(52, 20);
			this.helpToolStripButton.Text = "He&lp";
			this.helpToolStripButton.ToolTipText = "Display usage instruction";
			this.helpToolStripButton.Visible = false;
			this.helpToolStripButton.Click += new System.EventHandler(this.helpToolStripButton_Click);
			// 
			// toolStripWebsiteLink
			// 
			this.toolStripWebsiteLink.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripWebsiteLink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripWebsiteLink.Font = new System.Drawing.Font("Trebuchet MS", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toolStripWebsiteLink.IsLink = true;
			this.toolStripWebsiteLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.toolStripWebsiteLink.LinkColor = System.Drawing.Color.Navy;
			this.toolStripWebsiteLink.Margin = new System.Windows.Forms.Padding(0, 1, 8, 2);
			this.toolStripWebsiteLink.Name = "toolStripWebsiteLink";
			this.toolStripWebsiteLink.Size = new System.Drawing.Size(141, 18);
			this.toolStripWebsiteLink.Text = "www.brightforge.example";
			this.toolStripWebsiteLink.Visible = false;
			this.toolStripWebsiteLink.Click += new System.EventHandler(this.toolStripWebsiteLink_Click);
			// 
			// displayPanel
			// 
			this.displayPanel.Location = new System.Drawing.Point(4, 52);
			this.displayPanel.Name = "displayPanel";
			this.displayPanel.Size = new System.Drawing.Size(1010, 506);
			this.displayPanel.TabIndex = 4;
			// 
			// frmCartridgeCreator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1018, 561);
			this.Controls.Add(this.displayPanel);
			this.Controls.Add(this.tsButtons);
			this.Controls.Add(this.menuStrip);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip;
			this.MaximizeBox = false;
			this.Name = "frmCartridgeCreator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ZX ROM Cartridge Creator";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCartridgeCreator_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmCartridgeCreator_FormClosed);
			this.Load += new System.EventHandler(this.Form_Load);
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.contextMenuStrip.ResumeLayout(false);
			this.tsButtons.ResumeLayout(false);
			this.tsButtons.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
