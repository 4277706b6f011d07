/*
 * Drives the main window end to end. It loads a snapshot into the panel and queues an OK answer
 * with the output path for the next dialog. Clicking the create-image menu item then must write a
 * single 16384-byte image.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class MainWindowSmokeTests
    {
        [Fact]
        public void AddsASnapshotAndCreatesABinImage()
        {
            string sna = TestFiles.Write("jet race.sna", TestFiles.Sna48(true));
            string bin = Path.Combine(TestFiles.Dir, "cart.bin");
            using (var window = new MainWindow())
            {
                window.Panel.LoadProgramFile(sna);
                // The answer has to be queued before the click, because the click raises the
                // dialog that takes it.
                window.Answers.Then(DialogResult.OK, bin);
                window.Click("createImageToolStripMenuItem");

                Assert.Equal(16384, new FileInfo(bin).Length);
            }
        }
    }
}
