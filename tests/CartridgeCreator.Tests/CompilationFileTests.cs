/*
 * Checks the main window's file handling end to end by driving a real MainWindow the way a user
 * would. Menu clicks go through the window's Answers queue, which answers each dialog in the order
 * its Then calls were made and records every dialog's text in Answers.Texts, so each test queues
 * its answers before the click that raises them. The panel's private state, such as the program
 * list m_files, is read by reflection through MainWindow.Get. Created, saved and exported files
 * are then checked byte by byte or entry by entry. One test starts the program as its own process
 * and finds its window through X11.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// The main window's file jobs: the cartridge files, the compilation file (save, open, the
    /// recent lists, the command line, missing programs), export and import, the About,
    /// Preferences and Interface 2 dialogs, and the settings kept across a restart.
    /// </summary>
    public class CompilationFileTests
    {
        /// <summary>
        /// Shared by every test in the class; written once, when the class is first used.
        /// </summary>
        static readonly string Sna = TestFiles.Write("jet race.sna", TestFiles.Sna48(true));

        /// <summary>
        /// A folder with a fresh GUID name for each test, so files written by one test never
        /// collide with another's.
        /// </summary>
        static string NewDir() => Directory.CreateDirectory(Path.Combine(TestFiles.Dir, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Reads a private member of the current panel by name, so the result follows whichever
        /// panel the window shows after a computer or board switch.
        /// </summary>
        static T Field<T>(MainWindow window, string name) => MainWindow.Get<T>(window.Panel, name);

        /// <summary>
        /// The panel's live program list; a later add, remove or open shows up in the same list
        /// object.
        /// </summary>
        static List<FileProgram> Programs(MainWindow window) => Field<List<FileProgram>>(window, "m_files");

        /// <summary>The entries of File › Open Recent, or with programs of Edit › Add Recent.</summary>
        static ToolStripItemCollection Recent(MainWindow window, bool programs = false) =>
            window.Get<ToolStripMenuItem>(programs ? "recentProgramFilesSpectrumToolStripMenuItem" : "recentConfigurationsSpectrumToolStripMenuItem").DropDownItems;

        /// <summary>
        /// The menu texts in menu order, which for the recent lists is newest first.
        /// </summary>
        static IEnumerable<string> Texts(ToolStripItemCollection items) => items.Cast<ToolStripItem>().Select(i => i.Text);

        /// <summary>
        /// XOR of every byte, starting from 0; for an empty sequence the result is 0.
        /// </summary>
        static byte Xor(IEnumerable<byte> bytes) => bytes.Aggregate((byte)0, (x, y) => (byte)(x ^ y));

        /// <summary>A compilation of the given program files: a .p is a ZX81 program, anything else a .sna.</summary>
        static string Compilation(string target, string pcb, params string[] files) =>
            "<cartridge><version>1</version><cartridgeTitle>TESTS</cartridgeTitle><startup>Auto</startup><target>" + target + "</target><pcb>" + pcb
            + "</pcb><includeProgrammer>Hidden</includeProgrammer>" + string.Concat(files.Select((f, i) => "<program id=\"" + (i + 1) + "\"><filePath>" + f
            + "</filePath><type>" + (f.EndsWith(".p") ? "TYPE_ZX81" : "TYPE_SNAPSHOT_SNA") + "</type></program>")) + "</cartridge>";

        /// <summary>Types into one of the panel's boxes as a user would: enters it, types, leaves.</summary>
        static void Type(MainWindow window, string box, string text)
        {
            // Focus before and after the edit makes the box see an enter and a leave, so handlers
            // that only run on leaving copy the text into the selected program.
            Control control = Field<Control>(window, box);
            control.Focus();
            control.Text = text;
            // Moving focus to the file list is what ends the edit.
            Field<Control>(window, "lstFiles").Focus();
            // Lets the focus and leave events run before the caller reads the result.
            Application.DoEvents();
        }

        /// <summary>Acts on the next dialog of type T, which is then answered as queued.</summary>
        static void OnDialog<T>(MainWindow window, Action<T> act) where T : Form
        {
            // The Answers timer is stopped so it cannot answer and close the dialog before the
            // action has run on it.
            Timer answerer = MainWindow.Get<Timer>(window.Answers, "m_timer");
            answerer.Stop();
            // Polls every 20 ms, because a modal dialog blocks the caller until it closes.
            Timer timer = new Timer { Interval = 20 };
            timer.Tick += (sender, e) =>
            {
                // Only a modal form counts, so a form of type T that is merely open is not taken.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                // Disposed before the action runs, so the action runs at most once even if it
                // pumps messages.
                timer.Dispose();
                act(dialog);
                // Answering resumes only after the action, so the dialog closes with the values
                // the action set.
                answerer.Start();
            };
            timer.Start();
        }

        /// <summary>Clicks a menu item whose file dialog is answered with the file name.</summary>
        static void Click(MainWindow window, string item, string fileName)
        {
            // Queued first, because the click opens a modal file dialog that must find its answer
            // waiting.
            window.Answers.Then(DialogResult.OK, fileName);
            window.Click(item);
        }

        [Fact]
        public void CreatesTheImageAsABinPrgTapAndTzxFile()
        {
            // Each test writes into its own folder, so the later ReadAllBytes calls see only this
            // run's files.
            string dir = NewDir();
            using (var window = new MainWindow())
            {
                // One snapshot is enough to give the PROM some content to write.
                window.Panel.LoadProgramFile(Sna);
                // A first start offers a .bin; each later create the type created last.
                Assert.Equal(".bin", window.Form.m_FileAndDirectoriesSpectrum.m_lastCreateType);
                // The four names give one create per type; "again" has no extension, so it takes
                // the type created last, .tzx.
                foreach (string name in new[] { "cart", "cart.prg", "cart.tap", "cart.tzx", "again" }) Click(window, "createImageToolStripMenuItem", Path.Combine(dir, name));
                Assert.Equal(".tzx", window.Form.m_FileAndDirectoriesSpectrum.m_lastCreateType);
                Assert.StartsWith("ZXTape!", File.ReadAllText(Path.Combine(dir, "again.tzx")));

                PROM prom = Field<PROM>(window, "m_prom");
                // The PROM exposes all 256 banks of 16384 bytes; the .bin must hold only the banks
                // in use, in order.
                byte[] image = new byte[256 * 16384];
                Buffer.BlockCopy(prom.GetAllBankData, 0, image, 0, image.Length);
                Assert.Equal(image.Take((int)prom.GetPromNumberOfBanks() * 16384), File.ReadAllBytes(Path.Combine(dir, "cart.bin")));

                // Each frame: 0xB5, 9 + length, number, count, bank, address (+0x8000 when not
                // erasing), the data, the XOR of all before it, 0x46. The frames hold the image.
                byte[] prg = File.ReadAllBytes(Path.Combine(dir, "cart.prg"));
                // Starts as 0xFF, so bytes no frame writes must be 0xFF in the image for the final
                // comparison to hold.
                byte[] rebuilt = Enumerable.Repeat((byte)0xFF, image.Length).ToArray();
                var frames = new List<byte[]>();
                // Each frame's size comes from its own length field, so the loop steps by the
                // length of the frame just added.
                for (int at = 0; at < prg.Length; at += frames.Last().Length)
                {
                    // The two-byte length counts nine bytes besides the data; a field of 0x0409
                    // gives 1024 data bytes and a frame of 1036.
                    int length = prg[at + 1] + (prg[at + 2] << 8) - 9;
                    byte[] frame = prg.Skip(at).Take(length + 12).ToArray();
                    // Checks the 0xB5 start, the frame number against its index, the XOR of the
                    // frame's first length + 10 bytes, and the closing 0x46.
                    Assert.Equal(new[] { 0xB5, frames.Count, Xor(frame.Take(length + 10)), 0x46 }, new[] { frame[0], frame[3] + (frame[4] << 8), frame[length + 10], frame[length + 11] });
                    // Masking with 0x7FFF removes the 0x8000 flag; bank 2 with address 0x8100 puts
                    // the data at 2 * 16384 + 0x0100.
                    Array.Copy(frame, 10, rebuilt, frame[7] * 16384 + ((frame[8] + (frame[9] << 8)) & 0x7FFF), length);
                    frames.Add(frame);
                }
                // Every frame carries the same total count at offsets 5 and 6.
                Assert.All(frames, f => Assert.Equal(frames.Count, f[5] + (f[6] << 8)));
                // Proves the frames rebuild the whole image, not just that each frame is well
                // formed.
                Assert.True(image.SequenceEqual(rebuilt));

                // The .tap: per frame a CODE header named "cart" + number and a data block. The
                // .tzx: a signature, an archive info block, then the same blocks as ID 0x10 blocks.
                var tap = new List<byte>();
                var tzx = new List<byte>();
                for (int k = 0; k < frames.Count; k++)
                {
                    // The whole frame, start byte and checksum included, is the payload of one
                    // tape data block.
                    int length = frames[k].Length;
                    string number = (k + 1).ToString();
                    var header = new List<byte> { 19, 0, 0, 3 };
                    // "cart" is padded to leave room for the number, so the name is always ten
                    // characters: frame 1 is "cart     1", frame 10 "cart    10".
                    header.AddRange(Encoding.ASCII.GetBytes("cart     ".Substring(0, 10 - number.Length) + number));
                    // The data length goes in the two bytes after the name; the last zero is a
                    // placeholder the next line overwrites.
                    header.AddRange(new byte[] { (byte)length, (byte)(length >> 8), 0, 0, 0, 0, 0 });
                    // The header's checksum is the XOR of every byte after its two-byte length.
                    header[20] = Xor(header.Skip(2));
                    // The length counts the 0xFF flag and the closing checksum as well, hence + 2.
                    var data = new List<byte> { (byte)(length + 2), (byte)((length + 2) >> 8), 0xFF };
                    data.AddRange(frames[k]);
                    data.Add(Xor(data.Skip(2)));
                    tap.AddRange(header.Concat(data));
                    // Each block is wrapped as ID 0x10, with the values 2000 (before the header)
                    // and 1000 (before the data) written little-endian.
                    tzx.AddRange(new byte[] { 0x10, 0xD0, 0x07 }.Concat(header).Concat(new byte[] { 0x10, 0xE8, 0x03 }).Concat(data));
                }
                Assert.Equal(tap.ToArray(), File.ReadAllBytes(Path.Combine(dir, "cart.tap")));

                byte[] tzxFile = File.ReadAllBytes(Path.Combine(dir, "cart.tzx"));
                // The info block's length is the little-endian word at offsets 11 and 12, so the
                // tape blocks begin at 13 + that length.
                int infoLength = tzxFile[11] + (tzxFile[12] << 8);
                // Code page 28591 maps every byte to exactly one character, so offsets in the
                // string are offsets in the file.
                string info = Encoding.GetEncoding(28591).GetString(tzxFile, 0, 13 + infoLength);
                string strings = "\x03\x00\x18ZX Compilation Cartridge\x05\x13ROM cartridge image\xFF";
                Assert.Equal("ZXTape!\x1A\x01\x0A\x32", info.Substring(0, 11));
                Assert.Equal(strings, info.Substring(13, strings.Length));
                // The byte after the fixed strings must equal the number of bytes left in the info
                // block after it.
                Assert.Equal(infoLength - strings.Length - 1, info[13 + strings.Length]);
                Assert.Equal(tzx, tzxFile.Skip(13 + infoLength));
            }
        }

        [Fact]
        public void SaveNewOpenSaveAsAndTheRecentListsKeepEveryDetail()
        {
            string dir = NewDir();
            // The expected file names carry " (Spectrum-ZXC4)", which the save adds to the name it
            // is given.
            string games = Path.Combine(dir, "games (Spectrum-ZXC4).zxc"), copy = Path.Combine(dir, "copy (Spectrum-ZXC4).zxc");
            using (var window = new MainWindow())
            {
                Click(window, "addFileMenuItem", Sna);
                Type(window, "tbxPublisher", "Blue Soft");
                Type(window, "tbxReference", "JR-1");
                Type(window, "cbxYear", "1984");
                // The Pause and Startup combos are set directly: the program takes them without a
                // leave event.
                Field<ComboBox>(window, "cbxPause").Text = "Yes";
                Type(window, "tbxCartridgeTitle", "MY GAMES");
                Field<ComboBox>(window, "cbxStartup").Text = "Menu";
                // Flattens the cartridge fields and every program's details into one string, so a
                // single assertion shows whether save and open lost anything.
                Func<string> details = () => Field<TextBox>(window, "tbxCartridgeTitle").Text + "|" + Field<ComboBox>(window, "cbxStartup").Text + "|"
                    + string.Join(";", Programs(window).Select(p => string.Join(",", p.FilePath, p.Title, p.Publisher, p.Reference, p.Year, p.Pause, p.VisibleInMenu, p.RAMSize)));
                string edited = details();
                // The title comes from the file name, and 48K from the snapshot, not from anything
                // typed.
                Assert.Equal("MY GAMES|Menu|" + Sna + ",Jet Race,Blue Soft,JR-1,1984,True,Yes,48K", edited);

                // The first save asks for a name, to which the computer and cartridge are added.
                Click(window, "saveToolStripMenuItem", Path.Combine(dir, "games"));
                Assert.True(File.Exists(games));
                // A successful save clears the changed flag, so the following New asks no
                // question.
                Assert.False(window.Form.m_configChanged);
                window.Click("newToolStripMenuItem");
                Assert.Empty(Programs(window));
                // The full name, suffix included, is what the open dialog is answered with.
                Click(window, "openToolStripMenuItem", games);
                Assert.Equal(edited, details());
                Assert.Equal("ZX ROM Cartridge Creator - games (Spectrum-ZXC4).zxc", window.Form.Text);
                // Save As gets the same suffix added, which gives the copy path expected below.
                Click(window, "saveAsToolStripMenuItem", Path.Combine(dir, "copy.zxc"));
                window.Click("newToolStripMenuItem");

                // The compilations newest first, then the program files.
                Assert.Equal(new[] { copy, games }, Texts(Recent(window)));
                // Opening from the recent list moves that entry to the top, which is why the order
                // below is games then copy.
                Recent(window)[1].PerformClick();
                Assert.Equal(edited, details());
                window.Click("newToolStripMenuItem");
                // The recent program entry adds that file to the new, empty compilation.
                Recent(window, true)[0].PerformClick();
                Assert.Equal(new[] { Sna }, Programs(window).Select(p => p.FilePath));

                // A recent compilation that has gone can be dropped from the list.
                File.Delete(copy);
                // No answers the save prompt (the added program left the compilation changed); Yes
                // accepts dropping the missing entry.
                window.Answers.Then(DialogResult.No).Then(DialogResult.Yes);
                Assert.Equal(new[] { games, copy }, Texts(Recent(window)));
                Recent(window)[1].PerformClick();
                // The discard question names the missing path, so it is read from the last
                // recorded text.
                Assert.Equal("Compilation file not found:\n" + copy + "\n\nDiscard from the recently used list?", window.Answers.Texts.Last());
                Assert.Equal(new[] { games }, Texts(Recent(window)));
            }
        }

        /// <summary>
        /// X11 is called directly because the child process's window can only be found from outside
        /// it.
        /// </summary>
        [DllImport("libX11")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11")] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11")] static extern int XCloseDisplay(IntPtr display);

        /// <summary>The titles of the display's top-level windows.</summary>
        static List<string> WindowTitles()
        {
            var titles = new List<string>();
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // The root's children are the top-level windows; their handles come back as a native
            // array of count pointers.
            XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out int count);
            for (int i = 0; i < count; i++)
            {
                // XFetchName returns 0 for a window with no name, and those are skipped.
                if (XFetchName(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), out IntPtr name) != 0) titles.Add(Marshal.PtrToStringAnsi(name));
            }
            XCloseDisplay(display);
            return titles;
        }

        [Fact]
        public void TheProgramOpensTheCompilationGivenOnItsCommandLine()
        {
            string dir = NewDir();
            // The program is copied next to the compilation so the compilation's relative path
            // finds it.
            File.Copy(Sna, Path.Combine(dir, "jet race.sna"));
            File.WriteAllText(Path.Combine(dir, "command line.zxc"), Compilation("Spectrum", "ZXC4", "jet race.sna"));
            // The program is started from the test assembly's folder, where CartridgeCreator.exe
            // sits with its other files.
            var start = new ProcessStartInfo("mono", "CartridgeCreator.exe \"" + Path.Combine(dir, "command line.zxc") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(typeof(frmCartridgeCreator).Assembly.Location)
            };
            // XDG_DATA_HOME points the child's data folder at the fresh folder, so it starts with
            // empty settings and recent lists.
            start.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process program = Process.Start(start))
            {
                try
                {
                    // The title names the compilation once it has loaded.
                    string title = "ZX ROM Cartridge Creator - command line.zxc";
                    // Waits up to 300 polls of 100 ms, about 30 seconds, for a window whose title
                    // names the compilation.
                    for (int i = 0; i < 300 && !WindowTitles().Contains(title); i++) System.Threading.Thread.Sleep(100);
                    Assert.Contains(title, WindowTitles());
                }
                finally
                {
                    // Killed even when the assertion fails, so no program window outlives the
                    // test.
                    program.Kill();
                }
            }
        }

        [Fact]
        public void AMissingProgramIsFoundSkippedOrEndsTheLoad()
        {
            // The compilation names four programs that are not beside it; only a.sna exists, and
            // only in the other folder.
            string dir = NewDir(), moved = NewDir();
            File.Copy(Sna, Path.Combine(moved, "a.sna"));
            string file = Path.Combine(dir, "missing.zxc");
            File.WriteAllText(file, Compilation("Spectrum", "ZXC4", "a.sna", "b.sna", "c.sna", "d.sna"));
            using (var window = new MainWindow())
            {
                // a: browse to it; b: skip; c: skip all, which skips d without asking.
                window.Answers.Then(DialogResult.OK, file).Then(DialogResult.Retry).Then(DialogResult.OK, Path.Combine(moved, "a.sna"))
                    .Then(DialogResult.Ignore).Then(DialogResult.No);
                window.Click("openToolStripMenuItem");
                Assert.Equal(new[] { Path.Combine(moved, "a.sna") }, Programs(window).Select(p => p.FilePath));
                // One dialog each for a, b and c; d is skipped without a dialog.
                Assert.Equal(3, window.Answers.Texts.Count(t => t == "File Not Found"));
                // The load dropped or moved programs, so the compilation no longer matches its
                // file and counts as changed.
                Assert.True(window.Form.m_configChanged);

                // Abort stops the load with no message.
                window.Answers.Texts.Clear();
                // No declines saving the changed compilation before the second open.
                window.Answers.Then(DialogResult.No).Then(DialogResult.OK, file).Then(DialogResult.Abort);
                window.Click("openToolStripMenuItem");
                Assert.Empty(Programs(window));
                // Abort ends the load at the first missing file, and no further dialog follows.
                Assert.Equal(new[] { "Save current compilation?", "Open Compilation", "File Not Found" }, window.Answers.Texts);
            }
        }

        [Fact]
        public void ExportPacksTheProgramsIntoPublisherAndTitleFoldersAndImportMergesThem()
        {
            string dir = NewDir(), unzipped = NewDir();
            using (var window = new MainWindow())
            {
                window.Panel.LoadProgramFile(Sna);
                Type(window, "tbxPublisher", "Blue Soft");
                Type(window, "cbxYear", "1984");
                Click(window, "saveToolStripMenuItem", Path.Combine(dir, "games.zxc"));
                Click(window, "exportToolStripMenuItem", Path.Combine(dir, "export.zip"));

                // The export adds the computer and board to the archive name given to it.
                using (ZipFile zip = ZipFile.Read(Path.Combine(dir, "export (Spectrum-ZXC4).zip")))
                {
                    // The program goes under a folder for its publisher and one for its title with
                    // the year in brackets; the compilation sits at the root.
                    Assert.Equal(new[] { "Blue Soft/Jet Race [1984]/jet race.sna", "export (Spectrum-ZXC4).zxc" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                    zip.ExtractAll(unzipped);
                }
                string exported = Path.Combine(unzipped, "export (Spectrum-ZXC4).zxc");
                // The exported compilation points at the new relative place, written with
                // backslashes.
                Assert.Contains(@"<filePath>Blue Soft\Jet Race [1984]\jet race.sna</filePath>", File.ReadAllText(exported));

                // Imported into a compilation that has a program, its programs are added and the
                // compilation keeps its own title.
                window.Click("newToolStripMenuItem");
                // The existing program gives the import something to merge into.
                window.Panel.LoadProgramFile(TestFiles.Write("moon.sna", TestFiles.Sna48(true)));
                Click(window, "importToolStripMenuItem", exported);
                Assert.Equal(new[] { "Moon", "Jet Race" }, Programs(window).Select(p => p.Title));
                Assert.Equal("Blue Soft", Programs(window)[1].Publisher);
                // The title is still the default of the new compilation, not the one in the
                // imported file.
                Assert.Equal("ZX Compilation Cartridge", Field<TextBox>(window, "tbxCartridgeTitle").Text);
                // No save prompt appears, so the import leaves the compilation as it was apart
                // from the added program.
                Assert.Equal(new[] { "Save Compilation", "Export Cartridge Compilation", "Import Compilation" }, window.Answers.Texts);
            }
        }

        [Fact]
        public void ZXC1ExportsItsSavedProgramUnderUnknownAndItsTitle()
        {
            string dir = NewDir();
            using (var window = new MainWindow())
            {
                window.Choose("Spectrum", "ZXC1");
                ((ZXC1.ZXC1CartridgeCreator)window.Panel).LoadSpectrumEmulators(Path.GetDirectoryName(typeof(MainWindow).Assembly.Location));
                window.Panel.LoadProgramFile(Sna);
                Click(window, "saveToolStripMenuItem", Path.Combine(dir, "games.zxc"));
                Click(window, "exportToolStripMenuItem", Path.Combine(dir, "export.zip"));

                using (ZipFile zip = ZipFile.Read(Path.Combine(dir, "export (Spectrum-ZXC1).zip")))
                    Assert.Equal(new[] { "UNKNOWN/Jet Race/jet race.sna", "export (Spectrum-ZXC1).zxc" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void AYesToSaveThenACancelledOrFailedSaveKeepsTheCompilationAndItsChanges()
        {
            string dir = NewDir();
            // the name the save would write is taken by a folder
            Directory.CreateDirectory(Path.Combine(dir, "taken (Spectrum-ZXC4).zxc"));
            using (var window = new MainWindow())
            {
                window.Panel.LoadProgramFile(Sna);
                // First New: Yes to saving, then Cancel in the save dialog.
                window.Answers.Then(DialogResult.Yes).Then(DialogResult.Cancel);
                window.Click("newToolStripMenuItem");
                // Second New: Yes to saving, then a name that, with the suffix added, is the
                // folder, so writing fails.
                window.Answers.Then(DialogResult.Yes).Then(DialogResult.OK, Path.Combine(dir, "taken"));
                window.Click("newToolStripMenuItem");

                Assert.Equal(new[] { "Save current compilation?", "Save Compilation", "Save current compilation?", "Save Compilation" }, window.Answers.Texts.Take(4));
                // Neither a cancelled nor a failed save lets New go on to clear the program.
                Assert.Single(Programs(window));
                Assert.True(window.Form.m_configChanged);
            }
        }

        [Fact]
        public void AZXC1CompilationWhoseProgramWillNotLoadSaysSoAndLoadsNothing()
        {
            // A hundred zero bytes make a .sna the panel cannot load.
            string dir = NewDir(), bad = TestFiles.Write("broken.sna", new byte[100]), file = Path.Combine(dir, "broken.zxc");
            File.WriteAllText(file, "<cartridge><version>1</version><pcb>ZXC1</pcb><embedSpectrumRom>false</embedSpectrumRom><useSpareRomArea>false</useSpareRomArea>"
                + "<configuration>16KPageOut</configuration><program id=\"1\"><filePath>" + bad + "</filePath><type>TYPE_SNAPSHOT_SNA</type></program></cartridge>");
            using (var window = new MainWindow())
            {
                window.Choose("Spectrum", "ZXC1");
                Click(window, "openToolStripMenuItem", file);

                Assert.Equal(new[] { "Open Compilation", "Failed to load file:" + Environment.NewLine + bad }, window.Answers.Texts);
                Assert.Empty(Field<ListView>(window, "lstFiles").Items);
                // The failed open does not take over the compilation's name.
                Assert.Equal("New Compilation.zxc", window.Form.m_FileAndDirectoriesSpectrum.m_lastCompilationName);
            }
        }

        [Fact]
        public void ACompilationListingAZX81ProgramTwiceReplacesItAndTheProgramCanBeRemoved()
        {
            string file = Path.Combine(NewDir(), "twice.zxc"), program = TestFiles.Write("twice.p", TestFiles.ZX81Program());
            File.WriteAllText(file, Compilation("Spectrum", "ZXC4", program, program));
            using (var window = new MainWindow())
            {
                ((ZXC4.ZXC4CartridgeCreator)window.Panel).LoadZX81Emulators(Path.GetDirectoryName(typeof(CompilationFileTests).Assembly.Location));
                // Yes answers the question about replacing the second listing of the same file.
                window.Answers.Then(DialogResult.OK, file).Then(DialogResult.Yes);
                window.Click("openToolStripMenuItem");
                // The program is listed once, with the emulator entry added after it.
                Assert.Equal(new[] { "Twice", "ZX81 Ed2 Emulator" }, Programs(window).Select(p => p.Title));

                // Removing the program leaves the list empty; the emulator entry does not stay
                // behind.
                window.Click("tsbRemove");
                Assert.Empty(Programs(window));
                Assert.Equal("The compilation already contains file TWICE.P\n\nDo you want to replace it?", window.Answers.Texts[1]);
            }
        }

        [Fact]
        public void AfterACompilationForABoardThisProgramDoesNotKnowEditsMarkTheCompilationChanged()
        {
            string file = Path.Combine(NewDir(), "zxc5.zxc");
            File.WriteAllText(file, Compilation("Spectrum", "ZXC5", Sna));
            using (var window = new MainWindow())
            {
                // Yes answers the offer to switch to the ZXC5.
                window.Answers.Then(DialogResult.OK, file).Then(DialogResult.Yes);
                window.Click("openToolStripMenuItem");
                window.Panel.LoadProgramFile(Sna);

                // The switch question is the second text recorded, after the open dialog.
                Assert.Equal("The compilation file is for the ZXC5.\n\nDo you wish to switch to that ROM cartridge type?", window.Answers.Texts[1]);
                Assert.True(window.Form.m_configChanged);
            }
        }

        [Fact]
        public void AboutShowsTheProgramsBox()
        {
            using (var window = new MainWindow())
            {
                window.Click("aboutToolStripMenuItem");
                // The About box is shown modally and answered like any other dialog.
                Assert.Equal(new[] { "About ZX ROM Cartridge Creator" }, window.Answers.Texts);
            }
        }

        [Fact]
        public void PreferencesDecideWhetherSavedNamesGetTheComputerAndCartridge()
        {
            string dir = NewDir();
            using (var window = new MainWindow())
            {
                window.Panel.LoadProgramFile(Sna);
                bool appending = false;
                // Records the preference as the dialog shows it, then unticks it before the queued
                // answer closes the dialog.
                OnDialog<frmPreferences>(window, p => { appending = p.AppendSetting; MainWindow.Get<CheckBox>(p, "chkAppend").Checked = false; });
                window.Click("preferencesToolStripMenuItem");
                Click(window, "saveAsToolStripMenuItem", Path.Combine(dir, "plain.zxc"));

                Assert.True(appending);
                // With appending off, the folder holds only the name given, with no computer or
                // board added.
                Assert.Equal(new[] { "plain.zxc" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
        }

        /// <summary>Opens the Cartridge menu, which works out what it offers as it opens.</summary>
        static void OpenCartridgeMenu(MainWindow window)
        {
            ToolStripMenuItem menu = window.Get<ToolStripMenuItem>("buildToolStripMenuItem");
            // Hiding first makes the show a real opening, so the menu's entries are worked out
            // again every time.
            menu.HideDropDown();
            menu.ShowDropDown();
            Application.DoEvents();
        }

        /// <summary>Sets the three delays in the Interface 2 dialog, or with none presses Defaults.</summary>
        static void Interface2Settings(MainWindow window, params int[] delays)
        {
            OpenCartridgeMenu(window);
            OnDialog<frmInterface2Settings>(window, d =>
            {
                // With no delays given, Defaults is pressed instead of setting the three fields.
                if (delays.Length == 0) MainWindow.Get<Button>(d, "btnDefaults").PerformClick();
                else { d.ByteDelay = delays[0]; d.HeaderDelay = delays[1]; d.BlockDelay = delays[2]; }
            });
            // The item is only enabled once the IF2 target is on, so the assertion catches a call
            // made too early.
            Assert.True(window.Get<ToolStripMenuItem>("interface2SettingsToolStripMenuItem").Enabled);
            window.Click("interface2SettingsToolStripMenuItem");
        }

        static int[] Delays(MainWindow window) => new[] { window.Form.m_interface2ByteDelay, window.Form.m_interface2HeaderDelay, window.Form.m_interface2BlockDelay };

        [Fact]
        public void Interface2SettingsAreKeptAndDefaultsRestoresTheBuiltInOnes()
        {
            using (var window = new MainWindow())
            {
                window.Choose("Spectrum", "ZXC3");
                OpenCartridgeMenu(window);
                // Turning on the IF2 target also ticks single-byte writes.
                window.Click("targetIF2PortToolStripMenuItem");
                Assert.True(window.Form.forceSingleByteWritesToolStripMenuItem.Checked);

                Interface2Settings(window, 5, 20, 4000);
                Assert.Equal(new[] { 5, 20, 4000 }, Delays(window));
                int[] shown = null;
                // The dialog opened again shows the values kept from the last time.
                OnDialog<frmInterface2Settings>(window, d => shown = new[] { d.ByteDelay, d.HeaderDelay, d.BlockDelay });
                window.Click("interface2SettingsToolStripMenuItem");
                Assert.Equal(new[] { 5, 20, 4000 }, shown);

                Interface2Settings(window);
                // The defaults are 2, 15 and 3500, in the same order as Delays.
                Assert.Equal(new[] { 2, 15, 3500 }, Delays(window));
            }
        }

        [Fact]
        public void SettingsAreKeptAcrossARestart()
        {
            // The second folder takes created images and the third saved compilations, so the two
            // remembered folders can be told apart.
            string dataHome = NewDir(), created = NewDir(), saved = NewDir(), port = "/dev/ttyUSB57";
            // An adapter plugged in: the port list offers it.
            Process.Start("ln", "-sf /dev/null " + port).WaitForExit();
            // Both windows share one data folder, so the second reads what the first wrote.
            using (var window = new MainWindow(dataHome))
            {
                window.Choose("Spectrum", "ZXC3");
                // Refreshes the port list before the new port is chosen.
                window.Form.tsbComPort_Click(null, null);
                window.Form.tsbComPort.Text = port;
                OpenCartridgeMenu(window);
                window.Click("transmit19200BaudToolStripMenuItem");
                window.Click("targetIF2PortToolStripMenuItem");
                Interface2Settings(window, 1, 2, 3);
                OnDialog<frmPreferences>(window, p => p.AppendSetting = false);
                window.Click("preferencesToolStripMenuItem");
                Click(window, "addFileMenuItem", Sna);
                Click(window, "createImageToolStripMenuItem", Path.Combine(created, "cart.tap"));
                Click(window, "saveToolStripMenuItem", Path.Combine(saved, "games.zxc"));
                // Switching last means the computer and board kept are ZX81 and ZXC3, while the
                // Spectrum folders and recent lists stay as they were.
                window.Choose("ZX81", "ZXC3");
            }
            using (var window = new MainWindow(dataHome))
            {
                FilesAndDirectories spectrum = window.Form.m_FileAndDirectoriesSpectrum;
                // Computer, board and port all come back after the restart.
                Assert.Equal("ZX81 ZXC3 " + port, window.Form.Target + " " + window.Get<ToolStripComboBox>("tsCartridge").Text + " " + window.Form.tsbComPort.Text);
                Assert.True(window.Form.transmit19200BaudToolStripMenuItem.Checked && window.Form.forceSingleByteWritesToolStripMenuItem.Checked && window.Form.targetIF2PortToolStripMenuItem.Checked);
                Assert.Equal(new[] { 1, 2, 3 }, Delays(window));
                Assert.False(window.Form.m_appendFilenameInfo);
                // The Spectrum's remembered folders: created images, their type, saved
                // compilations and added programs.
                Assert.Equal(new[] { created, ".tap", saved, Path.GetDirectoryName(Sna) },
                    new[] { spectrum.m_lastCreateDirectory, spectrum.m_lastCreateType, spectrum.m_lastSaveCompilationDirectory, spectrum.m_lastAddProgramDirectory });
                Assert.Equal(new[] { Path.Combine(saved, "games.zxc") }, Texts(Recent(window)));
                Assert.Equal(new[] { Sna }, Texts(Recent(window, true)));
            }
            // Removes the fake port once both windows have closed.
            File.Delete(port);
        }

        [Fact]
        public void ABadCompilationFileSaysWhy()
        {
            string file = Path.Combine(NewDir(), "bad.zxc");
            string good = Compilation("Spectrum", "ZXC4", Sna);
            // Each key becomes the whole content of the file, and each value is the message the
            // open must give.
            var cases = new Dictionary<string, string>
            {
                { "not xml", "Compilation file is corrupt." },
                { good.Replace("<version>1</version>", ""), "Compilation file is corrupt. - <version> tag not found." },
                { good.Replace("<version>1", "<version>2"), "Compilation version not supported." },
                { good.Replace("TESTS", ""), "Compilation file is corrupt. - Invalid cartridge title length." },
                { good.Replace("</type>", "</type><colour>red</colour>"), "Compilation file is corrupt. - Unsupported tag found: colour" },
                { good.Replace("TYPE_SNAPSHOT_SNA", "TYPE_ROM"), "The following file is not supported by this computer: jet race.sna\n\nContinue with remaining files?" },
            };
            using (var window = new MainWindow())
            {
                foreach (var bad in cases)
                {
                    File.WriteAllText(file, bad.Key);
                    // Cleared before every open, so each case is checked against its own two texts
                    // only.
                    window.Answers.Texts.Clear();
                    Click(window, "openToolStripMenuItem", file);
                    Assert.Equal(new[] { "Open Compilation", bad.Value }, window.Answers.Texts);
                }
            }
        }

        [Fact]
        public void ACompilationForAnotherComputerOrBoardOffersToSwitch()
        {
            // A ZX81 on ZXC3 differs from the default Spectrum in both computer and board.
            string file = Path.Combine(NewDir(), "zx81.zxc"), program = TestFiles.Write("zx81.p", TestFiles.ZX81Program());
            File.WriteAllText(file, Compilation("ZX81", "ZXC3", program));
            using (var window = new MainWindow())
            {
                // Import does not switch, and leaves the compilation changed; a declined open
                // changes nothing.
                Click(window, "importToolStripMenuItem", file);
                // No declines saving, OK opens the file, and No turns down the switch of computer.
                window.Answers.Then(DialogResult.No).Then(DialogResult.OK, file).Then(DialogResult.No);
                window.Click("openToolStripMenuItem");
                Assert.Equal("Spectrum", window.Form.Target);
                Assert.Empty(Programs(window));

                // Yes to the computer switch, then Yes to the board switch.
                window.Answers.Then(DialogResult.OK, file).Then(DialogResult.Yes).Then(DialogResult.Yes);
                window.Click("openToolStripMenuItem");
                // 24 characters strip "The compilation file is "; Distinct merges the import's and
                // both opens' repeats of the same question.
                Assert.Equal(new[] { "for the ZX81.", "for the ZX81.\n\nDo you wish to switch to that computer type?", "for the ZXC3.\n\nDo you wish to switch to that ROM cartridge type?" },
                    window.Answers.Texts.Where(t => t.StartsWith("The compilation file is ")).Select(t => t.Substring(24)).Distinct());
                Assert.Equal("ZX81 ZXC3", window.Form.Target + " " + window.Get<ToolStripComboBox>("tsCartridge").Text);
                // After both switches the panel itself is the ZX81 ZXC3 one.
                Assert.IsType<CartridgeCreator.ZX81_ZXC3.ZXC3CartridgeCreator>(window.Panel);
                Assert.Equal(new[] { program }, Programs(window).Select(p => p.FilePath));
            }
        }
    }
}
