/*
 * Manages the programs in a cartridge compilation, which are held twice: as FileProgram objects in
 * m_files and as lstFiles rows whose Tag points at the same object, kept in the same order.
 * InsertFile loads a file through LoadFile, places it after the selected row in both collections,
 * and on a Spectrum pulls in a hidden ZX80/ZX81 emulator ROM through CheckInsertEmulator.
 * UpdatePromDetails then asks m_prom to lay everything out and refreshes the usage boxes; a full
 * PROM makes the caller undo its change. Removal keeps emulators tied to the programs that use
 * them, removing an unused hidden emulator and, after confirmation, the programs that depend on a
 * removed emulator. The field editors store year, RAM size, paging and reference on the selected
 * program, saving the starting text in m_editedText on Enter so a change that no longer fits can
 * be reverted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using CartridgeCreator.Common;
using System.Resources;
using Ionic.Zip;

namespace CartridgeCreator.ZXC4
{
    public partial class ZXC4CartridgeCreator : UserControl, TargetPCB
    {
        /// <summary>
        /// Adds one file and reports how a batch should go on: STATUS_ABORT stops it, STATUS_OK
        /// lets it continue, STATUS_IGNORE means a lone duplicate was refused. morePrograms chooses
        /// between plain error boxes and "continue with remaining files?" prompts. With
        /// showDuplicateErrors false a duplicate is offered for replacement instead. prog comes
        /// back as the added program, the existing emulator that was revealed, or null. oldProg,
        /// setEmulator and changingEmulator serve callers that swap a file or its emulator, and
        /// updateDisplay false lets a caller defer the final UpdateDisplay.
        /// </summary>
        private Status InsertFile(string filePath, bool morePrograms,
            out FileProgram prog, bool showDuplicateErrors, bool loadedConfig, FileProgram oldProg,
            string setEmulator, bool changingEmulator, bool updateDisplay)
        {
            string progErrorMsg;
            int index;
            Status status = Status.STATUS_OK;

            prog = null;
            // The name is upper-cased before the lookup, and FileAlreadyAdded compares with ==, so
            // a match depends on FileName being stored in the same form.
            string filename = Path.GetFileName(filePath.ToUpper());

            // Check if file already added
            FileProgram alreadyAdded = FileAlreadyAdded(filename, out index);
            if (alreadyAdded != null)
            {
                // A hidden emulator is one that was pulled in to support ZX80/ZX81 programs, so
                // adding its file again reveals it in the menu rather than being treated as a
                // duplicate.
                if (alreadyAdded.Type == FileProgram.FileType.TYPE_ROM && ((FileROMImage)alreadyAdded).IsEmulator &&
                    alreadyAdded.DisplayInMenu == false)
                {
                    // Add emulator to menu
                    if (loadedConfig == true)
                    {
                        // The row is copied before RemoveAt, so the same content can be appended
                        // at the bottom. index is then updated to the new last position for
                        // MakeEmulatorVisible.
                        ListViewItem itemOld = CopyItem(lstFiles.Items[index]);

                        // We have to move emulators to the end of the list (which order in the menu),
                        // so here we have to remove it and re-insert it.
                        lstFiles.Items.RemoveAt(index);

                        // We need to add the emulator back to the bottom so that it appears
                        // in the menu there.
                        ListViewItem itemNew = lstFiles.Items.Add(itemOld);
                        index = itemNew.Index;
                    }

                    MakeEmulatorVisible((FileROMImage)alreadyAdded, index);

                    if (loadedConfig == true)
                    {
                        // Runs only when the row was moved to the bottom, after the emulator's
                        // visibility and InsertMenu have been updated.
                        ReOrderFilesList();
                    }

                    prog = alreadyAdded;
                    return Status.STATUS_OK;
                }
                else
                {
                    m_ignoreDirtyFlag = false; // Ensure that the cartridge creator window updates
                    ConfigurationChanged();

                    // Yes replaces the entry in place through ReplaceFileDetails. No keeps the
                    // existing entry and returns STATUS_OK, so a batch goes on. Cancel aborts.
                    if (showDuplicateErrors == false)
                    {
                        DialogResult ret = MessageBox.Show("The compilation already contains file " +
                            filename + "\n\nDo you want to replace it?", "Cartridge Creator",
                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                        if (ret == DialogResult.Cancel)
                        {
                            return Status.STATUS_ABORT;
                        }
                        else if (ret == DialogResult.Yes)
                        {
                            return ReplaceFileDetails(filePath, out prog);
                        }
                        else
                        {
                            return Status.STATUS_OK;
                        }
                    }

                    // When duplicates are reported rather than offered for replacement, a single
                    // file gets a warning and STATUS_IGNORE, while a batch asks whether to
                    // continue.
                    if (morePrograms == false)
                    {
                        MessageBox.Show("The compilation already contains file " + filename,
                            "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return Status.STATUS_IGNORE;
                    }

                    DialogResult continueResult = MessageBox.Show("The compilation already contains file " +
                        filename + "\n\nContinue with remaining files?", "Cartridge Creator",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (continueResult == DialogResult.No)
                    {
                        return Status.STATUS_ABORT;
                    }
                    else
                    {
                        return Status.STATUS_OK;
                    }
                }
            }

            // Any load failure leaves prog null and progErrorMsg set. Nothing has been inserted
            // yet, so no undo is needed.
            status = LoadFile(filePath, out prog, out progErrorMsg);
            if (status != Status.STATUS_OK)
            {
                m_ignoreDirtyFlag = false; // Ensure that the cartridge creator window updates
                ConfigurationChanged();

                // A single file gets an error box and the failing status is returned unchanged. In
                // a batch, the answer becomes ABORT or OK, so one bad file need not stop the rest.
                if (morePrograms == false)
                {
                    MessageBox.Show(progErrorMsg + ".", "Cartridge Creator",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    DialogResult ret = MessageBox.Show(progErrorMsg + ".\n\nContinue with remaining files?",
                        "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                    if (ret == DialogResult.No)
                    {
                        status = Status.STATUS_ABORT;
                    }
                    else
                    {
                        status = Status.STATUS_OK;
                    }
                }
                return status;
            }

            // We're going to want to select the most appropriate emulator first
            if (prog.Type == FileProgram.FileType.TYPE_ROM && ((FileROMImage)prog).IsEmulator == true)
            {
                // The freshly loaded object is discarded in favour of the registered emulator with
                // the same Description, looked up among ZX81 emulators first and ZX80 ones second.
                // That entry is marked visible. If neither list holds it, nothing is added and
                // STATUS_OK is returned with prog null.
                FileROMImage emulator = FindZX81Emulator(((FileROMImage)prog).Description);
                if (emulator == null)
                {
                    emulator = FindZX80Emulator(((FileROMImage)prog).Description);
                }
                if (emulator != null)
                {
                    emulator.VisibleInMenu = "Yes";
                }

                prog = emulator;

                if (prog == null)
                {
                    return Status.STATUS_OK;
                }
            }

            // We're changing the emulator for an existing ZX80/ZX81 file
            if (setEmulator != "")
            {
                prog.EmulatorRequired = setEmulator;
            }

            // If it's a snapshot replacement then we want to bring over its details
            if (oldProg != null)
            {
                prog.Title = oldProg.Title;
                prog.Publisher = oldProg.Publisher;
                prog.RAMSize = oldProg.RAMSize;
                prog.Reference = oldProg.Reference;
                prog.Year = oldProg.Year;
                prog.AutoRunLineNumber = oldProg.AutoRunLineNumber;
            }

            // Get index of currently selected item
            ListViewItem curItem = GetCurrentItem();
            // -1 means nothing is selected and the program is appended. Normally it goes after the
            // selection; when changingEmulator is true, it takes the selected row's own index.
            // Example: with row 2 selected, the new program lands at 3, or at 2 when the emulator
            // is being changed.
            int curIndex = -1;
            if (curItem != null)
            {
                curIndex = curItem.Index;
                if (changingEmulator == false)
                {
                    curIndex++;
                }
            }

            // Insert program after currently selected item
            if (curIndex == -1)
            {
                // The same curIndex is used for lstFiles below, keeping m_files and the list rows
                // in the same order.
                m_files.Add(prog);
            }
            else
            {
                m_files.Insert(curIndex, prog);
            }

            // Update the PROM contents, introducing an emulator if we need to
            bool emulatorJustAdded = false;
            FileROMImage linkedEmulator = null;
            // linkedEmulator is filled in for ZX80/ZX81 programs on a Spectrum. emulatorJustAdded
            // is true only when that emulator was newly appended to m_files, in which case a list
            // row for it is added further down.
            CheckInsertEmulator(prog, ref linkedEmulator, out emulatorJustAdded);

            // Update the PROM contents
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus != PROM.Status.STATUS_OK)
            {
                return RevertFile(promStatus, morePrograms, prog, emulatorJustAdded, linkedEmulator);
            }

            // Add details of new program to list
            lstFiles.SelectedItems.Clear();
            // Sub-items are added in column order: title, type, RAM, publisher, year, reference,
            // size and file name. Tag links the row to its program.
            ListViewItem listProgram = new ListViewItem(prog.Title);
            listProgram.SubItems.Add(prog.TypeDescription);
            listProgram.SubItems.Add(prog.RAMSize);
            listProgram.SubItems.Add(prog.Publisher);
            listProgram.SubItems.Add(prog.Year);
            listProgram.SubItems.Add(prog.Reference);
            listProgram.SubItems.Add(RoundKB(prog.SizeKB));
            listProgram.SubItems.Add(prog.FileNameText);
            listProgram.Tag = prog;
            SetProgramVisibility(listProgram, prog.DisplayInMenu);

            if (curIndex == -1)
            {
                lstFiles.Items.Add(listProgram);
            }
            else
            {
                lstFiles.Items.Insert(curIndex, listProgram);
            }
            listProgram.EnsureVisible();

            // The emulator row is appended at the end, matching its m_files.Add at the end in
            // CheckInsertEmulator. Its visibility styling shows that it is not in the menu.
            if (emulatorJustAdded == true)
            {
                // Add details of emulator to list
                lstFiles.SelectedItems.Clear();
                ListViewItem listEmulator = new ListViewItem(linkedEmulator.Title);
                listEmulator.SubItems.Add(linkedEmulator.TypeDescription);
                listEmulator.SubItems.Add(linkedEmulator.RAMSize);
                listEmulator.SubItems.Add(linkedEmulator.Publisher);
                listEmulator.SubItems.Add(linkedEmulator.Year);
                listEmulator.SubItems.Add(linkedEmulator.Reference);
                listEmulator.SubItems.Add(RoundKB(linkedEmulator.SizeKB));
                listEmulator.SubItems.Add(linkedEmulator.FileNameText);
                listEmulator.Tag = linkedEmulator;
                SetProgramVisibility(listEmulator, linkedEmulator.DisplayInMenu);

                lstFiles.Items.Add(listEmulator);
            }

            // The new program, not the emulator, ends up focused and selected, so the edit fields
            // act on it.
            lstFiles.Select();
            listProgram.Focused = true;
            listProgram.Selected = true;

            // Resize columns to fit new information
            lstFiles.Columns[COLUMN_FILE].Width = VARIABLE_WIDTH;

            // Batch callers can pass false and refresh once at the end.
            if (updateDisplay == true)
            {
                UpdateDisplay();
            }

            return Status.STATUS_OK;
        }

        /// <summary>
        /// On a Spectrum, links a ZX80 or ZX81 program to the emulator named by its
        /// EmulatorRequired. If no row with that emulator's file name exists yet, the emulator is
        /// appended to m_files, hidden and kept out of the menu, and emulatorJustAdded tells the
        /// caller to add its row. Other computers and other file types leave emulator and the flag
        /// untouched apart from resetting the flag.
        /// </summary>
        private void CheckInsertEmulator(FileProgram prog, ref FileROMImage emulator, out bool emulatorJustAdded)
        {
            emulatorJustAdded = false;
            int index;

            if (m_computer != "Spectrum")
            {
                return;
            }

            if (prog.Type == FileProgram.FileType.TYPE_ZX80)
            {
                emulator = FindZX80Emulator(prog.EmulatorRequired);
                // The check looks at lstFiles rows, so an emulator already shown in the list is
                // reused instead of being added twice.
                if (FileAlreadyAdded(emulator.FileName, out index) == null)
                {
                    // Add emulator to list but don't insert it into menu
                    emulator.VisibleInMenu = "No";
                    emulator.InsertMenu = false;
                    m_files.Add(emulator);
                    emulatorJustAdded = true;
                }

                ((FileZX80)prog).Emulator = emulator;
            }
            else if (prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                emulator = FindZX81Emulator(prog.EmulatorRequired);
                if (FileAlreadyAdded(emulator.FileName, out index) == null)
                {
                    // Add emulator to list but don't insert it into menu
                    emulator.VisibleInMenu = "No";
                    emulator.InsertMenu = false;
                    m_files.Add(emulator);
                    emulatorJustAdded = true;
                }

                ((FileZX81)prog).Emulator = emulator;
            }
        }

        /// <summary>
        /// Reapplies the visibility styling to every row from its program's DisplayInMenu, in list
        /// order.
        /// </summary>
        private void UpdateVisibilities()
        {
            for (int i = 0; i < lstFiles.Items.Count; i++)
            {
                ListViewItem item = lstFiles.Items[i];
                FileProgram prog = (FileProgram)item.Tag;
                SetProgramVisibility(item, prog.DisplayInMenu);
            }
        }

        /// <summary>
        /// Reveals a hidden emulator. It sets VisibleInMenu to Yes, works out InsertMenu, and
        /// re-lays out the PROM, reverting the visibility if it no longer fits. It then styles,
        /// focuses and selects the emulator's row.
        /// </summary>
        private Status MakeEmulatorVisible(FileROMImage existingProg, int index)
        {
            ListViewItem emulatorItem = lstFiles.Items[index];
            if (emulatorItem == null)
            {
                return Status.STATUS_INVALID_FILE;
            }

            emulatorItem.EnsureVisible();
            existingProg.VisibleInMenu = "Yes";

            // The count is taken after VisibleInMenu is set to Yes. InsertMenu is true only when a
            // menu is available and either more than one file is visible or the startup option is
            // Menu. Example: a count of 1 with startup not Menu gives false.
            uint count = m_prom.CountVisibleFiles(m_files);
            bool insertMenu = (existingProg.VisibleInMenu == "Yes" &&
                        (m_menuAvailable == true &&
                            (count > 1 || cbxStartup.Text == "Menu")));
            existingProg.InsertMenu = insertMenu;

            // Update with new list of programs
            PROM.Status ret = UpdatePromDetails();
            if (ret == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space to make the emulator visible." + FreeUpSpaceMsg(),
                    "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // UpdatePromDetails recomputes InsertMenu from the reverted visibility.
                existingProg.VisibleInMenu = "No";
                UpdatePromDetails();
            }

            // Styling is applied after the possible revert, so the row shows the final state
            // either way.
            SetProgramVisibility(emulatorItem, existingProg.DisplayInMenu);

            lstFiles.SelectedItems.Clear();
            lstFiles.Select();
            emulatorItem.Focused = true;
            emulatorItem.Selected = true;

            // Resize columns to fit new information
            lstFiles.Columns[COLUMN_FILE].Width = VARIABLE_WIDTH;

            return Status.STATUS_OK;
        }

        /// <summary>
        /// Swaps the content of an entry with the same file name for a freshly loaded copy, keeping
        /// its position. The row and the m_files entry are located separately by name, and
        /// STATUS_INVALID_FILE is returned if either is missing. A full PROM restores the original
        /// object and returns STATUS_FULL without a message, leaving that to the caller. Only on
        /// success are the row texts rewritten and the display refreshed.
        /// </summary>
        private Status ReplaceFileDetails(string filePath, out FileProgram prog)
        {
            ListViewItem replaceItem = null;
            FileProgram replacable = null;
            int replacableIndex = -1;
            prog = null;

            string filename = Path.GetFileName(filePath.ToUpper());
            
            // Find list item to replace
            foreach (ListViewItem listProgram in lstFiles.Items)
            {
                FileProgram item = (FileProgram)listProgram.Tag;
                if (item.FileName == filename)
                {
                    replaceItem = listProgram;
                    replacableIndex = listProgram.Index;
                    break;
                }
            }

            // Invalid file?
            if (replaceItem == null)
            {
                return Status.STATUS_INVALID_FILE;
            }

            // Find real file to replace
            foreach (FileProgram item in m_files)
            {
                if (item.FileName == filename)
                {
                    replacable = item;
                    break;
                }
            }

            if (replacable == null)
            {
                return Status.STATUS_INVALID_FILE;
            }

            string progErrorMsg;
            // If loading fails, the reason is shown, nothing has been changed yet and the load
            // status is returned unchanged.
            Status ret = LoadFile(filePath, out prog, out progErrorMsg);
            if (ret != Status.STATUS_OK)
            {
                MessageBox.Show(progErrorMsg + ".", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ret;
            }

            FileProgram restoreToOriginalFile = replacable;

            // Replace the file in the files list
            m_files[replacableIndex] = prog;
            // A ZX80/ZX81 copy keeps the emulator of the entry it replaces, which is already in
            // the list, and is linked to it.
            prog.EmulatorRequired = replacable.EmulatorRequired;
            FileROMImage emulator = null;
            bool emulatorJustAdded;
            CheckInsertEmulator(prog, ref emulator, out emulatorJustAdded);
            replacable = prog;
            replaceItem.Tag = prog;

            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus != PROM.Status.STATUS_OK)
            {
                // Both the m_files slot and the row Tag go back to the original object, so the
                // list and the layout stay consistent with each other.
                m_files[replacableIndex] = restoreToOriginalFile;
                replacable = restoreToOriginalFile;
                replaceItem.Tag = restoreToOriginalFile;
                return Status.STATUS_FULL;
            }

            // All good, so update the listview to reflect the changes.
            replaceItem.SubItems[COLUMN_TITLE].Text = prog.Title;
            replaceItem.SubItems[COLUMN_TYPE].Text = prog.TypeDescription;
            replaceItem.SubItems[COLUMN_RAM].Text = prog.RAMSize;
            replaceItem.SubItems[COLUMN_PUBLISHER].Text = prog.Publisher;
            replaceItem.SubItems[COLUMN_YEAR].Text = prog.Year;
            replaceItem.SubItems[COLUMN_REFERENCE].Text = prog.Reference;
            replaceItem.SubItems[COLUMN_SIZE].Text = RoundKB(prog.SizeKB);
            replaceItem.SubItems[COLUMN_FILE].Text = prog.FileNameText;
            replaceItem.EnsureVisible();
            SetProgramVisibility(replaceItem, prog.DisplayInMenu);

            lstFiles.SelectedItems.Clear();
            lstFiles.Select();
            replaceItem.Focused = true;
            replaceItem.Selected = true;

            // Resize columns to fit new information
            lstFiles.Columns[COLUMN_FILE].Width = VARIABLE_WIDTH;
            lstFiles.Refresh();
            UpdateDisplay();

            return Status.STATUS_OK;
        }

        /// <summary>
        /// Linear search over the rows' programs that returns the first exact FileName match and
        /// its row index, or null with index -1 when there is none.
        /// </summary>
        private FileProgram FileAlreadyAdded(string fileName, out int index)
        {
            for (int i = 0; i < lstFiles.Items.Count; i++)
            {
                FileProgram prog = (FileProgram)lstFiles.Items[i].Tag;
                if (prog.FileName == fileName)
                {
                    index = i;
                    return prog;
                }
            }

            index = -1;
            return null;
        }

        /// <summary>
        /// Lays out the current files with the cartridge title, menu availability and whether
        /// startup is Menu. It then shows the minimum PROM, programs, flash, menu and free space
        /// and the program count. The boxes are refreshed even when the layout failed, and the PROM
        /// status is passed back so callers can revert.
        /// </summary>
        private PROM.Status UpdatePromDetails()
        {
            PROM.Status status = m_prom.Update(
                tbxCartridgeTitle.Text,
                m_files, m_menuAvailable,
                (cbxStartup.Text == "Menu"));

            // Display usage details
            tbxMinPROM.Text = m_prom.GetPromDescription();
            tbxPrograms.Text = RoundKB(m_prom.SpaceProgramsKB);
            tbxFlash.Text = RoundKB(m_prom.SpaceFlashKB);
            // Free space is capacity minus the three nudged parts. Example: capacity 16, programs
            // 10.2, menu 1 and flash 0.5 give 16 - 10.2005 - 1.0005 - 0.5005 = 4.2985, which
            // RoundKB shows as "4.30K".
            tbxFree.Text = RoundKB(m_prom.GetPromCapacityKB() - RoundKBValue(m_prom.SpaceProgramsKB) -
                RoundKBValue(m_prom.SpaceMenuKB) - RoundKBValue(m_prom.SpaceFlashKB));
            tbxMenu.Text = RoundKB(m_prom.SpaceMenuKB);

            // Refresh repaints each box at once, before any message box that follows can block
            // painting.
            tbxMinPROM.Refresh();
            tbxPrograms.Refresh();
            tbxFlash.Refresh();
            tbxMenu.Refresh();
            tbxFree.Refresh();

            UpdateProgramCount();

            return status;
        }

        /// <summary>
        /// Formats to two decimals with a K suffix after adding 0.0005, using the current culture's
        /// decimal separator. Example: 12.5 becomes "12.50K".
        /// </summary>
        private string RoundKB(double valueKB)
        {
            return string.Format("{0:0.00}K", RoundKBValue(valueKB));
        }

        /// <summary>
        /// Returns the value plus 0.0005 without rounding it. The two-decimal formatting in RoundKB
        /// does the rounding.
        /// </summary>
        private double RoundKBValue(double valueKB)
        {
            return valueKB + 0.0005;
        }

        /// <summary>
        /// Counts the m_files entries with DisplayInMenu set and shows that number.
        /// </summary>
        private void UpdateProgramCount()
        {
            uint count = 0;

            foreach (FileProgram item in m_files)
            {
                if (item.DisplayInMenu == true)
                {
                    count++;
                }
            }

            tbxNumberOfPrograms.Text = count.ToString();
            tbxNumberOfPrograms.Refresh();
        }

        /// <summary>
        /// Picks the program class from the extension, upper-cased so the case of the file name
        /// does not matter. It refuses types the current computer does not take, then lets the
        /// object load and check itself. Every failure returns STATUS_INVALID_FILE with prog null
        /// and a message for the caller to show.
        /// </summary>
        private Status LoadFile(string filename, out FileProgram prog, out string progErrorMsg)
        {
            string extension = Path.GetExtension(filename).ToUpper();

            switch (extension)
            {
                case ".ROM":
                case ".BIN":
                    prog = new FileROMImage(filename, PROM.MENU_TABLE_ENTRY_LENGTH);
                    break;

                case ".SNA":
                    prog = new FileSnapshotSNA(filename, PROM.MENU_TABLE_ENTRY_LENGTH);
                    break;

                case ".Z80":
                    prog = new FileSnapshotZ80(filename, PROM.MENU_TABLE_ENTRY_LENGTH);
                    break;

                case ".SZX":
                    prog = new FileSnapshotSZX(filename, PROM.MENU_TABLE_ENTRY_LENGTH);
                    break;

                case ".O":
                case ".80":
                case ".P80":
                    // ZX80/ZX81 programs cannot run on the Spectrum without an emulator ROM, so
                    // they are refused outright when none is available.
                    if (m_computer == "Spectrum" && m_ZX80Emulators.Count == 0)
                    {
                        progErrorMsg = "No ZX80 emulator ROM available";
                        prog = null;
                        return Status.STATUS_INVALID_FILE;
                    }
                    prog = new FileZX80(filename, PROM.MENU_TABLE_ENTRY_LENGTH);
                    // On a Spectrum an emulator is guaranteed by the check above. Elsewhere the
                    // name is empty when none is registered. The first registered emulator is the
                    // default.
                    prog.EmulatorRequired = (m_ZX80Emulators.Count > 0) ? m_ZX80Emulators[0].Description : "";
                    prog.VisibleInMenuEnabled = false;
                    break;

                case ".P":
                case ".81":
                case ".P81":
                    if (m_computer == "Spectrum" && m_ZX81Emulators.Count == 0)
                    {
                        progErrorMsg = "No ZX81 emulator ROM available";
                        prog = null;
                        return Status.STATUS_INVALID_FILE;
                    }
                    prog = new FileZX81(filename, PROM.MENU_TABLE_ENTRY_LENGTH);
                    prog.EmulatorRequired = (m_ZX81Emulators.Count > 0) ? m_ZX81Emulators[0].Description : "";
                    ((FileZX81)prog).ZX81Emulation = (m_computer == "Spectrum");
                    prog.VisibleInMenuEnabled = false;
                    break;
   
                default:
                    // The object is created only to produce the standard unsupported-file message
                    // text.
                    progErrorMsg = new FileSnapshotZ80(filename, PROM.MENU_TABLE_ENTRY_LENGTH).ErrorMessage(
                        FileProgram.Status.STATUS_UNSUPPORTED_FILE, "");
                    prog = null;
                    return Status.STATUS_INVALID_FILE;
            }

            if (!ComputerTakes(prog.Type))
            {
                progErrorMsg = "The following file is not supported by this computer: " + Path.GetFileName(filename);
                prog = null;
                return Status.STATUS_INVALID_FILE;
            }

            // This will load the file and perform all necessary checks
            string errorMsg = "";
            // Passes whether the compilation already holds at least one file.
            FileProgram.Status ret = prog.Load(m_files.Count >= 1, ref errorMsg);
            if (ret != FileProgram.Status.STATUS_OK)
            {
                progErrorMsg = prog.ErrorMessage(ret, errorMsg);
                prog = null;
                return Status.STATUS_INVALID_FILE;
            }

            progErrorMsg = "";
            return Status.STATUS_OK;
        }

        /// <summary>
        /// Removes the selected program.
        /// </summary>
        public void tsbRemove_Click()
        {
            RemoveFile(false);
        }

        /// <summary>
        /// Acts only when the file list has keyboard focus, so the delete command does nothing
        /// while another control is being edited.
        /// </summary>
        public void deleteFileToolStripMenuItem_Click()
        {
            if (!lstFiles.Focused)
            {
                return;
            }

            RemoveFile(false);
        }

        /// <summary>
        /// Removes the first selected program. Removing a ZX80/ZX81 program may also remove its
        /// hidden emulator. Removing an emulator asks before removing the programs that use it.
        /// recursiveCall is true for removals made on the user's behalf, which skips that
        /// dependency prompt.
        /// </summary>
        private void RemoveFile(bool recursiveCall)
        {
            lstFiles.Select();

            ListView.SelectedIndexCollection indices = lstFiles.SelectedIndices;
            if (indices.Count == 0)
            {
                return;
            }

            // index and item are captured before RemoveEmulator or DeleteDependentPrograms can
            // change the selection.
            int index = indices[0];
            ListViewItem item = lstFiles.Items[index];
            FileProgram prog = (FileProgram)item.Tag;

            // Maintain a reference count of ZX80 and ZX81 emulators
            if (prog.Type == FileProgram.FileType.TYPE_ZX80 ||
                prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                // Runs before m_files.Remove, so this program is still counted. A dependency count
                // of 1 therefore means it is the emulator's last user.
                RemoveEmulator(prog);
            }

            // Check if any programs rely on this emulator
            if (prog.Type == FileProgram.FileType.TYPE_ROM && ((FileROMImage)prog).IsEmulator == true &&
                recursiveCall == false)
            {
                // dependencyList receives the display lines for the dialog, and dependencies
                // receives the programs themselves.
                List<string> dependencyList = new List<string>();
                List<FileProgram> dependencies = GetEmulatorDependencies((FileROMImage)prog, dependencyList);
                if (dependencies.Count > 0)
                {
                    string message = "A number of programs rely on emulator '" + ((FileROMImage)prog).Title +
                        "' and will also be removed.";

                    using RemoveEmulatorDialog dlg = new RemoveEmulatorDialog();
                    dlg.Question = message;
                    dlg.Filenames = dependencyList;
                    DialogResult result = dlg.ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        // Cancel returns before anything has been removed.
                        return;
                    }
                    DeleteDependentPrograms(dependencies);
                }
            }

            m_files.Remove(prog);
            lstFiles.Items.Remove(item);

            lstFiles.Columns[COLUMN_FILE].Width = VARIABLE_WIDTH;

            // Selection moves to the row that slid into the removed row's place, or to the last
            // row when the removed one was at the end. An empty list leaves nothing selected.
            if (index < lstFiles.Items.Count)
            {
                item = lstFiles.Items[index];
                lstFiles.SelectedItems.Clear();
                item.Selected = true;
            }
            else if (lstFiles.Items.Count > 0)
            {
                lstFiles.Items[lstFiles.Items.Count - 1].Selected = true;
            }

            UpdatePromDetails();
            UpdateDisplay();

            ConfigurationChanged();
            UpdateOptions();
        }

        /// <summary>
        /// Removes each dependent program by selecting it and calling RemoveFile(true), so no
        /// further prompts appear. DoEvents lets the wait cursor show before the loop starts.
        /// </summary>
        private void DeleteDependentPrograms(List<FileProgram> dependencies)
        {
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();

            foreach (FileProgram prog in dependencies)
            {
                SelectProgram(prog);
                RemoveFile(true);
            }

            this.Cursor = Cursors.Default;

            UpdateOptions();
            UpdateDisplay();
        }

        /// <summary>
        /// On a Spectrum, deals with the emulator of a ZX80/ZX81 program that is about to be
        /// removed. It acts only if the program's linked emulator has the same Description as the
        /// one its EmulatorRequired names. If this program is the only user, a hidden emulator is
        /// removed and a visible one has VisibleInMenuEnabled cleared. Example: with two programs
        /// on a hidden emulator, removing the first leaves the emulator, and removing the second
        /// takes it out.
        /// </summary>
        private void RemoveEmulator(FileProgram prog)
        {
            FileROMImage emulator;

            if (m_computer != "Spectrum")
            {
                return;
            }

            if (prog.Type == FileProgram.FileType.TYPE_ZX80) {
                emulator = FindZX80Emulator(prog.EmulatorRequired);

                if (((FileZX80)prog).Emulator.Description != emulator.Description)
                {
                    return;
                }
            }
            else
            {
                emulator = FindZX81Emulator(prog.EmulatorRequired);

                if (((FileZX81)prog).Emulator.Description != emulator.Description)
                {
                    return;
                }
            }

            if (emulator != null)
            {
                uint count = EmulatorDependencies(emulator);
                if (count == 1 && emulator.DisplayInMenu == false)
                {
                    SelectProgram(emulator);
                    RemoveFile(true);
                }
                else if (count == 1 && emulator.DisplayInMenu == true)
                {
                    emulator.VisibleInMenuEnabled = false;
                }
            }
        }

        /// <summary>
        /// Selects the row whose Tag is this exact object, compared by reference. If no row
        /// matches, the selection is left unchanged.
        /// </summary>
        private void SelectProgram(FileProgram program)
        {
            for (int i = 0; i < lstFiles.Items.Count; i++)
            {
                if ((FileProgram)lstFiles.Items[i].Tag == program)
                {
                    lstFiles.SelectedItems.Clear();
                    lstFiles.Items[i].Selected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Counts programs whose EmulatorRequired equals the emulator's Description, matched by
        /// name, not by link.
        /// </summary>
        private uint EmulatorDependencies(FileROMImage emulator)
        {
            uint ret = 0;
            foreach (FileProgram item in m_files) {
                if (item.EmulatorRequired == emulator.Description)
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the same Description match as EmulatorDependencies and adds a "Title (FILENAME)"
        /// line per match for the removal dialog.
        /// </summary>
        private List<FileProgram> GetEmulatorDependencies(FileROMImage emulator, List<string> dependencyList)
        {
            List<FileProgram> dependencies = new List<FileProgram>();

            foreach (FileProgram item in m_files)
            {
                if (item.EmulatorRequired == emulator.Description)
                {
                    dependencies.Add(item);
                    dependencyList.Add(item.Title + " (" + item.FileName + ")");
                }
            }
            return dependencies;
        }

        /// <summary>
        /// Clears the compilation after a Yes/No confirmation. No leaves everything as it is.
        /// </summary>
        public void removeAllFilesToolStripMenuItem_Click()
        {
            lstFiles.Select();

            DialogResult ret = MessageBox.Show("Remove all files?", "Cartridge Creator",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (ret == DialogResult.No)
            {
                return;
            }

            RemoveAllFiles();

            ConfigurationChanged();
        }

        /// <summary>
        /// Clears the rows, m_files and the PROM layout, then refreshes the usage boxes, the
        /// display and the options.
        /// </summary>
        private void RemoveAllFiles()
        {
            // Get rid of any specified files
            lstFiles.Items.Clear();

            // Resize columns to fit new information
            lstFiles.Columns[COLUMN_FILE].Width = VARIABLE_WIDTH;

            m_files.Clear();
            m_prom.Clear();

            UpdatePromDetails();
            UpdateDisplay();
            UpdateOptions();
        }

        private void cbxYear_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace (character 8) reach the box. Any other key is swallowed.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8)
            {
                e.Handled = true;
            }
        }

        private void cbxYear_Enter(object sender, EventArgs e)
        {
            // The Info colour marks the field being edited. The starting text is kept so Leave can
            // restore it if the year no longer fits.
            cbxYear.BackColor = SystemColors.Info;
            m_editedText = cbxYear.Text;
        }

        private void cbxYear_Leave(object sender, EventArgs e)
        {
            // Focus stays in the box until it holds either nothing or exactly four characters.
            // Example: "198" keeps focus, while an empty box is accepted.
            if (cbxYear.Text.Length != 0 && cbxYear.Text.Length != 4)
            {
                KeepFocus(cbxYear);
                return;
            }

            // Check valid year
            if (cbxYear.Text.Length != 0)
            {
                // The same limits as TextChanged, from 1980 to the current year.
                if (!uint.TryParse(cbxYear.Text, out uint year) || year < 1980 || year > DateTime.Now.Year)
                {
                    KeepFocus(cbxYear);
                    return;
                }
            }

            cbxYear.BackColor = SystemColors.Window;

            ListViewItem listProgram;
            FileProgram prog = GetCurrentProgramItem(out listProgram);
            if (prog == null)
            {
                return;
            }

            // The year was already stored by TextChanged. Leaving only checks that the longer text
            // still fits and reverts it if not.
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space to include the year text." + FreeUpSpaceMsg(),
                    "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Revert to original tag
                cbxYear.Text = m_editedText;

                // Now revert the list item
                prog.Year = cbxYear.Text;
                listProgram.SubItems[COLUMN_YEAR].Text = cbxYear.Text;

                UpdatePromDetails();
            }

            UpdateDisplay();
        }

        private void cbxYear_TextChanged(object sender, EventArgs e)
        {
            // Partial input is not stored. Example: typing "19" does nothing, while "1985" is
            // passed on once it falls within 1980 to the current year.
            if (cbxYear.Text.Length != 0 && cbxYear.Text.Length != 4)
            {
                return;
            }

            // Check valid year
            if (cbxYear.Text.Length != 0)
            {
                if (!uint.TryParse(cbxYear.Text, out uint year) || year < 1980 || year > DateTime.Now.Year)
                {
                    return;
                }
            }

            cbxYear_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Stores the year on the program and its row without checking PROM space, which happens on
        /// Leave.
        /// </summary>
        private void cbxYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem listProgram;
            FileProgram prog = GetCurrentProgramItem(out listProgram);
            if (prog == null)
            {
                return;
            }

            prog.Year = cbxYear.Text;
            listProgram.SubItems[COLUMN_YEAR].Text = cbxYear.Text;

            ConfigurationChanged();
        }

        /// <summary>
        /// Returns the row at the first selected index, or null when nothing is selected.
        /// </summary>
        private ListViewItem GetCurrentItem()
        {
            ListView.SelectedIndexCollection indices = lstFiles.SelectedIndices;
            if (indices.Count == 0)
            {
                return null;
            }

            return lstFiles.Items[indices[0]];
        }

        private FileProgram GetCurrentProgram()
        {
            ListViewItem item = GetCurrentItem();
            if (item == null)
            {
                return null;
            }

            return (FileProgram)item.Tag;
        }

        /// <summary>
        /// Returns the program at the first selected index and its row through item, or null for
        /// both when nothing is selected.
        /// </summary>
        private FileProgram GetCurrentProgramItem(out ListViewItem item)
        {
            ListView.SelectedIndexCollection indices = lstFiles.SelectedIndices;
            if (indices.Count == 0)
            {
                item = null;
                return null;
            }

            item = lstFiles.Items[indices[0]];
            return (FileProgram)item.Tag;
        }

        private void cbxRAMSize_Enter(object sender, EventArgs e)
        {
            // The starting text is kept so a change that no longer fits can be reverted.
            m_editedText = cbxRAMSize.Text;
            cbxRAMSize.BackColor = SystemColors.Info;
        }

        private void cbxRAMSize_Leave(object sender, EventArgs e)
        {
            cbxRAMSize.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// A changed RAM size is stored on the program and its row. ZX80 and ZX81 programs then
        /// regenerate their file, told whether more than one file is visible. If the layout is now
        /// full, the previous text is restored and the layout redone; otherwise the configuration
        /// is marked as changed.
        /// </summary>
        private void cbxRAMSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem listProgram;
            FileProgram prog = GetCurrentProgramItem(out listProgram);
            if (prog == null)
            {
                return;
            }

            // Selecting the same value again does nothing, which avoids a needless re-layout.
            if (prog.RAMSize == cbxRAMSize.Text)
            {
                return;
            }

            prog.RAMSize = cbxRAMSize.Text;
            listProgram.SubItems[COLUMN_RAM].Text = cbxRAMSize.Text;

            if (prog.Type == FileProgram.FileType.TYPE_ZX80)
            {
                ((FileZX80)prog).GenerateFile(m_prom.CountVisibleFiles(m_files) > 1);
            }
            else if (prog.Type == FileProgram.FileType.TYPE_ZX81)
            {
                ((FileZX81)prog).GenerateFile(m_prom.CountVisibleFiles(m_files) > 1);
            }

            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space to store larger RAM text." + FreeUpSpaceMsg(),
                    "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Revert to original tag
                cbxRAMSize.Text = m_editedText;

                // Now revert the list item
                prog.RAMSize = cbxRAMSize.Text;
                listProgram.SubItems[COLUMN_RAM].Text = cbxRAMSize.Text;

                UpdatePromDetails();
            }
            else
            {
                ConfigurationChanged();
            }

            UpdateDisplay();
        }

        private void cbxPagingLocked_Enter(object sender, EventArgs e)
        {
            m_editedText = cbxPagingLocked.Text;
            cbxPagingLocked.BackColor = SystemColors.Info;
        }

        private void cbxPagingLocked_Leave(object sender, EventArgs e)
        {
            cbxPagingLocked.BackColor = SystemColors.Window;
        }

        private void cbxPagingLocked_SelectedIndexChanged(object sender, EventArgs e)
        {
            FileProgram prog = GetCurrentProgram();
            if (prog == null)
            {
                return;
            }

            // The text maps onto two flags. PAGING_128_ZXC sets both, PAGING_128 sets only the 128
            // flag, PAGING_ZXC sets only the cartridge flag, and any other text clears both.
            bool spectrum128PagingLocked = (
                cbxPagingLocked.Text == PAGING_128 ||
                cbxPagingLocked.Text == PAGING_128_ZXC
            );
            bool cartridgePagingLocked = (
                cbxPagingLocked.Text == PAGING_ZXC ||
                cbxPagingLocked.Text == PAGING_128_ZXC
            );
            // Nothing changes when both flags already match, so re-selecting the current option
            // does not re-lay out the PROM.
            if (
                prog.Spectrum128PagingLocked == spectrum128PagingLocked &&
                prog.CartridgePagingLocked == cartridgePagingLocked
            )
            {
                return;
            }

            prog.Spectrum128PagingLocked = spectrum128PagingLocked;
            prog.CartridgePagingLocked = cartridgePagingLocked;

            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space to store new paging option." + FreeUpSpaceMsg(),
                    "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Revert to original value
                cbxPagingLocked.Text = m_editedText;

                // The reverted text goes through the same mapping, so the flags match the restored
                // selection.
                spectrum128PagingLocked = (
                    cbxPagingLocked.Text == PAGING_128 ||
                    cbxPagingLocked.Text == PAGING_128_ZXC
                );
                cartridgePagingLocked = (
                    cbxPagingLocked.Text == PAGING_ZXC ||
                    cbxPagingLocked.Text == PAGING_128_ZXC
                );
                prog.Spectrum128PagingLocked = spectrum128PagingLocked;
                prog.CartridgePagingLocked = cartridgePagingLocked;

                UpdatePromDetails();
            }
            else
            {
                ConfigurationChanged();
            }

            UpdateDisplay();
        }

        private Boolean ValidKeyCode(Char code)
        {
            // Accepts control characters, which keeps keys such as backspace working, and
            // printable ASCII from space (0x20) to tilde (0x7E).
            return (Char.IsControl(code) || code >= 0x20 && code <= 0x7e);
        }

        /// <summary>
        /// Drops characters ValidKeyCode rejects, such as pasted ones, and cuts the text to
        /// MaxLength when MaxLength is set.
        /// </summary>
        private void Sanitize(TextBox textBox)
        {
            var pos = textBox.SelectionStart;
            var len = textBox.SelectionLength;
            var text = new String(textBox.Text.Where(c => ValidKeyCode(c)).ToArray());
            if (textBox.MaxLength > 0 && text.Length > textBox.MaxLength)
            {
                text = text.Substring(0, textBox.MaxLength);
            }
            // The text is written back only when it changed. The write raises TextChanged again,
            // and the second pass finds nothing to change, which ends the loop. The caret is put
            // back at its old position, limited to the new length.
            if (textBox.Text != text)
            {
                textBox.Text = text;
                textBox.SelectionStart = Math.Min(pos, textBox.Text.Length); 
                textBox.SelectionLength = len;
            }
        }

        private void tbxReference_KeyPress(object sender, KeyPressEventArgs e)
        {
            ListViewItem listProgram;
            FileProgram prog = GetCurrentProgramItem(out listProgram);
            if (prog == null)
            {
                return;
            }

            // MaxLength is set on every key press from the selected program, so the limit follows
            // whichever program is selected.
            if (prog.Type == FileProgram.FileType.TYPE_SNAPSHOT_SNA ||
                prog.Type == FileProgram.FileType.TYPE_SNAPSHOT_Z80 ||
                prog.Type == FileProgram.FileType.TYPE_SNAPSHOT_SZX)
            {
                // Need one spare character so we can compare the two
                tbxReference.MaxLength = (int)(prog.MaxReferenceLength - 1);
            }
            else
            {
                tbxReference.MaxLength = (int)(prog.MaxReferenceLength);
            }

            // Invalid characters are swallowed before they reach the box. A valid key also marks
            // the configuration as changed.
            if (ValidKeyCode(e.KeyChar) == false)
            {
                e.Handled = true;
                return;
            }
            ConfigurationChanged();
        }

        private void tbxReference_TextChanged(object sender, EventArgs e)
        {
            // Sanitizing runs first, so the stored reference never holds characters the keyboard
            // filter would have blocked.
            Sanitize(tbxReference);

            ListViewItem listProgram;
            FileProgram prog = GetCurrentProgramItem(out listProgram);
            if (prog == null)
            {
                return;
            }

            prog.Reference = tbxReference.Text;
            listProgram.SubItems[COLUMN_REFERENCE].Text = tbxReference.Text;

            ConfigurationChanged();
        }

        /// <summary>
        /// The starting text is kept in m_editedText, and copy and paste controls are enabled while
        /// the reference box is being edited.
        /// </summary>
        private void tbxReference_Enter(object sender, EventArgs e)
        {
            tbxReference.BackColor = SystemColors.Info;
            m_editedText = tbxReference.Text;
            m_mainForm.EnableCopyPasteControls(true);
        }
    }
}
