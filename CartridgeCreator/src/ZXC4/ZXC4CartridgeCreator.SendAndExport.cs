using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Linq;
using Ionic.Zip;

namespace CartridgeCreator.ZXC4
{
    public partial class ZXC4CartridgeCreator : UserControl, TargetPCB
    {
        public void publisherToolStripMenuItem1_Click()
        {
            lstFiles.Focus();
            // Column 3 holds the publisher, 4 the year and 5 the reference, matching
            // UpdateProgramEntry.
            SortEntries(SortOrder.Descending, COLUMN_PUBLISHER);
        }

        public void referenceToolStripMenuItem1_Click()
        {
            lstFiles.Focus();
            SortEntries(SortOrder.Descending, COLUMN_REFERENCE);
        }

        public void yearToolStripMenuItem1_Click()
        {
            lstFiles.Focus();
            SortEntries(SortOrder.Descending, COLUMN_YEAR);
        }

        private void EnsureSelectedItemVisible()
        {
            // Does nothing when no item is selected.
            if (lstFiles.SelectedIndices.Count > 0)
                if (lstFiles.SelectedIndices[0] != -1)
                    lstFiles.Items[lstFiles.SelectedIndices[0]].EnsureVisible();
        }

        public void toolStripWebsiteLink_Click()
        {
            lstFiles.Focus();
            Process.Start("www.cartridge-home.example");
        }

        /// <summary>
        /// Only the first selected item is refreshed, and sub-item 1 is never changed here.
        /// </summary>
        private void UpdateProgramEntry()
        {
            // Don't do anythin if not file selected.
            ListView.SelectedIndexCollection indices = lstFiles.SelectedIndices;
            if (indices.Count == 0)
            {
                return;
            }

            // Get the list view item.
            int itemIndex = indices[0];
            ListViewItem item = lstFiles.Items[itemIndex];

            // Get the program object from the tag.
            FileProgram program = (FileProgram)item.Tag;

            // Set text on list view item from program details.
            item.SubItems[COLUMN_TITLE].Text = program.Title;
            item.SubItems[COLUMN_RAM].Text = program.RAMSize;
            item.SubItems[COLUMN_PUBLISHER].Text = program.Publisher;
            item.SubItems[COLUMN_YEAR].Text = program.Year;
            item.SubItems[COLUMN_REFERENCE].Text = program.Reference;
        }

        /// <summary>
        /// Send button clicked to upload contents of ROM cartridge.
        /// </summary>
        public void tsbSend_Click()
        {
            lstFiles.Focus();
            Send();
        }

        /// <summary>
        /// Send / Upload menu item clicked to upload contents of ROM cartridge.
        /// </summary>
        public void uploadImageToolStripMenuItem_Click()
        {
            Send();
        }

        /// <summary>
        /// Send contents of cartridge to a ZX machine.
        /// </summary>
        private void Send()
        {
            // Disable controls to prevent clash of uses over resources.
            m_mainForm.tsbCreate.Enabled = false;
            m_mainForm.tsbSend.Enabled = false;
            m_mainForm.tsbComPort.Enabled = false;

            using frmSerialTx submitForm = new frmSerialTx();
            submitForm.SerialPort = m_mainForm.tsbComPort.Text;
            // The IF2 port and 19200 baud settings apply only when checked and the Build menu
            // offers them (Spectrum ZXC3); the IF2 port always runs at the slower 19200 baud. The
            // items' Visible is false whenever their menu is closed, so it cannot tell.
            bool spectrumZXC3 = (m_computer == "Spectrum" && m_pcb == "ZXC3");
            bool targetIF2Port = m_mainForm.targetIF2PortToolStripMenuItem.Checked && spectrumZXC3;
            if (targetIF2Port || (spectrumZXC3 && m_mainForm.transmit19200BaudToolStripMenuItem.Checked))
            {
                submitForm.BaudRate = 19200;
            }
            else
            {
                submitForm.BaudRate = 57600;
            }
            submitForm.BankData = m_prom.GetAllBankData;
            submitForm.TargetIF2Port = targetIF2Port;
            submitForm.ForceSingleByteWrites = m_mainForm.forceSingleByteWritesToolStripMenuItem.Checked;
            submitForm.ByteDelay = m_mainForm.m_interface2ByteDelay;
            submitForm.HeaderDelay = m_mainForm.m_interface2HeaderDelay;
            submitForm.BlockDelay = m_mainForm.m_interface2BlockDelay;

            // Show form.
            submitForm.ShowDialog();

            // Give the controls back the compilation's options after uploading finished.
            UpdateOptions();
        }

