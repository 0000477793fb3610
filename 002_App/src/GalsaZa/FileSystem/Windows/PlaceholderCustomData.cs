using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using FileSystemCache;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Custom data of a placeholder, kept in the custom data part of its identity so that it stays
    /// with the item.
    /// </summary>
    internal class PlaceholderCustomData : Dictionary<string, IDataItem>, ICustomData
    {
        /// <summary>Key of the metadata ETag.</summary>
        internal const string MetadataETagKey = "MetadataETag";

        /// <summary>Key of the content ETag.</summary>
        internal const string ContentETagKey = "ContentETag";

        private readonly IRemoteStorage storage;
        private readonly PlaceholderItem placeholder;
        private readonly ILogger logger;

        internal PlaceholderCustomData(IRemoteStorage storage, PlaceholderItem placeholder, ILogger logger)
        {
            this.storage = storage;
            this.placeholder = placeholder;
            this.logger = logger;
            if (PlaceholderItem.TryGetRemoteItemInfo(placeholder.Path, storage.IsActive, out RemoteItemInfo info, out _) && info?.CustomData?.Length > 0)
            {
                foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(info.CustomData))
                {
                    ItemPropertyValue value = new ItemPropertyValue();
                    value.SetValue(pair.Value);
                    base[pair.Key] = value;
                }
            }
        }

        /// <inheritdoc />
        public IDataItem AddOrUpdate(string key, object value)
        {
            ItemPropertyValue item = new ItemPropertyValue();
            item.SetValue(value);
            base[key] = item;
            Save();
            return item;
        }

        /// <inheritdoc />
        public async Task<IDataItem> AddOrUpdateAsync(string key, object value) => AddOrUpdate(key, value);

        /// <summary>Removes a value and saves the rest.</summary>
        public new bool Remove(string key)
        {
            bool removed = base.Remove(key);
            if (removed) Save();
            return removed;
        }

        /// <inheritdoc />
        public string GetMetadataETag() => GetString(MetadataETagKey);

        /// <inheritdoc />
        public string GetContentETag() => GetString(ContentETagKey);

        private string GetString(string key) => TryGetValue(key, out IDataItem item) && item.TryGetValue(out string value) ? value : null;

        /// <summary>Writes the data into the placeholder's identity.</summary>
        private void Save()
        {
            if (!PlaceholderItem.TryGetRemoteItemInfo(placeholder.Path, storage.IsActive, out RemoteItemInfo info, out _) || info == null)
            {
                return;
            }
            Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
            foreach (KeyValuePair<string, IDataItem> pair in this)
            {
                values[pair.Key] = ((ItemPropertyValue)pair.Value).ToJson();
            }
            info.CustomData = JsonSerializer.SerializeToUtf8Bytes(values);
            if (!PlaceholderItem.TrySetRemoteIdByPath(placeholder.Path, info, out WindowsApi.ErrorInfo hr))
            {
                logger?.LogError(hr.ToString(), placeholder.Path, null, hr.ToException(null));
            }
        }
    }

    /// <summary>One value of an item's custom data.</summary>
    internal class ItemPropertyValue : IDataItem
    {
        private object value;

        /// <summary>Sets the value.</summary>
        public void SetValue(object value) => this.value = value;

        /// <inheritdoc />
        public bool TryGetValue<T>(out T result)
        {
            if (value is T typed)
            {
                result = typed;
                return true;
            }
            try
            {
                result = ToJson().Deserialize<T>();
                return true;
            }
            catch (JsonException)
            {
                result = default;
                return false;
            }
        }

        internal JsonElement ToJson() => value is JsonElement element ? element : JsonSerializer.SerializeToElement(value);

        /// <summary>Two values are equal when they serialize alike.</summary>
        public override bool Equals(object obj) => obj is ItemPropertyValue other && ToJson().GetRawText() == other.ToJson().GetRawText();

        public override int GetHashCode() => ToJson().GetRawText().GetHashCode();
    }
}
