/*
 * Public entry points pass a license string to LicenseValidator.Verify, either with three default
 * product names from the string table or with names supplied by the caller. Static helpers wrap
 * BigInteger arithmetic on long values, and a further method calls members of
 * CryptographythmSecond with empty data. Every member, like the class, is hidden from editor
 * browsing.
 */
#pragma warning disable 1591

using System;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.ComponentModel;
using App.Strings;
using App.Versioning;
using GalsaZa.WebDAV.Client.Exceptions;

namespace GalsaZa.WebDAV.Client.License
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class LicenseChecker
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CheckLicense(string license) 
        {
            // For an empty license, Verify inspects the stack frame of its direct caller, which is
            // this method.
            LicenseValidator.Verify(license, new string[] { StringTable.GetString147(), StringTable.GetString148(), StringTable.GetString149() });
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CheckLicense(string license, string[] productNames)
        {
            LicenseValidator.Verify(license, productNames);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long AddBigIntegers(long b1, long b2) { return (new BigInteger(b1) + new BigInteger(b2)).ConverToInt64(); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long DivideBigIntegers(long[] b1, long b2)
        {
            // In the default unchecked context each long cast to uint keeps only its low 32 bits:
            // -1 becomes 4294967295 and 4294967297 becomes 1.
            uint[] arr = new uint[b1.Length];
            for(int i=0; i<b1.Length; i++)
            {
                arr[i] = (uint)b1[i];
            }
            
            return (new BigInteger(arr) / new BigInteger(b2)).ConverToInt64();
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long MultiplyBigIntegers(long b1, long b2) { return (new BigInteger(b1) * new BigInteger(b2)).ConverToInt64(); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long SubtractBigIntegers(long b1, long b2) { return (new BigInteger(b1) - new BigInteger(b2)).ConverToInt64(); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long UnaryNegationBigInteger(long b1) { return (-new BigInteger(b1)).ConverToInt64(); }
        /// <summary>
        /// This is not a direct b1 &lt;= b2 test; it compares -b2 shifted right by 3 with b1
        /// shifted left by 2.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool LessThanOrEqualBigInteger(long b1, long b2) { return new BigInteger(-b2) >> 3 <= new BigInteger(b1) << 2; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long ModulusBigInteger(long b1, long b2) { return (new BigInteger(b1) % new BigInteger(b2)).ConverToInt64(); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void CryptographyTest()
        {
            // Calls provider members with empty arrays; any exception they raise propagates to the
            // caller.
            CryptographythmSecond csProvider = new CryptographythmSecond();
            csProvider.DecryptValue(new byte[0]);
            csProvider.ExportParameters(true);
            // Throws a plain Exception when the two algorithm names are equal.
            if (csProvider.KeyExchangeAlgorithm == csProvider.SignatureAlgorithm)
            {
                throw new Exception();
            }

            var _rsaParameters = new RSAParameters();

            _rsaParameters.Exponent = new byte[0];
            _rsaParameters.Modulus = new byte[0];

            _rsaParameters.D = new byte[0];
            _rsaParameters.DP = new byte[0];
            _rsaParameters.DQ = new byte[0];
            _rsaParameters.InverseQ = new byte[0];
            _rsaParameters.P = new byte[0];
            _rsaParameters.Q = new byte[0];

            csProvider.ImportParameters(_rsaParameters);

            var csProvider2 = new CryptographythmSecond();

            string keyMerged = csProvider2.KeyExchangeAlgorithm;
            keyMerged += csProvider2.SignatureAlgorithm;

            _rsaParameters.Q = csProvider2.DecryptValue(_rsaParameters.Q);

            csProvider2.ExportParameters(true);

            // keyMerged holds the two algorithm names joined together and is passed as an object,
            // and the signature argument is null.
            csProvider2.VerifyData(_rsaParameters.P, (object)keyMerged, (byte[])null);
        }
    }
}
