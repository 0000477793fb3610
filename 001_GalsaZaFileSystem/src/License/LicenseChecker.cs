using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem.License
{
    /// <summary>
    /// License checker.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class LicenseChecker
    {
        /// <summary>
        /// Checks license.
        /// Not intended for use by framework users.
        /// </summary>
        /// <param name="license">License string.</param>
        public static async Task CheckLicenseAsync(string license)
        {
            // Passes an empty string as the second argument, so no product name is checked on this
            // path.
            await LicenseValidator.CheckLicenseIsValidAsync(license, string.Empty);
        }

        /// <summary>
        /// Checks license. 
        /// Not intended for use by framework users.
        /// </summary>
        /// <param name="license">License string.</param>
        /// <param name="productName">Product name.</param>
        public static async void CheckLicenseAsync(string license, string productName)
        {
            await LicenseValidator.CheckLicenseIsValidAsync(license, new string[] { productName }, string.Empty);
        }
    }
}
