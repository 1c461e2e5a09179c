/*
 * Fills a fixed 240-by-268 about box once, in the constructor, after InitializeComponent has
 * created the controls. All captions except product, version and owner come through
 * LanguageManager.GetText. The only state kept is whether rpn was non-null, which decides both
 * which labels show and what RegCode returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FeedChaser_WM;

namespace MASPware.Windows.Forms
{
    /// <summary>
    /// Shows product, version, edition and picture. Given a template (unregistered), it also shows
    /// the product id and takes a registration code; given null (registered), it shows the owner.
    /// The code is not checked here.
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem MI_ok;
        private System.Windows.Forms.PictureBox PB_image;
        private System.Windows.Forms.Label LBL_product;
        private System.Windows.Forms.Label LBL_version;
        private System.Windows.Forms.Label LBL_edition;
        private System.Windows.Forms.Label LBL_productid;
        private System.Windows.Forms.Label LBL_regcode;
        private System.Windows.Forms.TextBox TB_regcode;
        private System.Windows.Forms.Label LBL_registered;

        /// <summary>
        /// Fixed at construction; only whether rpn is null is used, never its value.
        /// </summary>
        private readonly bool unregistered;

        public AboutForm(string product, string version, Image image, string versionCustom, string productId, string rpn, string languageId, string ownerName)
        {
            InitializeComponent();
            unregistered = rpn != null;
            this.PB_image.Image = image;
            this.LBL_product.Text = product;
            this.LBL_version.Text = version;
            // A null or whitespace-only edition, such as "  ", leaves the edition label empty
            // rather than showing "Edition: ".
            if (versionCustom != null && versionCustom.Trim().Length > 0)
                this.LBL_edition.Text = LanguageManager.GetText("Edition") + ": " + versionCustom;
            this.LBL_productid.Text = LanguageManager.GetText("Product ID") + ": " + productId;
            this.LBL_regcode.Text = LanguageManager.GetText("Registration code") + ":";
            // Built even when it will be hidden; a null ownerName just leaves the second line
            // empty.
            this.LBL_registered.Text = LanguageManager.GetText("Registered to") + ":\r\n" + ownerName;
            // LBL_productid and LBL_registered sit at the same position (3, 156), so exactly one
            // of the two must be visible; these four lines keep them from overlapping.
            this.LBL_productid.Visible = unregistered;
            this.LBL_regcode.Visible = unregistered;
            this.TB_regcode.Visible = unregistered;
            this.LBL_registered.Visible = !unregistered;
            this.MI_ok.Text = LanguageManager.GetText("OK");
            this.Text = LanguageManager.GetText("About") + " " + product;
        }

        /// <summary>The typed code, trimmed; "" when none was typed or the copy is registered.</summary>
        public string RegCode
        {
            get { return unregistered ? TB_regcode.Text.Trim() : ""; }
        }

        private void MI_ok_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MI_ok = new System.Windows.Forms.MenuItem();
            this.PB_image = new System.Windows.Forms.PictureBox();
            this.LBL_product = new System.Windows.Forms.Label();
            this.LBL_version = new System.Windows.Forms.Label();
            this.LBL_edition = new System.Windows.Forms.Label();
            this.LBL_productid = new System.Windows.Forms.Label();
            this.LBL_regcode = new System.Windows.Forms.Label();
            this.TB_regcode = new System.Windows.Forms.TextBox();
            this.LBL_registered = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MI_ok);
            // 
            // MI_ok
            // 
            this.MI_ok.Text = "OK";
            this.MI_ok.Click += new System.EventHandler(this.MI_ok_Click);
            // 
            // PB_image
            // 
            this.PB_image.Location = new System.Drawing.Point(0, 0);
            this.PB_image.Name = "PB_image";
            this.PB_image.Size = new System.Drawing.Size(240, 90);
            this.PB_image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // LBL_product
            // 
            this.LBL_product.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.LBL_product.Location = new System.Drawing.Point(3, 92);
            this.LBL_product.Name = "LBL_product";
            this.LBL_product.Size = new System.Drawing.Size(234, 22);
            this.LBL_product.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LBL_version
            // 
            this.LBL_version.Location = new System.Drawing.Point(3, 114);
            this.LBL_version.Name = "LBL_version";
            this.LBL_version.Size = new System.Drawing.Size(234, 18);
            this.LBL_version.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LBL_edition
            // 
            this.LBL_edition.Location = new System.Drawing.Point(3, 132);
            this.LBL_edition.Name = "LBL_edition";
            this.LBL_edition.Size = new System.Drawing.Size(234, 18);
            this.LBL_edition.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LBL_productid
            // 
            this.LBL_productid.Location = new System.Drawing.Point(3, 156);
            this.LBL_productid.Name = "LBL_productid";
            this.LBL_productid.Size = new System.Drawing.Size(234, 18);
            // 
            // LBL_regcode
            // 
            this.LBL_regcode.Location = new System.Drawing.Point(3, 176);
            this.LBL_regcode.Name = "LBL_regcode";
            this.LBL_regcode.Size = new System.Drawing.Size(234, 18);
            // 
            // TB_regcode
            // 
            this.TB_regcode.Location = new System.Drawing.Point(3, 196);
            this.TB_regcode.Name = "TB_regcode";
            this.TB_regcode.Size = new System.Drawing.Size(234, 21);
            this.TB_regcode.TabIndex = 0;
            // 
            // LBL_registered
            // 
            this.LBL_registered.Location = new System.Drawing.Point(3, 156);
            this.LBL_registered.Name = "LBL_registered";
            this.LBL_registered.Size = new System.Drawing.Size(234, 40);
            this.LBL_registered.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // AboutForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.PB_image);
            this.Controls.Add(this.LBL_product);
            this.Controls.Add(this.LBL_version);
            this.Controls.Add(this.LBL_edition);
            this.Controls.Add(this.LBL_productid);
            this.Controls.Add(this.LBL_regcode);
            this.Controls.Add(this.TB_regcode);
            this.Controls.Add(this.LBL_registered);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "AboutForm";
            this.Text = "FeedChaser";
            this.ResumeLayout(false);
        }
    }
}
