/*
 * Tests Channel.Refresh against a local feed server: parsing of channel and item fields, which
 * items count as new or unread across refreshes, basic authentication, broken XML and local copies
 * of images. The last test runs DataManager's background refresher and checks how due, manual and
 * failing channels are treated under the ConfigManager auto-refresh window, counting failures and
 * arrivals through DataManager's events.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using FeedChaser_core;
using Xunit;

namespace FeedChaser.Tests
{
    public class RefreshTests : TestBase
    {
        private readonly FeedServer server = new FeedServer();

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        [Fact]
        public void Refresh_ParsesTheFeedAndMarksOnlyUnseenItemsNew()
        {
            server.Body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>Läuft</title><link>http://feed.test/</link><description>Über alles</description>"
                + "<image><title>Logo</title><link>http://logo.test/</link></image><enclosure url=\"http://feed.test/c.mp3\"/>"
                + "<item><title>Eins</title><link>http://feed.test/1</link><description>Grüße</description><pubDate>Sun, 13 Dec 2026 10:00:00 GMT</pubDate><enclosure url=\"http://feed.test/a.mp3\" type=\"audio/mpeg\" length=\"1234\"/></item>"
                + "<item><title>Zwei</title><link>http://feed.test/2</link><description>Text</description><enclosure url=\"http://feed.test/b.mp3\"/></item></channel></rss>";
            Channel channel = new Channel(server.Url);
            // Refresh returns null on success; parse errors come back as the returned exception,
            // while the authentication failure below is thrown instead.
            Assert.Null(channel.Refresh());

            Assert.Equal("Läuft", channel.Title);
            Assert.Equal("http://feed.test/", channel.Link);
            Assert.Equal("Über alles", channel.Description);
            Assert.True(channel.AtLeastOneRefresh);
            Assert.Equal(2, channel.NewItemsCount);
            Item first = (Item)channel.Items[0];
            Assert.Equal("Grüße", first.Description);
            // Compared in UTC so the check does not depend on the machine's time zone.
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), first.PubDate.ToUniversalTime());
            Assert.Equal("http://feed.test/a.mp3", first.EnclosureURL);
            Assert.Equal(1234, first.EnclosureLength);
            // The second item has no pubDate and a bare enclosure, so it keeps the defaults: no
            // date, an empty type and zero length.
            Assert.False(((Item)channel.Items[1]).HasPubDate);
            Assert.Equal("", ((Item)channel.Items[1]).EnclosureType);
            Assert.Equal(0, ((Item)channel.Items[1]).EnclosureLength);

            // Marks the first item read before the second refresh, to show that refreshing keeps
            // that state.
            first.IsUnread = false;
            server.Body = server.Body.Replace("</channel>", "<item><title>Drei</title><link>http://feed.test/3</link><description>Neu</description></item></channel>");
            Assert.Null(channel.Refresh());
            Assert.Equal(3, channel.Items.Count);
            // Only the added item is new; unread is 2 because the first item was read, leaving the
            // second item and the added one.
            Assert.Equal(1, channel.NewItemsCount);
            Assert.True(((Item)channel.Items[2]).IsNewItem);
            Assert.False(((Item)channel.Items[0]).IsUnread);
            Assert.Equal(2, channel.UnreadItemsCount);
        }

        [Fact]
        public void Refresh_SendsBasicAuthenticationWhenSet()
        {
            server.Body = FeedServer.Rss("Secret", "Body");
            server.RequireLogin("reader", "pa55");
            Channel channel = new Channel(server.Url);
            // Without credentials the server refuses the request, and the failure leaves the
            // channel unrefreshed.
            Assert.Throws<WebException>(() => channel.Refresh());
            Assert.False(channel.AtLeastOneRefresh);

            channel.AuthNeeded = true;
            channel.AuthUser = "reader";
            channel.AuthPass = "pa55";
            Assert.Null(channel.Refresh());
            Assert.Equal("Secret", ((Item)channel.Items[0]).Title);
        }

        [Fact]
        public void Refresh_ABrokenFeedKeepsTheStoredItems()
        {
            server.Body = FeedServer.Rss("Kept", "Body");
            Channel channel = new Channel(server.Url);
            channel.Refresh();
            DateTime refreshed = channel.LastRefresh;

            server.Body = "<?xml version=\"1.0\"?>\n<rss><channel><item><title>Cut";
            // The truncated feed comes back as an XmlException, while the stored item and
            // LastRefresh stay as they were.
            Assert.IsAssignableFrom<XmlException>(channel.Refresh());
            Assert.Equal(refreshed, channel.LastRefresh);
            Assert.Equal("Kept", ((Item)channel.Items.Cast<Item>().Single()).Title);

            server.Body = "<?xml version=\"1.0\"?>\n<rss><channel><item><title>Cut</item></channel></rss>";
            // Three failures in a row must not stop a later valid feed from refreshing.
            for (int i = 0; i < 3; i++) Assert.IsAssignableFrom<XmlException>(channel.Refresh());
            server.Body = FeedServer.Rss("Again", "Body");
            Assert.Null(channel.Refresh());
        }

        [Fact]
        public void Images_AreFetchedOnceIntoTheDataFolderOrRemoved()
        {
            string picture = server.Url + "pic.png";
            // The first picture is on the test server and can be fetched; the second points at an
            // address where the download fails.
            server.Body = FeedServer.Rss("Picture", "&lt;img src=\"" + picture + "\"&gt; caption", "Gone", "&lt;img src=\"http://127.0.0.1:1/gone.png\"&gt;");
            Channel channel = new Channel(server.Url);
            Assert.Null(channel.Refresh());
            string local = Directory.GetFiles(Dir, "img*.png").Single();
            // A fetched picture is saved in the data folder and its tag points at the local file;
            // a picture that cannot be fetched leaves its tag unchanged.
            Assert.Equal("<img src=\"file://" + local + "\"> caption", ((Item)channel.Items[0]).Description);
            Assert.Equal("<img src=\"http://127.0.0.1:1/gone.png\">", ((Item)channel.Items[1]).Description);
            Assert.Equal(3, server.Requests);

            channel.Refresh();
            // The second refresh raises the request count by two where the first raised it by
            // three, and the unchanged feed yields no new items.
            Assert.Equal(5, server.Requests);
            Assert.False(channel.NewItemsAvailable);

            // With image loading off, the src is emptied instead of fetched, and a repeat refresh
            // still finds nothing new.
            ConfigManager.LoadImages = false;
            Channel other = new Channel(server.Url + "other");
            other.Refresh();
            Assert.Equal("<img src=\"\"> caption", ((Item)other.Items[0]).Description);
            other.Refresh();
            Assert.False(other.NewItemsAvailable);
        }

        [Fact]
        public void Runner_RefreshesDueChannelsOnlyInsideTheAllowedWindow()
        {
            server.Body = FeedServer.Rss("Auto", "Body");
            // due has a refresh interval set and manual has none, so only due is a candidate for
            // scheduled refresh.
            Channel due = new Channel(server.Url + "due") { Refresher = 5 };
            Channel manual = new Channel(server.Url + "manual");
            DataManager.Channel_Add(due);
            DataManager.Channel_Add(manual);
            ConfigManager.RestrictAutoRefresh = true;
            // The allowed window starts an hour from now and lasts 30 minutes, so the current time
            // is outside it while the restriction is on.
            ConfigManager.AutoRefresh_From = new DateTime(1977, 7, 27).Add(DateTime.Now.AddHours(1).TimeOfDay);
            ConfigManager.AutoRefresh_To = ConfigManager.AutoRefresh_From.AddMinutes(30);

            int failures = 0, arrivals = 0;
            DataManager.RefreshingFailed += e => failures++;
            DataManager.NewItemArrived += id => arrivals++;
            DataManager.StartRefresherThread();
            // Gives the refresher thread time to run; due must still be unrefreshed because of the
            // window.
            System.Threading.Thread.Sleep(2500);
            Assert.False(due.AtLeastOneRefresh);

            // A manual request is served even outside the window, and the flag is cleared once it
            // has run.
            manual.ManualRefreshNow = true;
            Assert.True(Pump(() => manual.AtLeastOneRefresh));
            Assert.False(due.AtLeastOneRefresh);
            Assert.False(manual.ManualRefreshNow);

            ConfigManager.RestrictAutoRefresh = false;
            // Lifting the restriction lets the due channel refresh; neither successful refresh
            // counts as a failure or raises an arrival.
            Assert.True(Pump(() => due.AtLeastOneRefresh));
            Assert.Equal(0, failures);
            Assert.Equal(0, arrivals);

            server.Body = "<?xml version=\"1.0\"?>\n<rss><channel><item><title>Cut";
            // Adding a channel flagged for manual refresh makes the running refresher pick it up,
            // and the broken feed reports exactly one failure.
            DataManager.Channel_Add(new Channel(server.Url + "broken") { ManualRefreshNow = true });
            Assert.True(Pump(() => failures == 1));
            // A channel whose download fails adds at least one more failure.
            DataManager.Channel_Add(new Channel("http://127.0.0.1:1/") { ManualRefreshNow = true, NotifyOnNew = true });
            Assert.True(Pump(() => failures > 1));
        }
    }
}
