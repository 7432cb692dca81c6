/*
 * Stores objects in files as UTF-8 JSON encrypted with Windows DPAPI for the current user, and
 * reads them back. SaveFileContent serialises, protects and writes the bytes. The read methods
 * load the bytes, unprotect and decode them, then deserialise. Protect and Unprotect share one
 * entropy array, so a file decrypts only with that same entropy under the same user account.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ObvaBex.Desktop.Auth.Services
{
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Returns default(T) when the file is missing, decryption fails, or reading or parsing
        /// throws, so callers get null for reference types rather than an exception.
        /// </summary>
        public T ReadFileContent<T>(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var content = File.ReadAllBytes(filePath);
                    var decrypted = Unprotect(content);
                    if (decrypted == null)
                    {
                        return default(T);
                    }
                    // UTF-8 must match the encoding in SaveFileContent.
                    var json = Encoding.UTF8.GetString(decrypted);
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch
            {
                // ignored
            }

            return default(T);
        }

        /// <summary>
        /// Async counterpart of ReadFileContent that also lets Json.NET use a non-public
        /// parameterless constructor when creating T.
        /// </summary>
        public async Task<T> ReadFileContentAsync<T>(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var content = await File.ReadAllBytesAsync(filePath);
                    var decrypted = Unprotect(content);
                    if (decrypted == null)
                    {
                        return default(T);
                    }
                    var json = Encoding.UTF8.GetString(decrypted);
                    return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
                }
            }
            catch
            {
                // ignored
            }

            return default(T);
        }

        private static byte[] Protect(byte[] data)
        {
            // Encrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted 
            // only by the same current user.
            try
            {
                return ProtectedData.Protect(data, SAdditionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                // A null result tells SaveFileContent to skip writing, so an encryption failure
                // leaves any existing file as it was.
                return null;
            }
        }

        private static byte[] Unprotect(byte[] data)
        {
            // Decrypt the data using DataProtectionScope.CurrentUser.
            try
            {
                return ProtectedData.Unprotect(data, SAdditionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                // Null here makes both read methods return default(T), for example when the file
                // was written by another Windows user.
                return null;
            }
        }

        //Data protection static variable
        static readonly byte[] SAdditionalEntropy = Encoding.ASCII.GetBytes("ENTROPY_PLACEHOLDER");

        public void SaveFileContent<T>(T content, string filePath)
        {
            var protectedContent = Protect(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
            if (protectedContent != null)
            {
                File.WriteAllBytes(filePath, protectedContent);
            }
        }
    }
}
