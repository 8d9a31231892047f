namespace ZentaNor.Login.BusinessLogic
{
    public abstract class BaseCryptographer
    {
        public abstract string Encrypt(string plainText);

        /// <summary>Throws CryptographicException when the text can't be decrypted here.</summary>
        public abstract string Decrypt(string cipherText);
    }
}