        /// <summary>
        /// The returned text begins with blank lines so it can be appended straight onto an error
        /// message.
        /// </summary>
        private string FreeUpSpaceMsg()
        {
            string optionalInfo = "";
            // The Programmer utility hint is only given when it is included in the image.
            if (!cbxIncludeFlash.Text.Equals("No"))
            {
                optionalInfo = "\n\nYou can free up some room by omitting the Programmer utility (but this is not recommended).";
            }

            optionalInfo += "\n\nIf the first bank has become full, you can free up space by reducing the menu details text " +
                    "for the compilation programs.";
            return optionalInfo;
        }

        /// <summary>
        /// COM port drop down closed.
        /// </summary>
        public void tsbComPort_DropDownClosed()
        {
            lstFiles.Focus();
        }

        private void EnableControls(bool enableStatus)
        {
            cbxStartup.Enabled = enableStatus;
            cbxIncludeFlash.Enabled = enableStatus && m_flashAvailable;
            cbxAutorun.Enabled = enableStatus;
            tbxCartridgeTitle.Enabled = enableStatus;
            tbxTitle.Enabled = enableStatus;
            tbxPublisher.Enabled = enableStatus;
            tbxReference.Enabled = enableStatus;
            cbxRAMSize.Enabled = enableStatus;
            cbxEmulator.Enabled = enableStatus;
            cbxYear.Enabled = enableStatus;
            cbxPagingLocked.Enabled = enableStatus;
            cbxVisibleInMenu.Enabled = enableStatus;
            cbxPause.Enabled = enableStatus;
            lstFiles.Enabled = enableStatus;

            Refresh();
        }

        /// <summary>
        /// ZXC2 takes an EPROM, so only the flash boards can be sent to.
        /// </summary>
        public bool FlashPROM()
        {
            return m_pcb != "ZXC2";
        }

        /// <summary>
        /// Gets the path to the file of files selected for export.
        /// </summary>
        public string GetExportDirectory
        {
            get{ return FileAndDirectories.m_lastExportCompilationDirectory;}
            private set{ FileAndDirectories.m_lastExportCompilationDirectory = value; }
        }

        /// <summary>
        /// Gets the XML compilation file name.
        /// </summary>
        public string GetCompilationName
        {
            get { return FileAndDirectories.m_lastCompilationName; }
        }

