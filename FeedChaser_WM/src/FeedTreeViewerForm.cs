/*
 * Shows the predefined channels from DataManager as a check-box tree grouped by language and
 * category, and turns ticking or unticking into adding or removing channels. AktualisereTreeView
 * rebuilds the whole tree. The configured language's node sits at the root and the other languages
 * go under an International node. Each channel node holds its Channel in Tag and starts ticked if
 * that channel already exists. TV_AfterCheck first pushes a node's state down to its descendants
 * through SetChecked, then adds or removes the channel when the node carries one.
 */
using System;
using System.Drawing;
using System.Windows.Forms; 
using FeedChaser_core;

namespace FeedChaser_WM
{
	public class FeedTreeViewerForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView TV;
        private System.Windows.Forms.ImageList IL_QVGA;
        private ImageList IL_VGA;
        private MASPware.Windows.Forms.DialogHeader DH;
        private Panel PNL_bottom;
        private Panel PNL_top;
        private Panel PNL_left;
        private Panel PNL_right;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
	
		public FeedTreeViewerForm() {
			InitializeComponent();
            this.DH.Text = LanguageManager.GetText("Channel list");
            // Predefined channels must be loaded before the tree is built at the end of the
            // constructor.
            DataManager.FillPredefinedData();
		    // Screens wider than 320 pixels get the 32-pixel image list and indent 10; a
		    // 240-pixel-wide screen gets the small list and indent 5.
		    if (Screen.PrimaryScreen.Bounds.Width > 320) {
                this.TV.ImageList = this.IL_VGA;
                this.TV.Indent = 10;
            } else {
                this.TV.ImageList = this.IL_QVGA;
                this.TV.Indent = 5;
            }
            this.AktualisereTreeView();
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
        private void AktualisereTreeView() {
            this.TV.BeginUpdate();
            this.TV.Nodes.Clear();
            TreeNode tmp_de = new TreeNode(LanguageManager.GetText("German"));
            TreeNode tmp_en = new TreeNode(LanguageManager.GetText("English"));
            TreeNode tmp_es = new TreeNode(LanguageManager.GetText("Spanish"));
            TreeNode tmp_fr = new TreeNode(LanguageManager.GetText("French"));
            TreeNode tmp_int = new TreeNode(LanguageManager.GetText("International"));
            // Each language node goes either to the root or under International, never both; if
            // MyLanguage is none of the four, the root holds only International with all four
            // inside.
            if (ConfigManager.MyLanguage != ConfigManager.Language.German) tmp_int.Nodes.Add(tmp_de);
            if (ConfigManager.MyLanguage != ConfigManager.Language.English) tmp_int.Nodes.Add(tmp_en);
            if (ConfigManager.MyLanguage != ConfigManager.Language.Spanish) tmp_int.Nodes.Add(tmp_es);
            if (ConfigManager.MyLanguage != ConfigManager.Language.French) tmp_int.Nodes.Add(tmp_fr);
            if (ConfigManager.MyLanguage == ConfigManager.Language.German) this.TV.Nodes.Add(tmp_de);
            if (ConfigManager.MyLanguage == ConfigManager.Language.English) this.TV.Nodes.Add(tmp_en);
            if (ConfigManager.MyLanguage == ConfigManager.Language.Spanish) this.TV.Nodes.Add(tmp_es);
            if (ConfigManager.MyLanguage == ConfigManager.Language.French) this.TV.Nodes.Add(tmp_fr);
            this.TV.Nodes.Add(tmp_int);
            for (int i = 0; i < DataManager.PredefinedChannels_Count; i++) { 
                Channel channel = DataManager.PredefinedChannels_Get(i);
                TreeNode tncat = null;
                TreeNode tnparent = null;
                // Channels in any other language leave tnparent null and are not shown.
                if (channel.LanguageID == ConfigManager.Language.German) tnparent = tmp_de;
                if (channel.LanguageID == ConfigManager.Language.English) tnparent = tmp_en;
                if (channel.LanguageID == ConfigManager.Language.Spanish) tnparent = tmp_es;
                if (channel.LanguageID == ConfigManager.Language.French) tnparent = tmp_fr;
                if (tnparent != null) {
                    if (channel.Category.Trim().Length == 0) {
                        tncat = tnparent; // kategorie existiert nicht, node direkt unter sprachnode erstellen wenn nicht vorhanden
                    } else {
                        // Finds a child whose text equals the category exactly, case-sensitive, so
                        // each category node is created once per language on first use.
                        for(int j = 0; j < tnparent.Nodes.Count; j++) { // kategoien auslesen, wenn nicht vorhanden, erstellen
                            if (tnparent.Nodes[j].Text.Equals( channel.Category )) {
                                tncat = tnparent.Nodes[j];
                                break;
                            }
                        }
                        if (tncat == null) {
                            tncat = new TreeNode(channel.Category);
                            tnparent.Nodes.Add(tncat);
                        }
                    }
                    TreeNode tn = new TreeNode(channel.Title);
                    tn.Tag = channel;
                    // Image 1 marks channel nodes; language and category nodes keep the default
                    // image.
                    tn.ImageIndex = 1;
                    tn.SelectedImageIndex = 1;
                    tncat.Nodes.Add(tn);
                    if (DataManager.Channel_Exists(channel)) {
                        tn.Checked = true;
                        // EnsureVisible expands the parent nodes, so subscribed channels are in
                        // view when the form opens.
                        tn.EnsureVisible();
                    } else {
                        tn.Checked = false;
                    }
                }
            }
            // The first root node is the user's language node, or International when no language
            // matched.
            if (this.TV.Nodes.Count > 0) this.TV.Nodes[0].Expand(); // Wurzel expandieren
            this.TV.EndUpdate();
        }

        /// <summary>
        /// Language and category nodes have no Tag, so they change subscriptions only through the
        /// Checked values SetChecked passes to their descendants. Unticking removes the channel by
        /// URL; ticking adds the tagged Channel.
        /// </summary>
        private void TV_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e) {
            SetChecked( e.Node);
            if (e.Node.Tag != null) {
                if ( !e.Node.Checked)  DataManager.Channel_Remove(((Channel)(e.Node.Tag)).URL);
                else DataManager.Channel_Add( (Channel)e.Node.Tag);
            }
        }

