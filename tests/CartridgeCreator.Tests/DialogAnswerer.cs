using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Answers the modal dialogs that open on the creating thread (a MessageBox, a file dialog or a
    /// form shown with ShowDialog): with the answers queued by Then, in order, and after those
    /// with the default answer. A file dialog answered OK is given the queued file name. Records
    /// each dialog's text: a MessageBox's message (Mono keeps it in msgbox_text), otherwise the
    /// dialog's title.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Timer m_timer = new Timer { Interval = 100 };
        private readonly Queue<KeyValuePair<DialogResult, string>> m_answers = new Queue<KeyValuePair<DialogResult, string>>();

        public List<string> Texts { get; } = new List<string>();

        public DialogAnswerer(DialogResult answer)
        {
            m_timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!form.Modal) continue;
                    KeyValuePair<DialogResult, string> next = m_answers.Count > 0 ? m_answers.Dequeue() : new KeyValuePair<DialogResult, string>(answer, null);
                    FieldInfo message = form.GetType().GetField("msgbox_text", Private);
                    Texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
                    FieldInfo owner = form.GetType().GetField("owner", Private);
                    FileDialog fileDialog = owner?.GetValue(form) as FileDialog;
                    if (fileDialog == null)
                    {
                        form.DialogResult = next.Key;
                    }
                    else if (next.Key == DialogResult.OK)
                    {
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(fileDialog)).Text = next.Value;
                        ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(fileDialog)).PerformClick();
                    }
                    else
                    {
                        ((Button)typeof(FileDialog).GetField("cancelButton", Private).GetValue(fileDialog)).PerformClick();
                    }
                    break;
                }
            };
            m_timer.Start();
        }

        /// <summary>
        /// Queues the answer to the next dialog (and the file name a file dialog is given).
        /// </summary>
        public DialogAnswerer Then(DialogResult answer, string fileName = null)
        {
            m_answers.Enqueue(new KeyValuePair<DialogResult, string>(answer, fileName));
            return this;
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
