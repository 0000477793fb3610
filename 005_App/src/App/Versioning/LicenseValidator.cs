/*
 * Checks a license string for the listed products and throws InvalidLicenseException when it is
 * rejected. Verify is the entry point. For a non-empty license it calls ValidateSignature, which
 * parses the XML, matches product names and checks a signature with the key from GetcsProvider,
 * and then CheckTimeEx, which compares license dates with the build date from GetReleaseDate. For
 * an empty license it instead requires the direct caller's assembly to carry the same public key
 * as this one. Results and parsed values live in static fields shared across calls, so a signature
 * result is reused for up to an hour while the same license string is passed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using App.Strings;
using GalsaZa.WebDAV.Client.Exceptions;

namespace App.Versioning
{
    internal class LicenseValidator
    {
        /// <summary>
        /// Holds the name of one product entry read by ReadProducts; ValidateSignature compares it
        /// against the requested product names.
        /// </summary>
        private class ProductEntry
        {
            private string _sProductName;

            public string GetProductName()
            {
                return _sProductName;
            }

            public void SetProductName(string value)
            {
                _sProductName = value;
            }
        }
        /// <summary>
        /// Time of the last full validation in Verify; MinValue makes the first call validate,
        /// because MinValue plus one hour is already in the past.
        /// </summary>
        private static DateTime dt = DateTime.MinValue;
        /// <summary>
        /// License string validated last; a different string forces revalidation regardless of
        /// elapsed time.
        /// </summary>
        private static string sLicense = null;
        /// <summary>
        /// Result of the latest CheckTimeEx call; true means the license counts as expired.
        /// </summary>
        private static bool app = true;
        /// <summary>
        /// Set by Verify when the license text contains a particular table string, is not reset by
        /// Verify afterwards, and is exposed as IsDevelopmentMode.
        /// </summary>
        private static bool adminApp = false;
        private static bool bSavedLicense = true;
        /// <summary>
        /// Cached result of ValidateSignature, reused by Verify within the one-hour window.
        /// </summary>
        private static bool bSavedException = false;
        /// <summary>
        /// Filled by CheckTimeEx; each is assigned only when its element is found, so otherwise the
        /// value from an earlier call remains.
        /// </summary>
        private static String sVersion = null;
        /// <summary>
        /// Filled by ValidateSignature and read later by CheckTimeEx and by the expiry message in
        /// Verify.
        /// </summary>
        private static String sProductName = null;
        private static String sEdition = null;
        private static String sReleaseDate = null;

        /// <summary>
        /// Version date plus one year and one day, computed by CheckTimeEx and shown in the expiry
        /// message.
        /// </summary>
        private static DateTime dtReleaseEx = DateTime.MinValue;

        internal static bool IsDevelopmentMode
        {
            get { return adminApp; }
        }

        /// <summary>
        /// Builds the verifier from only a public exponent and modulus, both Base64-decoded from
        /// the string table, so it can check signatures but holds no private key.
        /// </summary>
        private static CryptographythmSecond GetcsProvider()
        {
            CryptographythmSecond rsa = new CryptographythmSecond();
            rsa.ImportParameters(new System.Security.Cryptography.RSAParameters()
            {
                Exponent = Convert.FromBase64String(StringTable.GetString150()),
                Modulus = Convert.FromBase64String(StringTable.GetString151()),
            });

            return rsa;
        }
        /// <summary>
        /// Returns whether the license signature verifies. It throws InvalidLicenseException when
        /// required elements are missing, when the XML cannot be parsed or when none of
        /// sProductNames is licensed, and a plain Exception when the status element holds a
        /// specific table value.
        /// </summary>
        private static bool ValidateSignature(string license, String[] sProductNames)
        {
            string sPublicKeyXML = null;

            string error = null;

            string email = null;

            var product = new List<ProductEntry>();
            bool bret;

            try
            {

                // First pass keeps the full outer XML of the first element with this name; those
                // exact characters are the signed data, so any change in them fails verification.
                using (StringReader input = new StringReader(license))
                using (XmlReader xml = XmlReader.Create(input, new XmlReaderSettings()))
                {
                    if (xml.ReadToFollowing(StringTable.GetString152()))
                    {
                        sPublicKeyXML = xml.ReadOuterXml();
                    }
                }

                // Second pass walks the whole document and collects each element's text by
                // lower-cased local name; when a name repeats, the last occurrence wins.
                using (StringReader input = new StringReader(license))
                using (XmlReader xml = XmlReader.Create(input, new XmlReaderSettings()))
                {
                    xml.MoveToContent();

                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            string sNodeName = xml.LocalName.ToLower();

                            if (sNodeName == StringTable.GetString2())
                            {
                                // This element's text is later Base64-decoded and used as the
                                // signature bytes.
                                email = xml.ReadString();
                            }
                            else if (sNodeName == StringTable.GetString153())
                            {
                                sProductName = xml.ReadString().Trim();
                            }
                            else if (sNodeName == StringTable.GetString154())
                            {
                                error = xml.ReadString().Trim();
                            }
                            else if (sNodeName == StringTable.GetString155())
                            {
                                sEdition = xml.ReadString().Trim();
                            }
                            else if (sNodeName == StringTable.GetString156())
                            {
                                // ReadProducts consumes the product list and stops on the list's
                                // end tag, so this loop resumes after it.
                                product = ReadProducts(xml);
                            }
                        }
                    }
                }

                // All five values are required; the product list may be absent.
                if (sPublicKeyXML == null || email == null || sProductName == null || error == null || sEdition == null)
                {

                    throw new InvalidLicenseException(DavMessages.LicenseElementsMissing());
                }

            }
            catch
            {
                // Any exception from the try block, including the missing-elements one thrown
                // above, reaches callers as this parse-failed exception.
                throw new InvalidLicenseException(DavMessages.LicenseParseFailed());
            }

            bool flag = false;

            // Passes when any requested name equals the top-level product name or any listed
            // entry. For example, requested names A and B against a license whose product is C
            // with list entry B match on B.
            foreach (string sProduct in sProductNames)
            {
                if (sProductName == sProduct || product.Any(pProd => pProd.GetProductName() == sProduct))
                {
                    flag = true;
                    break;
                }
            }

            if (!flag)
            {
                throw new InvalidLicenseException(DavMessages.ProductNotLicensed());
            }
            // This check runs before the signature is verified, so such a license is rejected even
            // when its signature is valid.
            if (error == StringTable.GetString157())
            {
                throw new Exception(DavMessages.LicenseNotAccepted());
            }
            CryptographythmSecond csProvider = GetcsProvider();

            try
            {
                // The signed data is the UTF-16 bytes of the element kept in the first pass. A
                // Base64 format error or any other failure during verification yields false
                // instead of throwing.
                bret = csProvider.VerifyData(Encoding.Unicode.GetBytes(sPublicKeyXML), new XmlDocumentSerializer(), Convert.FromBase64String(email));
            }
            catch
            {
                bret = false;
            }

            return bret;
        }

        /// <summary>
        /// Returns true when the date element under the key element lies before the current time. A
        /// special table value means no limit (MaxValue, never past), a missing element returns
        /// false, and an unparseable date throws InvalidLicenseException.
        /// </summary>
        private static bool CheckTime(string license)
        {
            string sRelease = null;

            using(StringReader reader = new StringReader(license))
            using (XmlReader xml = XmlReader.Create(reader, new XmlReaderSettings()))
            {
                if (xml.ReadToFollowing(StringTable.GetString152()) && xml.ReadToDescendant(StringTable.GetString158()))
                {
                    sRelease = xml.ReadString().Trim();
                }
            }

            if (sRelease != null)
            {
                DateTime dt;

                try
                {
                dt = sRelease == StringTable.GetString25() ? DateTime.MaxValue : DateTime.Parse(sRelease, CultureInfo.GetCultureInfo(StringTable.GetString159()));
                }
                catch
                {
                    throw new InvalidLicenseException(DavMessages.InvalidLicenseDate());
                }

                return (dt < DateTime.Now);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the license is too old for this build. An explicit release-date
        /// element expires the license when it is not later than the build date. Otherwise, unless
        /// the edition matches a specific table value, the version date plus one year and one day
        /// is compared the same way. Example: a version date D gives a limit of D plus one year
        /// plus one day, and a build dated on or after that limit returns true.
        /// </summary>
        private static bool CheckTimeEx(string license)
        {

#region License existing
            using(StringReader reader = new StringReader(license))
            using(XmlReader xml = XmlReader.Create(reader, new XmlReaderSettings()))
            {
                // The loop continues past the end of this element to the end of the document, so
                // matching elements anywhere after it are read too.
                if (xml.ReadToFollowing(StringTable.GetString152()))
                {

                    xml.MoveToContent();

                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            string sNodeName = xml.LocalName.ToLower();

                            if (sNodeName == StringTable.GetString160())
                            {
                                sVersion = xml.ReadString().Trim();
                            }
                            else if (sNodeName == StringTable.GetString161())
                            {
                                sReleaseDate = xml.ReadString().Trim();
                            }
                        }
                    }
                }
            }
#endregion

            if (!String.IsNullOrEmpty(sReleaseDate))
            {
                DateTime dtLim;

                try
                {
                    dtLim = DateTime.Parse(sReleaseDate, CultureInfo.GetCultureInfo(StringTable.GetString159()));
                }
                catch
                {
                    throw new InvalidLicenseException(DavMessages.InvalidReleaseDate());
                }

                // The comparison is inclusive, so equal dates count as expired.
                return dtLim <= GetReleaseDate();
            }
            else
            {
                // sEdition is non-null here because ValidateSignature throws when its element is
                // missing; the special edition value skips the version-date rule and reaches the
                // final false.
                if (sEdition.ToLower() != StringTable.GetString162())
                {
            DateTime dtRelease;
                    try
                    {
                        dtRelease = sVersion == StringTable.GetString25() ? DateTime.MaxValue : DateTime.Parse(sVersion, CultureInfo.GetCultureInfo(StringTable.GetString159()));
                    }
                    catch
                    {
                        throw new InvalidLicenseException(DavMessages.InvalidLicenseDate());
                    }

                    dtReleaseEx = dtRelease.AddYears(1).AddDays(1);

                    return dtReleaseEx <= GetReleaseDate();
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the build date string with the same culture as the license dates; a parse failure
        /// here is not caught.
        /// </summary>
        private static DateTime GetReleaseDate()
        {
            return DateTime.Parse(DateOfRelease.sReleaseDate, CultureInfo.GetCultureInfo(StringTable.GetString159()));
        }

        /// <summary>
        /// Throws InvalidLicenseException on any rejection and returns normally otherwise.
        /// </summary>
        public static void Verify(String license, String[] arrProductNames)
        {
            bool bValidationProject = true;

            // Check license
            if (!String.IsNullOrEmpty(license))
            {

                // Revalidates when more than one hour has passed since the last validation or when
                // the license text differs from the cached one; otherwise the cached signature
                // result is used.
                if (dt.AddHours(1) < DateTime.Now || license != sLicense)
                {
                    bSavedException = ValidateSignature(license, arrProductNames);
                    bSavedLicense = CheckTime(license);

                    sLicense = license;

                    dt = DateTime.Now;
                }

                // This is a substring test over the whole license text, independent of the parsed
                // elements.
                if (license.IndexOf(StringTable.GetString157()) >= 0)
                {
                    adminApp = true;
                }

                if (!bSavedException)
                {
                    throw new InvalidLicenseException(DavMessages.InvalidLicenseSignature());
                }

                // If trial license expired
                // throw exception
                app = CheckTimeEx(license);

                // CheckTimeEx runs on every call, not only on revalidation, so expiry is checked
                // against the current license each time.
                if (app)
                {
                    // The message includes the computed limit date and the URL-encoded product
                    // name, edition and version from the latest parse.
                    throw new InvalidLicenseException(string.Format(DavMessages.LicenseExpired(), dtReleaseEx.ToString(StringTable.GetString163()), WebUtility.UrlEncode(sProductName), WebUtility.UrlEncode(sEdition), WebUtility.UrlEncode(sVersion)));
                }
            }
            else
            {
                // With no license text, the caller must be signed with the same public key as this
                // assembly.
                byte[] bValidationPublicKeyToken = typeof(LicenseValidator).Assembly.GetName().GetPublicKey();
                // Frame 1 is the method that called Verify directly, so an intermediate wrapper
                // method is what gets checked.
                byte[] bProjectPublicKeyToken = new StackTrace().GetFrames()[1].GetMethod().ReflectedType.Assembly.GetName().GetPublicKey();

                // Arrays of different length fail at once; otherwise the bytes are compared one by
                // one, and the first mismatch fails.
                if (bValidationPublicKeyToken.Length != bProjectPublicKeyToken.Length)
                {
                    bValidationProject = false;
                }
                else
                {
                    for (int i = 0; i < bValidationPublicKeyToken.Length; ++i)
                    {
                        if (bValidationPublicKeyToken[i] != bProjectPublicKeyToken[i])
                        {
                            bValidationProject = false;

                            break;
                        }
                    }
                }

                if (!bValidationProject)
                {
                    throw new InvalidLicenseException(StringTable.GetString164());
                }
            }
        }

        /// <summary>
        /// Reads product entries from just after the list start tag up to the list's end tag and
        /// returns them. For each entry element it creates a ProductEntry and walks that entry's
        /// children. The name element sets the product name, and a nested list element is read
        /// recursively, with its result replacing the entries gathered so far.
        /// </summary>
        private static List<ProductEntry> ReadProducts(XmlReader reader)
        {
            List<ProductEntry> products = new List<ProductEntry>();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName.Equals(StringTable.GetString165(), StringComparison.OrdinalIgnoreCase))
                {
                    ProductEntry product = new ProductEntry();

                    // A true skipRead means the reader already sits on the next unread node.
                    // ReadElementContentAsString and the recursive call both advance past their
                    // element, so calling Read again would skip a node.
                    bool skipRead = reader.Read();

                    while (skipRead)
                    {
                        skipRead = false;

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string sNodeName = reader.LocalName.ToLower();

                            if (sNodeName == StringTable.GetString47())
                            {
                                product.SetProductName(reader.ReadElementContentAsString().Trim());

                                skipRead = true;
                            }
                            else if (sNodeName == StringTable.GetString156())
                            {
                                products = ReadProducts(reader);

                                skipRead = true;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName.Equals(StringTable.GetString165(), StringComparison.OrdinalIgnoreCase))
                        {
                            // An entry is added only when its end tag is reached.
                            products.Add(product);
                            break;
                        }

                        if (!skipRead)
                        {
                            skipRead = reader.Read();
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName.Equals(StringTable.GetString156(), StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
            }

            return products;
        }
    }
}
