/*
 * Keeps the program list, the edit boxes and each FileProgram in step, and writes the finished
 * cartridge to disk. Text edits go to the program on every keystroke. On Leave the PROM layout is
 * recomputed through UpdatePromDetails, and if it reports full, the value saved in m_editedText on
 * Enter is restored. Reordering by drag or by the move commands shifts the list entry and, for the
 * commands, m_files together, and undoes the move when the new arrangement does not fit.
 * CreateImage picks a format from the save dialog and writes m_prom's bank data as a raw image, a
 * programming file, a TAP file or a TZX file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Security.Cryptography;

namespace CartridgeCreator.ZXC4
{
    public partial class ZXC4CartridgeCreator : UserControl, TargetPCB
    {
        private void tbxReference_Leave(object sender, EventArgs e)
        {
            // The box returns to its normal colour here, before any checks, because none of the
            // paths below leaves focus in it.
            tbxReference.BackColor = SystemColors.Window;
            tbxReference.Text = tbxReference.Text.Trim();
            ListViewItem item;
            // With no program selected there is nothing to size or roll back, so the handler stops
            // here and leaves copy/paste enabled.
            FileProgram prog = GetCurrentProgramItem(out item);
            if (prog == null) return;
            // The new text was already stored in the program while typing, so this recomputation
            // measures the layout with the edited reference in place.
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for new reference text." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Rollback restores the text from when the box was entered and writes it to the
                // program and the Reference column. The layout is then recomputed, and that second
                // status is not checked.
                tbxReference.Text = m_editedText;
                prog.Reference = tbxReference.Text;
                item.SubItems[COLUMN_REFERENCE].Text = tbxReference.Text;
                UpdatePromDetails();
            }
            UpdateDisplay();
            tbxReference.Modified = false;
            m_mainForm.EnableCopyPasteControls(false);
        }

        /// <summary>
        /// Sends focus back to a box whose Leave refuses its value. Under Mono a Focus call made
        /// inside Leave is undone by the focus change still in progress, so it is made once that
        /// change has finished.
        /// </summary>
        private void KeepFocus(Control box)
        {
            BeginInvoke(new MethodInvoker(delegate { box.Focus(); }));
        }

        private void tbxTitle_Enter(object sender, EventArgs e)
        {
            tbxTitle.BackColor = SystemColors.Info;
            m_editedText = tbxTitle.Text;
            m_mainForm.EnableCopyPasteControls(true);
        }

        /// <summary>
        /// Same commit-and-rollback pattern as the reference box. An empty title is refused rather
        /// than rolled back.
        /// </summary>
        private void tbxTitle_Leave(object sender, EventArgs e)
        {
            tbxTitle.Text = tbxTitle.Text.Trim();
            if (tbxTitle.Text.Length == 0)
            {
                // Focus is sent back and the method returns before the colour and copy/paste state
                // are reset, so the box still looks and behaves as being edited.
                KeepFocus(tbxTitle);
                return;
            }

            ListViewItem item;
            FileProgram prog = GetCurrentProgramItem(out item);
            if (prog == null) return;
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for new program title." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                tbxTitle.Text = m_editedText;
                prog.Title = tbxTitle.Text;
                item.Text = tbxTitle.Text;
                UpdatePromDetails();
            }
            UpdateDisplay();
            tbxTitle.BackColor = SystemColors.Window;
            tbxTitle.Modified = false;
            m_mainForm.EnableCopyPasteControls(false);
        }

        private void tbxTitle_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking the key as handled stops any character that fails ValidKeyCode from reaching
            // the box.
            if (!ValidKeyCode(e.KeyChar))
                e.Handled = true;
        }

        private void tbxTitle_TextChanged(object sender, EventArgs e)
        {
            // Sanitize runs first so the comparison and the stored title use the cleaned text.
            Sanitize(tbxTitle);
            ListViewItem item;
            FileProgram prog = GetCurrentProgramItem(out item);
            if (prog == null) return;
            // Loading a selection sets this box's Text, which raises this handler, so an unchanged
            // title returns here without calling ConfigurationChanged.
            if (prog.Title == tbxTitle.Text) return;
            prog.Title = tbxTitle.Text;
            item.Text = tbxTitle.Text;
            ConfigurationChanged();
        }

        private void lstFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The flag is saved and restored rather than cleared afterwards, so a caller that had
            // already raised it keeps it raised.
            bool ignoreFlag = m_ignoreDirtyFlag;

            ListViewItem item = GetCurrentItem();
            if (item == null)
            {
                // An empty selection still refreshes the display and options so that the controls
                // reflect that nothing is selected.
                m_ignoreDirtyFlag = true;
                lstFiles.SelectedItems.Clear();
                UpdateDisplay();
                UpdateOptions();
                m_ignoreDirtyFlag = ignoreFlag;
                return;
            }

            // Setting Text on the boxes below raises their TextChanged handlers, which call
            // ConfigurationChanged, so the flag is raised for the whole load.
            m_ignoreDirtyFlag = true;
            FileProgram definition = (FileProgram)item.Tag;

            // The RAM size and autorun choices come from the program itself, so both lists are
            // rebuilt before their Text is set.
            cbxRAMSize.Items.Clear();
            List<string> availRAMSizes = definition.GetRAMSizes();
            foreach (string s in availRAMSizes)
                cbxRAMSize.Items.Add(s);

            cbxAutorun.Items.Clear();
            List<string> availLineNumbers = definition.GetLineNumbers();
            foreach (string s in availLineNumbers)
                cbxAutorun.Items.Add(s);

            // Update paging locked options
            UpdatePagingLockedList(definition);

            tbxTitle.Text = definition.Title;
            tbxPublisher.Text = definition.Publisher;
            tbxType.Text = definition.TypeDescription;
            tbxReference.Text = definition.Reference;

            // Set parameters for specific program type
            cbxRAMSize.Text = definition.RAMSize;
            cbxYear.Text = definition.Year;
            cbxAutorun.Text = definition.AutoRunLineNumber;
            // The two lock flags map to four labels: both set gives PAGING_128_ZXC, only one gives
            // PAGING_128 or PAGING_ZXC, and neither gives PAGING_NONE.
            if (definition.Spectrum128PagingLocked && definition.CartridgePagingLocked)
                cbxPagingLocked.Text = PAGING_128_ZXC;
            else if (definition.Spectrum128PagingLocked)
                cbxPagingLocked.Text = PAGING_128;
            else if (definition.CartridgePagingLocked)
                cbxPagingLocked.Text = PAGING_ZXC;
            else
                cbxPagingLocked.Text = PAGING_NONE;

            tbxFile.Text = definition.FilePath;
            tbxColourFile.Text = Path.GetFileName(definition.ColourFilePath);
            tbxCharactersFile.Text = Path.GetFileName(definition.CharactersFilePath);
            // Putting the caret at the end keeps the file name, not the start of the path, in view
            // when the path is wider than the box.
            tbxFile.SelectionStart = tbxFile.Text.Length;
            tbxFile.Refresh();

            cbxEmulator.Items.Clear();
            // Only ZX80 and ZX81 programs get emulator choices. For any other type the list stays
            // empty and its Text is not set.
            if (definition.Type == FileProgram.FileType.TYPE_ZX80)
            {
                foreach (FileROMImage em in m_ZX80Emulators)
                    cbxEmulator.Items.Add(em.Description);
                cbxEmulator.Text = definition.EmulatorRequired;
            }
            if (definition.Type == FileProgram.FileType.TYPE_ZX81)
            {
                foreach (FileROMImage em in m_ZX81Emulators)
                    cbxEmulator.Items.Add(em.Description);
                cbxEmulator.Text = definition.EmulatorRequired;
            }

            cbxPause.Items.Clear();
            cbxPause.Items.Add("Yes");
            cbxPause.Items.Add("No");
            if (definition.Pause)
                cbxPause.Text = "Yes";
            else
                cbxPause.Text = "No";

            cbxVisibleInMenu.Items.Clear();
            cbxVisibleInMenu.Items.Add("Yes");
            cbxVisibleInMenu.Items.Add("No");
            // Unlike Pause, this is set straight from a string property, so a value other than
            // "Yes" or "No" shows as typed text.
            cbxVisibleInMenu.Text = definition.VisibleInMenu;

            UpdateDisplay();
            UpdateOptions();
            m_ignoreDirtyFlag = ignoreFlag;
        }

        /// <summary>
        /// Sets the foreground colour of list entries to indicate additional program settings
        /// </summary>
        /// <param name="selectedProg">Currently selected program in the list</param>
        private void HighlightFiles(FileProgram selectedProg)
        {
            // The colour is decided per entry: red wins over the menu-visibility colours, and grey
            // marks entries not shown in the menu.
            for (int n = 0; n < lstFiles.Items.Count; n++)
            {
                FileProgram listedProg = (FileProgram)lstFiles.Items[n].Tag;
                bool highlightedItem = false;
                // Highlighting applies only when the selection is a ROM whose IsEmulator is true.
                // In every other case, including a null selection, entries fall back to the
                // visibility colours.
                if (selectedProg != null && selectedProg.Type == FileProgram.FileType.TYPE_ROM && ((FileROMImage)selectedProg).IsEmulator)
                {
                    // Selected program is an emulator ROM, so highlight all those programs which require this emulator
                    if (listedProg.Type == FileProgram.FileType.TYPE_ZX80 || listedProg.Type == FileProgram.FileType.TYPE_ZX81)
                    {
                        // A match is made by comparing the emulator text stored on the program
                        // with the ROM's Description, the same text the emulator combo box lists.
                        if (listedProg.EmulatorRequired == ((FileROMImage)selectedProg).Description)
                            highlightedItem = true;
                    }
                }
                if (highlightedItem)
                    lstFiles.Items[n].ForeColor = Color.Red;
                else if (listedProg.DisplayInMenu)
                    lstFiles.Items[n].ForeColor = SystemColors.WindowText;
                else
                    lstFiles.Items[n].ForeColor = SystemColors.GrayText;
            }
        }

        /// <summary>
        /// Gives each program type its own set of paging choices. A type not listed in the switch
        /// leaves the list empty.
        /// </summary>
        private void UpdatePagingLockedList(FileProgram prog)
        {
            cbxPagingLocked.Items.Clear();
            switch (prog.Type)
            {
                case FileProgram.FileType.TYPE_ROM:
                    cbxPagingLocked.Items.Add(PAGING_NONE);
                    cbxPagingLocked.Items.Add(PAGING_128);
                    cbxPagingLocked.Items.Add(PAGING_ZXC);
                    cbxPagingLocked.Items.Add(PAGING_128_ZXC);
                    break;
                case FileProgram.FileType.TYPE_DISABLE:
                    cbxPagingLocked.Items.Add(PAGING_ZXC);
                    break;
                case FileProgram.FileType.TYPE_PROGRAMMER:
                    cbxPagingLocked.Items.Add(PAGING_NONE);
                    break;
                case FileProgram.FileType.TYPE_SNAPSHOT_SNA:
                case FileProgram.FileType.TYPE_SNAPSHOT_Z80:
                case FileProgram.FileType.TYPE_SNAPSHOT_SZX:
                    // A snapshot whose RAMSize is exactly "128K" is offered only PAGING_ZXC. Any
                    // other size is offered only PAGING_128_ZXC.
                    if (prog.RAMSize == "128K")
                        cbxPagingLocked.Items.Add(PAGING_ZXC);
                    else
                        cbxPagingLocked.Items.Add(PAGING_128_ZXC);
                    break;
                case FileProgram.FileType.TYPE_ZX80:
                case FileProgram.FileType.TYPE_ZX81:
                    cbxPagingLocked.Items.Add(PAGING_NONE);
                    cbxPagingLocked.Items.Add(PAGING_128);
                    cbxPagingLocked.Items.Add(PAGING_ZXC);
                    cbxPagingLocked.Items.Add(PAGING_128_ZXC);
                    break;
            }
        }

        /// <summary>
        /// Fills the per-program space boxes and sets which cartridge-wide controls may be used. A
        /// null program clears the boxes and disables the title and startup controls.
        /// </summary>
        private void DisplayProgramSpaceUsage(FileProgram prog)
        {
            // enabled is true when the cursor is not the wait cursor. It keeps the controls
            // disabled while an image is being written.
            bool enabled = (this.Cursor != Cursors.WaitCursor);

            if (prog != null) 
            {
                uint visibleProgs = m_prom.CountVisibleFiles(m_files);
                // Enable these controls only for the top programs on the menu
                tbxCartridgeTitle.Enabled = (enabled && (visibleProgs >= 1));
                // The startup box also needs the menu to be available. For example, with two
                // visible programs it is disabled even though the cartridge title box is enabled.
                cbxStartup.Enabled = enabled && (m_menuAvailable) && (visibleProgs == 1);
                // Memory type can be chosen only while the PROM capacity is 128 KB or less.
                cbxMemoryType.Enabled = (enabled && m_prom.GetPromCapacityKB() <= 128);

                tbxFileProgram.Text = RoundKB(prog.ProgramSpaceKB);
                tbxFileMenu.Text = RoundKB(prog.MenuSpaceKB);
                tbxFilePaging.Text = RoundKB(prog.PagingSpaceKB);
                tbxFileDead.Text = RoundKB(prog.DeadSpaceKB);
            }
            else
            {
                tbxFileProgram.Text = "";
                tbxFileMenu.Text = "";
                tbxFilePaging.Text = "";
                tbxFileDead.Text = "";

                tbxCartridgeTitle.Enabled = false;
                cbxStartup.Enabled = false;
            }

            // Enable options as appropriate
            cbxIncludeFlash.Enabled = (enabled && m_flashAvailable && (m_prom.SpaceFree >= m_prom.FlashSize || cbxIncludeFlash.Text != "No"));
        }

        /// <summary>
        /// Refreshes each program's displayed size and menu visibility in the list
        /// </summary>
        private void RefreshProgramSizes()
        {
            for (int n = 0; n < lstFiles.Items.Count; n++)
            {
                ListViewItem item = lstFiles.Items[n];
                FileProgram prog = (FileProgram)item.Tag;
                // Sizes are re-read from each program because a layout change can change them
                // without the list being rebuilt.
                item.SubItems[COLUMN_SIZE].Text = RoundKB(prog.SizeKB);
                SetProgramVisibility(item, prog.DisplayInMenu);
            }
        }

        /// <summary>
        /// Visible entries use the window colours. Hidden ones get a light background and grey
        /// text, so they stay readable but look inactive.
        /// </summary>
        private void SetProgramVisibility(ListViewItem item, bool visible)
        {
            if (visible)
            {
                item.BackColor = SystemColors.Window;
                item.ForeColor = SystemColors.WindowText;
            }
            else
            {
                item.BackColor = SystemColors.ControlLight;
                item.ForeColor = SystemColors.GrayText;
            }
        }

        private void lstFiles_ItemDrag(object sender, ItemDragEventArgs e)
        {
            ListViewItem item = (ListViewItem)e.Item;
            // The dragged object is the ListViewItem itself, which is what lstFiles_DragDrop tests
            // for to tell a reorder from a file drop.
            this.DoDragDrop(item, DragDropEffects.Move);            
        }

        private void lstFiles_DragEnter(object sender, DragEventArgs e)
        {
            // Files dragged in from outside are copied in, while a drag from inside the list is a
            // move.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.Move;
        }

        private void lstFiles_DragOver(object sender, DragEventArgs e)
        {
            // Scrolling is only needed when reordering, so external file drags skip it.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                return;

            // Retrieve the client coordinates of the mouse pointer.
            Point targetPoint = lstFiles.PointToClient(new Point(e.X, e.Y));

            // Retrieve the index of the item closest to the mouse pointer.
            ListViewItem dragToItem = lstFiles.GetItemAt(targetPoint.X, targetPoint.Y);

            if (dragToItem == null) return;

            // Bringing the neighbours on both sides into view scrolls the list as the pointer
            // nears its top or bottom edge.
            if (dragToItem.Index < lstFiles.Items.Count - 1) lstFiles.Items[dragToItem.Index + 1].EnsureVisible();
            if (dragToItem.Index >= 1) lstFiles.Items[dragToItem.Index - 1].EnsureVisible();
        }

        private void lstFiles_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                External_DragDrop(sender, e);
            else if (e.Data.GetDataPresent(typeof(ListViewItem)))
                ListFiles_DragDrop(sender, e);
        }

        /// <summary>
        /// Only the first dropped file's extension is checked, and ToUpper makes the check
        /// case-insensitive.
        /// </summary>
        private void External_DragDrop(object sender, DragEventArgs e)
        {
            // Assign the file names to an array.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            // If the user dropped an .ZXC file then attempt to load it
            string ft = Path.GetExtension(files[0]);
            if (ft.ToUpper().Equals(".ZXC"))
            {
                // A configuration file replaces the whole drop, so any other files dropped with it
                // are not added.
                LoadRecentConfigFile(files[0]);
                return;
            }

            // Every dropped file goes to AddNewFiles when the first is not a configuration file.
            AddNewFiles(ref files);
        }

        /// <summary>
        /// The copy is inserted before the original is removed, so the entry ends up just above the
        /// target row whichever way it moves. For [A,B,C], dropping A on C inserts at 2 giving
        /// [A,B,A',C], then removing A gives [B,A',C]. Dropping C on A gives [C',A,B].
        /// </summary>
        private void ListFiles_DragDrop(object sender, DragEventArgs e)
        {
            // Retrieve the client coordinates of the drop location.
            Point targetPoint = lstFiles.PointToClient(new Point(e.X, e.Y));

            // Retrieve the index of the item closest to the drop location.
            ListViewItem dropContainer = lstFiles.GetItemAt(targetPoint.X, targetPoint.Y);
            int dropIndex;
            if (dropContainer == null)
                dropIndex = lstFiles.Items.Count;
            else
                dropIndex = dropContainer.Index;

            // Remove dropped file from the list and re-insert it at the new location.
            if (dropIndex == lstFiles.SelectedIndices[0]) return;

            // The moved entry is taken from the selection, so this depends on the dragged entry
            // still being the selected one.
            ListViewItem movedFile = lstFiles.SelectedItems[0];
            // The old index is kept for the rollback. There the entry is removed before it is
            // reinserted, so this index again means its original position.
            int movedIndex = movedFile.Index;
            lstFiles.SelectedItems.Clear();

            ListViewItem dropNode = CopyItem(movedFile);
            lstFiles.Items.Insert(dropIndex, dropNode);
            lstFiles.Items.Remove(movedFile);
            dropNode.Selected = true;
            dropNode.Focused = true;

            // The file order and the space figures are recomputed from the list's new order before
            // the fit is checked.
            ReOrderFilesList();
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for the files in this arrangement. Try re-ordering the files." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // If the new order does not fit, the moved entry goes back to its old index, the
                // files and the space figures follow it, and the configuration is not marked as
                // changed.
                movedFile = lstFiles.SelectedItems[0];
                lstFiles.SelectedItems.Clear();

                dropNode = CopyItem(movedFile);
                lstFiles.Items.Remove(movedFile);
                lstFiles.Items.Insert(movedIndex, dropNode);
                dropNode.Selected = true;
                dropNode.Focused = true;
                ReOrderFilesList();
                UpdatePromDetails();
            }
            else
            {
                ConfigurationChanged();
            }

            UpdateDisplay();
            UpdateOptions();
        }

        /// <summary>
        /// Copies a list entry for the moves. Mono's ListViewItem.Clone leaves the copy's columns
        /// belonging to the original entry, so they would be drawn on the original's row.
        /// </summary>
        private static ListViewItem CopyItem(ListViewItem item)
        {
            // Sub-item 0 is the entry's own text, which the constructor supplies, so copying
            // starts at index 1. Selection and focus are not copied, so callers set them on the
            // copy.
            ListViewItem copy = new ListViewItem(item.Text);
            for (int i = 1; i < item.SubItems.Count; i++)
            {
                copy.SubItems.Add(item.SubItems[i].Text);
            }
            copy.Tag = item.Tag;
            copy.BackColor = item.BackColor;
            copy.ForeColor = item.ForeColor;
            return copy;
        }

        public void tsbMoveUp_Click()
        {
            // The list takes focus first so that the moved entry's selection shows once the
            // toolbar click is over.
            lstFiles.Focus();
            moveUpToolStripMenuItem_Click();
        }

        public void tsbMoveDown_Click()
        {
            lstFiles.Focus();
            moveDownToolStripMenuItem_Click();
        }

        public void moveUpToolStripMenuItem_Click()
        {
            lstFiles.Select();

            if (lstFiles.SelectedIndices.Count == 0) return;
            // The first entry cannot move up. Both guards return before anything is changed.
            if (lstFiles.SelectedIndices[0] == 0) return;

            // Abuse of insert then delete causes lost mouse-click events
            // so copy item then replace items in program list
            ListViewItem movedItem = lstFiles.SelectedItems[0];
            lstFiles.SelectedItems.Clear();

            ListViewItem prevItem = CopyItem(movedItem);
            int movedIndex = movedItem.Index;
            // m_files is assumed to share indexes with the list, so the program at the selected
            // index is the one being moved.
            FileProgram prog = m_files[movedIndex];
            lstFiles.Items.Insert(movedItem.Index - 1, prevItem);
            lstFiles.Items.Remove(movedItem);
            prevItem.Selected = true;
            prevItem.Focused = true;
            // A new placeholder takes the program's old slot so the Remove below deletes that
            // slot, not the program at its new position, which for a move up comes earlier in the
            // list. For [A,B,C] moving B: [A,D,C], then [B,A,D,C], then [B,A,C].
            FileProgram dummyprog = new FileSnapshotZ80("", PROM.MENU_TABLE_ENTRY_LENGTH);
            m_files[movedIndex] = dummyprog;
            m_files.Insert(movedIndex - 1, prog);
            m_files.Remove(dummyprog);
            prevItem.EnsureVisible();

            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for the files in this arrangement." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Undoing is done by moving the entry back down. That reverse move recomputes the
                // layout and refreshes the display itself, so this path returns at once.
                moveDownToolStripMenuItem_Click();
                return;
            }

            UpdateDisplay();
            UpdateOptions();
            ConfigurationChanged();
        }

        public void moveDownToolStripMenuItem_Click()
        {
            lstFiles.Select();

            if (lstFiles.SelectedIndices.Count == 0) return;
            // The last entry cannot move down.
            if (lstFiles.SelectedIndices[0] == lstFiles.Items.Count - 1) return;

            // Abuse of insert followed by delete causes lost mouse-click events
            // so copy item then replace items in program list
            ListViewItem movedItem = lstFiles.SelectedItems[0];
            lstFiles.SelectedItems.Clear();

            ListViewItem nextItem = CopyItem(movedItem);
            int movedIndex = movedItem.Index;
            FileProgram prog = m_files[movedIndex];
            FileProgram dummyprog = new FileSnapshotZ80("", PROM.MENU_TABLE_ENTRY_LENGTH);
            m_files[movedIndex] = dummyprog;
            // The index is two past the entry because the copy must go after the following entry
            // while the original still occupies its slot. For [A,B,C] moving B: the list becomes
            // [A,B,C,B'] and then [A,C,B'], and m_files goes [A,D,C], then [A,D,C,B], then
            // [A,C,B].
            lstFiles.Items.Insert(movedItem.Index + 2, nextItem);
            m_files.Insert(movedIndex + 2, prog);
            lstFiles.Items.Remove(movedItem);
            m_files.Remove(dummyprog);
            nextItem.EnsureVisible();
            nextItem.Selected = true;
            nextItem.Focused = true;

            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for the files in this arrangement. Try re-ordering the files." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A move that does not fit is undone by moving the entry back up, which performs
                // its own refresh.
                moveUpToolStripMenuItem_Click();
                return;
            }

            UpdateDisplay();
            UpdateOptions();
            ConfigurationChanged();
        }

        /// <summary>
        /// Recomputes the enabled state of every main-form command from the list size, the
        /// selection and the visible-program count. An empty selection is represented by -1.
        /// </summary>
        public void UpdateOptions()
        {
            int selItem = -1;
            uint filesInList = (uint)m_files.Count;
            if (lstFiles.SelectedIndices.Count > 0)
                selItem = lstFiles.SelectedIndices[0];

            uint visibleFilesInList = m_prom.CountVisibleFiles(m_files);
            // Adding is governed by the programs visible in the menu against m_maxPrograms, not by
            // the total number of files.
            bool programsLeft = (visibleFilesInList < m_maxPrograms);

            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_ADD, programsLeft);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_REMOVE, (filesInList > 0 && selItem != -1));
            // An image can be created even with no files, as long as flash inclusion is set to
            // something other than "No".
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_CREATE, (filesInList > 0 || cbxIncludeFlash.Text != "No"));
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SEND, FlashPROM() && m_mainForm.tsbComPort.Text != "");
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_MOVE_UP, (filesInList > 1 && selItem > 0));
            // With three files only indexes 0 and 1 can move down, because index 2 fails 2 < 3 -
            // 1.
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_MOVE_DOWN, (filesInList > 1 && selItem >= 0 && selItem < filesInList - 1));
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SAVE, m_mainForm.m_configChanged);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SAVEAS, (filesInList != 0));
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_IMPORT, true);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_EXPORT, (filesInList != 0));
            // New is offered only when there is something to discard: either the configuration is
            // not blank or it has unsaved changes.
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_NEW, (!m_blankConfig || m_mainForm.m_configChanged));
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_OPEN, true);
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SORT_ASCENDING, (filesInList > 1 && selItem >= 0));
            m_mainForm.EnableOption(frmCartridgeCreator.Option.OPT_SORT_DESCENDING, (filesInList > 1 && selItem >= 0));
        }

        private void tbxPublisher_TextChanged(object sender, EventArgs e)
        {
            // Unlike the title handler, there is no equality check, so every change here,
            // including the one a selection load makes, reaches ConfigurationChanged.
            Sanitize(tbxPublisher);
            ListViewItem item;
            FileProgram prog = GetCurrentProgramItem(out item);
            if (prog == null) return;
            prog.Publisher = tbxPublisher.Text;
            item.SubItems[COLUMN_PUBLISHER].Text = tbxPublisher.Text;
            ConfigurationChanged();
        }

        private void tbxPublisher_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!ValidKeyCode(e.KeyChar))
                e.Handled = true;
        }

        private void tbxPublisher_Enter(object sender, EventArgs e)
        {
            tbxPublisher.BackColor = SystemColors.Info;
            m_editedText = tbxPublisher.Text;
            m_mainForm.EnableCopyPasteControls(true);
        }

        private void tbxPublisher_Leave(object sender, EventArgs e)
        {
            // The colour is reset before the program lookup, so it is restored even when nothing
            // is selected.
            tbxPublisher.Text = tbxPublisher.Text.Trim();
            tbxPublisher.BackColor = SystemColors.Window;
            ListViewItem item;
            FileProgram prog = GetCurrentProgramItem(out item);
            if (prog == null) return;
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for new publisher text." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                tbxPublisher.Text = m_editedText;
                prog.Publisher = tbxPublisher.Text;
                item.SubItems[COLUMN_PUBLISHER].Text = tbxPublisher.Text;
                UpdatePromDetails();
            }

            UpdateDisplay();
            tbxPublisher.Modified = false;
            m_mainForm.EnableCopyPasteControls(false);
        }

        private void tbxCartridgeTitle_TextChanged(object sender, EventArgs e)
        {
            // The cartridge title belongs to no single program, so only the configuration is
            // marked as changed.
            Sanitize(tbxCartridgeTitle);
            ConfigurationChanged();
        }

        private void tbxCartridgeTitle_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!ValidKeyCode(e.KeyChar))
                e.Handled = true;
        }

        private void tbxCartridgeTitle_Enter(object sender, EventArgs e)
        {
            tbxCartridgeTitle.BackColor = SystemColors.Info;
            m_editedText = tbxCartridgeTitle.Text;
            m_mainForm.EnableCopyPasteControls(true);
        }

        private void tbxCartridgeTitle_Leave(object sender, EventArgs e)
        {
            tbxCartridgeTitle.Text = tbxCartridgeTitle.Text.Trim();
            // An empty cartridge title is refused in the same way as an empty program title, with
            // the box kept in its editing state.
            if (tbxCartridgeTitle.Text.Length == 0)
            {
                KeepFocus(tbxCartridgeTitle);
                return;
            }

            tbxCartridgeTitle.BackColor = SystemColors.Window;
            PROM.Status promStatus = UpdatePromDetails();
            if (promStatus == PROM.Status.STATUS_FULL)
            {
                MessageBox.Show("Not enough free space for new cartridge title text." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Rollback only restores the box, since this text has no program entry or list
                // column to restore.
                tbxCartridgeTitle.Text = m_editedText;
                UpdatePromDetails();
            }
            UpdateDisplay();
            tbxCartridgeTitle.Modified = false;
            m_mainForm.EnableCopyPasteControls(false);
        }

        public void tsbCreate_Click()
        {
            // The toolbar path focuses the list before creating, and CreateImage then selects it
            // as well.
            lstFiles.Focus();
            CreateImage();
        }

        public void createImageToolStripMenuItem_Click()
        {
            CreateImage();
        }

        private void CreateImage()
        {
            lstFiles.Select();

            // The dialog opens on the type and folder used last, so repeated exports default to
            // the same format and location.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            sfd.CheckPathExists = true;
            sfd.DefaultExt = FileAndDirectories.m_lastCreateType;
            sfd.DereferenceLinks = true;
            sfd.Filter = "PROM Image (*.bin)|*.bin|Programming File (*.prg)|*.prg|TZX File (*.tzx)|*.tzx|TAP File (*.tap)|*.tap";
            // Filter indexes are 1-based and follow the order of the Filter string: bin 1, prg 2,
            // tzx 3, tap 4. An unrecognised saved type leaves the dialog's default index.
            if (FileAndDirectories.m_lastCreateType == ".bin")
                sfd.FilterIndex = 1;
            else if (FileAndDirectories.m_lastCreateType == ".tzx")
                sfd.FilterIndex = 3;
            else if (FileAndDirectories.m_lastCreateType == ".tap")
                sfd.FilterIndex = 4;
            else if (FileAndDirectories.m_lastCreateType == ".prg")
                sfd.FilterIndex = 2;
            sfd.OverwritePrompt = true;
            sfd.Title = "Save Cartridge File";
            sfd.InitialDirectory = FileAndDirectories.m_lastCreateDirectory;
            if (sfd.ShowDialog() != DialogResult.OK) return;

            // Look at preferred filename and save it for future browses
            this.Cursor = Cursors.WaitCursor;
            // DoEvents lets the wait cursor appear and lets pending messages run before the long
            // write begins.
            Application.DoEvents();
            string outPath = sfd.FileName;
            string fExt = Path.GetExtension(outPath).ToLower();
            // The format is chosen from either the typed extension or the chosen filter, tested in
            // the order tzx, tap, prg, then raw. For example, "cart.bin" saved with the TZX filter
            // selected is written as TZX.
            bool prgFile = (fExt.Equals(".prg") || sfd.FilterIndex == 2);
            bool tapFile = (fExt.Equals(".tap") || sfd.FilterIndex == 4);
            bool tzxFile = (fExt.Equals(".tzx") || sfd.FilterIndex == 3);
            FileAndDirectories.m_lastCreateDirectory = Path.GetDirectoryName(sfd.FileName);
            // The lower-cased extension is saved as the next default, whatever format was actually
            // written.
            FileAndDirectories.m_lastCreateType = fExt;
            try
            {
                if (tzxFile)
                    CreateTZXFile(outPath);
                else if (tapFile)
                    CreateTAPFile(outPath);
                else if (prgFile)
                    CreateProgrammingFile(outPath);
                else
                    CreatePROMImage(outPath);
            }
            catch
            {
                // Any exception from the writers ends with this one message. The cursor and
                // command states are still restored after it.
                MessageBox.Show("Failed to create file", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Cursor = Cursors.Default;
            UpdateOptions();
            UpdateDisplay();
        }

        /// <summary>
        /// Writes the image as every bank in order, each BANK_SIZE entries from GetBankData, so the
        /// file holds the bank count times BANK_SIZE values with no header.
        /// </summary>
        private void CreatePROMImage(string filePath)
        {
            using (FileStream fs = File.Create(filePath))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    uint banks = m_prom.GetPromNumberOfBanks();
                    for (uint bank = 0; bank < banks; bank++)
                        for (uint b = 0; b < PROM.BANK_SIZE; b++)
                            bw.Write(m_prom.GetBankData(bank, b));
                }
            }
        }

        private void CreateTZXFile(string filePath)
        {
            // The name is padded with eight spaces and then cut to nine characters. For example,
            // "game" becomes "game" plus five spaces, and "adventure2" becomes "adventure".
            string zxFilename = (Path.GetFileNameWithoutExtension(filePath) + "        ");
            if (zxFilename.Length > 9) zxFilename = zxFilename.Substring(0, 9);

            using (FileStream fs = File.Create(filePath))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    // Construct the TZX file
                    OutputTZXFileHeader(bw);
                    OutputTZXFileArchiveInfo(bw);

                    // Populate blocks
                    byte[,] programBytes = m_prom.GetAllBankData;
                    List<Block> populatedBlocks = null;
                    // Only populated blocks are output, and each is written together with the
                    // whole block list and the full bank data.
                    DeterminePopulatedBlocks(programBytes, ref populatedBlocks);

                    // Output the individual TAP file segments (does padding of the block if the final block has vacant space)
                    foreach (Block block in populatedBlocks)
                        OutputTAPFileBank(bw, block, populatedBlocks, programBytes, zxFilename, FileT.TZX_FILE);
                }
            }
        }

        /// <summary>
        /// Same steps as the TZX writer but without the TZX header and archive info, so the file
        /// holds only TAP blocks.
        /// </summary>
        private void CreateTAPFile(string filePath)
        {
            string zxFilename = (Path.GetFileNameWithoutExtension(filePath) + "        ");
            if (zxFilename.Length > 9) zxFilename = zxFilename.Substring(0, 9);

            using (FileStream fs = File.Create(filePath))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    // Construct the TAP file
                    byte[,] programBytes = m_prom.GetAllBankData;
                    List<Block> populatedBlocks = null;
                    DeterminePopulatedBlocks(programBytes, ref populatedBlocks);

                    // Output the individual TAP file segments (does padding of the block if the final block has vacant space)
                    foreach (Block block in populatedBlocks)
                        OutputTAPFileBank(bw, block, populatedBlocks, programBytes, zxFilename, FileT.TAP_FILE);
                }
            }
        }

        /// <summary>
        /// Writes the byte chunk built for each populated block, one after another, with no file
        /// header.
        /// </summary>
        private void CreateProgrammingFile(string filePath)
        {
            using (FileStream fs = File.Create(filePath))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    // Construct the PRG file
                    byte[,] programBytes = m_prom.GetAllBankData;
                    List<Block> populatedBlocks = null;
                    DeterminePopulatedBlocks(programBytes, ref populatedBlocks);

                    // Output the individual programming file chuncks (does padding of the block if the final block has vacant space)
                    byte[] outBytes;
                    foreach (Block block in populatedBlocks)
                    {
                        CreateProgrammingBlockBytes(block, populatedBlocks, programBytes, out outBytes);
                        bw.Write(outBytes);
                    }
                }
            }
        }

        private void OutputTZXFileHeader(BinaryWriter bw)
        {
            // TZX signature: the text "ZXTape!", the byte 0x1A that ends it, then major version 1
            // and minor version 10.
            OutputString(bw, "ZXTape!");
            bw.Write((byte)26);
            bw.Write((byte)1);
            bw.Write((byte)10);
        }

        /// <summary>
        /// Writes one byte per character using the low eight bits of the char, so non-ASCII text
        /// does not survive.
        /// </summary>
        private void OutputString(BinaryWriter bw, string text)
        {
            foreach (char c in text)
                bw.Write((byte)c);
        }

        private void OutputTZXFileArchiveInfo(BinaryWriter bw)
        {
            // 0x32 is the TZX archive info block ID. It is followed by a two-byte little-endian
            // length, a string count and the strings.
            bw.Write((byte)0x32);

            string title = tbxCartridgeTitle.Text;
            string type = "ROM cartridge image";
            string comments = "Generated by ZX ROM Cartridge Creator for use with the " + m_pcb + " ROM Cartridge PCB. Visit www.cartridge-pcb.example for more details.";

            // The length counts one byte for the string count plus, for each string, its type and
            // length bytes and its text. With the title "ABC" and the 19-character type string,
            // that is 1 + 5 + 21 + (2 + comments length).
            int blockLength = 1 + (2 + title.Length) + (2 + type.Length) + (2 + comments.Length);

            bw.Write((byte)(blockLength & 0xff));
            bw.Write((byte)(blockLength >> 8));
            // Three strings follow. The zero written next is the type ID of the first string, the
            // title.
            bw.Write((byte)3);
            bw.Write((byte)0);

            bw.Write((byte)title.Length);
            OutputString(bw, title);
            // ID 5 marks the type string and 255 marks the comment string.
            bw.Write((byte)5);
            bw.Write((byte)type.Length);
            OutputString(bw, type);
            bw.Write((byte)255);
            bw.Write((byte)(comments.Length));
            OutputString(bw, comments);
        }

        /// <summary>
        /// Builds a block's data bytes and the 21-byte TAP header that precedes them, and returns
        /// the TAP length the data block will need.
        /// </summary>
        private int GenerateTAPBlockBytes(Block block, List<Block> blocks, byte[,] promData, string SpectrumFilename, out byte[] blockBytes, out byte[] headerBytes)
        {
            // Generate the binary data for the specified block
            CreateProgrammingBlockBytes(block, blocks, promData, out blockBytes);
            int blockDataLength = blockBytes.GetLength(0);

            // Generate the header bytes to go in front of the data chunck
            headerBytes = new byte[21];
            // The header block's length word is 19: the flag, the type, the 10-character name,
            // three 2-byte fields and the checksum.
            headerBytes[0] = 19;   // Block length
            headerBytes[1] = 0;
            headerBytes[2] = 0;    // Read block header flag
            headerBytes[3] = 3;    // This is a CODE file (Header type 3)

            // Block numbers are shown starting from 1, so block.number 0 is named with "1".
            string blockNo = (block.number + 1).ToString();

            int fileNamePos = 4;

            int n;
            // The name keeps 10 characters by using fewer of the padded filename as the block
            // number grows. For example, "game" and block 0 give "game" plus five spaces and "1",
            // while block 11 gives eight characters and then "12".
            for (n = 0; n < 10 - blockNo.Length; n++)
            {
                headerBytes[fileNamePos] = Convert.ToByte(Convert.ToChar(SpectrumFilename.Substring(n, 1)));
                fileNamePos++;
            }
            for (n = 0; n < blockNo.Length; n++)
            {
                headerBytes[fileNamePos] = Convert.ToByte(Convert.ToChar(blockNo.Substring(n, 1)));
                fileNamePos++;
            }

            // The data length is stored little-endian in two bytes.
            headerBytes[14] = (byte)(blockDataLength & 0xff);
            headerBytes[15] = (byte)(blockDataLength >> 8);
            // Both two-byte parameters that follow the length are written as zero.
            headerBytes[16] = 0;
            headerBytes[17] = 0;
            headerBytes[18] = 0;
            headerBytes[19] = 0;

            // Compute parity byte and complete header
            byte parity = 0;
            // The checksum is the XOR of every byte from the flag through the last parameter,
            // which excludes the length word.
            for (n = 2; n < 20; n++)
                parity = (byte)(parity ^ headerBytes[n]);
            headerBytes[20] = parity;

            // Return length of TAP block that will be required
            return blockDataLength + 2;
        }
    }
}
