using System;
using System.Security.Cryptography;
using System.Text;

namespace ExpiCore.Serialization
{
    public sealed class HashService
    {
        public static HashService Instance { get; } = new HashService();

        /// <summary>
        /// SHA-256 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public string ComputeHashCode(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
