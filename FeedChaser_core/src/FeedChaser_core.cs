/*
 * Keeps the list of subscribed feed channels and a catalogue of suggested channels, saves both the
 * channels and their items to a semicolon-separated text file, and refreshes feeds on a background
 * thread. DataManager owns the shared static channel list: LoadDatabase fills it, SaveDatabase
 * writes it back, and Runner walks it about once a second, calling Channel.Refresh on each channel
 * that is due or flagged for a manual refresh. Refresh downloads the feed over HTTP, parses its
 * items with an XmlReader, copies read state over from matching old items, and swaps in the new
 * item list. Progress, failures and new items reach listeners through static events raised on the
 * refresher thread.
 */
namespace FeedChaser_core
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Static holder of the channel list, the suggested-channel catalogue and the refresher thread,
    /// so every caller sees the same state.
    /// </summary>
    public static class DataManager
    {
        /// <summary>
        /// Subscribed channels in display order; index positions are what Channel_Get,
        /// Channel_Remove(int) and the refresh events use.
        /// </summary>
        private static ArrayList channels = new ArrayList();
        /// <summary>
        /// Backing delegate for NewItemArrived, read and invoked directly by Runner.
        /// </summary>
        private static NewItemArrivedEventHandler NewItemArrivedEvent;
        /// <summary>
        /// Suggested channels, rebuilt from scratch by FillPredefinedData and kept apart from the
        /// subscribed list.
        /// </summary>
        private static ArrayList predefinedchannels = new ArrayList();
        /// <summary>
        /// Loop flag for Runner: set before the thread starts so the first check passes, and
        /// cleared by StopRefresherThread to end the loop.
        /// </summary>
        private static bool refresherrunning = false;
        private static System.Threading.Thread myrefresherthread;
        private static RefreshingEventHandler RefreshingEvent;
        private static RefreshingDoneEventHandler RefreshingDoneEvent;
        private static RefreshingFailedEventHandler RefreshingFailedEvent;
        public static  event NewItemArrivedEventHandler NewItemArrived
        {
            // Synchronized on a static accessor locks on the DataManager type, so adding and
            // removing handlers from several threads cannot lose a subscription.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                NewItemArrivedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                NewItemArrivedEvent -= value;
            }
        }
        public static event RefreshingEventHandler Refreshing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                RefreshingEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                RefreshingEvent -= value;
            }
        }

        public static event RefreshingDoneEventHandler RefreshingDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                RefreshingDoneEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                RefreshingDoneEvent -= value;
            }
        }
        public static event RefreshingFailedEventHandler RefreshingFailed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                RefreshingFailedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                RefreshingFailedEvent -= value;
            }
        }

        /// <summary>
        /// Builds the suggestion catalogue in a fixed order, grouped by language and then category;
        /// entries with a repeated URL are dropped by PredefinedChannels_Add.
        /// </summary>
        public static void FillPredefinedData()
        {
            // Replacing the list, rather than appending, keeps repeated calls from LoadDatabase
            // from stacking copies.
            predefinedchannels = new ArrayList();
            PredefinedChannels_Add("DorsaVia Neuigkeiten", "http://www.vendor.example/news.rss", "PDA Feeds", ConfigManager.Language.German);
            PredefinedChannels_Add("Der Windows Mobile Podcast", "http://www.der-windowsmobile-podcast.de/?feed=podcast", "PDA Feeds", ConfigManager.Language.German);
            PredefinedChannels_Add("Pocketland pdassi", "http://pocketland.de/news.rdf", "PDA Feeds", ConfigManager.Language.German);
            PredefinedChannels_Add("Mobile2Day Windows Mobile", "http://www.mobile2day.de/rss/feeds/news_wm.php", "PDA Feeds", ConfigManager.Language.German);
            PredefinedChannels_Add("FAZ.NET", "http://www.faz.net/s/Rub/Tpl~Epartner~SRss_.xml", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("ARD Tagesschau", "http://www.tagesschau.de/xml/tagesschau-meldungen", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("FOCUS online", "http://focus.msn.de/fol/XML/rss_folnews.xml", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("Spiegel Online Schlagzeilen", "http://www.spiegel.de/schlagzeilen/rss/0,5291,,00.xml", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("Stern", "http://www.stern.de/standard/rss.php?channel=all", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("Süddeutsche", "http://xml.newsisfree.com/feeds/42/1542.xml", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("ZDFheute Nachrichten", "http://www.heute.de/ZDFheute/infoservices/rss-feed", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("Presseportal.de", "http://www.presseportal.de/rss/rss.htx", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("Yahoo! Nachrichten Topthemen", "http://de.news.yahoo.com/afp_top_rss.xml", "Nachrichten", ConfigManager.Language.German);
            PredefinedChannels_Add("Wetter.com", "http://www.wetter.com/wetter_rss/wetter.xml", "Wetter", ConfigManager.Language.German);
            PredefinedChannels_Add("CHIP", "http://www.chip.de/rss_news.xml", "IT-News", ConfigManager.Language.German);
            PredefinedChannels_Add("Computerwoche Online", "http://www.computerwoche.de/rss/news.xml", "IT-News", ConfigManager.Language.German);
            PredefinedChannels_Add("Heise online", "http://www.heise.de/newsticker/heise.rdf", "IT-News", ConfigManager.Language.German);
            PredefinedChannels_Add("Heise mobile news", "http://www.heise.de/mobil/newsticker/heise.rdf", "IT-News", ConfigManager.Language.German);
            PredefinedChannels_Add("tecCHANNEL News", "http://www.tecchannel.de/news/feed/complete.rss", "IT-News", ConfigManager.Language.German);
            PredefinedChannels_Add("Golem Network News", "http://rss.golem.de/rss.php?feed=RSS2.0", "IT-News", ConfigManager.Language.German);
            PredefinedChannels_Add("Financial Times Deutschland", "http://www.ftd.de/static/ticker/ftd-topnews.rdf", "Business", ConfigManager.Language.German);
            PredefinedChannels_Add("Handelsblatt.com", "http://www.handelsblatt.com/rss/hb.xml", "Business", ConfigManager.Language.German);
            PredefinedChannels_Add("Netzzeitung Wirtschaft", "http://www.netzeitung.de/export/news/rss/wirtschaft.xml", "Business", ConfigManager.Language.German);
            PredefinedChannels_Add("Kino Neustarts", "http://www.kino.de/rss.php4?typ=filmstarts", "Freizeit", ConfigManager.Language.German);
            PredefinedChannels_Add("Formel1.de - News und Fakten", "http://www.formel1.de/f1_tools/rss/newsticker.xml", "Sport", ConfigManager.Language.German);
            PredefinedChannels_Add("UEFA.com - Fussball in Europa", "http://de.uefa.com/rssfeed/FootballEurope/index.xml", "Sport", ConfigManager.Language.German);
            PredefinedChannels_Add("Fussball 24 News", "http://www.fussball24.de/rss.php", "Sport", ConfigManager.Language.German);
            PredefinedChannels_Add("DorsaVia News", "http://www.vendor.example/news_EN.rss", "PDA Feeds", ConfigManager.Language.English);
            PredefinedChannels_Add("Yahoo Top Stories", "http://rss.news.yahoo.com/rss/topstories", "News", ConfigManager.Language.English);
            PredefinedChannels_Add("Yahoo World", "http://rss.news.yahoo.com/rss/world", "News", ConfigManager.Language.English);
            PredefinedChannels_Add("ABC News International", "http://my.abcnews.go.com/rsspublic/world_rss20.xml", "News", ConfigManager.Language.English);
            PredefinedChannels_Add("CNN World", "http://rss.cnn.com/rss/cnn_world.rss", "News", ConfigManager.Language.English);
            PredefinedChannels_Add("Yahoo Business", "http://rss.news.yahoo.com/rss/business", "Business", ConfigManager.Language.English);
            PredefinedChannels_Add("ABC News Business", "http://my.abcnews.go.com/rsspublic/business_rss20.xml", "Business", ConfigManager.Language.English);
            PredefinedChannels_Add("Google Stock Quotes", "http://www.googlestockquote.com/feed/rss2/", "Business", ConfigManager.Language.English);
            PredefinedChannels_Add("MSN Money Finance Tips", "http://articles.moneycentral.msn.com/Feeds/RSS/financerss.aspx", "Business", ConfigManager.Language.English);
            PredefinedChannels_Add("MSN Entertainment News", "http://movies.msn.com/rss/entnews", "Entertainment", ConfigManager.Language.English);
            PredefinedChannels_Add("MSN Music News", "http://music.msn.com/rss/topmusicnews", "Entertainment", ConfigManager.Language.English);
            PredefinedChannels_Add("Yahoo Sports", "http://rss.news.yahoo.com/rss/sports", "Sports", ConfigManager.Language.English);
            // The French and Spanish suggestions carry an empty category.
            PredefinedChannels_Add("Le Monde.fr: A la une", "http://www.lemonde.fr/rss/sequence/0,2-3208,1-0,0.xml", "", ConfigManager.Language.French);
            PredefinedChannels_Add("Le Monde.fr: France", "http://www.lemonde.fr/rss/sequence/0,2-3224,1-0,0.xml", "", ConfigManager.Language.French);
            PredefinedChannels_Add("LE FIGARO - Une", "http://feeds.feedburner.com/lefigaro/laune?format=xml", "", ConfigManager.Language.French);
            PredefinedChannels_Add("Le Figaro – Sports : Actualité sportive en direct", "http://sports.lefigaro.fr/rss/figaro-accueil.xml", "", ConfigManager.Language.French);
            PredefinedChannels_Add("Actualité - Le Quotidien Permanent - NouvelObs.com", "http://tempsreel.nouvelobs.com/file/rss_perm/rss_permanent.xml", "", ConfigManager.Language.French);
            PredefinedChannels_Add("Portada // elmundo.es", "http://rss.elmundo.es/rss/descarga.htm?data2=4", "", ConfigManager.Language.Spanish);
            PredefinedChannels_Add("ELPAIS.com - RSS - Última Hora", "http://www.elpais.com/rss.html", "", ConfigManager.Language.Spanish);
            PredefinedChannels_Add("RSS de as.com - Noticias general", "http://www.as.com/rss.html", "", ConfigManager.Language.Spanish);
            PredefinedChannels_Add("abc.es - Última hora", "http://www.abc.es/rss/feeds/abc_ultima.xml", "", ConfigManager.Language.Spanish);
            PredefinedChannels_Add("Marca.com - Fútbol. 1ª División", "http://feeds.marca.com/marca/1adivision", "", ConfigManager.Language.Spanish);
            PredefinedChannels_Add("Marca.com - Fútbol. 2ª División", "http://feeds.marca.com/marca/2adivision", "", ConfigManager.Language.Spanish);
        }

        public static int PredefinedChannels_Count
        {
            get
            {
                return predefinedchannels.Count;
            }
        }
        /// <summary>
        /// Returns null instead of throwing for an index outside 0..Count-1, so callers can probe
        /// past the end.
        /// </summary>
        public static Channel PredefinedChannels_Get(int index)
        {
            if ((index >= 0) && (index < predefinedchannels.Count))
                return (Channel)predefinedchannels[index];
            else
                return null;
        }
        /// <summary>
        /// Adds the channel only when no entry has the same URL by String.CompareTo; a later entry
        /// with a known URL is silently ignored, keeping the first title and category.
        /// </summary>
        public static void PredefinedChannels_Add(Channel channel)
        {
            bool found = false;
            for (int i = 0; i < predefinedchannels.Count; i++)
            {
                if (((Channel)predefinedchannels[i]).URL.CompareTo(channel.URL) == 0)
                {
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                predefinedchannels.Add(channel);
            }
        }
        /// <summary>
        /// Wraps the values in a new Channel whose Title starts as the URL and is then overwritten,
        /// and passes it to the de-duplicating overload.
        /// </summary>
        public static void PredefinedChannels_Add(string title, string URL, string category, ConfigManager.Language language)
        {
            Channel channel = new Channel(URL);
            channel.Title = title;
            channel.Category = category;
            channel.LanguageID = language;

            PredefinedChannels_Add(channel);
        }

        /// <summary>
        /// Creates and appends a channel for the URL unless one with an equal URL is already
        /// subscribed; nothing is returned, so callers cannot tell whether it was added.
        /// </summary>
        public static void Channel_Add(string URL)
        {
            bool found = false;
            for (int i = 0; i < channels.Count; i++)
            {
                if (((Channel)channels[i]).URL.CompareTo(URL) == 0)
                {
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                Channel newchannel = new Channel(URL);
                channels.Add(newchannel);
                // The ID is the count after the append, so the first channel gets 1 and the third
                // gets 3, whereas Channel_RecalculateIDs later numbers from 0.
                newchannel.ID = channels.Count;
            }
        }
        /// <summary>
        /// Appends the given object itself, not a copy, so later changes through the caller's
        /// reference show up in the list; a URL already present leaves the list unchanged.
        /// </summary>
        public static void Channel_Add(Channel channel)
        {
            bool found = false;
            for (int i = 0; i < channels.Count; i++)
            {
                if (((Channel)channels[i]).URL.CompareTo(channel.URL) == 0)
                {
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                channels.Add(channel);
                channel.ID = channels.Count;
            }
        }
        public static int Channel_Count
        {
            get
            {
                return channels.Count;
            }
        }
        public static Channel Channel_Get(int index)
        {
            if ((index >= 0) && (index < channels.Count))
                return (Channel)channels[index];
            else
                return null;
        }
        /// <summary>
        /// Sets each channel's ID to its current index (0, 1, 2 ...) after a removal so IDs follow
        /// list positions again.
        /// </summary>
        private static void Channel_RecalculateIDs()
        {
            for (int i = 0; i < channels.Count; i++)
                ((Channel)channels[i]).ID = i;
        }
        /// <summary>
        /// Removes only the first channel whose URL matches by String.Equals, which is
        /// case-sensitive and does not trim; the IDs are renumbered whether or not a match was
        /// found.
        /// </summary>
        public static void Channel_Remove(string URL)
        {
            for (int i = 0; i < channels.Count; i++)
            {
                if (((Channel)channels[i]).URL.Equals(URL) == true)
                {
                    channels.RemoveAt(i);
                    break;
                }
            }
			Channel_RecalculateIDs();
        }
        /// <summary>
        /// Out-of-range indices do nothing, and the IDs are only renumbered when a channel was
        /// really removed.
        /// </summary>
        public static void Channel_Remove(int index)
        {
            if ((index >= 0) && (index < channels.Count))
            {
                channels.RemoveAt(index);
    			Channel_RecalculateIDs();
            }
        }
        /// <summary>
        /// Removes the old entry and appends the new one, so the channel moves to the end of the
        /// list; if another remaining channel already has the new URL, nothing is appended and the
        /// list shrinks by one.
        /// </summary>
        public static void Channel_Replace(int index, Channel channel)
        {
            Channel_Remove(index);
            Channel_Add(channel);
        }
        public static bool Channel_Exists(Channel channel)
        {
            bool found = false;
            for (int i = 0; i < channels.Count; i++)
            {
                if (((Channel)channels[i]).URL.Trim().Equals(channel.URL.Trim()) == true)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
        public static void Cleanup()
        {
        }
        /// <summary>
        /// Empties every channel's item list but keeps the channels and their settings, then writes
        /// the now item-less database.
        /// </summary>
        public static void ClearDatabase()
        {
            for (int i = 0; i < DataManager.Channel_Count; i++)
            {
                Channel_Get(i).Items.Clear();
            }
            SaveDatabase();
        }
        /// <summary>
        /// Drops every subscription and saves at once, so the emptied list replaces the file
        /// contents.
        /// </summary>
        public static void ClearChannels()
        {
            channels.Clear();
            SaveDatabase();
        }


        public static bool RefresherRunning
        {
            get
            {
                return refresherrunning;
            }
        }
        /// <summary>
        /// Each call starts another thread running Runner; they all poll until the shared flag is
        /// cleared. Below-normal priority and the background flag keep the thread from competing
        /// with the UI or keeping the process alive on exit.
        /// </summary>
        public static void StartRefresherThread()
        {
            refresherrunning = true;
            myrefresherthread = new System.Threading.Thread(new ThreadStart(DataManager.Runner));
            myrefresherthread.Name = "DorsaVia FeedChaser Refresh Thread";
            myrefresherthread.Priority = ThreadPriority.BelowNormal;
            myrefresherthread.IsBackground = true;
            myrefresherthread.Start();
        }
        /// <summary>
        /// Thread body: while the flag is set, makes one pass over the channels, raises
        /// NewItemArrived at most once for that pass, then sleeps one second before the next pass.
        /// </summary>
        public static void Runner()
        {
            bool newitemsavailable = false;

            while (refresherrunning == true)
            {
                newitemsavailable = false;

                // Passes are skipped entirely unless automatic connection is allowed or a
                // connection is already up; manual refresh requests then wait until the next pass
                // that qualifies.
                if ((ConfigManager.AutoConnect == true) || (ConfigManager.IsConnected == true))
                {
                    // Ends up holding the index of the last channel in this pass that got new
                    // items with notification on, e.g. channels 1 and 4 both new gives 4.
                    int lastNewItemChannelIndex = -1;
                    for (int i = 0; i < channels.Count; i++)
                    {
                        try
                        {
                            Channel channel = (Channel)channels[i];
                            // A channel is refreshed when its interval has elapsed and the
                            // configuration allows automatic refresh, or when a manual refresh was
                            // requested, which bypasses that configuration check.
                            if (((channel.RefreshNeeded() == true) && (ConfigManager.AutoRefreshAllowed() == true)) ||
                                (channel.ManualRefreshNow == true))
                            {
                                // The manual request is consumed before the refresh, so a refresh
                                // that fails is not retried until it is requested again or its
                                // interval comes due.
                                channel.ManualRefreshNow = false;
                                // Listeners get the channel's list index before the download
                                // starts, which lets them show which channel is busy.
                                if (RefreshingEvent != null) RefreshingEvent(i);
                                // Refresh returns a parse error instead of throwing it; it is thrown
                                // here so that the catch below reports it as a failed refresh.
                                Exception failure = channel.Refresh();
                                if (failure != null) throw failure;
                                // Only channels with NotifyOnNew set contribute to the
                                // notification; new items in other channels are stored silently.
                                if ((channel.NewItemsAvailable == true) && (channel.NotifyOnNew == true))
                                {
                                    lastNewItemChannelIndex = i;
                                    newitemsavailable = true;
                                }
                                // Raised only after a successful refresh; a failure skips it and
                                // goes to RefreshingFailed instead.
                                if (RefreshingDoneEvent != null) RefreshingDoneEvent();
                            }
                        }
                        catch (Exception e)
                        {
                            // The catch sits inside the loop, so one failing channel, whether
                            // through a network error or a parse error, does not stop the others
                            // in the same pass.
                            if (RefreshingFailedEvent != null) RefreshingFailedEvent(e);
                        }
                    }

                    // Raised once per pass, after all channels, with the last qualifying index
                    // rather than once per channel.
                    if (newitemsavailable == true)
                        if (NewItemArrivedEvent != null) NewItemArrivedEvent(lastNewItemChannelIndex);
                }

                // One-second pause between passes; this also bounds how long a manual refresh
                // request waits before it is seen.
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Only clears the flag; the thread finishes its current pass and sleep before it exits,
        /// and this call does not wait for that.
        /// </summary>
        public static void StopRefresherThread()
        {
            refresherrunning = false;
        }




        /// <summary>
        /// Uses the configured home path and database file name joined as plain strings, so
        /// homepath must end with a separator.
        /// </summary>
        public static bool LoadDatabase()
        {
            return LoadDatabase(ConfigManager.homepath + ConfigManager.dbfile);
        }
        /// <summary>
        /// Rebuilds the suggestion catalogue first so it is there even when loading is skipped or
        /// fails. Returns false for a missing or wrong header or an unexpected error, and true
        /// otherwise, including when the file does not exist.
        /// </summary>
        public static bool LoadDatabase(string filename)
        {
            // Fill Predefined Channels
            FillPredefinedData();

            // Unregistered use returns success before the channel list is touched, so whatever
            // channels it held remain in place.
            if (ConfigManager.IsRegistered == false) return true;
            bool allok = false;
            // The list is reset before the file is read, so a header mismatch returns false with
            // no channels at all, not even the default.
            channels = new ArrayList();
            StreamReader file = null;
            try
            {
                // Import alter Datenbank
                if (File.Exists(filename))
                {
                    file = new StreamReader(filename);
                    string delimStr = ";";
                    string[] line;
                    string textline = file.ReadLine();
                    if (textline != null)
                    {
                        line = textline.Split(delimStr.ToCharArray());
                        // The first field of the first line, with its quotes trimmed, must equal
                        // the marker that SaveDatabase writes; any other file is rejected unread.
                        if (line[0].Trim('\'').CompareTo("DorsaVia FeedChaser Database") != 0)
                        {
                            file.Close();
                            return false;
                        }
                    }
                    else
                    {
                        file.Close();
                        return false;
                    }

                    Channel channel = null;
                    Item item = null;
                    // Lines are handled in file order: a CHANNEL line starts a new channel and
                    // each following ITEM line belongs to it, which is the order SaveDatabase
                    // writes.
                    while ((textline = file.ReadLine()) != null)
                    {
                        try
                        {
                            line = textline.Split(delimStr.ToCharArray());
                            switch (line[0].Trim('\''))
                            {
                                case "CHANNEL":
                                    // The previous channel is stored only when the next CHANNEL
                                    // line arrives; the last one is stored after the loop.
                                    if (channel != null)
                                    {
                                        Channel_Add(channel);
                                    }
									// Clearing the current item here means an item cannot carry
									// over from the previous channel into the new one.
									item = null;
                                    // If this parse throws, the catch below skips the line and
                                    // channel still refers to the previous channel, so the ITEM
                                    // lines that follow are appended to that one.
                                    channel = Channel.ParseStringDB(textline);
                                break;

                                case "ITEM":
                                    item = Item.ParseStringDB(textline);
                                    // Items read before any CHANNEL line are parsed and then
                                    // discarded.
                                    if (channel != null) channel.Items.Add(item);
                                break;
                            }
                        }
                        catch (Exception)
                        {}
                    }
                    // Stores the final channel; a channel whose URL is already in the list is
                    // ignored by Channel_Add, so of two lines with the same URL the first wins.
                    if (channel != null) Channel_Add(channel);

                    file.Close();
                }

                // A missing or empty database leaves the user with one default channel, chosen by
                // the configured language: German selects the German feed, and every other
                // language selects the English one.
                if (channels.Count == 0)
                {
                    if (ConfigManager.MyLanguage == ConfigManager.Language.German)
                    {
                        Channel mysite = new Channel("http://www.vendor.example/news.rss");
                        mysite.Title = "DorsaVia Neuigkeiten";
                        Channel_Add(mysite);
                    }
                    else
                    {
                        Channel mysite = new Channel("http://www.vendor.example/news_EN.rss");
                        mysite.Title = "DorsaVia News";
                        Channel_Add(mysite);
                    }
                }

                // Reached only when no exception escaped; lines that failed to parse were already
                // skipped and do not count as failure.
                allok = true;
            }
            catch (Exception)
            {
                if (file != null) file.Close();
            }

            return allok;
        }
        public static bool SaveDatabase()
        {
            return SaveDatabase(ConfigManager.homepath + ConfigManager.dbfile);
        }
        /// <summary>
        /// Overwrites the file in full; returns true without writing anything when unregistered,
        /// and false if any write fails.
        /// </summary>
        public static bool SaveDatabase(string filename)
        {
            if (ConfigManager.IsRegistered == false) return true;
            StreamWriter file = null;
            try
            {
                // Speichere mal eben Datenbank
                file = new StreamWriter(filename, false);

                // The marker is wrapped in single quotes, which LoadDatabase trims off before
                // comparing.
                string header = "'" + "DorsaVia FeedChaser Database" + "'";
                file.WriteLine(header);

                // Each channel line is followed directly by its item lines, which is what lets
                // LoadDatabase attach items to the channel read just before them.
                for ( int i = 0; i < channels.Count; i++ )
                {
                    file.WriteLine(Channel_Get(i).ToStringDB());

                    for (int j = 0; j < Channel_Get(i).Items.Count; j++)
                        file.WriteLine(((Item)Channel_Get(i).Items[j]).ToStringDB());
                }

                file.Close();
                return true;
            }
            catch (Exception)
            {
                // The file is closed even so; flushing what is left may fail again.
                if (file != null) try { file.Close(); } catch (Exception) { }
                return false;
            }
        }
    }

    /// <summary>
    /// One feed subscription: its connection settings, refresh interval and schedule, the feed's
    /// own title, link and description, and its current items with their new and unread flags.
    /// </summary>
    public class Channel
    {
        public enum Type 
        { 
            RSS, 
            Atom 
        }

        public string Title = "";
        public DateTime PubDate;
        public string Description = "";
        public string Link = "";
        /// <summary>
        /// Holds Item objects; Refresh replaces the whole list with a new one rather than editing
        /// it in place.
        /// </summary>
        public ArrayList Items = new ArrayList();
        public string URL;
        /// <summary>
        /// Refresh interval in minutes; 0 turns automatic refresh off for this channel.
        /// </summary>
        public int Refresher = 0;
        /// <summary>
        /// Sentinel meaning "never refreshed": AtLeastOneRefresh compares against it, and because
        /// it lies far in the past, an interval channel is due on its first check.
        /// </summary>
        public DateTime LastRefresh = new DateTime(1977, 7, 27);
        public bool NotifyOnNew = false;
        /// <summary>
        /// Set by callers to request a refresh; Runner clears it when it acts on it.
        /// </summary>
        public bool ManualRefreshNow = false;
        public string Category = "";
        public ConfigManager.Language LanguageID = ConfigManager.Language.English;
        /// <summary>
        /// -1 until the channel is placed in DataManager's list, which then assigns it.
        /// </summary>
        public int ID = -1;
        public bool AuthNeeded = false;
        public string AuthUser = "";
        public string AuthPass = "";
        public Type ChannelType = Type.RSS;

        /// <summary>
        /// The title starts out as the URL, so a channel shows something until a title is set or
        /// one is read from the feed.
        /// </summary>
        public Channel(string URL)
        {
            this.URL = URL;
            this.Title = URL;
        }
        /// <summary>
        /// Compares only the date part, so any refresh on a day other than the sentinel date
        /// counts.
        /// </summary>
        public bool AtLeastOneRefresh
        {
            get
            {
                if (this.LastRefresh.Date != new DateTime(1977, 7, 27)) return true;
                return false;
            }
        }
        /// <summary>
        /// True as soon as one item has IsNewItem set; Refresh sets these flags for items it has
        /// not seen before.
        /// </summary>
        public bool NewItemsAvailable
        {
            get
            {
                bool found = false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (((Item)Items[i]).IsNewItem == true)
                    {
                        found = true;
                        break;
                    }
                }
                return found;
            }
        }
        public bool UnreadItemsAvailable
        {
            get
            {
                bool found = false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (((Item)Items[i]).IsUnread == true)
                    {
                        found = true;
                        break;
                    }
                }
                return found;
            }
        }
        /// <summary>
        /// Counts rather than stops at the first match, so it walks the whole list each time it is
        /// read.
        /// </summary>
        public int NewItemsCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (((Item)Items[i]).IsNewItem == true)
                        count++;
                }
                return count;
            }
        }
        public int UnreadItemsCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (((Item)Items[i]).IsUnread == true)
                        count++;
                }
                return count;
            }
        }
        /// <summary>
        /// Clears the new-item flag on every current item; Refresh calls this first, so the flags
        /// mark only items from the latest refresh.
        /// </summary>
        public void ResetNewItems()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ((Item)Items[i]).IsNewItem = false;
            }
        }
        public void MarkAllRead()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ((Item)Items[i]).IsUnread = false;
            }
        }
        private bool Item_Exists(Item item)
        {
            if (Item_Seek(item) == null) return false;
            else return true;
        }
        /// <summary>
        /// Returns the first current item that Item.Equals reports equal, or null; Refresh relies
        /// on this to recognise items it already had.
        /// </summary>
        private Item Item_Seek(Item item)
        {
            Item founditem = null;
            for (int i = 0; i < Items.Count; i++)
            {
                if (((Item)Items[i]).Equals(item) == true)
                {
                    founditem = (Item)Items[i];
                    break;
                }
            }
            return founditem;
        }

        /// <summary>
        /// Due when the interval has passed. For example, Refresher 30 and LastRefresh 10:00 give
        /// 29 minutes at 10:29, which is not due, and 30 minutes at 10:30, which is due.
        /// </summary>
        public bool RefreshNeeded()
        {
            if (this.Refresher == 0) return false;

            if ((DateTime.Now - this.LastRefresh).TotalMinutes >= this.Refresher)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Downloads the feed twice, first to read its opening line and choose a text encoding,
        /// then to parse it. Returns an XmlException instead of throwing it and returns null on
        /// success; network and other errors propagate. The item list is only replaced when the
        /// whole parse succeeds.
        /// </summary>
        public Exception Refresh()
        {
            ResetNewItems();

            // New items are collected apart from Items so that old items stay available for
            // matching until the end.
            ArrayList newitems = new ArrayList();

            Item newitem = null;
            HttpWebResponse response = null;

            try
            {

                string protocol = "";
                string url = URL;
                // The scheme is rebuilt from the URL. A URL that starts with "https://", in any
                // case, is requested over https, and every other URL is requested over http.
                if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) protocol = "https://";
                else protocol = "http://";
                if (url.StartsWith(protocol, StringComparison.OrdinalIgnoreCase)) url = url.Substring(protocol.Length);
                HttpWebRequest http;
                http = (HttpWebRequest)WebRequest.Create(protocol + url);
                if (AuthNeeded)
                    http.Credentials = new NetworkCredential(AuthUser, AuthPass);
                http.Method = "GET";
                response = (HttpWebResponse)http.GetResponse();
                Stream stream = response.GetResponseStream();
                Encoding enc = Encoding.Default;
                StreamReader reader = new StreamReader(stream, enc);
                // Only the first line is read, which is where the XML declaration naming the
                // encoding appears.
                string textline = reader.ReadLine();
                reader.Close();
                stream.Close();
                response.Close();
                // An exact text match on that first line: encoding='utf-8' or encoding=UTF8 select
                // UTF-8, while a spelling outside these twelve, such as "Utf-8", leaves the system
                // default encoding.
                if ((textline.IndexOf("encoding=\"UTF-8\"") >= 0) ||
                    (textline.IndexOf("encoding=\"utf-8\"") >= 0) ||
                    (textline.IndexOf("encoding=\"UTF8\"") >= 0) ||
                    (textline.IndexOf("encoding=\"utf8\"") >= 0) ||
                    (textline.IndexOf("encoding='UTF-8'") >= 0) ||
                    (textline.IndexOf("encoding='utf-8'") >= 0) ||
                    (textline.IndexOf("encoding='UTF8'") >= 0) ||
                    (textline.IndexOf("encoding='utf8'") >= 0) ||
                    (textline.IndexOf("encoding=UTF-8") >= 0) ||
                    (textline.IndexOf("encoding=utf-8") >= 0) ||
                    (textline.IndexOf("encoding=UTF8") >= 0) ||
                    (textline.IndexOf("encoding=utf8") >= 0))
                    enc = Encoding.UTF8;

                // The second request starts a fresh response, since the first one was closed after
                // its opening line was read.
                http = (HttpWebRequest)WebRequest.Create(protocol + url);
                if (AuthNeeded)
                    http.Credentials = new NetworkCredential(AuthUser, AuthPass);
                http.Method = "GET";
                response = (HttpWebResponse)http.GetResponse();
                stream = response.GetResponseStream();
                reader = new StreamReader(stream, enc);

                XmlReaderSettings xmlrs = new XmlReaderSettings();
                xmlrs.IgnoreWhitespace = true;
                // A null resolver stops the reader from fetching any external resource the feed
                // refers to.
                xmlrs.XmlResolver = null;
                XmlReader xmlr = XmlReader.Create(reader, xmlrs);

                // Reads tags by exact, case-sensitive name. Tags inside an open item go to that
                // item; the same tags outside any item go to the channel itself.
                while ((xmlr.Read()))
                {
                    bool nodetypeisElement = xmlr.NodeType.Equals(XmlNodeType.Element);
                    // Closing an item ends the current item, so tags after it, such as a trailing
                    // channel title, apply to the channel again.
                    if ((xmlr.NodeType.Equals(XmlNodeType.EndElement)) && (xmlr.Name.Equals("item")))
                    {
                        newitem = null;
                    }
                    else if ((nodetypeisElement) && (xmlr.Name.Equals("item")))
                    {
                        // Items are kept in the order they appear in the feed.
                        newitem = new Item();
                        newitems.Add(newitem);
                    }
                    else if ((nodetypeisElement) && (newitem != null) && (xmlr.Name.Equals("title")))
                    {
                        // Moves to the text inside the element; its Value becomes the field, so an
                        // element whose first child is not text gives that node's value instead.
                        xmlr.Read();
                        newitem.Title = xmlr.Value;
                    }
                    else if ((nodetypeisElement) && (newitem != null) && (xmlr.Name.Equals("link")))
                    {
                        xmlr.Read();
                        newitem.Link = xmlr.Value;
                    }
                    else if ((nodetypeisElement) && (newitem != null) && (xmlr.Name.Equals("description")))
                    {
                        xmlr.Read();
                        newitem.Description = xmlr.Value;
                    }
                    else if ((nodetypeisElement) && (newitem != null) && (xmlr.Name.Equals("enclosure")))
                    {
                        // A missing attribute leaves the empty default; a missing length stays 0.
                        newitem.EnclosureURL = xmlr.GetAttribute("url") ?? "";
                        newitem.EnclosureType = xmlr.GetAttribute("type") ?? "";
                        // A missing or non-numeric length makes TryParse leave 0.
                        Int32.TryParse(xmlr.GetAttribute("length"), out newitem.EnclosureLength);
                    }
                    else if ((nodetypeisElement) && (newitem != null) && (xmlr.Name.Equals("pubDate")))
                    {
                        xmlr.Read();
                        try
                        {
                            // Dates that DateTime.Parse rejects are ignored and the item keeps its
                            // default date.
                            newitem.PubDate = DateTime.Parse(xmlr.Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if ((nodetypeisElement) && (xmlr.Name.Equals("title")))
                    {
                        // Channel-level title; a title nested in an image block never gets here,
                        // because the image branch below skips that whole block.
                        xmlr.Read();
                        Title = xmlr.Value;
                    }
                    else if ((nodetypeisElement) && (xmlr.Name.Equals("description")))
                    {
                        xmlr.Read();
                        Description = xmlr.Value;
                    }
                    else if ((nodetypeisElement) && (xmlr.Name.Equals("link")))
                    {
                        xmlr.Read();
                        Link = xmlr.Value;
                    }
                    else if ((nodetypeisElement) && (xmlr.Name.Equals("pubDate")))
                    {
                        xmlr.Read();
                        try
                        {
                            PubDate = DateTime.Parse(xmlr.Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if ((nodetypeisElement) && (xmlr.Name.Equals("image")))
                    {
                        // Skips everything up to the closing image tag, so the image's own title
                        // and link do not overwrite the channel's.
                        while (xmlr.Read())
                        {
                            if ((xmlr.Name.Equals("image")) && (xmlr.NodeType.Equals(XmlNodeType.EndElement)))
                            {
                                break;
                            }
                        }
                    }
                }

                // Set before item matching so even a feed with no items counts as refreshed.
                this.LastRefresh = DateTime.Now;

                // Mark new items
                for (int i = 0; i < newitems.Count; i++)
                {
                    Item item = (Item)newitems[i];
                    // A picture that cannot be fetched keeps its address, as do the item's
                    // pictures after it, and the item is still stored.
                    try { LoadImages(item); }
                    catch (Exception) { }
                    // Matching runs against the old list, which is still in Items at this point.
                    // An unseen item is flagged new; a known one keeps its read state.
                    Item founditem = Item_Seek(item);
                    if (founditem == null)
                    {
                        item.IsNewItem = true;
                    }
                    else
                    {
                        item.IsUnread = founditem.IsUnread;
                    }
                }

                xmlr.Close();
                reader.Close();
                response.Close();
                stream.Close();

                // Old items missing from the new feed are dropped here along with their read
                // state.
                Items = newitems;
            }
            catch (XmlException ex)
            {
                // Parse errors come back as the return value, and Runner rethrows them; the old
                // items stay in place.
                return ex;
            }
            finally
            {
                // Closing the response also closes its stream, so a failed read or parse does not
                // keep the connection.
                if (response != null) response.Close();
            }
            return null;
        }

        /// <summary>
        /// Finds each img tag in the description and either points its src at a local copy,
        /// downloading the picture the first time, or removes the address when picture loading is
        /// turned off.
        /// </summary>
        private void LoadImages(Item ni)
        {
            Random rand = new Random(DateTime.Now.Second);

            string text = ni.Description;

            // Tags are searched in the original text while replacements are made in the item's
            // description, so the search positions are not shifted by the edits.
            int imgpos = text.IndexOf("<img");
            while (imgpos >= 0)
            {
                string img = text.Substring(imgpos, text.IndexOf(">", imgpos) - imgpos + 1);
                // Takes the value inside src="..."; for <img alt="x" src="a.png"> this yields
                // a.png.
                string url = img.Substring(img.IndexOf("src=\"") + 5, img.IndexOf("\"", img.IndexOf("src=\"") + 5) - (img.IndexOf("src=\"") + 5));
                if (ConfigManager.LoadImages == true)
                {
                    string format = ".jpg";
                    // The later checks win, so an address containing both ".gif" and ".png" is
                    // saved as .png; an address with none of the three gets .jpg.
                    if (url.ToLower().IndexOf(".jpg") >= 0) format = ".jpg";
                    if (url.ToLower().IndexOf(".gif") >= 0) format = ".gif";
                    if (url.ToLower().IndexOf(".png") >= 0) format = ".png";

                    // The local file name is built from a hash of the address, so the same picture
                    // address always maps to the same file.
                    byte[] bytes = ASCIIEncoding.ASCII.GetBytes(url);
                    byte[] hashedbytes = new MD5CryptoServiceProvider().ComputeHash(bytes);

                    StringBuilder sb = new StringBuilder(hashedbytes.Length);
                    for (int i = 0; i < hashedbytes.Length - 1; i++)
                    {
                        sb.Append(hashedbytes[i].ToString("X2"));
                    }
                    string localname = ConfigManager.dbpath + "img" + sb.ToString() + format;
                    Directory.CreateDirectory(ConfigManager.dbpath);
                    // An existing file is reused, so each picture address is downloaded only once
                    // across refreshes and channels.
                    if (File.Exists(localname) == false)
                    {
                        HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
                        http.Method = "GET";
                        HttpWebResponse response = (HttpWebResponse)http.GetResponse();
                        Stream stream = response.GetResponseStream();

                        // Copies the response in 4 KB blocks until Read returns 0.
                        FileStream fs = new FileStream(localname, FileMode.Create);
                        byte[] data = new byte[4096];
                        int read = stream.Read(data, 0, data.Length);
                        while (read > 0)
                        {
                            fs.Write(data, 0, read);
                            read = stream.Read(data, 0, data.Length);
                        }

                        stream.Close();
                        fs.Close();
                    }

                    // Every occurrence of the address in the description is replaced, so repeated
                    // uses of one picture all point at the same local file.
                    ni.Description = ni.Description.Replace(url, "file://" + localname);
                }
                else
                {
                    // With picture loading off, the address is removed, leaving an empty src so
                    // nothing is fetched when the description is shown.
                    ni.Description = ni.Description.Replace(url, "");
                }
                // Searching again from four characters past the last match moves on past that tag.
                imgpos = text.IndexOf("<img", imgpos + 4);
            }
        }

        /// <summary>
        /// Field order: 0 marker, 1 title, 2 link, 3 description, 4 interval, 5 notify, 6 URL, 7
        /// last refresh, 8 auth flag, 9 user, 10 password; ParseStringDB reads them back by these
        /// positions.
        /// </summary>
        public string ToStringDB()
        {
            return "'" + "CHANNEL" + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.Title) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.Link) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.Description) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.Refresher) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.NotifyOnNew) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.URL) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.LastRefresh) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.AuthNeeded) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.AuthUser) + "'" +
                   ";" +
                   "'" + Core.PrepareForSave(this.AuthPass) + "'";
        }
        /// <summary>
        /// Splits on every semicolon, so the positions only line up while no saved field text
        /// contains one. Any failure, including a wrong marker or a missing one of the first eight
        /// fields, is raised as a FormatException.
        /// </summary>
        public static Channel ParseStringDB(string str)
        {
            string delimStr = ";";
            string[] line = str.Split(delimStr.ToCharArray());
            try
            {
                if (line[0].Trim('\'').CompareTo("CHANNEL") == 0)
                {
                    // The URL comes from position 6 even though it appears later in the line than
                    // the title.
                    Channel channel = new Channel(Core.PrepareStringFromLoad(line[6].Trim('\'')));
                    channel.Title = Core.PrepareStringFromLoad(line[1].Trim('\''));
                    channel.Link = Core.PrepareStringFromLoad(line[2].Trim('\''));
                    channel.Description = Core.PrepareStringFromLoad(line[3].Trim('\''));
                    channel.Refresher = Core.PrepareIntegerFromLoad(line[4].Trim('\''));
                    channel.NotifyOnNew = Core.PrepareBoolFromLoad(line[5].Trim('\''));
                    channel.LastRefresh = Core.PrepareDateTimeFromLoad(line[7].Trim('\''));
                    // The three login fields are optional so that shorter lines still load. A line
                    // that stops after the login flag keeps that flag but leaves the user and
                    // password empty.
                    try
                    {
                        channel.AuthNeeded = Core.PrepareBoolFromLoad(line[8].Trim('\''));
                        channel.AuthUser = Core.PrepareStringFromLoad(line[9].Trim('\''));
                        channel.AuthPass = Core.PrepareStringFromLoad(line[10].Trim('\''));
                    }
                    catch (Exception)
                    {
                    }

                    return channel;
                }
                else
                {
                    throw new System.FormatException();
                }
            }
            catch (Exception)
            {
                throw new System.FormatException();
            }
        }
    }
}
