/*
 * Edits settings held in ConfigManager: effect sounds, start sound, taskbar icon and an optional
 * daily time window for automatic refresh. Each check box handler writes its value to
 * ConfigManager as soon as it changes, so there is no separate save step. Both time pickers go
 * through ReformatTimeSpan, which stores the window as two DateTime values and shows its length in
 * a label. The constructor loads the current values and uses the constructoractive flag so that
 * picker events do not write back while the pickers are being filled.
 */
using System;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using FeedChaser_core;

namespace FeedChaser_WM
{
	public class SettingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage2;
		private OpenNETCF.Windows.Forms.GroupBox GRB_refresh_restriction;
		private System.Windows.Forms.CheckBox CHB_refresh_timerestricion;
		private System.Windows.Forms.Label LBL_from;
		private System.Windows.Forms.Label LBL_to;
		private System.Windows.Forms.DateTimePicker DTP_restrict_to;
		private System.Windows.Forms.DateTimePicker DTP_restrict_from;
		private System.Windows.Forms.Label LBL_restriction_TS;
		private MASPware.Windows.Forms.DialogHeader DH;
		private System.Windows.Forms.CheckBox CHB_taskbaricon;
		private System.Windows.Forms.CheckBox CHB_sounds;
		private System.Windows.Forms.CheckBox CHB_startsound;
		/// <summary>
		/// This flag is true only while the constructor sets the pickers. ReformatTimeSpan does
		/// nothing while it is set, because the first assignment would otherwise store a window
		/// built from one loaded value and the other picker's initial value.
		/// </summary>
		private bool constructoractive=false;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public SettingsForm()
		{
			//
			// Erforderlich für die Unterstützung des Windows Form-Designers
			//
			InitializeComponent();

			DH.Text=LanguageManager.GetText("Settings");
			this.LocalizeForm();
			constructoractive=true;
			DTP_restrict_from.Value=ConfigManager.AutoRefresh_From;
			DTP_restrict_to.Value=ConfigManager.AutoRefresh_To;
			// The label shows the raw difference and the minutes are not zero padded, so 8 hours 5
			// minutes reads [8:5h].
			TimeSpan ts=ConfigManager.AutoRefresh_To-ConfigManager.AutoRefresh_From;
			LBL_restriction_TS.Text="["+ts.Hours+":"+ts.Minutes+"h]";
			constructoractive=false;
			// Setting Checked raises the check handlers, which write the same value back to
			// ConfigManager.
			CHB_refresh_timerestricion.Checked=ConfigManager.RestrictAutoRefresh;
			CHB_sounds.Checked=ConfigManager.EffectSounds;
			CHB_startsound.Checked=ConfigManager.startsound;
			CHB_taskbaricon.Checked=ConfigManager.ShowTaskbarIcon;
			// This call is made directly because the event fires only when the checked state
			// changes. Without it, the enabled state of the time controls would not be applied
			// when the setting loads as unchecked.
			CHB_refresh_timerestricion_CheckStateChanged(null,EventArgs.Empty);
		}

		/// <summary>
		/// Every caption is read from LanguageManager, so calling this again after a language
		/// change relabels the form in place; the header text set in the constructor is not
		/// included.
		/// </summary>
		private void LocalizeForm()
		{
			tabPage2.Text=LanguageManager.GetText("General");
			LBL_to.Text=LanguageManager.GetText("to")+":";
			LBL_from.Text=LanguageManager.GetText("from")+":";
			GRB_refresh_restriction.Text=LanguageManager.GetText("Time Restriction");
			CHB_sounds.Text=LanguageManager.GetText("Enable sounds?");
			CHB_taskbaricon.Text=LanguageManager.GetText("Show taskbar icon?");
			CHB_refresh_timerestricion.Text=LanguageManager.GetText("Use restriction");
			CHB_startsound.Text=LanguageManager.GetText("Play starting sound");
		}

