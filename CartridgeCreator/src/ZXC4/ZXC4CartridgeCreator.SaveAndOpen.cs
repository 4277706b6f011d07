/*
 * Builds the byte images that carry PROM banks to the cartridge and handles saving, opening,
 * creating and importing compilation files, along with the combo boxes that edit the selected
 * program's settings. DeterminePopulatedBlocks divides each bank into at most two blocks, using
 * FindBankBlocks and FirstBlockInSector, and marks which blocks start an erase.
 * CreateProgrammingBlockBytes and OutputTAPFileBank then frame bank data with lengths, XOR
 * checksums and, for TZX output, block prefixes. Save, open and import go through the dirty flag
 * m_mainForm.m_configChanged, the load-time guard m_ignoreDirtyFlag and m_blankConfig, and they
 * keep the last paths in FileAndDirectories. Each settings handler saves the old text on Enter,
 * applies the change, recomputes the PROM layout and restores the old value if the layout no
 * longer fits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace CartridgeCreator.ZXC4
{
    public partial class ZXC4CartridgeCreator: UserControl, TargetPCB
    {
        /// <summary>
        /// Writes one bank as a header block followed by a data block. Both blocks come from
        /// GenerateTAPBlockBytes, and bw must already be positioned where the next block belongs.
        /// </summary>
        private void OutputTAPFileBank(
            BinaryWriter bw,
            Block block,
            List<Block> blocks,
            byte[,] promData,
            string SpectrumFilename,
            FileT fileType)
        {
            int blockLengthCounter;
            
            byte[] bytes;
            byte[] dataHeaderBytes;

            // The returned counter is the data block's length as written to the file, so it
            // includes the flag byte and the parity byte as well as the data.
            blockLengthCounter = GenerateTAPBlockBytes(block, blocks, promData, SpectrumFilename, out bytes, out dataHeaderBytes);
            // In TZX output each block is preceded by ID 0x10 and a little-endian pause word,
            // 0x07D0 = 2000 here, in TZX standard-speed layout. Plain TAP output has no such
            // prefix.
            if (fileType != FileT.TAP_FILE)
            {
                bw.Write((byte)0x10);
                bw.Write((byte)0xD0);
                bw.Write((byte)0x07);
            }

            // The header is copied as 0x15 = 21 prepared bytes with no processing here, so any
            // length prefix or checksum it needs must already be inside dataHeaderBytes.
            for (int i = 0; i < 0x15; ++i)
            {
                // DFileHeader
                bw.Write(dataHeaderBytes[i]);
            }

            // The second TZX prefix sits between the header and the data block and carries a pause
            // word of 0x03E8 = 1000, shorter than the 2000 that comes before the header.
            if (fileType != FileT.TAP_FILE)
            {
                bw.Write((byte)0x10);
                bw.Write((byte)0xE8);
                bw.Write((byte)0x03);
            }

            // Little-endian length word. For example, a counter of 258 = 0x0102 is written as 0x02
            // then 0x01.
            bw.Write((byte)((blockLengthCounter) & 0xff));
            bw.Write((byte)((blockLengthCounter) >> 8));

            // Flag byte 255 marks this as a data block, not a header.
            bw.Write((byte)(255));

            // Parity starts at 255 so the flag byte is already included in the XOR. The parity
            // byte written last therefore makes the XOR of flag, data and parity come to zero.
            byte parity = 255;
            // Removing the flag and parity bytes from the counter leaves the data byte count. With
            // the 258 above, 256 bytes of data are copied from bytes.
            blockLengthCounter -= 2;
            for (int i = 0; i < blockLengthCounter; ++i)
            {
                bw.Write(bytes[i]);
                parity ^= bytes[i];
            }

            bw.Write(parity);
        }

        /// <summary>
        /// Builds one framed programming record: SOF, length word, block number, block count, bank,
        /// start address, data, XOR checksum and EOF, with every word low byte first. The array
        /// must reach index length + 11, so HEADER_LENGTH has to cover the ten leading bytes plus
        /// the checksum and EOF.
        /// </summary>
        public static void CreateProgrammingBlockBytes(
            ZXC4CartridgeCreator.Block block,
            List<ZXC4CartridgeCreator.Block> blocks,
            byte[,] promData,
            out byte[] bytes)
        {
            bytes = new byte[ZXC4CartridgeCreator.HEADER_LENGTH + block.length];
            bytes[0] = SOF;

            // The length word is the data length plus 9. For a 256-byte block it is 265 = 0x0109,
            // stored as 0x09, 0x01.
            UInt16 blockLength = (UInt16)(9 + block.length);
            bytes[1] = (byte)(blockLength & 0xff);
            bytes[2] = (byte)(blockLength >> 8);

            // Block Number: word, lowest byte first
            bytes[3] = (byte)(block.number & 0xff);
            bytes[4] = (byte)(block.number >> 8);

            // Number of Blocks: word, lowest byte first
            bytes[5] = (byte)(blocks.Count & 0xff);
            bytes[6] = (byte)(blocks.Count >> 8);

            // Bank
            bytes[7] = (byte)(block.bank);

            // Start address: word, lowest byte first
            bytes[8] = (byte)(block.startAddress & 0xff);
            // Bit 7 of the address high byte carries the erase state: it is set when the block
            // must not erase and clear when it should. Start addresses come from a 16 KB bank and
            // stay at or below 0x3FFF, so the high byte never has bit 7 set on its own. For
            // example, 0x2000 without erase gives 0x00, 0xA0.
            if (block.erase == false)
            {
                bytes[9] = (byte)((block.startAddress >> 8) + 0x80);
            }
            else
            {
                bytes[9] = (byte)(block.startAddress >> 8);
            }


            // Data
            for (UInt32 i = 0; i < block.length; ++i)
            {
                // Data is copied from the bank's row of promData beginning at the block's start
                // address, so block.startAddress + block.length must stay inside the bank.
                bytes[10 + i] = promData[block.bank, block.startAddress + i];
            }

            // The checksum is the XOR of everything before it, from SOF through the last data
            // byte, which is length + 10 bytes. It goes directly after the data, and EOF follows
            // it.
            byte checkSum = CalculateChecksum(block.length + 10, bytes);
            bytes[block.length + 10] = checkSum;
            bytes[block.length + 11] = EOF;
 
        }

        /// <summary>
        /// XORs the first numberDataBytes entries of bytes. A count of zero returns 0, and a count
        /// larger than the array throws.
        /// </summary>
        public static byte CalculateChecksum(
            int numberDataBytes,
            byte[] bytes)
        {
            byte checkSum = (byte)(0);
      
            for (int i = 0; i < numberDataBytes; ++i)
            {
                checkSum ^= bytes[i];
            }

            return checkSum;
        }

        /// <summary>
        /// Replaces the caller's list with a new one that lists every populated region, bank by
        /// bank, numbering blocks consecutively from 0 in the order they are added. Banks 0–3 and
        /// 8–11 must each have at least one block, so a zero-length erase block is added for bank 0
        /// or bank 8 whenever that group has none.
        /// </summary>
        public static void DeterminePopulatedBlocks(
            byte[,] promData,
            ref List<Block> blocks)
        {
            Block block1 = new Block();
            Block block2 = new Block();
            int bank = 0;
            int result;
            bool lowerProgrammerBlockExists = false;
            bool upperProgrammerBlockExists = false;

            blocks = new List<ZXC4CartridgeCreator.Block>();

            do
            {

                // blocks.Count is passed as the next free block number. FindBankBlocks returns 0
                // for an empty bank, 1 for a single block, or 2 when a gap splits the bank into an
                // upper block1 and a lower block2.
                result = FindBankBlocks(
                    promData,
                    bank,
                    blocks.Count,
                    ref block1,
                    ref block2);

                // FindBankBlocks numbers the upper block first. Swapping gives the lower block,
                // block2, the smaller number, and because it is added before block1, blocks within
                // a bank appear in ascending address order.
                if (result == 2)
                {
                    int swap = block1.number;
                    block1.number = block2.number;
                    block2.number = swap;

                    // A sector is a group of four banks (bank >> 2). Only the first block added in
                    // each sector is marked for erase, so for a two-block bank the lower block
                    // erases and the upper one does not.
                    if (FirstBlockInSector(blocks, block2.bank))
                    {
                        block2.erase = true;
                    }

                    blocks.Add(block2);

                    // These flags track whether any block fell in sector 0 (banks 0–3) or sector 2
                    // (banks 8–11). That decides whether the dummy blocks at the end are needed.
                    lowerProgrammerBlockExists |= (block2.bank == 0) || (block2.bank == 1) || (block2.bank == 2) || (block2.bank == 3);
                    upperProgrammerBlockExists |= (block2.bank == 8) || (block2.bank == 9) || (block2.bank == 10) || (block2.bank == 11);
                }

                if (result >=1)
                {
                    if (FirstBlockInSector(blocks, block1.bank))
                    {
                        block1.erase = true;
                    }

                    blocks.Add(block1);

                    lowerProgrammerBlockExists |= (block1.bank == 0) || (block1.bank == 1) || (block1.bank == 2) || (block1.bank == 3);
                    upperProgrammerBlockExists |= (block1.bank == 8) || (block1.bank == 9) || (block1.bank == 10) || (block1.bank == 11);
                }

                ++bank;
            }
            while (bank < PROM.MAX_BANKS);

            // Add dummy blocks if the lower and/or upper banks are empty
            if (!lowerProgrammerBlockExists)
            {
                // The dummy block has no data and is marked for erase, so sector 0 is still
                // cleared. It takes the next number after the real blocks.
                block1.startAddress = 0;
                block1.length = 0;
                block1.bank = 0;
                block1.number = blocks.Count;
                block1.erase = true;
   
                blocks.Add(block1);
            }

            // The bank 8 dummy is likewise zero-length with erase set, and its number follows any
            // bank 0 dummy added above.
            if (!upperProgrammerBlockExists && blocks.Count > 0)
            {
                block2.startAddress = 0;
                block2.length = 0;
                block2.bank = 8;
                block2.number = blocks.Count;
                block2.erase = true;

                blocks.Add(block2);
            }
        }

        /// <summary>
        /// Returns true when no block already in the list lies in the same four-bank sector as
        /// bankNumber. Banks 5 and 7, for example, both shift to sector 1.
        /// </summary>
        private static bool FirstBlockInSector(
            List<Block> blocks,
            int bankNumber)
        {
            foreach (Block block in blocks)
            {
                if (block.bank >> 2 == bankNumber >> 2)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans one 16 KB bank downward, treating 0xFF as empty. block1 covers the top populated
        /// area. If a run of more than 48 consecutive 0xFF bytes lies below it, block1 is cut at
        /// that run and block2 covers address 0 up to the next populated byte beneath. Any gaps
        /// further down are left inside block2, so a bank yields at most two blocks.
        /// </summary>
        private static int FindBankBlocks(
            byte[,] promData,
            int bank,
            int blockNumber,
            ref Block block1,
            ref Block block2)
        {
            int result = 0;

            // Scanning starts at the last address of a 0x4000-byte bank.
            int address = 0x3fff;
            int endAddress = address;
            int count = 0;
            bool found = false;

            int startAddress = 0;

            // Find last populated byte
            for (; address >= 0; --address)
            {
                if (promData[bank, address] != 255)
                {
                    found = true;
                    endAddress = address;
                    break;
                }
            }

            if (!found)
            {
                // If bank is empty - return
                return result;
            }

            // At first block1 covers the whole bank from 0 up to the last populated byte. That is
            // what remains if the split search below finds no long gap.
            block1.startAddress = 0;
            block1.length = 1 + endAddress;
            block1.bank = bank;
            block1.number = blockNumber;
            block1.erase = false;

            // Set block 1 details
            ++result;

            // count empty locations backwards from address at point where a byte is found
            for (; address >= 0; --address)
            {
                // Continues downward from the last populated byte, counting consecutive 0xFF
                // bytes. Any non-0xFF byte resets the count and becomes the lowest populated
                // address seen so far.
                if (promData[bank, address] == 255)
                {
                    ++count;

                    // A gap must reach 49 bytes before it splits the bank; shorter runs stay
                    // inside block1.
                    if (count <= 48)
                    {
                        continue;
                    }

                    // Unfinished FlashVars sector
                    block1.startAddress = startAddress;
                    block1.length = 1 + endAddress - startAddress;
                    // At the break, address points at the 49th empty byte, so stepping one further
                    // puts the block2 search below the bytes already counted. Example: data at
                    // 0x0000–0x0FFF and 0x3000–0x3FFF with 0xFF between gives block1 0x3000 with
                    // length 0x1000, then the search resumes at 0x2FCE.
                    --address;

                    break;
                }

                // A populated byte interrupts the run, so the gap count starts again from zero.
                count = 0;
                startAddress = address;
            }

            // A start still at 0 means no split happened, and block1 keeps the whole range. A
            // split always leaves a start above 0, because at least 49 empty bytes lie beneath it.
            if (block1.startAddress == 0)
            {
                return result;
            }

            ++blockNumber;

            block2.startAddress = 0;
            block2.bank = bank;
            block2.number = blockNumber;
            block2.erase = false;

            // If nothing populated lies below the gap, the result stays 1 but block1 keeps its
            // trimmed start. In the example above this finds 0x0FFF, so block2 runs from 0 with
            // length 0x1000.
            for (; address >= 0; --address)
            {
                if (promData[bank, address] != 255)
                {
                    block2.length = 1 + address;
                    ++result;
                    break;
                }
            }

            return result;
        }

        private void cbxAutorun_Enter(object sender, EventArgs e)
        {
            cbxAutorun.BackColor = SystemColors.Info;
        }

        private void cbxAutorun_Leave(object sender, EventArgs e)
        {
            cbxAutorun.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Applies a new autorun line to the selected program and does nothing when no program is
        /// selected or the text has not changed. Only ZX80 and ZX81 programs regenerate their file
        /// image, told whether more than one file is visible. After that the PROM layout is
        /// recomputed and the compilation is marked changed.
        /// </summary>
        private void cbxAutorun_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem ZXFileItem;

            FileProgram ZXFile = GetCurrentProgramItem(out ZXFileItem);


            if (ZXFile == null)
            {
                return;
            }

            if (ZXFile.AutoRunLineNumber == cbxAutorun.Text)
            {
                return;
            }

            ZXFile.AutoRunLineNumber = cbxAutorun.Text;

            if (ZXFile.Type == FileProgram.FileType.TYPE_ZX80)
            {
                ((FileZX80)ZXFile).GenerateFile(m_prom.CountVisibleFiles(m_files) > 1);
            }
            else if (ZXFile.Type == FileProgram.FileType.TYPE_ZX81)
            {
                ((FileZX81)ZXFile).GenerateFile(m_prom.CountVisibleFiles(m_files) > 1);
            }


            // The layout is recomputed after regeneration because the program's image may now
            // differ in size.
            UpdatePromDetails();

            ConfigurationChanged();
   
            // Update Display
            UpdateDisplay();
        }

        /// <summary>
        /// Returns false when the user cancels the save prompt so that the form stays open.
        /// Otherwise it clears the configuration before closing.
        /// </summary>
        public bool FormClosing()
        {
            if (!PromptSaveConfig())
            {
                return false;
            }

            if (m_mainForm.m_configChanged) { saveToolStripButton_Click(); }

            ClearConfiguration();
            UpdateDisplay();

            return true;
        }

        public void saveToolStripButton_Click()
        {
            lstFiles.Focus();
            saveToolStripMenuItem_Click();
        }

        public void saveToolStripMenuItem_Click()
        {
            // Only the default compilation name, compared exactly, leads to a Save As dialog. Any
            // other name is overwritten in place.
            if (FileAndDirectories.m_lastCompilationName == "New Compilation.zxc")
            {
                SaveFile();
            }
            else
            {
                SaveConfiguration();
            }
        }

        public void saveAsToolStripMenuItem_Click()
        {
            SaveFile();
        }

        /// <summary>
        /// Returns Cancel without changing anything when the dialog is dismissed. Otherwise it
        /// returns the dialog's result even if SaveConfiguration then fails, which is why
        /// PromptSaveConfig also checks the dirty flag.
        /// </summary>
        DialogResult SaveFile()
        {
            lstFiles.Select();

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = "zxc";
            saveFileDialog.DereferenceLinks = true;
            saveFileDialog.Filter = "Compilation Files (*.zxc)|*.zxc";
            saveFileDialog.InitialDirectory = FileAndDirectories.m_lastSaveCompilationDirectory;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Title = "Save Compilation";

            DialogResult result = saveFileDialog.ShowDialog();

            if (result == DialogResult.Cancel)
            {
                return result;
            }

            // The chosen name can be altered with computer and board information, so the stored
            // compilation name and directory come from the adjusted path, not the one typed.
            string filePath = FileNameHelper.AppendComputerCartridgeInfo(saveFileDialog.FileName, m_computer, m_pcb, m_mainForm.m_appendFilenameInfo);

            FileAndDirectories.m_lastCompilationName = filePath;
            FileAndDirectories.m_lastSaveCompilationDirectory = Path.GetDirectoryName(filePath);

            // A saved compilation is no longer blank, so later imports add programs without
            // overwriting the cartridge title, startup mode and programmer option.
            m_blankConfig = false;

            SaveConfiguration();

            return result;
        }

        /// <summary>
        /// Writes the compilation as indented XML: a cartridge element holding header settings and
        /// then one program element for each list entry, in list order. If the file cannot be
        /// opened, a message is shown, STATUS_COULD_NOT_SAVE is returned, and the dirty flag is
        /// left set.
        /// </summary>
        private Status SaveConfiguration()
        {
            lstFiles.Select();

            XmlTextWriter xWriter;

            try
            {
                xWriter = new System.Xml.XmlTextWriter(FileAndDirectories.m_lastCompilationName, null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return Status.STATUS_COULD_NOT_SAVE;
            }

            xWriter.Formatting = Formatting.Indented;

            xWriter.WriteStartDocument();

            xWriter.WriteStartElement("cartridge");

            // The version written here must be "1", because ImportConfiguration rejects any other
            // value.
            WriteElement(xWriter, "version", "1");

            WriteElement(xWriter, "cartridgeTitle", tbxCartridgeTitle.Text);
            WriteElement(xWriter, "startup", cbxStartup.Text);
            WriteElement(xWriter, "target", m_mainForm.Target);
            WriteElement(xWriter, "pcb", m_pcb);
            WriteElement(xWriter, "includeProgrammer", cbxIncludeFlash.Text);

            int FileCount = lstFiles.Items.Count;

            // Each program is read from its list item's Tag, so the file follows the on-screen
            // order. The id attribute counts from 1.
            for (int i = 0; i < FileCount; ++i)
            {
                ListViewItem ZXFileItem = lstFiles.Items[i];
                FileProgram ZXFile = (FileProgram) (ZXFileItem.Tag);

                xWriter.WriteStartElement("program");
                xWriter.WriteAttributeString("id", (i + 1).ToString());

                WriteElement(xWriter, "filePath", ZXFile.FilePath);
                WriteElement(xWriter, "type", ZXFile.Type.ToString());

                WriteElement(xWriter, "title", ZXFile.Title);
                WriteElement(xWriter, "publisher", ZXFile.Publisher);
                WriteElement(xWriter, "year", ZXFile.Year);
                WriteElement(xWriter, "reference", ZXFile.Reference);
                WriteElement(xWriter, "ram", ZXFile.RAMSize);
                WriteElement(xWriter, "spectrum128PagingLocked", ZXFile.Spectrum128PagingLocked);
                WriteElement(xWriter, "cartridgePagingLocked", ZXFile.CartridgePagingLocked);
                WriteElement(xWriter, "autorunLineNumber", ZXFile.AutoRunLineNumber);
                WriteElement(xWriter, "emulatorRequired", ZXFile.EmulatorRequired);
                WriteElement(xWriter, "visibleInMenu", ZXFile.VisibleInMenu);
                WriteElement(xWriter, "pause", ZXFile.Pause);
                WriteElement(xWriter, "colourFile", ZXFile.ColourFilePath);
                WriteElement(xWriter, "charactersFile", ZXFile.CharactersFilePath);

                xWriter.WriteEndElement();
            }

            xWriter.WriteEndElement();

            xWriter.WriteEndDocument();
            xWriter.Close();

            // The dirty flag is cleared only after the file is closed. After that the title and
            // the recent-compilations list are updated to the saved name.
            m_mainForm.m_configChanged = false;
            UpdateOptions();
            m_mainForm.UpdateConfigName();

            m_mainForm.AddMostRecentCompilation(FileAndDirectories.m_lastCompilationName);

            return Status.STATUS_OK;
        }

        /// <summary>
        /// These overloads turn int and bool values into text. Bools are written in their .NET
        /// form, "True" or "False".
        /// </summary>
        private void WriteElement(XmlTextWriter xWriter, string tag, int value)
        {
            WriteElement(xWriter, tag, value.ToString());
        }

        private void WriteElement(XmlTextWriter xWriter, string tag, bool value)
        {
            WriteElement(xWriter, tag, value.ToString());
        }

        private void WriteElement (XmlTextWriter xWriter, string tag, string value)
        {              
            xWriter.WriteStartElement(tag);
            xWriter.WriteString(value); 
            xWriter.WriteEndElement();
        }

        public void newToolStripButton_Click()
        {
            lstFiles.Focus();
            NewFile();
        }

        public void newToolStripMenuItem_Click()
        {
            NewFile();
        }

        /// <summary>
        /// Does nothing if the user cancels the save prompt. Otherwise it empties the
        /// configuration, and the include-programmer default depends on whether flash programming
        /// is available.
        /// </summary>
        void NewFile()
        {
            lstFiles.Select();

            if (!PromptSaveConfig())
            {
                return;
            }

            ClearConfiguration();


            cbxIncludeFlash.Text = m_flashAvailable ? "Hidden" : "No";

            ClearConfiguration();

            UpdateDisplay();
        }

        /// <summary>
        /// Marks the compilation as changed only on the step from clean to dirty, and never while a
        /// load holds m_ignoreDirtyFlag. That keeps population during a load from counting as an
        /// edit.
        /// </summary>
        private void ConfigurationChanged()
        {
            if (!m_mainForm.m_configChanged && !m_ignoreDirtyFlag)
            {
                m_mainForm.m_configChanged = true;
                m_blankConfig = false;
                m_mainForm.UpdateConfigName();
                UpdateOptions();
            }
        }

        /// <summary>
        /// Saves the text shown on entry so that a change the layout cannot hold can be put back.
        /// </summary>
        private void cbxEmulator_Enter(object sender, EventArgs e)
        {
            m_editedText = cbxEmulator.Text;

            cbxEmulator.BackColor = SystemColors.Info;
        }

        private void cbxEmulator_Leave(object sender, EventArgs e)
        {
            cbxEmulator.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Changing the emulator removes the program and inserts it again with the new emulator. If
        /// that insertion fails, the program is inserted again with its previous emulator setting.
        /// </summary>
        private void cbxEmulator_SelectedIndexChanged(object sender, EventArgs e)
        {
            string newValue;

            ListViewItem oldZXFileItem;
            FileProgram zxFile = GetCurrentProgramItem(out oldZXFileItem);

            newValue = cbxEmulator.Text;
           
            if (zxFile == null)
            {
                return;
            }

            if (zxFile.EmulatorRequired == newValue)
            {
                return;
            }

            RemoveFile(false);

            FileProgram newFile;
            Status status = InsertFileIntoMenu(zxFile.FilePath, false, out newFile, zxFile, newValue, true);

            if (status != Status.STATUS_OK)
            {
                InsertFileIntoMenu(zxFile.FilePath, false, out newFile, zxFile, zxFile.EmulatorRequired, true);
            }
        }

        private void cbxPause_Enter(object sender, EventArgs e)
        {
            m_editedText = cbxPause.Text;

            cbxPause.BackColor = SystemColors.Info;
        }

        private void cbxPause_Leave(object sender, EventArgs e)
        {
            cbxPause.BackColor = SystemColors.Window;
        }

        private void cbxPause_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem oldZXFileItem;
            FileProgram zxFile = GetCurrentProgramItem(out oldZXFileItem);

            if (zxFile == null)
            {
                return;
            }

            // Returns early when the combo box already matches the stored flag. Any text other
            // than "Yes" counts as false.
            if ((zxFile.Pause && cbxPause.Text == "Yes") || (!zxFile.Pause && cbxPause.Text == "No"))
            {
                return;
            }

            if (cbxPause.Text == "Yes")
            {
                zxFile.Pause = true;
            }
            else
            {
                zxFile.Pause = false;
            }

            // Update menu status
            UInt32 visibleFiles = m_prom.CountVisibleFiles(m_files);
            // A program gets a menu entry only when it is visible, a menu is available, and either
            // more than one file is visible or startup is "Menu". With a single visible file and
            // "Auto" startup, no entry is made.
            bool insertMenu = (zxFile.VisibleInMenu == "Yes") && (m_menuAvailable) && ((visibleFiles > 1) || (cbxStartup.Text == "Menu"));
            zxFile.InsertMenu = insertMenu;

            PROM.Status status = UpdatePromDetails();

            // When the new setting overflows the PROM, the combo box and flag are returned to the
            // value saved on Enter and the layout is recomputed, so the compilation is not marked
            // changed.
            if (status == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space to change the Pause setting." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);

                cbxPause.Text = m_editedText;
                if (cbxPause.Text == "Yes")
                {
                    zxFile.Pause = true;
                }
                else
                {
                    zxFile.Pause = false;
                }

                UpdatePromDetails();
            }
            else
            {
                ConfigurationChanged();
            }

            SetProgramVisibility(oldZXFileItem, zxFile.DisplayInMenu);

            // Update Display
            UpdateDisplay();
            UpdateOptions();
        }

        private void cbxVisibleInMenu_Enter(object sender, EventArgs e)
        {
            m_editedText = cbxVisibleInMenu.Text;

            cbxVisibleInMenu.BackColor = SystemColors.Info;

        }

        private void cbxVisibleInMenu_Leave(object sender, EventArgs e)
        {
            cbxVisibleInMenu.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Applies a menu-visibility change, recomputes whether the program gets a menu entry, and
        /// rebuilds the PROM layout.
        /// </summary>
        private void cbxVisibleInMenu_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem oldZXFileItem;
            FileProgram zxFile = GetCurrentProgramItem(out oldZXFileItem);

            if (zxFile == null)
            {
                return;
            }

            if (zxFile.VisibleInMenu == cbxVisibleInMenu.Text)
            {
                return;
            }

            zxFile.VisibleInMenu = cbxVisibleInMenu.Text;

            UInt32 visibleFiles = m_prom.CountVisibleFiles(m_files);
            bool insertMenu = (zxFile.VisibleInMenu == "Yes") && (m_menuAvailable) && ((visibleFiles > 1) || (cbxStartup.Text == "Menu"));
            zxFile.InsertMenu = insertMenu;
   
            PROM.Status status = UpdatePromDetails();

            // Two failures reverse the change: the PROM running out of space, or the menu reaching
            // m_maxPrograms entries. Each shows its own message.
            if ((status == PROM.Status.STATUS_FULL) || (status == PROM.Status.STATUS_MAX_ENTRIES))
            {
                if (status == PROM.Status.STATUS_FULL)
                {
                    MessageBox.Show("Not enough free space to include the emulator." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else  
                {
                    MessageBox.Show( "The emulator cannot be made visible. The cartridge menu can support a maximum of " + m_maxPrograms.ToString() + " programs.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The text saved on Enter is restored to both the combo box and the program, and
                // the layout is recomputed before the list's visibility marker is refreshed.
                cbxVisibleInMenu.Text = m_editedText;
                zxFile.VisibleInMenu = cbxVisibleInMenu.Text;
 
                UpdatePromDetails();
            }
            else
            {
                ConfigurationChanged();
            }

            SetProgramVisibility(oldZXFileItem, zxFile.DisplayInMenu);

            // Update Display
            UpdateDisplay();
            UpdateOptions();
        }

        public void openToolStripButton_Click()
        {
            lstFiles.Focus();
            OpenFile();
        }

        public void openToolStripMenuItem_Click()
        {
            OpenFile();
        }

        /// <summary>
        /// The current compilation must be saved or discarded before the dialog opens. Cancelling
        /// either step leaves it loaded.
        /// </summary>
        void OpenFile()
        {
            lstFiles.Select();

            if (!PromptSaveConfig())
            {
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open Compilation";
            openFileDialog.Filter = "Compilation Files (*.zxc)|*.zxc";
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.InitialDirectory = FileAndDirectories.m_lastOpenCompilationDirectory;

            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            LoadConfigFile(openFileDialog.FileName);
        }

        /// <summary>
        /// When nothing has changed, returns true without asking the user.
        /// </summary>
        public bool PromptSaveConfig()
        {
            if (m_mainForm.m_configChanged) {
                // Yes saves, No discards, and Cancel stops the caller. Cancelling the save dialog,
                // or a save that fails, also returns false.
                DialogResult response = MessageBox.Show("Save current compilation?", "Cartridge Creator", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (response == DialogResult.Cancel)
                {
                    return false;
                }

                // No clears the dirty flag so that the dialog is not asked again during this same
                // action; after Yes only a save that writes the compilation clears it.
                m_mainForm.m_configChanged = (response == DialogResult.Yes);

                if (response == DialogResult.Yes)
                {
                    response = SaveFile();

                    if (response == DialogResult.Cancel || m_mainForm.m_configChanged)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The same save prompt guards loading from the recent list, so unsaved edits are not lost.
        /// </summary>
        public void LoadRecentConfigFile(string filePath)
        {
            if (!PromptSaveConfig())
            {
                return;
            }

            LoadConfigFile(filePath);
        }

        /// <summary>
        /// Replaces the current compilation with the file at filePath and then reports the outcome.
        /// The user interface is disabled during the load, and the wait cursor stays on until the
        /// end.
        /// </summary>
        public void LoadConfigFile(string filePath)
        {
            this.Cursor = Cursors.WaitCursor;
            // DoEvents allows the wait cursor to appear before the load blocks the UI thread.
            Application.DoEvents();

            FileAndDirectories.m_lastOpenCompilationDirectory = Path.GetDirectoryName(filePath);

            // The dirty flag stays frozen while the load fills in controls, so a freshly opened
            // file does not show as changed.
            ClearConfiguration();
            m_ignoreDirtyFlag = true;

            this.EnableControls(false);

            string errorDetails;
            Status status = LoadConfiguration(filePath, out errorDetails);

            // An unsupported board is handled like a cancel, so no error message follows.
            if (status == Status.STATUS_UNSUPPORTED_PCB)
            {
                status = Status.STATUS_CANCEL;
            }

            // When the file belongs to another board or computer, the list, name, recent-list and
            // message handling below is skipped.
            if (status != Status.STATUS_OTHER_PCB && status != Status.STATUS_OTHER_COMPUTER)
            {
                lstFiles.SelectedItems.Clear();
                lstFiles.Select();

                if (lstFiles.Items.Count > 0)
                {
                    lstFiles.Items[0].Focused = true;
                    lstFiles.Items[0].Selected = true;
                    lstFiles.Items[0].EnsureVisible();
                }

                // The compilation name changes only when something was read from the file. A
                // cancel or a missing file keeps the old name.
                if ((status != Status.STATUS_CANCEL) && (status != Status.STATUS_FILE_NOT_FOUND))
                {
                    FileAndDirectories.m_lastCompilationName = filePath;
                    m_mainForm.UpdateConfigName();
                }

                UpdateVisibilities();

                // A blank configuration makes the next import take over the cartridge settings
                // from the imported file.
                m_blankConfig = (status == Status.STATUS_CANCEL) || (status == Status.STATUS_FILE_NOT_FOUND) || lstFiles.Items.Count == 0;
                UpdateOptions();

                m_ignoreDirtyFlag = false;

                switch (status)
                {
                    case Status.STATUS_OK:
                        break;

                    case Status.STATUS_CANCEL:
                        break;

                    default:
                        // A missing file leaves the emptied compilation marked changed.
                        if (status == Status.STATUS_FILE_NOT_FOUND) { m_mainForm.m_configChanged = true; m_mainForm.UpdateConfigName(); }
                        break;
                }

                // A missing file already on the recent list offers to remove it. If it is not on
                // the list, a plain error is shown.
                if (status == Status.STATUS_FILE_NOT_FOUND)
                {
                    if (m_mainForm.IsPresentInMostRecentCompilation(filePath))
                    {
                        DialogResult result;
                        result = MessageBox.Show(errorDetails + "\n" + filePath + "\n\nDiscard from the recently used list?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        if (result == DialogResult.Yes)
                        {
                            m_mainForm.RemoveMostRecentCompilation(filePath);
                        }
                    }
                    else
                    {
                        MessageBox.Show(errorDetails + "\n" + filePath, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // Any file that was found is added to the recent list, even when loading it
                    // reported an error. STATUS_FULL and STATUS_ABORT show no message here.
                    m_mainForm.AddMostRecentCompilation(filePath);

                    switch (status)
                    {
                        case Status.STATUS_OK:
                            break;

                        case Status.STATUS_FULL:
                            break;

                        case Status.STATUS_ABORT:
                            break;

                        default:
                            if (status != Status.STATUS_CANCEL)
                            {
                                MessageBox.Show(errorDetails, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            break;
                    }
                }
            }

            // Also after a file handed on to another board or computer
            m_ignoreDirtyFlag = false;
            this.Cursor = Cursors.Default;
            this.EnableControls(true);

            UpdateOptions();


            // Update Display
            UpdateDisplay();
        }

        public void ImportFile()
        {
            lstFiles.Select();

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Import Compilation";
            openFileDialog.Filter = "Compilation Files (*.zxc)|*.zxc";
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.InitialDirectory = FileAndDirectories.m_lastImportCompilationDirectory;

            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            ImportConfigFile(openFileDialog.FileName);

        }

        /// <summary>
        /// Merges programs from another compilation into the current one without clearing it or
        /// asking about saving. The flow matches LoadConfigFile, but the compilation name and
        /// recent list are left alone.
        /// </summary>
        private void ImportConfigFile(string filePath)
        {
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            this.EnableControls(false);

            FileAndDirectories.m_lastImportCompilationDirectory = Path.GetDirectoryName(filePath);

            string errorDetails;
            Status status = ImportConfiguration(filePath, out errorDetails);

            // As in loading, an unsupported board becomes a cancel, so no message is shown.
            if (status == Status.STATUS_UNSUPPORTED_PCB)
            {
                status = Status.STATUS_CANCEL;
            }

            // Every outcome except cancel marks the compilation changed, including errors that
            // arrive after some programs may have been added.
            if (status != Status.STATUS_CANCEL)
            {
                ConfigurationChanged();
            }

            // A file for another board skips the list selection and messages.
            if (status != Status.STATUS_OTHER_PCB)
            {

                lstFiles.SelectedItems.Clear();
                lstFiles.Select();

                if (lstFiles.Items.Count > 0)
                {
                    lstFiles.Items[0].Focused = true;
                    lstFiles.Items[0].Selected = true;
                    lstFiles.Items[0].EnsureVisible();
                }

                UpdateVisibilities();

                if (status == Status.STATUS_FILE_NOT_FOUND)
                {
                    MessageBox.Show(errorDetails + "\n" + filePath, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    switch (status)
                    {
                        case Status.STATUS_OK:
                            break;

                        case Status.STATUS_FULL:
                            break;

                        case Status.STATUS_ABORT:
                            break;

                        default:
                            if (status != Status.STATUS_CANCEL)
                            {
                                MessageBox.Show(errorDetails, "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            break;
                    }
                }
            }

            this.Cursor = Cursors.Default;

            this.EnableControls(true);
             
            UpdateOptions();

            // Update Display
            UpdateDisplay();
       }

        /// <summary>
        /// Checks the compilation header in order: root element, version, target computer, then
        /// board. Only a blank configuration takes over the title, startup mode and programmer
        /// option. LoadPrograms then adds the programs, and errorDetails carries the reason for any
        /// failure.
        /// </summary>
        private Status ImportConfiguration(string filePath, out string errorDetails)
        {
            // The default message is a prefix that the checks below extend with the specific
            // missing tag or invalid value.
            errorDetails = "Compilation file is corrupt.";

            XmlDocument xmlDoc = new XmlDocument();
            // With a null resolver, no external DTDs or entities referenced by the file are
            // loaded.
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.Load(filePath);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                errorDetails = "Compilation file not found:";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            catch (System.IO.FileNotFoundException)
            {
                errorDetails = "Compilation file not found:";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            catch (Exception)
            {
                // Any other load error, such as malformed XML, is reported as an invalid file with
                // the default message.
                return Status.STATUS_INVALID_FILE;
            }

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            if (xmlRoot.Name != "cartridge")
            {
                errorDetails += " - <cartridge> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode versionNode = GetNode("version", xmlRoot);
            if (versionNode == null)
            {
                errorDetails += " - <version> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            string innerText = versionNode.InnerText.Trim();

            // Only version "1" is accepted, which is the value SaveConfiguration writes.
            if (innerText != "1")
            {
                errorDetails = "Compilation version not supported.";
                return Status.STATUS_UNSUPPORTED_VERSION;
            }

            XmlNode targetNode = GetNode("target", xmlRoot);
            // A file without a target tag is a Spectrum compilation.
            innerText = (targetNode == null) ? "Spectrum" : targetNode.InnerText.Trim();

            if (innerText != m_computer)
            {
                string target = innerText;
                // For the message only, a target name ending in "K" has " ROM" appended.
                if (target.EndsWith("K"))
                {
                    target += " ROM";
                }

                errorDetails = "The compilation file is for the " + target + ".";
                return Status.STATUS_OTHER_COMPUTER;
            }


            XmlNode pcbNode = GetNode("pcb", xmlRoot);
            if (pcbNode == null)
            {
                errorDetails += " - <pcb> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            innerText = pcbNode.InnerText.Trim();

            // ZXC1 is the only board value rejected here. Callers turn this status into a silent
            // cancel.
            if (innerText == "ZXC1")
            {
                errorDetails = "Importing a ZXC1 configuration is not supported.";
                return Status.STATUS_UNSUPPORTED_PCB;
            }

            // When the compilation is empty, the imported file's cartridge settings replace the
            // current ones. Otherwise they are ignored and only programs are added.
            if (m_blankConfig)
            {
                XmlNode cartridgeTitleNode = GetNode("cartridgeTitle", xmlRoot);
                if (cartridgeTitleNode == null)
                {
                    errorDetails += " - <cartridgeTitle> tag not found.";
                    return Status.STATUS_INVALID_FILE;
                }

                innerText = cartridgeTitleNode.InnerText.Trim();
                // The title must be 1 to 32 characters after trimming and is stored in upper case.
                if (innerText.Length == 0 || innerText.Length > 32)
                {
                    errorDetails += " - Invalid cartridge title length.";
                    return Status.STATUS_INVALID_FILE;
                }

                tbxCartridgeTitle.Text = innerText.ToUpper();

                XmlNode startUpNode = GetNode("startup", xmlRoot);
                if (startUpNode == null)
                {
                    errorDetails += " - <startup> tag not found.";
                    return Status.STATUS_INVALID_FILE;
                }

                innerText = startUpNode.InnerText.Trim();
                if ((innerText != "Auto") && (innerText != "Menu"))
                {
                    errorDetails += " - Invalid start-up type.";
                    return Status.STATUS_INVALID_FILE;
                }

                cbxStartup.Text = innerText;

                XmlNode programmerNode = GetNode("includeProgrammer", xmlRoot);
                if (programmerNode != null)
                {
                    innerText = programmerNode.InnerText.Trim();
                    if ((innerText != "Yes") && (innerText != "No") && (innerText != "Hidden") && (innerText != "In Menu"))
                    {
                        errorDetails += " - Invalid Programmer option.";
                        return Status.STATUS_INVALID_FILE;
                    }

                    // An older "Yes" value is read as "Hidden".
                    if (innerText == "Yes")
                    {
                        innerText = "Hidden";
                    }

                    // The combo box is disabled while its text is set and then enabled again only
                    // if flash programming is available.
                    cbxIncludeFlash.Enabled = false;
                    cbxIncludeFlash.Text = innerText;
                    cbxIncludeFlash.Enabled = m_flashAvailable;
                }
            }

            // A valid header hands the parsed document to LoadPrograms, which sets the final
            // status and may replace errorDetails.
            return LoadPrograms(xmlDoc, filePath, ref errorDetails);
        }

    }
}
