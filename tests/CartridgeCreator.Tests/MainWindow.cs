using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// The program's main window, shown as Program.Main shows it, with its settings file in a
    /// folder of its own. Its menu items and toolbar buttons are clicked as a user would; dialogs
    /// are answered by Answers.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly string m_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public string DataHome { get; }
        public frmCartridgeCreator Form { get; private set; }
        public DialogAnswerer Answers { get; } = new DialogAnswerer(DialogResult.OK);

        public MainWindow(string dataHome = null)
        {
            DataHome = dataHome ?? Path.Combine(TestFiles.Dir, "data-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Form = new frmCartridgeCreator();
            Form.Show();
            Application.DoEvents();
            // The test host's own arguments reach Form_Load as a compilation to open: its
            // not-found message has been answered, and leaves nothing to save.
            Form.m_configChanged = false;
            Answers.Texts.Clear();
        }

        public TargetPCB Panel => (TargetPCB)typeof(frmCartridgeCreator).GetField("m_targetPCB", Private).GetValue(Form);

        public T Get<T>(string field) => (T)Form.GetType().GetField(field, Private | BindingFlags.Public).GetValue(Form);

        public static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, Private | BindingFlags.Public)?.GetValue(owner)
            ?? (T)owner.GetType().BaseType.GetField(field, Private | BindingFlags.Public).GetValue(owner);

        /// <summary>
        /// Clicks a menu item or toolbar button of the main window by its field name.
        /// </summary>
        public void Click(string item)
        {
            Get<ToolStripItem>(item).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Chooses a computer and a board in the toolbar.
        /// </summary>
        public void Choose(string computer, string pcb)
        {
            Get<ToolStripComboBox>("tsComputer").Text = computer;
            Get<ToolStripComboBox>("tsCartridge").Text = pcb;
            Application.DoEvents();
        }

        public void Dispose()
        {
            Answers.Then(DialogResult.No);
            Form.Close();
            Application.DoEvents();
            Answers.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldDataHome);
        }
    }
}