		/// <summary>
		/// Switches the language and relabels the form at once; the other language handlers below
		/// work the same way.
		/// </summary>
		private void PB_DE_Click(object sender, System.EventArgs e)
		{
			ConfigManager.MyLanguage=ConfigManager.Language.German;
			LocalizeForm();
		}

		private void PB_english_Click(object sender, System.EventArgs e)
		{
			ConfigManager.MyLanguage=ConfigManager.Language.English;
			LocalizeForm();
		}

		private void CHB_refresh_timerestricion_CheckStateChanged(object sender, System.EventArgs e)
		{
			ConfigManager.RestrictAutoRefresh=CHB_refresh_timerestricion.Checked;
			if(CHB_refresh_timerestricion.Checked==true)
			{
				DTP_restrict_from.Enabled=true;
				DTP_restrict_to.Enabled=true;
				LBL_from.Enabled=true;
				LBL_to.Enabled=true;
				LBL_restriction_TS.Enabled=true;
			}
			else
			{
				DTP_restrict_from.Enabled=false;
				DTP_restrict_to.Enabled=false;
				LBL_from.Enabled=false;
				LBL_to.Enabled=false;
				LBL_restriction_TS.Enabled=false;
			}
		}

		private void CHB_sounds_CheckStateChanged(object sender, System.EventArgs e)
		{
			ConfigManager.EffectSounds=CHB_sounds.Checked;
		}

		private void CHB_taskbaricon_CheckStateChanged(object sender, System.EventArgs e)
		{
			ConfigManager.ShowTaskbarIcon=CHB_taskbaricon.Checked;
		}

		private void ReformatTimeSpan()
		{
			if(constructoractive==false)
			{
				// Only the time of day of each picker counts. When the end is earlier than the
				// start, the window crosses midnight and the end goes on the next day, so 22:00 to
				// 06:30 gives 8:30, shown as [8:30h]. Equal times give a zero span.
				if(DTP_restrict_to.Value.TimeOfDay.Ticks < DTP_restrict_from.Value.TimeOfDay.Ticks)
				{
					ConfigManager.AutoRefresh_From = new System.DateTime(1977, 7,27,DTP_restrict_from.Value.Hour,DTP_restrict_from.Value.Minute,DTP_restrict_from.Value.Second);
					ConfigManager.AutoRefresh_To= new System.DateTime(1977, 7,28,DTP_restrict_to.Value.Hour,DTP_restrict_to.Value.Minute,DTP_restrict_to.Value.Second);
				}
				else
				{
					ConfigManager.AutoRefresh_From = new System.DateTime(1977, 7,27,DTP_restrict_from.Value.Hour,DTP_restrict_from.Value.Minute,DTP_restrict_from.Value.Second);
					ConfigManager.AutoRefresh_To= new System.DateTime(1977, 7,27,DTP_restrict_to.Value.Hour,DTP_restrict_to.Value.Minute,DTP_restrict_to.Value.Second);
				}
				// The span is recomputed from the stored values so the label matches what
				// ConfigManager now holds.
				TimeSpan ts=ConfigManager.AutoRefresh_To-ConfigManager.AutoRefresh_From;
				LBL_restriction_TS.Text="["+ts.Hours+":"+ts.Minutes+"h]";
			}
		}

		private void DTP_restrict_from_ValueChanged(object sender, System.EventArgs e)
		{
			this.ReformatTimeSpan();
		}

		private void DTP_restrict_to_ValueChanged(object sender, System.EventArgs e)
		{
			this.ReformatTimeSpan();
		}

		private void PB_ES_Click(object sender, System.EventArgs e)
		{
			ConfigManager.MyLanguage=ConfigManager.Language.Spanish;
			LocalizeForm();
		}

		private void PB_FR_Click(object sender, System.EventArgs e)
		{
			ConfigManager.MyLanguage=ConfigManager.Language.French;
			LocalizeForm();
		}

