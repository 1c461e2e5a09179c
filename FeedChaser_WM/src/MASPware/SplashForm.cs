/*
 * Lays out a borderless window with the title on top, version and status at the bottom and the
 * picture filling the middle, then scales three fonts from one number. From outside, the status
 * changes only through dUpdateStatus, which wraps the private UpdateStatus; CloseSplashscreen has
 * an EventHandler signature so it can be attached to an event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MASPware.Windows.Forms
{
    /// <summary>
    /// Start-up window with the product picture, title, version and a status line. It runs its own
    /// message loop; other threads set the status through dUpdateStatus with Invoke.
    /// </summary>
    public class SplashForm : System.Windows.Forms.Form
    {
        public delegate void UpdateStatusDelegate(string status);

        /// <summary>Sets the status line.</summary>
        public UpdateStatusDelegate dUpdateStatus;

        private System.Windows.Forms.PictureBox PB_image;
        private System.Windows.Forms.Label LBL_title;
        private System.Windows.Forms.Label LBL_version;
        private System.Windows.Forms.Label LBL_status;

        /// <summary>
        /// scale sizes the text: 5 on wide screens, 4 on narrow ones.
        /// </summary>
        public SplashForm(int scale, string title, string version, Bitmap image)
        {
            InitializeComponent();
            // Sizes are scale times 3, 2 and 1.6: scale 5 gives 15, 10 and 8 points, scale 4 gives
            // 12, 8 and 6.4.
            this.LBL_title.Font = new System.Drawing.Font("Tahoma", scale * 3F, System.Drawing.FontStyle.Bold);
            this.LBL_version.Font = new System.Drawing.Font("Tahoma", scale * 2F, System.Drawing.FontStyle.Regular);
            this.LBL_status.Font = new System.Drawing.Font("Tahoma", scale * 1.6F, System.Drawing.FontStyle.Regular);
            this.LBL_title.Text = title;
            this.LBL_version.Text = version;
            this.PB_image.Image = image;
            this.Text = title;
            dUpdateStatus = new UpdateStatusDelegate(UpdateStatus);
            // The handle is made here, on the thread that runs the form, so that other threads can
            // Invoke on it before its message loop starts.
            this.CreateHandle();
        }

        private void UpdateStatus(string status)
        {
            LBL_status.Text = status;
            // Update repaints the label at once instead of waiting for a later paint message.
            LBL_status.Update();
        }

        public void CloseSplashscreen(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The bottom-docked labels stack in reverse order of adding, so LBL_status, added last,
        /// sits at the very bottom with LBL_version above it.
        /// </summary>
        private void InitializeComponent()
        {
            this.PB_image = new System.Windows.Forms.PictureBox();
            this.LBL_title = new System.Windows.Forms.Label();
            this.LBL_version = new System.Windows.Forms.Label();
            this.LBL_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // PB_image
            // 
            this.PB_image.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PB_image.Name = "PB_image";
            this.PB_image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // LBL_title
            // 
            this.LBL_title.Dock = System.Windows.Forms.DockStyle.Top;
            this.LBL_title.Name = "LBL_title";
            this.LBL_title.Size = new System.Drawing.Size(240, 40);
            this.LBL_title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LBL_version
            // 
            this.LBL_version.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LBL_version.Name = "LBL_version";
            this.LBL_version.Size = new System.Drawing.Size(240, 30);
            this.LBL_version.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LBL_status
            // 
            this.LBL_status.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LBL_status.Name = "LBL_status";
            this.LBL_status.Size = new System.Drawing.Size(240, 24);
            this.LBL_status.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SplashForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.PB_image);
            this.Controls.Add(this.LBL_title);
            this.Controls.Add(this.LBL_version);
            this.Controls.Add(this.LBL_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
