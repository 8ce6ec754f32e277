using System;
using System.Collections.Generic;
using System.Text;

namespace DomainModel.Core.Common.Utility
{
    public class StringFunctions
    {

        // create a list of strings that need not to be title cased
        private static List<string> s_exceptions;
        /// <summary>
        /// Entries are lowercase because FixCase looks them up with value.ToLower(), so "III" or
        /// "ii" come back unchanged.
        /// </summary>
        static StringFunctions()
        {
            // exceptions for Title Case functions
            s_exceptions = new List<string>();
            s_exceptions.Add("iii");
            s_exceptions.Add("ii");
            s_exceptions.Add("iv");
        }

        public static bool ListContains(List<string> list, string value)
        // overload for list search
        {
            return ListContains(list, value, true);
        }

        /// <summary>
        /// With ignoreCase both sides are upper-cased, so value must not be null. An empty list
        /// gives false.
        /// </summary>
        public static bool ListContains(List<string> list, string value, bool ignoreCase)
        {
            foreach (string item in list)
            {
                if (ignoreCase == true)
                {
                    if (item.ToUpper() == value.ToUpper()) { return true; }
                }
                else
                {
                    if (item == value) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first exception in the chain whose type equals exceptionToStartAt exactly, so
        /// derived types don't match. With no match, the whole chain from ex is formatted.
        /// </summary>
        public static string FormatException(Exception ex, Type exceptionToStartAt)
        {
            Exception currentEx = ex;
            while (currentEx != null && currentEx.GetType() != exceptionToStartAt)
            {
                currentEx = currentEx.InnerException;
            }
            //if there is no inner exception matching the type, go back to the top exception instead of returning null
            if (currentEx == null)
                return FormatException(ex);
            else
                return FormatException(currentEx);
        }

        public static string GetExceptionMessage(Exception ex, Type exceptionToStartAt)
        {
            Exception currentEx = ex;
            while (currentEx != null && currentEx.GetType() != exceptionToStartAt)
            {
                currentEx = currentEx.InnerException;
            }
            //if there is no inner exception matching the type, go back to the top exception instead of returning null
            if (currentEx == null)
                return ex.Message;
            else
                return currentEx.Message;
        }

        /// <summary>
        /// The top exception is written unindented and each inner one is indented twelve spaces.
        /// The 32766-character cut can end the text mid-entry.
        /// </summary>
        public static string FormatException(Exception ex)
        {
            StringBuilder txt = new StringBuilder();
            txt.AppendFormat("{0} Message: {1}{2}Stack Trace: {3}{4} Source: {5}{6}{7}",
                              ex.GetType().Name,
                              ex.Message,
                              Environment.NewLine,
                              ex.StackTrace,
                              Environment.NewLine,
                              ex.Source, Environment.NewLine, Environment.NewLine);

            Exception inner = null;
            try
            {
                inner = ex.InnerException;
            }
            catch { }
            while (inner != null)
            {
                txt.AppendFormat("            {0} Message: {1}{2}Stack Trace: {3}{4} Source: {5}{6}{7}",
                                 inner.GetType().Name,
                                 inner.Message,
                                 Environment.NewLine,
                                 inner.StackTrace,
                                 Environment.NewLine,
                                 inner.Source, Environment.NewLine, Environment.NewLine);
                inner = inner.InnerException;
            }

            // Fix a max length problem - 32766 characters
            if (txt.Length > 32766)
                return txt.ToString().Substring(0, 32766);
            else
                return txt.ToString();
        }

        public static int CountOfChar(string value, char charToFind)
        {
            int count = 0;
            for (int inx = 0; inx < value.Length; inx++)
            {
                if (value[inx] == charToFind)
                {
                    count++;
                }
            }
            return count;
        }

        public static string FixCase(string value)
        {
            // this function passes in:
            // - all upper strings, i.e., "SYLVANIA"
            // - strings which have embedded whitespace, i.e., "G.E. '86" 
            //
            // this function returns:
            // - proper-case object names, i.e., "Sylvania"

            if (value != null)
            {
                // don't fix it if it's on the exceptions list
                if (s_exceptions.Contains(value.ToLower()))
                {
                    return value;
                }
                else
                {
                    // ToTitleCase leaves all-upper words alone as acronyms, so all-caps input is
                    // lowered first: "SYLVANIA" becomes "sylvania", then "Sylvania".
                    if (value.ToUpper() == value)
                    {
                        // value is all caps - convert to lower
                        value = value.ToLower();
                    }
                    value = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(value);
                }
            }
            return value;
        }

        public static bool IsNumeric(string value)
        {
            float thisNum = 0;

            // Parses with the current culture and float's default styles, so "1,000" is numeric
            // under en-US; null gives false.
            return float.TryParse(value, out thisNum);
        }

        public static string GetStringValueBetweenToken(string value, string s1)
        {
            return GetStringValueBetweenToken(value, s1, "_");
        }

        /// <summary>
        /// Returns the text after the first s1 up to the next s2, or to the end. "PR_100x150.JPG"
        /// with "_" and "x" gives "100".
        /// </summary>
        public static string GetStringValueBetweenToken(string value, string s1, string s2)
        {
            // this method is useful for processing near standard filenames such as
            // YYYY_MM_patternID_partnerID_productID_ImageWidthxImageHeight.extension
            // i.e. "2008_11_25_09_01_DS09001550_SM16001825_PR_100x150.JPG"
            // s1 is usually "_"
            // s2 will usually be either "_" or "x", which is the delimiter used

            string test = value.Substring(value.IndexOf(s1) + s1.Length);
            int pos = test.IndexOf(s2);
            if (pos > -1)
            {
                return test.Substring(0, pos);
            }
            else
            {
                return test;
            }
        }

    }
}
