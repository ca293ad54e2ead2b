/*
 * Test helpers that put a control on a visible form and answer message-box forms for it.
 * ShownControl docks the control into a 900 by 700 form, shows it and pumps pending messages so
 * load handling runs first. MessageBoxes polls every 50 ms, closes each form whose type name is
 * MessageBoxForm with the chosen answer, and records its texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tool.Tests.Talridor
{
    /// <summary>
    /// Hosts a control on a shown form, so its Load runs, and answers the message boxes its
    /// controller shows, keeping their texts.
    /// </summary>
    internal sealed class ShownControl<T> : IDisposable where T : Control
    {
        private readonly Form _form = new Form();

        public ShownControl(T control)
        {
            Control = control;
            control.Dock = DockStyle.Fill;
            _form.Width = 900;
            _form.Height = 700;
            _form.Controls.Add(control);
            _form.Show();
            Application.DoEvents();
        }

        public T Control { get; private set; }

        public void Dispose()
        {
            _form.Close();
            _form.Dispose();
        }
    }

    internal sealed class MessageBoxes : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 50 };
        private readonly DialogResult _answer;

        public MessageBoxes(DialogResult answer = DialogResult.OK)
        {
            _answer = answer;
            // Windows Forms timer ticks run on the UI thread, also inside a modal box's message
            // loop, so Answer can close forms directly.
            _timer.Tick += delegate { Answer(); };
            _timer.Start();
        }

        /// <summary>The texts of each box shown, caption and message.</summary>
        public List<string> Shown { get; } = new List<string>();

        private void Answer()
        {
            // The list is copied because closing a form removes it from OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().Name != "MessageBoxForm")
                {
                    continue;
                }
                // Every string field, public or not, is read by reflection and space-joined; null
                // fields join as empty.
                string texts = string.Join(" ", form.GetType()
                    .GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Where(f => f.FieldType == typeof(string))
                    .Select(f => (string)f.GetValue(form)));
                Shown.Add(form.Text + " " + texts);
                form.DialogResult = _answer;
                form.Close();
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
