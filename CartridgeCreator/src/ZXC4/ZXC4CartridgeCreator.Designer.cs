namespace CartridgeCreator.ZXC4
{
    partial class ZXC4CartridgeCreator
    {
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpCartridgeDetails = new System.Windows.Forms.GroupBox();
            this.lblCartridgeTitle = new System.Windows.Forms.Label();
            this.tbxCartridgeTitle = new System.Windows.Forms.TextBox();
            this.lblStartup = new System.Windows.Forms.Label();
            this.cbxStartup = new System.Windows.Forms.ComboBox();
            this.lblMemoryType = new System.Windows.Forms.Label();
            this.cbxMemoryType = new System.Windows.Forms.ComboBox();
            this.lblIncludeFlash = new System.Windows.Forms.Label();
            this.cbxIncludeFlash = new System.Windows.Forms.ComboBox();
            this.lblIncludeChars = new System.Windows.Forms.Label();
            this.cbxIncludeChars = new System.Windows.Forms.ComboBox();
            this.lblNumberOfPrograms = new System.Windows.Forms.Label();
            this.tbxNumberOfPrograms = new System.Windows.Forms.TextBox();
            this.lblMinPROM = new System.Windows.Forms.Label();
            this.tbxMinPROM = new System.Windows.Forms.TextBox();
            this.lblMenu = new System.Windows.Forms.Label();
            this.tbxMenu = new System.Windows.Forms.TextBox();
            this.lblPrograms = new System.Windows.Forms.Label();
            this.tbxPrograms = new System.Windows.Forms.TextBox();
            this.lblFlash = new System.Windows.Forms.Label();
            this.tbxFlash = new System.Windows.Forms.TextBox();
            this.lblFree = new System.Windows.Forms.Label();
            this.tbxFree = new System.Windows.Forms.TextBox();
            this.lblListTitle = new System.Windows.Forms.Label();
            this.lblListType = new System.Windows.Forms.Label();
            this.lblFileRAM = new System.Windows.Forms.Label();
            this.lblFilePublisher = new System.Windows.Forms.Label();
            this.lstFiles = new System.Windows.Forms.ListView();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblListFile = new System.Windows.Forms.Label();
            this.grpProgramDetails = new System.Windows.Forms.GroupBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.tbxTitle = new System.Windows.Forms.TextBox();
            this.lblPublisher = new System.Windows.Forms.Label();
            this.tbxPublisher = new System.Windows.Forms.TextBox();
            this.lblReference = new System.Windows.Forms.Label();
            this.tbxReference = new System.Windows.Forms.TextBox();
            this.lblYear = new System.Windows.Forms.Label();
            this.cbxYear = new System.Windows.Forms.ComboBox();
            this.lblType = new System.Windows.Forms.Label();
            this.tbxType = new System.Windows.Forms.TextBox();
            this.lblRAM = new System.Windows.Forms.Label();
            this.cbxRAMSize = new System.Windows.Forms.ComboBox();
            this.lblAutorun = new System.Windows.Forms.Label();
            this.cbxAutorun = new System.Windows.Forms.ComboBox();
            this.lblPagingLocked = new System.Windows.Forms.Label();
            this.cbxPagingLocked = new System.Windows.Forms.ComboBox();
            this.lblPause = new System.Windows.Forms.Label();
            this.cbxPause = new System.Windows.Forms.ComboBox();
            this.lblEmulator = new System.Windows.Forms.Label();
            this.cbxEmulator = new System.Windows.Forms.ComboBox();
            this.lblVisibleInMenu = new System.Windows.Forms.Label();
            this.cbxVisibleInMenu = new System.Windows.Forms.ComboBox();
            this.lblColourFile = new System.Windows.Forms.Label();
            this.tbxColourFile = new System.Windows.Forms.TextBox();
            this.btnColourFile = new System.Windows.Forms.Button();
            this.btnClearColourFile = new System.Windows.Forms.Button();
            this.lblCharactersFile = new System.Windows.Forms.Label();
            this.tbxCharactersFile = new System.Windows.Forms.TextBox();
            this.btnCharactersFile = new System.Windows.Forms.Button();
            this.btnClearCharactersFile = new System.Windows.Forms.Button();
            this.lblFile = new System.Windows.Forms.Label();
            this.tbxFile = new System.Windows.Forms.TextBox();
            this.lblFileProgram = new System.Windows.Forms.Label();
            this.tbxFileProgram = new System.Windows.Forms.TextBox();
            this.lblFileMenu = new System.Windows.Forms.Label();
            this.tbxFileMenu = new System.Windows.Forms.TextBox();
            this.lblFilePaging = new System.Windows.Forms.Label();
            this.tbxFilePaging = new System.Windows.Forms.TextBox();
            this.lblFileDead = new System.Windows.Forms.Label();
            this.tbxFileDead = new System.Windows.Forms.TextBox();
            this.browseFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.grpCartridgeDetails.SuspendLayout();
            this.grpProgramDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpCartridgeDetails
            // 
            this.grpCartridgeDetails.Controls.Add(this.lblCartridgeTitle);
            this.grpCartridgeDetails.Controls.Add(this.tbxCartridgeTitle);
            this.grpCartridgeDetails.Controls.Add(this.lblStartup);
            this.grpCartridgeDetails.Controls.Add(this.cbxStartup);
            this.grpCartridgeDetails.Controls.Add(this.lblMemoryType);
            this.grpCartridgeDetails.Controls.Add(this.cbxMemoryType);
            this.grpCartridgeDetails.Controls.Add(this.lblIncludeFlash);
            this.grpCartridgeDetails.Controls.Add(this.cbxIncludeFlash);
            this.grpCartridgeDetails.Controls.Add(this.lblIncludeChars);
            this.grpCartridgeDetails.Controls.Add(this.cbxIncludeChars);
            this.grpCartridgeDetails.Controls.Add(this.lblNumberOfPrograms);
            this.grpCartridgeDetails.Controls.Add(this.tbxNumberOfPrograms);
            this.grpCartridgeDetails.Controls.Add(this.lblMinPROM);
            this.grpCartridgeDetails.Controls.Add(this.tbxMinPROM);
            this.grpCartridgeDetails.Controls.Add(this.lblMenu);
            this.grpCartridgeDetails.Controls.Add(this.tbxMenu);
            this.grpCartridgeDetails.Controls.Add(this.lblPrograms);
            this.grpCartridgeDetails.Controls.Add(this.tbxPrograms);
            this.grpCartridgeDetails.Controls.Add(this.lblFlash);
            this.grpCartridgeDetails.Controls.Add(this.tbxFlash);
            this.grpCartridgeDetails.Controls.Add(this.lblFree);
            this.grpCartridgeDetails.Controls.Add(this.tbxFree);
            this.grpCartridgeDetails.Location = new System.Drawing.Point(7, 4);
            this.grpCartridgeDetails.Name = "grpCartridgeDetails";
            this.grpCartridgeDetails.Size = new System.Drawing.Size(995, 76);
            this.grpCartridgeDetails.TabIndex = 1;
            this.grpCartridgeDetails.TabStop = false;
            this.grpCartridgeDetails.Text = "Cartridge Configuration";
            // 
            // lblCartridgeTitle
            // 
            this.lblCartridgeTitle.AutoSize = true;
            this.lblCartridgeTitle.Location = new System.Drawing.Point(12, 22);
            this.lblCartridgeTitle.Name = "lblCartridgeTitle";
            this.lblCartridgeTitle.Size = new System.Drawing.Size(71, 13);
            this.lblCartridgeTitle.TabIndex = 0;
            this.lblCartridgeTitle.Text = "Cartridge Title";
            // 
            // tbxCartridgeTitle
            // 
            this.tbxCartridgeTitle.Location = new System.Drawing.Point(120, 19);
            this.tbxCartridgeTitle.MaxLength = 32;
            this.tbxCartridgeTitle.Name = "tbxCartridgeTitle";
            this.tbxCartridgeTitle.Size = new System.Drawing.Size(180, 20);
            this.tbxCartridgeTitle.TabIndex = 1;
            this.tbxCartridgeTitle.Enter += new System.EventHandler(this.tbxCartridgeTitle_Enter);
            this.tbxCartridgeTitle.Leave += new System.EventHandler(this.tbxCartridgeTitle_Leave);
            this.tbxCartridgeTitle.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxCartridgeTitle_KeyPress);
            this.tbxCartridgeTitle.TextChanged += new System.EventHandler(this.tbxCartridgeTitle_TextChanged);
            // 
            // lblStartup
            // 
            this.lblStartup.AutoSize = true;
            this.lblStartup.Location = new System.Drawing.Point(314, 22);
            this.lblStartup.Name = "lblStartup";
            this.lblStartup.Size = new System.Drawing.Size(44, 13);
            this.lblStartup.TabIndex = 2;
            this.lblStartup.Text = "Start-Up";
            // 
            // cbxStartup
            // 
            this.cbxStartup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxStartup.FormattingEnabled = true;
            this.cbxStartup.Items.AddRange(new object[] {
            "Auto",
            "Menu"});
            this.cbxStartup.Location = new System.Drawing.Point(402, 19);
            this.cbxStartup.Name = "cbxStartup";
            this.cbxStartup.Size = new System.Drawing.Size(65, 21);
            this.cbxStartup.TabIndex = 3;
            this.cbxStartup.Enter += new System.EventHandler(this.cbxStartup_Enter);
            this.cbxStartup.Leave += new System.EventHandler(this.cbxStartup_Leave);
            this.cbxStartup.SelectedIndexChanged += new System.EventHandler(this.cbxStartup_SelectedIndexChanged);
            // 
            // lblMemoryType
            // 
            this.lblMemoryType.AutoSize = true;
            this.lblMemoryType.Location = new System.Drawing.Point(481, 22);
            this.lblMemoryType.Name = "lblMemoryType";
            this.lblMemoryType.Size = new System.Drawing.Size(71, 13);
            this.lblMemoryType.TabIndex = 4;
            this.lblMemoryType.Text = "Memory Type";
            // 
            // cbxMemoryType
            // 
            this.cbxMemoryType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMemoryType.FormattingEnabled = true;
            this.cbxMemoryType.Items.AddRange(new object[] {
            "FLASH"});
            this.cbxMemoryType.Location = new System.Drawing.Point(569, 19);
            this.cbxMemoryType.Name = "cbxMemoryType";
            this.cbxMemoryType.Size = new System.Drawing.Size(65, 21);
            this.cbxMemoryType.TabIndex = 5;
            this.cbxMemoryType.Enter += new System.EventHandler(this.cbxMemoryType_Enter);
            this.cbxMemoryType.Leave += new System.EventHandler(this.cbxMemoryType_Leave);
            this.cbxMemoryType.SelectedIndexChanged += new System.EventHandler(this.cbxMemoryType_SelectedIndexChanged);
            // 
            // lblIncludeFlash
            // 
            this.lblIncludeFlash.AutoSize = true;
            this.lblIncludeFlash.Location = new System.Drawing.Point(648, 22);
            this.lblIncludeFlash.Name = "lblIncludeFlash";
            this.lblIncludeFlash.Size = new System.Drawing.Size(101, 13);
            this.lblIncludeFlash.TabIndex = 6;
            this.lblIncludeFlash.Text = "Include Programmer";
            // 
            // cbxIncludeFlash
            // 
            this.cbxIncludeFlash.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxIncludeFlash.FormattingEnabled = true;
            this.cbxIncludeFlash.Items.AddRange(new object[] {
            "No",
            "Hidden",
            "In Menu"});
            this.cbxIncludeFlash.Location = new System.Drawing.Point(754, 19);
            this.cbxIncludeFlash.Name = "cbxIncludeFlash";
            this.cbxIncludeFlash.Size = new System.Drawing.Size(75, 21);
            this.cbxIncludeFlash.TabIndex = 7;
            this.cbxIncludeFlash.Enter += new System.EventHandler(this.cbxIncludeFlash_Enter);
            this.cbxIncludeFlash.Leave += new System.EventHandler(this.cbxIncludeFlash_Leave);
            this.cbxIncludeFlash.SelectedIndexChanged += new System.EventHandler(this.cbxIncludeFlash_SelectedIndexChanged);
            // 
            // lblIncludeChars
            // 
            this.lblIncludeChars.AutoSize = true;
            this.lblIncludeChars.Location = new System.Drawing.Point(843, 22);
            this.lblIncludeChars.Name = "lblIncludeChars";
            this.lblIncludeChars.Size = new System.Drawing.Size(70, 13);
            this.lblIncludeChars.TabIndex = 8;
            this.lblIncludeChars.Text = "Include Chars";
            // 
            // cbxIncludeChars
            // 
            this.cbxIncludeChars.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxIncludeChars.Enabled = false;
            this.cbxIncludeChars.FormattingEnabled = true;
            this.cbxIncludeChars.Items.AddRange(new object[] {
            "No",
            "Yes"});
            this.cbxIncludeChars.Location = new System.Drawing.Point(920, 19);
            this.cbxIncludeChars.Name = "cbxIncludeChars";
            this.cbxIncludeChars.Size = new System.Drawing.Size(65, 21);
            this.cbxIncludeChars.TabIndex = 9;
            this.cbxIncludeChars.SelectedIndexChanged += new System.EventHandler(this.cbxIncludeChars_SelectedIndexChanged);
            // 
            // lblNumberOfPrograms
            // 
            this.lblNumberOfPrograms.AutoSize = true;
            this.lblNumberOfPrograms.Location = new System.Drawing.Point(12, 49);
            this.lblNumberOfPrograms.Name = "lblNumberOfPrograms";
            this.lblNumberOfPrograms.Size = new System.Drawing.Size(103, 13);
            this.lblNumberOfPrograms.TabIndex = 10;
            this.lblNumberOfPrograms.Text = "Number of Programs";
            // 
            // tbxNumberOfPrograms
            // 
            this.tbxNumberOfPrograms.Location = new System.Drawing.Point(120, 46);
            this.tbxNumberOfPrograms.Name = "tbxNumberOfPrograms";
            this.tbxNumberOfPrograms.ReadOnly = true;
            this.tbxNumberOfPrograms.Size = new System.Drawing.Size(35, 20);
            this.tbxNumberOfPrograms.TabIndex = 11;
            this.tbxNumberOfPrograms.TabStop = false;
            this.tbxNumberOfPrograms.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblMinPROM
            // 
            this.lblMinPROM.AutoSize = true;
            this.lblMinPROM.Location = new System.Drawing.Point(163, 49);
            this.lblMinPROM.Name = "lblMinPROM";
            this.lblMinPROM.Size = new System.Drawing.Size(82, 13);
            this.lblMinPROM.TabIndex = 12;
            this.lblMinPROM.Text = "Minimum PROM";
            // 
            // tbxMinPROM
            // 
            this.tbxMinPROM.Location = new System.Drawing.Point(245, 46);
            this.tbxMinPROM.Name = "tbxMinPROM";
            this.tbxMinPROM.ReadOnly = true;
            this.tbxMinPROM.Size = new System.Drawing.Size(55, 20);
            this.tbxMinPROM.TabIndex = 13;
            this.tbxMinPROM.TabStop = false;
            this.tbxMinPROM.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblMenu
            // 
            this.lblMenu.AutoSize = true;
            this.lblMenu.Location = new System.Drawing.Point(314, 49);
            this.lblMenu.Name = "lblMenu";
            this.lblMenu.Size = new System.Drawing.Size(33, 13);
            this.lblMenu.TabIndex = 14;
            this.lblMenu.Text = "Menu";
            // 
            // tbxMenu
            // 
            this.tbxMenu.Location = new System.Drawing.Point(402, 46);
            this.tbxMenu.Name = "tbxMenu";
            this.tbxMenu.ReadOnly = true;
            this.tbxMenu.Size = new System.Drawing.Size(65, 20);
            this.tbxMenu.TabIndex = 15;
            this.tbxMenu.TabStop = false;
            this.tbxMenu.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblPrograms
            // 
            this.lblPrograms.AutoSize = true;
            this.lblPrograms.Location = new System.Drawing.Point(481, 49);
            this.lblPrograms.Name = "lblPrograms";
            this.lblPrograms.Size = new System.Drawing.Size(51, 13);
            this.lblPrograms.TabIndex = 16;
            this.lblPrograms.Text = "Programs";
            // 
            // tbxPrograms
            // 
            this.tbxPrograms.Location = new System.Drawing.Point(569, 46);
            this.tbxPrograms.Name = "tbxPrograms";
            this.tbxPrograms.ReadOnly = true;
            this.tbxPrograms.Size = new System.Drawing.Size(65, 20);
            this.tbxPrograms.TabIndex = 17;
            this.tbxPrograms.TabStop = false;
            this.tbxPrograms.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFlash
            // 
            this.lblFlash.AutoSize = true;
            this.lblFlash.Location = new System.Drawing.Point(648, 49);
            this.lblFlash.Name = "lblFlash";
            this.lblFlash.Size = new System.Drawing.Size(64, 13);
            this.lblFlash.TabIndex = 18;
            this.lblFlash.Text = "Programmer";
            // 
            // tbxFlash
            // 
            this.tbxFlash.Location = new System.Drawing.Point(754, 46);
            this.tbxFlash.Name = "tbxFlash";
            this.tbxFlash.ReadOnly = true;
            this.tbxFlash.Size = new System.Drawing.Size(75, 20);
            this.tbxFlash.TabIndex = 19;
            this.tbxFlash.TabStop = false;
            this.tbxFlash.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFree
            // 
            this.lblFree.AutoSize = true;
            this.lblFree.Location = new System.Drawing.Point(843, 49);
            this.lblFree.Name = "lblFree";
            this.lblFree.Size = new System.Drawing.Size(28, 13);
            this.lblFree.TabIndex = 20;
            this.lblFree.Text = "Free";
            // 
            // tbxFree
            // 
            this.tbxFree.Location = new System.Drawing.Point(920, 46);
            this.tbxFree.Name = "tbxFree";
            this.tbxFree.ReadOnly = true;
            this.tbxFree.Size = new System.Drawing.Size(65, 20);
            this.tbxFree.TabIndex = 21;
            this.tbxFree.TabStop = false;
            this.tbxFree.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblListTitle
            // 
            this.lblListTitle.AutoSize = true;
            this.lblListTitle.Location = new System.Drawing.Point(14, 84);
            this.lblListTitle.Name = "lblListTitle";
            this.lblListTitle.Size = new System.Drawing.Size(26, 13);
            this.lblListTitle.TabIndex = 3;
            this.lblListTitle.Text = "Title";
            // 
            // lblListType
            // 
            this.lblListType.AutoSize = true;
            this.lblListType.Location = new System.Drawing.Point(269, 84);
            this.lblListType.Name = "lblListType";
            this.lblListType.Size = new System.Drawing.Size(30, 13);
            this.lblListType.TabIndex = 4;
            this.lblListType.Text = "Type";
            // 
            // lblFileRAM
            // 
            this.lblFileRAM.AutoSize = true;
            this.lblFileRAM.Location = new System.Drawing.Point(347, 84);
            this.lblFileRAM.Name = "lblFileRAM";
            this.lblFileRAM.Size = new System.Drawing.Size(29, 13);
            this.lblFileRAM.TabIndex = 5;
            this.lblFileRAM.Text = "RAM";
            // 
            // lblFilePublisher
            // 
            this.lblFilePublisher.AutoSize = true;
            this.lblFilePublisher.Location = new System.Drawing.Point(394, 84);
            this.lblFilePublisher.Name = "lblFilePublisher";
            this.lblFilePublisher.Size = new System.Drawing.Size(49, 13);
            this.lblFilePublisher.TabIndex = 6;
            this.lblFilePublisher.Text = "Publisher";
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
            this.lstFiles.Location = new System.Drawing.Point(7, 100);
            this.lstFiles.MultiSelect = false;
            this.lstFiles.Name = "lstFiles";
            this.lstFiles.Size = new System.Drawing.Size(995, 267);
            this.lstFiles.TabIndex = 0;
            this.lstFiles.UseCompatibleStateImageBehavior = false;
            this.lstFiles.View = System.Windows.Forms.View.Details;
            this.lstFiles.SelectedIndexChanged += new System.EventHandler(this.lstFiles_SelectedIndexChanged);
            this.lstFiles.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lstFiles_ItemDrag);
            this.lstFiles.DragEnter += new System.Windows.Forms.DragEventHandler(this.lstFiles_DragEnter);
            this.lstFiles.DragOver += new System.Windows.Forms.DragEventHandler(this.lstFiles_DragOver);
            this.lstFiles.DragDrop += new System.Windows.Forms.DragEventHandler(this.lstFiles_DragDrop);
            this.lstFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstFiles_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(615, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(28, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Year";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(682, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Reference";
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(773, 84);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(26, 13);
            this.lblSize.TabIndex = 9;
            this.lblSize.Text = "Size";
            // 
            // lblListFile
            // 
            this.lblListFile.AutoSize = true;
            this.lblListFile.Location = new System.Drawing.Point(819, 84);
            this.lblListFile.Name = "lblListFile";
            this.lblListFile.Size = new System.Drawing.Size(23, 13);
            this.lblListFile.TabIndex = 10;
            this.lblListFile.Text = "File";
            // 
            // grpProgramDetails
            // 
            this.grpProgramDetails.Controls.Add(this.lblTitle);
            this.grpProgramDetails.Controls.Add(this.tbxTitle);
            this.grpProgramDetails.Controls.Add(this.lblPublisher);
            this.grpProgramDetails.Controls.Add(this.tbxPublisher);
            this.grpProgramDetails.Controls.Add(this.lblReference);
            this.grpProgramDetails.Controls.Add(this.tbxReference);
            this.grpProgramDetails.Controls.Add(this.lblYear);
            this.grpProgramDetails.Controls.Add(this.cbxYear);
            this.grpProgramDetails.Controls.Add(this.lblType);
            this.grpProgramDetails.Controls.Add(this.tbxType);
            this.grpProgramDetails.Controls.Add(this.lblRAM);
            this.grpProgramDetails.Controls.Add(this.cbxRAMSize);
            this.grpProgramDetails.Controls.Add(this.lblAutorun);
            this.grpProgramDetails.Controls.Add(this.cbxAutorun);
            this.grpProgramDetails.Controls.Add(this.lblPagingLocked);
            this.grpProgramDetails.Controls.Add(this.cbxPagingLocked);
            this.grpProgramDetails.Controls.Add(this.lblPause);
            this.grpProgramDetails.Controls.Add(this.cbxPause);
            this.grpProgramDetails.Controls.Add(this.lblEmulator);
            this.grpProgramDetails.Controls.Add(this.cbxEmulator);
            this.grpProgramDetails.Controls.Add(this.lblVisibleInMenu);
            this.grpProgramDetails.Controls.Add(this.cbxVisibleInMenu);
            this.grpProgramDetails.Controls.Add(this.lblColourFile);
            this.grpProgramDetails.Controls.Add(this.tbxColourFile);
            this.grpProgramDetails.Controls.Add(this.btnColourFile);
            this.grpProgramDetails.Controls.Add(this.btnClearColourFile);
            this.grpProgramDetails.Controls.Add(this.lblCharactersFile);
            this.grpProgramDetails.Controls.Add(this.tbxCharactersFile);
            this.grpProgramDetails.Controls.Add(this.btnCharactersFile);
            this.grpProgramDetails.Controls.Add(this.btnClearCharactersFile);
            this.grpProgramDetails.Controls.Add(this.lblFile);
            this.grpProgramDetails.Controls.Add(this.tbxFile);
            this.grpProgramDetails.Controls.Add(this.lblFileProgram);
            this.grpProgramDetails.Controls.Add(this.tbxFileProgram);
            this.grpProgramDetails.Controls.Add(this.lblFileMenu);
            this.grpProgramDetails.Controls.Add(this.tbxFileMenu);
            this.grpProgramDetails.Controls.Add(this.lblFilePaging);
            this.grpProgramDetails.Controls.Add(this.tbxFilePaging);
            this.grpProgramDetails.Controls.Add(this.lblFileDead);
            this.grpProgramDetails.Controls.Add(this.tbxFileDead);
            this.grpProgramDetails.Location = new System.Drawing.Point(7, 373);
            this.grpProgramDetails.Name = "grpProgramDetails";
            this.grpProgramDetails.Size = new System.Drawing.Size(995, 129);
            this.grpProgramDetails.TabIndex = 2;
            this.grpProgramDetails.TabStop = false;
            this.grpProgramDetails.Text = "Program Details";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(12, 22);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(26, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Title";
            // 
            // tbxTitle
            // 
            this.tbxTitle.Location = new System.Drawing.Point(120, 19);
            this.tbxTitle.MaxLength = 32;
            this.tbxTitle.Name = "tbxTitle";
            this.tbxTitle.Size = new System.Drawing.Size(180, 20);
            this.tbxTitle.TabIndex = 1;
            this.tbxTitle.Enter += new System.EventHandler(this.tbxTitle_Enter);
            this.tbxTitle.Leave += new System.EventHandler(this.tbxTitle_Leave);
            this.tbxTitle.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxTitle_KeyPress);
            this.tbxTitle.TextChanged += new System.EventHandler(this.tbxTitle_TextChanged);
            // 
            // lblPublisher
            // 
            this.lblPublisher.AutoSize = true;
            this.lblPublisher.Location = new System.Drawing.Point(314, 22);
            this.lblPublisher.Name = "lblPublisher";
            this.lblPublisher.Size = new System.Drawing.Size(49, 13);
            this.lblPublisher.TabIndex = 2;
            this.lblPublisher.Text = "Publisher";
            // 
            // tbxPublisher
            // 
            this.tbxPublisher.Location = new System.Drawing.Point(402, 19);
            this.tbxPublisher.MaxLength = 26;
            this.tbxPublisher.Name = "tbxPublisher";
            this.tbxPublisher.Size = new System.Drawing.Size(232, 20);
            this.tbxPublisher.TabIndex = 3;
            this.tbxPublisher.Enter += new System.EventHandler(this.tbxPublisher_Enter);
            this.tbxPublisher.Leave += new System.EventHandler(this.tbxPublisher_Leave);
            this.tbxPublisher.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxPublisher_KeyPress);
            this.tbxPublisher.TextChanged += new System.EventHandler(this.tbxPublisher_TextChanged);
            // 
            // lblReference
            // 
            this.lblReference.AutoSize = true;
            this.lblReference.Location = new System.Drawing.Point(648, 22);
            this.lblReference.Name = "lblReference";
            this.lblReference.Size = new System.Drawing.Size(54, 13);
            this.lblReference.TabIndex = 4;
            this.lblReference.Text = "Reference";
            // 
            // tbxReference
            // 
            this.tbxReference.Location = new System.Drawing.Point(754, 19);
            this.tbxReference.Name = "tbxReference";
            this.tbxReference.Size = new System.Drawing.Size(75, 20);
            this.tbxReference.TabIndex = 5;
            this.tbxReference.Enter += new System.EventHandler(this.tbxReference_Enter);
            this.tbxReference.Leave += new System.EventHandler(this.tbxReference_Leave);
            this.tbxReference.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxReference_KeyPress);
            this.tbxReference.TextChanged += new System.EventHandler(this.tbxReference_TextChanged);
            // 
            // lblYear
            // 
            this.lblYear.AutoSize = true;
            this.lblYear.Location = new System.Drawing.Point(843, 22);
            this.lblYear.Name = "lblYear";
            this.lblYear.Size = new System.Drawing.Size(28, 13);
            this.lblYear.TabIndex = 6;
            this.lblYear.Text = "Year";
            // 
            // cbxYear
            // 
            this.cbxYear.FormattingEnabled = true;
            this.cbxYear.Location = new System.Drawing.Point(920, 19);
            this.cbxYear.MaxLength = 4;
            this.cbxYear.Name = "cbxYear";
            this.cbxYear.Size = new System.Drawing.Size(65, 21);
            this.cbxYear.TabIndex = 7;
            this.cbxYear.Enter += new System.EventHandler(this.cbxYear_Enter);
            this.cbxYear.Leave += new System.EventHandler(this.cbxYear_Leave);
            this.cbxYear.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbxYear_KeyPress);
            this.cbxYear.TextChanged += new System.EventHandler(this.cbxYear_TextChanged);
            this.cbxYear.SelectedIndexChanged += new System.EventHandler(this.cbxYear_SelectedIndexChanged);
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(12, 49);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(30, 13);
            this.lblType.TabIndex = 8;
            this.lblType.Text = "Type";
            // 
            // tbxType
            // 
            this.tbxType.Location = new System.Drawing.Point(120, 46);
            this.tbxType.Name = "tbxType";
            this.tbxType.ReadOnly = true;
            this.tbxType.Size = new System.Drawing.Size(180, 20);
            this.tbxType.TabIndex = 9;
            this.tbxType.TabStop = false;
            // 
            // lblRAM
            // 
            this.lblRAM.AutoSize = true;
            this.lblRAM.Location = new System.Drawing.Point(314, 49);
            this.lblRAM.Name = "lblRAM";
            this.lblRAM.Size = new System.Drawing.Size(29, 13);
            this.lblRAM.TabIndex = 10;
            this.lblRAM.Text = "RAM";
            // 
            // cbxRAMSize
            // 
            this.cbxRAMSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxRAMSize.FormattingEnabled = true;
            this.cbxRAMSize.Location = new System.Drawing.Point(402, 46);
            this.cbxRAMSize.Name = "cbxRAMSize";
            this.cbxRAMSize.Size = new System.Drawing.Size(65, 21);
            this.cbxRAMSize.TabIndex = 11;
            this.cbxRAMSize.Enter += new System.EventHandler(this.cbxRAMSize_Enter);
            this.cbxRAMSize.Leave += new System.EventHandler(this.cbxRAMSize_Leave);
            this.cbxRAMSize.SelectedIndexChanged += new System.EventHandler(this.cbxRAMSize_SelectedIndexChanged);
            // 
            // lblAutorun
            // 
            this.lblAutorun.AutoSize = true;
            this.lblAutorun.Location = new System.Drawing.Point(481, 49);
            this.lblAutorun.Name = "lblAutorun";
            this.lblAutorun.Size = new System.Drawing.Size(73, 13);
            this.lblAutorun.TabIndex = 12;
            this.lblAutorun.Text = "Auto-Run Line";
            // 
            // cbxAutorun
            // 
            this.cbxAutorun.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxAutorun.FormattingEnabled = true;
            this.cbxAutorun.Location = new System.Drawing.Point(569, 46);
            this.cbxAutorun.Name = "cbxAutorun";
            this.cbxAutorun.Size = new System.Drawing.Size(65, 21);
            this.cbxAutorun.TabIndex = 13;
            this.cbxAutorun.Enter += new System.EventHandler(this.cbxAutorun_Enter);
            this.cbxAutorun.Leave += new System.EventHandler(this.cbxAutorun_Leave);
            this.cbxAutorun.SelectedIndexChanged += new System.EventHandler(this.cbxAutorun_SelectedIndexChanged);
            // 
            // lblPagingLocked
            // 
            this.lblPagingLocked.AutoSize = true;
            this.lblPagingLocked.Location = new System.Drawing.Point(648, 49);
            this.lblPagingLocked.Name = "lblPagingLocked";
            this.lblPagingLocked.Size = new System.Drawing.Size(76, 13);
            this.lblPagingLocked.TabIndex = 14;
            this.lblPagingLocked.Text = "Paging Locked";
            // 
            // cbxPagingLocked
            // 
            this.cbxPagingLocked.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPagingLocked.FormattingEnabled = true;
            this.cbxPagingLocked.Location = new System.Drawing.Point(754, 46);
            this.cbxPagingLocked.Name = "cbxPagingLocked";
            this.cbxPagingLocked.Size = new System.Drawing.Size(75, 21);
            this.cbxPagingLocked.TabIndex = 15;
            this.cbxPagingLocked.Enter += new System.EventHandler(this.cbxPagingLocked_Enter);
            this.cbxPagingLocked.Leave += new System.EventHandler(this.cbxPagingLocked_Leave);
            this.cbxPagingLocked.SelectedIndexChanged += new System.EventHandler(this.cbxPagingLocked_SelectedIndexChanged);
            // 
            // lblPause
            // 
            this.lblPause.AutoSize = true;
            this.lblPause.Location = new System.Drawing.Point(843, 49);
            this.lblPause.Name = "lblPause";
            this.lblPause.Size = new System.Drawing.Size(36, 13);
            this.lblPause.TabIndex = 16;
            this.lblPause.Text = "Pause";
            // 
            // cbxPause
            // 
            this.cbxPause.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPause.FormattingEnabled = true;
            this.cbxPause.Items.AddRange(new object[] {
            "Yes",
            "No"});
            this.cbxPause.Location = new System.Drawing.Point(920, 46);
            this.cbxPause.Name = "cbxPause";
            this.cbxPause.Size = new System.Drawing.Size(65, 21);
            this.cbxPause.TabIndex = 17;
            this.cbxPause.Enter += new System.EventHandler(this.cbxPause_Enter);
            this.cbxPause.Leave += new System.EventHandler(this.cbxPause_Leave);
            this.cbxPause.SelectedIndexChanged += new System.EventHandler(this.cbxPause_SelectedIndexChanged);
            // 
            // lblEmulator
            // 
            this.lblEmulator.AutoSize = true;
            this.lblEmulator.Location = new System.Drawing.Point(12, 76);
            this.lblEmulator.Name = "lblEmulator";
            this.lblEmulator.Size = new System.Drawing.Size(48, 13);
            this.lblEmulator.TabIndex = 18;
            this.lblEmulator.Text = "Emulator";
            // 
            // cbxEmulator
            // 
            this.cbxEmulator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxEmulator.FormattingEnabled = true;
            this.cbxEmulator.Location = new System.Drawing.Point(120, 73);
            this.cbxEmulator.Name = "cbxEmulator";
            this.cbxEmulator.Size = new System.Drawing.Size(180, 21);
            this.cbxEmulator.TabIndex = 19;
            this.cbxEmulator.Enter += new System.EventHandler(this.cbxEmulator_Enter);
            this.cbxEmulator.Leave += new System.EventHandler(this.cbxEmulator_Leave);
            this.cbxEmulator.SelectedIndexChanged += new System.EventHandler(this.cbxEmulator_SelectedIndexChanged);
            // 
            // lblVisibleInMenu
            // 
            this.lblVisibleInMenu.AutoSize = true;
            this.lblVisibleInMenu.Location = new System.Drawing.Point(314, 76);
            this.lblVisibleInMenu.Name = "lblVisibleInMenu";
            this.lblVisibleInMenu.Size = new System.Drawing.Size(77, 13);
            this.lblVisibleInMenu.TabIndex = 20;
            this.lblVisibleInMenu.Text = "Visible in Menu";
            // 
            // cbxVisibleInMenu
            // 
            this.cbxVisibleInMenu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxVisibleInMenu.FormattingEnabled = true;
            this.cbxVisibleInMenu.Location = new System.Drawing.Point(402, 73);
            this.cbxVisibleInMenu.Name = "cbxVisibleInMenu";
            this.cbxVisibleInMenu.Size = new System.Drawing.Size(65, 21);
            this.cbxVisibleInMenu.TabIndex = 21;
            this.cbxVisibleInMenu.Enter += new System.EventHandler(this.cbxVisibleInMenu_Enter);
            this.cbxVisibleInMenu.Leave += new System.EventHandler(this.cbxVisibleInMenu_Leave);
            this.cbxVisibleInMenu.SelectedIndexChanged += new System.EventHandler(this.cbxVisibleInMenu_SelectedIndexChanged);
            // 
            // lblColourFile
            // 
            this.lblColourFile.AutoSize = true;
            this.lblColourFile.Location = new System.Drawing.Point(480, 76);
            this.lblColourFile.Name = "lblColourFile";
            this.lblColourFile.Size = new System.Drawing.Size(58, 13);
            this.lblColourFile.TabIndex = 60;
            this.lblColourFile.Text = "Colour File";
            // 
            // tbxColourFile
            // 
            this.tbxColourFile.Location = new System.Drawing.Point(545, 73);
            this.tbxColourFile.Name = "tbxColourFile";
            this.tbxColourFile.ReadOnly = true;
            this.tbxColourFile.Size = new System.Drawing.Size(118, 20);
            this.tbxColourFile.TabIndex = 61;
            this.tbxColourFile.TabStop = false;
            // 
            // btnColourFile
            // 
            this.btnColourFile.Location = new System.Drawing.Point(666, 72);
            this.btnColourFile.Name = "btnColourFile";
            this.btnColourFile.Size = new System.Drawing.Size(24, 22);
            this.btnColourFile.TabIndex = 62;
            this.btnColourFile.Text = "...";
            this.btnColourFile.UseVisualStyleBackColor = true;
            this.btnColourFile.Click += new System.EventHandler(this.btnColourFile_Click);
            // 
            // btnClearColourFile
            // 
            this.btnClearColourFile.Location = new System.Drawing.Point(692, 72);
            this.btnClearColourFile.Name = "btnClearColourFile";
            this.btnClearColourFile.Size = new System.Drawing.Size(24, 22);
            this.btnClearColourFile.TabIndex = 63;
            this.btnClearColourFile.Text = "X";
            this.btnClearColourFile.UseVisualStyleBackColor = true;
            this.btnClearColourFile.Click += new System.EventHandler(this.btnClearColourFile_Click);
            // 
            // lblCharactersFile
            // 
            this.lblCharactersFile.AutoSize = true;
            this.lblCharactersFile.Location = new System.Drawing.Point(726, 76);
            this.lblCharactersFile.Name = "lblCharactersFile";
            this.lblCharactersFile.Size = new System.Drawing.Size(79, 13);
            this.lblCharactersFile.TabIndex = 64;
            this.lblCharactersFile.Text = "Characters File";
            // 
            // tbxCharactersFile
            // 
            this.tbxCharactersFile.Location = new System.Drawing.Point(810, 73);
            this.tbxCharactersFile.Name = "tbxCharactersFile";
            this.tbxCharactersFile.ReadOnly = true;
            this.tbxCharactersFile.Size = new System.Drawing.Size(118, 20);
            this.tbxCharactersFile.TabIndex = 65;
            this.tbxCharactersFile.TabStop = false;
            // 
            // btnCharactersFile
            // 
            this.btnCharactersFile.Location = new System.Drawing.Point(931, 72);
            this.btnCharactersFile.Name = "btnCharactersFile";
            this.btnCharactersFile.Size = new System.Drawing.Size(24, 22);
            this.btnCharactersFile.TabIndex = 66;
            this.btnCharactersFile.Text = "...";
            this.btnCharactersFile.UseVisualStyleBackColor = true;
            this.btnCharactersFile.Click += new System.EventHandler(this.btnCharactersFile_Click);
            // 
            // btnClearCharactersFile
            // 
            this.btnClearCharactersFile.Location = new System.Drawing.Point(957, 72);
            this.btnClearCharactersFile.Name = "btnClearCharactersFile";
            this.btnClearCharactersFile.Size = new System.Drawing.Size(24, 22);
            this.btnClearCharactersFile.TabIndex = 67;
            this.btnClearCharactersFile.Text = "X";
            this.btnClearCharactersFile.UseVisualStyleBackColor = true;
            this.btnClearCharactersFile.Click += new System.EventHandler(this.btnClearCharactersFile_Click);
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(12, 103);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(23, 13);
            this.lblFile.TabIndex = 22;
            this.lblFile.Text = "File";
            // 
            // tbxFile
            // 
            this.tbxFile.Location = new System.Drawing.Point(120, 100);
            this.tbxFile.Name = "tbxFile";
            this.tbxFile.ReadOnly = true;
            this.tbxFile.Size = new System.Drawing.Size(180, 20);
            this.tbxFile.TabIndex = 23;
            this.tbxFile.TabStop = false;
            // 
            // lblFileProgram
            // 
            this.lblFileProgram.AutoSize = true;
            this.lblFileProgram.Location = new System.Drawing.Point(314, 103);
            this.lblFileProgram.Name = "lblFileProgram";
            this.lblFileProgram.Size = new System.Drawing.Size(46, 13);
            this.lblFileProgram.TabIndex = 24;
            this.lblFileProgram.Text = "Program";
            // 
            // tbxFileProgram
            // 
            this.tbxFileProgram.Location = new System.Drawing.Point(402, 100);
            this.tbxFileProgram.Name = "tbxFileProgram";
            this.tbxFileProgram.ReadOnly = true;
            this.tbxFileProgram.Size = new System.Drawing.Size(65, 20);
            this.tbxFileProgram.TabIndex = 25;
            this.tbxFileProgram.TabStop = false;
            this.tbxFileProgram.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFileMenu
            // 
            this.lblFileMenu.AutoSize = true;
            this.lblFileMenu.Location = new System.Drawing.Point(481, 103);
            this.lblFileMenu.Name = "lblFileMenu";
            this.lblFileMenu.Size = new System.Drawing.Size(33, 13);
            this.lblFileMenu.TabIndex = 26;
            this.lblFileMenu.Text = "Menu";
            // 
            // tbxFileMenu
            // 
            this.tbxFileMenu.Location = new System.Drawing.Point(569, 100);
            this.tbxFileMenu.Name = "tbxFileMenu";
            this.tbxFileMenu.ReadOnly = true;
            this.tbxFileMenu.Size = new System.Drawing.Size(65, 20);
            this.tbxFileMenu.TabIndex = 27;
            this.tbxFileMenu.TabStop = false;
            this.tbxFileMenu.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFilePaging
            // 
            this.lblFilePaging.AutoSize = true;
            this.lblFilePaging.Location = new System.Drawing.Point(648, 103);
            this.lblFilePaging.Name = "lblFilePaging";
            this.lblFilePaging.Size = new System.Drawing.Size(39, 13);
            this.lblFilePaging.TabIndex = 28;
            this.lblFilePaging.Text = "Paging";
            // 
            // tbxFilePaging
            // 
            this.tbxFilePaging.Location = new System.Drawing.Point(754, 100);
            this.tbxFilePaging.Name = "tbxFilePaging";
            this.tbxFilePaging.ReadOnly = true;
            this.tbxFilePaging.Size = new System.Drawing.Size(75, 20);
            this.tbxFilePaging.TabIndex = 29;
            this.tbxFilePaging.TabStop = false;
            this.tbxFilePaging.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFileDead
            // 
            this.lblFileDead.AutoSize = true;
            this.lblFileDead.Location = new System.Drawing.Point(843, 103);
            this.lblFileDead.Name = "lblFileDead";
            this.lblFileDead.Size = new System.Drawing.Size(31, 13);
            this.lblFileDead.TabIndex = 30;
            this.lblFileDead.Text = "Dead";
            // 
            // tbxFileDead
            // 
            this.tbxFileDead.Location = new System.Drawing.Point(920, 100);
            this.tbxFileDead.Name = "tbxFileDead";
            this.tbxFileDead.ReadOnly = true;
            this.tbxFileDead.Size = new System.Drawing.Size(65, 20);
            this.tbxFileDead.TabIndex = 31;
            this.tbxFileDead.TabStop = false;
            this.tbxFileDead.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // browseFileDialog
            // 
            this.browseFileDialog.AddExtension = false;
            this.browseFileDialog.Title = "Browse...";
            // 
            // ZXC4CartridgeCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpCartridgeDetails);
            this.Controls.Add(this.lblListTitle);
            this.Controls.Add(this.lblListType);
            this.Controls.Add(this.lblFileRAM);
            this.Controls.Add(this.lblFilePublisher);
            this.Controls.Add(this.lstFiles);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblListFile);
            this.Controls.Add(this.grpProgramDetails);
            this.Name = "ZXC4CartridgeCreator";
            this.Size = new System.Drawing.Size(1010, 506);
            this.Load += new System.EventHandler(this.ZXC4CartridgeCreator_Load);
            this.grpCartridgeDetails.ResumeLayout(false);
            this.grpCartridgeDetails.PerformLayout();
            this.grpProgramDetails.ResumeLayout(false);
            this.grpProgramDetails.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
