/*
 * A 25-pixel caption-coloured bar in which a bold label fills the space and a one-pixel dark line
 * runs along the bottom; Text is passed straight to that label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MASPware.Windows.Forms
{
    /// <summary>
    /// Header bar docked on top of a dialog, showing the dialog's title (its Text).
    /// </summary>
    public class DialogHeader : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label LBL_header;
        private System.Windows.Forms.Panel PNL_line;

        public DialogHeader()
        {
            InitializeComponent();
        }

        public override string Text
        {
            get { return LBL_header.Text; }
            set { LBL_header.Text = value; }
        }

        private void InitializeComponent()
        {
            this.LBL_header = new System.Windows.Forms.Label();
            this.PNL_line = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // LBL_header
            // 
            this.LBL_header.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_header.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.LBL_header.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.LBL_header.Name = "LBL_header";
            this.LBL_header.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PNL_line
            // 
            this.PNL_line.BackColor = System.Drawing.SystemColors.ControlDark;
            this.PNL_line.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PNL_line.Name = "PNL_line";
            this.PNL_line.Size = new System.Drawing.Size(240, 1);
            // 
            // DialogHeader
            // 
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.Controls.Add(this.LBL_header);
            this.Controls.Add(this.PNL_line);
            this.Name = "DialogHeader";
            this.Size = new System.Drawing.Size(240, 25);
            this.ResumeLayout(false);
        }
    }
}
