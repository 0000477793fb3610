/*
 * Validates a license key for one domain and caches the outcome per domain in a shared static
 * dictionary for one hour. CheckLicenseIsValidAsync reuses a cache entry while it is under an hour
 * old and holds the same key; otherwise it revalidates. A non-empty key is checked offline by RSA
 * signature and product name, then for expiry (by the license server or a valid-to date), then
 * against this assembly's build date. An empty key instead requires the calling assembly to carry
 * this assembly's public key, and may post the domain and a MAC address to a server. The stored
 * results become exceptions, and the domain-check flag is returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace GalsaZa.FileSystem.License
{
    /// <summary>
    /// Checks whether GalsaZa File System SDK license is valid.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class LicenseValidator
    {
        /// <summary>
        /// Cached validation results.
        /// </summary>
        static ConcurrentDictionary<string, LicneseCache> licenseCache = new ConcurrentDictionary<string, LicneseCache>();

        /// <summary>
        /// Cached validation results.
        /// </summary>
        private class LicneseCache
        {
            /// <summary>
            /// Time of the last check.
            /// </summary>
            public DateTimeOffset LAST_CHECK { get; set; } = DateTimeOffset.MinValue;

            /// <summary>
            /// Cached license key.
            /// </summary>
            public string License { get; set; } = null;

            /// <summary>
            /// Expiration check flag.
            /// </summary>
            public bool ExpirationCheck { get; set; }

            /// <summary>
            /// Cached signature validation result.
            /// </summary>
            public bool IsValid { get; set; } = false;

            /// <summary>
            /// Cached online license check result, true if the license is expired.
            /// </summary>
            public bool IsExpired { get; set; } = true;

            /// <summary>
            /// Cached license date check result, true if the license does not cover this build.
            /// </summary>
            public bool IsUpdatesExpired { get; set; } = true;

            /// <summary>
            /// Cached domain check result.
            /// </summary>
            public bool DomainCheckResult { get; set; } = false;

            /// <summary>
            /// Cached SDK license expiration date.
            /// </summary>
            public DateTimeOffset SdkExpirationDate { get; set; } = DateTimeOffset.MinValue;

            /// <summary>
            /// Cached Professional license expiration date.
            /// </summary>
            public DateTimeOffset ProfessionalExpirationDate { get; set; } = DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Domains for which the server side domain check is skipped.
        /// </summary>
        static string[] AllowedDomains = new[] { Strings.LocalDomain1(), Strings.LocalDomain2(), Strings.LocalDomain3(), Strings.LocalDomain4(), Strings.LocalDomain5() };

        /// <summary>
        /// Checks whether GalsaZa File System SDK license is valid.
        /// </summary>
        /// <param name="license">License key to check.</param>
        /// <param name="domain">Domain name to check.</param>
        /// <returns>Result of the domain check.</returns>
        /// <exception cref="InvalidLicenseException">Invalid license.</exception>
        /// <exception cref="InvalidDomainLicenseException">Invalid domain license.</exception>
        public static async Task<bool> CheckLicenseIsValidAsync(string license, string domain)
                => await CheckLicenseIsValidAsync(license, new[] { Strings.DefaultProduct1(), Strings.DefaultProduct2(), Strings.DefaultProduct3() }, domain);

        /// <summary>
        /// Checks whether GalsaZa File System SDK license is valid.
        /// </summary>
        /// <param name="license">License key to check.</param>
        /// <param name="productNames">Product names, one of which must be included in the license key.</param>
        /// <param name="domain">Domain name to check.</param>
        /// <returns>Result of the domain check.</returns>
        /// <exception cref="InvalidLicenseException">Invalid license.</exception>
        /// <exception cref="InvalidDomainLicenseException">Invalid domain license.</exception>
        public static async Task<bool> CheckLicenseIsValidAsync(string license, string[] productNames, string domain)
        {
            LicneseCache licenseValidationResult = new LicneseCache();
            // Records whether the entry came from the dictionary, so a new entry is added once at
            // the end instead of on every call.
            bool cached = true;

            //Using licenseCache to improve performance.
            if (!licenseCache.TryGetValue(domain, out licenseValidationResult))
            {
                // New domain, create new result object.
                licenseValidationResult = new LicneseCache();
                // A new entry has LAST_CHECK at DateTimeOffset.MinValue, so the one-hour test
                // below always sends it through full validation.
                cached = false;
            }

            // Example: an entry last checked at 10:00 is reused until just after 11:00. A
            // different key forces revalidation at once, but a null key and a stored null key
            // compare equal.
            if (licenseValidationResult.LAST_CHECK.AddHours(1) < DateTimeOffset.Now ||
                    license != licenseValidationResult.License)
            {
                // Expired cache or new license, perform full validation.
                licenseValidationResult.DomainCheckResult = false;

                // A non-empty key goes through signature, expiry and build-date checks. Only the
                // empty-key branch sets DomainCheckResult, so a non-empty key always ends with a
                // false return value.
                if (!String.IsNullOrEmpty(license))
                {
                    // Throws InvalidLicenseException for a malformed XML key or an unlisted
                    // product, and returns false only for a bad signature; that result is turned
                    // into an exception at the end.
                    licenseValidationResult.IsValid = await LicenseValidator.ValidateLicenseSignatureAsync(license, productNames);
                    // True means expired. For GUID and professional keys the server answers, and a
                    // rejection throws here before any cache field below is touched.
                    licenseValidationResult.IsExpired = await LicenseValidator.CheckLicenseOnlineAsync(license, productNames, domain);

                    (bool isUpdatesExpired, DateTimeOffset sdkExpirationDate, DateTimeOffset proExpirationDate) = await LicenseValidator.CheckLicenseDateAsync(license);
                    // All three values come from one parse of the key, and the stored dates are
                    // used only to build the updates-expired message.
                    licenseValidationResult.IsUpdatesExpired = isUpdatesExpired;
                    licenseValidationResult.SdkExpirationDate = sdkExpirationDate;
                    licenseValidationResult.ProfessionalExpirationDate = proExpirationDate;
                }
                else
                {
                    // The calling assembly must be signed with the same key.
                    bool isSameKey = true;
                    // Public key of the assembly containing this validator, compared byte by byte
                    // with the caller's key below.
                    byte[] publicKey = typeof(LicenseValidator).Assembly.GetName().GetPublicKey();
                    // The frame three levels up the current stack is treated as the calling code.
                    // Adding or removing methods between the caller and this point changes which
                    // assembly is checked.
                    StackFrame[] frames = new StackTrace().GetFrames();
                    Assembly callerAssembly = frames[3].GetMethod().ReflectedType.Assembly;
                    byte[] callerPublicKey = callerAssembly.GetName().GetPublicKey();

                    // Keys of different length can never match, so the byte loop is skipped.
                    if (publicKey.Length != callerPublicKey.Length)
                    {
                        isSameKey = false;
                    }
                    else
                    {
                        // Stops at the first differing byte; equal length and equal bytes leave
                        // isSameKey true.
                        for (int i = 0; i < publicKey.Length; i++)
                        {
                            if (publicKey[i] != callerPublicKey[i])
                            {
                                isSameKey = false;
                                break;
                            }
                        }
                    }

                    // A caller without the same key is rejected before any network request is
                    // made.
                    if (!isSameKey)
                        throw new InvalidLicenseException(Strings.UntrustedCallerMessage());

                    // Domains in AllowedDomains skip the server call, so DomainCheckResult stays
                    // false for them.
                    if (!AllowedDomains.Contains(domain))
                    {
                        // The request body is built by joining fixed fragments around the MAC
                        // address and the domain, then sent as UTF-8 with the media type from
                        // Strings.
                        using (HttpClient httpClient = new HttpClient())
                        {
                            HttpResponseMessage response = await httpClient.PostAsync(Strings.DomainCheckUrl(), new StringContent(Strings.DomainRequestStart() + LicenseValidator.GetMacAddress()
                                                                                                    + Strings.DomainRequestDomain() + domain + Strings.RequestEnd(), System.Text.Encoding.UTF8, Strings.RequestMediaType()));

                            // The reply is read whatever its HTTP status, because only the parsed
                            // fields decide the outcome.
                            string responseString = await response.Content.ReadAsStringAsync();
                            // Parses the reply as a flat object: outer braces are stripped, the
                            // text is split into entries, and each entry is split into pieces. The
                            // first piece, trimmed of spaces and quotes, is the key; the second,
                            // trimmed of spaces only, is the value. A repeated key makes
                            // ToDictionary throw, and a missing key throws when it is looked up.
                            Dictionary<string, string> retVal = responseString.TrimStart('{').TrimEnd('}').Split(new string[] { Strings.EntrySeparator() }, StringSplitOptions.RemoveEmptyEntries)
                                    .ToDictionary(x => x.Split(new string[] { Strings.KeyValueSeparator() }, StringSplitOptions.RemoveEmptyEntries)[0].Trim().Trim('\"'),
                                    x => x.Split(new string[] { Strings.KeyValueSeparator() }, StringSplitOptions.RemoveEmptyEntries)[1].Trim());

                            // If domain is invalid throw exception.
                            if (!Convert.ToBoolean(retVal[Strings.ValidKey()]))
                            {
                                // Carries the server's message and numeric error code to the
                                // caller; the cache entry is left unchanged, so the next call
                                // checks again.
                                throw new InvalidDomainLicenseException(retVal[Strings.MessageKey()], Convert.ToInt32(retVal[Strings.ErrorCodeKey()]));
                            }

                            // This flag is what the method returns for an empty key on a domain
                            // not in AllowedDomains.
                            licenseValidationResult.DomainCheckResult = Convert.ToBoolean(retVal[Strings.DomainResultKey()]);
                        }
                    }
                }

                // Update cache.
                licenseValidationResult.License = license;
                // The timestamp is set only after every check above has finished without throwing.
                // A failed check therefore leaves the entry due for revalidation.
                licenseValidationResult.LAST_CHECK = DateTimeOffset.Now;

                // An entry taken from the dictionary was changed in place and needs no re-adding.
                // TryAdd returns false if another call added this domain first, and then this
                // result is not stored.
                if (!cached)
                    licenseCache.TryAdd(domain, licenseValidationResult);
            }

            // Throw license exception if needed.
            if (!String.IsNullOrEmpty(license))
            {
                // Checks run in a fixed order: a bad signature is reported before expiry, and
                // expiry before the build-date check.
                if (!licenseValidationResult.IsValid)
                    throw new InvalidLicenseException(Strings.InvalidLicenseMessage());

                // Cached results raise the same exceptions on every call within the hour, without
                // repeating network or signature work.
                if (licenseValidationResult.IsExpired)
                    throw new InvalidLicenseException(Strings.LicenseExpiredMessage());

                if (licenseValidationResult.IsUpdatesExpired)
                {
                    // The expiration date is preferred when it was set, because
                    // CheckLicenseDateAsync fills it only from the expiration element; otherwise
                    // the computed SDK date is shown.
                    DateTimeOffset expirationDate = licenseValidationResult.ProfessionalExpirationDate != DateTimeOffset.MinValue ? licenseValidationResult.ProfessionalExpirationDate : licenseValidationResult.SdkExpirationDate;
                    throw new InvalidLicenseException(String.Format(Strings.UpdatesExpiredMessageFormat(), expirationDate.ToString(Strings.DateFormat())));
                }
            }

            // The cached domain check result: false for any non-empty key and for allowed domains,
            // or the server's flag otherwise.
            return licenseValidationResult.DomainCheckResult;
        }

        #region Online license check

        /// <summary>
        /// Checks the license at the license server or by its expiration date.
        /// </summary>
        /// <param name="license">License key to check.</param>
        /// <param name="productNames">Product names sent to the license server.</param>
        /// <param name="domain">Domain name sent to the license server.</param>
        /// <returns>True if the license is expired, false otherwise.</returns>
        /// <exception cref="InvalidLicenseException">Invalid license.</exception>
        private static async Task<bool> CheckLicenseOnlineAsync(string license, string[] productNames, string domain)
        {
            // Null marks a value the key did not supply.
            string VALIDTO = null;
            string LICENSE = null;

            bool read = false;
            bool professional = false;

            // A key that parses as a GUID is sent to the server unchanged and is not read as XML.
            bool isGuid = Guid.TryParse(license, out Guid guid);
            if (isGuid)
            {
                LICENSE = license;
            }
            else
            {
                // The key is read as XML, matching elements by lower-cased local name at any
                // depth; a repeated element overwrites the earlier value.
                using (StringReader stringReader = new StringReader(license))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings() { Async = true }))
                    {
                        await xmlReader.MoveToContentAsync();
                        // Moves past the root start tag so the loop sees the child nodes.
                        read = await xmlReader.ReadAsync();

                        while (read)
                        {
                            // Reading element content already advances the reader, so read is set
                            // true after a match to skip the extra ReadAsync, which would
                            // otherwise skip a node.
                            read = false;
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                string name = xmlReader.LocalName.ToLower();
                                if (name == Strings.ValidToElement())
                                {
                                    string validtostring = await xmlReader.ReadElementContentAsStringAsync();
                                    VALIDTO = validtostring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.LicenseIdElement())
                                {
                                    string licstring = await xmlReader.ReadElementContentAsStringAsync();
                                    LICENSE = licstring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.ProfessionalElement())
                                {
                                    string boolstring = await xmlReader.ReadElementContentAsStringAsync();
                                    // Boolean.Parse accepts only true or false (case-insensitive
                                    // here); other text throws a FormatException, which is not
                                    // caught here.
                                    professional = Boolean.Parse(boolstring.Trim().ToLower());
                                    read = true;
                                }
                            }

                            if (!read)
                            {
                                // Moves one node on for anything that is not a matched element;
                                // false at the end of the document ends the loop.
                                read = await xmlReader.ReadAsync();
                            }
                        }
                    }
                }
            }

            //Check if server side check should be performed.
            if (professional || isGuid)
            {
                // Only GUID keys and professional XML keys reach the server; for them any valid-to
                // date in the key is ignored.
                using (HttpClient httpClient = new HttpClient())
                {
                    // Each product name is formatted with ProductEntryFormat and joined with
                    // ProductSeparator, so every name in productNames is sent in one request.
                    HttpResponseMessage response = await httpClient.PostAsync(Strings.LicenseCheckUrl(), new StringContent(Strings.LicenseRequestStart() + LICENSE + Strings.LicenseRequestProducts()
                                                                                            + String.Join(Strings.ProductSeparator(), productNames.Select(s => String.Format(Strings.ProductEntryFormat(), s)))
                                                                                            + Strings.LicenseRequestDomain() + domain + Strings.RequestEnd(), System.Text.Encoding.UTF8, Strings.RequestMediaType()));

                    // The reply is parsed the same way as the domain check reply in
                    // CheckLicenseIsValidAsync, with the same failures for repeated or missing
                    // keys.
                    string responseString = await response.Content.ReadAsStringAsync();
                    Dictionary<string, string> retVal = responseString.TrimStart('{').TrimEnd('}').Split(new string[] { Strings.EntrySeparator() }, StringSplitOptions.RemoveEmptyEntries)
                            .ToDictionary(x => x.Split(new string[] { Strings.KeyValueSeparator() }, StringSplitOptions.RemoveEmptyEntries)[0].Trim().Trim('\"'),
                            x => x.Split(new string[] { Strings.KeyValueSeparator() }, StringSplitOptions.RemoveEmptyEntries)[1].Trim());

                    // If license is invalid throw exception.
                    if (!Convert.ToBoolean(retVal[Strings.ValidKey()]) || Convert.ToBoolean(retVal[Strings.FailedKey()]))
                    {
                        // Thrown when the server reports the key as not valid or the check as
                        // failed, using the server's own message.
                        throw new InvalidLicenseException(retVal[Strings.MessageKey()]);
                    }
                    // A server acceptance always means not expired.
                    return false;
                }
            }

            // An XML key without a valid-to element is never treated as expired here.
            if (VALIDTO != null)
            {
                DateTimeOffset dt;
                try
                {
                    // UnlimitedDate maps to DateTimeOffset.MaxValue, which never falls before now.
                    // Other text is parsed with a fixed culture, so the result does not depend on
                    // the machine's regional settings.
                    dt = VALIDTO == Strings.UnlimitedDate() ? DateTimeOffset.MaxValue : DateTimeOffset.Parse(VALIDTO, new CultureInfo(Strings.CultureName()));
                }
                catch
                {
                    // Any parse error is replaced by an InvalidLicenseException, and the original
                    // error is dropped.
                    throw new InvalidLicenseException(Strings.InvalidValidToMessage());
                }
                // Example: a valid-to moment one second in the past returns true (expired); one in
                // the future returns false.
                return dt < DateTimeOffset.Now;
            }

            return false;
        }

        #endregion


        #region Check license expiration against the build date.

        /// <summary>
        /// Checks license expiration dates against the build date.
        /// </summary>
        /// <param name="license">License string to check license expiration date.</param>
        /// <returns>True if the license does not cover this build, SDK expiration date and license expiration date.</returns>
        private static async Task<(bool isExpired, DateTimeOffset sdkExpDate, DateTimeOffset proExpDate)> CheckLicenseDateAsync(string license)
        {
            // MinValue marks a date the key did not supply; CheckLicenseIsValidAsync relies on
            // this to choose which date to show.
            DateTimeOffset SdkValidTo = DateTimeOffset.MinValue;
            DateTimeOffset ProValidTo = DateTimeOffset.MinValue;

            // Stays at the default when the key has no category element.
            string CATEGORY = Strings.DefaultCategory();
            string EXPIRATION = null;
            string VALIDTO = null;

            bool professional = false;
            bool read = false;

            // GUID keys carry no dates and never fail the build-date check.
            if (Guid.TryParse(license, out Guid guid))
            {
                return (false, SdkValidTo, ProValidTo);
            }

            using (StringReader stringReader = new StringReader(license))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings() { Async = true }))
                {
                    // Positions on the first license element; if there is none, nothing is read
                    // and the defaults decide the result. Scanning then goes on to the end of the
                    // document, not just to the end of that element.
                    if (xmlReader.ReadToFollowing(Strings.LicenseElement()))
                    {
                        await xmlReader.MoveToContentAsync();
                        // Steps off the license element onto its first child, so the element
                        // itself is not matched in the loop.
                        read = await xmlReader.ReadAsync();

                        while (read)
                        {
                            // Same loop pattern as in CheckLicenseOnlineAsync: a matched element
                            // has already been consumed, so no extra ReadAsync is made.
                            read = false;
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                string name = xmlReader.LocalName.ToLower();
                                if (name == Strings.UpdatesValidToElement())
                                {
                                    string validtostring = await xmlReader.ReadElementContentAsStringAsync();
                                    VALIDTO = validtostring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.ExpirationElement())
                                {
                                    string expirationstring = await xmlReader.ReadElementContentAsStringAsync();
                                    EXPIRATION = expirationstring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.CategoryElement())
                                {
                                    string catstring = await xmlReader.ReadElementContentAsStringAsync();
                                    CATEGORY = catstring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.ProfessionalElement())
                                {
                                    string boolstring = await xmlReader.ReadElementContentAsStringAsync();
                                    // Non-boolean text throws a FormatException here, which is not
                                    // caught.
                                    professional = Boolean.Parse(boolstring.Trim().ToLower());
                                    read = true;
                                }
                            }

                            if (!read)
                            {
                                read = await xmlReader.ReadAsync();
                            }
                        }
                    }
                }
            }

            // Professional keys are checked by the server, not against the build date.
            if (professional)
            {
                return (false, SdkValidTo, ProValidTo);
            }

            // An expiration element takes precedence over the category and the updates valid-to
            // date.
            if (!String.IsNullOrEmpty(EXPIRATION))
            {
                try
                {
                    // Parsed with the same fixed culture as the build date, so both sides of the
                    // comparison are read the same way.
                    ProValidTo = DateTimeOffset.Parse(EXPIRATION, new CultureInfo(Strings.CultureName()));
                }
                catch
                {
                    throw new InvalidLicenseException(Strings.InvalidExpirationMessage());
                }

                // The comparison uses less-than-or-equal, so an expiration equal to the build date
                // already counts as not covering this build.
                return (ProValidTo <= LicenseValidator.GetBuildDate(), SdkValidTo, ProValidTo);
            }

            // The stored category is lower-cased before comparison; a key in the excluded category
            // skips the date check and passes.
            if (CATEGORY.ToLower() != Strings.ExcludedCategory())
            {
                DateTimeOffset licenseValidTo;
                try
                {
                    // A missing updates valid-to element leaves VALIDTO null. DateTimeOffset.Parse
                    // then throws, and the catch turns that into an InvalidLicenseException.
                    licenseValidTo = VALIDTO == Strings.UnlimitedDate() ? DateTimeOffset.MaxValue : DateTimeOffset.Parse(VALIDTO, new CultureInfo(Strings.CultureName()));
                }
                catch
                {
                    throw new InvalidLicenseException(Strings.InvalidUpdatesValidToMessage());
                }

                // Example: updates valid to day D allow builds made before D plus one year and one
                // day. MaxValue is kept as is because adding a year to it would throw.
                SdkValidTo = licenseValidTo == DateTimeOffset.MaxValue ? DateTimeOffset.MaxValue : licenseValidTo.AddYears(1).AddDays(1);
                // The computed SDK date is returned for the error message even when the build is
                // covered.
                return (SdkValidTo <= LicenseValidator.GetBuildDate(), SdkValidTo, ProValidTo);
            }

            // Reached only for the excluded category, which never fails this check.
            return (false, SdkValidTo, ProValidTo);
        }

        #endregion


        #region Offline SDK license validation

        /// <summary>
        /// Checks the license signature and product name.
        /// </summary>
        /// <param name="license">License key to check.</param>
        /// <param name="productNames">Product names, one of which must be included in the license key.</param>
        /// <returns>True if the signature is valid, false otherwise.</returns>
        /// <exception cref="InvalidLicenseException">Invalid license format or product.</exception>
        private static async Task<bool> ValidateLicenseSignatureAsync(string license, string[] productNames)
        {
            // Null marks a missing field; the check after parsing rejects the key if any required
            // field is still null.
            string CATEGORY = Strings.DefaultCategory();
            string PRODUCTNAME = null;
            string SIGNEDDATA = null;
            string SIGNVALUE = null;
            string COMPANY = null;
            bool read = false;

            //without additional info
            if (Guid.TryParse(license, out Guid guid))
            {
                // A GUID key carries no signature and passes here; it is verified by the server in
                // CheckLicenseOnlineAsync.
                return true;
            }

            //with additional info
            try
            {
                using (StringReader stringReader = new StringReader(license))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings() { Async = true }))
                    {
                        if (xmlReader.ReadToFollowing(Strings.LicenseElement()))
                        {
                            // The signed data is the whole first license element, tags included,
                            // as written out again by the reader. Any change to that element's
                            // text breaks verification.
                            SIGNEDDATA = await xmlReader.ReadOuterXmlAsync();
                        }
                    }
                }

                // A second reader is needed because the first has already consumed the document.
                using (StringReader stringReader = new StringReader(license))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings() { Async = true }))
                    {
                        await xmlReader.MoveToContentAsync();
                        read = await xmlReader.ReadAsync();

                        while (read)
                        {
                            read = false;
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                string name = xmlReader.LocalName.ToLower();
                                if (name == Strings.SignatureElement())
                                {
                                    // Kept untrimmed, unlike the other fields, and decoded as
                                    // Base64 at verification.
                                    SIGNVALUE = await xmlReader.ReadElementContentAsStringAsync();
                                    read = true;
                                }
                                else if (name == Strings.ProductElement())
                                {
                                    string prodnamestring = await xmlReader.ReadElementContentAsStringAsync();
                                    PRODUCTNAME = prodnamestring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.CompanyElement())
                                {
                                    string companystring = await xmlReader.ReadElementContentAsStringAsync();
                                    COMPANY = companystring.Trim();
                                    read = true;
                                }
                                else if (name == Strings.CategoryElement())
                                {
                                    string catstring = await xmlReader.ReadElementContentAsStringAsync();
                                    CATEGORY = catstring.Trim();
                                    read = true;
                                }
                            }

                            if (!read)
                            {
                                read = await xmlReader.ReadAsync();
                            }
                        }
                    }
                }

                // Throws inside the try, so the catch below replaces this message with the general
                // format error.
                if (SIGNEDDATA == null || SIGNVALUE == null || PRODUCTNAME == null || COMPANY == null || CATEGORY == null)
                    throw new InvalidLicenseException(Strings.MissingFieldsMessage());
            }
            catch
            {
                // Every parse failure, including malformed XML and missing fields, becomes one
                // exception that quotes the full key text.
                throw new InvalidLicenseException(Strings.InvalidLicenseFormatStart() + license + Strings.InvalidLicenseFormatEnd());
            }

            // Requires an exact, case-sensitive match with at least one allowed product name.
            bool isProductNameValid = false;
            foreach (var productName in productNames)
            {
                if (PRODUCTNAME == productName)
                {
                    isProductNameValid = true;
                    break;
                }
            }

            // A null product name cannot reach this point, because the missing-field check above
            // has already failed.
            if (!isProductNameValid)
                throw new InvalidLicenseException(Strings.UnsupportedProductStart() + PRODUCTNAME + Strings.UnsupportedProductEnd());

            bool res = true;
            // The key is built on every call from the fixed exponent and modulus.
            RSA rsa = CreatePublicKey();
            try
            {
                // Verifies a PKCS#1 v1.5 signature with SHA-1 over the UTF-16 little-endian bytes
                // of the signed XML. Bad Base64 or a crypto error counts as an invalid signature
                // instead of throwing.
                res = rsa.VerifyData(Encoding.Unicode.GetBytes(SIGNEDDATA), System.Convert.FromBase64String(SIGNVALUE), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
            catch
            {
                res = false;
            }
            return res;
        }


        /// <summary>
        /// Creates RSA public key used to verify license signatures.
        /// </summary>
        /// <returns>Public key.</returns>
        private static RSA CreatePublicKey()
        {
            // Imports only the exponent and modulus, so the key can verify signatures but cannot
            // create them.
            RSA rSA = RSA.Create();

            RSAParameters rSAParameters = new RSAParameters()
            {
                Exponent = Convert.FromBase64String(Strings.RsaExponent()),
                Modulus = Convert.FromBase64String(Strings.RsaModulus())
            };

            rSA.ImportParameters(rSAParameters);

            return rSA;
        }
        #endregion


        #region Helper methods

        /// <summary>
        /// Returns the build date of this assembly.
        /// </summary>
        /// <returns>Build date.</returns>
        private static DateTimeOffset GetBuildDate()
        {
            // BuildInfo.BuildDate is parsed with the same fixed culture as license dates; text
            // that does not parse throws, and nothing here catches it.
            return DateTimeOffset.Parse(BuildInfo.BuildDate, new CultureInfo(Strings.CultureName()));
        }

        /// <summary>
        /// Returns first MAC address.
        /// </summary>
        /// <returns>MAC address of the first active network interface.</returns>
        private static string GetMacAddress()
        {
            // Picks the first interface that is up, whose description does not contain
            // VirtualAdapterMarker, and that has a non-empty address. PhysicalAddress.ToString
            // gives hex digits without separators. With no match the result is null, which adds
            // nothing when joined into the request body.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && !nic.Description.Contains(Strings.VirtualAdapterMarker()))
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .Where(nic => !String.IsNullOrEmpty(nic))
                .FirstOrDefault();
        }

        #endregion
    }
}
