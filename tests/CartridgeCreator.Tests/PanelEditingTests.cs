/*
 * Drives the main window and the cartridge panel the way a user would: choosing computers and
 * boards, adding files through menus and answered dialogs, editing detail boxes, and moving,
 * sorting, dragging and removing rows. Each test reads the results back from the ListView columns,
 * the panel's private m_files list and the messages recorded by window.Answers. The list and
 * m_files must agree on order, because m_files is the order the image is built in. The helpers
 * fake the steps a user takes: they move focus into a box and back to the list, pump messages with
 * Application.DoEvents, and call protected handlers through reflection, so edits are committed or
 * rejected as they would be at run time. A layout that no longer fits must leave both the list and
 * the image unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Choosing a board, adding programs and editing, moving, sorting and removing them through
    /// the main window and the panel's own controls.
    /// </summary>
    public class PanelEditingTests
    {
        /// <summary>
        /// These files are written once for the whole class. A program's title comes from its file
        /// name, so jet.sna shows as Jet, and ant.sna, which has the same content, shows as Ant.
        /// </summary>
        static readonly string Sna = TestFiles.Write("jet.sna", TestFiles.Sna48(true));
        static readonly string Rom = TestFiles.Write("pool.rom", PoolRom());
        static readonly string P = TestFiles.Write("maze.p", TestFiles.ZX81Program());
        static readonly string O = TestFiles.Write("kong.o", TestFiles.ZX80Program(0x00, 0x0A, 0xEA, 0x76, 0x80));
        static readonly string Ant = TestFiles.Write("ant.sna", TestFiles.Sna48(true));

        // A 16K ROM whose information block names it and leaves the paging area to the board.
        static byte[] PoolRom()
        {
            byte[] rom = new byte[16384];
            // Six marker bytes go 64 bytes from the end. The NUL-terminated title, publisher and
            // reference strings follow six bytes later, and the list shows this ROM as POOL.
            new byte[] { (byte)'Z', (byte)'X', (byte)'C', 0xBF, 0x07, 0x82 }.CopyTo(rom, 16384 - 64);
            System.Text.Encoding.ASCII.GetBytes("Pool\0Blue Soft\0R1\0").CopyTo(rom, 16384 - 58);
            return rom;
        }

        /// <summary>
        /// The main window on a computer and board. The test host is not the program's
        /// executable, so a Spectrum panel is given the emulator ROMs copied beside this assembly.
        /// </summary>
        static MainWindow Open(string computer = "Spectrum", string pcb = "ZXC4")
        {
            var window = new MainWindow();
            window.Choose(computer, pcb);
            string dir = Path.GetDirectoryName(typeof(PanelEditingTests).Assembly.Location);
            // Only the ZXC1 panel is given all three emulator sets. Every other Spectrum panel is
            // cast to ZXC4CartridgeCreator and given only the ZX80 and ZX81 ROMs, and panels for
            // other computers are given none.
            if (window.Panel is ZXC1.ZXC1CartridgeCreator zxc1)
            {
                zxc1.LoadSpectrumEmulators(dir);
                zxc1.LoadZX80Emulators(dir);
                zxc1.LoadZX81Emulators(dir);
            }
            else if (computer == "Spectrum")
            {
                ((ZXC4.ZXC4CartridgeCreator)window.Panel).LoadZX80Emulators(dir);
                ((ZXC4.ZXC4CartridgeCreator)window.Panel).LoadZX81Emulators(dir);
            }
            return window;
        }

        static ListView List(MainWindow window) => MainWindow.Get<ListView>(window.Panel, "lstFiles");

        static T Box<T>(MainWindow window, string name) => MainWindow.Get<T>(window.Panel, name);

        static string[] Column(MainWindow window, int column) => List(window).Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();

        /// <summary>
        /// This is the panel's own program list. The tests compare it with the rows' Tag order to
        /// show that the list and the image order agree.
        /// </summary>
        static FileProgram[] Files(MainWindow window) => MainWindow.Get<System.Collections.Generic.List<FileProgram>>(window.Panel, "m_files").ToArray();

        static FileProgram Selected(MainWindow window) => (FileProgram)List(window).SelectedItems[0].Tag;

        /// <summary>
        /// DoEvents lets the selection handlers fill the detail boxes before the next Edit reads or
        /// changes them.
        /// </summary>
        static void Select(MainWindow window, int index)
        {
            List(window).SelectedItems.Clear();
            List(window).Items[index].Selected = true;
            Application.DoEvents();
        }

        /// <summary>
        /// Focus moves into the control, its value changes and focus moves back to the list, so
        /// Enter, the change and Leave fire as they do for a user.
        /// </summary>
        static void Edit(MainWindow window, string control, string value)
        {
            Control box = Box<Control>(window, control);
            Assert.True(box.Enabled, control);
            box.Focus();
            // A DropDownList combo takes its value by index; a value missing from Items gives -1,
            // which clears the selection.
            if (box is ComboBox combo && combo.DropDownStyle == ComboBoxStyle.DropDownList)
                combo.SelectedIndex = combo.Items.IndexOf(value);
            else
                box.Text = value;
            // Moving focus back to the list is what makes the panel accept or reject the new
            // value. A rejected value keeps focus in the box, which later asserts check.
            List(window).Focus();
            Application.DoEvents();
        }

        /// <summary>
        /// Calls the protected OnKeyPress through reflection with 'A', so the box sees a key press
        /// before its text is set, as happens when a user types, but its text does not change.
        /// </summary>
        static void KeyPress(Control box) => typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('A') });

        static void Add(MainWindow window, string item, string file)
        {
            // The queued reply answers the dialog that the menu item opens next, choosing OK and
            // the given file.
            window.Answers.Then(DialogResult.OK, file);
            window.Click(item);
        }

        [Fact]
        public void EachComputerAndBoardShowsItsPanelWithTheAddOptionsItTakes()
        {
            // snapshot, ROM, ZX80, ZX81, any
            var takes = new[] { new[] { "Spectrum", "11111" }, new[] { "ZX81", "01011" }, new[] { "ZX80 4K", "00100" }, new[] { "ZX80 8K", "00010" } };
            string[] toolbar = { "tsmSnapshot", "tsmROM", "tsmZX80Program", "tsmZX81Program", "tsmAnyFile" };
            string[] menu = { "addSnapshotMenuItem", "addROMImageMenuItem", "addZX80ProgramMenuItem", "addZX81ProgramMenuItem", "addAnyFileMenuItem" };
            using (var window = new MainWindow())
            {
                foreach (string[] computer in takes)
                {
                    // Only the Spectrum has a ZXC1 panel, so the other computers start at ZXC2.
                    foreach (string pcb in new[] { "ZXC1", "ZXC2", "ZXC3", "ZXC4" }.Skip(computer[0] == "Spectrum" ? 0 : 1))
                    {
                        window.Choose(computer[0], pcb);

                        // m_zxc1CartridgeCreator, m_zx81_zxc2CartridgeCreator, m_zx80_4k_zxc3CartridgeCreator ...
                        Control panel = window.Get<Control>("m_" + (computer[0] == "Spectrum" ? "" : computer[0].ToLower().Replace(' ', '_') + "_") + pcb.ToLower() + "CartridgeCreator");
                        Assert.Same(panel, window.Panel);
                        // Only the chosen panel may be visible inside displayPanel.
                        Assert.Equal(new[] { panel }, window.Get<Panel>("displayPanel").Controls.Cast<Control>().Where(c => c.Visible));
                        string adds = string.Concat(toolbar.Select(item => window.Get<ToolStripItem>(item).Enabled ? "1" : "0"));
                        // The computer and board are put in front on both sides, so a failing case
                        // names itself.
                        Assert.Equal(computer[0] + pcb + computer[1], computer[0] + pcb + adds);
                        Assert.Equal(adds, string.Concat(menu.Select(item => window.Get<ToolStripItem>(item).Enabled ? "1" : "0")));
                    }
                }
            }
        }

        [Fact]
        public void EditAddTakesEachKindOfProgramAndItsEmulator()
        {
            using (var window = Open())
            {
                Add(window, "addSnapshotMenuItem", Sna);
                Add(window, "addROMImageMenuItem", Rom);
                Add(window, "addZX80ProgramMenuItem", O);
                Add(window, "addZX81ProgramMenuItem", P);

                // Adding the ZX80 and ZX81 programs also added their emulator ROMs as the last two
                // rows. These stay out of the menu, which leaves four shown programs.
                Assert.Equal(new[] { "Jet", "POOL", "Kong", "Maze", "ZX80 Emulator", "ZX81 Ed2 Emulator" }, Column(window, 0));
                Assert.Equal(new[] { "Snapshot (SNA)", "ROM Image", "ZX80 Program", "ZX81 Program", "ROM Image", "ROM Image" }, Column(window, 1));
                Assert.Equal(4, Files(window).Count(f => f.DisplayInMenu));
                // The filter index of the last add dialog is kept, and after the ZX81 add it is 4.
                Assert.Equal(4, window.Form.m_FileAndDirectoriesSpectrum.m_lastAddProgramFilterIndex);
            }
        }

        [Fact]
        public void TheAddDialogOffersOnlyTheTypesTheComputerTakes()
        {
            using (var window = Open("ZX81"))
            {
                // The answerer waits until the open dialog has been seen.
                var answerer = (Timer)typeof(DialogAnswerer).GetField("m_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.Answers);
                FileDialog dialog = null;
                using (var look = new Timer { Interval = 10 })
                {
                    look.Tick += (sender, e) =>
                    {
                        foreach (Form form in Application.OpenForms)
                            dialog = dialog ?? form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as FileDialog;
                        if (dialog != null) answerer.Start();
                    };
                    answerer.Stop();
                    look.Start();
                    // A ZX80 file is offered to a ZX81 panel, so the panel refuses it and the list
                    // stays empty.
                    Add(window, "tsmZX81Program", O);
                }

                Assert.Equal("All Programs (*.p;*.81;*.p81;*.rom;*.bin)|*.p;*.81;*.p81;*.rom;*.bin|ZX81 Programs (*.p;*.81;*.p81)|*.p;*.81;*.p81|ROM Images (*.rom;*.bin)|*.rom;*.bin", dialog.Filter);
                // FilterIndex counts from 1, so 2 is the ZX81 Programs filter.
                Assert.Equal(2, dialog.FilterIndex);
                Assert.Contains("The following file is not supported by this computer: kong.o.", window.Answers.Texts);
                Assert.Empty(List(window).Items);
            }
        }

        [Fact]
        public void TheSelectedProgramsDetailsAreEditedThroughThePanel()
        {
            using (var window = Open())
            {
                // Maze, Jet and POOL fill rows 0-2, and the ZX81 emulator that Maze needs becomes
                // row 3.
                window.Panel.LoadProgramFile(P);
                window.Panel.LoadProgramFile(Sna);
                window.Panel.LoadProgramFile(Rom);
                Select(window, 1);
                Edit(window, "tbxTitle", "Jet Set");
                Edit(window, "tbxPublisher", "Blue Soft");
                Edit(window, "cbxYear", "1984");
                Edit(window, "tbxReference", "R2");
                Select(window, 0);
                Edit(window, "cbxRAMSize", "16K");
                Edit(window, "cbxAutorun", "10");
                // Choosing another emulator for Maze replaces the Ed2 emulator row with an Ed1
                // one.
                Edit(window, "cbxEmulator", "ZX81 Edition 1");
                Select(window, 2);
                // "128 Only" locks the Spectrum 128 paging but not the cartridge paging.
                Edit(window, "cbxPagingLocked", "128 Only");
                Edit(window, "cbxPause", "Yes");
                Select(window, 3);
                // Row 3 is the emulator. Making it visible raises the program count to 4.
                Edit(window, "cbxVisibleInMenu", "Yes");

                Assert.Equal(new[] { "Jet Set", "Snapshot (SNA)", "48K", "Blue Soft", "1984", "R2" }, List(window).Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(6).Select(s => s.Text));
                FileProgram maze = Files(window)[0], jet = Files(window)[1], pool = Files(window)[2];
                Assert.Equal(new object[] { "Jet Set", "Blue Soft", "1984", "R2" }, new object[] { jet.Title, jet.Publisher, jet.Year, jet.Reference });
                Assert.Equal(new object[] { "16K", "10", "ZX81 Edition 1" }, new object[] { maze.RAMSize, maze.AutoRunLineNumber, maze.EmulatorRequired });
                Assert.Equal(new object[] { true, false, true }, new object[] { pool.Spectrum128PagingLocked, pool.CartridgePagingLocked, pool.Pause });
                Assert.Equal(new[] { "Maze", "Jet Set", "POOL", "ZX81 Ed1 Emulator" }, Column(window, 0));
                Assert.True(Selected(window).DisplayInMenu);
                Assert.Equal("4", Box<TextBox>(window, "tbxNumberOfPrograms").Text);
                Assert.True(window.Form.m_configChanged);
            }
        }

        [Fact]
        public void AnEmptyTitleOrAYearOutsideItsRangeKeepsTheFocusAndTheOldValue()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(Sna);
                // An empty title is refused, so focus stays in the box and Jet is kept. The next
                // Edit enters a title that is accepted.
                Edit(window, "tbxTitle", "");
                Assert.True(Box<TextBox>(window, "tbxTitle").Focused);
                Assert.Equal("Jet", Selected(window).Title);
                Edit(window, "tbxTitle", "Jet Set");

                // four characters that are not a number, as a paste brings in
                foreach (string year in new[] { "2999", "198", "1979", "abcd" })
                {
                    Edit(window, "cbxYear", year);
                    Assert.True(Box<ComboBox>(window, "cbxYear").Focused, year);
                    Assert.Equal("", Selected(window).Year);
                }
                // An empty year is accepted, so focus goes back to the list.
                Edit(window, "cbxYear", "");
                Assert.True(List(window).Focused);
                Assert.Equal("Jet Set", Selected(window).Title);
            }
        }

        [Fact]
        public void AReferenceTypedInIsCutToTheLengthItsTypeAllows()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(Sna);
                window.Panel.LoadProgramFile(Rom);
                // Twelve characters are typed into each row's reference box, and each type cuts
                // the reference to its own limit.
                foreach (int row in new[] { 0, 1 })
                {
                    Select(window, row);
                    TextBox reference = Box<TextBox>(window, "tbxReference");
                    reference.Focus();
                    KeyPress(reference);
                    reference.Text = "ABCDEFGHIJKL";
                    List(window).Focus();
                }

                // a snapshot keeps one character fewer than a ROM image
                Assert.Equal(new[] { "ABCDEFGHI", "ABCDEFGHIJ" }, Files(window).Select(f => f.Reference));
                Assert.Equal(new[] { "ABCDEFGHI", "ABCDEFGHIJ" }, Column(window, 5));
            }
        }

        [Fact]
        public void EditMenuAndContextMenuCutCopyPasteDeleteAndUndoInTheDetailBoxes()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(Sna);
                TextBox title = Box<TextBox>(window, "tbxTitle"), publisher = Box<TextBox>(window, "tbxPublisher"), reference = Box<TextBox>(window, "tbxReference");
                // a right click on an editable box opens the main window's menu
                foreach (string box in new[] { "tbxCartridgeTitle", "tbxTitle", "tbxPublisher", "tbxReference" })
                {
                    Control control = Box<Control>(window, box);
                    // Mono's own menu for a text box would stand in front of it
                    Assert.Null(typeof(Control).GetField("context_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control));
                    // An lParam of -1 marks the message as coming from the keyboard rather than
                    // from a mouse position.
                    var rightClick = new object[] { Message.Create(control.Handle, 0x7B, control.Handle, (IntPtr)(-1)) };  // WM_CONTEXTMENU
                    typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, rightClick);
                    Assert.True(window.Form.contextMenuStrip.Visible, box);
                    Assert.Same(control, window.Form.contextMenuStrip.SourceControl);
                    // The menu is closed so that the next box can open it again.
                    window.Form.contextMenuStrip.Close();
                }

                // with nothing selected, Copy and Cut take the whole text
                title.Focus();
                window.Click("copyTextToolStripMenuItem");
                Assert.Equal("Jet", Clipboard.GetText());
                publisher.Focus();
                // The context menu paste and the toolbar paste each add "Jet". Undo then removes
                // only the last paste, giving "Jet" back.
                window.Click("pasteTextContextMenuItem");
                window.Click("pasteTextToolStripMenuItem");
                Assert.Equal("JetJet", publisher.Text);
                window.Click("undoTextToolStripMenuItem");
                Assert.Equal("Jet", publisher.Text);
                publisher.Select(0, 1);
                window.Click("cutTextToolStripMenuItem");
                Assert.Equal(new[] { "et", "J" }, new[] { publisher.Text, Clipboard.GetText() });
                window.Click("undoTextContextMenuItem");
                Assert.Equal("Jet", publisher.Text);
                // An empty selection makes Cut take the whole text, so the clipboard holds "Jet"
                // again.
                publisher.Select(0, 0);
                window.Click("cutTextContextMenuItem");
                Assert.Equal(new[] { "", "Jet" }, new[] { publisher.Text, Clipboard.GetText() });
                reference.Focus();
                window.Click("pasteTextToolStripMenuItem");
                // Characters 1-2 of "Jet" are "et", and Copy takes only those.
                reference.Select(1, 2);
                window.Click("copyTextContextMenuItem");
                Assert.Equal(new[] { "Jet", "et" }, new[] { reference.Text, Clipboard.GetText() });
                window.Click("deleteTextContextMenuItem");
                Assert.Equal("", reference.Text);
                title.Focus();
                // The title is cleared and the clipboard's "et" pasted in; moving focus to the
                // list then commits all three boxes.
                window.Click("deleteTextToolStripMenuItem");
                window.Click("pasteTextToolStripMenuItem");
                List(window).Focus();
                Application.DoEvents();

                Assert.Equal(new[] { "et", "", "" }, new[] { Selected(window).Title, Selected(window).Publisher, Selected(window).Reference });
            }
        }

        [Fact]
        public void RemoveTakesTheSelectedProgramWithItsUnusedHiddenEmulatorAndRemoveAllAsksFirst()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(Sna);
                window.Panel.LoadProgramFile(P);
                window.Panel.LoadProgramFile(Rom);
                // Row 1 is Maze. Removing it also removes its ZX81 emulator, which nothing else
                // uses, and the selection moves to POOL.
                Select(window, 1);
                window.Click("tsbRemove");

                Assert.Equal(new[] { "Jet", "POOL" }, Column(window, 0));
                Assert.Equal("POOL", Selected(window).Title);
                // Answering No keeps both files. The Yes that follows clears the list and m_files,
                // and each of the two clicks asked once.
                window.Answers.Then(DialogResult.No);
                window.Click("removeAllFilesToolStripMenuItem");
                Assert.Equal(2, Files(window).Length);
                window.Answers.Then(DialogResult.Yes);
                window.Click("removeAllFilesToolStripMenuItem");
                Assert.Empty(List(window).Items);
                Assert.Empty(Files(window));
                Assert.Equal(new[] { "Remove all files?", "Remove all files?" }, window.Answers.Texts);
            }
        }

        [Fact]
        public void RemovingAnEmulatorThatProgramsUseAsksAndTakesThemToo()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(P);
                window.Panel.LoadProgramFile(O);
                // Row 2 is the ZX81 emulator that Maze uses. Cancel at the prompt leaves all four
                // rows.
                Select(window, 2);
                window.Answers.Then(DialogResult.Cancel);
                window.Click("tsbRemove");
                Assert.Equal(new[] { "Maze", "Kong", "ZX81 Ed2 Emulator", "ZX80 Emulator" }, Column(window, 0));

                Select(window, 2);
                // No reply is queued for this prompt this time, and the removal goes ahead, taking
                // Maze with the emulator.
                window.Click("tsbRemove");

                Assert.Equal(new[] { "Kong", "ZX80 Emulator" }, Column(window, 0));
                Assert.Equal(new[] { "Kong", "ZX80 Emulator" }, Files(window).Select(f => f.Title));
                Assert.Equal(new[] { "Remove Emulator", "Remove Emulator" }, window.Answers.Texts);
            }
        }

        [Fact]
        public void MoveUpMoveDownAndDragReorderTheList()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(Sna);
                window.Panel.LoadProgramFile(Rom);
                window.Panel.LoadProgramFile(Ant);
                // The last file loaded, Ant, is selected, so Move Up puts it above POOL and Move
                // Down puts it back.
                window.Click("tsbMoveUp");
                Assert.Equal(new[] { "Jet", "Ant", "POOL" }, Column(window, 0));
                window.Click("moveDownToolStripMenuItem");
                Assert.Equal(new[] { "Jet", "POOL", "Ant" }, Column(window, 0));
                Select(window, 0);
                Assert.False(window.Get<ToolStripItem>("tsbMoveUp").Enabled);

                // dropped on a row it goes above that row; dropped below the rows, to the end
                ListView list = List(window);
                // Jet is dropped first on row 2 (Ant), which gives POOL, Jet, Ant. It is then
                // dropped below the last row, which moves it to the end: POOL, Ant, Jet.
                foreach (var at in new[] { list.Items[2].Bounds.Location, new System.Drawing.Point(5, list.ClientSize.Height - 5) })
                {
                    // DragEventArgs carries screen coordinates, so each point is converted from
                    // list coordinates, a few pixels inside the target.
                    var screen = list.PointToScreen(at + new System.Drawing.Size(5, 3));
                    var drop = new DragEventArgs(new DataObject(list.SelectedItems[0]), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move);
                    window.Panel.GetType().GetMethod("lstFiles_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Panel, new object[] { list, drop });
                }

                Assert.Equal(new[] { "POOL", "Ant", "Jet" }, Column(window, 0));
                Assert.Equal(new[] { "POOL", "Ant", "Jet" }, Files(window).Select(f => f.Title));
                // each row's other columns are drawn on that row
                Assert.All(list.Items.Cast<ListViewItem>(), item => Assert.Equal(item.Bounds.Y, item.SubItems[1].Bounds.Y));
                Assert.Equal("Jet", Selected(window).Title);
            }
        }

        [Fact]
        public void ADragToAnArrangementThatDoesNotFitLeavesTheListAndTheImageAsTheyWere()
        {
            using (var window = Open("Spectrum", "ZXC2"))
            {
                // the snapshot shares bank 0 with the menu; moved below the three ROM images it
                // would need a fifth bank
                window.Panel.LoadProgramFile(Sna);
                foreach (string name in new[] { "pool1.rom", "pool2.rom", "pool3.rom" }) window.Panel.LoadProgramFile(TestFiles.Write(name, PoolRom()));
                // The free space shown is kept so that the failed drag can be shown to leave it
                // unchanged.
                string free = Box<TextBox>(window, "tbxFree").Text;
                Select(window, 0);
                ListView list = List(window);
                // A drop near the bottom of the list moves the snapshot to the end.
                var screen = list.PointToScreen(new System.Drawing.Point(10, list.ClientSize.Height - 5));
                var drop = new DragEventArgs(new DataObject(list.SelectedItems[0]), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move);
                typeof(ZXC4.ZXC4CartridgeCreator).GetMethod("lstFiles_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Panel, new object[] { list, drop });

                Assert.StartsWith("Not enough free space for the files in this arrangement.", window.Answers.Texts.Single());
                Assert.Equal(new[] { "Jet", "POOL", "POOL", "POOL" }, Column(window, 0));
                Assert.Equal(list.Items.Cast<ListViewItem>().Select(i => i.Tag), Files(window));
                Assert.Equal(free, Box<TextBox>(window, "tbxFree").Text);
            }
        }

        [Fact]
        public void AnEmulatorChangeThatDoesNotFitPutsTheProgramBackWithItsOldEmulator()
        {
            using (var window = Open("Spectrum", "ZXC2"))
            {
                // Mole is switched to Edition 1, so both ZX81 emulators are present before POOL is
                // added.
                window.Panel.LoadProgramFile(P);
                window.Panel.LoadProgramFile(TestFiles.Write("mole.p", TestFiles.ZX81Program()));
                Edit(window, "cbxEmulator", "ZX81 Edition 1");
                window.Panel.LoadProgramFile(Rom);
                Assert.Equal(new[] { "Maze", "Mole", "POOL", "ZX81 Ed2 Emulator", "ZX81 Ed1 Emulator" }, Column(window, 0));

                // a 32K emulator does not fit beside the others
                Select(window, 1);
                Edit(window, "cbxEmulator", "ZX81 Ed2 + dk'tronics ROM");

                // The message names the program's file in capitals. The assertions that follow
                // check that Mole keeps its old emulator and the rows are unchanged.
                Assert.StartsWith("Not enough free space to add MOLE.P.", window.Answers.Texts.Single());
                Assert.Equal(new[] { "Maze", "Mole", "POOL", "ZX81 Ed2 Emulator", "ZX81 Ed1 Emulator" }, Column(window, 0));
                Assert.Equal("ZX81 Edition 1", Selected(window).EmulatorRequired);
            }
        }

        [Fact]
        public void SortingByEachColumnOrdersTheListAndTheImageAndLaterAddsKeepThatOrder()
        {
            using (var window = Open())
            {
                window.Panel.LoadProgramFile(Sna);
                window.Panel.LoadProgramFile(Rom);
                window.Panel.LoadProgramFile(Ant);
                Edit(window, "tbxPublisher", "Abe");
                Edit(window, "cbxYear", "1985");
                Edit(window, "tbxReference", "R2");
                Select(window, 1);
                Edit(window, "cbxRAMSize", "128K");
                Select(window, 0);
                Edit(window, "tbxPublisher", "Cee");
                Edit(window, "cbxYear", "1990");
                Edit(window, "tbxReference", "R3");

                // Each sort menu item is named from "asc" or "dsc", the column name and
                // "ToolStripMenuItem", for example "dscYearToolStripMenuItem".
                string[] columns = { "Title", "ProgramType", "RAM", "Publisher", "Year", "Reference" };
                for (int column = 0; column < columns.Length; column++)
                {
                    foreach (string order in new[] { "asc", "dsc" })
                    {
                        window.Click(order + columns[column] + "ToolStripMenuItem");

                        string[] values = Column(window, column);
                        // The shown text is sorted as strings ignoring case in the current
                        // culture, so years and RAM sizes are ordered as text too.
                        var sorted = order == "asc" ? values.OrderBy(v => v, StringComparer.CurrentCultureIgnoreCase) : values.OrderByDescending(v => v, StringComparer.CurrentCultureIgnoreCase);
                        Assert.Equal(sorted, values);
                        Assert.Equal(List(window).Items.Cast<ListViewItem>().Select(i => i.Tag), Files(window));
                    }
                }
                // After a sort, a new file is placed straight after the selected row, so the
                // expected titles have Zed inserted there.
                var before = Column(window, 0).ToList();
                before.Insert(List(window).SelectedIndices[0] + 1, "Zed");
                window.Panel.LoadProgramFile(TestFiles.Write("zed.sna", TestFiles.Sna48(true)));
                Assert.Equal(before, Column(window, 0));
            }
        }

        [Theory]
        [InlineData("szx")]
        [InlineData("sna")]
        [InlineData("p")]
        [InlineData("o")]
        public void ZXC1TakesAProgramWithNoEmulatorRomBesideTheProgramButOffersNoLayout(string kind)
        {
            // The test host's folder holds none of the emulator ROMs the panel looks for there.
            using (var window = new MainWindow())
            {
                // This window comes from new MainWindow rather than Open, so no emulator ROMs are
                // loaded. The program is still taken, with no emulator, and Create stays disabled.
                window.Choose("Spectrum", "ZXC1");
                string file = kind == "szx" ? TestFiles.Write("demo.szx", FileFormatTests.Szx()) : kind == "sna" ? Sna : kind == "p" ? P : O;

                window.Panel.LoadProgramFile(file);

                Assert.Equal(file, Selected(window).FilePath);
                Assert.Equal("None", Box<ComboBox>(window, "cbxEmulator").Text);
                Assert.False(window.Get<ToolStripItem>("tsbCreate").Enabled);
            }
        }

        [Fact]
        public void ZXC1OffersToSaveBeforeADroppedProgramReplacesItsOwn()
        {
            using (var window = Open("Spectrum", "ZXC1"))
            {
                window.Panel.LoadProgramFile(Sna);
                window.Answers.Then(DialogResult.Cancel);
                // The drop carries a file path, as a drop from a file manager does. Cancel at the
                // save prompt keeps the snapshot that is already loaded.
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { P }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
                window.Panel.GetType().GetMethod("lstFiles_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Panel, new object[] { List(window), drop });

                Assert.Equal(new[] { "Save current compilation?" }, window.Answers.Texts);
                Assert.Equal(Sna, Selected(window).FilePath);
            }
        }

        [Fact]
        public void ZXC1PutsOneProgramOfEachKindItTakesIntoItsImage()
        {
            using (var window = Open("Spectrum", "ZXC1"))
            {
                // Each kind lists the add item, the file, the PROM type and the size that the
                // saved image must have.
                foreach (var kind in new[] { new[] { "tsmSnapshot", Sna, "27C128", "16384" }, new[] { "tsmZX80Program", O, "27C256", "32768" }, new[] { "tsmZX81Program", P, "27C256", "32768" } })
                {
                    Add(window, kind[0], kind[1]);
                    string bin = Path.Combine(TestFiles.Dir, kind[0] + ".bin");
                    // The queued reply names the file that Create writes the image to.
                    window.Answers.Then(DialogResult.OK, bin);
                    window.Click("createImageToolStripMenuItem");

                    Assert.Equal(kind[1], Selected(window).FilePath);
                    Assert.Equal(kind[2] + " " + kind[3], Box<TextBox>(window, "tbxPromSize").Text + " " + new FileInfo(bin).Length);
                    // The program is removed so that each kind is added to an empty panel.
                    window.Click("tsbRemove");
                }

                // no ROM images: the menu item does nothing and a recent ROM file is refused
                window.Click("addROMImageMenuItem");
                window.Panel.LoadProgramFile(Rom);
                Assert.Equal("Failed to load file:" + Environment.NewLine + Rom, window.Answers.Texts.Last());
                Assert.Equal(7, window.Answers.Texts.Count);
                Assert.Empty(List(window).Items);
            }
        }
    }
}
