/*
 * Holds one set of conditions for diagnostic messages (time bounds, a type list and keywords) and
 * tests a message against all of them in Validate. A message passes only if it meets every
 * condition that is set. DateTime.MinValue marks an unset time, and null marks unset types or
 * keywords. SetKeywords parses a search string into keywords, and KeywordPattern joins them back
 * into one string. DiagnosticMessageControl uses one instance to choose the shown messages and
 * another to drop messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalmelin.Security.CCVMS.ThirdParty.Utils
{
	internal class MessageFilter
    {
        public enum KeywordOperator
        {
            Include,Exclude
        }

        // Message keywords 
        public string[] Keywords { get; private set; }

        // Keyword filter operator
        public KeywordOperator Operator { get; set; }

        // Message types
        public List<DiagnosticMessage.MessageType> Types { get; set; }

        // Message before this time
        public DateTime BeforeTime { get; set; }

        // Message after this time
        public DateTime AfterTime { get; set; }

        // Message occurs at this time
        public DateTime OccurTime { get; set; }

        // No filter?
        public bool IsEmpty
        {
            get
            {
                // Treats an empty type list the same as null. The control relies on this to decide
                // whether to skip the filter altogether.
                return BeforeTime == DateTime.MinValue
                    && AfterTime == DateTime.MinValue
                    && OccurTime == DateTime.MinValue
                    && (Types == null || Types.Count == 0)
                    && (Keywords == null || Keywords.Length == 0);

            }
        }

        public bool HasTypes { get { return Types != null && Types.Count > 0; } }

        public bool HasTimes
        {
            get { return BeforeTime != DateTime.MinValue || AfterTime != DateTime.MinValue || OccurTime != DateTime.MinValue; }
        }
        public bool HasKeywords { get { return Keywords != null && Keywords.Length > 0; } }

        // Search pattern made of all keywords
        public string KeywordPattern
        {
            get
            {
                // Keywords are joined with spaces, and any keyword that contains a space is
                // quoted, so the result can be passed back to SetKeywords. Example: camera and
                // frame drop give camera "frame drop".
                if (!HasKeywords)
                    return "";

                string pattern = "";
                foreach (string key in Keywords)
                {
                    if (!string.IsNullOrEmpty(pattern))
                        pattern += " ";
                    // add " if contains space
                    if (Regex.Match(key, " ").Success)
                    {
                        pattern += string.Format("\"{0}\"", key);
                    }
                    else
                    {
                        pattern += key;
                    }
                }
                return pattern;
            }
        }

        public MessageFilter()
        {
            // MinValue is the "not set" marker for all three times, so a bound of exactly MinValue
            // cannot be expressed.
            this.BeforeTime  = DateTime.MinValue;
            this.AfterTime = DateTime.MinValue;
            this.OccurTime = DateTime.MinValue;
            this.Types = null;
        }

        // Validate candidate message if matches the filter
        public bool Validate(DiagnosticMessage message)
        {
            if (this.BeforeTime != DateTime.MinValue)
            {
                // Both bounds are strict: a message stamped exactly at BeforeTime or AfterTime is
                // rejected.
                if (message.Time.CompareTo(this.BeforeTime) >= 0)
                    return false;
            }

            if (this.AfterTime != DateTime.MinValue)
            {
                if (message.Time.CompareTo(this.AfterTime) <= 0)
                    return false;
            }

            if (this.OccurTime != DateTime.MinValue)
            {
                // OccurTime needs a match down to the tick.
                if (message.Time.CompareTo(this.OccurTime) != 0)
                    return false;
            }

            // A non-null list admits only the types it holds, so in this method a non-null empty
            // list admits none.
            if (Types != null && !Types.Contains(message.Type))
                return false;

            // A null or empty message text skips the keyword test and passes.
            if (Keywords != null && Keywords.Length>0 && !string.IsNullOrEmpty(message.Message))
            {
                bool matched = false;
                foreach (string key in this.Keywords)
                {
                    // Case-insensitive substring test. Example with keywords error and timeout:
                    // "Connection Timeout" matches, so Include passes it and Exclude rejects it.
                    matched = message.Message.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (matched)
                    {
                        if (this.Operator == KeywordOperator.Include)
                            break;

                        if (this.Operator == KeywordOperator.Exclude)
                            return false;
                    }
                }
                // Under Exclude, reaching this line means no keyword was found, so the message
                // passes. Under Include, finding none means the message fails.
                if (!matched && this.Operator == KeywordOperator.Exclude)
                    matched = true;
                return matched;
            }

            return true;
        }


        // Parse a key words string to add to filter
        public void SetKeywords(string keywords)
        {
            // Null input leaves Keywords null. Any other input produces an array, which is empty
            // if no words are found.
            Keywords = null;
            if (keywords == null)
                return;

            HashSet<string> keyset = new HashSet<string>();

            // check " first
            string pattern = "\"[^\"]*\"";
            // Quoted phrases are taken first and removed from the text, so their words are not
            // added again one by one. Example: camera "frame drop" ptz-1 yields frame drop, camera
            // and ptz-1.
            MatchCollection match = Regex.Matches(keywords, pattern, RegexOptions.IgnoreCase);
            if (match.Count > 0)
            {
                foreach (Match mi in match)
                {
                    string text = mi.Value.Trim();
                    keywords = keywords.Replace(text, "");
                    text = text.Trim('\"');
                    if (!string.IsNullOrEmpty(text))
                        keyset.Add(text);
                }
            }

            // The remaining tokens are runs of word characters and hyphens, and any other
            // character splits them.
            pattern = @"[\w-]+";
            match = Regex.Matches(keywords, pattern, RegexOptions.IgnoreCase);
            if (match.Count > 0)
            {
                foreach (Match mi in match)
                {
                    string text = mi.Value.Trim();
                    if (!string.IsNullOrEmpty(text))
                        keyset.Add(text);
                }
            }


            // The HashSet drops duplicates, and the array follows the set's enumeration order.
            Keywords = new string[keyset.Count];
            keyset.CopyTo(Keywords);

        } // SetKeywords

    } // end of MessageFilter

} // end of namespace
