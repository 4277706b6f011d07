using System.Drawing;
using System.Resources;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class FormResourcesTests
    {
        // The forms read their images and icons through these resource names; this guards the
        // build wiring (embedded names, preserialized resources) under Mono.
        [Fact]
        public void TheMainWindowAndSendDialogResourcesLoad()
        {
            ResourceManager main = new ResourceManager("CartridgeCreator.frmCartridgeCreator", typeof(FilePathHelper).Assembly);
            foreach (string name in new[] { "newToolStripMenuItem.Image", "openToolStripMenuItem.Image", "saveToolStripMenuItem.Image",
                "newToolStripButton.Image", "openToolStripButton.Image", "saveToolStripButton.Image", "helpToolStripButton.Image" })
            {
                Assert.IsType<Bitmap>(main.GetObject(name));
            }
            Assert.IsType<Icon>(main.GetObject("$this.Icon"));

            ResourceManager send = new ResourceManager("CartridgeCreator.ZXC4.frmSerialTx", typeof(FilePathHelper).Assembly);
            Assert.IsType<Icon>(send.GetObject("$this.Icon"));
        }
    }
}
