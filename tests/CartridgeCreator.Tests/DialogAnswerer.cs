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
    /// dialog's title. The innermost dialog is answered first; while it is a form of a type in
    /// Leave (the send dialog, which closes itself), nothing is answered.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Timer m_timer = new Timer { Interval = 100 };
        private readonly Queue<(DialogResult Result, string FileName, Action<Form> Act)> m_answers = new Queue<(DialogResult, string, Action<Form>)>();

        public List<string> Texts { get; } = new List<string>();
        public List<Type> Leave { get; } = new List<Type>();

        public DialogAnswerer(DialogResult answer)
        {
            m_timer.Tick += (sender, e) =>
            {
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                {
                    Form form = Application.OpenForms[i];
                    if (!form.Modal) continue;
                    if (Leave.Contains(form.GetType())) break;
                    var next = m_answers.Count > 0 ? m_answers.Dequeue() : (answer, null, null);
                    FieldInfo message = form.GetType().GetField("msgbox_text", Private);
                    Texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
                    FieldInfo owner = form.GetType().GetField("owner", Private);
                    FileDialog fileDialog = owner?.GetValue(form) as FileDialog;
                    if (next.Act != null)
                    {
                        next.Act(form);
                    }
                    else if (fileDialog == null)
                    {
                        form.DialogResult = next.Result;
                    }
                    else if (next.Result == DialogResult.OK)
                    {
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(fileDialog)).Text = next.FileName;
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
            m_answers.Enqueue((answer, fileName, null));
            return this;
        }

        /// <summary>
        /// Queues an action done to the next dialog in place of an answer (a button of the
        /// program's own form clicked).
        /// </summary>
        public DialogAnswerer Then(Action<Form> act)
        {
            m_answers.Enqueue((DialogResult.None, null, act));
            return this;
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
