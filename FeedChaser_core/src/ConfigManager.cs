/*
 * Holds the application's settings as static fields shared by the whole process, and reads and
 * writes them to a line-based text file of quoted key;value pairs. LoadConfigData checks the
 * header line and then assigns each recognised key, skipping lines that fail. SaveConfigData
 * writes the same fields back in a fixed order through Core's PrepareForSave helpers. Derived
 * members build version strings, map the language to a two-letter code, compare the registration
 * code with one computed from the owner name, check a daily auto-refresh window, and look for a
 * non-loopback local address. Because all state is static, a load overwrites whatever was set
 * before it.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using MASPware;

namespace FeedChaser_core
{
    public class ConfigManager
    {
        /// <summary>
        /// RPN String
        /// </summary>
        private const string RPNstring = "M M * M M c * * + c c * + i key * + P P * + M P M * * + M M * +";
        
        /// <summary>
        /// Substituted for every "P" in the RPN expression, so changing it changes the code
        /// IsRegistered expects.
        /// </summary>
        private static string prodid="1701";
        public static string prodid_PL = "34595";

        
        /// <summary>
        /// The major and minor parts appear in VersionLong and VersionShort; the patch part does
        /// not. version_major is also substituted for every "M" in RPN, so it changes the expected
        /// registration code too.
        /// </summary>
        public static string version_major = "1";
        public static string version_minor = "5";
        public static string version_patch = "0";
        /// <summary>
        /// "PL" makes IsPLEdition true, and any non-blank value is appended in brackets to both
        /// version strings.
        /// </summary>
        public static string version_custom = "PL";

        

        //Known Languages for FeedChaser
        public enum Language { German, English, French, Dutch, Italian, Spanish };
        /// <summary>
        /// Saved as its numeric enum value, so reordering Language changes how existing config
        /// files load.
        /// </summary>
        public static Language MyLanguage = Language.English;

        //Filepaths
        public static string homepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\";
        /// <summary>
        /// Combined with homepath by the parameterless SaveConfigData and LoadConfigData.
        /// </summary>
        public static string configfile = "FeedChaser.cfg";

        //Default Database Filepaths
        public static string dbpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\";
        public static string dbfile = "FeedChaser.db";
        
        //Runtime Vars
        public static bool firststart = false;
        /// <summary>
        /// Persisted under the key "StartSound".
        /// </summary>
        public static bool startsound = true;


        //Saved Runtime Vars
        public static string Regcode = "";
        /// <summary>
        /// IsRegistered computes the expected Regcode from this name.
        /// </summary>
        public static string Ownername = "";
        public static bool EffectSounds = true;
        public static bool AutoConnect = false;
        public static bool RestrictAutoRefresh = false;
        /// <summary>
        /// Only the time of day of the start is used. The window length is AutoRefresh_To minus
        /// AutoRefresh_From, so a window crossing midnight needs To on a later date than From. The
        /// defaults give a window from 00:00:00 to 23:59:59.
        /// </summary>
        public static DateTime AutoRefresh_From = new DateTime(1977, 7, 27, 0, 0, 0);
        public static DateTime AutoRefresh_To = new DateTime(1977, 7, 27, 23, 59, 59);
        public static bool LoadImages = true;
        public static bool ShowTaskbarIcon = true;


        /// <summary>
        /// Set the language
        /// </summary>
        /// <param name="l"></param>
        public static void SetLanguage(Language l)
        {
            MyLanguage = l;
        }


        /// <summary>
        /// Versionnumber - Long
        /// </summary>
        public static string VersionLong
        {
            // Example: major "1", minor "5" and custom "PL" give "Version 1.5 [PL]".
            get {
                string v = "Version " + version_major + "." + version_minor;
                if(version_custom.Trim().Length>0)
                    v+=" [" + version_custom + "]";
                return v;
            }
        }
        /// <summary>
        /// Versionnumber - Short
        /// </summary>
        public static string VersionShort
        {
            get
            {
                // Same parts as VersionLong, but compact: "V1.5[PL]", with no space before the
                // bracket.
                string v = "V" + version_major + "." + version_minor;
                if (version_custom.Trim().Length > 0)
                    v += "["+version_custom+"]";
                return v;
            }
        }

        public static bool IsPLEdition
        {
            get
            {
                // Unlike the version strings, the value is not trimmed here, so " PL" does not
                // count.
                if (version_custom.CompareTo("PL") == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The getter and setter are inverses for the six known languages. The getter's default
        /// covers enum values outside them, such as a stray number loaded from the config file. The
        /// setter is case-sensitive, so "de" or any unknown code selects English.
        /// </summary>
        public static string LanguageID
        {
            get{
                switch (MyLanguage)
                {
                    case Language.Dutch:
                        return "NL";
                    case Language.English:
                        return "EN";
                    case Language.French:
                        return "FR";
                    case Language.German:
                        return "DE";
                    case Language.Italian:
                        return "IT";
                    case Language.Spanish:
                        return "ES";
                    default:
                        return "EN";
                }
            }
            set {
                switch (value)
                {
                    case "NL":
                        MyLanguage = Language.Dutch;
                        break;
                    case "EN":
                        MyLanguage = Language.English;
                        break;
                    case "FR":
                        MyLanguage = Language.French;
                        break;
                    case "DE":
                        MyLanguage = Language.German;
                        break;
                    case "IT":
                        MyLanguage = Language.Italian;
                        break;
                    case "ES":
                        MyLanguage = Language.Spanish;
                        break;
                    default:
                        MyLanguage = Language.English;
                        break;
                }
            }
        }
        /// <summary>
        /// RPN
        /// </summary>
        public static string RPN
        {
            get
            {
                // Only the M and P tokens are replaced. For example, "M M *" becomes "1 1 *", and
                // the other tokens are left for RPNCodeEvaluator.
                return RPNstring.Replace("M", version_major).Replace("P", prodid);
            }
        }

        public static bool IsRegistered {
            get { 
                try{
                    // Any exception from the evaluator counts as not registered.
                    string res = RPNCodeEvaluator.CalculateCode(Ownername, RPN);
                    // An exact, case-sensitive string match decides registration.
                    if (Regcode == res)
                        return true;
                    else
                        return false;
                }catch(Exception){
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true when RestrictAutoRefresh is off. Otherwise it places the configured window
        /// on today if its start time has already passed, or on yesterday if not. Example: with
        /// From 08:00 and To 18:00 on the same date, 12:00 falls in today's 08:00–18:00 and gives
        /// true. At 07:00 the window is yesterday's 08:00–18:00, so the result is false. With From
        /// 22:00 and To 06:00 the next day, the window is 8 h long, and 02:00 lies inside yesterday
        /// 22:00 to today 06:00.
        /// </summary>
        public static bool AutoRefreshAllowed()
        {
            if (RestrictAutoRefresh)
            {
                TimeSpan frame = AutoRefresh_To - AutoRefresh_From;
                DateTime RefSpanFrom, RefSpanTo;
                if (AutoRefresh_From.TimeOfDay.Ticks < DateTime.Now.TimeOfDay.Ticks)
                    RefSpanFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, AutoRefresh_From.Hour, AutoRefresh_From.Minute, AutoRefresh_From.Second);
                else
                {
                    TimeSpan ts1 = new TimeSpan(1, 0, 0, 0);
                    // Rebuilds yesterday's date with From's hour, minute and second. Milliseconds
                    // are dropped.
                    RefSpanFrom = new DateTime(DateTime.Today.Subtract(ts1).Year, DateTime.Today.Subtract(ts1).Month, DateTime.Today.Subtract(ts1).Day, AutoRefresh_From.Hour, AutoRefresh_From.Minute, AutoRefresh_From.Second);
                }

                RefSpanTo = RefSpanFrom.Add(frame);

                
                // Both ends of the window are inclusive.
                if (DateTime.Now.Ticks >= RefSpanFrom.Ticks && DateTime.Now.Ticks <= RefSpanTo.Ticks)
                    return true;

                return false;
            }
            else
                return true;
        }

        public static bool IsConnected
        {
            get
            {
                // Stays false on any exception. Only the first address of the local host entry is
                // checked; no remote host is contacted.
                bool connected = false;
                
                try{
                    string HostName = Dns.GetHostName();
                    IPHostEntry IPHost = Dns.GetHostEntry(HostName);
                    String ip = IPHost.AddressList[0].ToString();

                    if (ip.CompareTo(IPAddress.Parse("127.0.0.1").ToString()) != 0)
                        connected = true;
                }catch(Exception){	}
                
                return connected;
            }
        }

        public static bool SaveConfigData()
        {
            return SaveConfigData(homepath, configfile);
        }

        /// <summary>
        /// Overwrites the file (append is false). It writes the header, then one 'key';'value' line
        /// per setting. The language is written as a number. An exception returns false and can
        /// leave a partly written file.
        /// </summary>
        public static bool SaveConfigData(string path, string filename)
        {
            // Starts as null so the catch block can tell whether the file was ever opened.
            StreamWriter writer = null;
            try
            {
                //Setup Path
                if (path.Substring(path.Length - 1, 1).CompareTo("/") != 0)
                    path = path + "/";

                //Open File
                writer = new StreamWriter(path + filename, false);

                //Write Header
                writer.WriteLine("'MASPware FeedChaser Configuration'");
                //Save Data

                //Save Registration
                writer.WriteLine("'regcode';'" + Core.PrepareForSave(Regcode) + "'");

                //Save Database Path
                writer.WriteLine("'dbpath';'" + Core.PrepareForSave(dbpath) + "'");

                //Save language
                writer.WriteLine("'lang';'" + Core.PrepareForSave((double)MyLanguage) + "'");

                //Save EffectSounds
                writer.WriteLine("'EffectSounds';'" + Core.PrepareForSave(EffectSounds) + "'");

                //Save TaskbarIcon
                writer.WriteLine("'TaskbarIcon';'" + Core.PrepareForSave(ShowTaskbarIcon) + "'");

                //Save AutoConnect
                writer.WriteLine("'AutoConnect';'" + Core.PrepareForSave(AutoConnect) + "'");

                //Save RestrictAutoRefresh
                writer.WriteLine("'RestrictAutoRefresh';'" + Core.PrepareForSave(RestrictAutoRefresh) + "'");

                //Save AutoRefreshFROM
                writer.WriteLine("'AutoRefreshFROM';'" + Core.PrepareForSave(AutoRefresh_From) + "'");

                //Save AutoRefreshTO
                writer.WriteLine("'AutoRefreshTO';'" + Core.PrepareForSave(AutoRefresh_To) + "'");

                //Save LoadImages
                writer.WriteLine("'LoadImages';'" + Core.PrepareForSave(LoadImages) + "'");

                //Save StartSound
                writer.WriteLine("'StartSound';'" + Core.PrepareForSave(startsound) + "'");

                //Close File
                writer.Close();

                return true;

            }catch(Exception){
                // The file is closed even so; flushing what is left may fail again.
                if (writer != null) try { writer.Close(); } catch (Exception) { }
                return false;
            }
        }

        public static bool LoadConfigData()
        {
            return LoadConfigData(homepath, configfile);
        }

        public static bool LoadConfigData(string path, string filename)
        {

            // Runs before the file is read, so a dbpath loaded below does not get this trailing
            // "/".
            if (dbpath.Substring(dbpath.Length - 1, 1).CompareTo("/") != 0)
                dbpath = dbpath + "/";

            StreamReader reader = null;
            try
            {
                // A missing file is not an error: it sets firststart, keeps every default and
                // returns true.
                if (File.Exists(path + filename))
                {

                    //Indicate Firststart
                    firststart = false;

                    //Open config file
                    reader = new StreamReader(path + filename);
                    

                    //Data structure
                    string split = ";";
                    string[] temp;

                    //Read Header and verify data
                    string currentline = reader.ReadLine();
                    // An empty file, or a first field that is not the expected header, returns
                    // false before any setting is changed.
                    if (currentline != null)
                    {
                        temp = currentline.Split(split.ToCharArray());
                        if (temp[0].Trim(new char[] { '\'' }).CompareTo("MASPware FeedChaser Configuration") != 0)
                        {
                            reader.Close();
                            return false;
                        }
                    }else{
                            reader.Close();
                            return false;
                    }
                    
                    //Now read in Data
                    while ((currentline = reader.ReadLine()) != null)
                    {
                        // Each line has its own try. A malformed line, such as one with no ';'
                        // where temp[1] throws, is skipped and the rest still load.
                        try
                        {
                            //Extract data
                            temp = currentline.Split(split.ToCharArray());

                            //Determin Datafield
                            switch (temp[0].Trim(new char[] { '\'' }))
                            {
                                // Keys not listed fall through the switch, so unknown lines are
                                // ignored. Only the text between the first and second ';' is used
                                // as the value.
                                case "regcode":
                                    Regcode = Core.PrepareStringFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "dbpath":
                                    dbpath = Core.PrepareStringFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "lang":
                                    // The number is cast without a range check. An unknown value
                                    // maps to "EN" in LanguageID.
                                    MyLanguage = (Language)Core.PrepareIntegerFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "EffectSounds":
                                    EffectSounds = Core.PrepareBoolFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "TaskbarIcon":
                                    ShowTaskbarIcon = Core.PrepareBoolFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "AutoConnect":
                                    AutoConnect = Core.PrepareBoolFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "RestrictAutoRefresh":
                                    RestrictAutoRefresh = Core.PrepareBoolFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "AutoRefreshFROM":
                                    AutoRefresh_From = Core.PrepareDateTimeFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "AutoRefreshTO":
                                    AutoRefresh_To = Core.PrepareDateTimeFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "LoadImages":
                                    LoadImages = Core.PrepareBoolFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                                case "StartSound":
                                    startsound = Core.PrepareBoolFromLoad(temp[1].Trim(new char[] { '\'' }));
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                    }

                    //Close File
                    reader.Close();

                }
                else
                    firststart = true;

                // The same true result covers both a completed read and a missing file; firststart
                // tells them apart.
                return true;

            }catch(Exception){
                if (reader != null) reader.Close();
                // A failure while reading leaves the settings read so far in place and clears
                // firststart.
                firststart = false;
                return false;
            }
        }
    }
}
