/*
 * Splits command strings at their first space or carriage return. HandleMessage uses word1 for the
 * command name and word1_a for its parameter, so "H_ReadFile a b" gives "H_ReadFile" and "a b";
 * with no space, word1_a returns an empty string.
 */
namespace SYRIVO.Net.Client45
{
    // syntactic sugar, to make coding easier to read
    public static class TextHelper
    {
        // these functions are used to cut out the specefied element off of an "<element> <restofthestring>" string

        public static string word1(string s)
        {
            string r = "";
            string[] split = s.Split(new char[] { ' ' });
            if (split.Length > 0)
            {
                return split[0];
            }
            else
            {
                return r;
            }
        }

        public static string word1_a(string s)
        {
            string r = "";
            int x = s.IndexOf(" ");
            if (x > -1)
            {
                return s.Substring(x + 1);
            }
            else
            {
                return r;
            }
        }

        public static string line1(string s)
        {
            string r = "";
            // Empty pieces are dropped, so "\r\rx" gives "x".
            string[] split = s.Split(new string[] { "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (split.Length > 0)
            {
                return split[0];
            }
            else
            {
                return r;
            }
        }

        public static string line1_a(string s)
        {
            string r = "";
            int x = s.IndexOf("\r");
            if (x > -1)
            {
                // Skips one \n after the \r, so "a\r\nb" gives "b" and "a\r" gives an empty
                // string.
                return s.Substring(s.Length > x + 1 && s[x + 1] == '\n' ? x + 2 : x + 1);
            }
            else
            {
                return r;
            }
        }

    }

}
