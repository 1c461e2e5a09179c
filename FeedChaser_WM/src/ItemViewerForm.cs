/*
 * Shows one item of one feed channel as an HTML page in an embedded browser and lets the user step
 * through the channel's items. The constructor stores the channel and item indexes and calls
 * Refresh. Refresh reloads the channel, marks the item read, builds the page, writes it to a
 * temporary file and points the browser at that file. The previous and next menu handlers keep the
 * item index in range and call Refresh again, and closing the form deletes the temporary file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using InTheHand.Media;
using System.Resources;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;

using OpenNETCF.Windows.Forms;
using FeedChaser_core;

namespace FeedChaser_WM
{
	public class ItemViewerForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MI_previous;
		private System.Windows.Forms.MenuItem MI_next;
		private System.Windows.Forms.WebBrowser WEB;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// These two indexes pick the channel that DataManager returns and which of its items is
		/// shown; myItemIndex is the only one the menu handlers change.
		/// </summary>
		private int myChannelIndex=-1;
		private int myItemIndex=-1;
		private Channel myChannel=null;
		/// <summary>
		/// Every Refresh overwrites this one file and closing the form deletes it, so the browser
		/// always loads the latest rendered item.
		/// </summary>
		private string tmpfile=ConfigManager.dbpath+"current.html";

		public ItemViewerForm(int channelIndex,int itemIndex)
		{
			//
			// Erforderlich für die Unterstützung des Windows Form-Designers
			//
			InitializeComponent();

			this.MI_previous.Text=LanguageManager.GetText("Previous");
			this.MI_next.Text=LanguageManager.GetText("Next");
			myChannelIndex=channelIndex;
			myItemIndex=itemIndex;
			this.Refresh();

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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MI_previous = new System.Windows.Forms.MenuItem();
            this.MI_next = new System.Windows.Forms.MenuItem();
            this.WEB = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MI_previous);
            this.mainMenu1.MenuItems.Add(this.MI_next);
            // 
            // MI_previous
            // 
            this.MI_previous.Text = "Previous";
            this.MI_previous.Click += new System.EventHandler(this.MI_previous_Click);
            // 
            // MI_next
            // 
            this.MI_next.Text = "Next";
            this.MI_next.Click += new System.EventHandler(this.MI_next_Click);
            // 
            // WEB
            // 
            this.WEB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WEB.Location = new System.Drawing.Point(0, 0);
            this.WEB.Name = "WEB";
            this.WEB.Size = new System.Drawing.Size(240, 268);
            // 
            // ItemViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.WEB);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "ItemViewerForm";
            this.Text = "FeedChaser";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ItemViewerForm_Closing);
            this.ResumeLayout(false);

		}
		#endregion

		public override void Refresh()
		{
			Cursor.Current=Cursors.WaitCursor;
			Cursor.Show();
			// The channel is fetched again on every call; when it is null nothing is rendered, the
			// browser is not focused and the menu handlers do nothing.
			myChannel=DataManager.Channel_Get(myChannelIndex);
			if(myChannel!=null)
			{
				// An out-of-range item index leaves the page already shown in place.
				if(myItemIndex>=0 && myItemIndex<myChannel.Items.Count)
				{
					Item currentItem=(Item)myChannel.Items[myItemIndex];
					currentItem.IsUnread=false;
					string content="<html><body leftmargin=0 marginheight=0 marginwidth=0 topmargin=0><table width=100% cellspacing=0 cellpadding=2>";
					content+="<tr bgcolor=#b4b4b4><td><b>"+HtmlEncode(myChannel.Title)+"</b>";
					if(myChannel.Link.Trim().Length>0)content+="&nbsp;|&nbsp;<a href='"+HtmlEncode(myChannel.Link)+"'>Web</a>";
					content+="</td></tr>";
					content+="<tr bgcolor=#b4b4b4><td style='border-bottom: 1px solid #000'><i>"+HtmlEncode(myChannel.Description)+"</i></td></tr>";	
					// The position is one-based, so index 0 of five items reads [1/5].
					content+="<tr bgcolor=white><td align=right><b>"+"["+(myItemIndex+1)+"/"+myChannel.Items.Count+"]"+"</b></td></tr>";
					content+="<tr><td color=white>";
					content+="<b>"+HtmlEncode(currentItem.Title)+"</b><br>";
					if(currentItem.HasPubDate)
					{
						content+=""+currentItem.PubDate.ToString()+"<br>";
					}
					content+=currentItem.Description;
					if(currentItem.Link.Trim().Length>0)
					{
						content+="<p><a href='"+HtmlEncode(currentItem.Link)+"'>"+LanguageManager.GetText("More online")+"...</a>";
					}
					if(currentItem.EnclosureURL.Trim().Length>0)
					{
						content+="<p><a href=\""+HtmlEncode(currentItem.EnclosureURL)+"\">"+"Download ("+HtmlEncode(currentItem.EnclosureType)+")<br>"+"["+HtmlEncode(Convert.ToString(currentItem.EnclosureLength))+"bytes]</a>";
					}
					content+="</td></tr></table></body></html>";
					try
					{
						// The file is written with the system default encoding and replaces any
						// earlier content; a failure while writing or navigating is swallowed and
						// the old page stays visible.
						StreamWriter sw=new StreamWriter(tmpfile,false,Encoding.Default);
						sw.WriteLine(content);
						sw.Close();
						WEB.Navigate(new Uri("file://"+tmpfile));
					}
					catch(Exception)
					{
					}

				}
				WEB.Focus();
			}
			Cursor.Current=Cursors.Default;
			Cursor.Hide();
			base.Refresh();
		}

		private static string HtmlEncode(string text)
		{
			// Null becomes an empty string; otherwise each of the five characters is replaced, so
			// a<b & 'c' becomes a&lt;b &amp; &#39;c&#39;.
			if(text==null) return string.Empty;
			StringBuilder sb=new StringBuilder(text.Length);
			foreach(char c in text)
			{
				switch(c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
					case '"': sb.Append("&quot;"); break;
					case '\'': sb.Append("&#39;"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		private void MI_next_Click(object sender, System.EventArgs e)
		{
			if(myChannel!=null)
			{
				// The index moves first and is rolled back when it passes the last item: with five
				// items at index 4 it becomes 5, returns to 4, beeps and skips Refresh.
				myItemIndex++;
				if(myItemIndex>myChannel.Items.Count-1)
				{
					myItemIndex--;
					InTheHand.Media.SystemSounds.Beep.Play();
				}
				else
					this.Refresh();
			}
		}

		private void MI_previous_Click(object sender, System.EventArgs e)
		{
			if(myChannel!=null)
			{
				myItemIndex--;
				if(myItemIndex<0)
				{
					myItemIndex++;
					InTheHand.Media.SystemSounds.Beep.Play();
				}
				else
					this.Refresh();
			}
		}

		private void ItemViewerForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Loading is stopped before the file the browser reads is deleted; a failed delete is
            // ignored.
            WEB.Stop();
			try
			{
				File.Delete(tmpfile);
			}
			catch(Exception)
			{
			}
		}
	}
}
