using System;
using System.Security.Cryptography;
using System.Text;
using ZentaNor.Login.BusinessLogic;

namespace ZentaNor.Login.Infrastructure.Crypto
{
    /// <summary>Encrypts for the current Windows user (DPAPI), so only that user can read the token back.</summary>
    public class RefreshTokenCryptographer : BaseCryptographer
    {
        private static readonly byte[] ENTROPY = Encoding.UTF8.GetBytes("ZentaNor.Login.RefreshToken");

        public override string Encrypt(string plainText) =>
            Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), ENTROPY, DataProtectionScope.CurrentUser));

        public override string Decrypt(string cipherText) =>
            Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipherText), ENTROPY, DataProtectionScope.CurrentUser));
    }
}
