/*
 * Drives the main FeedChaser window end to end. One test launches the whole program through its
 * non-public entry point, then checks the owner and language it reads at start and what exit
 * leaves on disk. The channel tests seed channels straight into DataManager, open the window and
 * call its private menu and key handlers by name. Prompts are answered ahead of the action with
 * Answer, and asynchronous work such as refreshes is awaited by Pump polling a condition. The
 * shared DataManager and ConfigManager state links the window, the refresher and the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FeedChaser_core;
using FeedChaser_WM;
using Microsoft.Win32;
using OpenNETCF.Windows.Forms;
using Xunit;

namespace FeedChaser.Tests
{
    /// <summary>
    /// Starts the real program on its own thread and watches it from a background task until the
    /// main window has opened, then closes that window so the program returns.
    /// </summary>
    public class StartAndExitTests : MainWindowTest
    {
        [Fact]
        public void Start_ReadsTheOwnerAsksForTheLanguageOpensTheWindowAndExitSaves()
        {
            // The owner name is stored as UTF-16 text followed by two zero bytes, a terminating
            // null character, in a binary registry value that the program reads at start.
            byte[] owner = Encoding.Unicode.GetBytes("Jane Tester").Concat(new byte[2]).ToArray();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("ControlPanel\\Owner"))
                key.SetValue("Owner", owner, RegistryValueKind.Binary);
            try
            {
                // This is set up before start so the language prompt gets the "Deutsch" reply; the
                // German menu and status checks below depend on it.
                Task<string> chooser = Answer("Deutsch");
                string menu = null, status = null;
                bool refresher = false;
                Task.Run(() =>
                {
                    // Polls every 100 ms until the window has been read; the three values are
                    // written on the UI thread inside Invoke, and the loop ends once menu is set.
                    while (menu == null)
                    {
                        Thread.Sleep(100);
                        // ToArray copies the open-form list, so it is not enumerated while the UI
                        // thread adds or removes forms.
                        foreach (FeedChaser_WM.FeedChaser main in Application.OpenForms.OfType<FeedChaser_WM.FeedChaser>().ToArray())
                            try
                            {
                                // Invoke runs the reads on the window's own thread; the catch
                                // drops failures from a window that is not ready or is already
                                // going away, and the loop simply tries again.
                                main.Invoke((MethodInvoker)delegate
                                {
                                    // Waits until the window is shown and at least one demo notice
                                    // has been raised, so start-up has finished before anything is
                                    // read.
                                    if (!main.Visible || DemoNotices.Count == 0) return;
                                    menu = main.Menu.MenuItems[1].Text;
                                    status = Field<Label>(main, "SB").Text;
                                    refresher = DataManager.RefresherRunning;
                                    // Closing the main form ends its message loop, which lets Main
                                    // return and the Join below succeed.
                                    main.Close();
                                });
                            }
                            catch (Exception) { }
                    }
                });
                // Main is private and static, so it is found by reflection and invoked with no
                // arguments.
                MethodInfo programMain = typeof(FeedChaser_WM.FeedChaser).Assembly.GetType("FeedChaser_WM.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                Thread thread = new Thread(() => programMain.Invoke(null, null));
                thread.Start();
                // Allows the whole start-and-exit cycle at most 60 seconds, so a hang fails here
                // instead of blocking the run.
                Assert.True(thread.Join(60000));

                Assert.NotNull(chooser.Result);
                Assert.Equal("Jane Tester", ConfigManager.Ownername);
                Assert.Equal("DE", ConfigManager.LanguageID);
                Assert.Equal("Menü", menu);
                Assert.StartsWith("Willkommen bei", status);
                // The refresher was running while the window was open and must have stopped after
                // exit.
                Assert.True(refresher);
                Assert.False(DataManager.RefresherRunning);
                // Exit writes the configuration file with its lang entry but must not leave a
                // database file behind.
                Assert.Contains("'lang';'0'", File.ReadAllText(Dir + "FeedChaser.cfg"));
                Assert.False(File.Exists(Dir + "FeedChaser.db"));
            }
            finally
            {
                // Removes the whole ControlPanel key, not just Owner, so the registry value does
                // not carry into other tests.
                Registry.CurrentUser.DeleteSubKeyTree("ControlPanel");
            }
        }
    }

    /// <summary>
    /// Each test seeds channels, opens the window and calls its private handlers; a local feed
    /// server supplies RSS where a real download is needed.
    /// </summary>
    public class ChannelMenuTests : MainWindowTest
    {
        private readonly FeedServer server = new FeedServer();

        /// <summary>
        /// The server is disposed before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Adds a channel directly to DataManager with its title taken from the last URL segment,
        /// so ".../a" gives "a" and combo box entries are predictable.
        /// </summary>
        private static Channel AddChannel(string url, params Item[] items)
        {
            Channel channel = new Channel(url) { Title = url.Substring(url.LastIndexOf('/') + 1) };
            channel.Items.AddRange(items);
            DataManager.Channel_Add(channel);
            return channel;
        }

        [Fact]
        public void Remove_AsksAndKeepsTheChannelOnNo()
        {
            AddChannel("http://feed.test/a");
            AddChannel("http://feed.test/b");
            Open();
            // Index 1 is the second channel, b, so the removal targets it.
            Control<ComboBox2>("CB_channel").SelectedIndex = 1;

            // A No answer must keep both channels; the later Yes removes only the selected b,
            // leaving a at index 0.
            Answer("No");
            Click(Window, "MI_channels_remove_Click");
            Assert.Equal(2, DataManager.Channel_Count);

            Answer("Yes");
            Click(Window, "MI_channels_remove_Click");
            Assert.Equal("http://feed.test/a", DataManager.Channel_Get(0).URL);
            Assert.Equal(1, DataManager.Channel_Count);
        }

        [Fact]
        public void ClearDatabaseDropsItemsAndDeleteAllDropsChannels()
        {
            AddChannel("http://feed.test/a", new Item { Title = "x" });
            AddChannel("http://feed.test/b", new Item { Title = "y" });
            Open();

            // Clearing the database empties every channel's items but keeps the channels; deleting
            // all channels then also empties the combo box.
            Answer("Yes");
            Click(Window, "MI_cleardb_Click");
            Assert.Equal(2, DataManager.Channel_Count);
            Assert.Empty(DataManager.Channel_Get(0).Items);
            Assert.Empty(DataManager.Channel_Get(1).Items);

            Answer("Yes");
            Click(Window, "MI_deleteallchannel_Click");
            Assert.Equal(0, DataManager.Channel_Count);
            Assert.Empty(Control<ComboBox2>("CB_channel").Items);
        }

        [Fact]
        public void Refresh_DownloadsTheSelectedChannelAndShowsTheCounts()
        {
            server.Body = FeedServer.Rss("One", "1", "Two", "2");
            Channel channel = AddChannel(server.Url + "mine", new Item { Title = "Old" });
            Channel broken = AddChannel("http://127.0.0.1:1/broken", new Item { Title = "Old" });
            Open();
            Label status = Control<Label>("SB");
            string refreshing = null;
            // Captures the status text at the moment the refresh starts, so "Refreshing mine" can
            // be checked after the counts have replaced it.
            DataManager.Refreshing += id => refreshing = status.Text;

            Click(Window, "MI_action_Click");
            // Waits for the refresh to finish; afterwards the stored "Old" item is gone and the
            // feed's two items remain, both new and unread.
            Assert.True(Pump(() => channel.AtLeastOneRefresh && status.Text.Contains("Items")));
            Assert.Equal("Refreshing mine", refreshing);
            Assert.Equal("Test feed", channel.Title);
            Assert.EndsWith(", 2 Items, 2 New, 2 Unread", status.Text);
            // Combo entries show unread over total after the title taken from the feed, here 2 of
            // 2.
            Assert.Equal("Test feed (2/2)", Control<ComboBox2>("CB_channel").Items[0]);

            Control<ComboBox2>("CB_channel").SelectedIndex = 1;
            Click(Window, "MI_action_Click");
            // The second channel's download fails, so the status reports the failure and the
            // channel never counts as refreshed.
            Assert.True(Pump(() => status.Text.StartsWith("Refresh failed!")));
            Assert.False(broken.AtLeastOneRefresh);
        }

        [Fact]
        public void RefreshAll_RefreshesEveryChannel()
        {
            server.Body = FeedServer.Rss("One", "1");
            Channel a = AddChannel(server.Url + "a");
            Channel b = AddChannel(server.Url + "b");
            Open();
            Click(Window, "MI_channels_refreshall_Click");
            // One click must refresh both channels, and b ends with exactly the feed's single
            // item.
            Assert.True(Pump(() => a.AtLeastOneRefresh && b.AtLeastOneRefresh));
            Assert.Single(b.Items);
        }

        [Fact]
        public void NewItems_RaiseTheNoticeAndViewSelectsTheChannel()
        {
            // Effect sounds are switched on so the new-item path runs with them enabled.
            ConfigManager.EffectSounds = true;
            server.Body = FeedServer.Rss("One", "1", "Two", "2");
            AddChannel(server.Url + "quiet", new Item { Title = "Old" });
            Channel loud = AddChannel(server.Url + "loud");
            // Only loud asks for notification, so the notice that appears comes from it.
            loud.NotifyOnNew = true;
            Open();
            Microsoft.WindowsCE.Forms.Notification notice = Control<Microsoft.WindowsCE.Forms.Notification>("NO");

            // Setting ManualRefreshNow hands the refresh to the background refresher; the notice
            // can take a while, hence the 20 second limit.
            loud.ManualRefreshNow = true;
            Assert.True(Pump(() => notice.Visible, 20000));
            Assert.Contains("Test feed (2/2)<br>", notice.Text);
            Assert.Contains("value='View'", notice.Text);
            Assert.Equal("New items arrived!", Control<Label>("SB").Text);

            // Answering View on the notice selects loud, index 1 in the combo box, and hides the
            // notice.
            Task<string> view = Answer("View");
            Assert.True(Pump(() => view.IsCompleted && Control<ComboBox2>("CB_channel").SelectedIndex == 1));
            Assert.False(notice.Visible);
        }

        [Fact]
        public void Browse_ShowsCountsIconsAndStatusAndStepsThroughChannels()
        {
            Channel a = AddChannel("http://feed.test/a", new Item { Title = "unread" }, new Item { Title = "read", IsUnread = false }, new Item { Title = "new", IsNewItem = true });
            AddChannel("http://feed.test/b");
            Open();
            ComboBox2 channels = Control<ComboBox2>("CB_channel");
            ListBox2 list = Control<ListBox2>("LB");

            // a has three items and two of them are unread, the default one and the new one, shown
            // as (2/3); b has no items and shows only its title.
            Assert.Equal(new[] { "a (2/3)", "b" }, channels.Items.Cast<string>());
            ListItem[] rows = list.Items.Cast<ListItem>().ToArray();
            Assert.Equal(new[] { "unread", "read", "new" }, rows.Select(r => r.Text));
            // Icon 0 marks unread, 1 read and 2 new; unread and new rows are drawn bold.
            Assert.Equal(new[] { 0, 1, 2 }, rows.Select(r => r.ImageIndex));
            Assert.Equal(new[] { true, false, true }, rows.Select(r => r.Font.Bold));
            // A channel whose LastRefresh was never set reports that it was never refreshed.
            Assert.Equal("Never refreshed", Control<Label>("SB").Text);

            int notices = DemoNotices.Count;
            // Right moves to the next channel, clears the item list and its selection and raises a
            // demo notice; a second Right at the last channel stays put.
            Call(Window, "FeedChaser_KeyDown", Window, new KeyEventArgs(Keys.Right));
            Assert.Equal(1, channels.SelectedIndex);
            Assert.Empty(list.Items);
            Assert.Equal(-1, list.SelectedIndex);
            Assert.True(DemoNotices.Count > notices);
            Call(Window, "FeedChaser_KeyDown", Window, new KeyEventArgs(Keys.Right));
            Assert.Equal(1, channels.SelectedIndex);
            Call(Window, "FeedChaser_KeyDown", Window, new KeyEventArgs(Keys.Left));
            Assert.Equal(0, channels.SelectedIndex);

            // Once LastRefresh is set, Refresh rebuilds the status as time, item total, new count
            // and unread count, which for a are 3, 1 and 2.
            a.LastRefresh = DateTime.Now;
            Window.Refresh();
            Assert.Equal(a.LastRefresh.ToShortTimeString() + ", 3 Items, 1 New, 2 Unread", Control<Label>("SB").Text);
        }

        [Fact]
        public void ViewItem_ShowsThePageMarksItReadAndStepsWithBeepsAtTheEnds()
        {
            Channel channel = AddChannel("http://feed.test/c",
                new Item { Title = "First", Description = "<p>one</p>", Link = "http://feed.test/1" },
                new Item { Title = "Second", Description = "two", EnclosureURL = "http://feed.test/a.mp3", EnclosureType = "audio/mpeg", EnclosureLength = 99 });
            channel.Description = "About <b>c</b>";
            Open();
            // An item must be selected so that Return opens it.
            Control<ListBox2>("LB").SelectedIndex = 0;
            string[] pages = new string[4];
            // The callback acts on forms as they open; for the viewer it reads current.html after
            // each step so the pages can be checked afterwards, then closes the viewer.
            OnForm(form =>
            {
                if (!(form is ItemViewerForm)) return null;
                pages[0] = File.ReadAllText(Dir + "current.html");
                Click(form, "MI_next_Click");
                pages[1] = File.ReadAllText(Dir + "current.html");
                Click(form, "MI_next_Click");
                pages[2] = File.ReadAllText(Dir + "current.html");
                Click(form, "MI_previous_Click");
                Click(form, "MI_previous_Click");
                pages[3] = File.ReadAllText(Dir + "current.html");
                form.Close();
                return "done";
            });
            // Return on the list opens the viewer; the assertions below rely on the callback
            // having finished when this call returns.
            Call(Window, "LB_KeyDown", Window, new KeyEventArgs(Keys.Return));

            Assert.Contains("<b>c</b>", pages[0]);
            // The channel title is inserted as markup, but its description is HTML-escaped inside
            // italics, while item descriptions go in unchanged.
            Assert.Contains("<i>About &lt;b&gt;c&lt;/b&gt;</i>", pages[0]);
            Assert.Contains("[1/2]", pages[0]);
            Assert.Contains("<b>First</b><br><p>one</p>", pages[0]);
            Assert.Contains("<a href='http://feed.test/1'>More online...</a>", pages[0]);
            // Next on the last item stays on [2/2] and two Previous steps stop at [1/2], so paging
            // never passes either end.
            Assert.Contains("[2/2]", pages[1]);
            Assert.Contains("Download (audio/mpeg)<br>[99bytes]", pages[1]);
            Assert.Contains("[2/2]", pages[2]);
            Assert.Contains("[1/2]", pages[3]);
            // Viewing both items marks both read, so the combo entry drops its counts and shows
            // only "c".
            Assert.Equal(0, channel.UnreadItemsCount);
            Assert.Equal("c", Control<ComboBox2>("CB_channel").Items[0]);
        }

        [Fact]
        public void MarkUnreadAndMarkAllRead_ChangeStateAndRedraw()
        {
            Channel channel = AddChannel("http://feed.test/d", new Item { Title = "x", IsUnread = false }, new Item { Title = "y" });
            Open();
            ListBox2 list = Control<ListBox2>("LB");
            list.SelectedIndex = 0;
            // Marks the read item x unread again, which must also redraw its row in bold.
            Click(Window, "CMI_markunread_Click");
            Assert.True(((Item)channel.Items[0]).IsUnread);
            Assert.True(((ListItem)list.Items[0]).Font.Bold);

            // Marks every item read, so all rows then show icon 1, the read icon.
            Click(Window, "CMI_resetnewitems_Click");
            Assert.Equal(0, channel.UnreadItemsCount);
            Assert.All(list.Items.Cast<ListItem>(), row => Assert.Equal(1, row.ImageIndex));
        }

        [Fact]
        public void SendByEmail_OpensTheComposeFormOrWarnsWithoutAnItem()
        {
            Open();
            // The predicate makes this answer apply only to the warning shown when no item is
            // selected.
            Task<string> warning = Answer("OK", text => text == LanguageManager.GetText("Please select a channel and an entry first!"));
            Click(Window, "CMI_toemail_Click");
            Assert.True(Pump(() => warning.IsCompleted));
            Assert.NotNull(warning.Result);
            // The window is disposed so that Open builds a fresh one that sees the newly added
            // channel.
            Window.Dispose();

            Channel channel = AddChannel("http://feed.test/e", new Item { Title = "Story", Description = "Body text", Link = "http://feed.test/story" });
            channel.Description = "Channel text";
            Open();
            Click(Window, "CMI_toemail_Click");
            Form compose = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Compose");
            Func<string, string> box = name => Controls(compose).OfType<TextBox>().Single(t => t.Name == name).Text;
            Assert.Equal(Environment.UserName, box("From"));
            Assert.Equal("Story", box("Subject"));
            // The body holds the channel title and description, then "--" with the item title, its
            // description, a blank line, the link and a closing signature.
            Assert.Equal("e\r\nChannel text\r\n--Story\r\nBody text\r\n\r\nhttp://feed.test/story\r\n\r\n--\r\nLumenfield FeedChaser", box("Body"));
        }

        [Fact]
        public void Minimize_FindsTheMainWindowAndIconifiesIt()
        {
            Open();
            // The window must be findable by its caption; the minimize click itself is only
            // required not to throw.
            Assert.NotEqual(IntPtr.Zero, FeedChaser_WM.FeedChaser.FindWindow(null, Window.Text));
            Click(Window, "MI_minimize_Click");
        }
    }
}
