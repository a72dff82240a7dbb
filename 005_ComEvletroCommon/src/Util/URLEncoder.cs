/*
 * URL-encodes strings as ISO-8859-1 or UTF-8 bytes through HttpUtility.UrlEncode.
 */
using System.Text;
using System.Web;

namespace Com.Evletro.Common.Util
{
    public class URLEncoder
    {
        public const string ENCODING_UTF_8 = "UTF_8";

        public const string ENCODING_ISO_8859_1 = "ISO_8859_1";

        public static string Encode(string str, string encoding)
        {
            // Hyphens become underscores so that "UTF-8" matches the constants. A null name
            // selects ISO-8859-1. The comparison is case-sensitive, so "utf-8" and any other
            // unknown name return the input unencoded.
            var enc = encoding?.Replace('-', '_');
            string retVal = str;

            if (ENCODING_UTF_8.Equals(enc)) {
                retVal = HttpUtility.UrlEncode(str, Encoding.UTF8);
            } else if (enc == null || ENCODING_ISO_8859_1.Equals(enc)) {
                retVal = HttpUtility.UrlEncode(str, Encoding.GetEncoding("ISO-8859-1"));
            }

            return retVal;

        }

       public static string EncodeISO_8859_1(string str)
        {
            return HttpUtility.UrlEncode(str, Encoding.GetEncoding("ISO-8859-1"));
        }

        public static string EncodeUTF_8(string str)
        {
            return HttpUtility.UrlEncode(str, Encoding.UTF8);
        }
    }
}
