/*
 * Tests the non-UI core through its static entry points: the code evaluator and the registration
 * gate, the string and value converters for the quoted, semicolon-separated save format, the item
 * and channel line parsers, the settings file, and the channel and catalogue lists. Classes that
 * touch ConfigManager or DataManager derive from TestBase, so each test starts from reset static
 * state in its own temporary folder. The converter and line-parser classes need neither. Round
 * trips use the same save and load pair the program uses, so a change to one side fails the
 * comparison.
 */
using System;
using System.IO;
using FeedChaser_core;
using MASPware;
using Xunit;

namespace FeedChaser.Tests
{
    public class LicenceTests : TestBase
    {
        [Fact]
        public void Evaluator_RunsTheTemplateOncePerCharacterCarryingTheKey()
        {
            // 'a' (97) at 0: 97 + 0 + 0 = 97; 'b' (98) at 1: 98 + 1 + 97 = 196.
            Assert.Equal("196", RPNCodeEvaluator.CalculateCode("ab", "c i + key +"));
            // With one character the key term is absent: 'a' is 97, and 97 - 100 leaves -3, which
            // comes back as signed decimal text.
            Assert.Equal("-3", RPNCodeEvaluator.CalculateCode("a", "c 100 -"));
            // Arithmetic wraps instead of failing: long.MaxValue + 97 overflows to long.MinValue +
            // 96.
            Assert.Equal((long.MinValue + 96).ToString(), RPNCodeEvaluator.CalculateCode("a", "9223372036854775807 c +"));
        }

        /// <summary>
        /// Each case breaks one rule: an empty name, an unknown token, two values left on the
        /// stack, and an operator with only one operand. ThrowsAny accepts any exception type, so
        /// these cases do not fix which type is thrown.
        /// </summary>
        [Theory]
        [InlineData("", "c")]
        [InlineData("a", "c x +")]
        [InlineData("a", "c c")]
        [InlineData("a", "c +")]
        public void Evaluator_RejectsEmptyNamesUnknownTokensAndUnbalancedStacks(string name, string rpn)
        {
            Assert.ThrowsAny<Exception>(() => RPNCodeEvaluator.CalculateCode(name, rpn));
        }

        [Fact]
        public void Gate_WithoutAMatchingCodeTheDatabaseIsNeitherLoadedNorSaved()
        {
            // TestBase clears owner and code, so the gate starts closed, and an owner with an
            // arbitrary code still leaves it closed.
            Assert.False(ConfigManager.IsRegistered);
            ConfigManager.Ownername = "Jane Tester";
            ConfigManager.Regcode = "12345";
            Assert.False(ConfigManager.IsRegistered);

            // While unregistered, SaveDatabase still returns true but no file appears, so the
            // return value alone does not show whether anything was written.
            string db = Dir + "FeedChaser.db";
            DataManager.Channel_Add("http://feed.test/a");
            Assert.True(DataManager.SaveDatabase(db));
            Assert.False(File.Exists(db));

            // The file is well formed and names a different channel. LoadDatabase also returns
            // true, but the list keeps only the channel added in memory, and the predefined
            // catalogue is filled anyway.
            File.WriteAllText(db, "'DorsaVia FeedChaser Database'\n" + new Channel("http://feed.test/b").ToStringDB() + "\n");
            Assert.True(DataManager.LoadDatabase(db));
            Assert.Equal(1, DataManager.Channel_Count);
            Assert.Equal("http://feed.test/a", DataManager.Channel_Get(0).URL);
            Assert.True(DataManager.PredefinedChannels_Count > 0);
        }
    }

    /// <summary>
    /// Static converters with no shared state, so no TestBase setup is needed.
    /// </summary>
    public class CoreConversionTests
    {
        [Fact]
        public void Strings_EscapeRecordSeparatorsAndComeBack()
        {
            // Semicolon, quote and CR/LF are the separators, delimiters and record ends of the
            // line format. PrepareForSave must remove all three, and PrepareStringFromLoad, given
            // the field still in its quotes, must restore the exact text including the carriage
            // return.
            string text = "a;b'c\r\nd";
            string saved = Core.PrepareForSave(text);
            Assert.DoesNotContain(";", saved);
            Assert.DoesNotContain("'", saved);
            Assert.DoesNotContain("\n", saved);
            Assert.Equal(text, Core.PrepareStringFromLoad("'" + saved + "'"));
        }