        /// <summary>
        /// Recursively copies tn's Checked value to every descendant, depth first; e.g. ticking a
        /// category ticks every channel in it.
        /// </summary>
        private void SetChecked(TreeNode tn) {
            for(int i = 0; i < tn.Nodes.Count; i++) {
                tn.Nodes[i].Checked = tn.Checked;
                SetChecked(tn.Nodes[i]);
            }
        }

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedTreeViewerForm));
            this.TV = new System.Windows.Forms.TreeView();
            this.IL_QVGA = new System.Windows.Forms.ImageList();
            this.IL_VGA = new System.Windows.Forms.ImageList();
            this.DH = new MASPware.Windows.Forms.DialogHeader();
            this.PNL_bottom = new System.Windows.Forms.Panel();
            this.PNL_top = new System.Windows.Forms.Panel();
            this.PNL_left = new System.Windows.Forms.Panel();
            this.PNL_right = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // TV
            // 
            this.TV.CheckBoxes = true;
            this.TV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TV.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(25)))), ((int)(((byte)(25)))));
            this.TV.Indent = 36;
            this.TV.Location = new System.Drawing.Point(2, 27);
            this.TV.Name = "TV";
            this.TV.Size = new System.Drawing.Size(236, 265);
            this.TV.TabIndex = 0;
            this.TV.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.TV_AfterCheck);
            // 
            // IL_QVGA
            // 
            this.IL_QVGA.Images.Clear();
            this.IL_QVGA.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.IL_QVGA.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            // 
            // IL_VGA
            // 
            this.IL_VGA.ImageSize = new System.Drawing.Size(32, 32);
            this.IL_VGA.Images.Clear();
            this.IL_VGA.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.IL_VGA.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            // 
            // DH
            // 
            this.DH.Dock = System.Windows.Forms.DockStyle.Top;
            this.DH.Location = new System.Drawing.Point(0, 0);
            this.DH.Name = "DH";
            this.DH.Size = new System.Drawing.Size(240, 25);
            this.DH.TabIndex = 1;
            // 
            // PNL_bottom
            // 
            this.PNL_bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PNL_bottom.Location = new System.Drawing.Point(0, 292);
            this.PNL_bottom.Name = "PNL_bottom";
            this.PNL_bottom.Size = new System.Drawing.Size(240, 2);
            // 
            // PNL_top
            // 
            this.PNL_top.Dock = System.Windows.Forms.DockStyle.Top;
            this.PNL_top.Location = new System.Drawing.Point(0, 25);
            this.PNL_top.Name = "PNL_top";
            this.PNL_top.Size = new System.Drawing.Size(240, 2);
            // 
            // PNL_left
            // 
            this.PNL_left.Dock = System.Windows.Forms.DockStyle.Left;
            this.PNL_left.Location = new System.Drawing.Point(0, 27);
            this.PNL_left.Name = "PNL_left";
            this.PNL_left.Size = new System.Drawing.Size(2, 265);
            // 
            // PNL_right
            // 
            this.PNL_right.Dock = System.Windows.Forms.DockStyle.Right;
            this.PNL_right.Location = new System.Drawing.Point(238, 27);
            this.PNL_right.Name = "PNL_right";
            this.PNL_right.Size = new System.Drawing.Size(2, 265);
            // 
            // FeedTreeViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.TV);
            this.Controls.Add(this.PNL_right);
            this.Controls.Add(this.PNL_left);
            this.Controls.Add(this.PNL_top);
            this.Controls.Add(this.PNL_bottom);
            this.Controls.Add(this.DH);
            this.Name = "FeedTreeViewerForm";
            this.Text = "FeedChaser";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
