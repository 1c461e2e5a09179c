/*
 * Loads an embedded semicolon-separated table of interface strings into six parallel per-language
 * lists, then translates English text by finding its row in the English list and reading the same
 * row from the configured language's list. LoadLocalizations has to run first; until it has, or if
 * it failed, every lookup finds nothing and returns the English text. Each returned string has its
 * <WEBSITE> placeholder replaced by a link chosen from the edition and language. The month and
 * weekday helpers map numbers to English names and send them through the same lookup.
 */
using System;
using System.Text;
using System.Timers;
using System.Collections;
using System.Reflection;
using System.IO;

namespace FeedChaser_WM
{
    class LanguageManager
    {
        /// <summary>
        /// Filled row by row from the table, so a phrase's English text and its translations share
        /// one index across these lists.
        /// </summary>
        private static System.Collections.ArrayList langEN = new System.Collections.ArrayList();
        private static System.Collections.ArrayList langDE = new System.Collections.ArrayList();
        private static System.Collections.ArrayList langFR = new System.Collections.ArrayList();
        private static System.Collections.ArrayList langNL = new System.Collections.ArrayList();
        private static System.Collections.ArrayList langES = new System.Collections.ArrayList();
        private static System.Collections.ArrayList langIT = new System.Collections.ArrayList();

