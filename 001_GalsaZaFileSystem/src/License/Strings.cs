using System;

namespace GalsaZa.FileSystem.License
{
    /// <summary>
    /// Stand-in for the licence code's hidden strings. Each member returns a placeholder, never the
    /// hidden text: its own name, or, where the code parses the value (culture, media type, date
    /// format, RSA key parts), a value of that form that is not the hidden one. The RSA modulus is
    /// 128 random bytes (top and lowest bits set), for which no key pair was made, so no licence
    /// can be signed for it.
    /// The two server URLs come from the GALSAZA_LICENSE_SERVER environment variable, which
    /// points at this machine (default http://127.0.0.1:8765/); see stubs/LicenseServer.
    /// </summary>
    internal static class Strings
    {
        internal const string ServerVariable = "GALSAZA_LICENSE_SERVER";

        private static string Server() => Environment.GetEnvironmentVariable(ServerVariable) ?? "http://127.0.0.1:8765/";

        public static string LicenseCheckUrl() => Server() + nameof(LicenseCheckUrl);
        public static string DomainCheckUrl() => Server() + nameof(DomainCheckUrl);

        public static string CultureName() => "";
        public static string DateFormat() => "yyyy-MM-dd";
        public static string RequestMediaType() => "text/plain";
        public static string RsaExponent() => "AQAB";
        public static string RsaModulus() => "sLIYS9j4SRGO+T+JXlHe0RbkP65qK/YmQd6pyphkSgVvP5AFIOlvy4N65K5EGNRBlX7psgna5kd+6nuqqlPU5JnvcqRCBLeOAvimc7YzTJ35RqJpqi5QY/QP8yMMkjeK+dE8XzXWJmjiG56KgOdq/Mm1RqmoGPQiskPR5gCvxh8=";

        public static string LocalDomain1() => nameof(LocalDomain1);
        public static string LocalDomain2() => nameof(LocalDomain2);
        public static string LocalDomain3() => nameof(LocalDomain3);
        public static string LocalDomain4() => nameof(LocalDomain4);
        public static string LocalDomain5() => nameof(LocalDomain5);
        public static string DefaultProduct1() => nameof(DefaultProduct1);
        public static string DefaultProduct2() => nameof(DefaultProduct2);
        public static string DefaultProduct3() => nameof(DefaultProduct3);
        public static string DefaultCategory() => nameof(DefaultCategory);
        public static string ExcludedCategory() => nameof(ExcludedCategory);
        public static string UnlimitedDate() => nameof(UnlimitedDate);
        public static string VirtualAdapterMarker() => nameof(VirtualAdapterMarker);

        public static string LicenseElement() => nameof(LicenseElement);
        public static string LicenseIdElement() => nameof(LicenseIdElement);
        public static string ValidToElement() => nameof(ValidToElement);
        public static string UpdatesValidToElement() => nameof(UpdatesValidToElement);
        public static string ExpirationElement() => nameof(ExpirationElement);
        public static string ProfessionalElement() => nameof(ProfessionalElement);
        public static string CategoryElement() => nameof(CategoryElement);
        public static string SignatureElement() => nameof(SignatureElement);
        public static string ProductElement() => nameof(ProductElement);
        public static string CompanyElement() => nameof(CompanyElement);

        public static string ValidKey() => nameof(ValidKey);
        public static string FailedKey() => nameof(FailedKey);
        public static string MessageKey() => nameof(MessageKey);
        public static string ErrorCodeKey() => nameof(ErrorCodeKey);
        public static string DomainResultKey() => nameof(DomainResultKey);
        public static string EntrySeparator() => nameof(EntrySeparator);
        public static string KeyValueSeparator() => nameof(KeyValueSeparator);

        public static string LicenseRequestStart() => nameof(LicenseRequestStart);
        public static string LicenseRequestProducts() => nameof(LicenseRequestProducts);
        public static string LicenseRequestDomain() => nameof(LicenseRequestDomain);
        public static string DomainRequestStart() => nameof(DomainRequestStart);
        public static string DomainRequestDomain() => nameof(DomainRequestDomain);
        public static string RequestEnd() => nameof(RequestEnd);
        public static string ProductSeparator() => nameof(ProductSeparator);
        public static string ProductEntryFormat() => nameof(ProductEntryFormat);

        public static string InvalidLicenseMessage() => nameof(InvalidLicenseMessage);
        public static string LicenseExpiredMessage() => nameof(LicenseExpiredMessage);
        public static string UpdatesExpiredMessageFormat() => nameof(UpdatesExpiredMessageFormat);
        public static string UntrustedCallerMessage() => nameof(UntrustedCallerMessage);
        public static string MissingFieldsMessage() => nameof(MissingFieldsMessage);
        public static string InvalidLicenseFormatStart() => nameof(InvalidLicenseFormatStart);
        public static string InvalidLicenseFormatEnd() => nameof(InvalidLicenseFormatEnd);
        public static string UnsupportedProductStart() => nameof(UnsupportedProductStart);
        public static string UnsupportedProductEnd() => nameof(UnsupportedProductEnd);
        public static string InvalidValidToMessage() => nameof(InvalidValidToMessage);
        public static string InvalidExpirationMessage() => nameof(InvalidExpirationMessage);
        public static string InvalidUpdatesValidToMessage() => nameof(InvalidUpdatesValidToMessage);
    }
}
