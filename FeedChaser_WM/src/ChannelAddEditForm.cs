/*
 * Edits one feed channel, or builds a new one, through a small form. Both constructors call
 * LocalizeForm first to fill the refresh combo box. The edit constructor then copies a channel
 * from DataManager into the controls, turning its refresh minutes into a combo index.
 * MI_save_Click reverses that mapping and writes the control values back onto the channel object.
 * Only in add mode does it register the channel with DataManager and save the database.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FeedChaser_core;

namespace FeedChaser_WM {
	/// <summary>
	/// Form to add a feed subscription or edit an existing one; myChannelIndex of -1 means add mode.
	/// </summary>
	public class ChannelAddEditForm : System.Windows.Forms.Form {
	private System.Windows.Forms.MainMenu mainMenu1;
	private System.Windows.Forms.TextBox TB_url;
	private System.Windows.Forms.Label LBL_url;
	private System.Windows.Forms.ComboBox CB_autorefresh;
	private System.Windows.Forms.Label LBL_autorefresh;
	private System.Windows.Forms.MenuItem MI_save;
	private System.Windows.Forms.MenuItem MI_cancel;
	private System.Windows.Forms.CheckBox CHB_notifynew;
	private OpenNETCF.Windows.Forms.GroupBox GRB_auth;
	private System.Windows.Forms.Label LBL_pass;
	private System.Windows.Forms.TextBox TB_pass;
	private System.Windows.Forms.Label LBL_user;
	private System.Windows.Forms.TextBox TB_user;
	private System.Windows.Forms.CheckBox CHB_authneeded;
	private MASPware.Windows.Forms.DialogHeader DH;
	private System.Windows.Forms.Panel PNL_buffer;

		/// <summary>
		/// Index of the edited channel in DataManager; -1 selects add mode, and it gets a real
		/// index only after Channel_Get returned a channel.
		/// </summary>
		private int myChannelIndex = -1;

		protected override void Dispose( bool disposing ) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form-Designer Code
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf mit dem Code-Editor nicht geändert werden.
		/// </summary>
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MI_save = new System.Windows.Forms.MenuItem();
			this.MI_cancel = new System.Windows.Forms.MenuItem();
			this.TB_url = new System.Windows.Forms.TextBox();
			this.LBL_url = new System.Windows.Forms.Label();
			this.CB_autorefresh = new System.Windows.Forms.ComboBox();
			this.LBL_autorefresh = new System.Windows.Forms.Label();
			this.CHB_notifynew = new System.Windows.Forms.CheckBox();
			this.DH = new MASPware.Windows.Forms.DialogHeader();
			this.PNL_buffer = new System.Windows.Forms.Panel();
			this.GRB_auth = new OpenNETCF.Windows.Forms.GroupBox();
			this.LBL_pass = new System.Windows.Forms.Label();
			this.TB_pass = new System.Windows.Forms.TextBox();
			this.LBL_user = new System.Windows.Forms.Label();
			this.TB_user = new System.Windows.Forms.TextBox();
			this.CHB_authneeded = new System.Windows.Forms.CheckBox();
			this.GRB_auth.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.MI_save);
			this.mainMenu1.MenuItems.Add(this.MI_cancel);
			// 
			// MI_save
			// 
			this.MI_save.Text = "Save";
			this.MI_save.Click += new System.EventHandler(this.MI_save_Click);
			// 
			// MI_cancel
			// 
			this.MI_cancel.Text = "Cancel";
			this.MI_cancel.Click += new System.EventHandler(this.MI_cancel_Click);
			// 
			// TB_url
			// 
			this.TB_url.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.TB_url.Location = new System.Drawing.Point(3, 50);
			this.TB_url.Name = "TB_url";
			this.TB_url.Size = new System.Drawing.Size(233, 21);
			this.TB_url.TabIndex = 0;
			// 
			// LBL_url
			// 
			this.LBL_url.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.LBL_url.Location = new System.Drawing.Point(3, 30);
			this.LBL_url.Name = "LBL_url";
			this.LBL_url.Size = new System.Drawing.Size(233, 20);
			this.LBL_url.Text = "Feed Adresse";
			// 
			// CB_autorefresh
			// 
			this.CB_autorefresh.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.CB_autorefresh.Location = new System.Drawing.Point(3, 91);
			this.CB_autorefresh.Name = "CB_autorefresh";
			this.CB_autorefresh.Size = new System.Drawing.Size(233, 22);
			this.CB_autorefresh.TabIndex = 2;
			// 
			// LBL_autorefresh
			// 
			this.LBL_autorefresh.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.LBL_autorefresh.Location = new System.Drawing.Point(3, 71);
			this.LBL_autorefresh.Name = "LBL_autorefresh";
			this.LBL_autorefresh.Size = new System.Drawing.Size(233, 20);
			this.LBL_autorefresh.Text = "Automatische Aktualisierung";
			// 
			// CHB_notifynew
			// 
			this.CHB_notifynew.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.CHB_notifynew.Location = new System.Drawing.Point(3, 116);
			this.CHB_notifynew.Name = "CHB_notifynew";
			this.CHB_notifynew.Size = new System.Drawing.Size(233, 20);
			this.CHB_notifynew.TabIndex = 5;
			this.CHB_notifynew.Text = "Notify on new item?";
			// 
			// DH
			// 
			this.DH.Dock = System.Windows.Forms.DockStyle.Top;
			this.DH.Location = new System.Drawing.Point(0, 0);
			this.DH.Name = "DH";
			this.DH.Size = new System.Drawing.Size(240, 25);
			this.DH.TabIndex = 8;
			// 
			// PNL_buffer
			// 
			this.PNL_buffer.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.PNL_buffer.Location = new System.Drawing.Point(3, 241);
			this.PNL_buffer.Name = "PNL_buffer";
			this.PNL_buffer.Size = new System.Drawing.Size(233, 10);
			// 
			// GRB_auth
			// 
			this.GRB_auth.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.GRB_auth.BackColor = System.Drawing.Color.White;
			this.GRB_auth.Controls.Add(this.LBL_pass);
			this.GRB_auth.Controls.Add(this.TB_pass);
			this.GRB_auth.Controls.Add(this.LBL_user);
			this.GRB_auth.Controls.Add(this.TB_user);
			this.GRB_auth.Controls.Add(this.CHB_authneeded);
			this.GRB_auth.Location = new System.Drawing.Point(3, 138);
			this.GRB_auth.Name = "GRB_auth";
			this.GRB_auth.Size = new System.Drawing.Size(233, 100);
			// 
			// LBL_pass
			// 
			this.LBL_pass.Location = new System.Drawing.Point(3, 70);
			this.LBL_pass.Name = "LBL_pass";
			this.LBL_pass.Size = new System.Drawing.Size(75, 20);
			this.LBL_pass.Text = "Password:";
			this.LBL_pass.TextAlign = ContentAlignment.TopRight;
			// 
			// TB_pass
			// 
			this.TB_pass.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.TB_pass.Location = new System.Drawing.Point(84, 69);
			this.TB_pass.Name = "TB_pass";
			this.TB_pass.Size = new System.Drawing.Size(143, 21);
			this.TB_pass.TabIndex = 4;
			// 
			// LBL_user
			// 
			this.LBL_user.Location = new System.Drawing.Point(3, 45);
			this.LBL_user.Name = "LBL_user";
			this.LBL_user.Size = new System.Drawing.Size(75, 20);
			this.LBL_user.Text = "User:";
			this.LBL_user.TextAlign = ContentAlignment.TopRight;
			// 
			// TB_user
			// 
			this.TB_user.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.TB_user.Location = new System.Drawing.Point(84, 44);
			this.TB_user.Name = "TB_user";
			this.TB_user.Size = new System.Drawing.Size(143, 21);
			this.TB_user.TabIndex = 1;
			// 
			// CHB_authneeded
			// 
			this.CHB_authneeded.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.CHB_authneeded.Location = new System.Drawing.Point(3, 18);
			this.CHB_authneeded.Name = "CHB_authneeded";
			this.CHB_authneeded.Size = new System.Drawing.Size(224, 20);
			this.CHB_authneeded.TabIndex = 0;
			this.CHB_authneeded.Text = "Authentication needed?";
			this.CHB_authneeded.CheckStateChanged += new System.EventHandler(this.CHB_authneeded_CheckStateChanged);
			// 
			// ChannelAddEditForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.PNL_buffer);
			this.Controls.Add(this.DH);
			this.Controls.Add(this.GRB_auth);
			this.Controls.Add(this.CB_autorefresh);
			this.Controls.Add(this.TB_url);
			this.Controls.Add(this.CHB_notifynew);
			this.Controls.Add(this.LBL_autorefresh);
			this.Controls.Add(this.LBL_url);
			this.Menu = this.mainMenu1;
			this.Name = "ChannelAddEditForm";
			this.Text = "FeedChaser";
			this.GRB_auth.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public ChannelAddEditForm() {
			InitializeComponent();
			// LocalizeForm must run before anything sets CB_autorefresh.SelectedIndex, because it
			// fills the six items that index refers to, with index 0 (manual) selected.
			LocalizeForm();
			myChannelIndex = -1;
			ReformatAuthentication();
			this.DH.Text = LanguageManager.GetText("Add channel");
		}
		public ChannelAddEditForm(int channelIndex) {
			InitializeComponent();
			LocalizeForm();
			// An index that yields no channel falls back to add mode in the else branch.
			Channel channel = DataManager.Channel_Get(channelIndex);
			if (channel != null) {
				CHB_authneeded.Checked = channel.AuthNeeded;
				TB_user.Text = channel.AuthUser;
				TB_pass.Text = channel.AuthPass;
				ReformatAuthentication();
				myChannelIndex = channelIndex;
				TB_url.Text = channel.URL;
				CHB_notifynew.Checked = channel.NotifyOnNew;
				// Maps stored minutes to the combo position built in LocalizeForm, e.g. Refresher
				// 30 selects index 3.
				switch (channel.Refresher) {
					case 0:
						CB_autorefresh.SelectedIndex = 0;
						break;
					case 5:
						CB_autorefresh.SelectedIndex = 1;
						break;
					case 15:
						CB_autorefresh.SelectedIndex = 2;
						break;
					case 30:
						CB_autorefresh.SelectedIndex = 3;
						break;
					case 60:
						CB_autorefresh.SelectedIndex = 4;
						break;
					case 90:
						CB_autorefresh.SelectedIndex = 5;
						break;
					// Any other value, e.g. 45, shows manual refresh and also sets the stored
					// channel's Refresher to 0 right away, even if the form is later cancelled.
					default:
						CB_autorefresh.SelectedIndex = 0;
						channel.Refresher = 0;
						break;
				}
				this.DH.Text = LanguageManager.GetText("Edit channel");
			} else {
				myChannelIndex = -1;
				ReformatAuthentication();
				this.DH.Text = LanguageManager.GetText("Add channel");
			}
		}
		/// <summary>
		/// Clears and refills the combo in the fixed order manual, 5, 15, 30, 60, 90 minutes, with
		/// &lt;X&gt; in the translated text replaced by the number. Both switch statements depend
		/// on this order, so a new interval needs changes in all three places.
		/// </summary>
		private void LocalizeForm() {
			// Daten für Combobox füllen - entspricht der Localisierung
			this.CB_autorefresh.Items.Clear();
			this.CB_autorefresh.Items.Add(LanguageManager.GetText("Manual refresh"));
			this.CB_autorefresh.Items.Add(LanguageManager.GetText("on every <X> minutes").Replace("<X>", "5"));
			this.CB_autorefresh.Items.Add(LanguageManager.GetText("on every <X> minutes").Replace("<X>", "15"));
			this.CB_autorefresh.Items.Add(LanguageManager.GetText("on every <X> minutes").Replace("<X>", "30"));
			this.CB_autorefresh.Items.Add(LanguageManager.GetText("on every <X> minutes").Replace("<X>", "60"));
			this.CB_autorefresh.Items.Add(LanguageManager.GetText("on every <X> minutes").Replace("<X>", "90"));
			CB_autorefresh.SelectedIndex = 0;
			// weitere Texte localisieren
			this.LBL_autorefresh.Text = LanguageManager.GetText("Auto refresh?");
			this.LBL_url.Text = LanguageManager.GetText("Full-Address (URL) of channel");
			this.CHB_notifynew.Text = LanguageManager.GetText("Notify on new item?");
			this.GRB_auth.Text = LanguageManager.GetText("Authentication");
			this.CHB_authneeded.Text = LanguageManager.GetText("Authentication needed?");
			this.MI_cancel.Text = LanguageManager.GetText("Cancel");
			this.MI_save.Text = LanguageManager.GetText("Save");
		}

		private void MI_cancel_Click(object sender, System.EventArgs e) {
			// abbrechen
			Close();
		}

		/// <summary>
		/// A blank URL or a missing channel stores nothing, yet the form still closes at the end.
		/// </summary>
		private void MI_save_Click(object sender, System.EventArgs e) {
			//speichern
			Channel channel;
			if (myChannelIndex < 0) channel = new Channel(TB_url.Text.Trim());
			else channel = DataManager.Channel_Get(myChannelIndex);
			if (channel != null) {
				if (TB_url.Text.Trim().Length > 0) {
					string oldURL = channel.URL;
					channel.URL = TB_url.Text.Trim();
					channel.NotifyOnNew = CHB_notifynew.Checked;
					// Inverse of the constructor mapping, e.g. index 2 stores 15 minutes; an
					// unexpected index falls back to manual.
					switch (CB_autorefresh.SelectedIndex) {
						case 0:
							channel.Refresher = 0; // manual
							break;
						case 1:
							channel.Refresher = 5; // auto 5 min
							break;
						case 2:
							channel.Refresher = 15; // auto 15 min
							break;
						case 3:
							channel.Refresher = 30; // auto 30 min
							break;
						case 4:
							channel.Refresher = 60; // auto 60 min
							break;
						case 5:
							channel.Refresher = 90; // auto 90 min
							break;
						default:
							channel.Refresher = 0;
							break;
					}
					channel.AuthNeeded = CHB_authneeded.Checked;
					// User and password are copied even when authentication is unticked, since
					// disabled text boxes keep their text.
					channel.AuthPass = TB_pass.Text;
					channel.AuthUser = TB_user.Text;
					// A changed URL means the cached items belong to another feed, so they are
					// cleared.
					if (oldURL.CompareTo(channel.URL) != 0) channel.Items.Clear(); // wenn URL veraendert wurde, die vorhandenen Items löschen
					// Edits to an existing channel stay only on the object returned by
					// Channel_Get.
					if (myChannelIndex == -1) {
						DataManager.Channel_Add(channel); // Channel in die Liste einfügen
						DataManager.SaveDatabase(); // Datenbank speichern
					}
				}
			}
			Close();
		}
		/// <summary>
		/// Enables the two labels and two text boxes exactly when authentication is ticked; it runs
		/// from the constructors and on every check state change.
		/// </summary>
		private void ReformatAuthentication() {
			if (CHB_authneeded.Checked == true) {
				LBL_pass.Enabled = true;
				LBL_user.Enabled = true;
				TB_pass.Enabled = true;
				TB_user.Enabled = true;
			} else {
				LBL_pass.Enabled = false;
				LBL_user.Enabled = false;
				TB_pass.Enabled = false;
				TB_user.Enabled = false;
			}
		}

		private void CHB_authneeded_CheckStateChanged(object sender, System.EventArgs e) {
			ReformatAuthentication();
		}
	}				
}