        [Fact]
        public void Values_SaveInFixedFormsAndLoadBack()
        {
            DateTime when = new DateTime(2024, 3, 7, 9, 5, 2);
            // Dates are saved as fourteen digits, year through second, with no separators, and the
            // loader reads the same layout back to an equal DateTime.
            Assert.Equal("20240307090502", Core.PrepareForSave(when));
            Assert.Equal(when, Core.PrepareDateTimeFromLoad("20240307090502"));
            // Booleans save as "1". On load the value is trimmed and only "1" counts as true, so
            // other words such as "yes" read as false instead of failing.
            Assert.Equal("1", Core.PrepareForSave(true));
            Assert.True(Core.PrepareBoolFromLoad(" 1 "));
            Assert.False(Core.PrepareBoolFromLoad("yes"));
            // Doubles save with a dot. parseDoubleValue also trims and accepts a comma as the
            // decimal mark, so " 3,5 " gives 3.5.
            Assert.Equal("3.5", Core.PrepareForSave(3.5));
            Assert.Equal(3.5, Core.PrepareDoubleFromLoad("3.5"));
            Assert.Equal(3.5, Core.parseDoubleValue(" 3,5 "));
            Assert.Equal(42, Core.PrepareIntegerFromLoad(" 42 "));
        }

        [Fact]
        public void Values_MalformedInputFailsOrFallsBackToNow()
        {
            // Malformed numbers throw FormatException, but a date too short to parse, such as
            // "2024", silently becomes the current time.
            Assert.Throws<FormatException>(() => Core.PrepareIntegerFromLoad("x"));
            Assert.Throws<FormatException>(() => Core.PrepareDoubleFromLoad("x"));
            Assert.Throws<FormatException>(() => Core.parseDoubleValue("x"));
            Assert.True((DateTime.Now - Core.PrepareDateTimeFromLoad("2024")).TotalMinutes < 1);
        }
    }

    public class DatabaseLineTests
    {
        [Fact]
        public void Item_RoundTripsWithEnclosureAndReadState()
        {
            // The title holds a semicolon and the description a quote, so the round trip also
            // checks escaping inside a full item line with enclosure fields. Equals compares the
            // whole item, and the read flag and enclosure fields are checked one by one.
            Item item = new Item { Title = "T;1", Link = "http://l/", Description = "It's <b>x</b>", IsUnread = false, EnclosureURL = "http://e/a.mp3", EnclosureType = "audio/mpeg", EnclosureLength = 1234 };
            Item back = Item.ParseStringDB(item.ToStringDB());
            Assert.True(back.Equals(item));
            Assert.False(back.IsUnread);
            Assert.Equal("http://e/a.mp3", back.EnclosureURL);
            Assert.Equal("audio/mpeg", back.EnclosureType);
            Assert.Equal(1234, back.EnclosureLength);
        }

        [Fact]
        public void Item_ShortLinesLoadWithoutEnclosureAndMalformedOnesFail()
        {
            // Five fields (tag, title, link, description, unread flag) are the shortest accepted
            // item line. The enclosure fields then default to empty, and the flag '1' marks the
            // item unread.
            Item old = Item.ParseStringDB("'ITEM';'Title';'http://l/';'Text';'1'");
            Assert.Equal("Title", old.Title);
            Assert.True(old.IsUnread);
            Assert.Equal("", old.EnclosureURL);
            // A line tagged as a channel, a line with too few fields, and a last field holding raw
            // semicolons are all rejected with FormatException rather than read in part.
            Assert.Throws<FormatException>(() => Item.ParseStringDB("'CHANNEL';'a';'b';'c';'1'"));
            Assert.Throws<FormatException>(() => Item.ParseStringDB("'ITEM';'Title'"));
            Assert.Throws<FormatException>(() => Item.ParseStringDB("'ITEM';'a';'b';'c';'1;x;y;z'"));
        }

        [Fact]
        public void Channel_RoundTripsWithAuthentication()
        {
            // The password holds a semicolon and LastRefresh is set, so comparing the two save
            // lines covers escaping, interval, notification, authentication and the timestamp in
            // one step.
            Channel channel = new Channel("http://feed.test/x") { Title = "News", Link = "http://feed.test/", Description = "All; of it", Refresher = 30, NotifyOnNew = true, AuthNeeded = true, AuthUser = "u", AuthPass = "p;w", LastRefresh = new DateTime(2026, 1, 2, 3, 4, 5) };
            Channel back = Channel.ParseStringDB(channel.ToStringDB());
            Assert.Equal(channel.ToStringDB(), back.ToStringDB());
            Assert.Equal("p;w", back.AuthPass);
            Assert.Equal(30, back.Refresher);
        }

