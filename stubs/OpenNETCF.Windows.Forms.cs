// Stand-in for OpenNETCF.Windows.Forms (the Smart Device Framework's controls), which no registry
// serves. Only the members the program calls, handing on to desktop Windows Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
    /// <summary>A group box with a caption holding child controls.</summary>
    public class GroupBox : System.Windows.Forms.GroupBox
    {
    }

    /// <summary>A drop-down list combo box, added to the given container.</summary>
    public class ComboBox2 : System.Windows.Forms.ComboBox
    {
        public ComboBox2(IContainer container)
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            if (container != null) container.Add(this);
        }
    }

    public enum DrawMode
    {
        Normal
    }

    /// <summary>One row of a ListBox2: text, font and image index.</summary>
    public class ListItem
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; }
        public int ImageIndex { get; set; } = -1;

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// A list that draws each ListItem with its image and its own font, rows of ItemHeight,
    /// separating lines and a colour behind even rows.
    /// </summary>
    public class ListBox2 : System.Windows.Forms.ListBox
    {
        public ListBox2()
        {
            base.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
        }

        public new DrawMode DrawMode { get; set; } = DrawMode.Normal;
        public ImageList ImageList { get; set; }
        public Color EvenItemColor { get; set; } = SystemColors.Window;
        public Color LineColor { get; set; } = Color.Gray;
        public bool ShowLines { get; set; }
        public bool WrapText { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= Items.Count) return;
            ListItem item = Items[e.Index] as ListItem;
            Rectangle bounds = e.Bounds;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            Color back = selected ? SystemColors.Highlight : (e.Index % 2 == 0 ? EvenItemColor : BackColor);
            using (SolidBrush brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, bounds);

            int x = bounds.X + 2;
            if (ImageList != null && item != null && item.ImageIndex >= 0 && item.ImageIndex < ImageList.Images.Count)
            {
                ImageList.Draw(e.Graphics, x, bounds.Y + (bounds.Height - ImageList.ImageSize.Height) / 2, item.ImageIndex);
                x += ImageList.ImageSize.Width + 2;
            }

            Font font = (item != null && item.Font != null) ? item.Font : Font;
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            flags |= WrapText ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
            Rectangle textBounds = new Rectangle(x, bounds.Y, Math.Max(0, bounds.Right - x), bounds.Height);
            TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), font, textBounds, selected ? SystemColors.HighlightText : ForeColor, flags);

            if (ShowLines)
                using (Pen pen = new Pen(LineColor))
                    e.Graphics.DrawLine(pen, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
        }
    }

    /// <summary>The taskbar icon, handed on to the Windows Forms tray icon.</summary>
    public class NotifyIcon : Component
    {
        private readonly System.Windows.Forms.NotifyIcon icon = new System.Windows.Forms.NotifyIcon();

        public event EventHandler Click;

        public NotifyIcon()
        {
            icon.Click += delegate(object sender, EventArgs e) { if (Click != null) Click(this, e); };
        }

        public Icon Icon
        {
            get { return icon.Icon; }
            set { icon.Icon = value; }
        }

        public bool Visible
        {
            get { return icon.Visible; }
            set { icon.Visible = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) icon.Dispose();
            base.Dispose(disposing);
        }
    }
}
