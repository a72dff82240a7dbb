/*
 * Keeps the mode-sharing access token parameters in the app settings between runs. The access
 * token and user name are AES-encrypted. Each is encrypted with a key taken from the SHA-256 hash
 * of a timestamp string that is saved next to it. The token type and expiry are stored as plain
 * strings. Loading decrypts and checks the values, and if they are incomplete or expired it clears
 * the stored token and the historic rentals.
 */
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using static Com.Evletro.Common.Efa.Http.ModeSharing.ModeSharingAccessTokenRequest;

namespace Evletro.Companion.Util
{
    public class ModeSharingBookingManager
    {
        #region save/load access token from app setting
        /// <summary>
        /// A null argument writes nothing. A null or empty token or user name leaves any value
        /// already stored under that key in place, because EncryptString skips empty input.
        /// </summary>
        public static void SaveAccessTokenToAppSettings(TokenParameters parameters)
        {
            if (parameters == null) return;

            EncryptString("ModeSharingToken_Token", "ModeSharingToken_TimestampToken", parameters.AccessToken);
            EncryptString("ModeSharingToken_UserName", "ModeSharingToken_TimestampUserName", parameters.UserName);
            ProfileManager.Instance.AddAppSetting("ModeSharingToken_Type", parameters.TokenType);
            // Stored as its decimal string, which GetAccessTokenParametersFromAppSettings reads
            // back with long.Parse.
            ProfileManager.Instance.AddAppSetting("ModeSharingToken_ExpiresTimestamp", parameters.ExpiresTimestamp.ToString());
        }

        /// <summary>
        /// Reads each entry only if it exists. An exception is logged, and the partly filled object
        /// is still checked. Any missing, undecryptable or expired part returns null and clears the
        /// whole stored profile.
        /// </summary>
        public static TokenParameters GetAccessTokenParametersFromAppSettings()
        {
            TokenParameters tokenParameters = new TokenParameters();
            try
            {
                if (ProfileManager.Instance.HasAppSetting("ModeSharingToken_Token"))
                {
                    tokenParameters.AccessToken = DecryptString("ModeSharingToken_Token", "ModeSharingToken_TimestampToken");
                }
                if (ProfileManager.Instance.HasAppSetting("ModeSharingToken_UserName"))
                {
                    tokenParameters.UserName = DecryptString("ModeSharingToken_UserName", "ModeSharingToken_TimestampUserName");
                }
                if (ProfileManager.Instance.HasAppSetting("ModeSharingToken_Type"))
                {
                    tokenParameters.TokenType = (String)ProfileManager.Instance.GetAppSetting("ModeSharingToken_Type", null);
                }
                if (ProfileManager.Instance.HasAppSetting("ModeSharingToken_ExpiresTimestamp"))
                {
                    tokenParameters.ExpiresTimestamp = long.Parse((String)ProfileManager.Instance.GetAppSetting("ModeSharingToken_ExpiresTimestamp", null));
                }
            }
            catch (Exception exception)
            {
                EvletroLogger.e("Error in GetAccessTokenFromAppSettings: " + exception?.ToString());
            }
            // For example, an expiry of 1000 against a current DateTimeHelper.Now() of 1200 fails
            // IsTokenStillValid. The profile is then deleted and null is returned.
            if (AreTokenParametersComplete(tokenParameters) && IsTokenStillValid(tokenParameters))
            {
                return tokenParameters;
            }
            DeleteUserProfile();
            return null;
        }

        /// <summary>
        /// Clears the historic rentals first and then every token setting.
        /// </summary>
        public static void DeleteUserProfile()
        {
            DeleteHistoricRentalsFromProfile();
            DeleteAccessTokenFromAppSettings();
        }

        public static void DeleteHistoricRentalsFromProfile()
        {
            // Replaces the stored rentals with an empty list.
            ProfileManager.Instance.UpdateHistoricModeSharingRentals(new List<SharingRental>());
        }

