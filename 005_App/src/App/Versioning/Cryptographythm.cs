using System.Security.Cryptography;

namespace App.Versioning
{
    /// <summary>
    /// RSA verifier of the licence signature over the platform's RSA provider.
    /// </summary>
    internal class CryptographythmSecond
    {
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        public string KeyExchangeAlgorithm => rsa.KeyExchangeAlgorithm;

        public string SignatureAlgorithm => rsa.SignatureAlgorithm;

        public byte[] DecryptValue(byte[] value) => rsa.DecryptValue(value);

        public RSAParameters ExportParameters(bool includePrivateParameters) => rsa.ExportParameters(includePrivateParameters);

        public void ImportParameters(RSAParameters parameters) => rsa.ImportParameters(parameters);

        public bool VerifyData(byte[] data, object hashAlgorithm, byte[] signature) => rsa.VerifyData(data, hashAlgorithm, signature);
    }

    /// <summary>
    /// Hash algorithm of the licence signature (SHA-1).
    /// </summary>
    internal class XmlDocumentSerializer : SHA1
    {
        private readonly SHA1 sha = SHA1.Create();

        public override void Initialize() => sha.Initialize();

        protected override void HashCore(byte[] array, int ibStart, int cbSize) => sha.TransformBlock(array, ibStart, cbSize, null, 0);

        protected override byte[] HashFinal()
        {
            sha.TransformFinalBlock(new byte[0], 0, 0);
            return sha.Hash;
        }
    }
}