        [Fact]
        public void Channel_EightFieldLinesLoadWithoutAuthenticationAndMalformedOnesFail()
        {
            // The eight fields are, in order: tag, title, link, description, interval, notify
            // flag, feed URL and last refresh. Without the authentication fields the channel loads
            // with AuthNeeded false.
            Channel old = Channel.ParseStringDB("'CHANNEL';'News';'http://l/';'D';'15';'1';'http://feed.test/x';'20260102030405'");
            Assert.Equal("http://feed.test/x", old.URL);
            Assert.Equal(15, old.Refresher);
            Assert.False(old.AuthNeeded);
            // Rejected cases: a wrong tag, too few fields, and a non-numeric interval ("often").
            Assert.Throws<FormatException>(() => Channel.ParseStringDB("'ITEM';'a';'b';'c';'1';'0';'u';'20260102030405'"));
            Assert.Throws<FormatException>(() => Channel.ParseStringDB("'CHANNEL';'News';'http://l/'"));
            Assert.Throws<FormatException>(() => Channel.ParseStringDB("'CHANNEL';'News';'l';'D';'often';'1';'u';'x'"));
        }
    }

    public class SettingsFileTests : TestBase
    {
        [Fact]
        public void Settings_SurviveARestart()
        {
            // Every setting asserted after the load is overwritten below before loading, so each
            // assertion passes only if the value came back from the file.
            ConfigManager.MyLanguage = ConfigManager.Language.Italian;
            ConfigManager.EffectSounds = true;
            ConfigManager.startsound = false;
            ConfigManager.ShowTaskbarIcon = false;
            ConfigManager.RestrictAutoRefresh = true;
            ConfigManager.AutoRefresh_From = new DateTime(1977, 7, 27, 22, 0, 0);
            ConfigManager.AutoRefresh_To = new DateTime(1977, 7, 28, 6, 30, 0);
            ConfigManager.LoadImages = false;
            // The registration code contains a semicolon, to check that the settings file escapes
            // it too.
            ConfigManager.Regcode = "a;b";
            Assert.True(ConfigManager.SaveConfigData());

            ConfigManager.MyLanguage = ConfigManager.Language.English;
            ConfigManager.EffectSounds = false;
            ConfigManager.startsound = true;
            ConfigManager.ShowTaskbarIcon = true;
            ConfigManager.RestrictAutoRefresh = false;
            ConfigManager.AutoRefresh_To = DateTime.Now;
            ConfigManager.LoadImages = true;
            ConfigManager.Regcode = "";
            Assert.True(ConfigManager.LoadConfigData());

            // Loading an existing file clears firststart, and Italian comes back as the code "IT".
            Assert.False(ConfigManager.firststart);
            Assert.Equal("IT", ConfigManager.LanguageID);
            Assert.True(ConfigManager.EffectSounds);
            Assert.False(ConfigManager.startsound);
            Assert.False(ConfigManager.ShowTaskbarIcon);
            Assert.True(ConfigManager.RestrictAutoRefresh);
            Assert.Equal(new DateTime(1977, 7, 28, 6, 30, 0), ConfigManager.AutoRefresh_To);
            Assert.False(ConfigManager.LoadImages);
            Assert.Equal("a;b", ConfigManager.Regcode);
        }

        [Fact]
        public void Settings_MissingFileIsAFirstStartAndAWrongHeaderIsRefused()
        {
            // A missing file is not an error: LoadConfigData succeeds and marks the run as a first
            // start.
            Assert.True(ConfigManager.LoadConfigData(Dir, "none.cfg"));
            Assert.True(ConfigManager.firststart);

            // A different first line makes the whole file refused. Even the valid EffectSounds
            // line after it is not applied, and the TestBase default of false remains.
            File.WriteAllText(Dir + "bad.cfg", "'Something else'\n'EffectSounds';'1'\n");
            Assert.False(ConfigManager.LoadConfigData(Dir, "bad.cfg"));
            Assert.False(ConfigManager.EffectSounds);
        }

        [Fact]
        public void Settings_MalformedLinesAreSkipped()
        {
            // A line with no value and a language line with a non-numeric value are each skipped.
            // The language keeps its default, and the valid line after them is still applied.
            File.WriteAllText(Dir + "odd.cfg", "'MASPware FeedChaser Configuration'\n'lang'\n'lang';'x'\n'EffectSounds';'1'\n");
            Assert.True(ConfigManager.LoadConfigData(Dir, "odd.cfg"));
            Assert.Equal(ConfigManager.Language.English, ConfigManager.MyLanguage);
            Assert.True(ConfigManager.EffectSounds);
        }

