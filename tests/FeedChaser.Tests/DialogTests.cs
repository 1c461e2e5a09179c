/*
 * Drives the program's dialogs through reflection: private controls are found by field name, their
 * values set directly, and the save or menu handlers invoked as a click would. A menu click that
 * opens a dialog returns only after that dialog closes, so the work inside it is queued beforehand
 * with OnForm or Answer. These run on a background task and reach the window through Invoke. After
 * each dialog, the test checks what it left in DataManager, ConfigManager and the settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FeedChaser_core;
using FeedChaser_WM;
using Xunit;

namespace FeedChaser.Tests
{
    public class DialogTests : MainWindowTest
    {
        /// <summary>
        /// Ticking authentication must enable the user box, which is asserted before anything is
        /// typed. A null user leaves authentication off and both login boxes empty.
        /// </summary>
        private ChannelAddEditForm Fill(ChannelAddEditForm form, string url, int interval, bool notify, string user, string password)
        {
            form.Show();
            Field<TextBox>(form, "TB_url").Text = url;
            Field<ComboBox>(form, "CB_autorefresh").SelectedIndex = interval;
            Field<CheckBox>(form, "CHB_notifynew").CheckState = notify ? CheckState.Checked : CheckState.Unchecked;
            Field<CheckBox>(form, "CHB_authneeded").CheckState = user != null ? CheckState.Checked : CheckState.Unchecked;
            Assert.Equal(user != null, Field<TextBox>(form, "TB_user").Enabled);
            Field<TextBox>(form, "TB_user").Text = user ?? "";
            Field<TextBox>(form, "TB_pass").Text = password ?? "";
            Click(form, "MI_save_Click");
            return form;
        }

        [Fact]
        public void AddChannel_SavesUrlIntervalNotifyAndLoginOnceAndNothingWithoutUrl()
        {
            LanguageManager.LoadLocalizations();
            // The URL is trimmed on save, and list index 3 stores a 30-minute interval.
            Fill(new ChannelAddEditForm(), " http://feed.test/add ", 3, true, "reader", "pa55");
            Channel channel = DataManager.Channel_Get(0);
            Assert.Equal("http://feed.test/add", channel.URL);
            Assert.Equal(30, channel.Refresher);
            Assert.True(channel.NotifyOnNew);
            Assert.True(channel.AuthNeeded);
            Assert.Equal("reader", channel.AuthUser);
            Assert.Equal("pa55", channel.AuthPass);

            // A second add with the same URL is ignored rather than overwriting the first
            // channel's interval, and a blank URL adds nothing.
            Fill(new ChannelAddEditForm(), "http://feed.test/add", 1, false, null, null);
            Fill(new ChannelAddEditForm(), "  ", 1, false, null, null);
            Assert.Equal(1, DataManager.Channel_Count);
            Assert.Equal(30, DataManager.Channel_Get(0).Refresher);
        }

        [Fact]
        public void EditChannel_OpensFilledAndAChangedUrlDropsTheItems()
        {
            LanguageManager.LoadLocalizations();
            Channel channel = new Channel("http://feed.test/old") { Refresher = 60, NotifyOnNew = true, AuthNeeded = true, AuthUser = "u", AuthPass = "p" };
            channel.Items.Add(new Item { Title = "x" });
            DataManager.Channel_Add(channel);

            // Passing an index opens the form in edit mode, filled from that channel. Its
            // 60-minute interval shows as list index 4.
            ChannelAddEditForm form = new ChannelAddEditForm(0);
            Assert.Equal("Edit channel", Field<MASPware.Windows.Forms.DialogHeader>(form, "DH").Text);
            Assert.Equal("http://feed.test/old", Field<TextBox>(form, "TB_url").Text);
            Assert.Equal(4, Field<ComboBox>(form, "CB_autorefresh").SelectedIndex);
            Assert.True(Field<CheckBox>(form, "CHB_notifynew").Checked);
            Assert.Equal("u", Field<TextBox>(form, "TB_user").Text);
            Assert.True(Field<TextBox>(form, "TB_pass").Enabled);

            // Saving with the URL unchanged keeps the items, and index 5 stores 90 minutes. A
            // later save with another URL changes the same channel object in place: it clears the
            // items, turns authentication off, and index 0 gives an interval of 0.
            Fill(form, "http://feed.test/old", 5, false, "u", "p");
            Assert.Single(channel.Items);
            Assert.Equal(90, channel.Refresher);
            Fill(new ChannelAddEditForm(0), "http://feed.test/new", 0, false, null, null);
            Assert.Equal("http://feed.test/new", channel.URL);
            Assert.Equal(0, channel.Refresher);
            Assert.False(channel.AuthNeeded);
            Assert.Empty(channel.Items);
            Assert.Equal(1, DataManager.Channel_Count);
        }

        [Fact]
        public void Catalogue_GroupsByLanguageAndTicksSubscribe()
        {
            // In German the tree first lists the user's own language, then an International node
            // with one subnode per other language.
            ConfigManager.MyLanguage = ConfigManager.Language.German;
            LanguageManager.LoadLocalizations();
            // Subscribing to a catalogue URL beforehand makes its node start ticked.
            DataManager.Channel_Add("http://www.heise.de/newsticker/heise.rdf");
            FeedTreeViewerForm form = new FeedTreeViewerForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "TV");

            Assert.Equal(new[] { "Deutsch", "International" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Englisch", "Spanisch", "Französisch" }, tree.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode itNews = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "IT-News");
            TreeNode heise = itNews.Nodes.Cast<TreeNode>().Single(n => n.Text == "Heise online");
            TreeNode golem = itNews.Nodes.Cast<TreeNode>().Single(n => n.Text == "Golem Network News");
            Assert.True(heise.Checked);
            Assert.False(golem.Checked);

            // Each node's Tag holds its catalogue Channel. Ticking a node subscribes to it and
            // unticking unsubscribes, so only the newly ticked channel remains.
            golem.Checked = true;
            Assert.True(DataManager.Channel_Exists((Channel)golem.Tag));
            heise.Checked = false;
            Assert.Equal(1, DataManager.Channel_Count);
            Assert.Equal("Golem Network News", DataManager.Channel_Get(0).Title);
        }

        [Fact]
        public void Settings_ApplyAtOnceAndAreSavedWhenTheDialogCloses()
        {
            ConfigManager.EffectSounds = true;
            Open();
            Assert.True(Control<OpenNETCF.Windows.Forms.NotifyIcon>("NI").Visible);
            string span = null;
            bool pickersOff = false;
            // Queued before the click, because the settings handler returns only after the dialog
            // closes. Returning null for every other window keeps the callback waiting for the
            // settings form.
            OnForm(form =>
            {
                if (!(form is SettingsForm)) return null;
                // The pickers start disabled because the restriction is off, and the sound box
                // mirrors EffectSounds.
                pickersOff = !Field<DateTimePicker>(form, "DTP_restrict_from").Enabled && Field<CheckBox>(form, "CHB_sounds").Checked;
                Field<CheckBox>(form, "CHB_sounds").CheckState = CheckState.Unchecked;
                Field<CheckBox>(form, "CHB_taskbaricon").CheckState = CheckState.Unchecked;
                Field<CheckBox>(form, "CHB_refresh_timerestricion").CheckState = CheckState.Checked;
                Field<DateTimePicker>(form, "DTP_restrict_from").Value = new DateTime(2000, 1, 1, 22, 0, 0);
                // The span from 22:00 to 6:30 crosses midnight, so the label reports 8 hours 30
                // minutes.
                Field<DateTimePicker>(form, "DTP_restrict_to").Value = new DateTime(2000, 1, 1, 6, 30, 0);
                span = Field<Label>(form, "LBL_restriction_TS").Text;
                form.Close();
                return "closed";
            });
            Click(Window, "MI_settingsgeneral_Click");

            Assert.True(pickersOff);
            Assert.Equal("[8:30h]", span);
            // The taskbar icon change reaches the main window at once. The file written on close
            // holds both times on the stored base day, with the end on the next day because 6:30
            // is earlier than 22:00.
            Assert.False(Control<OpenNETCF.Windows.Forms.NotifyIcon>("NI").Visible);
            string file = File.ReadAllText(Dir + "FeedChaser.cfg");
            Assert.Contains("'EffectSounds';'0'", file);
            Assert.Contains("'TaskbarIcon';'0'", file);
            Assert.Contains("'RestrictAutoRefresh';'1'", file);
            Assert.Contains("'AutoRefreshFROM';'19770727220000'", file);
            Assert.Contains("'AutoRefreshTO';'19770728063000'", file);
        }

        [Fact]
        public void ChangeLanguage_RelocalizesMenusAndDialogsAndSavesTheChoice()
        {
            Open();
            // Answer starts first because the language handler does not return until a choice is
            // made. It presses the button carrying the language's own name.
            Answer("Français");
            Click(Window, "MI_language_Click");
            Assert.Equal("FR", ConfigManager.LanguageID);
            Assert.Equal("Actualiser", Window.Menu.MenuItems[0].Text);
            Assert.Equal("Paramètres", Control<MenuItem>("MI_settings").Text);
            // French is stored as the number 2, and a dialog created afterwards is already in
            // French.
            Assert.Contains("'lang';'2'", File.ReadAllText(Dir + "FeedChaser.cfg"));
            Assert.Equal("Ajouter un canal", Field<MASPware.Windows.Forms.DialogHeader>(new ChannelAddEditForm(), "DH").Text);
        }

        [Fact]
        public void LanguageManager_TranslatesFromTheEmbeddedTable()
        {
            Assert.True(LanguageManager.LoadLocalizations());
            ConfigManager.MyLanguage = ConfigManager.Language.Dutch;
            // Text is looked up by its English wording. A phrase missing from the table, and every
            // phrase in English, comes back unchanged.
            Assert.Equal("Vernieuwen", LanguageManager.GetText("Refresh"));
            Assert.Equal("elke <X> minuten", LanguageManager.GetText("on every <X> minutes"));
            Assert.Equal("Not in the table", LanguageManager.GetText("Not in the table"));
            ConfigManager.MyLanguage = ConfigManager.Language.German;
            // Months count from 1 and weekdays from 0 with Sunday first, and an out-of-range month
            // gives "?". The <WEBSITE> placeholder is replaced by an address.
            Assert.Equal("Februar", LanguageManager.GetMonth(2));
            Assert.Equal("Sonntag", LanguageManager.GetDayOfWeek(0));
            Assert.Equal("?", LanguageManager.GetMonth(13));
            Assert.Equal("See http://reseller-de.example/34595", LanguageManager.GetText("See <WEBSITE>"));
            ConfigManager.MyLanguage = ConfigManager.Language.English;
            Assert.Equal("Refresh", LanguageManager.GetText("Refresh"));
        }

        [Fact]
        public void About_ShowsTheProductIdAndStoresATypedCode()
        {
            Open();
            string id = null;
            OnForm(form =>
            {
                if (!(form is MASPware.Windows.Forms.AboutForm)) return null;
                id = Field<Label>(form, "LBL_productid").Text;
                // Surrounding spaces are trimmed before the code is stored, and this arbitrary
                // code does not register.
                Field<TextBox>(form, "TB_regcode").Text = " 12345 ";
                form.Close();
                return "closed";
            });
            Click(Window, "MI_about_Click");
            Assert.Equal("Product ID: 34595", id);
            Assert.Equal("12345", ConfigManager.Regcode);
            Assert.False(ConfigManager.IsRegistered);
        }
    }
}