        /// <summary>
        /// Returns true only once the zip has been saved; otherwise returns false with errorMessage
        /// set, for a missing compilation file or for any exception while reading or zipping.
        /// </summary>
        public bool ExportCompilation(string zipFilePath, out string errorMessage)
        {
            errorMessage = null;

            // Optionally append the cartridge type and compilation name to the zip file name.
            zipFilePath = FileNameHelper.AppendComputerCartridgeInfo(zipFilePath, m_computer, m_pcb, m_mainForm.m_appendFilenameInfo);

            // Get the path contining the files. This will be pre-pended to the new internal paths.
            string exportPath = System.IO.Path.GetDirectoryName(zipFilePath);
            // The export folder is remembered before the compilation file is checked, so it is
            // kept even when the export fails.
            GetExportDirectory = exportPath;

            // Form the XML file name from the zip file name.
            string xmlFileName = System.IO.Path.GetFileNameWithoutExtension(zipFilePath) + ".zxc";

            // Get the xml file containing the compilation.
            string xmlFilePath = GetCompilationName;
            // Paths stored in the compilation XML are resolved against the folder holding that XML
            // file.
            string inPath = System.IO.Path.GetDirectoryName(xmlFilePath);

            if (!System.IO.File.Exists(xmlFilePath))
            {
                errorMessage = "Compilation file not found:\n" + xmlFilePath;
                return false;
            }

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Load the original compilation XML file.
                    System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Load(xmlFilePath);

                    // Load each program and get their details.
                    foreach (XElement xProgram in xDoc.Descendants(XName.Get("program")))
                    {
                        XElement xFilePath = xProgram.Element(XName.Get("filePath"));
                        XElement xTitle = xProgram.Element(XName.Get("title"));
                        XElement xPublisher = xProgram.Element(XName.Get("publisher"));
                        XElement xYear = xProgram.Element(XName.Get("year"));

                        string origProgramFilePath = xFilePath.Value;
                        string origProgramFileName = System.IO.Path.GetFileName(origProgramFilePath);
                        string fullProgramFilePath = FilePathHelper.GetFullFilePath(origProgramFilePath, inPath);
                        string title = xTitle.Value;
                        string publisher = FilePathHelper.MakeValidFolderName(xPublisher.Value);
                        if (String.IsNullOrEmpty(publisher))
                        {
                            // An empty cleaned publisher would make the folder path begin with a
                            // backslash, so a fixed folder name is used instead.
                            publisher = "UNKNOWN";
                        }
                        string titleYear = title;
                        if (!String.IsNullOrEmpty(xYear.Value))
                        {
                            titleYear += (" [" + xYear.Value + "]");
                        }
                        // Each program gets its own folder inside the zip, e.g. publisher "Blue
                        // Soft", title "Jet Race", year "1984" gives "Blue Soft\Jet Race [1984]";
                        // with no year it is just "Blue Soft\Jet Race".
                        string newSubDir = String.Format("{0}\\{1}", publisher, titleYear);

                        // Add the program file to the Zip.
                        zip.AddFile(fullProgramFilePath, newSubDir);

                        // Update entry in XML file.
                        xFilePath.Value = newSubDir + "\\" + origProgramFileName;

                        // Handle colour file.
                        XElement xColourFile = xProgram.Element(XName.Get("colourFile"));
                        // Colour and characters files are optional; a missing or blank element
                        // adds nothing to the zip and leaves the XML value as it is.
                        if (xColourFile != null)
                        {
                            if (!String.IsNullOrWhiteSpace(xColourFile.Value))
                            {
                                string origColourFilePath = xColourFile.Value;
                                string origColourFileName = System.IO.Path.GetFileName(origColourFilePath);
                                string fullColourFilePath = FilePathHelper.GetFullFilePath(origColourFilePath, inPath);
                                zip.AddFile(fullColourFilePath, newSubDir);
                                xColourFile.Value = newSubDir + "\\" + origColourFileName;
                            }
                        }

                        // Handle characters file.
                        XElement xCharactersFile = xProgram.Element(XName.Get("charactersFile"));
                        if (xCharactersFile != null)
                        {
                            if (!String.IsNullOrWhiteSpace(xCharactersFile.Value))
                            {
                                string origCharactersFilePath = xCharactersFile.Value;
                                string origCharactersFileName = System.IO.Path.GetFileName(origCharactersFilePath);
                                string fullCharactersFilePath = FilePathHelper.GetFullFilePath(origCharactersFilePath, inPath);
                                zip.AddFile(fullCharactersFilePath, newSubDir);
                                xCharactersFile.Value = newSubDir + "\\" + origCharactersFileName;
                            }
                        }
                    }

                    // Write updated XML file to memory.
                    string xmlContent = (xDoc.Declaration != null ? xDoc.Declaration.ToString() + "\r\n" : "") + xDoc.ToString();

                    // Add the updated XML file into the zip.
                    zip.AddEntry(xmlFileName, xmlContent);

                    // Write zip file.
                    zip.Save(zipFilePath);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // Any failure, such as an unreadable program file or bad XML, is reported through
                // errorMessage rather than thrown.
                errorMessage = "Export failed:\n" + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// The menu code with its own character set, where the board has one.
        /// </summary>
        private void cbxIncludeChars_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_prom.IncludeCharset = (cbxIncludeChars.Text == "Yes");

            if (UpdatePromDetails() == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space to include the character set." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                cbxIncludeChars.Text = "No";
                return;
            }

            ConfigurationChanged();
            UpdateDisplay();
        }

