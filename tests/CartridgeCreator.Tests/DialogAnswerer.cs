using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Answers every modal dialog that opens on the creating thread (a MessageBox or a form shown
    /// with ShowDialog) with one DialogResult, and records its text: a MessageBox's message (Mono
    /// keeps it in msgbox_text), otherwise the dialog's title.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Timer m_timer = new Timer { Interval = 100 };

        public List<string> Texts { get; } = new List<string>();

        public DialogAnswerer(DialogResult answer)
        {
            m_timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!form.Modal) continue;
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
                    form.DialogResult = answer;
                    break;
                }
            };
            m_timer.Start();
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
