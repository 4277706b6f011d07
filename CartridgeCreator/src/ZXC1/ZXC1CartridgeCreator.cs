/*
 * Provides the editor for a cartridge board that holds one program: a Spectrum snapshot (.sna,
 * .z80, .szx), a ZX80 program or a ZX81 program, turned into a PROM image of one to four 16K
 * banks. Loading a program goes through LoadProgramFile, LoadFile and a per-format loader, which
 * fill the RAM, auto-run and emulator combos; UpdateConfigOptions then asks the matching image
 * generator how many banks are needed and enables only the size radio buttons that fit.
 * CreateImage asks the same generator for the bank contents, and OutputBanks lays them out in the
 * order the chosen size needs. Compilations are saved to and read from a fixed XML layout, and
 * ExportCompilation zips a saved compilation with its program file. The loaded program sits in
 * m_prog, while the host form holds the changed flag, the recent-file lists and the last-used
 * folders. m_ignoreOptionClicks and m_ignoreDirtyFlag stop the control handlers from reacting
 * while the code itself fills the controls.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using CartridgeCreator.Common;
using CartridgeCreator.Resources;

namespace CartridgeCreator.ZXC1
{
    /// <remarks>
    /// Only one program is supported by this PCB.
    /// </remarks>
    public class ZXC1CartridgeCreator : UserControl, TargetPCB
    {
        /// <summary>
        /// Results of the loading and configuration steps. LoadConfigFile shows no error box for
        /// STATUS_ABORT, because the user cancelled or has already been told, and it returns
        /// quietly on STATUS_OTHER_PCB because the host form has taken over the load.
        /// </summary>
        public enum Status
        {
            STATUS_OK,
            STATUS_NOT_LOADED,
            STATUS_FILE_NOT_FOUND,
            STATUS_COULD_NOT_SAVE,
            STATUS_UNSUPPORTED_FILE,
            STATUS_LOAD_ERROR,
            STATUS_UPDATE_ERROR,
            STATUS_OTHER_PCB,
            STATUS_EMULATOR_NOT_FOUND,
            STATUS_ABORT,
        }

        /// <summary>
        /// Column indexes in the order InitControls adds the columns: file path, type description,
        /// size.
        /// </summary>
        public const int COLUMN_FILE                        = 0;
        public const int COLUMN_TYPE                        = 1;
        public const int COLUMN_SIZE                        = 2;
        /// <summary>
        /// Passed as a column width; a WinForms ListView treats -2 as "size to fit" and lets the
        /// last column fill the remaining width.
        /// </summary>
        private const int VARIABLE_WIDTH                   = -2;
        /// <summary>
        /// Indexes into the seven-element configOptions array that the *_UpdateConfigOptions
        /// methods fill and UpdateConfigOptions reads. The values run 0 to 6, matching the array
        /// length of 7 and the "index &lt;= 6" clearing loops.
        /// </summary>
        private const int CONFIG_16K                       = 0;
        private const int CONFIG_16K_PAGEOUT               = 1;
        private const int CONFIG_32K                       = 2;
        private const int CONFIG_32K_PAGEOUT               = 3;
        private const int CONFIG_48K                       = 4;
        private const int CONFIG_48K_PAGEOUT               = 5;
        private const int CONFIG_64K                       = 6;
        /// <summary>
        /// Zero here, so AppendInteger in OutputWaitingBank writes 0 + 62 = 62 as the bytes 0x3E,
        /// 0x00; 0x3E is also the bank offset where the graphic bytes start.
        /// </summary>
        private const UInt32 MENU_TABLE_ENTRY_LENGTH       = 0;

        private IContainer components;
        private GroupBox grpCartridgeDetails;
        private Label lblPromSize;
        private TextBox tbxPromSize;
        private Label lblSize;
        private Label lblListFile;
        private ListView lstFiles;
        private Label lblListType;
        private RadioButton rbn32K;
        private RadioButton rbn16K;
        private RadioButton rbn48KPageOut;
        private RadioButton rbn32KPageOut;
        private RadioButton rbn16KPageOut;
        private RadioButton rbn64K;
        private RadioButton rbn48K;
        private GroupBox grpProgramDetails;
        private Label lblUseSpareArea;
        private Label lblEmbedSpectrumROM;
        private CheckBox cbxUseSpareArea;
        private CheckBox cbxEmbedSpectrumROM;
        private ComboBox cbxEmulator;
        private Label lblEmulator;
        private ComboBox cbxAutorun;
        private Label lblAutorun;
        private ComboBox cbxRAMSize;
        private Label lblRAM;

        private TextBox textBox1;
        private OpenFileDialog browseFileDialog;


        /// <summary>
        /// Host form, set by Initialise. Every other method reaches the changed flag
        /// m_configChanged, the folder history in m_FileAndDirectoriesSpectrum and EnableOption
        /// through it, so Initialise must run before anything else.
        /// </summary>
        private frmCartridgeCreator m_mainForm;
        /// <summary>
        /// While true, every radio, checkbox and combo handler returns at once. ClearConfiguration
        /// and LoadFile set it around their own control changes; the autorun, RAM and emulator
        /// handlers would otherwise dereference m_prog even when it is null.
        /// </summary>
        private bool m_ignoreOptionClicks;
        /// <summary>
        /// Set by Initialise to the per-user data folder from GetUserDataPath.
        /// </summary>
        private string m_currentFilePath;
        /// <summary>
        /// While true, ConfigurationChanged leaves the compilation unmarked. It is set while a
        /// compilation is being read back, so restoring saved values does not look like an edit.
        /// </summary>
        private bool m_ignoreDirtyFlag;
        /// <summary>
        /// The one loaded program, or null when none is loaded. Its Type picks the loader-specific
        /// combos, the image generator and the bank-count routine, and its being null drives the
        /// Add/Remove/Create options and GetFileCount.
        /// </summary>
        private FileProgram m_prog;
        /// <summary>
        /// Emulator combo text captured by LoadProgramFile before a loader rebuilds the combo, so
        /// the loader can reselect the same entry by exact text with FindStringExact.
        /// </summary>
        private string m_currentEmulator;
        /// <summary>
        /// Numbered from 1 because OpenFileDialog.FilterIndex is 1-based; the order must match the
        /// four description/pattern pairs in AddFile's Filter string (All, Snapshots, ZX80, ZX81).
        /// </summary>
        private enum FileFilter
        {
            Any = 1,
            Snapshot,
            ZX80,
            ZX81,
        };

        /// <summary>
        /// ROM file names looked up in the application start-up folder. Only those that load are
        /// kept, and the order sets the combo order and so the default choice at index 0.
        /// </summary>
        private string[] ZX80Emulators = {
            "S128_ZX80_ROM.BIN",
            "S128_ZX80+_ROM.BIN"
        };

        private string[] ZX81Emulators = {
            "S128_ZX81_ED2_ROM.BIN",
            "S128_ZX81_ED1_ROM.BIN",
            "S128_ZX81+_ROM.BIN",
            "S128_ZX81_ED2_QS_ROM.BIN",
            "S128_ZX80_8K_ROM.BIN",
            "S128_TS1500_ROM.BIN",
        };

        private string[] SpectrumEmulators = {
            "SPECTRUM_ROM.BIN",
        };

        /// <summary>
        /// ROM images that loaded at start-up, one list per machine. The emulator combo shows each
        /// image's Description, and the Find*Emulator methods match the combo text against that
        /// Description.
        /// </summary>
        private List<FileROMImage> m_ZX80Emulators = new List<FileROMImage>();
        private List<FileROMImage> m_ZX81Emulators = new List<FileROMImage>();
        private List<FileROMImage> m_SpectrumEmulators = new List<FileROMImage>();

        /// Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container only on an explicit dispose and not
            // during finalisation, then lets the base control clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the event handlers the rest of the class relies on. All
        /// seven size radio buttons share grpCartridgeDetails, so WinForms keeps at most one of
        /// them checked, and checking one raises CheckedChanged on both the old and new button;
        /// rbn16K starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZXC1CartridgeCreator));
            this.grpCartridgeDetails = new System.Windows.Forms.GroupBox();
            this.lblUseSpareArea = new System.Windows.Forms.Label();
            this.lblEmbedSpectrumROM = new System.Windows.Forms.Label();
            this.cbxUseSpareArea = new System.Windows.Forms.CheckBox();
            this.cbxEmbedSpectrumROM = new System.Windows.Forms.CheckBox();
            this.cbxEmulator = new System.Windows.Forms.ComboBox();
            this.lblEmulator = new System.Windows.Forms.Label();
            this.cbxAutorun = new System.Windows.Forms.ComboBox();
            this.lblAutorun = new System.Windows.Forms.Label();
            this.cbxRAMSize = new System.Windows.Forms.ComboBox();
            this.lblRAM = new System.Windows.Forms.Label();
            this.rbn48KPageOut = new System.Windows.Forms.RadioButton();
            this.rbn32KPageOut = new System.Windows.Forms.RadioButton();
            this.rbn16KPageOut = new System.Windows.Forms.RadioButton();
            this.rbn64K = new System.Windows.Forms.RadioButton();
            this.rbn48K = new System.Windows.Forms.RadioButton();
            this.rbn32K = new System.Windows.Forms.RadioButton();
            this.rbn16K = new System.Windows.Forms.RadioButton();
            this.lblPromSize = new System.Windows.Forms.Label();
            this.tbxPromSize = new System.Windows.Forms.TextBox();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblListFile = new System.Windows.Forms.Label();
            this.lstFiles = new System.Windows.Forms.ListView();
            this.lblListType = new System.Windows.Forms.Label();
            this.grpProgramDetails = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.browseFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.grpCartridgeDetails.SuspendLayout();
            this.grpProgramDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpCartridgeDetails
            // 
            this.grpCartridgeDetails.Controls.Add(this.lblUseSpareArea);
            this.grpCartridgeDetails.Controls.Add(this.lblEmbedSpectrumROM);
            this.grpCartridgeDetails.Controls.Add(this.cbxUseSpareArea);
            this.grpCartridgeDetails.Controls.Add(this.cbxEmbedSpectrumROM);
            this.grpCartridgeDetails.Controls.Add(this.cbxEmulator);
            this.grpCartridgeDetails.Controls.Add(this.lblEmulator);
            this.grpCartridgeDetails.Controls.Add(this.cbxAutorun);
            this.grpCartridgeDetails.Controls.Add(this.lblAutorun);
            this.grpCartridgeDetails.Controls.Add(this.cbxRAMSize);
            this.grpCartridgeDetails.Controls.Add(this.lblRAM);
            this.grpCartridgeDetails.Controls.Add(this.rbn48KPageOut);
            this.grpCartridgeDetails.Controls.Add(this.rbn32KPageOut);
            this.grpCartridgeDetails.Controls.Add(this.rbn16KPageOut);
            this.grpCartridgeDetails.Controls.Add(this.rbn64K);
            this.grpCartridgeDetails.Controls.Add(this.rbn48K);
            this.grpCartridgeDetails.Controls.Add(this.rbn32K);
            this.grpCartridgeDetails.Controls.Add(this.rbn16K);
            this.grpCartridgeDetails.Controls.Add(this.lblPromSize);
            this.grpCartridgeDetails.Controls.Add(this.tbxPromSize);
            this.grpCartridgeDetails.Location = new System.Drawing.Point(7, 4);
            this.grpCartridgeDetails.Name = "grpCartridgeDetails";
            this.grpCartridgeDetails.Size = new System.Drawing.Size(995, 96);
            this.grpCartridgeDetails.TabIndex = 43;
            this.grpCartridgeDetails.TabStop = false;
            this.grpCartridgeDetails.Text = "Cartridge Configuration";
            // 
            // lblUseSpareArea
            // 
            this.lblUseSpareArea.AutoSize = true;
            this.lblUseSpareArea.Location = new System.Drawing.Point(261, 63);
            this.lblUseSpareArea.Name = "lblUseSpareArea";
            this.lblUseSpareArea.Size = new System.Drawing.Size(149, 13);
            this.lblUseSpareArea.TabIndex = 68;
            this.lblUseSpareArea.Text = "Use spare area in ROM image";
            this.lblUseSpareArea.Click += new System.EventHandler(this.lblUseSpareArea_Click);
            // 
            // lblEmbedSpectrumROM
            // 
            this.lblEmbedSpectrumROM.AutoSize = true;
            this.lblEmbedSpectrumROM.Location = new System.Drawing.Point(33, 63);
            this.lblEmbedSpectrumROM.Name = "lblEmbedSpectrumROM";
            this.lblEmbedSpectrumROM.Size = new System.Drawing.Size(159, 13);
            this.lblEmbedSpectrumROM.TabIndex = 67;
            this.lblEmbedSpectrumROM.Text = "Embed image of Spectrum ROM";
            this.lblEmbedSpectrumROM.Click += new System.EventHandler(this.lblEmbedSpectrumROM_Click);
            // 
            // cbxUseSpareArea
            // 
            this.cbxUseSpareArea.AutoSize = true;
            this.cbxUseSpareArea.Location = new System.Drawing.Point(240, 63);
            this.cbxUseSpareArea.Name = "cbxUseSpareArea";
            this.cbxUseSpareArea.Size = new System.Drawing.Size(15, 14);
            this.cbxUseSpareArea.TabIndex = 66;
            this.cbxUseSpareArea.UseVisualStyleBackColor = true;
            this.cbxUseSpareArea.CheckedChanged += new System.EventHandler(this.cbxUseSpareArea_CheckedChanged);
            // 
            // cbxEmbedSpectrumROM
            // 
            this.cbxEmbedSpectrumROM.AutoSize = true;
            this.cbxEmbedSpectrumROM.Location = new System.Drawing.Point(12, 63);
            this.cbxEmbedSpectrumROM.Name = "cbxEmbedSpectrumROM";
            this.cbxEmbedSpectrumROM.Size = new System.Drawing.Size(15, 14);
            this.cbxEmbedSpectrumROM.TabIndex = 65;
            this.cbxEmbedSpectrumROM.UseVisualStyleBackColor = true;
            this.cbxEmbedSpectrumROM.CheckedChanged += new System.EventHandler(this.cbxEmbedSpectrumROM_CheckedChanged);
            // 
            // cbxEmulator
            // 
            this.cbxEmulator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxEmulator.FormattingEnabled = true;
            this.cbxEmulator.Location = new System.Drawing.Point(829, 60);
            this.cbxEmulator.Name = "cbxEmulator";
            this.cbxEmulator.Size = new System.Drawing.Size(156, 21);
            this.cbxEmulator.TabIndex = 62;
            this.cbxEmulator.SelectedIndexChanged += new System.EventHandler(this.cbxEmulator_SelectedIndexChanged);
            this.cbxEmulator.Leave += new System.EventHandler(this.cbxEmulator_Leave);
            this.cbxEmulator.Enter += new System.EventHandler(this.cbxEmulator_Enter);
            // 
            // lblEmulator
            // 
            this.lblEmulator.AutoSize = true;
            this.lblEmulator.Location = new System.Drawing.Point(770, 63);
            this.lblEmulator.Name = "lblEmulator";
            this.lblEmulator.Size = new System.Drawing.Size(48, 13);
            this.lblEmulator.TabIndex = 64;
            this.lblEmulator.Text = "Emulator";
            // 
            // cbxAutorun
            // 
            this.cbxAutorun.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxAutorun.FormattingEnabled = true;
            this.cbxAutorun.Location = new System.Drawing.Point(664, 60);
            this.cbxAutorun.Name = "cbxAutorun";
            this.cbxAutorun.Size = new System.Drawing.Size(80, 21);
            this.cbxAutorun.TabIndex = 61;
            this.cbxAutorun.SelectedIndexChanged += new System.EventHandler(this.cbxAutorun_SelectedIndexChanged);
            this.cbxAutorun.Leave += new System.EventHandler(this.cbxAutorun_Leave);
            this.cbxAutorun.Enter += new System.EventHandler(this.cbxAutorun_Enter);
            // 
            // lblAutorun
            // 
            this.lblAutorun.AutoSize = true;
            this.lblAutorun.Location = new System.Drawing.Point(579, 63);
            this.lblAutorun.Name = "lblAutorun";
            this.lblAutorun.Size = new System.Drawing.Size(75, 13);
            this.lblAutorun.TabIndex = 63;
            this.lblAutorun.Text = "Auto-Run Line";
            // 
            // cbxRAMSize
            // 
            this.cbxRAMSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxRAMSize.FormattingEnabled = true;
            this.cbxRAMSize.Location = new System.Drawing.Point(487, 60);
            this.cbxRAMSize.Name = "cbxRAMSize";
            this.cbxRAMSize.Size = new System.Drawing.Size(57, 21);
            this.cbxRAMSize.TabIndex = 59;
            this.cbxRAMSize.SelectedIndexChanged += new System.EventHandler(this.cbxRAMSize_SelectedIndexChanged);
            this.cbxRAMSize.Leave += new System.EventHandler(this.cbxRAMSize_Leave);
            this.cbxRAMSize.Enter += new System.EventHandler(this.cbxRAMSize_Enter);
            // 
            // lblRAM
            // 
            this.lblRAM.AutoSize = true;
            this.lblRAM.Location = new System.Drawing.Point(446, 63);
            this.lblRAM.Name = "lblRAM";
            this.lblRAM.Size = new System.Drawing.Size(31, 13);
            this.lblRAM.TabIndex = 60;
            this.lblRAM.Text = "RAM";
            // 
            // rbn48KPageOut
            // 
            this.rbn48KPageOut.AutoSize = true;
            this.rbn48KPageOut.Location = new System.Drawing.Point(582, 28);
            this.rbn48KPageOut.Name = "rbn48KPageOut";
            this.rbn48KPageOut.Size = new System.Drawing.Size(101, 17);
            this.rbn48KPageOut.TabIndex = 58;
            this.rbn48KPageOut.TabStop = true;
            this.rbn48KPageOut.Text = "48K + Page Out";
            this.rbn48KPageOut.UseVisualStyleBackColor = true;
            this.rbn48KPageOut.CheckedChanged += new System.EventHandler(this.rbn48KPageOut_CheckedChanged);
            // 
            // rbn32KPageOut
            // 
            this.rbn32KPageOut.AutoSize = true;
            this.rbn32KPageOut.Location = new System.Drawing.Point(449, 28);
            this.rbn32KPageOut.Name = "rbn32KPageOut";
            this.rbn32KPageOut.Size = new System.Drawing.Size(101, 17);
            this.rbn32KPageOut.TabIndex = 57;
            this.rbn32KPageOut.TabStop = true;
            this.rbn32KPageOut.Text = "32K + Page Out";
            this.rbn32KPageOut.UseVisualStyleBackColor = true;
            this.rbn32KPageOut.CheckedChanged += new System.EventHandler(this.rbn32KPageOut_CheckedChanged);
            // 
            // rbn16KPageOut
            // 
            this.rbn16KPageOut.AutoSize = true;
            this.rbn16KPageOut.Location = new System.Drawing.Point(316, 28);
            this.rbn16KPageOut.Name = "rbn16KPageOut";
            this.rbn16KPageOut.Size = new System.Drawing.Size(101, 17);
            this.rbn16KPageOut.TabIndex = 56;
            this.rbn16KPageOut.TabStop = true;
            this.rbn16KPageOut.Text = "16K + Page Out";
            this.rbn16KPageOut.UseVisualStyleBackColor = true;
            this.rbn16KPageOut.CheckedChanged += new System.EventHandler(this.rbn16KPageOut_CheckedChanged);
            // 
            // rbn64K
            // 
            this.rbn64K.AutoSize = true;
            this.rbn64K.Location = new System.Drawing.Point(240, 28);
            this.rbn64K.Name = "rbn64K";
            this.rbn64K.Size = new System.Drawing.Size(44, 17);
            this.rbn64K.TabIndex = 55;
            this.rbn64K.TabStop = true;
            this.rbn64K.Text = "64K";
            this.rbn64K.UseVisualStyleBackColor = true;
            this.rbn64K.CheckedChanged += new System.EventHandler(this.rbn64K_CheckedChanged);
            // 
            // rbn48K
            // 
            this.rbn48K.AutoSize = true;
            this.rbn48K.Location = new System.Drawing.Point(164, 28);
            this.rbn48K.Name = "rbn48K";
            this.rbn48K.Size = new System.Drawing.Size(44, 17);
            this.rbn48K.TabIndex = 54;
            this.rbn48K.TabStop = true;
            this.rbn48K.Text = "48K";
            this.rbn48K.UseVisualStyleBackColor = true;
            this.rbn48K.CheckedChanged += new System.EventHandler(this.rbn48K_CheckedChanged);
            // 
            // rbn32K
            // 
            this.rbn32K.AutoSize = true;
            this.rbn32K.Location = new System.Drawing.Point(88, 28);
            this.rbn32K.Name = "rbn32K";
            this.rbn32K.Size = new System.Drawing.Size(44, 17);
            this.rbn32K.TabIndex = 53;
            this.rbn32K.TabStop = true;
            this.rbn32K.Text = "32K";
            this.rbn32K.UseVisualStyleBackColor = true;
            this.rbn32K.CheckedChanged += new System.EventHandler(this.rbn32K_CheckedChanged);
            // 
            // rbn16K
            // 
            this.rbn16K.AutoSize = true;
            this.rbn16K.Checked = true;
            this.rbn16K.Location = new System.Drawing.Point(12, 28);
            this.rbn16K.Name = "rbn16K";
            this.rbn16K.Size = new System.Drawing.Size(44, 17);
            this.rbn16K.TabIndex = 52;
            this.rbn16K.TabStop = true;
            this.rbn16K.Text = "16K";
            this.rbn16K.UseVisualStyleBackColor = true;
            this.rbn16K.CheckedChanged += new System.EventHandler(this.rbn16K_CheckedChanged);
            // 
            // lblPromSize
            // 
            this.lblPromSize.AutoSize = true;
            this.lblPromSize.Location = new System.Drawing.Point(728, 30);
            this.lblPromSize.Name = "lblPromSize";
            this.lblPromSize.Size = new System.Drawing.Size(90, 13);
            this.lblPromSize.TabIndex = 13;
            this.lblPromSize.Text = "Required Memory";
            // 
            // tbxPromSize
            // 
            this.tbxPromSize.Location = new System.Drawing.Point(829, 27);
            this.tbxPromSize.MaxLength = 40;
            this.tbxPromSize.Name = "tbxPromSize";
            this.tbxPromSize.ReadOnly = true;
            this.tbxPromSize.Size = new System.Drawing.Size(156, 20);
            this.tbxPromSize.TabIndex = 14;
            this.tbxPromSize.TabStop = false;
            this.tbxPromSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(961, 103);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(27, 13);
            this.lblSize.TabIndex = 51;
            this.lblSize.Text = "Size";
            // 
            // lblListFile
            // 
            this.lblListFile.AutoSize = true;
            this.lblListFile.Location = new System.Drawing.Point(16, 103);
            this.lblListFile.Name = "lblListFile";
            this.lblListFile.Size = new System.Drawing.Size(54, 13);
            this.lblListFile.TabIndex = 48;
            this.lblListFile.Text = "File Name";
            // 
            // lstFiles
            // 
            this.lstFiles.AllowDrop = true;
            this.lstFiles.BackColor = System.Drawing.SystemColors.Window;
            this.lstFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstFiles.FullRowSelect = true;
            this.lstFiles.GridLines = true;
            this.lstFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstFiles.HideSelection = false;
            this.lstFiles.LabelWrap = false;
            this.lstFiles.Location = new System.Drawing.Point(7, 119);
            this.lstFiles.MultiSelect = false;
            this.lstFiles.Name = "lstFiles";
            this.lstFiles.Size = new System.Drawing.Size(995, 242);
            this.lstFiles.TabIndex = 44;
            this.lstFiles.UseCompatibleStateImageBehavior = false;
            this.lstFiles.View = System.Windows.Forms.View.Details;
            this.lstFiles.DragDrop += new System.Windows.Forms.DragEventHandler(this.lstFiles_DragDrop);
            this.lstFiles.DragEnter += new System.Windows.Forms.DragEventHandler(this.lstFiles_DragEnter);
            this.lstFiles.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lstFiles_ItemDrag);
            this.lstFiles.DragOver += new System.Windows.Forms.DragEventHandler(this.lstFiles_DragOver);
            // 
            // lblListType
            // 
            this.lblListType.AutoSize = true;
            this.lblListType.Location = new System.Drawing.Point(863, 103);
            this.lblListType.Name = "lblListType";
            this.lblListType.Size = new System.Drawing.Size(73, 13);
            this.lblListType.TabIndex = 47;
            this.lblListType.Text = "Program Type";
            // 
            // grpProgramDetails
            // 
            this.grpProgramDetails.BackColor = System.Drawing.SystemColors.Control;
            this.grpProgramDetails.Controls.Add(this.textBox1);
            this.grpProgramDetails.Location = new System.Drawing.Point(6, 373);
            this.grpProgramDetails.Name = "grpProgramDetails";
            this.grpProgramDetails.Size = new System.Drawing.Size(996, 124);
            this.grpProgramDetails.TabIndex = 46;
            this.grpProgramDetails.TabStop = false;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(6, 17);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(984, 99);
            this.textBox1.TabIndex = 2;
            this.textBox1.TabStop = false;
            this.textBox1.Text = resources.GetString("textBox1.Text");
            // 
            // browseFileDialog
            // 
            this.browseFileDialog.AddExtension = false;
            this.browseFileDialog.Title = "Browse...";
            // 
            // ZXC1CartridgeCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpCartridgeDetails);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblListFile);
            this.Controls.Add(this.lstFiles);
            this.Controls.Add(this.grpProgramDetails);
            this.Controls.Add(this.lblListType);
            this.Name = "ZXC1CartridgeCreator";
            this.Size = new System.Drawing.Size(1010, 502);
            this.VisibleChanged += new System.EventHandler(this.ZXC1CartridgeCreator_VisibleChanged);
            this.grpCartridgeDetails.ResumeLayout(false);
            this.grpCartridgeDetails.PerformLayout();
            this.grpProgramDetails.ResumeLayout(false);
            this.grpProgramDetails.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ZXC1CartridgeCreator()
        {
            // Only builds the controls; Initialise must be called with the host form before the
            // control is used.
            InitializeComponent();
        }

        /// <summary>
        /// Window loaded
        /// </summary>
        private void ZXC1CartridgeCreator_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        public void Initialise(frmCartridgeCreator mainForm)
        {
            // The order matters: the host form is stored first because InitControls and
            // ClearConfiguration call into it, and the emulator lists are filled before any
            // program can be loaded. The Load*Emulators methods add to their lists and never clear
            // them.
            m_mainForm = mainForm;
            m_prog = null;
            m_ignoreOptionClicks = false;
            m_currentFilePath = GetUserDataPath();
            m_ignoreDirtyFlag = false;
            LoadZX80Emulators(Application.StartupPath);
            LoadZX81Emulators(Application.StartupPath);
            LoadSpectrumEmulators(Application.StartupPath);
            InitControls();
            ClearConfiguration();
            // Runs the host form's COM-port handler with null sender and arguments once the
            // controls are ready.
            m_mainForm.tsbComPort_Click(null, null);
        }

        /// <summary>
        /// Initialise controls
        /// </summary>
        private void InitControls()
        {
            // Rebuilds the three columns from scratch; the widths 840 and 100 plus the
            // auto-fitting Size column fill the 995-pixel list.
            lstFiles.Columns.Clear();
            lstFiles.Columns.Add("File", 840, HorizontalAlignment.Left);
            lstFiles.Columns.Add("Type", 100, HorizontalAlignment.Center);
            lstFiles.Columns.Add("Size", VARIABLE_WIDTH, HorizontalAlignment.Center);
            // Each option control gets an empty ContextMenu, so a right-click shows nothing
            // instead of the default Windows edit menu.
            cbxRAMSize.ContextMenu = new ContextMenu();
            cbxAutorun.ContextMenu = new ContextMenu();
            cbxEmbedSpectrumROM.ContextMenu = new ContextMenu();
            cbxEmulator.ContextMenu = new ContextMenu();
            cbxUseSpareArea.ContextMenu = new ContextMenu();
            // Nothing on this board offers editable text, so the host form's cut/copy/paste
            // commands are switched off.
            m_mainForm.EnableCopyPasteControls(false);
            // The tooltips go on the labels rather than the inputs; the delays are in milliseconds
            // (shown after 300, hidden after 5000, 500 between tips).
            ToolTip ttp = new ToolTip();
            ttp.AutoPopDelay = 5000;
            ttp.InitialDelay = 300;
            ttp.ReshowDelay = 500;
            ttp.ShowAlways = true;
            ttp.SetToolTip(this.lblRAM, "The amount of RAM required for a snapshot program, or the emulated RAM pack capacity for a ZX80 or ZX81 program");
            ttp.SetToolTip(this.lblAutorun, "The line number within the selected ZX80 or ZX81 program to run the program from");
            ttp.SetToolTip(this.lblEmulator, "The emulator to use to run the selected ZX80 or ZX81 program");
            ttp.SetToolTip(this.lblPromSize, "The capacity ROM required for the selected cartridge configuration");
            ttp.SetToolTip(this.lblUseSpareArea, "Place program data in unused space within the embedded Spectrum, ZX80 or ZX81 ROM image");
            ttp.SetToolTip(this.lblEmbedSpectrumROM, "Selects to use the real Spectrum ROM or embed a custom version of it");
        }

        /// <summary>
        /// Window visibility changed
        /// </summary>
        private void ZXC1CartridgeCreator_VisibleChanged(object sender, EventArgs e)
        {
            // Resets everything whenever the control is shown or hidden. The user is not asked to
            // save first, so callers that switch boards must run PromptSaveConfig beforehand.
            ClearConfiguration();
        }

        /// <summary>
        /// Returns a fixed subfolder under the user's local application-data folder and creates it,
        /// with any missing parent folders, on first use.
        /// </summary>
        private string GetUserDataPath()
        {
            string userDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            userDataPath = Path.Combine(userDataPath, "Northwind Retro\\ZX ROM Cartridge Creator");
            if (!Directory.Exists(userDataPath))
            {
                Directory.CreateDirectory(userDataPath);
            }
            return userDataPath;
        }

        /// <summary>
        /// Toolbar remove click
        /// </summary>
        public void removeAllFilesToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Toolbar move up click
        /// </summary>
        public void tsbMoveUp_Click()
        {
        }

        /// <summary>
        /// Toolbar move down click
        /// </summary>
        public void tsbMoveDown_Click()
        {
        }

        /// <summary>
        /// Menu move up click
        /// </summary>
        public void moveUpToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu move down click
        /// </summary>
        public void moveDownToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu cut click
        /// </summary>
        public void cutTextContextMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu cut click
        /// </summary>
        public void cutTextToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu copy click
        /// </summary>
        public void copyTextContextMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu copy click
        /// </summary>
        public void copyTextToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu paste click
        /// </summary>
        public void pasteTextContextMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu paste click
        /// </summary>
        public void pasteTextToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu delete click
        /// </summary>
        public void deleteTextContextMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu delete click
        /// </summary>
        public void deleteTextToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu undo click
        /// </summary>
        public void undoTextContextMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu undo click
        /// </summary>
        public void undoTextToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort title click
        /// </summary>
        public void ascTitleToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort type click
        /// </summary>
        public void ascProgramTypeToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort ASC RAM click
        /// </summary>
        public void ascRAMToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort ASC publisher click
        /// </summary>
        public void ascPublisherToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort ASC year click
        /// </summary>
        public void ascYearToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort ASC reference click
        /// </summary>
        public void ascReferenceToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort DSC title click
        /// </summary>
        public void dscTitleToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort DSC type click
        /// </summary>
        public void dscProgramTypeToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort DSC RAM click
        /// </summary>
        public void dscRAMToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort DSC publisher click
        /// </summary>
        public void dscPublisherToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort DSC year click
        /// </summary>
        public void dscYearToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Menu sort DSC reference click
        /// </summary>
        public void dscReferenceToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort title click
        /// </summary>
        public void titleToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort type click
        /// </summary>
        public void programTypeToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort RAM click
        /// </summary>
        public void RAMToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort publisher click
        /// </summary>
        public void publisherToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort reference click
        /// </summary>
        public void referenceToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort year click
        /// </summary>
        public void yearToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Context menu sort title click
        /// </summary>
        public void titleToolStripMenuItem1_Click()
        {
        }

        /// <summary>
        /// Context menu sort type click
        /// </summary>
        public void programTypeToolStripMenuItem1_Click()
        {
        }

        /// <summary>
        /// Context menu sort RAM click
        /// </summary>
        public void RAMToolStripMenuItem1_Click()
        {
        }

        /// <summary>
        /// Context menu sort publisher click
        /// </summary>
        public void publisherToolStripMenuItem1_Click()
        {
        }

        /// <summary>
        /// Context menu sort reference click
        /// </summary>
        public void referenceToolStripMenuItem1_Click()
        {
        }

        /// <summary>
        /// Context menu sort year click
        /// </summary>
        public void yearToolStripMenuItem1_Click()
        {
        }

        /// <summary>
        /// Toolbar send image click
        /// </summary>
        public void tsbSend_Click()
        {
        }

        /// <summary>
        /// Menu upload image click
        /// </summary>
        public void uploadImageToolStripMenuItem_Click()
        {
        }

        /// <summary>
        /// Tsb com port drop down closed
        /// </summary>
        public void tsbComPort_DropDownClosed()
        {
        }

        /// <summary>
        /// Toolbar create image click
        /// </summary>
        public void tsbCreate_Click()
        {
            // Moves focus to the list before building the image, as the other toolbar handlers do.
            lstFiles.Focus();
            CreateImage();
        }

        /// <summary>
        /// Menu create image click
        /// </summary>
        public void createImageToolStripMenuItem_Click()
        {
            // The menu path skips the focus change; CreateImage selects the list itself.
            CreateImage();
        }

        /// <summary>
        /// Create image click
        /// </summary>
        private void CreateImage()
        {
            // Asks for a .bin target, builds the image and writes it. Any exception thrown while
            // generating or writing is caught here and reported by one generic message, so the
            // caller never sees a failure.
            lstFiles.Select();
            string filePath;
            // Prepare the dialog for creating programs files
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.AddExtension = true;
            saveDialog.CheckPathExists = true;
            saveDialog.DereferenceLinks = true;
            // The last extension is stored with its dot and lower-cased, e.g. ".bin", as
            // Path.GetExtension returns it.
            saveDialog.DefaultExt = m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCreateType;
            saveDialog.Filter = "PROM Image (*.bin)|*.bin";
            saveDialog.FilterIndex = 1;
            saveDialog.OverwritePrompt = true;
            saveDialog.Title = "Save Cartridge File";
            saveDialog.InitialDirectory = m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCreateDirectory;
            // Cancelling leaves the stored folder and extension untouched.
            if (saveDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Get the filename from the dialog box
            filePath = saveDialog.FileName;
            // Set cursor as hourglass
            this.Cursor = Cursors.WaitCursor;
            // Lets the wait cursor paint before the slow image generation starts.
            Application.DoEvents();
            // Store the initial directory for the next time
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCreateDirectory = Path.GetDirectoryName(saveDialog.FileName);
            // Store the file type for the next time
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCreateType = Path.GetExtension(filePath).ToLower();
            // m_prog must be non-null here; UpdateOptions only enables Create when a program is
            // loaded and a size option is available.
            try
            {
                CreatePROMImage(filePath);
            }
            catch
            {
                // The cursor is restored after the catch, so it returns to normal on both success
                // and failure.
                MessageBox.Show("Failed to create file", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Restore cursor
            this.Cursor = Cursors.Default;
            // Update display
            UpdateDisplay();
        }

        /// <summary>
        /// Create PROM image
        /// </summary>
        private void CreatePROMImage(string filePath)
        {
            // Gets the 16K banks from the generator that matches the program type and hands them
            // to OutputBanks. An unknown type throws, and CreateImage turns that into the failure
            // box.
            List<byte[]> pageBanks;
            switch (m_prog.Type)
            {
                case FileProgram.FileType.TYPE_ZX81:
                    FetchZX81PageBanks(out pageBanks);
                    break;
                    
                case FileProgram.FileType.TYPE_ZX80:
                    FetchZX80PageBanks(out pageBanks);
                    break;

                // The three snapshot formats share one generator; SpectrumImage receives m_prog
                // and handles the format itself.
                case FileProgram.FileType.TYPE_SNAPSHOT_SNA:
                    FetchSpectrumPageBanks(out pageBanks);
                    break;

                case FileProgram.FileType.TYPE_SNAPSHOT_Z80:
                    FetchSpectrumPageBanks(out pageBanks);
                    break;

                case FileProgram.FileType.TYPE_SNAPSHOT_SZX:
                    FetchSpectrumPageBanks(out pageBanks);
                    break;

                default:
                    throw new Exception("Unsupported file type");
            }

            // Each bank must hold at least 16384 bytes, because OutputBank reads exactly that many
            // from each bank it writes.
            OutputBanks(filePath, pageBanks);
        }

        /// <summary>
        /// Output bank order
        /// </summary>
        private void OutputBanks(string filePath, List<byte[]> pageBanks)
        {
            // Picks the layout from the checked radio button and the number of banks. 16K writes 1
            // bank (16384 bytes), 32K writes 2 (32768), and 48K and 64K both write 4 (65536),
            // which is why UpdateDisplay names the same 64K PROM for both. Banks beyond what a
            // layout uses are not written.
            FileStream fs = File.Create(filePath);
            BinaryWriter bw = new BinaryWriter(fs);
            // The page-out variants use the same layout as their plain sizes; only the radio
            // button differs.
            if (rbn16K.Checked || rbn16KPageOut.Checked)
            {
                OutputBank(bw, pageBanks, 0);
            }
            else if (rbn32K.Checked || rbn32KPageOut.Checked)
            {
                // With one program bank, a generated waiting bank fills the first slot and the
                // program goes second. The first byte of bank 0 becomes the waiting bank's
                // signature byte.
                if (pageBanks.Count == 1)
                {
                    OutputWaitingBank(bw, pageBanks[0][0]);
                    OutputBank(bw, pageBanks, 0);
                }
                else
                {
                    OutputBank(bw, pageBanks, 0);
                    OutputBank(bw, pageBanks, 1);
                }
            }
            else if (rbn48K.Checked || rbn48KPageOut.Checked)
            {
                // For 48K the last slot always takes the highest program bank, and 0xFF banks fill
                // the gaps. One bank gives waiting, empty, empty, bank 0; two give 0, empty,
                // empty, 1; three give 0, 1, empty, 2.
                if (pageBanks.Count == 1)
                {
                    OutputWaitingBank(bw, pageBanks[0][0]);
                    OutputEmptyBank(bw);
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 0);
                }
                else if (pageBanks.Count == 2)
                {
                    OutputBank(bw, pageBanks, 0);
                    OutputEmptyBank(bw);
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 1);
                }
                else
                {
                    OutputBank(bw, pageBanks, 0);
                    OutputBank(bw, pageBanks, 1);
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 2);
                }
            }
            else
            {
                // 64K layouts: one bank gives empty, waiting, empty, 0; two give empty, 0, empty,
                // 1; three give 1, 0, empty, 2; four or more give 1, 0, 2, 3. From three banks on,
                // bank 1 comes before bank 0.
                if (pageBanks.Count == 1)
                {
                    OutputEmptyBank(bw);
                    OutputWaitingBank(bw, pageBanks[0][0]);
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 0);
                }
                else if (pageBanks.Count == 2)
                {
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 0);
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 1);
                }
                else if (pageBanks.Count == 3)
                {
                    OutputBank(bw, pageBanks, 1);
                    OutputBank(bw, pageBanks, 0);
                    OutputEmptyBank(bw);
                    OutputBank(bw, pageBanks, 2);
                }
                else
                {
                    OutputBank(bw, pageBanks, 1);
                    OutputBank(bw, pageBanks, 0);
                    OutputBank(bw, pageBanks, 2);
                    OutputBank(bw, pageBanks, 3);
                }
            }
            // Closing the BinaryWriter also closes the FileStream under it, so the second Close
            // has nothing left to do.
            bw.Close();
            fs.Close();
        }

        /// <summary>
        /// Output a bank with waiting program section filled with a page table and a spinning cursor
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="signatureByte"></param>
        private void OutputWaitingBank(BinaryWriter bw, byte signatureByte)
        {
            // Builds a 16384-byte bank from a fixed byte sequence that the address comments map to
            // e000 onward. The caller's signature byte goes in at offset 0x3A, two little-endian
            // words come from AppendInteger, 42 graphic bytes fill offsets 0x3E to 0x67, fixed
            // bytes run up to 0x71, and 0xFF pads the rest. That is 114 fixed bytes and 16270
            // bytes of padding.
            List<byte> waitingBank = new List<byte>();
            // e000 00
            AppendHexBytes(waitingBank, 0x00);
            // e001 3e 08           
            AppendHexBytes(waitingBank, 0x3e, 0x08);
            // e003 d3 fe           
            AppendHexBytes(waitingBank, 0xd3, 0xfe);
            // e005 21 00 40
            AppendHexBytes(waitingBank, 0x21, 0x00, 0x40);
            // e008 75       
            AppendHexBytes(waitingBank, 0x75);
            // e009 11 01 40 
            AppendHexBytes(waitingBank, 0x11, 0x01, 0x40);
            // e00c 01 35 82 
            AppendHexBytes(waitingBank, 0x01, 0x35, 0x82);
            // e00f ed b0
            AppendHexBytes(waitingBank, 0xed, 0xb0);
            // e011 3e 06           
            AppendHexBytes(waitingBank, 0x3e, 0x06);
            // e013 21
            AppendHexBytes(waitingBank, 0x21);
            // e014 3e 00
            AppendInteger(waitingBank, MENU_TABLE_ENTRY_LENGTH + 62);
            // e016 16 49                
            AppendHexBytes(waitingBank, 0x16, 0x49);
            // e018 01 07 00 
            AppendHexBytes(waitingBank, 0x01, 0x07, 0x00);
            // e01b 1e 8c
            AppendHexBytes(waitingBank, 0x1e, 0x8c);
            // e01d ed b0             
            AppendHexBytes(waitingBank, 0xed, 0xb0);
            // e01f 14                
            AppendHexBytes(waitingBank, 0x14);
            // e020 3d                
            AppendHexBytes(waitingBank, 0x3d);
            // e021 20 f5             
            AppendHexBytes(waitingBank, 0x20, 0xf5);
            // e023 21 8c 59 
            AppendHexBytes(waitingBank, 0x21, 0x8c, 0x59);
            // e026 0e 07    
            AppendHexBytes(waitingBank, 0x0e, 0x07);
            // e028 36 c7    
            AppendHexBytes(waitingBank, 0x36, 0xc7);
            // e02a 23       
            AppendHexBytes(waitingBank, 0x23);
            // e02b 0d       
            AppendHexBytes(waitingBank, 0x0d);
            // e02c 20 fa    
            AppendHexBytes(waitingBank, 0x20, 0xfa);
            // e02e 21 68 00 
            AppendHexBytes(waitingBank, 0x21, 0x68, 0x00);
            // e031 11 f6 7f 
            AppendHexBytes(waitingBank, 0x11, 0xf6, 0x7f);
            // e034 01 0a 00
            AppendHexBytes(waitingBank, 0x01, 0x0a, 0x00);
            // e037 ed b0
            AppendHexBytes(waitingBank, 0xed, 0xb0);
            // e039 3e
            AppendHexBytes(waitingBank, 0x3e);
            // e03a signature
            AppendHexBytes(waitingBank, signatureByte);
            // e03b c3 f6 7f     
            AppendHexBytes(waitingBank, 0xc3);
            // 32758 is 0x7FF6, which AppendInteger writes low byte first as F6 7F, matching the
            // address comment.
            AppendInteger(waitingBank, 32758);
            // e03e spinning cursor graphic
            AppendHexBytes(waitingBank, 0x40, 0x3c, 0x3c, 0x78, 0x3e, 0x42, 0x3c);
            AppendHexBytes(waitingBank, 0x40, 0x42, 0x42, 0x44, 0x08, 0x62, 0x42);
            AppendHexBytes(waitingBank, 0x40, 0x42, 0x42, 0x42, 0x08, 0x52, 0x40);
            AppendHexBytes(waitingBank, 0x40, 0x42, 0x7e, 0x42, 0x08, 0x4a, 0x4e);
            AppendHexBytes(waitingBank, 0x40, 0x42, 0x42, 0x44, 0x08, 0x46, 0x42);
            AppendHexBytes(waitingBank, 0x7e, 0x3c, 0x42, 0x78, 0x3e, 0x42, 0x3c);
            // e068 21 00 00        
            AppendHexBytes(waitingBank, 0x21, 0x00, 0x00);
            // e06b 44              
            AppendHexBytes(waitingBank, 0x44);
            // e06c be              
            AppendHexBytes(waitingBank, 0xbe);
            // e06d 20 fc           
            AppendHexBytes(waitingBank, 0x20, 0xfc);
            // e06f 10 fb           
            AppendHexBytes(waitingBank, 0x10, 0xfb);
            // e071 c7              
            AppendHexBytes(waitingBank, 0xc7);
            // Pads with 0xFF until the list holds exactly one bank, so the written bank is always
            // 16384 bytes long.
            while (waitingBank.Count < 16384) // Fill the rest of the bank
            {
                // filler
                AppendHexBytes(waitingBank, 0xff);
            }
            // Writes one byte at a time; the list is never turned into an array.
            foreach (byte value in waitingBank)
            {
                bw.Write(value);
            }
        }

        /// <summary>
        /// Append integer
        /// </summary>
        /// <param name="waitingBank"></param>
        /// <param name="word"></param>
        private void AppendInteger(List<byte> waitingBank, uint word)
        {
            // Writes the low 16 bits little-endian: 62 gives 0x3E then 0x00. The (byte) cast drops
            // bits 16 and above, so any value over 65535 wraps.
            AppendHexBytes(waitingBank, (byte)(word & 0xff));
            AppendHexBytes(waitingBank, (byte)(word >> 8));
        }

        /// <summary>
        /// Append 1 byte
        /// </summary>
        /// <param name="waitingBank"></param>
        /// <param name="b1"></param>
        private void AppendHexBytes(List<byte> waitingBank, byte b1)
        {
            // The 1, 2, 3 and 7 byte overloads all append in argument order, so each call mirrors
            // the bytes shown in its address comment.
            waitingBank.Add(b1);
        }

        /// <summary>
        /// Append 2 bytes
        /// </summary>
        /// <param name="waitingBank"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        private void AppendHexBytes(List<byte> waitingBank, byte b1, byte b2)
        {
            waitingBank.Add(b1);
            waitingBank.Add(b2);
        }

        /// <summary>
        /// Append 3 bytes
        /// </summary>
        /// <param name="waitingBank"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="b3"></param>
        private void AppendHexBytes(List<byte> waitingBank, byte b1, byte b2, byte b3)
        {
            waitingBank.Add(b1);
            waitingBank.Add(b2);
            waitingBank.Add(b3);
        }

        /// <summary>
        /// Append 7 bytes
        /// </summary>
        /// <param name="waitingBank"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="b3"></param>
        /// <param name="b4"></param>
        /// <param name="b5"></param>
        /// <param name="b6"></param>
        /// <param name="b7"></param>
        private void AppendHexBytes(List<byte> waitingBank, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7)
        {
            waitingBank.Add(b1);
            waitingBank.Add(b2);
            waitingBank.Add(b3);
            waitingBank.Add(b4);
            waitingBank.Add(b5);
            waitingBank.Add(b6);
            waitingBank.Add(b7);
        }

        /// <summary>
        /// Output an empty bank
        /// </summary>
        private void OutputEmptyBank(BinaryWriter bw)
        {
            // A filler bank of 16384 bytes of 0xFF, the same value that pads the waiting bank.
            for (uint ptr = 0; ptr < 16384; ptr++)
            {
                bw.Write((byte)0xff);
            }
        }

        /// <summary>
        /// Bank output
        /// </summary>
        private void OutputBank(BinaryWriter bw, List<byte[]> pageBanks, int bank)
        {
            // Copies exactly the first 16384 bytes of the given bank. A missing bank index or a
            // shorter array throws, which CreateImage reports as a failed create.
            for (uint ptr = 0; ptr < 16384; ptr++)
            {
                bw.Write(pageBanks[bank][ptr]);
            }
        }

        /// <summary>
        /// Strips the last character of the RAM combo text and scales it, e.g. "48K" gives "48" and
        /// then 49152 bytes. Text that is not a number followed by one character throws a
        /// FormatException.
        /// </summary>
        private void FetchSpectrumPageBanks(out List<byte[]> pageBanks)
        {
            // Get the sections
            pageBanks = new List<byte[]>();
            // Generate image
            string ramSize = cbxRAMSize.Text.Substring(0, cbxRAMSize.Text.Length - 1);
            int bytesRequired = (int)Convert.ToUInt32(ramSize) * 1024;
            // The emulator is matched by its Description; the placeholder "None" finds nothing and
            // leads to the exception below.
            FileROMImage fileROM = FindSpectrumEmulator(cbxEmulator.Text);
            if (fileROM == null)
            {
                throw new Exception("No Spectrum emulator available");
            }
            // Reloads the ROM image on every create, so the generator works from the file as it is
            // now on disk.
            fileROM.Load(false);
            SpectrumImage spectrumImage = new SpectrumImage(m_prog, fileROM);
            // The generator fills the pageBanks list it is given; only GENERATE_SUCCESS counts as
            // success, and any other status becomes an exception for CreateImage.
            CartridgeCreator.ZXC1.SpectrumImage.Status status = spectrumImage.GenerateImage(bytesRequired, cbxEmbedSpectrumROM.Checked, cbxUseSpareArea.Checked, pageBanks);
            if (status != CartridgeCreator.ZXC1.SpectrumImage.Status.GENERATE_SUCCESS)
            {
                throw new Exception("Failed to generate Spectrum image");
            }
        }

        /// <summary>
        /// Same steps as the Spectrum path, plus an auto-run value; -1 means no auto-run and is
        /// used when the combo reads "None" or is disabled (overlaid programs).
        /// </summary>
        private void FetchZX81PageBanks(out List<byte[]> pageBanks)
        {
            // Get the sections
            pageBanks = new List<byte[]>();
            // Generate image
            string ramSize = cbxRAMSize.Text.Substring(0, cbxRAMSize.Text.Length - 1);
            int bytesRequired = (int)Convert.ToUInt32(ramSize) * 1024;
            int autoRunLineNumber;
            if ((cbxAutorun.Text == "None") || !cbxAutorun.Enabled)
            {
                autoRunLineNumber = -1;
            }
            else
            {
                // For ZX81 the value passed on is the result of GetLineNumberAddress for the
                // chosen line text, cast to int, not the line number itself.
                autoRunLineNumber = (int)((FileZX81)m_prog).GetLineNumberAddress(cbxAutorun.Text);
            }
            FileROMImage fileROM = FindZX81Emulator(cbxEmulator.Text);
            if (fileROM == null)
            {
                throw new Exception("No ZX81 emulator available");
            }
            fileROM.Load(false);
            ZX81Image zx81Image = new ZX81Image((FileZX81)m_prog, fileROM);
            CartridgeCreator.ZXC1.ZX81Image.Status status = zx81Image.GenerateImage(bytesRequired, autoRunLineNumber, cbxUseSpareArea.Checked, pageBanks);
            if (status != CartridgeCreator.ZXC1.ZX81Image.Status.GENERATE_SUCCESS)
            {
                throw new Exception("Failed to generate ZX81 image");
            }
        }

        /// <summary>
        /// Mirrors the ZX81 path, but the ZX80 generator gets the line number parsed straight from
        /// the combo, e.g. "10" gives 10.
        /// </summary>
        private void FetchZX80PageBanks(out List<byte[]> pageBanks)
        {
            // Get the sections
            pageBanks = new List<byte[]>();
            // Generate image
            string ramSize = cbxRAMSize.Text.Substring(0, cbxRAMSize.Text.Length - 1);
            int bytesRequired = (int)Convert.ToUInt32(ramSize) * 1024;
            int autoRunLineNumber;
            if ((cbxAutorun.Text == "None") || !cbxAutorun.Enabled)
            {
                autoRunLineNumber = -1;
            }
            else
            {
                autoRunLineNumber = (int)Convert.ToUInt32(cbxAutorun.Text);
            }
            FileROMImage fileROM = FindZX80Emulator(cbxEmulator.Text);
            if (fileROM == null)
            {
                throw new Exception("No ZX80 emulator available");
            }
            fileROM.Load(false);
            ZX80Image zx80Image = new ZX80Image((FileZX80)m_prog, fileROM);
            CartridgeCreator.ZXC1.ZX80Image.Status status = zx80Image.GenerateImage(bytesRequired, autoRunLineNumber, cbxUseSpareArea.Checked, pageBanks);
            if (status != CartridgeCreator.ZXC1.ZX80Image.Status.GENERATE_SUCCESS)
            {
                throw new Exception("Failed to generate ZX80 image");
            }
        }

        /// <summary>
        /// Tries each listed file in the start-up folder (folder + "\" + name) and keeps only those
        /// whose Load returns STATUS_OK. Missing or unreadable files are skipped silently, so the
        /// list may be empty, and the loaders then show "None".
        /// </summary>
        public void LoadZX80Emulators(string path)
        {
            for (int index = 0; index < ZX80Emulators.Length; index++)
            {
                FileROMImage fileROM = new FileROMImage(path + "\\" + ZX80Emulators[index], 0);
                CartridgeCreator.FileProgram.Status status = fileROM.Load(false);
                if (status == CartridgeCreator.FileProgram.Status.STATUS_OK)
                {
                    m_ZX80Emulators.Add(fileROM);
                }
            }
        }

        public void LoadZX81Emulators(string path)
        {
            for (int index = 0; index < ZX81Emulators.Length; index++)
            {
                FileROMImage fileROM = new FileROMImage(path + "\\" + ZX81Emulators[index], 0);
                CartridgeCreator.FileProgram.Status status = fileROM.Load(false);
                if (status == CartridgeCreator.FileProgram.Status.STATUS_OK)
                {
                    m_ZX81Emulators.Add(fileROM);
                }
            }
        }

        public void LoadSpectrumEmulators(string path)
        {
            for (int index = 0; index < SpectrumEmulators.Length; index++)
            {
                FileROMImage fileROM = new FileROMImage(path + "\\" + SpectrumEmulators[index], 0);
                CartridgeCreator.FileProgram.Status status = fileROM.Load(false);
                if (status == CartridgeCreator.FileProgram.Status.STATUS_OK)
                {
                    m_SpectrumEmulators.Add(fileROM);
                }
            }
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive text match; the first match wins, and null
        /// means the combo text names no loaded ROM.
        /// </summary>
        private FileROMImage FindZX80Emulator(string emulatorRequired)
        {
            foreach (FileROMImage fileROM in m_ZX80Emulators)
            {
                if (fileROM.Description == emulatorRequired)
                {
                    return fileROM;
                }
            }
            return null;
        }

        private FileROMImage FindZX81Emulator(string emulatorRequired)
        {
            foreach (FileROMImage fileROM in m_ZX81Emulators)
            {
                if (fileROM.Description == emulatorRequired)
                {
                    return fileROM;
                }
            }
            return null;
        }

        private FileROMImage FindSpectrumEmulator(string emulatorRequired)
        {
            foreach (FileROMImage fileROM in m_SpectrumEmulators)
            {
                if (fileROM.Description == emulatorRequired)
                {
                    return fileROM;
                }
            }
            return null;
        }

        /// <summary>
        /// Open recent item click
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadRecentConfigFile(string filePath)
        {
            // Check any config changes are saved
            if (!PromptSaveConfig())
            {
                // The prompt has to come first, because LoadConfigFile clears the configuration
                // and the changed flag before LoadConfiguration's own prompt runs.
                return;
            }
            LoadConfigFile(filePath);
        }

        /// <summary>
        /// Import file
        /// </summary>
        public void ImportFile()
        {
        }

        /// <summary>
        /// Load compilation
        /// </summary>
        public void LoadConfigFile(string filePath)
        {
            // Loads a compilation and then updates the list, the title and the recent list. On any
            // failure the control is reset to an empty configuration.
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastOpenCompilationDirectory = Path.GetDirectoryName(filePath);
            // Clearing first empties the list and program, so LoadConfiguration's later check of
            // lstFiles.Items.Count only sees the program it loads itself.
            ClearConfiguration();
            // Restoring saved values must not mark the compilation changed; VerifyFilePath clears
            // this flag on purpose when the program file has moved.
            m_ignoreDirtyFlag = true;
            string errorDetails;
            Status sts = LoadConfiguration(filePath, Path.GetDirectoryName(filePath), out errorDetails);
            if (sts == Status.STATUS_OTHER_PCB)
            {
                // User requested a compilation not for this PCB so it was loaded for a different PCB
                return;
            }
            if (sts != Status.STATUS_OK)
            {
                // On failure the partly filled controls are wiped and the changed flag is cleared,
                // so no half-loaded compilation stays on screen or can be saved.
                ClearConfiguration();
                m_ignoreDirtyFlag = false;
                this.Cursor = Cursors.Default;
                m_mainForm.m_configChanged = false;
                m_mainForm.UpdateConfigName();
                UpdateDisplay();
                UpdateOptions();
                // A missing compilation that is in the recent list offers to drop it from that
                // list; otherwise the error is only shown.
                if (sts == Status.STATUS_FILE_NOT_FOUND)
                {
                    if (m_mainForm.IsPresentInMostRecentCompilation(filePath))
                    {
                        DialogResult dlgSts = MessageBox.Show(errorDetails + "\n" + filePath + "\n\nDiscard from the recently used list?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
                        if (dlgSts == DialogResult.Yes)
                        {
                            m_mainForm.RemoveMostRecentCompilation(filePath);
                        }
                    }
                    else
                    {
                        MessageBox.Show(errorDetails + "\n" + filePath, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else if (sts != Status.STATUS_ABORT)
                {
                    MessageBox.Show(errorDetails, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                return;
            }
            // Success means LoadConfiguration loaded a program into the list, so item 0 exists.
            lstFiles.SelectedItems.Clear();
            lstFiles.Select();
            lstFiles.Items[0].Focused = true;
            lstFiles.Items[0].Selected = true;
            // Copy to the last compilation name
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName = filePath;
            m_mainForm.UpdateConfigName();
            UpdateDisplay();
            UpdateOptions();
            m_mainForm.AddMostRecentCompilation(filePath);
            m_ignoreDirtyFlag = false;
            this.Cursor = Cursors.Default;
            UpdateDisplay();
        }

        /// <summary>
        /// Reads a .zxc file into the controls. The format is fixed: a cartridge root holding
        /// version 1, pcb ZXC1, embedSpectrumRom, useSpareRomArea, configuration and exactly one
        /// program element. That program's first child must be filePath and its second must be
        /// type. STATUS_ABORT means the user cancelled or has already been told why, so the caller
        /// shows no error box.
        /// </summary>
        private Status LoadConfiguration(string filePath, string compilationDirectory, out string errorDetails)
        {
            // The default message that later checks extend, e.g. "Compilation file is corrupt. -
            // <pcb> tag not found."
            errorDetails = "Compilation file is corrupt.";
            // Check any changes need saving
            if (!PromptSaveConfig())
            {
                // Returns STATUS_ABORT when the user cancels the save prompt; by this point
                // LoadConfigFile has already cleared the changed flag, so the prompt only shows
                // for other callers.
                return Status.STATUS_ABORT;
            }
            XmlNodeList programs;
            XmlNodeList tags;
            XmlAttributeCollection attributes;
            XmlNode node;
            string tagName;
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xmlDoc.XmlResolver = null;
            try
            {
                // A missing folder or file becomes STATUS_FILE_NOT_FOUND so LoadConfigFile can
                // offer to drop it from the recent list; any other load error, such as malformed
                // XML, keeps the "corrupt" message.
                xmlDoc.Load(filePath);
            }
            catch (DirectoryNotFoundException)
            {
                errorDetails = "Compilation file not found:";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            catch (FileNotFoundException)
            {
                errorDetails = "Compilation file not found:";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            catch (Exception)
            {
                return Status.STATUS_NOT_LOADED;
            }
            XmlElement root = xmlDoc.DocumentElement;
            if (root.Name != "cartridge")
            {
                errorDetails += " - <cartridge> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            // Check version
            node = GetNode("version", root);
            // GetNode returns null both when the tag is absent and when it occurs more than once
            // anywhere under the root.
            if (node == null)
            {
                errorDetails += " - <version> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            string version = node.InnerText.Trim();
            // Compared as trimmed text, so " 1 " passes but "1.0" does not.
            if (version != "1")
            {
                errorDetails = "Compilation version not supported.";
                return Status.STATUS_NOT_LOADED;
            }
            node = GetNode("pcb", root);
            if (node == null)
            {
                errorDetails += " - <pcb> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            // Upper-casing accepts "zxc1". Any other board name leads to a question; Yes hands the
            // file to the host form and returns STATUS_OTHER_PCB, while No returns STATUS_ABORT
            // with no further box.
            string pcb = node.InnerText.Trim().ToUpper();
            if (pcb != "ZXC1")
            {
                DialogResult result = MessageBox.Show("The compilation file is for the " + pcb + ".\n\nDo you wish to switch to that ROM cartridge type?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    m_mainForm.LoadConfigFileForPCB(filePath, pcb);
                    return Status.STATUS_OTHER_PCB;
                }
                return Status.STATUS_ABORT;
            }
            // Only 1 program is supported
            programs = xmlDoc.GetElementsByTagName("program");
            // Exactly one program element must exist anywhere in the document; zero and two both
            // fail with this message.
            if (programs.Count != 1)
            {
                errorDetails += " - Too many programs specified.";
                return Status.STATUS_NOT_LOADED;
            }
            // XmlDocument drops insignificant whitespace by default, but comment nodes remain in
            // ChildNodes, so a comment before filePath or type fails the position checks below.
            tags = programs[0].ChildNodes;
            attributes = programs[0].Attributes;
            // Check is a valid ID
            if (attributes.Count != 1 || attributes[0].Name != "id")
            {
                // The program element must carry exactly one attribute, and it must be named id.
                errorDetails = "Compilation file not found - Invalid ID.";
                return Status.STATUS_NOT_LOADED;
            }
            try
            {
                // The id has to parse as a UInt16 (0 to 65535); its value is not used after that.
                Convert.ToUInt16(attributes[0].Value);
            }
            catch
            {
                errorDetails = "Compilation file not found - Invalid ID.";
                return Status.STATUS_NOT_LOADED;
            }
            // Should have at least 2 tags
            if (tags.Count < 2)
            {
                // filePath and type are found by position, as children 0 and 1, not by name
                // lookup.
                errorDetails += " - Insufficient tags found.";
                return Status.STATUS_NOT_LOADED;
            }
            // Check first tag is file path
            tagName = tags[0].Name;
            if (tagName != "filePath")
            {
                errorDetails += " - <filePath> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            // Trimmed path text, which may be relative to the compilation's folder.
            filePath = tags[0].InnerText.Trim();
            // On return, filePath holds the absolute path or the file the user picked in its
            // place.
            Status sts =VerifyFilePath(ref filePath, compilationDirectory, ref errorDetails);
            if (sts != Status.STATUS_OK)
            {
                return sts;
            }
            // Check 2nd tag is type
            tagName = tags[1].Name;
            if (tagName != "type")
            {
                errorDetails += " - <type> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            // Must be one of the FileType names TypeMismatch knows, e.g. "TYPE_ZX81".
            string typeFound = tags[1].InnerText.Trim();
            // Check type is correct for the extension
            if (TypeMismatch(typeFound, filePath))
            {
                // The warning names only the file, not its folder.
                string fileName = Path.GetFileName(filePath);
                MessageBox.Show("The following file is not supported by this computer: " + fileName, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return Status.STATUS_NOT_LOADED;
            }
            // Remove any programs
            lstFiles.SelectedItems.Clear();
            // Load the program first
            LoadProgramFile(filePath);
            // The list is still empty when LoadProgramFile failed, and it has already shown its
            // own failure box.
            if (lstFiles.Items.Count == 0)
            {
                // LoadProgramFile has already said the program failed to load
                return Status.STATUS_ABORT;
            }
            // Now other configuration
            string tag;
            string value;
            // Children from index 2 on may only be ram, autorunLineNumber or emulatorRequired, in
            // any order. m_ignoreOptionClicks is false again at this point, so each Text
            // assignment that changes the selection runs its combo handler, which copies the value
            // into m_prog and regenerates ZX80/ZX81 files; m_ignoreDirtyFlag keeps this from
            // marking the compilation changed.
            for (int ptr = 2; ptr < tags.Count; ptr++)
            {
                tag = tags[ptr].Name;
                value = tags[ptr].InnerText.Trim();
                switch (tag)
                {
                    case "ram":
                        cbxRAMSize.Text = value;
                        break;
                    case "autorunLineNumber":
                        cbxAutorun.Text = value;
                        break;
                    case "emulatorRequired":
                        cbxEmulator.Text = value;
                        break;
                    default:
                    // An unknown tag stops the load, even after earlier tags have already been
                    // applied to the controls.
                    errorDetails += " - Unsupported tag found: " + tag;
                    return Status.STATUS_NOT_LOADED;
                }
            }
            // GetNode searches the whole document from the root, so these tags are found wherever
            // they appear, provided each appears only once.
            node = GetNode("embedSpectrumRom", root);
            if (node == null)
            {
                errorDetails += " - <embedSpectrumRom> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            // Only "true", in any case, checks the box; anything else unchecks it. Embedding is
            // restored before the spare-area flag because the embed handler clears the spare-area
            // box when embedding is off.
            cbxEmbedSpectrumROM.Checked = node.InnerText.Trim().ToLower() == "true";
            node = GetNode("useSpareRomArea", root);
            if (node == null)
            {
                errorDetails += " - <useSpareRomArea> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            cbxUseSpareArea.Checked = node.InnerText.Trim().ToLower() == "true";
            node = GetNode("configuration", root);
            if (node == null)
            {
                errorDetails += " - <configuration> tag not found.";
                return Status.STATUS_NOT_LOADED;
            }
            string config = node.InnerText.Trim();
            // Setting a radio button runs its CheckedChanged handler. A value not listed leaves
            // the current selection, and UpdateConfigOptions below then keeps the choice only if
            // that size is enabled for the loaded program.
            switch (config)
            {
                case "16KPageOut":
                    rbn16KPageOut.Checked = true;
                    break;
                case "32KPageOut":
                    rbn32KPageOut.Checked = true;
                    break;
                case "48KPageOut":
                    rbn48KPageOut.Checked = true;
                    break;
                case "16K":
                    rbn16K.Checked = true;
                    break;
                case "32K":
                    rbn32K.Checked = true;
                    break;
                case "48K":
                    rbn48K.Checked = true;
                    break;
                case "64K":
                    rbn64K.Checked = true;
                    break;
            }
            // Rebuilds the ZX80 or ZX81 program data with the RAM size and auto-run just restored.
            if (m_prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                ((FileZX81)m_prog).GenerateFile(false);
            }
            else if (m_prog.Type == FileProgram.FileType.TYPE_ZX80)
            {
                ((FileZX80)m_prog).GenerateFile(false);
            }
            // Recomputes which sizes fit, which may move the selection away from the saved one.
            UpdateConfigOptions();
            return Status.STATUS_OK;
        }

        /// <summary>
        /// An empty path is reported as not found. A relative path is made absolute against the
        /// compilation's folder; if the file is still missing, the compilation is marked changed,
        /// because the stored path is about to be replaced, and the user is asked where the file
        /// is.
        /// </summary>
        private Status VerifyFilePath(ref string filePath, string compilationDirectory, ref string errorDetails)
        {
            Status sts = Status.STATUS_OK;
            if (filePath.Equals(""))
            {
                errorDetails = "File not found.";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            string savePath = filePath;
            // It might be relative..
            filePath = FilePathHelper.GetFullFilePath(filePath, compilationDirectory);
            // A missing file marks the compilation as changed
            if (!File.Exists(filePath))
            {
                // The flag LoadConfigFile set is cleared here so ConfigurationChanged really marks
                // the compilation as changed.
                m_ignoreDirtyFlag = false;
                ConfigurationChanged();
            }
            // Ask the user to locate a missing file
            if (!File.Exists(filePath))
            {
                // Set the original filename not the full path, so we can notify the user if required
                filePath = savePath;
                // Shows the missing-file dialog again each time the browse dialog is cancelled; it
                // ends on STATUS_ABORT or STATUS_OK.
                do
                {
                    sts = PromptUser(ref filePath, ref errorDetails);
                } while (sts == Status.STATUS_FILE_NOT_FOUND);
            }
            return sts;
        }

        /// <summary>
        /// Abort, Ignore and No all return STATUS_ABORT. Retry opens a browser that accepts only a
        /// file with the same name, compared case-insensitively ("game.p" matches "GAME.P"). Any
        /// other result falls through to STATUS_OK with filePath unchanged.
        /// </summary>
        private Status PromptUser(ref string filePath, ref string errorDetails)
        {
            FileNotFoundDialog dlg = new FileNotFoundDialog();
            dlg.Filename = filePath;
            dlg.SkipEnabled = false;
            dlg.SearchSelectedFolderForOtherMissingFiles = false;
            DialogResult result = dlg.ShowDialog();
            switch (result)
            {
                case DialogResult.Abort:
                    // Abort
                    return Status.STATUS_ABORT;
                case DialogResult.Ignore:
                    // Skip audit
                    return Status.STATUS_ABORT;
                case DialogResult.No:
                    // Skip
                    return Status.STATUS_ABORT;
                // The browser opens in the folder of the stored path and preselects its file name
                // and extension.
                case DialogResult.Retry:
                    // Prompt for file
                    browseFileDialog.InitialDirectory = Path.GetDirectoryName(filePath);
                    browseFileDialog.FileName = Path.GetFileName(filePath);
                    browseFileDialog.DefaultExt = Path.GetExtension(filePath);
                    browseFileDialog.CheckPathExists = true;
                    browseFileDialog.CheckFileExists = true;
                    bool nameOK = false;
                    do
                    {
                        result = browseFileDialog.ShowDialog();
                        if (result != DialogResult.OK)
                        {
                            // Cancel
                            errorDetails = "File not found.";
                            return Status.STATUS_FILE_NOT_FOUND;
                        }
                        // Only the file name must match; the folder may differ, which is how a
                        // moved program is found.
                        nameOK = (Path.GetFileName(filePath).ToLower() == Path.GetFileName(browseFileDialog.FileName).ToLower());
                        if (!nameOK)
                        {
                            MessageBox.Show("The selected file does not have the required file name.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    } while (!nameOK);
                    // The new absolute path goes back to the caller by ref and becomes the
                    // program's path.
                    filePath = browseFileDialog.FileName;
                    break;
            }
            return Status.STATUS_OK;
        }

        /// <summary>
        /// Get node
        /// </summary>
        private XmlNode GetNode(string tag, XmlElement element)
        {
            // GetElementsByTagName searches all descendants, not only direct children, so for
            // example a second <version> inside <program> would give a count of 2 and a null
            // result.
            XmlNodeList nodes = element.GetElementsByTagName(tag);
            if (nodes.Count != 1)
            {
                return null;
            }
            return nodes[0];
        }

        /// <summary>
        /// Type mismatch between file type and extension
        /// </summary>
        private bool TypeMismatch(string type, string filePath)
        {
            // Upper-cases the extension, and returns true when the type does not fit the extension
            // or the type name is unknown. For example, TYPE_ZX81 with "game.P81" gives ".P81" and
            // so false.
            string extension = Path.GetExtension(filePath).ToUpper();
            switch (type)
            {
                case "TYPE_SNAPSHOT_SNA":
                    return (extension != ".SNA");
                case "TYPE_SNAPSHOT_Z80":
                    return (extension != ".Z80");
                case "TYPE_SNAPSHOT_SZX":
                    return (extension != ".SZX");
                case "TYPE_ZX80":
                    return ((extension != ".O") && (extension != ".P80") && (extension != ".80"));
                case "TYPE_ZX81":
                    return ((extension != ".P") && (extension != ".81") && (extension != ".P81"));
                default:
                    return true;
            }
        }

        private void lstFiles_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Starts an internal move drag of the dragged list row.
            ListViewItem item = (ListViewItem)e.Item;
            DoDragDrop(item, DragDropEffects.Move);
        }

        private void lstFiles_DragEnter(object sender, DragEventArgs e)
        {
            // External files get the Copy cursor; anything else, such as a row of this list, gets
            // Move.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        private void lstFiles_DragOver(object sender, DragEventArgs e)
        {
            // File drops keep the effect DragEnter chose; for other data the pointer is converted
            // from screen to list coordinates to find the row under it.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                return;
            }
            Point point = lstFiles.PointToClient(new Point(e.X, e.Y));
            ListViewItem item = lstFiles.GetItemAt(point.X, point.Y);
        }

        private void lstFiles_DragDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; dropping a row of this list does nothing.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                External_DragDrop(sender, e);
            }
        }

        /// <summary>
        /// Drag and drop external item
        /// </summary>
        private void External_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is used. A .zxc file, in any case, is opened as a
            // compilation through LoadRecentConfigFile, which asks about saving first; anything
            // else replaces the current program after the same prompt.
            string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            string ext = Path.GetExtension(filePaths[0]);
            if (ext.ToUpper().Equals(".ZXC"))
            {
                LoadRecentConfigFile(filePaths[0]);
                return;
            }

            if (!PromptSaveConfig())
            {
                return;
            }
            ClearConfiguration();
            // The extension is not checked here; LoadFile rejects unsupported types, and
            // LoadProgramFile then shows the failure box.
            LoadProgramFile(filePaths[0]);
        }

        /// <summary>
        /// Toolbar web link clicked
        /// </summary>
        public void toolStripWebsiteLink_Click()
        {
            lstFiles.Focus();
            System.Diagnostics.Process.Start("www.northwind-retro.example");
        }

        /// <summary>
        /// Open button click
        /// </summary>
        public void openToolStripButton_Click()
        {
            lstFiles.Focus();
            OpenFile();
        }

        /// <summary>
        /// Menu open click
        /// </summary>
        public void openToolStripMenuItem_Click()
        {
            OpenFile();
        }

        /// <summary>
        /// Open a file
        /// </summary>
        private void OpenFile()
        {
            // The save prompt comes before the open dialog, so cancelling it never shows the
            // dialog.
            lstFiles.Select();
            // Check any changes need saving
            if (!PromptSaveConfig())
            {
                return;
            }
            // Browse to locate the file
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "Open Compilation";
            fileDialog.Filter = "Compilation Files (*.zxc)|*.zxc";
            fileDialog.CheckFileExists = true;
            fileDialog.Multiselect = false;
            fileDialog.DereferenceLinks = true;
            // Starts in the folder of the last compilation opened; LoadConfigFile updates that
            // folder.
            fileDialog.InitialDirectory = m_mainForm.m_FileAndDirectoriesSpectrum.m_lastOpenCompilationDirectory;
            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Load in the compilation
            LoadConfigFile(fileDialog.FileName);
        }

        /// <summary>
        /// Ask the user if the program needs saving or discarding
        /// </summary>
        /// <returns>false if the operation is aborted; true if yes or no</returns>
        public bool PromptSaveConfig()
        {
            // The changed flag is cleared before any save, so answering No discards the changes.
            // False comes back only from Cancel here, or from Cancel in the save dialog or a
            // failed save, which set the flag again.
            if (m_mainForm.m_configChanged)
            {
                // See if they want to save it first
                DialogResult result = MessageBox.Show("Save current compilation?", "Cartridge Creator", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel)
                {
                    // Abort
                    return false;
                }
                m_mainForm.m_configChanged = false;
                if (result == DialogResult.Yes)
                {
                    // SaveFile returns Cancel both when its dialog is cancelled and when writing
                    // fails, so either case puts the flag back.
                    result = SaveFile();
                    if (result == DialogResult.Cancel)
                    {
                        m_mainForm.m_configChanged = true;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Save file
        /// </summary>
        private DialogResult SaveFile()
        {
            // Asks for a .zxc path and writes the compilation there. It returns Cancel on a
            // cancelled dialog or a failed write, and otherwise the dialog's result.
            lstFiles.Select();
            string filePath;
            SaveFileDialog saveCompilationDialog = new SaveFileDialog();
            saveCompilationDialog.AddExtension = true;
            saveCompilationDialog.CheckPathExists = true;
            saveCompilationDialog.DefaultExt = "zxc";
            saveCompilationDialog.DereferenceLinks = true;
            saveCompilationDialog.Filter = "Compilation Files (*.zxc)|*.zxc";
            saveCompilationDialog.InitialDirectory = m_mainForm.m_FileAndDirectoriesSpectrum.m_lastSaveCompilationDirectory;
            saveCompilationDialog.OverwritePrompt = true;
            saveCompilationDialog.Title = "Save Compilation";
            DialogResult result = saveCompilationDialog.ShowDialog();
            if (result == DialogResult.Cancel)
            {
                return result;
            }
            // Append PCB info to the filename if required
            string saveFile = FileNameHelper.AppendComputerCartridgeInfo(saveCompilationDialog.FileName, "Spectrum", "ZXC1", m_mainForm.m_appendFilenameInfo);
            // The helper may alter the chosen name according to the host's m_appendFilenameInfo
            // setting, so the saved file can differ from the name typed in.
            filePath = saveFile;
            // Stored before writing because SaveConfiguration takes its target path from this
            // field; the name stays set even if the write then fails.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName = filePath;
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastSaveCompilationDirectory = Path.GetDirectoryName(saveFile);
            if (SaveConfiguration() != Status.STATUS_OK)
            {
                return DialogResult.Cancel;
            }
            return result;
        }

        /// <summary>
        /// On closing
        /// </summary>
        public bool FormClosing()
        {
            // Returns false to keep the form open when the user cancels saving.
            if (!PromptSaveConfig())
            {
                return false;
            }
            if (m_mainForm.m_configChanged)
            {
                saveToolStripButton_Click();
            }
            // Leaves the control empty, with the changed flag cleared, before the form closes.
            ClearConfiguration();
            UpdateDisplay();
            return true;
        }

        /// <summary>
        /// Save button click
        /// </summary>
        public void saveToolStripButton_Click()
        {
            // Same as the menu entry, after moving focus to the list.
            lstFiles.Focus();
            saveToolStripMenuItem_Click();
        }

        /// <summary>
        /// Menu save click
        /// </summary>
        public void saveToolStripMenuItem_Click()
        {
            // See if we already have a filename
            if (m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName == "New Compilation.zxc")
            {
                // The placeholder name that ClearConfiguration sets means the compilation has
                // never been saved, so Save acts as Save As.
                SaveFile();
                return;
            }
            SaveConfiguration();
        }

        /// <summary>
        /// Menu saveAs click
        /// </summary>
        public void saveAsToolStripMenuItem_Click()
        {
            SaveFile();
        }

        /// <summary>
        /// Save configuration
        /// </summary>
        private Status SaveConfiguration()
        {
            // Writes the fixed layout LoadConfiguration expects: version, pcb, embedSpectrumRom,
            // useSpareRomArea and configuration under a cartridge root, then one program element
            // whose first two children are filePath and type. A null encoding makes XmlTextWriter
            // write UTF-8.
            lstFiles.Select();
            XmlTextWriter xWriter;
            try
            {
                // Only opening the file is guarded; the error text goes to the user and
                // STATUS_COULD_NOT_SAVE makes SaveFile return Cancel.
                xWriter = new XmlTextWriter(m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return Status.STATUS_COULD_NOT_SAVE;
            }
            xWriter.Formatting = Formatting.Indented;
            xWriter.WriteStartDocument();
            xWriter.WriteStartElement("cartridge");

            // Write files to the file
            WriteElement(xWriter, "version", "1");
            WriteElement(xWriter, "pcb", "ZXC1");
            // Written as lower-case "true"/"false"; LoadConfiguration lower-cases before
            // comparing, so the case is not significant when reading.
            WriteElement(xWriter, "embedSpectrumRom", cbxEmbedSpectrumROM.Checked.ToString().ToLower());
            WriteElement(xWriter, "useSpareRomArea", cbxUseSpareArea.Checked.ToString().ToLower());
            string config;
            // Checked in the same order as the load switch; if none of the first six is checked,
            // "64K" is written.
            if (rbn16KPageOut.Checked)
            {
                config = "16KPageOut";
            }
            else if (rbn32KPageOut.Checked)
            {
                config = "32KPageOut";
            }
            else if (rbn48KPageOut.Checked)
            {
                config = "48KPageOut";
            }
            else if (rbn16K.Checked)
            {
                config = "16K";
            }
            else if (rbn32K.Checked)
            {
                config = "32K";
            }
            else if (rbn48K.Checked)
            {
                config = "48K";
            }
            else
            {
                config = "64K";
            }
            WriteElement(xWriter, "configuration", config);
            // Write programs to the file
            int filesCount = lstFiles.Items.Count;
            // The list holds at most one row, because InsertInGrid clears it first; ids start at
            // 1.
            for (int file = 0; file < filesCount; file++)
            {
                ListViewItem item = lstFiles.Items[file];
                // InsertInGrid stores the program object in the row's Tag for this lookup.
                FileProgram prog = (FileProgram)item.Tag;
                xWriter.WriteStartElement("program");
                xWriter.WriteAttributeString("id", (file + 1).ToString());
                // The path is written as the program holds it, which after loading is an absolute
                // path.
                WriteElement(xWriter, "filePath", prog.FilePath);
                WriteElement(xWriter, "type", prog.Type.ToString());
                // Write field values
                WriteElement(xWriter, "ram", prog.RAMSize);
                WriteElement(xWriter, "autorunLineNumber", prog.AutoRunLineNumber);
                WriteElement(xWriter, "emulatorRequired", prog.EmulatorRequired);
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();
            xWriter.WriteEndDocument();
            xWriter.Close();
            // Unchanged
            m_mainForm.m_configChanged = false;
            UpdateOptions();
            m_mainForm.UpdateConfigName();
            m_mainForm.AddMostRecentCompilation(m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName);
            return Status.STATUS_OK;
        }

        /// <summary>
        /// Write element (int)
        /// </summary>
        private void WriteElement(XmlTextWriter xWriter, string tag, int value)
        {
            // Formats an int as decimal text and writes it through the string overload.
            WriteElement(xWriter, tag, value.ToString());
        }

        /// <summary>
        /// Write element (bool)
        /// </summary>
        private void WriteElement(XmlTextWriter xWriter, string tag, bool value)
        {
            // bool.ToString gives "True"/"False"; LoadConfiguration lower-cases before comparing,
            // so either case reads back correctly.
            WriteElement(xWriter, tag, value.ToString());
        }

        /// <summary>
        /// Write element
        /// </summary>
        private void WriteElement(XmlTextWriter xWriter, string tag, string value)
        {
            // WriteString escapes markup characters such as < and &, so paths holding them still
            // give valid XML.
            xWriter.WriteStartElement(tag);
            xWriter.WriteString(value);
            xWriter.WriteEndElement();
        }

        /// <summary>
        /// New button click
        /// </summary>
        public void newToolStripButton_Click()
        {
            // Same as the menu entry, after moving focus to the list.
            lstFiles.Focus();
            NewFile();
        }

        /// <summary>
        /// Menu new click
        /// </summary>
        public void newToolStripMenuItem_Click()
        {
            NewFile();
        }

        /// <summary>
        /// Create a new file
        /// </summary>
        private void NewFile()
        {
            // Asks about unsaved changes first; a cancelled prompt leaves everything as it is.
            lstFiles.Select();
            // Check any changes need saving
            if (!PromptSaveConfig())
            {
                return;
            }
            ClearConfiguration();
            UpdateDisplay();
        }

        /// <summary>
        /// Get file count
        /// </summary>
        /// <returns></returns>
        public int GetFileCount()
        {
            // This board holds one program at most, so the count is 0 or 1.
            if (m_prog == null)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// About tool strip menu item clicked
        /// </summary>
        public void aboutToolStripMenuItem_Click()
        {
            // Shows the modal About box after selecting the list.
            lstFiles.Select();
            AboutBox dlgAbout = new AboutBox();
            dlgAbout.ShowDialog();
        }

        /// <summary>
        /// Help toolbar click
        /// </summary>
        public void helpToolStripButton_Click()
        {
            lstFiles.Select();
        }

        /// <summary>
        /// Context menu opening
        /// </summary>
        public void contextMenuStrip_Opening(object sender)
        {
            ((ContextMenuStrip)sender).SourceControl.BackColor = System.Drawing.SystemColors.Info;

        }

        /// <summary>
        /// Context menu closing
        /// </summary>
        public void contextMenuStrip_Closing(object sender)
        {
            ((ContextMenuStrip)sender).SourceControl.BackColor = System.Drawing.SystemColors.Window;
            ((ContextMenuStrip)sender).SourceControl.Focus();
        }

        /// <summary>
        /// Toolbar delete clicked
        /// </summary>
        public void tsbRemove_Click()
        {
            // Removing the only program is the same as clearing the whole configuration; no save
            // prompt is shown here.
            ClearConfiguration();
        }

        /// <summary>
        /// Menu delete item clicked
        /// </summary>
        public void deleteFileToolStripMenuItem_Click()
        {
            // Only process if the list is in focus - menu clicks can leak
            if (!lstFiles.Focused)
            {
                // A menu shortcut can fire while another control has focus; the configuration is
                // only cleared when the file list has focus.
                return;
            }
            ClearConfiguration();
        }

        /// <summary>
        /// Add file click
        /// </summary>
        public void addFileMenuItem_Click()
        {
            AddFile();
        }

        /// <summary>
        /// Show all programs click
        /// </summary>
        public void anyFileMenuItem_Click()
        {
            // The filter choice is stored before AddFile so the open dialog starts on it.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.Any;
            AddFile();
        }

        /// <summary>
        /// Show snapshots click
        /// </summary>
        public void addSnapshotMenuItem_Click()
        {
            // Starts the dialog on the snapshot filter (index 2).
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.Snapshot;
            AddFile();
        }

        /// <summary>
        /// Show ROM images click
        /// </summary>
        public void addROMImageMenuItem_Click()
        {
        }

        /// <summary>
        /// Show ZX80 programs click
        /// </summary>
        public void addZX80ProgramMenuItem_Click()
        {
            // Starts the dialog on the ZX80 filter (index 3).
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.ZX80;
            AddFile();
        }

        /// <summary>
        /// Show ZX81 programs click
        /// </summary>
        public void addZX81ProgramMenuItem_Click()
        {
            // Starts the dialog on the ZX81 filter (index 4).
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.ZX81;          
            AddFile();
        }

        /// <summary>
        /// Add file
        /// </summary>
        public void tsbAdd_ButtonClick()
        {
            // Adds a program using whatever filter was last used.
            lstFiles.Focus();
            AddFile();
        }

        /// <summary>
        /// Show all programs click
        /// </summary>
        public void tsmAnyFile_Click()
        {
            lstFiles.Focus();
            // Toolbar version of the "all programs" entry; it moves focus to the list first.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.Any;
            AddFile();
        }

        /// <summary>
        /// Show snapshots click
        /// </summary>
        public void tsmSnapshot_Click()
        {
            lstFiles.Focus();
            // Toolbar version of the snapshot entry.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.Snapshot;
            AddFile();
        }

        /// <summary>
        /// Show ROM  images click
        /// </summary>
        public void tsmROM_Click()
        {
        }

        /// <summary>
        /// Show ZX80 programs click
        /// </summary>
        public void tsmZX80Program_Click()
        {
            lstFiles.Focus();
            // Toolbar version of the ZX80 entry.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.ZX80;
            AddFile();
        }

        /// <summary>
        /// Show ZX81 programs click
        /// </summary>
        public void tsmZX81Program_Click()
        {
            lstFiles.Focus();
            // Toolbar version of the ZX81 entry.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = (int)FileFilter.ZX81;
            AddFile();
        }

        /// <summary>
        /// Add a file
        /// </summary>
        private void AddFile()
        {
            // Picks a program file, asks about unsaved changes, clears the configuration and loads
            // the file in place of any current program.
            lstFiles.Select();
            // Browse to locate the file
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "Select Program";
            fileDialog.Filter = "All Programs (*.z80;*.sna;*.szx;*.o;*.p;*.81;*.p81)|*.z80;*.sna;*.szx;*.o;*.p;*.81;*.p81" +
                                "|Snapshots (*.z80;*.sna;*.szx)|*.z80;*.sna;*.szx" +
                                "|ZX80 Programs (*.o)|*.o" +
                                "|ZX81 Programs (*.p;*.81;*.p81)|*.p;*.81;*.p81";
            fileDialog.DefaultExt = "z80";
            // Set last index used
            fileDialog.FilterIndex = 1;
            // The stored index is used only when it is 4 (ZX81) or less, which is the number of
            // filter pairs; e.g. a stored 5 falls back to 1.
            if (m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex <= (int)FileFilter.ZX81)
            {
                fileDialog.FilterIndex = m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex;
            }
            fileDialog.CheckFileExists = true;
            fileDialog.Multiselect = false;
            fileDialog.DereferenceLinks = true;
            fileDialog.InitialDirectory = m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramDirectory;
            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Filter and folder are remembered even if the user then cancels the save prompt
            // below.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex = fileDialog.FilterIndex;
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastAddProgramDirectory = Path.GetDirectoryName(fileDialog.FileName);
            // Check any changes need saving
            if (!PromptSaveConfig())
            {
                return;
            }
            // The old program and its options are discarded before the new file loads, so a failed
            // load leaves an empty configuration.
            ClearConfiguration();
            LoadProgramFile(fileDialog.FileName);            
        }

        /// <summary>
        /// Loads a program file. On failure it shows a box and leaves the list unchanged; on
        /// success it adds the file to the recent list, shows it in the grid and marks the
        /// compilation changed unless m_ignoreDirtyFlag is set.
        /// </summary>
        public void LoadProgramFile(string filename)
        {
            // Unfortunately need to keep the selected emulators when forced to load a file as they get cleared
            m_currentEmulator = cbxEmulator.Text;
            Status status = LoadFile(filename);
            if (status != Status.STATUS_OK)
            {
                MessageBox.Show("Failed to load file:" + Environment.NewLine + filename, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            m_mainForm.AddMostRecentFile(filename);
            InsertInGrid();
            // During LoadConfigFile m_ignoreDirtyFlag is set, so loading a saved compilation does
            // not mark it changed.
            ConfigurationChanged();
        }

        /// <summary>
        /// Clear configuration down
        /// </summary>
        private void ClearConfiguration()
        {
            // Avoid setting config changed flag when no option has been added
            m_ignoreDirtyFlag = true;
            // Must be set before m_prog becomes null and the combos are reset; otherwise the
            // autorun, RAM and emulator handlers would run and dereference the null program.
            m_ignoreOptionClicks = true;
            // The placeholder name is what saveToolStripMenuItem_Click checks to tell that the
            // compilation has never been saved.
            m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName = "New Compilation.zxc";
            m_mainForm.UpdateConfigName();
            m_prog = null;
            lstFiles.Items.Clear();
            // Sets the default size while the handlers are suppressed, so neither the display nor
            // the changed flag reacts.
            rbn16K.Checked = true;
            cbxAutorun.Items.Clear();
            cbxAutorun.Items.Add("None");
            cbxAutorun.SelectedIndex = 0;
            cbxAutorun.Enabled = false;
            cbxRAMSize.Items.Clear();
            cbxRAMSize.Items.Add("16K");
            cbxRAMSize.SelectedIndex = 0;
            cbxRAMSize.Enabled = false;
            cbxEmulator.Items.Clear();
            cbxEmulator.Items.Add("None");
            cbxEmulator.SelectedIndex = 0;
            cbxEmulator.Enabled = false;
            cbxEmbedSpectrumROM.Checked = false;
            cbxEmbedSpectrumROM.Enabled = false;
            lblEmbedSpectrumROM.Enabled = false;
            cbxUseSpareArea.Checked = false;
            cbxUseSpareArea.Enabled = false;
            lblUseSpareArea.Enabled = false;
            // Cleared here as well, so callers need not reset the flag after clearing.
            m_mainForm.m_configChanged = false;
            UpdateDisplay();
            // UpdateOptions runs before the radio buttons are disabled, but with m_prog null the
            // Create option stays off either way.
            UpdateOptions();
            // With no program loaded, this disables all seven size buttons.
            UpdateConfigOptions();
            m_ignoreOptionClicks = false;
            m_ignoreDirtyFlag = false;
        }

        /// <summary>
        /// The single place that marks the compilation changed; it refreshes the title and the
        /// enabled commands with it.
        /// </summary>
        private void ConfigurationChanged()
        {
            if (!m_ignoreDirtyFlag)
            {
                m_mainForm.m_configChanged = true;
                m_mainForm.UpdateConfigName();
                UpdateOptions();
            }
        }

        /// <summary>
        /// Replaces the grid's single row with the loaded program: path, type description and size
        /// in KB. The Tag carries the program for SaveConfiguration.
        /// </summary>
        private void InsertInGrid()
        {
            lstFiles.Items.Clear();
            ListViewItem item;
            item = new ListViewItem(m_prog.FilePath);
            item.SubItems.Add(m_prog.TypeDescription);
            item.SubItems.Add(RoundKB(((double)(m_prog.FileSize) / 1024)));

            item.Tag = m_prog;

            lstFiles.Items.Add(item);
            lstFiles.Select();
            item.Focused = true;
            item.Selected = true;
        }

        private string RoundKB(double valueKB)
        {
            // Two decimals with a K suffix; 16500 bytes gives 16.1133 KB, then 16.1138, shown as
            // "16.11K".
            return string.Format("{0:0.00}K", RoundKBValue(valueKB));
        }

        private double RoundKBValue(double valueKB)
        {
            // Adds 0.0005 before the two-decimal format rounds the value; 1.5 KB becomes 1.5005,
            // shown as "1.50K".
            return valueKB + 0.0005;
        }

        private void UpdateDisplay()
        {
            // Shows the PROM part matching the bytes OutputBanks writes: 16K layouts 27C128, 32K
            // layouts 27C256, and 48K and 64K both 27C512, because both write four banks.
            if (rbn16K.Checked || rbn16KPageOut.Checked)
            {
                tbxPromSize.Text = "27C128";
            }
            else if (rbn32K.Checked || rbn32KPageOut.Checked)
            {
                tbxPromSize.Text = "27C256";
            }
            else
            {
                tbxPromSize.Text = "27C512";
            }
        }

        /// <summary>
        /// Update options
        /// </summary>
        public void UpdateOptions()
        {
            // programReady is true when UpdateConfigOptions has enabled at least one size, i.e.
            // the program fits some layout.
            bool programReady = ((rbn16K.Enabled || rbn16KPageOut.Enabled ||
                                  rbn32K.Enabled || rbn32KPageOut.Enabled ||
                                  rbn48K.Enabled || rbn48KPageOut.Enabled || rbn64K.Enabled));
            // Add is offered only when no program is loaded, as the board holds one; Send, Move,
            // Import and both sorts are always off.
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_ADD, m_prog == null);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_REMOVE, m_prog != null);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_CREATE, (m_prog != null) && programReady);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SEND, false);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_MOVE_UP, false);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_MOVE_DOWN, false);
            // Save follows the changed flag; Save As, Export and New need a loaded program.
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SAVE, m_mainForm.m_configChanged);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SAVEAS, m_prog != null);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_IMPORT, false);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_EXPORT, m_prog != null);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_NEW, m_prog != null);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_OPEN, true);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SORT_ASCENDING, false);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SORT_DESCENDING, false);
        }

        /// <summary>
        /// Load Spectrum format file
        /// </summary>
        private Status LoadFile(string filename)
        {
            // Load in the program
            m_ignoreOptionClicks = true;
            // Dispatches on the upper-cased extension, so ".p" and ".P" load the same way. The
            // handlers are suppressed while the loader fills the combos and are released again
            // after it returns.
            Status sts;
            string ext = Path.GetExtension(filename).ToUpper();
            switch (ext)
            {
                case ".SZX":
                    sts = LoadSpectrumFileSZX(filename);
                    break;
                case ".SNA":
                    sts = LoadSpectrumFileSNA(filename);
                    break;
                case ".Z80":
                    sts = LoadSpectrumFileZ80(filename);
                    break;
                case ".O":
                case ".80":
                case ".P80":
                    sts = LoadZX80File(filename);
                    break;
                case ".P":
                case ".81":
                case ".P81":
                    sts = LoadZX81File(filename);
                    break;
                default:
                    sts = Status.STATUS_UNSUPPORTED_FILE;
                    break;
            }
            m_ignoreOptionClicks = false;
            return sts;
        }

        private Status LoadSpectrumFileSZX(string filename)
        {
            // The new program replaces m_prog before Load runs, so the field is already set when
            // Load reports a failure.
            m_prog = new FileSnapshotSZX(filename, 0);
            // Remove initial data and return code
            m_prog.InsertReturnCode = false;
            CartridgeCreator.FileProgram.Status loadStatus;
                loadStatus = m_prog.Load(false);
            if (loadStatus != CartridgeCreator.FileProgram.Status.STATUS_OK)
            {
                return Status.STATUS_LOAD_ERROR;
            }
            cbxRAMSize.Items.Clear();
            // The RAM combo lists the sizes the snapshot reports and shows its own size, but stays
            // disabled because a snapshot's RAM size is fixed.
            List<string> ramSizes = m_prog.GetRAMSizes();
            foreach (string size in ramSizes)
            {
                cbxRAMSize.Items.Add(size);
            }
            cbxRAMSize.Text = m_prog.RAMSize;
            cbxRAMSize.Enabled = false;
            cbxAutorun.Items.Clear();
            // Snapshots have no auto-run line; "-" is a disabled placeholder, and
            // UpdateConfigOptions ignores this combo for snapshots.
            cbxAutorun.Items.Add("-");
            cbxAutorun.SelectedIndex = 0;
            cbxAutorun.Enabled = false;
            cbxEmulator.Items.Clear();
            // Lists the Spectrum ROMs by Description. "None" stands in when there are none, and
            // the combo is only enabled when there is a choice of two or more.
            foreach (FileROMImage fileROM in m_SpectrumEmulators)
            {
                cbxEmulator.Items.Add(fileROM.Description);
            }
            if (cbxEmulator.Items.Count == 0)
            {
                cbxEmulator.Items.Add("None");
            }
            cbxEmulator.SelectedIndex = 0;
            cbxEmulator.Enabled = cbxEmulator.Items.Count > 1;
            // Reselects the emulator shown before the load when its text is still listed;
            // otherwise the first entry is used.
            int index = cbxEmulator.FindStringExact(m_currentEmulator);
            if (index >= 0)
            {
                cbxEmulator.SelectedIndex = index;
            }
            else
            {
                cbxEmulator.SelectedIndex = 0;
            }
            cbxEmbedSpectrumROM.Checked = false;
            // Embedding is offered for snapshots but starts off; the spare-area option stays
            // disabled until the embed handler enables it.
            cbxEmbedSpectrumROM.Enabled = true;
            lblEmbedSpectrumROM.Enabled = true;
            cbxUseSpareArea.Checked = false;
            cbxUseSpareArea.Enabled = false;
            lblUseSpareArea.Enabled = false;
            // Runs while m_ignoreOptionClicks is still set, so the radio buttons it checks neither
            // refresh the display nor mark the compilation changed.
            UpdateConfigOptions();
            return Status.STATUS_OK;
        }

        private Status LoadSpectrumFileSNA(string filename)
        {
            // Same steps as the SZX loader, for .sna files.
            m_prog = new FileSnapshotSNA(filename, 0);
            // Remove initial data and return code
            m_prog.InsertReturnCode = false;
            CartridgeCreator.FileProgram.Status loadStatus;
                loadStatus = m_prog.Load(false);
            if (loadStatus != CartridgeCreator.FileProgram.Status.STATUS_OK)
            {
                return Status.STATUS_LOAD_ERROR;
            }
            cbxRAMSize.Items.Clear();
            List<string> ramSizes = m_prog.GetRAMSizes();
            foreach (string size in ramSizes)
            {
                cbxRAMSize.Items.Add(size);
            }
            cbxRAMSize.Text = m_prog.RAMSize;
            cbxRAMSize.Enabled = false;
            cbxAutorun.Items.Clear();
            cbxAutorun.Items.Add("-");
            cbxAutorun.SelectedIndex = 0;
            cbxAutorun.Enabled = false;
            cbxEmulator.Items.Clear();
            foreach (FileROMImage fileROM in m_SpectrumEmulators)
            {
                cbxEmulator.Items.Add(fileROM.Description);
            }
            if (cbxEmulator.Items.Count == 0)
            {
                cbxEmulator.Items.Add("None");
            }
            cbxEmulator.SelectedIndex = 0;
            cbxEmulator.Enabled = cbxEmulator.Items.Count > 1;
            int index = cbxEmulator.FindStringExact(m_currentEmulator);
            if (index >= 0)
            {
                cbxEmulator.SelectedIndex = index;
            }
            else
            {
                cbxEmulator.SelectedIndex = 0;
            }
            cbxEmbedSpectrumROM.Checked = false;
            cbxEmbedSpectrumROM.Enabled = true;
            lblEmbedSpectrumROM.Enabled = true;
            cbxUseSpareArea.Checked = false;
            cbxUseSpareArea.Enabled = false;
            lblUseSpareArea.Enabled = false;
            UpdateConfigOptions();
            return Status.STATUS_OK;
        }

        private Status LoadSpectrumFileZ80(string filename)
        {
            // Same as the SZX loader, except that "None" is only added when no saved emulator text
            // matched. With no ROMs loaded the combo is empty, FindStringExact returns -1, and the
            // result is the same as in the other loaders.
            m_prog = new FileSnapshotZ80(filename, 0);
            // Remove initial data and return code
            m_prog.InsertReturnCode = false;
            CartridgeCreator.FileProgram.Status loadStatus;
                loadStatus = m_prog.Load(false);
            if (loadStatus != CartridgeCreator.FileProgram.Status.STATUS_OK)
            {
                return Status.STATUS_LOAD_ERROR;
            }
            cbxRAMSize.Items.Clear();
            List<string> ramSizes = m_prog.GetRAMSizes();
            foreach (string size in ramSizes)
            {
                cbxRAMSize.Items.Add(size);
            }
            cbxRAMSize.Text = m_prog.RAMSize;
            cbxRAMSize.Enabled = false;
            cbxAutorun.Items.Clear();
            cbxAutorun.Items.Add("-");
            cbxAutorun.SelectedIndex = 0;
            cbxAutorun.Enabled = false;
            cbxEmulator.Items.Clear();
            foreach (FileROMImage fileROM in m_SpectrumEmulators)
            {
                cbxEmulator.Items.Add(fileROM.Description);
            }
            cbxEmulator.Enabled = cbxEmulator.Items.Count > 1;
            int index = cbxEmulator.FindStringExact(m_currentEmulator);
            if (index >= 0)
            {
                cbxEmulator.SelectedIndex = index;
            }
            else
            {
                if (cbxEmulator.Items.Count == 0)
                {
                    cbxEmulator.Items.Add("None");
                }
                cbxEmulator.SelectedIndex = 0;
            }
            cbxEmbedSpectrumROM.Checked = false;
            cbxEmbedSpectrumROM.Enabled = true;
            lblEmbedSpectrumROM.Enabled = true;
            cbxUseSpareArea.Checked = false;
            cbxUseSpareArea.Enabled = false;
            lblUseSpareArea.Enabled = false;
            UpdateConfigOptions();
            return Status.STATUS_OK;
        }

        private Status LoadZX80File(string filename)
        {
            // ZX80 programs keep their default return-code setting.
            m_prog = new FileZX80(filename, 0);
            CartridgeCreator.FileProgram.Status loadStatus;
            loadStatus = m_prog.Load(false);
            if (loadStatus != CartridgeCreator.FileProgram.Status.STATUS_OK)
            {
                return Status.STATUS_LOAD_ERROR;
            }
            cbxRAMSize.Items.Clear();
            List<string> ramSizes = m_prog.GetRAMSizes();
            foreach (string size in ramSizes)
            {
                cbxRAMSize.Items.Add(size);
            }
            cbxRAMSize.Text = m_prog.RAMSize;
            // Here the RAM size can be chosen when the program offers more than one; the RAM
            // handler writes the choice back and regenerates the file.
            cbxRAMSize.Enabled = ramSizes.Count > 1;
            cbxAutorun.Items.Clear();
            // The auto-run combo lists the program's line numbers and starts on the first entry.
            List<string> lineNumbers = m_prog.GetLineNumbers();
            foreach (string lineNumber in lineNumbers)
            {
                cbxAutorun.Items.Add(lineNumber);
            }
            cbxAutorun.SelectedIndex = 0;
            cbxAutorun.Enabled = true;
            cbxEmulator.Items.Clear();
            // Lists the ZX80 ROMs; "None" stands in when none loaded, which makes
            // UpdateConfigOptions report the emulator as missing and leaves every size disabled.
            foreach (FileROMImage fileROM in m_ZX80Emulators)
            {
                cbxEmulator.Items.Add(fileROM.Description);
            }
            if (cbxEmulator.Items.Count == 0)
            {
                cbxEmulator.Items.Add("None");
            }
            cbxEmulator.SelectedIndex = 0;
            cbxEmulator.Enabled = cbxEmulator.Items.Count > 1;
            int index = cbxEmulator.FindStringExact(m_currentEmulator);
            if (index >= 0)
            {
                cbxEmulator.SelectedIndex = index;
            }
            else
            {
                cbxEmulator.SelectedIndex = 0;
            }
            cbxEmbedSpectrumROM.Checked = false;
            // Embedding a Spectrum ROM does not apply to ZX80, so it is switched off, and the
            // spare-area option is offered directly.
            cbxEmbedSpectrumROM.Enabled = false;
            lblEmbedSpectrumROM.Enabled = false;
            cbxUseSpareArea.Checked = false;
            cbxUseSpareArea.Enabled = true;
            lblUseSpareArea.Enabled = true;
            UpdateConfigOptions();
            return Status.STATUS_OK;
        }

        private Status LoadZX81File(string filename)
        {
            // Same steps as the ZX80 loader, using the ZX81 ROM list.
            m_prog = new FileZX81(filename, 0);
            CartridgeCreator.FileProgram.Status loadStatus;
            loadStatus = m_prog.Load(false);
            if (loadStatus != CartridgeCreator.FileProgram.Status.STATUS_OK)
            {
                return Status.STATUS_LOAD_ERROR;
            }
            cbxRAMSize.Items.Clear();
            List<string> ramSizes = m_prog.GetRAMSizes();
            foreach (string size in ramSizes)
            {
                cbxRAMSize.Items.Add(size);
            }
            cbxRAMSize.Text = m_prog.RAMSize;
            cbxRAMSize.Enabled = ramSizes.Count > 1;
            cbxAutorun.Items.Clear();
            List<string> lineNumbers = m_prog.GetLineNumbers();
            foreach (string lineNumber in lineNumbers)
            {
                cbxAutorun.Items.Add(lineNumber);
            }
            cbxAutorun.SelectedIndex = 0;
            // Only the overlaid flag from AutoRuns is used here.
            bool overlaid;
            ((FileZX81)m_prog).AutoRuns(out overlaid);
            // Overlaid programs cannot have their autorun modified
            cbxAutorun.Enabled = !overlaid;
            cbxEmulator.Items.Clear();
            foreach (FileROMImage fileROM in m_ZX81Emulators)
            {
                cbxEmulator.Items.Add(fileROM.Description);
            }
            // As in the Z80 loader, "None" is only added when the saved emulator text was not
            // found, which always happens when the list is empty.
            cbxEmulator.Enabled = cbxEmulator.Items.Count > 1;
            int index = cbxEmulator.FindStringExact(m_currentEmulator);
            if (index >= 0)
            {
                cbxEmulator.SelectedIndex = index;
            }
            else
            {
                if (cbxEmulator.Items.Count == 0)
                {
                    cbxEmulator.Items.Add("None");
                }
                cbxEmulator.SelectedIndex = 0;
            }
            cbxEmbedSpectrumROM.Checked = false;
            cbxEmbedSpectrumROM.Enabled = false;
            lblEmbedSpectrumROM.Enabled = false;
            cbxUseSpareArea.Checked = false;
            // Embedding does not apply to ZX81, so only the spare-area option is offered.
            cbxUseSpareArea.Enabled = true;
            lblUseSpareArea.Enabled = true;
            UpdateConfigOptions();
            return Status.STATUS_OK;
        }

        private void rbn16K_CheckedChanged(object sender, EventArgs e)
        {
            // Checking one button unchecks another, so each click raises this event twice; acting
            // only on the button being checked does the work once. Programmatic changes are
            // ignored while m_ignoreOptionClicks is set.
            if (!rbn16K.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        private void rbn32K_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the 16K handler: act only when this button becomes checked.
            if (!rbn32K.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        private void rbn48K_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the 16K handler.
            if (!rbn48K.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        private void rbn64K_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the 16K handler.
            if (!rbn64K.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        private void rbn16KPageOut_CheckedChanged(object sender, EventArgs e)
        {
            // Page-out sizes only become enabled for snapshots without an embedded ROM.
            if (!rbn16KPageOut.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        private void rbn32KPageOut_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the other size handlers.
            if (!rbn32KPageOut.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        private void rbn48KPageOut_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the other size handlers.
            if (!rbn48KPageOut.Checked || m_ignoreOptionClicks)
            {
                return;
            }
            UpdateDisplay();
            ConfigurationChanged();
        }

        /// <summary>
        /// The spare-area option is only available while a Spectrum ROM is embedded. Unchecking
        /// embedding also unchecks spare area, which runs that box's own handler before this one
        /// recomputes the sizes.
        /// </summary>
        private void cbxEmbedSpectrumROM_CheckedChanged(object sender, EventArgs e)
        {
            if (m_ignoreOptionClicks)
            {
                return;
            }
            cbxUseSpareArea.Enabled = cbxEmbedSpectrumROM.Checked;
            lblUseSpareArea.Enabled = cbxEmbedSpectrumROM.Checked;
            if (!cbxEmbedSpectrumROM.Checked)
            {
                cbxUseSpareArea.Checked = false;
            }
            UpdateConfigOptions();
            ConfigurationChanged();
        }

        /// <summary>
        /// Using the spare area can change the bank count, so the available sizes are recomputed.
        /// </summary>
        private void cbxUseSpareArea_CheckedChanged(object sender, EventArgs e)
        {
            if (m_ignoreOptionClicks)
            {
                return;
            }
            UpdateConfigOptions();
            ConfigurationChanged();
        }

        /// <summary>
        /// Copies the chosen line into the program and regenerates it. Any type other than ZX81 is
        /// treated as ZX80 here; the combo is only enabled by the ZX80 and ZX81 loaders.
        /// </summary>
        private void cbxAutorun_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_ignoreOptionClicks)
            {
                return;
            }
            // Update the auto-run line number
            m_prog.AutoRunLineNumber = cbxAutorun.Text;
            if (m_prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                ((FileZX81)m_prog).GenerateFile(false);
            }
            else
            {
                ((FileZX80)m_prog).GenerateFile(false);
            }
            UpdateConfigOptions();
            ConfigurationChanged();
        }

        /// <summary>
        /// Copies the chosen RAM size into the program and regenerates it; as with auto-run, any
        /// type other than ZX81 goes the ZX80 way.
        /// </summary>
        private void cbxRAMSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_ignoreOptionClicks)
            {
                return;
            }
            // Update the RAM size
            m_prog.RAMSize = cbxRAMSize.Text;
            if (m_prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                ((FileZX81)m_prog).GenerateFile(false);
            }
            else
            {
                ((FileZX80)m_prog).GenerateFile(false);
            }
            UpdateConfigOptions();
            ConfigurationChanged();
        }

        /// <summary>
        /// Stores the emulator name on any program type, but only ZX80 and ZX81 programs are
        /// regenerated.
        /// </summary>
        private void cbxEmulator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_ignoreOptionClicks)
            {
                return;
            }
            // Update the emulator
            m_prog.EmulatorRequired = cbxEmulator.Text;
            if (m_prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                ((FileZX81)m_prog).GenerateFile(false);
            }
            else if (m_prog.Type == FileProgram.FileType.TYPE_ZX80)
            {
                ((FileZX80)m_prog).GenerateFile(false);
            }
            UpdateConfigOptions();
            ConfigurationChanged();
        }

        /// <summary>
        /// Disables all seven sizes, asks the type's bank-count routine which sizes fit, and
        /// re-enables those. It keeps the previous choice if still enabled, otherwise picks the
        /// first enabled button in a fixed order. With no program, or a failed bank count such as
        /// an emulator text of "None", every size stays disabled and Create stays off.
        /// </summary>
        private void UpdateConfigOptions()
        {
            bool[] configOptions = new bool[7];
            int numberOfBanksRequired = 0;
            int ramSize;
            int autoRunLineNumber;
            Status status = Status.STATUS_UNSUPPORTED_FILE;
            // In addition to the radio buttons the corresponding option must be selected elswhere
            rbn16K.Enabled = false;
            rbn32K.Enabled = false;
            rbn48K.Enabled = false;
            rbn64K.Enabled = false;
            rbn16KPageOut.Enabled = false;
            rbn32KPageOut.Enabled = false;
            rbn48KPageOut.Enabled = false;
            if (m_prog != null)
            {
                // Same RAM parsing as the image fetchers: "16K" gives 16384 bytes.
                string ramSizeStr = cbxRAMSize.Text.Substring(0, cbxRAMSize.Text.Length - 1);
                ramSize = (int)Convert.ToUInt32(ramSizeStr) * 1024;
                switch (m_prog.Type)
                {
                    case FileProgram.FileType.TYPE_ZX80:
                        if ((cbxAutorun.Text == "None") || !cbxAutorun.Enabled)
                        {
                            autoRunLineNumber = -1;
                        }
                        else
                        {
                            autoRunLineNumber = (int)Convert.ToUInt32(cbxAutorun.Text);
                        }
                        status = ZX80_UpdateConfigOptions(ramSize, autoRunLineNumber, ref numberOfBanksRequired, configOptions);
                        break;

                    case FileProgram.FileType.TYPE_ZX81:
                        // Keeps the program's auto-run and RAM fields in step with the combos
                        // before the address lookup and the bank count.
                        m_prog.AutoRunLineNumber = cbxAutorun.Text;
                        autoRunLineNumber = (int)((FileZX81)m_prog).GetLineNumberAddress(cbxAutorun.Text);
                        // Unnecessary but updates the .p in case the user is required to resave
                        m_prog.RAMSize = cbxRAMSize.Text;
                        status = ZX81_UpdateConfigOptions(ramSize, autoRunLineNumber, ref numberOfBanksRequired, configOptions);
                        break;

                    case FileProgram.FileType.TYPE_SNAPSHOT_SNA:
                    case FileProgram.FileType.TYPE_SNAPSHOT_Z80:
                    case FileProgram.FileType.TYPE_SNAPSHOT_SZX:
                        status = Spectrum_UpdateConfigOptions(m_prog.Type, ramSize, ref numberOfBanksRequired, configOptions);
                        break;
                }
                // Set the valid options:
                if (status == Status.STATUS_OK)
                {
                    // Save previously selected
                    bool config16Checked = rbn16K.Checked;
                    bool config32Checked = rbn32K.Checked;
                    bool config48Checked = rbn48K.Checked;
                    bool config64Checked = rbn64K.Checked;
                    bool config16PageOutChecked = rbn16KPageOut.Checked;
                    bool config32PageOutChecked = rbn32KPageOut.Checked;
                    bool config48PageOutChecked = rbn48KPageOut.Checked;
                    // Display all possible configs
                    rbn16K.Enabled = configOptions[CONFIG_16K];
                    rbn32K.Enabled = configOptions[CONFIG_32K];
                    rbn48K.Enabled = configOptions[CONFIG_48K];
                    rbn64K.Enabled = configOptions[CONFIG_64K];
                    rbn16KPageOut.Enabled = configOptions[CONFIG_16K_PAGEOUT];
                    rbn32KPageOut.Enabled = configOptions[CONFIG_32K_PAGEOUT];
                    rbn48KPageOut.Enabled = configOptions[CONFIG_48K_PAGEOUT];
                    // Restore a previous selection
                    if (rbn16K.Enabled && config16Checked)
                    {
                        rbn16K.Checked = true;
                    }
                    else if (rbn32K.Enabled && config32Checked)
                    {
                        rbn32K.Checked = true;
                    }
                    else if (rbn48K.Enabled && config48Checked)
                    {
                        rbn48K.Checked = true;
                    }
                    else if (rbn64K.Enabled && config64Checked)
                    {
                        rbn64K.Checked = true;
                    }
                    else if (rbn16KPageOut.Enabled && config16PageOutChecked)
                    {
                        rbn16KPageOut.Checked = true;
                    }
                    else if (rbn32KPageOut.Enabled && config32PageOutChecked)
                    {
                        rbn32KPageOut.Checked = true;
                    }
                    else if (rbn48KPageOut.Enabled && config48PageOutChecked)
                    {
                        rbn48KPageOut.Checked = true;
                    }
                    // No selection
                    else if (rbn16K.Enabled)
                    {
                        rbn16K.Checked = true;
                    }
                    else if (rbn32K.Enabled)
                    {
                        rbn32K.Checked = true;
                    }
                    else if (rbn48K.Enabled)
                    {
                        rbn48K.Checked = true;
                    }
                    else if (rbn16KPageOut.Enabled)
                    {
                        rbn16KPageOut.Checked = true;
                    }
                    else if (rbn32KPageOut.Enabled)
                    {
                        rbn32KPageOut.Checked = true;
                    }
                    else if (rbn48KPageOut.Enabled)
                    {
                        rbn48KPageOut.Checked = true;
                    }
                    else
                    {
                        // 64K must always work
                        rbn64K.Checked = true;
                    }
                    // Refreshes the PROM part for whichever button ended up checked.
                    UpdateDisplay();
                }
            }
        }

        private Status ZX80_UpdateConfigOptions(int ramSize, int autoRunLineNumber, ref int numberOfBanksRequired, bool[] configOptions)
        {
            // ZX80 programs only use the plain sizes. The fits are: 1 bank gives all four sizes, 2
            // banks 32K/48K/64K, 3 banks 48K/64K, 4 banks only 64K, and 5 or more none.
            for (int index = 0; index <= 6; index++)
            {
                configOptions[index] = false;
            }
            // Reloads the ROM from disk each time; an unmatched emulator text returns
            // STATUS_EMULATOR_NOT_FOUND, leaving every size off.
            FileROMImage fileROM = FindZX80Emulator(cbxEmulator.Text);
            if (fileROM == null)
            {
                return Status.STATUS_EMULATOR_NOT_FOUND;
            }
            fileROM.Load(false);
            ZX80Image zx80Image = new ZX80Image((FileZX80)m_prog, fileROM);
            CartridgeCreator.ZXC1.ZX80Image.Status status = zx80Image.DetermineBanksRequired(ramSize, autoRunLineNumber, cbxUseSpareArea.Checked, ref numberOfBanksRequired);
            if (status != CartridgeCreator.ZXC1.ZX80Image.Status.GENERATE_SUCCESS)
            {
                return Status.STATUS_UPDATE_ERROR;
            }
            configOptions[CONFIG_16K] = (numberOfBanksRequired == 1);
            configOptions[CONFIG_32K] = (numberOfBanksRequired <= 2);
            configOptions[CONFIG_48K] = (numberOfBanksRequired <= 3);
            configOptions[CONFIG_64K] = (numberOfBanksRequired <= 4);
            return Status.STATUS_OK;
        }

        private Status ZX81_UpdateConfigOptions(int ramSize, int autoRunLineNumber, ref int numberOfBanksRequired, bool[] configOptions)
        {
            ((FileZX81)m_prog).GenerateFile(false);
            for (int index = 0; index <= 6; index++)
            {
                configOptions[index] = false;
            }
            FileROMImage fileROM = FindZX81Emulator(cbxEmulator.Text);
            if (fileROM == null)
            {
                return Status.STATUS_EMULATOR_NOT_FOUND;
            }
            fileROM.Load(false);
            ZX81Image zx81Image = new ZX81Image((FileZX81)m_prog, fileROM);
            CartridgeCreator.ZXC1.ZX81Image.Status status = zx81Image.DetermineBanksRequired(ramSize, autoRunLineNumber, cbxUseSpareArea.Checked, ref numberOfBanksRequired);
            if (status != CartridgeCreator.ZXC1.ZX81Image.Status.GENERATE_SUCCESS)
            {
                return Status.STATUS_UPDATE_ERROR;
            }
            // Same bank-to-size mapping as ZX80.
            configOptions[CONFIG_16K] = (numberOfBanksRequired == 1);
            configOptions[CONFIG_32K] = (numberOfBanksRequired <= 2);
            configOptions[CONFIG_48K] = (numberOfBanksRequired <= 3);
            configOptions[CONFIG_64K] = (numberOfBanksRequired <= 4);
            return Status.STATUS_OK;
        }

        private Status Spectrum_UpdateConfigOptions(FileProgram.FileType fileType, int ramSize, ref int numberOfBanksRequired, bool[] configOptions)
        {
            // Without an embedded ROM only the page-out sizes apply: 1 bank gives 16K/32K/48K, 2
            // banks 32K/48K, 3 banks 48K, and 4 banks none. With embedding the plain 32K/48K/64K
            // apply, and 16K only when the spare area is also used and one bank is enough.
            for (int index = 0; index <= 6; index++)
            {
                configOptions[index] = false;
            }
            FileROMImage fileROM = FindSpectrumEmulator(cbxEmulator.Text);
            if (fileROM == null)
            {
                return Status.STATUS_EMULATOR_NOT_FOUND;
            }
            fileROM.Load(false);
            SpectrumImage spectrumImage = new SpectrumImage(m_prog, fileROM);
            CartridgeCreator.ZXC1.SpectrumImage.Status status = spectrumImage.DetermineBanksRequired(fileType, ramSize, cbxEmbedSpectrumROM.Checked, cbxUseSpareArea.Checked, ref numberOfBanksRequired);
            if (status != CartridgeCreator.ZXC1.SpectrumImage.Status.GENERATE_SUCCESS)
            {
                return Status.STATUS_UPDATE_ERROR;
            }
            if (!cbxEmbedSpectrumROM.Checked)
            {
                configOptions[CONFIG_16K_PAGEOUT] = (numberOfBanksRequired == 1);
                configOptions[CONFIG_32K_PAGEOUT] = (numberOfBanksRequired <= 2);
                configOptions[CONFIG_48K_PAGEOUT] = (numberOfBanksRequired <= 3);
            }
            else
            {
                configOptions[CONFIG_32K] = (numberOfBanksRequired <= 2);
                configOptions[CONFIG_48K] = (numberOfBanksRequired <= 3);
                configOptions[CONFIG_64K] = (numberOfBanksRequired <= 4);
                if (cbxUseSpareArea.Checked)
                {
                    configOptions[CONFIG_16K] = (numberOfBanksRequired== 1);
                }
            }
            return Status.STATUS_OK;
        }

        /// <summary>
        /// The label is enabled and disabled together with its checkbox, so clicking the text works
        /// only while the option is available; the toggle raises CheckedChanged just like a click
        /// on the box.
        /// </summary>
        private void lblEmbedSpectrumROM_Click(object sender, EventArgs e)
        {
            cbxEmbedSpectrumROM.Checked = !cbxEmbedSpectrumROM.Checked;
        }

        /// <summary>
        /// Same as the embed label, for the spare-area option.
        /// </summary>
        private void lblUseSpareArea_Click(object sender, EventArgs e)
        {
            cbxUseSpareArea.Checked = !cbxUseSpareArea.Checked;
        }

        /// <summary>
        /// Return whether the flash PROM construction method for this device should be disabled within this application
        /// </summary>
        /// <returns>TRUE implies the flash PROM construction should not be used; FALSE it's OK</returns>
        public bool FlashPROM()
        {
            // Always false, so flash-PROM construction stays allowed for this board.
            return false;
        }

        private void cbxAutorun_Enter(object sender, EventArgs e)
        {
            // Highlights the combo while it has focus; Leave restores the normal window colour.
            cbxAutorun.BackColor = System.Drawing.SystemColors.Info;
        }

        private void cbxAutorun_Leave(object sender, EventArgs e)
        {
            cbxAutorun.BackColor = System.Drawing.SystemColors.Window;
        }

        private void cbxEmulator_Enter(object sender, EventArgs e)
        {
            // Same focus highlight for the emulator combo.
            cbxEmulator.BackColor = System.Drawing.SystemColors.Info;
        }

        private void cbxEmulator_Leave(object sender, EventArgs e)
        {
            cbxEmulator.BackColor = System.Drawing.SystemColors.Window;
        }

        private void cbxRAMSize_Enter(object sender, EventArgs e)
        {
            // Same focus highlight for the RAM combo.
            cbxRAMSize.BackColor = System.Drawing.SystemColors.Info;
        }

        private void cbxRAMSize_Leave(object sender, EventArgs e)
        {
            cbxRAMSize.BackColor = System.Drawing.SystemColors.Window;
        }

        /// <summary>
        /// Get or set the directory last used for export
        /// </summary>
        public string GetExportDirectory
        {
            get
            {
                // The folder is kept on the host form, so it persists across board switches; only
                // ExportCompilation sets it, through the private setter.
                return m_mainForm.m_FileAndDirectoriesSpectrum.m_lastExportCompilationDirectory;
            }
            private set
            {
                m_mainForm.m_FileAndDirectoriesSpectrum.m_lastExportCompilationDirectory = value;
            }
        }

        /// <summary>
        /// Get compilation name
        /// </summary>
        public string GetCompilationName
        {
            // Still "New Compilation.zxc" when nothing has been saved, and that file normally does
            // not exist, so ExportCompilation fails with "not found".
            get { return m_mainForm.m_FileAndDirectoriesSpectrum.m_lastCompilationName; }
        }

        /// <summary>
        /// Export all the files in this compilation
        /// </summary>
        /// <param name="zipFilePath">The path of the zip file to create</param>
        /// <returns>True if export is successful, otherwise false</returns>
        public bool ExportCompilation(string zipFilePath, out string errorMessage)
        {
            // Zips the saved compilation file from disk, not the controls, so unsaved edits are
            // not exported. Each program file goes into a publisher\title folder and the XML paths
            // are rewritten to match; the rewritten XML is added under the zip's own base name
            // with a .zxc extension.
            errorMessage = null;
            zipFilePath = FileNameHelper.AppendComputerCartridgeInfo(zipFilePath, "Spectrum", "ZXC1", m_mainForm.m_appendFilenameInfo);
            string zipDirectoryPath = Path.GetDirectoryName(zipFilePath);
            // The folder is remembered even when the export fails later.
            GetExportDirectory = zipDirectoryPath;

            string compilationZipName = Path.GetFileNameWithoutExtension(zipFilePath) + ".zxc";

            string compFilePath = GetCompilationName;
            string compFileDir = Path.GetDirectoryName(compFilePath);
            if (!File.Exists(compFilePath))
            {
                errorMessage = "Compilation file not found:\n" + compFilePath;
                return false;
            }

            try
            {
                // Disposing the ZipFile when the block ends, including on an exception, releases
                // it; only Save writes the archive to disk.
                using (ZipFile zip = new ZipFile())
                {
                    // Read in programs information from the compilation and be sure to use their new location
                    XDocument compXml = XDocument.Load(compFilePath);
                    foreach (XElement progNode in compXml.Descendants("program"))
                    {
                        // Get the old program file path so we can load it
                        XElement oldFilePath = progNode.Element("filePath");

                        string oldFileName = oldFilePath.Value;
                        string cleanOldFileName = Path.GetFileName(oldFileName);
                        // Relative paths are resolved against the compilation's own folder, as
                        // VerifyFilePath does when loading.
                        string fullApplicationPath = FilePathHelper.GetFullFilePath(oldFileName, compFileDir);
                        // SaveConfiguration writes no title, publisher or year, so they come from
                        // the one loaded program, which is the saved one since export needs a
                        // saved compilation.
                        string title = m_prog.Title;

                        // The publisher is made into a valid folder name; an empty result becomes
                        // "UNKNOWN".
                        string publisher = FilePathHelper.MakeValidFolderName(m_prog.Publisher);
                        if (string.IsNullOrEmpty(publisher)) publisher = "UNKNOWN";
                        // Example: publisher "", title "Game", year "1982" gives the folder
                        // "UNKNOWN\Game [1982]".
                        string programPath = string.Format("{0}\\{1}", publisher, title);

                        if (!string.IsNullOrEmpty(m_prog.Year))
                        {
                            programPath += " [" + m_prog.Year + "]";
                        }

                        // Add to zip file
                        zip.AddFile(fullApplicationPath, programPath);
                        // Only the in-memory XML changes; the compilation on disk keeps its
                        // original paths.
                        oldFilePath.Value = programPath + "\\" + cleanOldFileName;

                        // Add the colour file if present
                        XElement colourFilePath = progNode.Element("colourFile");
                        // colourFile and charactersFile are optional; an element that is absent or
                        // blank is skipped, and one that is present is copied like the program
                        // file.
                        if (colourFilePath != null && !string.IsNullOrWhiteSpace(colourFilePath.Value))
                        {
                            string oldColourFileName = colourFilePath.Value;
                            string cleanOldColourFileName = Path.GetFileName(oldColourFileName);
                            string fullColourPath = FilePathHelper.GetFullFilePath(oldColourFileName, compFileDir);
                            zip.AddFile(fullColourPath, programPath);
                            colourFilePath.Value = programPath + "\\" + cleanOldColourFileName;
                        }

                        // Add the characters file if present
                        XElement charactersFilePath = progNode.Element("charactersFile");
                        if (charactersFilePath != null && !string.IsNullOrWhiteSpace(charactersFilePath.Value))
                        {
                            string oldCharactersFileName = charactersFilePath.Value;
                            string cleanOldCharactersFileName = Path.GetFileName(oldCharactersFileName);
                            string fullCharactersPath = FilePathHelper.GetFullFilePath(oldCharactersFileName, compFileDir);
                            zip.AddFile(fullCharactersPath, programPath);
                            charactersFilePath.Value = programPath + "\\" + cleanOldCharactersFileName;
                        }
                    }


                    // Update the compilation (the contents have been updated above with only it's program paths modified but still relative)                    
                    string xmlStr = (compXml.Declaration != null ? compXml.Declaration.ToString() + "\r\n" : "") + compXml.ToString();
                    // Added from the string, so the zip gets the rewritten paths without a
                    // temporary file.
                    zip.AddEntry(compilationZipName, xmlStr);

                    zip.Save(zipFilePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing program file or a write error, ends the export
                // with the exception text and false.
                errorMessage = "Export failed:\n" + ex.Message;
                return false;
            }
            return true;
        }
    }
}
