/*
 * Word-level text utilities: splitting a sentence on spaces while joining runs of adjacent numeric
 * tokens into one entry, testing whether a string parses as a decimal once spaces are removed, and
 * lower-casing the first character.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Helpers
{
    public static class TextHelper
    {
        /// <summary>
        /// Example: "Bus 12 30 leaves" gives "Bus", "12 30", "leaves". Repeated spaces produce
        /// empty entries, which are kept as words.
        /// </summary>
        public static List<string> SplitAndMergeNumbers(string text)
        {
            List<string> words = new List<string>();
            var words_raw = text.Trim().Split(' ');
            for (int i = 0; i < words_raw.Length; i++)
            {
                string word = words_raw[i];
                string word2 = "";
                if (i < words_raw.Length - 1)
                {
                    word2 = words_raw[i + 1];
                }

                if (IsDecimal(word) && i < words_raw.Length && word2.Length > 0 && IsDecimal(word2))
                {
                    // ignore step, since next word is decimal, than are both needed
                    do
                    {
                        word = word + " " + word2;
                        i++;
                        if (i < words_raw.Length - 1)
                        {
                            word2 = words_raw[i + 1];
                        }
                        else
                        {
                            // The run reached the last word, so the merged entry is added and the
                            // list returned early.
                            words.Add(word);
                            return words;
                        }

                    } while (IsDecimal(word) && i < words_raw.Length && word2.Length > 0 && IsDecimal(word2));
                }
                words.Add(word);
            }
            return words;
        }

        public static bool IsDecimal(string text)
        {
            decimal answer;
            // Spaces are removed before parsing, so "1 000" is tested as "1000". Parsing follows
            // the current culture.
            return decimal.TryParse(text.Replace(" ", ""), out answer);
        }
        /// <summary>
        /// Changes the first character of s to lower case.
        /// </summary>
        public static string ToLowerFirstCharacter(string s)
        {
            // Null and empty strings are returned unchanged.
            if (s?.Length > 0)
                return s.Substring(0, 1).ToLower() + s.Substring(1);
            return s;
        }
    }
}
