// Stand-in for Microsoft.WindowsCE.Forms (the Compact Framework's device library), which is not
// available off the device. The device shows a notification bubble; this shows a small top-most
// window with the text and the HTML form's submit button.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public delegate void ResponseSubmittedEventHandler(object sender, ResponseSubmittedEventArgs e);

    public class ResponseSubmittedEventArgs : EventArgs
    {
        public ResponseSubmittedEventArgs(string response)
        {
            Response = response;
        }

        public string Response { get; private set; }
    }

    public class Notification : Component
    {
        private Form window;

        public string Text { get; set; } = "";
        public string Caption { get; set; } = "";
        public Icon Icon { get; set; }
        public bool Critical { get; set; }
        /// <summary>
        /// InitialDuration and Critical are stored but unused in this stub, so the window stays
        /// until hidden or answered, whereas on the device InitialDuration limits how long the
        /// bubble shows.
        /// </summary>
        public int InitialDuration { get; set; }

        public event ResponseSubmittedEventHandler ResponseSubmitted;

        public bool Visible
        {
            get { return window != null && window.Visible; }
            set
            {
                if (value) Show();
                else if (window != null) window.Hide();
            }
        }

        private static string Attribute(string tag, string name)
        {
            Match m = Regex.Match(tag, name + @"\s*=\s*(?:'([^']*)'|""([^""]*)""|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!m.Success) return "";
            return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
        }

        private void Show()
        {
            string html = Text ?? "";
            Match form = Regex.Match(html, @"<form\b[^>]*>", RegexOptions.IgnoreCase);
            // Only the first submit input becomes a button and other form fields are dropped,
            // while the device bubble renders the HTML as given.
            Match submit = Regex.Match(html, @"<input\b[^>]*type\s*=\s*['""]?submit[^>]*>", RegexOptions.IgnoreCase);
            string response = form.Success ? Attribute(form.Value, "action") : "";
            string text = Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();

            if (window != null) window.Dispose();
            window = new Form();
            window.Text = Caption;
            window.TopMost = true;
            window.ShowInTaskbar = false;
            window.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            window.StartPosition = FormStartPosition.CenterScreen;
            window.ClientSize = new Size(220, 130);
            if (Icon != null) window.Icon = Icon;

            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            window.Controls.Add(label);

            if (submit.Success)
            {
                Button button = new Button();
                button.Text = Attribute(submit.Value, "value");
                button.Dock = DockStyle.Bottom;
                button.Click += delegate(object sender, EventArgs e)
                {
                    window.Hide();
                    if (ResponseSubmitted != null) ResponseSubmitted(this, new ResponseSubmittedEventArgs(response));
                };
                window.Controls.Add(button);
            }
            window.Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && window != null) window.Dispose();
            base.Dispose(disposing);
        }
    }
}
