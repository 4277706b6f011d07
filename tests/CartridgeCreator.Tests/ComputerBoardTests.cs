/*
 * Builds images on each computer and board and checks the bytes that a native ZX80 or ZX81
 * program, its colour file and its character file turn into. The colour and character files are
 * generated from small XML templates, and one text replacement gives each broken variant. Each
 * image is created, saved, opened again and created a second time; the two images must match, so
 * the save keeps everything the image needs. The loaders are also run on their own to check their
 * error messages and the tables they build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Each computer and board as its panel serves it: native ZX80 and ZX81 programs with their
    /// colour and character files, the file types each computer takes, ZXC2 without flash.
    /// </summary>
    public class ComputerBoardTests
    {
        /// <summary>
        /// A colour file (a ZX81 one): a blue border, and code 11 red on white on every line.
        /// </summary>
        static string ColourFile(string from = "", string to = "") => Xml(
            "<colourisation><version>1</version><description>d</description><border><colour>1</colour><bright>0</bright></border><entry code=\"11\" quantity=\"1\" description=\"q\">",
            "<ink><colour>2</colour><bright>0</bright></ink><paper><colour>7</colour><bright>0</bright></paper>", "</entry></colourisation>", from, to);

        /// <summary>
        /// A character file (a ZX81 one): code 11 drawn 10000001 on every line.
        /// </summary>
        static string CharacterFile(string from = "", string to = "") => Xml(
            "<definition><version>1</version><description>d</description><entry code=\"11\" description=\"q\">", "10000001", "</entry></definition>", from, to);

        /// <summary>
        /// Eight line elements, indices 0 to 7, with the same content, between the head and the
        /// tail.
        /// </summary>
        static string Xml(string head, string line, string tail, string from, string to)
        {
            string xml = head + string.Concat(Enumerable.Range(0, 8).Select(i => "<line index=\"" + i + "\">" + line + "</line>")) + tail;
            // The replacement is made on the finished XML, so it can reach into the head, any line
            // or the tail; when from occurs more than once every copy is replaced.
            return TestFiles.Write(Guid.NewGuid().ToString("N") + ".xml", Encoding.ASCII.GetBytes(from == "" ? xml : xml.Replace(from, to)));
        }

        /// <summary>
        /// The tables those files give for code 11 as a computer numbers it (1 on the ZX80).
        /// </summary>
        static byte[] Colours(byte code) => new byte[] { 0, 128 }.Concat(Enumerable.Repeat((byte)0x80, 8))
            .Concat(new byte[] { code, 1 }).Concat(Enumerable.Repeat((byte)0x72, 8)).Concat(new byte[] { 128 + 1 }).ToArray();

        /// <summary>
        /// The code, then 0x81 for each of the eight lines (binary 10000001), then 0xFF.
        /// </summary>
        static byte[] Characters(byte code) => new[] { code }.Concat(Enumerable.Repeat((byte)0x81, 8)).Concat(new byte[] { 0xFF }).ToArray();

        /// <summary>
        /// The panel's live program list, read by reflection.
        /// </summary>
        static List<FileProgram> Files(MainWindow window) => MainWindow.Get<List<FileProgram>>(window.Panel, "m_files");

        static T Control<T>(MainWindow window, string name) => MainWindow.Get<T>(window.Panel, name);

        /// <summary>
        /// Creates a .bin, saves the compilation, opens it again and creates a second .bin, which
        /// must match the first; returns the image.
        /// </summary>
        static byte[] CreateSaveAndOpen(MainWindow window)
        {
            // Extensions are added to a single GUID base name, so the first and second images sit
            // side by side.
            string name = Path.Combine(TestFiles.Dir, Guid.NewGuid().ToString("N"));
            window.Answers.Then(DialogResult.OK, name + ".bin");
            window.Click("createImageToolStripMenuItem");
            window.Answers.Then(DialogResult.OK, name + ".zxc");
            window.Click("saveAsToolStripMenuItem");
            // The saved name has the computer and board added to it.
            string compilation = window.Panel.GetCompilationName;
            window.Click("newToolStripMenuItem");
            // Proves the open really reloads, not just that the old list survived.
            Assert.Empty(Files(window));
            window.Answers.Then(DialogResult.OK, compilation);
            window.Click("openToolStripMenuItem");
            window.Answers.Then(DialogResult.OK, name + "-2.bin");
            window.Click("createImageToolStripMenuItem");

            byte[] image = File.ReadAllBytes(name + ".bin");
            // The same bytes from a compilation that was saved and opened again.
            Assert.Equal(image, File.ReadAllBytes(name + "-2.bin"));
            return image;
        }

        /// <summary>
        /// The menu code starts bank 0; a native program is the references to its colour and
        /// character data, the program, the colours and the characters.
        /// </summary>
        static void AssertNativeImage(byte[] image, byte[] menu, FileProgram prog, byte[] program, byte[] colours, byte[] characters)
        {
            AssertMenu(image, menu);
            // Example: a program of 100 bytes at 0x2000 puts its colours at 0x2000 + 6 + 100 =
            // 0x206A and its characters straight after them.
            int at = (int)prog.Location.address, coloursAt = at + 6 + program.Length, charactersAt = coloursAt + colours.Length;
            Assert.Equal(0u, prog.Location.bank);
            // A reference is a zero byte and a little-endian address, so 0x206A is 00 6A 20; no
            // data gives three zero bytes.
            byte[] Reference(int address, byte[] data) => data.Length == 0 ? new byte[3] : new byte[] { 0, (byte)address, (byte)(address >> 8) };
            Assert.Equal(Reference(coloursAt, colours).Concat(Reference(charactersAt, characters)), image.Skip(at).Take(6));
            Assert.Equal(program.Concat(colours).Concat(characters), image.Skip(at + 6).Take(program.Length + colours.Length + characters.Length));
        }

        /// <summary>
        /// The menu code is followed by the cartridge title, so its length shows which it is.
        /// </summary>
        static void AssertMenu(byte[] image, byte[] menu)
        {
            // The title is 24 characters long, so menu.Length + 24 covers the menu and the whole
            // title.
            Assert.Equal(menu.Concat(Encoding.ASCII.GetBytes("ZX Compilation Cartridge")), image.Take(menu.Length + 24));
        }

        [Fact]
        public void ZX81ProgramWithColoursAndCharactersOnZX81ZXC4()
        {
            byte[] program = TestFiles.ZX81Program();
            using (var window = new MainWindow())
            {
                window.Choose("ZX81", "ZXC4");
                window.Panel.LoadProgramFile(TestFiles.Write("maze.p", program));
                // One answer for the colour file dialog, then one for the character file dialog.
                window.Answers.Then(DialogResult.OK, ColourFile()).Then(DialogResult.OK, CharacterFile());
                Control<Button>(window, "btnColourFile").PerformClick();
                Control<Button>(window, "btnCharactersFile").PerformClick();

                byte[] image = CreateSaveAndOpen(window);

                FileProgram prog = Assert.Single(Files(window));
                // The ZX81 tables carry code 11 as it was written in the files.
                AssertNativeImage(image, Properties.Resources.ZXC4Menu81, prog, program, Colours(11), Characters(11));
            }
        }

        [Fact]
        public void ZX80ProgramWithColoursAndCharactersOnZX804KZXC3()
        {
            // The bytes make the program's own content, which the image must hold unchanged.
            byte[] program = TestFiles.ZX80Program(0x00, 0x0A, 0xEA, 0x76, 0x80);
            using (var window = new MainWindow())
            {
                window.Choose("ZX80 4K", "ZXC3");
                window.Panel.LoadProgramFile(TestFiles.Write("life.o", program));
                window.Answers.Then(DialogResult.OK, ColourFile()).Then(DialogResult.OK, CharacterFile());
                Control<Button>(window, "btnColourFile").PerformClick();
                Control<Button>(window, "btnCharactersFile").PerformClick();

                byte[] image = CreateSaveAndOpen(window);

                // The ZX80 with its 4K ROM numbers the characters its own way.
                AssertNativeImage(image, Properties.Resources.ZXC3Menu80_4K, Assert.Single(Files(window)), program, Colours(1), Characters(1));
            }
        }

        [Fact]
        public void ZX81ProgramOnZX808KZXC2()
        {
            byte[] program = TestFiles.ZX81Program();
            using (var window = new MainWindow())
            {
                window.Choose("ZX80 8K", "ZXC2");
                window.Panel.LoadProgramFile(TestFiles.Write("maze.p", program));

                byte[] image = CreateSaveAndOpen(window);

                FileProgram prog = Assert.Single(Files(window));
                // Without the emulator a ZX81 program has at most 16K of RAM.
                Assert.DoesNotContain("32K", prog.GetRAMSizes());
                // No colour or character files, so both references are three zero bytes and no
                // data follows the program.
                AssertNativeImage(image, Properties.Resources.ZXC2Menu80_8K, prog, program, new byte[0], new byte[0]);
            }
        }

        [Fact]
        public void SnapshotOnSpectrumZXC2()
        {
            using (var window = new MainWindow())
            {
                window.Choose("Spectrum", "ZXC2");
                window.Panel.LoadProgramFile(TestFiles.Write("jet race.sna", TestFiles.Sna48(true)));

                byte[] image = CreateSaveAndOpen(window);

                // The ZXC2 image is a single 16384-byte bank.
                Assert.Equal(16384, image.Length);
                AssertMenu(image, Properties.Resources.ZXC2Menu);
            }
        }

        [Theory]
        [InlineData("Spectrum", "ZXC4", null, "Snapshot ROM ZX80 ZX81")]
        [InlineData("ZX81", "ZXC2", "life.o", "ROM ZX81")]
        [InlineData("ZX80 8K", "ZXC3", "cart.rom", "ZX81")]
        [InlineData("ZX80 4K", "ZXC4", "maze.p", "ZX80")]
        public void EachComputerTakesItsOwnFileTypes(string computer, string pcb, string refused, string offered)
        {
            using (var window = new MainWindow())
            {
                window.Choose(computer, pcb);

                foreach (string type in new[] { "Snapshot", "ROM", "ZX80", "ZX81" })
                {
                    // The ZX80 and ZX81 items end in "Program", as in tsmZX81Program; Snapshot and
                    // ROM do not.
                    Assert.Equal(offered.Split(' ').Contains(type), window.Get<ToolStripMenuItem>("tsm" + type + (type.StartsWith("ZX") ? "Program" : "")).Enabled);
                }
                // Colour and character files are for the ZX80 and ZX81 themselves.
                Assert.Equal(computer != "Spectrum", Control<Button>(window, "btnColourFile").Visible);
                // The Spectrum row refuses nothing, so it has no refused file to try.
                if (refused != null)
                {
                    // The content is always a ZX81 program, so only the extension decides whether
                    // the file is refused.
                    window.Panel.LoadProgramFile(TestFiles.Write(refused, TestFiles.ZX81Program()));
                    Assert.Empty(Files(window));
                    Assert.Contains("The following file is not supported by this computer: " + refused + ".", window.Answers.Texts);
                }
            }
        }

        [Theory]
        [InlineData("ZXC2", 1)]
        [InlineData("ZXC3", 2)]
        public void ZXC2HasNoFlashAndLessRoom(string pcb, int programs)
        {
            using (var window = new MainWindow())
            {
                window.Choose("Spectrum", pcb);
                // A port is chosen so that Send being enabled depends only on whether the board
                // has flash.
                window.Get<ToolStripComboBox>("tsbComPort").Text = "/dev/ttyS0";
                window.Panel.LoadProgramFile(TestFiles.Write("busy1.sna", TestFiles.Sna48()));
                window.Panel.LoadProgramFile(TestFiles.Write("busy2.sna", TestFiles.Sna48()));

                bool flash = (pcb != "ZXC2");
                Assert.Equal(flash, window.Panel.FlashPROM());
                Assert.Equal(flash, window.Get<ToolStripButton>("tsbSend").Enabled);
                Assert.Equal(flash, window.Get<ToolStripMenuItem>("forceSingleByteWritesToolStripMenuItem").Available);
                Assert.Equal(flash ? "Hidden" : "No", Control<ComboBox>(window, "cbxIncludeFlash").Text);
                Assert.Equal(flash, Control<ComboBox>(window, "cbxIncludeFlash").Enabled);
                // Two 48K snapshots need more than ZXC2's 64K.
                Assert.Equal(programs, Files(window).Count);
                // The message names the refused program in capitals.
                Assert.Equal(!flash, window.Answers.Texts.Any(text => text.StartsWith("Not enough free space to add BUSY2")));
            }
        }

        [Theory]
        [InlineData("Spectrum", "ZXC2", "No", "ZXC2MenuCharset")]
        [InlineData("Spectrum", "ZXC3", "Hidden", "ZXC3MenuCharset")]
        [InlineData("Spectrum", "ZXC3", "In Menu", "ZXC3FlashMenuCharset")]
        [InlineData("Spectrum", "ZXC4", "Hidden", null)]
        [InlineData("ZX81", "ZXC3", "Hidden", null)]
        public void IncludeCharsTakesTheBoardsCharsetMenu(string computer, string pcb, string programmer, string menu)
        {
            using (var window = new MainWindow())
            {
                window.Choose(computer, pcb);
                window.Panel.LoadProgramFile(computer == "Spectrum" ? TestFiles.Write("jet race.sna", TestFiles.Sna48(true)) : TestFiles.Write("maze.p", TestFiles.ZX81Program()));
                Control<ComboBox>(window, "cbxStartup").Text = "Menu";
                Control<ComboBox>(window, "cbxIncludeFlash").Text = programmer;

                ComboBox chars = Control<ComboBox>(window, "cbxIncludeChars");
                // The charset choice is only offered where a charset menu exists.
                Assert.Equal(menu != null, chars.Enabled);
                if (menu != null)
                {
                    chars.Text = "Yes";
                    string bin = Path.Combine(TestFiles.Dir, Guid.NewGuid().ToString("N") + ".bin");
                    window.Answers.Then(DialogResult.OK, bin);
                    window.Click("createImageToolStripMenuItem");
                    // The menu resource is looked up by name, because each row names a different
                    // one.
                    AssertMenu(File.ReadAllBytes(bin), (byte[])Properties.Resources.ResourceManager.GetObject(menu));
                }
            }
        }

        [Fact]
        public void AColourFileThatCannotBeReadLeavesTheOldOneAndXTakesItAway()
        {
            using (var window = new MainWindow())
            {
                window.Choose("ZX81", "ZXC3");
                window.Panel.LoadProgramFile(TestFiles.Write("maze.p", TestFiles.ZX81Program()));
                string good = ColourFile();
                // The first answer is a good file, the second the same file with an unsupported
                // version.
                window.Answers.Then(DialogResult.OK, good).Then(DialogResult.OK, ColourFile("<version>1", "<version>2"));
                Control<Button>(window, "btnColourFile").PerformClick();
                Control<Button>(window, "btnColourFile").PerformClick();

                FileProgram prog = Files(window)[0];
                Assert.Contains("Unsupported colour file version.", window.Answers.Texts);
                // The failed load leaves the program with the first file.
                Assert.Equal(good, prog.ColourFilePath);
                Assert.Equal(Path.GetFileName(good), Control<TextBox>(window, "tbxColourFile").Text);
                // The folder is remembered from the successful choice.
                Assert.Equal(TestFiles.Dir, window.Get<FilesAndDirectories>("m_FileAndDirectoriesZX81").m_lastAddColourDirectory);

                Control<Button>(window, "btnClearColourFile").PerformClick();
                Assert.Equal("", prog.ColourFilePath);
                // Clearing drops both the path and the loaded table.
                Assert.Null(prog.ColourData);
                Assert.Equal("", Control<TextBox>(window, "tbxColourFile").Text);
            }
        }

        [Theory]
        [InlineData(null, null, "Colour file not found.")]
        [InlineData("</colourisation>", "", "Colour file could not be loaded.")]
        [InlineData("colourisation", "colours", "Not a colourisation file.")]
        [InlineData("<version>1</version>", "", "Colour file version not specified.")]
        [InlineData("<version>1", "<version>2", "Unsupported colour file version.")]
        [InlineData("<description>d</description>", "", "Description of colour file not specified.")]
        [InlineData("</description>", "</description><computer>ZX82</computer>", "Invalid computer type specified.")]
        [InlineData("border", "edge", "Border colour not specified.")]
        [InlineData("<bright>0</bright></border>", "</border>", "Border - Incorrect number of colour tags.")]
        [InlineData("<colour>1</colour>", "<colour>x</colour>", "Border - Invalid colour element value.")]
        [InlineData("<colour>1</colour>", "<colour>8</colour>", "Border - Invalid border colour value.")]
        [InlineData("<bright>0</bright></border>", "<bright>x</bright></border>", "Border - Invalid bright element value.")]
        [InlineData("<bright>0</bright></border>", "<bright>2</bright></border>", "Border - Invalid border bright value.")]
        [InlineData(" description=\"q\"", "", "Entry - Incorrect number of tags.")]
        [InlineData("code=", "cod=", "Entry - Character code attribute missing.")]
        [InlineData("code=\"11\"", "code=\"128\"", "Entry - Invalid character code number.")]
        [InlineData("quantity=", "qty=", "Entry - Character quantity attribute missing.")]
        [InlineData("quantity=\"1\"", "quantity=\"118\"", "Entry - Invalid character quantity number.")]
        [InlineData("description=\"q\"", "desc=\"q\"", "Entry - Description attribute missing.")]
        [InlineData("<line index=\"0\">", "<x/><line index=\"0\">", "Entry - Incorrect number of line colour values.")]
        [InlineData("index=\"0\"", "idx=\"0\"", "Entry - Line index attribute missing.")]
        [InlineData("index=\"0\"", "index=\"x\"", "Entry - Invalid line index attribute.")]
        [InlineData("index=\"0\"", "index=\"8\"", "Line index value out of range.")]
        [InlineData("index=\"0\"", "index=\"1\"", "Duplicate line colour tags.")]
        [InlineData("<paper><colour>7</colour><bright>0</bright></paper>", "", "Entry - Incorrect number of ink and paper tags.")]
        public void ColourFileErrors(string from, string to, string message)
        {
            // Each row breaks one part of the template; a null from asks for a file that does not
            // exist.
            var loader = new Colourisation.ColourDataLoader();
            Assert.NotEqual(Colourisation.ColourDataLoader.Status.STATUS_SUCCESS, loader.LoadFile(from == null ? Path.Combine(TestFiles.Dir, "none.xml") : ColourFile(from, to)));
            // Contains, because the loader may put more text around the message.
            Assert.Contains(message, loader.ErrorMessage);
        }

        [Fact]
        public void LoadingAgainReplacesTheTables()
        {
            var colours = new Colourisation.ColourDataLoader();
            var characters = new CharacterDefinition.CharacterDataLoader();
            // Loading twice into the same loaders must give the tables of one load, not two of
            // them joined.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(Colourisation.ColourDataLoader.Status.STATUS_SUCCESS, colours.LoadFile(ColourFile()));
                Assert.Equal(CharacterDefinition.CharacterDataLoader.Status.STATUS_SUCCESS, characters.LoadFile(CharacterFile()));
            }
            Assert.Equal(Colours(11), colours.ColourDataZX81);
            Assert.Equal(Characters(11), characters.CharacterDataZX81);
        }

        [Fact]
        public void LinesGoWhereTheirIndexSaysNotInFileOrder()
        {
            // Line 1, in a colour or pattern of its own, comes before line 0.
            string ink = "<ink><colour>2</colour><bright>0</bright></ink><paper><colour>7</colour><bright>0</bright></paper>";
            var colours = new Colourisation.ColourDataLoader();
            colours.LoadFile(ColourFile("<line index=\"0\">" + ink + "</line><line index=\"1\">",
                "<line index=\"1\">" + ink.Replace(">2<", ">3<") + "</line><line index=\"0\">"));
            var characters = new CharacterDefinition.CharacterDataLoader();
            characters.LoadFile(CharacterFile("<line index=\"0\">10000001</line><line index=\"1\">",
                "<line index=\"1\">11111111</line><line index=\"0\">"));

            Assert.Equal(new byte[] { 0x72, 0x73, 0x72, 0x72, 0x72, 0x72, 0x72, 0x72 }, colours.ColourDataZX81.GetRange(12, 8));
            Assert.Equal(new byte[] { 0x81, 0xFF, 0x81, 0x81, 0x81, 0x81, 0x81, 0x81 }, characters.CharacterDataZX81.GetRange(1, 8));
        }

        [Theory]
        [InlineData(null, null, "Character definition file not found.")]
        [InlineData("</definition>", "", "Character definition file could not be loaded.")]
        [InlineData("definition", "font", "Not a character definition file.")]
        [InlineData("<version>1</version>", "", "Character definition file version not specified.")]
        [InlineData("<version>1", "<version>2", "Unsupported character definition file version.")]
        [InlineData("<description>d</description>", "", "Description of character definition file not specified.")]
        [InlineData("</description>", "</description><computer>ZX82</computer>", "Invalid computer type specified.")]
        [InlineData(" description=\"q\"", "", "Entry 1 - Incorrect number of tags.")]
        [InlineData("code=", "cod=", "Entry 1 - Character code attribute missing.")]
        [InlineData("code=\"11\"", "code=\"64\"", "Entry 1 - Invalid character code number.")]
        [InlineData("description=\"q\"", "desc=\"q\"", "Entry 1 - Description attribute missing.")]
        [InlineData("<line index=\"0\">", "<x/><line index=\"0\">", "Entry 1 - Incorrect number of line definition values.")]
        [InlineData("index=\"0\"", "idx=\"0\"", "Entry 1 - Line index attribute missing.")]
        [InlineData("index=\"0\"", "index=\"x\"", "Entry 1 - Invalid line index attribute.")]
        [InlineData("index=\"0\"", "index=\"8\"", "Line index value out of range.")]
        [InlineData("index=\"0\"", "index=\"1\"", "Entry 1 - Duplicate line definition tags.")]
        [InlineData(">10000001<", ">1000001<", "Entry 1 - Bit pattern definition length incorrect.")]
        [InlineData("10000001", "10000002", "Entry 1 - Bit pattern value invalid.")]
        public void CharacterFileErrors(string from, string to, string message)
        {
            // The character loader takes the same kind of variants; its messages carry the entry
            // number.
            var loader = new CharacterDefinition.CharacterDataLoader();
            Assert.NotEqual(CharacterDefinition.CharacterDataLoader.Status.STATUS_SUCCESS, loader.LoadFile(from == null ? Path.Combine(TestFiles.Dir, "none.xml") : CharacterFile(from, to)));
            // The loader has to fail and also say why.
            Assert.Contains(message, loader.ErrorMessage);
        }
    }
}
