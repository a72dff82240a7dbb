using System.Globalization;
using System.Security.Cryptography;

namespace Com.Evletro.Common.Social
{
    /// <summary>
    /// Social feature utils.
    /// </summary>
    public class SocialUtils
    {

        /// <summary>
        /// Builds six groups of 4 hex digits, each followed by one check digit, which gives 30
        /// lowercase hex characters. The check digit is the value mod 16, so it repeats the group's
        /// last digit. For example, 0x3af becomes "03af" plus "f".
        /// </summary>
        public static string GenerateUserId()
        {
            int S0;
            int C0;
            string A;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                // GetInt32 returns 0 to 65535, so the value always fits in 4 hex digits after
                // padding.
                A = DecToHex(RandomNumberGenerator.GetInt32(0x10000));
                S0 = A.Length;

                for (int j = 0; j < 4 - S0; j++)
                {
                    A = "0" + A;
                }
                sb.Append(A);

                C0 = HexToDec(A) % 16;
                sb.Append(DecToHex(C0));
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
