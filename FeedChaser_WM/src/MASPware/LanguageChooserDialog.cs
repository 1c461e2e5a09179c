/*
 * Shows six equal, full-width buttons stacked in a one-column table under a DialogHeader with
 * localised text. Every button carries its two-letter code in Tag and shares one click handler,
 * which stores the code, sets DialogResult to OK and closes, so a dialog closed without a click
 * leaves selectedLanguage null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FeedChaser_core;
using FeedChaser_WM;

namespace MASPware.Windows.Forms
{
    /// <summary>
    /// Modal choice of the program's six languages. SelectedLanguage is the two-letter code that
    /// ConfigManager.LanguageID reads, and the current language's code when nothing was chosen.
    /// </summary>
    public class LanguageChooserDialog : System.Windows.Forms.Form
    {
        private MASPware.Windows.Forms.DialogHeader DH;
        private System.Windows.Forms.TableLayoutPanel PNL_languages;
        private System.Windows.Forms.Button BTN_DE;
        private System.Windows.Forms.Button BTN_EN;
        private System.Windows.Forms.Button BTN_FR;
        private System.Windows.Forms.Button BTN_NL;
        private System.Windows.Forms.Button BTN_IT;
        private System.Windows.Forms.Button BTN_ES;

        private string selectedLanguage = null;

        public LanguageChooserDialog(string versionCustom)
        {
            InitializeComponent();
            this.DH.Text = LanguageManager.GetText("Choose your language");
            if (versionCustom != null && versionCustom.Trim().Length > 0)
                this.Text = "FeedChaser [" + versionCustom + "]";
        }

        public string SelectedLanguage
        {
            get { return selectedLanguage != null ? selectedLanguage : ConfigManager.LanguageID; }
        }

        private void BTN_language_Click(object sender, EventArgs e)
        {
            // The cast holds because CreateButton puts a string code in every button's Tag.
            selectedLanguage = (string)((Button)sender).Tag;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private System.Windows.Forms.Button CreateButton(string code, string text)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Dock = System.Windows.Forms.DockStyle.Fill;
            button.Name = "BTN_" + code;
            button.Tag = code;
            button.Text = text;
            button.Click += new System.EventHandler(this.BTN_language_Click);
            // The one-column table places buttons in the order they are added, so the order of the
            // CreateButton calls sets the top-to-bottom order.
            this.PNL_languages.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Six rows of 100/6, about 16.7 percent each, give the buttons equal height; PNL_languages
        /// is added before DH so that the filling panel takes only the space below the top-docked
        /// header.
        /// </summary>
        private void InitializeComponent()
        {
            this.DH = new MASPware.Windows.Forms.DialogHeader();
            this.PNL_languages = new System.Windows.Forms.TableLayoutPanel();
            this.PNL_languages.SuspendLayout();
            this.SuspendLayout();
            // 
            // DH
            // 
            this.DH.Dock = System.Windows.Forms.DockStyle.Top;
            this.DH.Name = "DH";
            this.DH.Size = new System.Drawing.Size(240, 25);
            // 
            // PNL_languages
            // 
            this.PNL_languages.ColumnCount = 1;
            this.PNL_languages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PNL_languages.Name = "PNL_languages";
            this.PNL_languages.Padding = new System.Windows.Forms.Padding(10);
            this.PNL_languages.RowCount = 6;
            for (int i = 0; i < 6; i++)
                this.PNL_languages.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F / 6));
            this.BTN_DE = CreateButton("DE", "Deutsch");
            this.BTN_EN = CreateButton("EN", "English");
            this.BTN_FR = CreateButton("FR", "Français");
            this.BTN_NL = CreateButton("NL", "Nederlands");
            this.BTN_IT = CreateButton("IT", "Italiano");
            this.BTN_ES = CreateButton("ES", "Español");
            // 
            // LanguageChooserDialog
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.PNL_languages);
            this.Controls.Add(this.DH);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LanguageChooserDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FeedChaser";
            this.PNL_languages.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
