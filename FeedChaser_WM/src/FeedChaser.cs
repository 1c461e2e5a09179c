/*
 * Main window of a feed reader for Windows Mobile, showing a channel picker above the item list of
 * the selected channel. The constructor loads localizations, configuration and the database, shows
 * a splash form on its own thread, starts the background refresher, builds the controls and
 * subscribes to DataManager events. Those events arrive on the refresher thread and are forwarded
 * with Invoke to UI-thread methods that update the status label, raise a notification bubble or
 * rebuild the view. Refresh rebuilds the combo box and list from DataManager and is guarded by
 * isRefreshing against re-entry through the combo's change event. Menu handlers change DataManager
 * or ConfigManager data and then call Refresh; closing the form stops the refresher and saves
 * configuration and database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

//Custom Namespaces
using MASPware.Windows.Forms;
using FeedChaser_core;

using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;

namespace FeedChaser_WM
{
    /// <summary>
    /// Main Class
    /// </summary>
    public class FeedChaser : System.Windows.Forms.Form
    {
        #region System
        /// <summary>
        /// Used only by Minimize, which passes a null class name so the window is found by its
        /// caption alone, i.e. by this form's Text.
        /// </summary>
        [DllImport("CoreDll.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string className, string WindowsName);

        /// <summary>
        /// Called by Minimize with the handle that FindWindow returned.
        /// </summary>
        [DllImport("CoreDll.dll", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        private System.Windows.Forms.MainMenu mainMenu1;

        /// <summary>
        /// MI_action is the top-level Refresh entry; Refreshing disables it and RefreshingDone or
        /// RefreshingFailed enable it again.
        /// </summary>
        private System.Windows.Forms.MenuItem MI_action;
        private System.Windows.Forms.MenuItem MI_menu;
        private System.Windows.Forms.MenuItem MI_about;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem MI_exit;
        private System.Windows.Forms.MenuItem MI_minimize;
        private System.Windows.Forms.MenuItem MI_channels;
        private System.Windows.Forms.MenuItem MI_channels_add;
        private System.Windows.Forms.MenuItem MI_channels_edit;
        private System.Windows.Forms.MenuItem MI_channels_remove;
        private System.Windows.Forms.MenuItem menuItem8;

        /// <summary>
        /// Tray icon whose image and visibility are set by SetNotifyIcon; a click on it activates
        /// this form, and FeedChaser_Closed hides it.
        /// </summary>
        private OpenNETCF.Windows.Forms.NotifyIcon NI;
        /// <summary>
        /// Shows the items of the channel selected in CB_channel, one row per entry of that
        /// channel's Items in the same order, so LB.SelectedIndex is used directly as the item
        /// index by CurrentItem and ShowCurrentItem.
        /// </summary>
        private ListBox2 LB;
        /// <summary>
        /// Attached to LB in the constructor rather than in InitializeComponent.
        /// </summary>
        private ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem CMI_resetnewitems;
        private System.Windows.Forms.MenuItem CMI_markunread;
        private Panel PNL_top;
        /// <summary>
        /// Holds one entry per channel in DataManager order, so its SelectedIndex is passed
        /// straight to DataManager.Channel_Get everywhere in this class.
        /// </summary>
        private ComboBox2 CB_channel;
        /// <summary>
        /// Notification bubble whose HTML text NotifyNewItems builds; submitting the form inside
        /// that HTML raises ResponseSubmitted.
        /// </summary>
        private Notification NO;
        private MenuItem menuItem2;
        private MenuItem MI_channels_refreshall;
        private MenuItem MI_channels_frompredefinedlinst;
        private MenuItem MI_settings;
        private MenuItem menuItem1;
        /// <summary>
        /// IL_VGA and IL_QVGA each load three images in the same order, because Refresh picks row
        /// images by index 0, 1 and 2 without knowing which list is attached.
        /// </summary>
        private ImageList IL_VGA;
        private ImageList IL_QVGA;
        private MenuItem menuItem3;
        private MenuItem CMI_toemail;
        private MenuItem MI_cleardb;
        private MenuItem MI_deleteallchannel;
        /// <summary>
        /// Bottom strip holding the SB label, which serves as the status line.
        /// </summary>
        private Panel PNL_status;
        private Label SB;
        /// <summary>
        /// These four 2-pixel panels are docked on the edges of PNL_top so that CB_channel, docked
        /// Fill, keeps a 2-pixel margin on every side.
        /// </summary>
        private Panel PNL_top_right;
        private Panel PNL_top_left;
        private Panel PNL_top_bottom;
        private Panel PNL_top_top;
        private MenuItem MI_settingsgeneral;
        private MenuItem MI_language;

        /// <summary>
        /// Only CB_channel is constructed with this container, so Dispose releases it through here.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the component container only when called with disposing true, then lets the
        /// base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds all controls and menus and wires their events. The menu texts set here are
        /// replaced by LocalizeForm, which the constructor calls right after this method.
        /// KeyPreview is true, so FeedChaser_KeyDown sees keys before the focused control does.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedChaser));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MI_action = new System.Windows.Forms.MenuItem();
            this.MI_menu = new System.Windows.Forms.MenuItem();
            this.MI_about = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.MI_channels = new System.Windows.Forms.MenuItem();
            this.MI_channels_frompredefinedlinst = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.MI_channels_add = new System.Windows.Forms.MenuItem();
            this.MI_channels_edit = new System.Windows.Forms.MenuItem();
            this.MI_channels_remove = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.MI_channels_refreshall = new System.Windows.Forms.MenuItem();
            this.MI_deleteallchannel = new System.Windows.Forms.MenuItem();
            this.MI_cleardb = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.MI_settings = new System.Windows.Forms.MenuItem();
            this.MI_settingsgeneral = new System.Windows.Forms.MenuItem();
            this.MI_language = new System.Windows.Forms.MenuItem();
            this.MI_minimize = new System.Windows.Forms.MenuItem();
            this.MI_exit = new System.Windows.Forms.MenuItem();
            this.NI = new OpenNETCF.Windows.Forms.NotifyIcon();
            this.LB = new OpenNETCF.Windows.Forms.ListBox2();
            this.IL_QVGA = new System.Windows.Forms.ImageList();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.CMI_markunread = new System.Windows.Forms.MenuItem();
            this.CMI_resetnewitems = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.CMI_toemail = new System.Windows.Forms.MenuItem();
            this.PNL_top = new System.Windows.Forms.Panel();
            this.CB_channel = new OpenNETCF.Windows.Forms.ComboBox2(this.components);
            this.PNL_top_right = new System.Windows.Forms.Panel();
            this.PNL_top_left = new System.Windows.Forms.Panel();
            this.PNL_top_bottom = new System.Windows.Forms.Panel();
            this.PNL_top_top = new System.Windows.Forms.Panel();
            this.NO = new Microsoft.WindowsCE.Forms.Notification();
            this.IL_VGA = new System.Windows.Forms.ImageList();
            this.PNL_status = new System.Windows.Forms.Panel();
            this.SB = new System.Windows.Forms.Label();
            this.PNL_top.SuspendLayout();
            this.PNL_status.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MI_action);
            this.mainMenu1.MenuItems.Add(this.MI_menu);
            // 
            // MI_action
            // 
            this.MI_action.Text = "Refresh";
            this.MI_action.Click += new System.EventHandler(this.MI_action_Click);
            // 
            // MI_menu
            // 
            this.MI_menu.MenuItems.Add(this.MI_about);
            this.MI_menu.MenuItems.Add(this.menuItem4);
            this.MI_menu.MenuItems.Add(this.MI_channels);
            this.MI_menu.MenuItems.Add(this.MI_cleardb);
            this.MI_menu.MenuItems.Add(this.menuItem8);
            this.MI_menu.MenuItems.Add(this.MI_settings);
            this.MI_menu.MenuItems.Add(this.MI_minimize);
            this.MI_menu.MenuItems.Add(this.MI_exit);
            this.MI_menu.Text = "Menu";
            // 
            // MI_about
            // 
            this.MI_about.Text = "Über";
            this.MI_about.Click += new System.EventHandler(this.MI_about_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "-";
            // 
            // MI_channels
            // 
            this.MI_channels.MenuItems.Add(this.MI_channels_frompredefinedlinst);
            this.MI_channels.MenuItems.Add(this.menuItem1);
            this.MI_channels.MenuItems.Add(this.MI_channels_add);
            this.MI_channels.MenuItems.Add(this.MI_channels_edit);
            this.MI_channels.MenuItems.Add(this.MI_channels_remove);
            this.MI_channels.MenuItems.Add(this.menuItem2);
            this.MI_channels.MenuItems.Add(this.MI_channels_refreshall);
            this.MI_channels.MenuItems.Add(this.MI_deleteallchannel);
            this.MI_channels.Text = "Channels";
            // 
            // MI_channels_frompredefinedlinst
            // 
            this.MI_channels_frompredefinedlinst.Text = "Channellist";
            this.MI_channels_frompredefinedlinst.Click += new System.EventHandler(this.MI_channels_frompredefinedlinst_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // MI_channels_add
            // 
            this.MI_channels_add.Text = "Hinzufügen";
            this.MI_channels_add.Click += new System.EventHandler(this.MI_channels_add_Click);
            // 
            // MI_channels_edit
            // 
            this.MI_channels_edit.Text = "Bearbeiten";
            this.MI_channels_edit.Click += new System.EventHandler(this.MI_channels_edit_Click);
            // 
            // MI_channels_remove
            // 
            this.MI_channels_remove.Text = "Löschen";
            this.MI_channels_remove.Click += new System.EventHandler(this.MI_channels_remove_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // MI_channels_refreshall
            // 
            this.MI_channels_refreshall.Text = "Refresh all";
            this.MI_channels_refreshall.Click += new System.EventHandler(this.MI_channels_refreshall_Click);
            // 
            // MI_deleteallchannel
            // 
            this.MI_deleteallchannel.Text = "Delete all";
            this.MI_deleteallchannel.Click += new System.EventHandler(this.MI_deleteallchannel_Click);
            // 
            // MI_cleardb
            // 
            this.MI_cleardb.Text = "Clear database";
            this.MI_cleardb.Click += new System.EventHandler(this.MI_cleardb_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "-";
            // 
            // MI_settings
            // 
            this.MI_settings.MenuItems.Add(this.MI_settingsgeneral);
            this.MI_settings.MenuItems.Add(this.MI_language);
            this.MI_settings.Text = "Settings";
            // 
            // MI_settingsgeneral
            // 
            this.MI_settingsgeneral.Text = "General";
            this.MI_settingsgeneral.Click += new System.EventHandler(this.MI_settingsgeneral_Click);
            // 
            // MI_language
            // 
            this.MI_language.Text = "Change language";
            this.MI_language.Click += new System.EventHandler(this.MI_language_Click);
            // 
            // MI_minimize
            // 
            this.MI_minimize.Text = "Minimieren";
            this.MI_minimize.Click += new System.EventHandler(this.MI_minimize_Click);
            // 
            // MI_exit
            // 
            this.MI_exit.Text = "Beenden";
            this.MI_exit.Click += new System.EventHandler(this.MI_exit_Click);
            // 
            // NI
            // 
            this.NI.Click += new System.EventHandler(this.NI_Click);
            // 
            // LB
            // 
            this.LB.BackColor = System.Drawing.SystemColors.Window;
            this.LB.DataSource = null;
            this.LB.DisplayMember = null;
            this.LB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LB.DrawMode = OpenNETCF.Windows.Forms.DrawMode.Normal;
            this.LB.EvenItemColor = System.Drawing.SystemColors.Window;
            this.LB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.LB.ForeColor = System.Drawing.SystemColors.ControlText;
            this.LB.ImageList = null;
            this.LB.ItemHeight = 27;
            this.LB.LineColor = System.Drawing.Color.Gray;
            this.LB.Location = new System.Drawing.Point(0, 24);
            this.LB.Name = "LB";
            this.LB.SelectedIndex = -1;
            this.LB.ShowLines = true;
            this.LB.Size = new System.Drawing.Size(240, 216);
            this.LB.TabIndex = 10;
            this.LB.Text = "listBox21";
            this.LB.WrapText = true;
            this.LB.Click += new System.EventHandler(this.LB_Click);
            this.LB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LB_KeyDown);
            // 
            // IL_QVGA
            // 
            this.IL_QVGA.Images.Clear();
            this.IL_QVGA.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
            this.IL_QVGA.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
            this.IL_QVGA.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.Add(this.CMI_markunread);
            this.contextMenu1.MenuItems.Add(this.CMI_resetnewitems);
            this.contextMenu1.MenuItems.Add(this.menuItem3);
            this.contextMenu1.MenuItems.Add(this.CMI_toemail);
            // 
            // CMI_markunread
            // 
            this.CMI_markunread.Text = "Mark unread";
            this.CMI_markunread.Click += new System.EventHandler(this.CMI_markunread_Click);
            // 
            // CMI_resetnewitems
            // 
            this.CMI_resetnewitems.Text = "Mark all read";
            this.CMI_resetnewitems.Click += new System.EventHandler(this.CMI_resetnewitems_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "-";
            // 
            // CMI_toemail
            // 
            this.CMI_toemail.Text = "Send item to email recepient";
            this.CMI_toemail.Click += new System.EventHandler(this.CMI_toemail_Click);
            // 
            // PNL_top
            // 
            this.PNL_top.BackColor = System.Drawing.SystemColors.Control;
            this.PNL_top.Controls.Add(this.CB_channel);
            this.PNL_top.Controls.Add(this.PNL_top_right);
            this.PNL_top.Controls.Add(this.PNL_top_left);
            this.PNL_top.Controls.Add(this.PNL_top_bottom);
            this.PNL_top.Controls.Add(this.PNL_top_top);
            this.PNL_top.Dock = System.Windows.Forms.DockStyle.Top;
            this.PNL_top.Location = new System.Drawing.Point(0, 0);
            this.PNL_top.Name = "PNL_top";
            this.PNL_top.Size = new System.Drawing.Size(240, 24);
            // 
            // CB_channel
            // 
            this.CB_channel.BackColor = System.Drawing.SystemColors.Control;
            this.CB_channel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CB_channel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.CB_channel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.CB_channel.Location = new System.Drawing.Point(2, 2);
            this.CB_channel.Name = "CB_channel";
            this.CB_channel.Size = new System.Drawing.Size(236, 21);
            this.CB_channel.TabIndex = 9;
            this.CB_channel.SelectedValueChanged += new System.EventHandler(this.CB_channel_SelectedValueChanged);
            // 
            // PNL_top_right
            // 
            this.PNL_top_right.BackColor = System.Drawing.SystemColors.Control;
            this.PNL_top_right.Dock = System.Windows.Forms.DockStyle.Right;
            this.PNL_top_right.Location = new System.Drawing.Point(238, 2);
            this.PNL_top_right.Name = "PNL_top_right";
            this.PNL_top_right.Size = new System.Drawing.Size(2, 20);
            // 
            // PNL_top_left
            // 
            this.PNL_top_left.BackColor = System.Drawing.SystemColors.Control;
            this.PNL_top_left.Dock = System.Windows.Forms.DockStyle.Left;
            this.PNL_top_left.Location = new System.Drawing.Point(0, 2);
            this.PNL_top_left.Name = "PNL_top_left";
            this.PNL_top_left.Size = new System.Drawing.Size(2, 20);
            // 
            // PNL_top_bottom
            // 
            this.PNL_top_bottom.BackColor = System.Drawing.SystemColors.Control;
            this.PNL_top_bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PNL_top_bottom.Location = new System.Drawing.Point(0, 22);
            this.PNL_top_bottom.Name = "PNL_top_bottom";
            this.PNL_top_bottom.Size = new System.Drawing.Size(240, 2);
            // 
            // PNL_top_top
            // 
            this.PNL_top_top.BackColor = System.Drawing.SystemColors.Control;
            this.PNL_top_top.Dock = System.Windows.Forms.DockStyle.Top;
            this.PNL_top_top.Location = new System.Drawing.Point(0, 0);
            this.PNL_top_top.Name = "PNL_top_top";
            this.PNL_top_top.Size = new System.Drawing.Size(240, 2);
            // 
            // NO
            // 
            this.NO.Text = "notification1";
            this.NO.ResponseSubmitted += new Microsoft.WindowsCE.Forms.ResponseSubmittedEventHandler(this.NO_ResponseSubmitted);
            // 
            // IL_VGA
            // 
            this.IL_VGA.ImageSize = new System.Drawing.Size(32, 32);
            this.IL_VGA.Images.Clear();
            this.IL_VGA.Images.Add((System.Drawing.Image)resources.GetObject("resource3"));
            this.IL_VGA.Images.Add((System.Drawing.Image)resources.GetObject("resource4"));
            this.IL_VGA.Images.Add((System.Drawing.Image)resources.GetObject("resource5"));
            // 
            // PNL_status
            // 
            this.PNL_status.BackColor = System.Drawing.SystemColors.Control;
            this.PNL_status.Controls.Add(this.SB);
            this.PNL_status.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PNL_status.Location = new System.Drawing.Point(0, 249);
            this.PNL_status.Name = "PNL_status";
            this.PNL_status.Size = new System.Drawing.Size(240, 19);
            // 
            // SB
            // 
            this.SB.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.SB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.SB.Location = new System.Drawing.Point(0, 3);
            this.SB.Name = "SB";
            this.SB.Size = new System.Drawing.Size(240, 16);
            // 
            // FeedChaser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.LB);
            this.Controls.Add(this.PNL_top);
            this.Controls.Add(this.PNL_status);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "FeedChaser";
            this.Text = "FeedChaser";
            this.Closed += new System.EventHandler(this.FeedChaser_Closed);
            this.Activated += new System.EventHandler(this.FeedChaser_Activated);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FeedChaser_KeyDown);
            this.Load += new System.EventHandler(this.FeedChaser_Load);
            this.PNL_top.ResumeLayout(false);
            this.PNL_status.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        // Interface stuff ------------------------------------------------------------------					
        #region Interface

        public FeedChaser()
        {
            // Runs first because every LanguageManager.GetText call in this constructor depends on
            // the loaded localizations.
            LanguageManager.LoadLocalizations();

            // Init config
            ConfigManager.LoadConfigData();																				// Load configuration

            // Languagechooser
            if(ConfigManager.firststart)
            {
                // On first start the user picks a language; SelectedLanguage is read before
                // Dispose and written into ConfigManager.LanguageID.
                LanguageChooserDialog lcd = new LanguageChooserDialog(ConfigManager.version_custom);
                lcd.ShowDialog();
                ConfigManager.LanguageID = lcd.SelectedLanguage;
                lcd.Dispose();
            }

            // SPLASH
            bool splash = true;
            // splash starts true and only becomes false when the splash form fails to appear in
            // the wait loop below; every later splash call checks it.
            if (splash)
            {
                // The splash form runs its own message loop on this thread (Application.Run in
                // StartSplashscreen), so it can repaint while this constructor loads data;
                // IsBackground keeps the thread from holding the process open.
                splashThread = new System.Threading.Thread(new System.Threading.ThreadStart(StartSplashscreen));
                splashThread.IsBackground = true;
                splashThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                splashThread.Start();

                #region Wait for splashscreen
                // Polls every 200 ms for splashForm, which the splash thread sets. j reaches 11
                // after eleven sleeps, about 2.2 seconds; then the thread is aborted and splash is
                // set false, which also ends the loop.
                int j = 0;
                while (splashForm == null && splash)
                {			// Wait for splashscreen
                    System.Threading.Thread.Sleep(200);
                    j++;
                    if (j > 10)
                    {
                        splashThread.Abort();
                        splash = false;
                    }
                }
                #endregion
            }

            // Init Database																																				
            if (splash) splashForm.Invoke(splashForm.dUpdateStatus, new object[] { "Init..." });
            // Status updates go through Invoke because splashForm was created on the splash thread
            // and must be updated there.
            if (splash) splashForm.Invoke(splashForm.dUpdateStatus, new object[] { LanguageManager.GetText("Loading database") + "..." });
            // The database is loaded before the refresher starts, so the refresher begins with the
            // stored channels.
            DataManager.LoadDatabase();																					// Load database
            // The refresher is started here, before InitializeComponent has created any control
            // and before the DataManager handlers below are subscribed.
            DataManager.StartRefresherThread();																		// Start RefresherThread				

            if (splash) splashForm.Invoke(splashForm.dUpdateStatus, new object[] { LanguageManager.GetText("Starting") + "..." });

            // Every later step touches controls, so they all have to come after this call.
            InitializeComponent();

            // VGA - LED
            if (Screen.PrimaryScreen.Bounds.Width > 320)
            {
                // A screen wider than 320 pixels, e.g. 480, gets the 32x32 image list and 54-pixel
                // rows; 320 or narrower gets the other list and 27-pixel rows.
                LB.ImageList = IL_VGA;
                LB.ItemHeight = 54;
            }
            else
            {
                LB.ImageList = IL_QVGA;
                LB.ItemHeight = 27;
            }

            // Localize
            LocalizeForm();

            // LLB contextmenu
            this.LB.ContextMenu = this.contextMenu1;

            // Set NotifyIcon																															
            SetNotifyIcon();

            // Delegates																																	
            dNotifyNewItems = new DelegateNotifyNewItems(NotifyNewItems);
            // The delegate fields have to be set before the event subscriptions below, because
            // each DataManager handler passes its field to Invoke.
            dRefreshing = new DelegateRefreshing(Refreshing);
            dRefreshingDone = new DelegateRefreshingDone(RefreshingDone);
            dRefreshingFailed = new DelegateRefreshingFailed(RefreshingFailed);

            // DataManager																																
            DataManager.NewItemArrived +=
                new NewItemArrivedEventHandler(DataManager_NewItemArrived);
            DataManager.Refreshing +=
                new RefreshingEventHandler(DataManager_Refreshing);
            DataManager.RefreshingDone +=
                new RefreshingDoneEventHandler(DataManager_RefreshingDone);
            DataManager.RefreshingFailed +=
                new RefreshingFailedEventHandler(DataManager_RefreshingFailed);

            // SPLASH
            if (splash)
            {
                // The status text is cleared before StopSplashscreen closes the form and sets
                // splashForm to null.
                splashForm.Invoke(splashForm.dUpdateStatus, new object[] { "" });
                StopSplashscreen();
            }

            // Register
            if (!ConfigManager.IsRegistered) ShowUnregisteredMessage();									// Demomode message

            // Start
            Refresh();																																// Refresh Interface
        }

        /// <summary>
        /// Runs on splashThread. splashForm is assigned before Application.Run, which is what ends
        /// the constructor's wait loop; Application.Run then pumps messages until the splash form
        /// closes. The first constructor argument and the icon differ between the two screen-width
        /// branches.
        /// </summary>
        private void StartSplashscreen()
        {
            if (Screen.PrimaryScreen.Bounds.Width > 320)
                splashForm = new SplashForm(
                  5,
                  "FeedChaser",
                  ConfigManager.VersionLong,
                  new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.producticon_VGA.gif")));
            else
                splashForm = new SplashForm(
                                4,
                                "FeedChaser",
                                ConfigManager.VersionLong,
                                new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.producticon_QVGA.gif")));
            Application.Run(splashForm);
        }
        /// <summary>
        /// Asks the splash form to close on its own thread, then Join waits for Application.Run to
        /// return. If either step throws, the thread is aborted instead, and splashForm is cleared
        /// in every case.
        /// </summary>
        private void StopSplashscreen()
        {
            try
            {
                splashForm.Invoke(new EventHandler(splashForm.CloseSplashscreen));
                splashThread.Join();
            }
            catch
            {
                splashThread.Abort();
            }
            finally
            {
                splashForm = null;
            }
        }

        /// <summary>
        /// Shown once at start and again on every CB_channel selection change while
        /// ConfigManager.IsRegistered is false.
        /// </summary>
        private void ShowUnregisteredMessage()
        {
            MessageBox.Show(LanguageManager.GetText("You are using the demoversion of MASPware FeedChaser. Loading and saving is disabled. To enable, please buy a valid unlock/registration key."), LanguageManager.GetText("Demoversion"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Rewrites every menu text through LanguageManager.GetText; called once after
        /// InitializeComponent and again from MI_language_Click after a language change, so menu
        /// texts change without a restart.
        /// </summary>
        private void LocalizeForm()
        {
            MI_about.Text = LanguageManager.GetText("About");
            MI_action.Text = LanguageManager.GetText("Refresh");
            MI_channels.Text = LanguageManager.GetText("Channels");
            MI_channels_add.Text = LanguageManager.GetText("Add");
            MI_channels_edit.Text = LanguageManager.GetText("Edit");
            MI_channels_remove.Text = LanguageManager.GetText("Delete");
            MI_channels_refreshall.Text = LanguageManager.GetText("Refresh all");
            MI_exit.Text = LanguageManager.GetText("Exit");
            MI_menu.Text = LanguageManager.GetText("Menu");
            MI_minimize.Text = LanguageManager.GetText("Minimize");
            MI_channels_frompredefinedlinst.Text = LanguageManager.GetText("List");
            MI_settings.Text = LanguageManager.GetText("Settings");
            MI_settingsgeneral.Text = LanguageManager.GetText("General");
            MI_language.Text = LanguageManager.GetText("Change language");
            MI_cleardb.Text = LanguageManager.GetText("Clear database");
            MI_deleteallchannel.Text = LanguageManager.GetText("Delete all");
            CMI_markunread.Text = LanguageManager.GetText("Mark unread");
            CMI_resetnewitems.Text = LanguageManager.GetText("Mark all read");
            CMI_toemail.Text = LanguageManager.GetText("Send to email recipient");
        }
        #endregion

        // Channelactions --------------------------------------------------------------
        #region Channelactions
        private System.Threading.Thread splashThread = null;
        /// <summary>
        /// Written by the splash thread in StartSplashscreen and read by the constructor's wait
        /// loop and status calls on the main thread.
        /// </summary>
        private SplashForm splashForm = null;

        /// <summary>
        /// Channel from the most recent new-item event, or -1 when none is pending. It is written
        /// on the refresher thread and read and reset in NO_ResponseSubmitted on the UI thread.
        /// </summary>
        private int lastNewItemChannelIndex = -1;

        private delegate void DelegateNotifyNewItems();
        private DelegateNotifyNewItems dNotifyNewItems;
        /// <summary>
        /// Called on the refresher thread. Only the channel index is stored here; all UI work is
        /// marshalled to the form thread. Invoke blocks the refresher until NotifyNewItems returns,
        /// which includes its sleeps.
        /// </summary>
        public void DataManager_NewItemArrived(int channelIndex)
        {
            // Each arrival overwrites the previous value, so a response to the bubble selects the
            // channel of the latest event, not the first one.
            lastNewItemChannelIndex = channelIndex;
            this.Invoke(dNotifyNewItems);
        }
        /// <summary>
        /// Lists every channel with new items as "Title (new/total)", e.g. a channel with 3 new of
        /// 20 items gives "News (3/20)", then adds a form with a View button and shows the bubble.
        /// It runs on the UI thread through Invoke.
        /// </summary>
        public void NotifyNewItems()
        {
            StringBuilder dlg = new StringBuilder();
            dlg.Append("<html><body>");

            dlg.Append(LanguageManager.GetText("New items arrived at") + ":<br>");
            for (int i = 0; i < DataManager.Channel_Count; i++)
            {
                if (DataManager.Channel_Get(i).NewItemsAvailable)
                    dlg.Append(HtmlEncode(DataManager.Channel_Get(i).Title) + " (" + DataManager.Channel_Get(i).NewItemsCount + "/" + DataManager.Channel_Get(i).Items.Count + ")<br>");
            }
            // Submitting this form raises NO.ResponseSubmitted, which NO_ResponseSubmitted
            // handles.
            dlg.Append("<form method='GET' action=notify>");
            dlg.Append("<input type='submit' value='" + LanguageManager.GetText("View") + "'>");
            dlg.Append("</body></html>");

            // This sleep and the 2-second one after the sound run on the UI thread, so the form
            // doesn't respond during them, and the refresher thread waits too because it is
            // blocked in Invoke.
            System.Threading.Thread.Sleep(500);

            if (ConfigManager.EffectSounds)
            {
                MASPware.Sound s = new MASPware.Sound(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._sounds.NewItem.wav"));
                s.Play();
                System.Threading.Thread.Sleep(2000);
            }

            NO.Text = dlg.ToString();
            // The icon is loaded from the embedded resource only once and reused for later
            // notifications.
            if (NO.Icon == null) NO.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.icon_NO_16x16.ico"), 16, 16);
            NO.Caption = "Lumenfield FeedChaser";
            NO.Critical = false;
            // The bubble stays up for 5 seconds at first; FeedChaser_Activated also hides it when
            // the form gets activated.
            NO.InitialDuration = 5;
            NO.Visible = true;

            // NO_ResponseSubmitted makes the matching SetLedStatus(0, 0) call.
            if (LED.Count >= 0) LED.SetLedStatus(0, 2);

            SB.Text = LanguageManager.GetText("New items arrived!");
        }

        /// <summary>
        /// Escapes the five HTML-special characters, ampersand first so the entities added by the
        /// later replacements aren't escaped again. Example: "A&lt;B &amp; C" becomes "A&amp;lt;B
        /// &amp;amp; C". A null title yields an empty string.
        /// </summary>
        private static string HtmlEncode(string text)
        {
            if (text == null) return "";
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        /// <summary>
        /// Called at start and after the settings and language dialogs. When the taskbar icon is
        /// enabled, a new Icon is loaded on each call: 32x32 on screens wider than 320 pixels,
        /// 16x16 otherwise.
        /// </summary>
        private void SetNotifyIcon()
        {
            if (ConfigManager.ShowTaskbarIcon)
            {
                if (Screen.PrimaryScreen.Bounds.Width > 320)
                {
                    NI.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.icon_32x32.ico"));
                }
                else
                {
                    NI.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.icon_16x16.ico"));
                }
                NI.Visible = true;
            }
            else
            {
                NI.Visible = false;
            }
        }

        private delegate void DelegateRefreshing(int channelIndex);
        private DelegateRefreshing dRefreshing;
        /// <summary>
        /// Raised on the refresher thread. The call is forwarded to the UI thread with the channel
        /// index boxed in an object array.
        /// </summary>
        public void DataManager_Refreshing(int channelIndex)
        {
            // Invoke is synchronous, so the refresher thread waits here until Refreshing has
            // finished on the UI thread.
            this.Invoke(dRefreshing, new object[] { channelIndex });
        }
        /// <summary>
        /// Disables MI_action while a channel refreshes and names that channel in the status line.
        /// A null channel or any exception leaves the UI unchanged.
        /// </summary>
        public void Refreshing(int channelIndex)
        {
            try
            {
                Channel c = DataManager.Channel_Get(channelIndex);
                if (c != null)
                {
                    this.MI_action.Enabled = false;
                    SB.Text = LanguageManager.GetText("Refreshing") + " " + c.Title;
                }
            }
            catch (Exception) { }
        }

        private delegate void DelegateRefreshingDone();
        private DelegateRefreshingDone dRefreshingDone;
        public void DataManager_RefreshingDone()
        {
            // Blocks the refresher until RefreshingDone has completed its full Refresh.
            this.Invoke(dRefreshingDone);
        }
        /// <summary>
        /// Enables MI_action again and rebuilds the whole view, so counts and items from the
        /// refresh appear; exceptions are swallowed.
        /// </summary>
        public void RefreshingDone()
        {
            try
            {
                this.MI_action.Enabled = true;
                this.Refresh();
            }
            catch (Exception) { }
        }

        private delegate void DelegateRefreshingFailed(Exception e);
        private DelegateRefreshingFailed dRefreshingFailed;
        public void DataManager_RefreshingFailed(Exception e)
        {
            // The exception travels to the UI thread as the single element of the argument array.
            this.Invoke(dRefreshingFailed, new object[] { e });
        }
        /// <summary>
        /// Enables MI_action again and shows the exception's full ToString text in the status line.
        /// </summary>
        public void RefreshingFailed(Exception e)
        {
            try
            {
                this.MI_action.Enabled = true;
                SB.Text = LanguageManager.GetText("Refresh failed!") + " " + e.ToString();
            }
            catch (Exception) { }
        }
        #endregion

        // Interface Update																												
        #region Interface_update
        /// <summary>
        /// Fill the interface with the current data
        /// </summary>
        public override void Refresh()
        {
            // Setting CB_channel.SelectedIndex below raises SelectedValueChanged, whose handler
            // calls Refresh again; while isRefreshing is true that nested call skips the rebuild
            // and only reaches base.Refresh.
            if (!isRefreshing)
            {
                isRefreshing = true;
                // Crap at the old position because the tv index is refreshed																	
                int channelOldIndex = CB_channel.SelectedIndex;

                // Fill Channel Combobox with new channels
                CB_channel.SuspendLayout();
                // Clearing the items drops the selection, which is why the old index is read
                // beforehand.
                CB_channel.Items.Clear();

                for (int i = 0; i < DataManager.Channel_Count; i++)
                {
                    Channel tmpCh = DataManager.Channel_Get(i);

                    // Channels with unread items show "Title (unread/total)", e.g. 4 unread of 25
                    // items gives "Tech (4/25)"; others show the title only.
                    if (tmpCh.UnreadItemsAvailable)
                    {
                        CB_channel.Items.Add(
                            DataManager.Channel_Get(i).Title +
                            " (" +
                            tmpCh.UnreadItemsCount +
                            "/" +
                            tmpCh.Items.Count +
                            ")");
                    }
                    else
                    {
                        CB_channel.Items.Add(DataManager.Channel_Get(i).Title);
                    }
                }
                // The old index is kept while it is still valid. Example: with index 2 selected
                // and a channel removed, only indexes 0 and 1 remain, so 2 is out of range and
                // index 0 is selected; with no channels nothing is selected.
                if (channelOldIndex >= 0 && channelOldIndex < CB_channel.Items.Count)
                    CB_channel.SelectedIndex = channelOldIndex;
                else
                {
                    if (CB_channel.Items.Count > 0)
                        CB_channel.SelectedIndex = 0;
                }
                CB_channel.ResumeLayout();

                if (CB_channel.Items.Count > 0)
                {
                    // Refresh LB
                    Channel c = DataManager.Channel_Get(CB_channel.SelectedIndex);
                    if (c == null) // When starting with a new empty channel we have a problem
                    {
                        CB_channel.SelectedIndex = 0;
                        c = DataManager.Channel_Get(CB_channel.SelectedIndex);
                    }

                    // This is read before LB.Items.Clear(), so the item the user had selected
                    // stays selected after the redraw.
                    int favoriteListBoxIndex = LB.SelectedIndex;

                    // BeginUpdate and EndUpdate bracket the refill so the list is drawn once at
                    // the end.
                    LB.BeginUpdate();
                    LB.Items.Clear();

                    // Read items get image 1 and a regular font. Unread new items get bold and
                    // image 2, unread older items get bold and image 0, and a new item that is
                    // already read stays regular with image 1.
                    for (int i = 0; i < c.Items.Count; i++)
                    {
                        Item tmpItem = (Item)c.Items[i];
                        ListItem newListItem = new ListItem();
                        newListItem.Text = tmpItem.Title; LB.Items.Add(newListItem);
                        newListItem.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
                        newListItem.ImageIndex = 1;
                        if (tmpItem.IsNewItem)
                        {
                            if (tmpItem.IsUnread)
                            {
                                newListItem.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
                                newListItem.ImageIndex = 2;
                            }
                        }
                        else
                        {
                            if (tmpItem.IsUnread)
                            {
                                newListItem.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
                                newListItem.ImageIndex = 0;
                            }
                        }
                    }

                    // If the index is out of range, 0 is selected; an empty channel selects nothing.
                    if (favoriteListBoxIndex >= 0 && favoriteListBoxIndex < LB.Items.Count)
                        LB.SelectedIndex = favoriteListBoxIndex;
                    else if (LB.Items.Count > 0)
                        LB.SelectedIndex = 0;

                    // Redrawing happens here, after both the rows and the selection are set.
                    LB.EndUpdate();

                    // The status line is reset in both branches so it always matches the combo
                    // selection that was just set.
                    ResetStatusBar();
                }
                else
                {
                    LB.BeginUpdate();
                    LB.Items.Clear();
                    LB.EndUpdate();

                    ResetStatusBar();
                }
                // Focus goes back to the list after each rebuild so Return reaches LB_KeyDown.
                this.LB.Focus();
                isRefreshing = false;
            }
            // Runs on every call, including nested calls that skipped the rebuild.
            base.Refresh();
        }
        #endregion

        // Handler ---------------------------------------------------------------------
        #region Handler
        /// <summary> FeedChaser ShortCuts </summary>
        private void FeedChaser_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Up, Down and Return do nothing here. Left and Right move the channel selection one
            // step within 0 to Count - 1, and the change raises SelectedValueChanged, which calls
            // Refresh.
            if (e.KeyCode == System.Windows.Forms.Keys.Up)
            {

            }
            if (e.KeyCode == System.Windows.Forms.Keys.Down)
            {

            }
            if (e.KeyCode == System.Windows.Forms.Keys.Left)
            {
                if (CB_channel.SelectedIndex > 0) CB_channel.SelectedIndex--;
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Right)
            {
                if (CB_channel.SelectedIndex < CB_channel.Items.Count - 1) CB_channel.SelectedIndex++;
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {

            }
        }
        /// <summary> Update current Channel </summary>
        private void MI_action_Click(object sender, System.EventArgs e)
        {
            // Needs both a channel and an item selected. It only sets the channel's
            // ManualRefreshNow flag; the Refresh call that follows redraws the data as it
            // currently stands.
            if (CB_channel.SelectedIndex >= 0 && LB.SelectedIndex >= 0)
            {
                Channel c = DataManager.Channel_Get(CB_channel.SelectedIndex);
                if (c != null)
                {
                    c.ManualRefreshNow = true;
                    Refresh();
                }
            }
        }

        /// <summary> Add/Edit channel </summary>
        private void MI_channels_edit_Click(object sender, System.EventArgs e)
        {
            // Same precondition as MI_action_Click; passing the channel index opens the dialog in
            // edit mode, while MI_channels_add_Click uses the parameterless constructor.
            if (CB_channel.SelectedIndex < 0 || LB.SelectedIndex < 0) return;
            new ChannelAddEditForm(CB_channel.SelectedIndex).ShowDialog();
            Refresh();
        }

        /// <summary> Quit FeedChaser </summary>
        private void MI_exit_Click(object sender, System.EventArgs e)
        {
            // Close raises Closed, so shutdown and saving happen in FeedChaser_Closed.
            Close();
        }

        private void NI_Click(object sender, System.EventArgs e)
        {
            this.Activate();
        }

        /// <summary> LB ShortCuts </summary>
        private void LB_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Return on the list opens the selected item, the same as a tap in LB_Click.
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                this.ShowCurrentItem();
            }
        }

        /// <summary>
        /// Channel at the combo's selected index; callers test the result against null before using
        /// it.
        /// </summary>
        private Channel CurrentChannel
        {
            get
            {
                return DataManager.Channel_Get(CB_channel.SelectedIndex);
            }
        }

        /// <summary>
        /// Returns null unless both a channel and an item are selected; otherwise it indexes the
        /// channel's Items with LB's index, which relies on Refresh adding rows in Items order.
        /// </summary>
        private Item CurrentItem
        {
            get
            {
                if (CB_channel.SelectedIndex >= 0 && LB.SelectedIndex >= 0)
                {
                    return (Item)CurrentChannel.Items[LB.SelectedIndex];
                }
                else return null;
            }
        }

        /// <summary> Statusbar </summary>
        private void ResetStatusBar()
        {
            // Builds "time, N Items[, N New][, N Unread]", with the date in front only when the
            // last refresh wasn't today, e.g. "14:05, 20 Items, 3 New, 5 Unread". A channel that
            // was never refreshed gets its own text, and no channel gives the welcome line with
            // the version.
            if (CurrentChannel != null)
            {
                if (CurrentChannel.AtLeastOneRefresh)
                {
                    string text = "";

                    if (CurrentChannel.LastRefresh.Date == System.DateTime.Today)
                        text += CurrentChannel.LastRefresh.ToShortTimeString();
                    else
                        text += CurrentChannel.LastRefresh.ToShortDateString() + " " + CurrentChannel.LastRefresh.ToShortTimeString();

                    text += ", " + CurrentChannel.Items.Count + " " + LanguageManager.GetText("Items");

                    if (CurrentChannel.NewItemsAvailable) text += ", " + CurrentChannel.NewItemsCount + " " + LanguageManager.GetText("New");
                    if (CurrentChannel.UnreadItemsAvailable) text += ", " + CurrentChannel.UnreadItemsCount + " " + LanguageManager.GetText("Unread");

                    SB.Text = text;
                }
                else
                {
                    SB.Text = LanguageManager.GetText("Never refreshed");
                }
            }
            else
            {
                SB.Text = LanguageManager.GetText("Welcome to") + " Lumenfield FeedChaser " + ConfigManager.VersionShort;
            }
        }

        private void CMI_resetnewitems_Click(object sender, System.EventArgs e)
        {
            // Marks every item of the current channel read, then redraws so bold fonts and counts
            // update.
            if (CurrentChannel != null)
            {
                CurrentChannel.MarkAllRead();
                Refresh();
            }
        }

        private void MI_channels_remove_Click(object sender, System.EventArgs e)
        {
            // The default button is No (Button2), so pressing Enter doesn't remove anything.
            DialogResult result = MessageBox.Show(LanguageManager.GetText("Do you really want to remove this channel?"), LanguageManager.GetText("Are you sure?"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                // Removes the combo's selected index; the following Refresh reselects a valid
                // index as described there.
                DataManager.Channel_Remove(CB_channel.SelectedIndex);
                Refresh();
            }
        }

        private void CMI_markunread_Click(object sender, System.EventArgs e)
        {
            // CurrentItem is evaluated twice, and each read recomputes it from the current
            // selections.
            if (CurrentItem != null)
            {
                CurrentItem.IsUnread = true;
                Refresh();
            }
        }

        /// <summary> Clicked on notification </summary>
        private void NO_ResponseSubmitted(object sender, Microsoft.WindowsCE.Forms.ResponseSubmittedEventArgs e)
        {
            // Jumps to the channel from the latest new-item event while that index still exists;
            // setting SelectedIndex triggers Refresh through SelectedValueChanged. The value is
            // reset to -1 so a later response doesn't jump again.
            if (lastNewItemChannelIndex >= 0 && lastNewItemChannelIndex < CB_channel.Items.Count)
                CB_channel.SelectedIndex = lastNewItemChannelIndex;
            lastNewItemChannelIndex = -1;

            if (LED.Count >= 0) LED.SetLedStatus(0, 0);
            // Activate raises Activated, whose handler hides the bubble.
            Activate();
        }

        /// <summary>
        /// Because Refresh sets SelectedIndex itself, this handler can also run during a rebuild;
        /// the nested Refresh then stops at the isRefreshing guard, while the demo message is still
        /// shown for an unregistered copy.
        /// </summary>
        private void CB_channel_SelectedValueChanged(object sender, System.EventArgs e)
        {
            if (!ConfigManager.IsRegistered) ShowUnregisteredMessage();
            Refresh();
        }

        private void MI_channels_refreshall_Click(object sender, System.EventArgs e)
        {
            // Only flags every channel; the view updates later through the refresher's Refreshing
            // and RefreshingDone events.
            for (int i = 0; i < DataManager.Channel_Count; i++) DataManager.Channel_Get(i).ManualRefreshNow = true;
        }

        /// <summary>
        /// The viewer receives both indexes, is disposed after the modal dialog closes, and Refresh
        /// then shows any change it made to the data.
        /// </summary>
        private void ShowCurrentItem()
        {
            if (CB_channel.SelectedIndex < 0 || LB.SelectedIndex < 0) return;
            ItemViewerForm viewer = new ItemViewerForm(CB_channel.SelectedIndex, LB.SelectedIndex);
            viewer.ShowDialog();
            viewer.Dispose();
            Refresh();
        }

        private void LB_Click(object sender, System.EventArgs e)
        {
            this.ShowCurrentItem();
        }

        private void MI_channels_frompredefinedlinst_Click(object sender, EventArgs e)
        {
            new FeedTreeViewerForm().ShowDialog();
            Refresh();
        }

        /// <summary> FeedChaser closed </summary>
        private void FeedChaser_Closed(object sender, System.EventArgs e)
        {
            // The tray icon is hidden first, and the refresher is stopped before configuration and
            // database are saved.
            NI.Visible = false;

            DataManager.StopRefresherThread();
            ConfigManager.SaveConfigData();
            DataManager.SaveDatabase();

            DataManager.Cleanup();

            // Ends the application's message loop after all saving and cleanup have finished.
            Application.Exit();
        }

        private void MI_channels_add_Click(object sender, System.EventArgs e)
        {
            // After the modal add dialog closes, Refresh shows any channel it added.
            new ChannelAddEditForm().ShowDialog();
            Refresh();
        }

        private void CMI_toemail_Click(object sender, EventArgs e)
        {
            if (CurrentItem != null)
            {
                // Uses only the first mail account. With no account nothing happens and no message
                // is shown, any exception is swallowed, and the session is disposed either way.
                // The body holds channel title and description, then "--" with the item title, the
                // item description, the link and a signature.
                InTheHand.WindowsMobile.PocketOutlook.OutlookSession os = new InTheHand.WindowsMobile.PocketOutlook.OutlookSession();
                try
                {
                    InTheHand.WindowsMobile.PocketOutlook.EmailAccountCollection ec = os.EmailAccounts;
                    if (ec.Count > 0)
                    {
                        InTheHand.WindowsMobile.PocketOutlook.MessagingApplication.DisplayComposeForm(
                            ec[0].Name,
                            "",
                            CurrentItem.Title,
                                CurrentChannel.Title + "\r\n" +
                                CurrentChannel.Description + "\r\n" +
                                "--" + CurrentItem.Title + "\r\n" +
                                CurrentItem.Description + "\r\n\r\n" +
                                CurrentItem.Link + "\r\n\r\n" +
                                "--" + "\r\n" +
                                "Lumenfield FeedChaser"
                            );
                    }
                    ec.Dispose();
                }
                catch (Exception) { }
                os.Dispose();
            }
            else
                MessageBox.Show(LanguageManager.GetText("Please select a channel and an entry first!"), LanguageManager.GetText("No entry selected!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        public void Minimize()
        {
            // The window is looked up by the form's caption, so this relies on Text matching the
            // window title; the handle is then passed to ShowWindow with 6.
            IntPtr hwnd = FindWindow(null, this.Text);
            ShowWindow(hwnd, 6);
        }
        private void MI_minimize_Click(object sender, EventArgs e)
        {
            this.Minimize();
        }

        /// <summary>
        /// Loads the product image for the screen width, then builds the about form with one of two
        /// sets of registration arguments, depending on ConfigManager.IsRegistered.
        /// </summary>
        private void MI_about_Click(object sender, EventArgs e)
        {
            Image img;
            if (Screen.PrimaryScreen.Bounds.Width > 320)
            {
                img = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.producticon_VGA.gif"));
            }
            else
            {
                img = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._graphics.producticon_QVGA.gif"));
            }

            AboutForm about;
            if (ConfigManager.IsRegistered)
                about = new MASPware.Windows.Forms.AboutForm("FeedChaser", ConfigManager.VersionLong, img, ConfigManager.version_custom, "121212", null, ConfigManager.LanguageID, ConfigManager.Ownername);
            else
                about = new MASPware.Windows.Forms.AboutForm("FeedChaser", ConfigManager.VersionLong, img, ConfigManager.version_custom, ConfigManager.prodid_PL, ConfigManager.RPN, ConfigManager.LanguageID, ConfigManager.Ownername);


            about.ShowDialog();
            this.Activate(); // Because Widescreen HTC devices don't like this ;-)
            // A non-empty RegCode from the dialog is stored in ConfigManager.Regcode; an empty one
            // leaves the stored code unchanged.
            if (about.RegCode.Length > 0)
            {
                ConfigManager.Regcode = about.RegCode;
            }
        }

        private void MI_cleardb_Click(object sender, EventArgs e)
        {
            // No is the default button, so the clear only runs on an explicit Yes.
            DialogResult result = MessageBox.Show(LanguageManager.GetText("Do you really want to delete all database entries?"), LanguageManager.GetText("Caution!"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                DataManager.ClearDatabase();
                Refresh();
            }
        }

        private void MI_deleteallchannel_Click(object sender, EventArgs e)
        {
            // Same confirmation pattern as MI_cleardb_Click, defaulting to No.
            DialogResult result = MessageBox.Show(LanguageManager.GetText("Do you really want to delete all channels including all entries?"), LanguageManager.GetText("Caution!"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                DataManager.ClearChannels();
                Refresh();
            }
        }

        private void FeedChaser_Activated(object sender, EventArgs e)
        {
            // Any activation, from the tray icon, a bubble response or normal switching, hides the
            // notification bubble.
            this.NO.Visible = false;
        }

        private void MI_settingsgeneral_Click(object sender, EventArgs e)
        {
            // The dialog result is ignored: configuration is saved and the tray icon is set again
            // in every case, since ShowTaskbarIcon may have changed.
            new SettingsForm().ShowDialog();
            ConfigManager.SaveConfigData();
            SetNotifyIcon();
            Refresh();
        }

        private void MI_language_Click(object sender, EventArgs e)
        {
            // Same chooser as on first start; afterwards the menus are localized again, the choice
            // is saved and the view is rebuilt.
            LanguageChooserDialog lcd = new LanguageChooserDialog(ConfigManager.version_custom);
            lcd.ShowDialog();
            ConfigManager.LanguageID = lcd.SelectedLanguage;
            lcd.Dispose();

            LocalizeForm();
            ConfigManager.SaveConfigData();
            SetNotifyIcon();
            Refresh();
        }

        private void FeedChaser_Load(object sender, EventArgs e)
        {
            // Load fires when the form is first shown, after the constructor, so the start sound
            // plays only after the splash screen has closed.
            if (ConfigManager.startsound)
            {
                MASPware.Sound s = new MASPware.Sound(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM._sounds.Start.wav"));
                s.Play();
            }
        }
        #endregion	
        /// <summary>
        /// Re-entry guard for Refresh. The callers shown here reach Refresh on the UI thread, with
        /// the refresher's callbacks coming through Invoke.
        /// </summary>
        private bool isRefreshing = false;
    }
}
