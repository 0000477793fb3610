using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Custom data of an item kept in the local storage, by name.
    /// </summary>
    public interface ICustomData : IDictionary<string, IDataItem>
    {
        /// <summary>Adds or replaces a value.</summary>
        /// <param name="key">Name.</param>
        /// <param name="value">Value.</param>
        /// <returns>The stored item.</returns>
        IDataItem AddOrUpdate(string key, object value);

        /// <summary>Adds or replaces a value.</summary>
        /// <param name="key">Name.</param>
        /// <param name="value">Value.</param>
        /// <returns>The stored item.</returns>
        Task<IDataItem> AddOrUpdateAsync(string key, object value);

        /// <summary>Returns the stored metadata ETag, or null.</summary>
        string GetMetadataETag();

        /// <summary>Returns the stored content ETag, or null.</summary>
        string GetContentETag();
    }

    /// <summary>
    /// A value kept in the local storage.
    /// </summary>
    public interface IDataItem
    {
        /// <summary>Reads the value as <typeparamref name="T"/>.</summary>
        /// <param name="value">The value, or default when there is none.</param>
        /// <returns>True if a value was read.</returns>
        bool TryGetValue<T>(out T value);
    }
}
