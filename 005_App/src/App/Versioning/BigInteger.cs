namespace App.Versioning
{
    /// <summary>
    /// Integer of any size used by the licence helpers, over System.Numerics.BigInteger.
    /// </summary>
    internal class BigInteger
    {
        private readonly System.Numerics.BigInteger value;

        private BigInteger(System.Numerics.BigInteger value)
        {
            this.value = value;
        }

        public BigInteger(long value) : this(new System.Numerics.BigInteger(value))
        {
        }

        /// <summary>
        /// Builds an unsigned number from 32-bit words, the least significant first.
        /// </summary>
        public BigInteger(uint[] words)
        {
            for (int i = words.Length - 1; i >= 0; i--)
            {
                value = (value << 32) + words[i];
            }
        }

        public long ConverToInt64() => (long)value;

        public static BigInteger operator +(BigInteger a, BigInteger b) => new BigInteger(a.value + b.value);

        public static BigInteger operator -(BigInteger a, BigInteger b) => new BigInteger(a.value - b.value);

        public static BigInteger operator -(BigInteger a) => new BigInteger(-a.value);

        public static BigInteger operator *(BigInteger a, BigInteger b) => new BigInteger(a.value * b.value);

        public static BigInteger operator /(BigInteger a, BigInteger b) => new BigInteger(a.value / b.value);

        public static BigInteger operator %(BigInteger a, BigInteger b) => new BigInteger(a.value % b.value);

        public static BigInteger operator <<(BigInteger a, int shift) => new BigInteger(a.value << shift);

        public static BigInteger operator >>(BigInteger a, int shift) => new BigInteger(a.value >> shift);

        public static bool operator <=(BigInteger a, BigInteger b) => a.value <= b.value;

        public static bool operator >=(BigInteger a, BigInteger b) => a.value >= b.value;
    }
}