        /// <summary>
        /// Removes all six keys that SaveAccessTokenToAppSettings and EncryptString write,
        /// including both timestamp keys.
        /// </summary>
        public static void DeleteAccessTokenFromAppSettings()
        {
            ProfileManager.Instance.RemoveAppSetting("ModeSharingToken_Token");
            ProfileManager.Instance.RemoveAppSetting("ModeSharingToken_Type");
            ProfileManager.Instance.RemoveAppSetting("ModeSharingToken_UserName");
            ProfileManager.Instance.RemoveAppSetting("ModeSharingToken_ExpiresTimestamp");
            ProfileManager.Instance.RemoveAppSetting("ModeSharingToken_TimestampToken");
            ProfileManager.Instance.RemoveAppSetting("ModeSharingToken_TimestampUserName");
        }

        /// <summary>
        /// Same checks as AreTokenParametersComplete, except that the user name may be empty.
        /// </summary>
        public static bool AreTokenParametersCompleteWithoutName(TokenParameters parameters)
        {
            if (parameters == null) return false;
            return (!String.IsNullOrEmpty(parameters.AccessToken) && !String.IsNullOrEmpty(parameters.TokenType)
                && parameters.ExpiresTimestamp != -1);
        }
        public static bool AreTokenParametersComplete(TokenParameters parameters)
        {
            if (parameters == null) return false;
            return (!String.IsNullOrEmpty(parameters.AccessToken) && !String.IsNullOrEmpty(parameters.TokenType)
                && parameters.ExpiresTimestamp != -1 && !String.IsNullOrEmpty(parameters.UserName));
        }

        /// <summary>
        /// The comparison is strict, so an expiry equal to the current DateTimeHelper.Now() value
        /// already counts as expired.
        /// </summary>
        public static bool IsTokenStillValid(TokenParameters parameters)
        {
            if (parameters == null) return false;
            return (parameters.ExpiresTimestamp > DateTimeHelper.Now());
        }

        /// <summary>
        /// Saves the current timestamp first and reads it back as the key source. SHA-256 gives 32
        /// bytes, so this is AES-256. ECB mode ignores the IV passed to CreateEncryptor. Failures
        /// are logged at debug level with the key name only.
        /// </summary>
        private static void EncryptString(String key, String timeStampKey, String stringToEncrypt)
        {
            try
            {
                if (stringToEncrypt != null && stringToEncrypt.Length > 0)
                {
                    ProfileManager.Instance.AddAppSetting(timeStampKey, Convert.ToString(DateTimeHelper.Now()));
                    using (var aesAlg = new AesCryptoServiceProvider())
                    {
                        var sha = SHA256.Create();
                        aesAlg.Key = sha.ComputeHash(Encoding.UTF8.GetBytes((String)ProfileManager.Instance.GetAppSetting(timeStampKey, null)));
                        aesAlg.Mode = CipherMode.ECB;
                        aesAlg.Padding = PaddingMode.PKCS7;
                        var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                        using (var msEncrypt = new MemoryStream())
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // The writer is disposed before ToArray. Disposing it closes the
                            // CryptoStream, which writes the final padded block, so reading
                            // earlier would lose the last block.
                            using (var swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(stringToEncrypt);
                            }
                            ProfileManager.Instance.AddAppSetting(key, Convert.ToBase64String(msEncrypt.ToArray()));
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                EvletroLogger.d("ModeSharingBookingManager - encryption error with key: " + key);
            }
        }

        /// <summary>
        /// Rebuilds the same key from the stored timestamp, base64-decodes the stored value and
        /// decrypts it. Any failure, such as a missing setting, bad base64 or bad padding, is
        /// logged and returns "". The caller's completeness check rejects that empty result.
        /// </summary>
        private static String DecryptString(String key, String timeStampKey)
        {
            try
            {
                using (var aesAlg = new AesCryptoServiceProvider())
                {
                    var sha = SHA256.Create();
                    aesAlg.Key = sha.ComputeHash(Encoding.UTF8.GetBytes((String)ProfileManager.Instance.GetAppSetting(timeStampKey, null)));
                    aesAlg.Mode = CipherMode.ECB;
                    aesAlg.Padding = PaddingMode.PKCS7;
                    var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (var msDecrypt = new MemoryStream(Convert.FromBase64String((String)ProfileManager.Instance.GetAppSetting(key, null))))
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                        return srDecrypt.ReadToEnd();
                }
            }
            catch (Exception exception)
            {
                EvletroLogger.d("ModeSharingBookingManager - decryption error with key: " + key);
            }
            return "";
        }
        #endregion
    }
}
