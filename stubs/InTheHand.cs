// Stand-in for the InTheHand device libraries (registry, system sounds, Pocket Outlook), which no
// registry serves. The registry and sounds hand on to the desktop classes; Pocket Outlook, a host
// program, is a plain stand-in with one account and a compose window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InTheHand.Win32
{
    public static class Registry
    {
        /// <summary>Mono keeps this key in its own registry store.</summary>
        public static Microsoft.Win32.RegistryKey CurrentUser
        {
            get { return Microsoft.Win32.Registry.CurrentUser; }
        }
    }
}

namespace InTheHand.Media
{
    public static class SystemSounds
    {
        public static System.Media.SystemSound Beep
        {
            get { return System.Media.SystemSounds.Beep; }
        }
    }
}

namespace InTheHand.WindowsMobile.PocketOutlook
{
    public class EmailAccount
    {
        public EmailAccount(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class EmailAccountCollection : IDisposable
    {
        /// <summary>
        /// Always one account named after the current user in this stub, whereas the device library
        /// lists the e-mail accounts set up in Pocket Outlook.
        /// </summary>
        private readonly EmailAccount[] accounts = { new EmailAccount(Environment.UserName) };

        public int Count
        {
            get { return accounts.Length; }
        }

        public EmailAccount this[int index]
        {
            get { return accounts[index]; }
        }

        public void Dispose()
        {
        }
    }

    public class OutlookSession : IDisposable
    {
        public EmailAccountCollection EmailAccounts
        {
            get { return new EmailAccountCollection(); }
        }

        public void Dispose()
        {
        }
    }

    public static class MessagingApplication
    {
        /// <summary>Shows a compose window holding the message as given.</summary>
        public static void DisplayComposeForm(string account, string to, string subject, string body)
        {
            Form form = new Form();
            form.Text = "Compose";
            form.ClientSize = new Size(240, 268);
            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            string[] names = { "From:", "To:", "Subject:", "Body:" };
            string[] values = { account, to, subject, body };
            for (int i = 0; i < names.Length; i++)
            {
                table.RowStyles.Add(i < 3 ? new RowStyle(SizeType.AutoSize) : new RowStyle(SizeType.Percent, 100));
                Label label = new Label();
                label.Text = names[i];
                label.AutoSize = true;
                TextBox box = new TextBox();
                box.Name = names[i].TrimEnd(':');
                box.Text = values[i];
                box.Dock = DockStyle.Fill;
                box.Multiline = i == 3;
                box.ScrollBars = i == 3 ? ScrollBars.Vertical : ScrollBars.None;
                table.Controls.Add(label, 0, i);
                table.Controls.Add(box, 1, i);
            }
            form.Controls.Add(table);
            form.Show();
        }
    }
}