		private void PB_IT_Click(object sender, System.EventArgs e)
		{
			ConfigManager.MyLanguage=ConfigManager.Language.Italian;
			LocalizeForm();
		}

		private void PB_NL_Click(object sender, System.EventArgs e)
		{
			ConfigManager.MyLanguage=ConfigManager.Language.Dutch;
			LocalizeForm();
		}

		private void CHB_startsound_CheckStateChanged(object sender, System.EventArgs e)
		{
            ConfigManager.startsound = CHB_startsound.Checked;
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode darf
		/// nicht mit dem Code-Editor geändert werden.
		/// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.CHB_startsound = new System.Windows.Forms.CheckBox();
            this.CHB_taskbaricon = new System.Windows.Forms.CheckBox();
            this.CHB_sounds = new System.Windows.Forms.CheckBox();
            this.GRB_refresh_restriction = new OpenNETCF.Windows.Forms.GroupBox();
            this.LBL_restriction_TS = new System.Windows.Forms.Label();
            this.DTP_restrict_to = new System.Windows.Forms.DateTimePicker();
            this.DTP_restrict_from = new System.Windows.Forms.DateTimePicker();
            this.LBL_to = new System.Windows.Forms.Label();
            this.CHB_refresh_timerestricion = new System.Windows.Forms.CheckBox();
            this.LBL_from = new System.Windows.Forms.Label();
            this.DH = new MASPware.Windows.Forms.DialogHeader();
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.GRB_refresh_restriction.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 25);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 269);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.AutoScroll = true;
            this.tabPage2.BackColor = System.Drawing.Color.White;
            this.tabPage2.Controls.Add(this.CHB_startsound);
            this.tabPage2.Controls.Add(this.CHB_taskbaricon);
            this.tabPage2.Controls.Add(this.CHB_sounds);
            this.tabPage2.Controls.Add(this.GRB_refresh_restriction);
            this.tabPage2.Location = new System.Drawing.Point(0, 0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(240, 246);
            this.tabPage2.Text = "tabPage2";
            // 
            // CHB_startsound
            // 
            this.CHB_startsound.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.CHB_startsound.Location = new System.Drawing.Point(5, 51);
            this.CHB_startsound.Name = "CHB_startsound";
            this.CHB_startsound.Size = new System.Drawing.Size(230, 23);
            this.CHB_startsound.TabIndex = 8;
            this.CHB_startsound.Text = "checkBox1";
            this.CHB_startsound.CheckStateChanged += new System.EventHandler(this.CHB_startsound_CheckStateChanged);
            // 
            // CHB_taskbaricon
            // 
            this.CHB_taskbaricon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.CHB_taskbaricon.Location = new System.Drawing.Point(5, 28);
            this.CHB_taskbaricon.Name = "CHB_taskbaricon";
            this.CHB_taskbaricon.Size = new System.Drawing.Size(230, 23);
            this.CHB_taskbaricon.TabIndex = 7;
            this.CHB_taskbaricon.Text = "checkBox1";
            this.CHB_taskbaricon.CheckStateChanged += new System.EventHandler(this.CHB_taskbaricon_CheckStateChanged);
            // 
            // CHB_sounds
            // 
            this.CHB_sounds.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.CHB_sounds.Location = new System.Drawing.Point(5, 5);
            this.CHB_sounds.Name = "CHB_sounds";
            this.CHB_sounds.Size = new System.Drawing.Size(230, 23);
            this.CHB_sounds.TabIndex = 6;
            this.CHB_sounds.Text = "checkBox1";
            this.CHB_sounds.CheckStateChanged += new System.EventHandler(this.CHB_sounds_CheckStateChanged);
            // 
            // GRB_refresh_restriction
            // 
            this.GRB_refresh_restriction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.GRB_refresh_restriction.BackColor = System.Drawing.Color.White;
            this.GRB_refresh_restriction.Controls.Add(this.LBL_restriction_TS);
            this.GRB_refresh_restriction.Controls.Add(this.DTP_restrict_to);
            this.GRB_refresh_restriction.Controls.Add(this.DTP_restrict_from);
            this.GRB_refresh_restriction.Controls.Add(this.LBL_to);
            this.GRB_refresh_restriction.Controls.Add(this.CHB_refresh_timerestricion);
            this.GRB_refresh_restriction.Controls.Add(this.LBL_from);
            this.GRB_refresh_restriction.ForeColor = System.Drawing.SystemColors.ControlText;
            this.GRB_refresh_restriction.Location = new System.Drawing.Point(5, 74);
            this.GRB_refresh_restriction.Name = "GRB_refresh_restriction";
            this.GRB_refresh_restriction.Size = new System.Drawing.Size(230, 88);
            this.GRB_refresh_restriction.TabIndex = 0;
            this.GRB_refresh_restriction.Text = "Refresh restriction";
            // 
            // LBL_restriction_TS
            // 
            this.LBL_restriction_TS.Location = new System.Drawing.Point(89, 64);
            this.LBL_restriction_TS.Name = "LBL_restriction_TS";
            this.LBL_restriction_TS.Size = new System.Drawing.Size(52, 20);
            this.LBL_restriction_TS.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // DTP_restrict_to
            // 
            this.DTP_restrict_to.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DTP_restrict_to.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.DTP_restrict_to.Location = new System.Drawing.Point(147, 63);
            this.DTP_restrict_to.Name = "DTP_restrict_to";
            this.DTP_restrict_to.Size = new System.Drawing.Size(80, 22);
            this.DTP_restrict_to.TabIndex = 6;
            this.DTP_restrict_to.ValueChanged += new System.EventHandler(this.DTP_restrict_to_ValueChanged);
            // 
            // DTP_restrict_from
            // 
            this.DTP_restrict_from.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.DTP_restrict_from.Location = new System.Drawing.Point(3, 63);
            this.DTP_restrict_from.Name = "DTP_restrict_from";
            this.DTP_restrict_from.Size = new System.Drawing.Size(80, 22);
            this.DTP_restrict_from.TabIndex = 5;
            this.DTP_restrict_from.ValueChanged += new System.EventHandler(this.DTP_restrict_from_ValueChanged);
            // 
            // LBL_to
            // 
            this.LBL_to.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.LBL_to.Location = new System.Drawing.Point(122, 42);
            this.LBL_to.Name = "LBL_to";
            this.LBL_to.Size = new System.Drawing.Size(105, 20);
            this.LBL_to.Text = "To:";
            this.LBL_to.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // CHB_refresh_timerestricion
            // 
            this.CHB_refresh_timerestricion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.CHB_refresh_timerestricion.Location = new System.Drawing.Point(3, 19);
            this.CHB_refresh_timerestricion.Name = "CHB_refresh_timerestricion";
            this.CHB_refresh_timerestricion.Size = new System.Drawing.Size(224, 20);
            this.CHB_refresh_timerestricion.TabIndex = 2;
            this.CHB_refresh_timerestricion.Text = "Restrict refresh time?";
            this.CHB_refresh_timerestricion.CheckStateChanged += new System.EventHandler(this.CHB_refresh_timerestricion_CheckStateChanged);
            // 
            // LBL_from
            // 
            this.LBL_from.Location = new System.Drawing.Point(3, 42);
            this.LBL_from.Name = "LBL_from";
            this.LBL_from.Size = new System.Drawing.Size(109, 20);
            this.LBL_from.Text = "Von:";
            // 
            // DH
            // 
            this.DH.Dock = System.Windows.Forms.DockStyle.Top;
            this.DH.Location = new System.Drawing.Point(0, 0);
            this.DH.Name = "DH";
            this.DH.Size = new System.Drawing.Size(240, 25);
            this.DH.TabIndex = 1;
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.DH);
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.Text = "FeedChaser";
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.GRB_refresh_restriction.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