        [Fact]
        public void LanguageID_RoundTripsAllSixAndFallsBackToEnglish()
        {
            // Each of the six codes selects a language that reports the same code back.
            foreach (string id in new[] { "DE", "EN", "FR", "NL", "IT", "ES" })
            {
                ConfigManager.LanguageID = id;
                Assert.Equal(id, ConfigManager.LanguageID);
            }
            // An unknown code selects English, and an enum value outside the defined languages
            // reports "EN", so neither direction fails on values outside the six.
            ConfigManager.LanguageID = "XX";
            Assert.Equal(ConfigManager.Language.English, ConfigManager.MyLanguage);
            ConfigManager.MyLanguage = (ConfigManager.Language)42;
            Assert.Equal("EN", ConfigManager.LanguageID);
        }

        [Fact]
        public void AutoRefreshAllowed_OnlyInsideTheWindowEvenAcrossMidnight()
        {
            // With RestrictAutoRefresh off, the TestBase default, refreshing is allowed at any
            // time.
            Assert.True(ConfigManager.AutoRefreshAllowed());
            ConfigManager.RestrictAutoRefresh = true;
            // The date part is fixed and only the time of day follows the clock, so the window
            // sits at the same place relative to now whenever the test runs.
            DateTime from = new DateTime(1977, 7, 27).Add(DateTime.Now.AddHours(1).TimeOfDay);

            // Starting an hour from now and lasting 23.5 hours: the window opened yesterday and is still open.
            ConfigManager.AutoRefresh_From = from;
            ConfigManager.AutoRefresh_To = from.AddHours(23.5);
            Assert.True(ConfigManager.AutoRefreshAllowed());

            // A 30-minute window from now+1h to now+1.5h lies wholly ahead, so now is outside it.
            ConfigManager.AutoRefresh_To = from.AddMinutes(30);
            Assert.False(ConfigManager.AutoRefreshAllowed());

            // An end two hours before the start, at now−1h, gives a window that runs from now+1h
            // round to now−1h. That window leaves out the span from now−1h to now+1h, which holds
            // the current time.
            ConfigManager.AutoRefresh_To = from.AddHours(-2);
            Assert.False(ConfigManager.AutoRefreshAllowed());
        }
    }

    public class ChannelListTests : TestBase
    {
        [Fact]
        public void Channels_AreUniqueByUrlAndRenumberedOnRemoval()
        {
            // Duplicates are refused whether added by URL string or as a Channel object, so five
            // adds give three channels. Channel_Exists matches a URL padded with spaces.
            DataManager.Channel_Add("http://feed.test/a");
            DataManager.Channel_Add("http://feed.test/a");
            DataManager.Channel_Add(new Channel("http://feed.test/b"));
            DataManager.Channel_Add(new Channel("http://feed.test/b"));
            DataManager.Channel_Add("http://feed.test/c");
            Assert.Equal(3, DataManager.Channel_Count);
            Assert.True(DataManager.Channel_Exists(new Channel(" http://feed.test/c ")));

            // Removing by URL renumbers the remaining IDs from 0 so they match list positions.
            // Removing an index past the end is ignored, and Channel_Get past the end returns
            // null.
            DataManager.Channel_Remove("http://feed.test/a");
            Assert.Equal(2, DataManager.Channel_Count);
            Assert.Equal(0, DataManager.Channel_Get(0).ID);
            Assert.Equal(1, DataManager.Channel_Get(1).ID);
            DataManager.Channel_Remove(5);
            Assert.Equal(2, DataManager.Channel_Count);
            Assert.Null(DataManager.Channel_Get(2));

            // Replace drops the channel at the index, and the new one lands at the end rather than
            // in its place: the list b, c becomes c, d.
            DataManager.Channel_Replace(0, new Channel("http://feed.test/d"));
            Assert.Equal("http://feed.test/c", DataManager.Channel_Get(0).URL);
            Assert.Equal("http://feed.test/d", DataManager.Channel_Get(1).URL);
        }

        [Fact]
        public void Catalogue_IsRebuiltWithoutDuplicates()
        {
            // Refilling the catalogue does not add its entries twice. Adding an entry whose URL is
            // already present is ignored, even with another title and language.
            DataManager.FillPredefinedData();
            int count = DataManager.PredefinedChannels_Count;
            DataManager.FillPredefinedData();
            Assert.Equal(count, DataManager.PredefinedChannels_Count);
            DataManager.PredefinedChannels_Add("Again", DataManager.PredefinedChannels_Get(0).URL, "", ConfigManager.Language.Dutch);
            Assert.Equal(count, DataManager.PredefinedChannels_Count);
            Assert.Null(DataManager.PredefinedChannels_Get(count));
        }
    }
}
