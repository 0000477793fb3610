/*
 * Exposes, for internal use, the product name taken from the Resources class.
 */
using System.Runtime.CompilerServices;

namespace GalsaZa.FileSystem
{
    internal static class ProductInfo
    {
        public static string Name = Resources.ProductName;
    }
}
