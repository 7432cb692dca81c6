/*
 * Keeps a signed-in user's session between runs in two files under the local folder. SaveCookie
 * writes four fields (expiry, email with machine name, pro flag, id), each passed through the Xor
 * extensions and joined by ":::". ReadCookie splits them back in the same order and rejects a file
 * written on another machine. SaveRequestCookie and ReadRequestCookie store one text through
 * Windows DPAPI for the current user, and DeleteCookieFiles removes both files.
 */
using ObvaBex.Desktop.Auth.Models;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using ObvaBex.Desktop.Extensions;

namespace ObvaBex.Desktop.Auth
{
    public class CookieManager
    {
        private string Path => Constants.PathToLocalFolder + ".cookie";
        public void SaveCookie(User user)
        {
            string expireDb = new NetworkCredential("", Extensions.StringExtensions.XorDate(user.CookieExpiryDate.ToString("yyyy-MM-dd HH:mm:ss"))).Password;
            // The machine name is stored beside the email so ReadCookie can refuse a file copied
            // from another computer.
            string userDb = new NetworkCredential("", (user.Email + ":" + Environment.MachineName).Xor()).Password;
            string proDb = new NetworkCredential("", $"{user.IsPro}".Xor()).Password;
            string idDb = new NetworkCredential("", (user.Id ?? "").Xor()).Password;
            File.WriteAllText(Path, $"{expireDb}:::{userDb}:::{proDb}:::{idDb}");
        }

        public User ReadCookie()
        {
            try
            {
                if (File.Exists(Path))
                {
                    // Field order must match SaveCookie: 0 expiry, 1 email and machine, 2 pro
                    // flag, 3 id.
                    var values = File.ReadAllText(Path).Split(new[] { ":::" }, StringSplitOptions.None);
                    var expireDate = DateTime.Parse(values[0].XorDate());
                    // userInfo[0] is the email and userInfo[1] the machine name.
                    var userInfo = values[1].Xor().TrimEnd().Split(':');
                    if (userInfo[1] != Environment.MachineName)
                        return null;

                    var isPro = bool.Parse(values[2].Xor().TrimEnd());
                    // A file with only three fields still loads, with a null id.
                    return new User(values.Length > 3 ? values[3].Xor().TrimEnd() : null, userInfo[0], isPro, expireDate);
                }
            }
            catch { }

            // Reached when the file is missing or when any parse, index or decode step throws.
            return null;
        }

        private string RequestFilePath => Constants.PathToLocalFolder + ".client";

        public void SaveRequestCookie(string text)
        {
            // Encoding.ASCII turns non-ASCII characters into '?'. If Protect returns null, nothing
            // is written and any older file stays.
            byte[] protectedBytes = Protect(Encoding.ASCII.GetBytes(text));
            if (protectedBytes != null)
                File.WriteAllBytes(RequestFilePath, protectedBytes);
        }

        public string ReadRequestCookie()
        {
            try
            {
                if (File.Exists(RequestFilePath))
                {
                    byte[] protectedBytes = Unprotect(File.ReadAllBytes(RequestFilePath));
                    return protectedBytes == null ? null : Encoding.ASCII.GetString(protectedBytes);
                }
            }
            catch { }
            return null;
        }

        public void DeleteCookieFiles()
        {
            if (File.Exists(Path))
                File.Delete(Path);

            if (File.Exists(RequestFilePath))
                File.Delete(RequestFilePath);
        }

        /// <summary>
        /// Protect and Unprotect must pass the same entropy, or unprotecting fails.
        /// </summary>
        static byte[] s_additionalEntropy = { 0, 0, 0, 0, 0 };

        /// <summary>
        /// Returns null instead of throwing when DPAPI fails, so callers check for null.
        /// </summary>
        public static byte[] Protect(byte[] data)
        {
            try
            {
                return ProtectedData.Protect(data, s_additionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, s_additionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