        /// <summary>
        /// Replaces all six lists with new empty ones first, so calling it again reloads rather
        /// than appends. It returns false only when opening or reading the resource throws, for
        /// example when the stream is null and the StreamReader constructor rejects it. In that
        /// case the lists stay empty or partly filled.
        /// </summary>
        public static bool LoadLocalizations()
        {
            bool ok = true;
            langEN = new ArrayList();
            langDE = new ArrayList();
            langFR = new ArrayList();
            langNL = new ArrayList();
            langES = new ArrayList();
            langIT = new ArrayList();
            string line = "";
            try
            {
                StreamReader filein = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedChaser_WM.localizations.csv"), Encoding.Default);
                string delim = ";";
                string[] vals = null;
                while ((line = filein.ReadLine()) != null)
                {
                    // Blank and whitespace-only lines are skipped without touching the lists.
                    if (line.Trim().Length > 0)
                    {
                        try
                        {
                            // Column order is English, German, Spanish, French, Italian, Dutch.
                            // The row "a;b;c;d;e;f" puts "c" in the Spanish list and "f" in the
                            // Dutch list. A row with fewer than six fields throws here, the
                            // exception is swallowed, and reading continues with the next line.
                            vals = line.Split(delim.ToCharArray());
                            langEN.Add(vals[0]);
                            langDE.Add(vals[1]);
                            langES.Add(vals[2]);
                            langFR.Add(vals[3]);
                            langIT.Add(vals[4]);
                            langNL.Add(vals[5]);
                        }
                        catch (Exception) { }
                    }
                }
                filein.Close();
            }
            catch (Exception)
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Uses a culture-aware CompareTo, where 0 means equal, to do a linear search for the exact
        /// English phrase. The result comes from the matching row of the active language's list.
        /// Any miss, empty cell or failure falls back to the English input.
        /// </summary>
        public static string GetText(string englishtext)
        {
            string text = englishtext;
            int id;
            // get string
            try
            {
                id = -1;
                // With English selected, the search is skipped and id stays -1, so the input is
                // returned with only the placeholder replaced.
                if (FeedChaser_core.ConfigManager.MyLanguage != FeedChaser_core.ConfigManager.Language.English)
                {
                    for (int t = 0; t < langEN.Count; t++)
                    {
                        if (((string)langEN[t]).CompareTo(englishtext) == 0)
                        {
                            id = t;
                            // Pushing t to Count ends the loop at the first match, so a phrase
                            // listed twice always resolves to its earliest row.
                            t = langEN.Count;
                        }
                    }
                }
                if (id == -1)
                    return englishtext.Replace("<WEBSITE>", GetWebsite());

                // A non-English language that matches none of these five branches leaves text as
                // the English input.
                if (FeedChaser_core.ConfigManager.MyLanguage == FeedChaser_core.ConfigManager.Language.German)
                    text = (string)langDE[id];
                if (FeedChaser_core.ConfigManager.MyLanguage == FeedChaser_core.ConfigManager.Language.French)
                    text = (string)langFR[id];
                if (FeedChaser_core.ConfigManager.MyLanguage == FeedChaser_core.ConfigManager.Language.Dutch)
                    text = (string)langNL[id];
                if (FeedChaser_core.ConfigManager.MyLanguage == FeedChaser_core.ConfigManager.Language.Spanish)
                    text = (string)langES[id];
                if (FeedChaser_core.ConfigManager.MyLanguage == FeedChaser_core.ConfigManager.Language.Italian)
                    text = (string)langIT[id];
            }
            catch (Exception)
            {
                return englishtext.Replace("<WEBSITE>", GetWebsite());
            }
            // check if we actually found a translation
            if (text.Trim().Length == 0)
                return englishtext.Replace("<WEBSITE>", GetWebsite());
            else
                return text.Replace("<WEBSITE>", GetWebsite());
        }

        /// <summary>
        /// In the PL edition, the result is a per-language reseller link with prodid_PL appended,
        /// and any language not listed gets the German reseller link. Otherwise, German gets its
        /// own vendor site and every other language gets the default one.
        /// </summary>
        public static string GetWebsite()
        {
            if (FeedChaser_core.ConfigManager.IsPLEdition)
            {
                switch (FeedChaser_core.ConfigManager.MyLanguage)
                {
                    case FeedChaser_core.ConfigManager.Language.German:
                        return "http://reseller-de.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                    case FeedChaser_core.ConfigManager.Language.French:
                        return "http://reseller-fr.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                    case FeedChaser_core.ConfigManager.Language.Italian:
                        return "http://reseller-it.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                    case FeedChaser_core.ConfigManager.Language.Spanish:
                        return "http://reseller-es.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                    case FeedChaser_core.ConfigManager.Language.Dutch:
                        return "http://reseller-nl.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                    case FeedChaser_core.ConfigManager.Language.English:
                        return "http://reseller.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                    default:
                        return "http://reseller-de.example/" + FeedChaser_core.ConfigManager.prodid_PL;
                }
            }
            if (FeedChaser_core.ConfigManager.MyLanguage == FeedChaser_core.ConfigManager.Language.German)
                return "http://www.vendor-de.example";
            else
                return "http://www.vendor.example";
        }

        /// <summary>
        /// Takes 1 to 12, so GetMonth(3) looks up "March". Any other value returns "?", which is
        /// not translated.
        /// </summary>
        public static string GetMonth(int month)
        {
            switch (month)
            {
                case 1: return GetText("January");
                case 2: return GetText("Februrary");
                case 3: return GetText("March");
                case 4: return GetText("April");
                case 5: return GetText("May");
                case 6: return GetText("June");
                case 7: return GetText("July");
                case 8: return GetText("August");
                case 9: return GetText("September");
                case 10: return GetText("October");
                case 11: return GetText("November");
                case 12: return GetText("December");
                default: return "?";
            }
        }

        /// <summary>
        /// Takes 0 for Sunday through 6 for Saturday, the same numbering as .NET's DayOfWeek.
        /// Values outside 0 to 6 return an untranslated "?".
        /// </summary>
        public static string GetDayOfWeek(int dow)
        {
            switch (dow)
            {
                case 0: return GetText("Sunday");
                case 1: return GetText("Monday");
                case 2: return GetText("Tuesday");
                case 3: return GetText("Wednesday");
                case 4: return GetText("Thursday");
                case 5: return GetText("Friday");
                case 6: return GetText("Saturday");
                default: return "?";
            }
        }

    }
}