        private void btnColourFile_Click(object sender, EventArgs e)
        {
            ChooseDataFile(true);
        }

        private void btnClearColourFile_Click(object sender, EventArgs e)
        {
            ChangeDataFile(GetCurrentProgram(), true, null);
        }

        private void btnCharactersFile_Click(object sender, EventArgs e)
        {
            ChooseDataFile(false);
        }

        private void btnClearCharactersFile_Click(object sender, EventArgs e)
        {
            ChangeDataFile(GetCurrentProgram(), false, null);
        }

        /// <summary>
        /// Lets the user pick a colour file (or a character file) for the selected program.
        /// </summary>
        private void ChooseDataFile(bool colour)
        {
            FileProgram prog = GetCurrentProgram();
            if (prog == null)
            {
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = colour ? "Select Colour File" : "Select Characters File";
            openFileDialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            openFileDialog.CheckFileExists = true;
            openFileDialog.InitialDirectory = colour ? FileAndDirectories.m_lastAddColourDirectory : FileAndDirectories.m_lastAddCharactersDirectory;

            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            if (colour)
            {
                FileAndDirectories.m_lastAddColourDirectory = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
            }
            else
            {
                FileAndDirectories.m_lastAddCharactersDirectory = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
            }

            ChangeDataFile(prog, colour, openFileDialog.FileName);
        }

        /// <summary>
        /// Gives a program a colour file (or a character file), or takes it away with a null path.
        /// The old one stays when the file cannot be read or its data does not fit.
        /// </summary>
        private void ChangeDataFile(FileProgram prog, bool colour, string filePath)
        {
            string oldPath = colour ? prog.ColourFilePath : prog.CharactersFilePath;
            byte[] oldData = colour ? prog.ColourData : prog.CharactersData;
            string errorMessage;

            if (filePath == null)
            {
                SetDataFile(prog, colour, "", null);
            }
            else if (!LoadDataFile(prog, colour, filePath, out errorMessage))
            {
                MessageBox.Show(errorMessage, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (UpdatePromDetails() == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for the " + (colour ? "colour" : "character") + " data." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                SetDataFile(prog, colour, oldPath, oldData);
                UpdatePromDetails();
            }
            else
            {
                ConfigurationChanged();
            }

            tbxColourFile.Text = System.IO.Path.GetFileName(prog.ColourFilePath);
            tbxCharactersFile.Text = System.IO.Path.GetFileName(prog.CharactersFilePath);
            UpdateDisplay();
        }

        private void SetDataFile(FileProgram prog, bool colour, string filePath, byte[] data)
        {
            if (colour)
            {
                prog.ColourFilePath = filePath;
                prog.ColourData = data;
            }
            else
            {
                prog.CharactersFilePath = filePath;
                prog.CharactersData = data;
            }
        }

        /// <summary>
        /// Reads a colour file (or a character file) into a program, taking the table for this
        /// panel's computer: the ZX80 with its 4K ROM has codes of its own.
        /// </summary>
        private bool LoadDataFile(FileProgram prog, bool colour, string filePath, out string errorMessage)
        {
            bool zx80 = (m_computer == "ZX80 4K");
            errorMessage = "";

            if (colour)
            {
                Colourisation.ColourDataLoader loader = new Colourisation.ColourDataLoader();
                if (loader.LoadFile(filePath) != Colourisation.ColourDataLoader.Status.STATUS_SUCCESS)
                {
                    errorMessage = loader.ErrorMessage;
                    return false;
                }
                SetDataFile(prog, true, filePath, (zx80 ? loader.ColourDataZX80 : loader.ColourDataZX81).ToArray());
            }
            else
            {
                CharacterDefinition.CharacterDataLoader loader = new CharacterDefinition.CharacterDataLoader();
                if (loader.LoadFile(filePath) != CharacterDefinition.CharacterDataLoader.Status.STATUS_SUCCESS)
                {
                    errorMessage = loader.ErrorMessage;
                    return false;
                }
                SetDataFile(prog, false, filePath, (zx80 ? loader.CharacterDataZX80 : loader.CharacterDataZX81).ToArray());
            }

            return true;
        }
    }
}
