/*
 * Represents one feed entry: its title, link and description, optional enclosure data, a
 * publication date, and read-state flags. ToStringDB turns it into a one-line 'ITEM' record for
 * storage, and ParseStringDB reverses that. The enclosure fields are optional when parsing, so
 * shorter records still load.
 */
using System;

namespace FeedChaser_core
{
    public class Item
    {
        public string Title = "";
        public string Link = "";
        public string Description = "";
        public string EnclosureURL = "";
        public string EnclosureType = "";
        public int EnclosureLength = 0;
        /// <summary>
        /// This default date is a sentinel meaning "no date". HasPubDate compares only the Date
        /// part against it.
        /// </summary>
        public DateTime PubDate = new DateTime(1977, 7, 27);
        
        /// <summary>
        /// IsUnread is stored by ToStringDB. IsNewItem and PubDate are not.
        /// </summary>
        public bool IsNewItem = false;
        public bool IsUnread = true;

        public bool HasPubDate
        {
            get {
                if (PubDate.Date != new DateTime(1977, 7, 27))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// An overload, not an override of object.Equals, so default collection lookups do not use
        /// it. It compares only Title, Description and Link, and ignores the enclosure, date and
        /// flags.
        /// </summary>
        public bool Equals(Item item){
            if (item.Title.Equals(Title) && item.Description.Equals(Description) && item.Link.Equals(Link))
                return true;
            else
                return false;
        }

        public string ToStringDB()
        {
            // The last four fields share one pair of quotes: 'unread;url;type;len'. Splitting on
            // ';' and trimming quotes from each piece still yields separate values, for example
            // "len'" becomes len.
            return "'ITEM';'" + Core.PrepareForSave(Title) + "';'" + Core.PrepareForSave(Link) + "';'" + Core.PrepareForSave(Description) + "';'" + Core.PrepareForSave(IsUnread) + ";" + Core.PrepareForSave(EnclosureURL) + ";" + Core.PrepareForSave(EnclosureType) + ";" + Core.PrepareForSave(EnclosureLength) + "'";
        }

        public static Item ParseStringDB(string str)
        {
            string split = ";";
            string[] temp = str.Split(split.ToCharArray());
            try
            {
                if (temp[0].Trim(new char[] { '\'' }).CompareTo("ITEM") == 0)
                {
                    Item r = new Item();
                    r.Title = Core.PrepareStringFromLoad(temp[1].Trim(new char[] { '\'' }));
                    r.Link = Core.PrepareStringFromLoad(temp[2].Trim(new char[] { '\'' }));
                    r.Description = Core.PrepareStringFromLoad(temp[3].Trim(new char[] { '\'' }));
                    r.IsUnread = Core.PrepareBoolFromLoad(temp[4].Trim(new char[] { '\'' }));
                    
                    // Records with only five fields leave the enclosure defaults in place.
                    if(temp.Length>5)
                        r.EnclosureURL = Core.PrepareStringFromLoad(temp[5].Trim(new char[] { '\'' }));
                    if (temp.Length > 6)
                        r.EnclosureType = Core.PrepareStringFromLoad(temp[6].Trim(new char[] { '\'' }));
                    if (temp.Length > 7)
                        r.EnclosureLength = Core.PrepareIntegerFromLoad(temp[7].Trim(new char[] { '\'' }));

                    return r;
                }
                else
                    throw new FormatException();
            }
            catch (Exception) {
                // Any failure, including fewer than five fields, is rethrown as FormatException,
                // so callers need to catch only that type.
                throw new FormatException();
            }
        }


    }
}
