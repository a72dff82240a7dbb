/*
 * Builds a random 30-character lowercase hex user id from six random 16-bit values, each written
 * as four hex digits and followed by one check digit.
 */
using System.Globalization;
using System.Security.Cryptography;

namespace Com.Evletro.Common.Social
{
    /// <summary>
    /// Social feature utils.
    /// </summary>
    public class SocialUtils
    {

        public static string GenerateUserId()
        {
            int groupLength;
            int checkDigit;
            string hexGroup;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                hexGroup = DecToHex(RandomNumberGenerator.GetInt32(0x10000));
                groupLength = hexGroup.Length;

                for (int j = 0; j < 4 - groupLength; j++)
                {
                    hexGroup = "0" + hexGroup;
                }
                sb.Append(hexGroup);

                // The check digit is the group value modulo 16, which is the group's own last hex
                // digit: for 0x03a7 = 935, 935 % 16 = 7, so the group becomes "03a77".
                checkDigit = HexToDec(hexGroup) % 16;
                sb.Append(DecToHex(checkDigit));
            }

            return sb.ToString();
        }

        private static int HexToDec(string hexValue)
        {
            return int.Parse(hexValue, NumberStyles.HexNumber);
        }

        private static string DecToHex(int decValue)
        {
            return string.Format("{0:x}", decValue);
        }

       
    }
}
