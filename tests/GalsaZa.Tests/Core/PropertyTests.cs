using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using Xunit;

namespace GalsaZa.Tests.Core
{
    public class PropertyTests
    {
        /// <summary>Local storage double: a dictionary of data items that can refuse one key.</summary>
        private class CustomData : Dictionary<string, IDataItem>, ICustomData
        {
            public string Refused;

            public IDataItem AddOrUpdate(string key, object value) => this[key] = new DataItem { Value = value };

            public Task<IDataItem> AddOrUpdateAsync(string key, object value) =>
                key == Refused ? throw new UnauthorizedAccessException(key) : Task.FromResult(AddOrUpdate(key, value));

            public string GetMetadataETag() => null;

            public string GetContentETag() => null;
        }

        private class DataItem : IDataItem
        {
            public object Value;

            public bool TryGetValue<T>(out T value)
            {
                value = (T)Value;
                return true;
            }
        }

        [Fact]
        public async Task TrySaveAsyncMakesTheStoreMatchAndReportsEachChange()
        {
            TestEngine engine = new TestEngine();
            List<string> errors = new List<string>();
            engine.Error += (sender, e) => errors.Add(e.SourcePath);
            CustomData store = new CustomData { Refused = "denied" };
            store.AddOrUpdate("gone", 1);
            store.AddOrUpdate("kept", 1);
            FileMetadata metadata = new FileMetadata { Name = "a.txt" };
            metadata.Properties["kept"] = 2;
            metadata.Properties["new"] = "x";
            metadata.Properties["denied"] = true;
            PropertyDictionary properties = (PropertyDictionary)metadata.Properties;
            List<PropertyChangeEventArgs> changes = new List<PropertyChangeEventArgs>();
            properties.PropertyChanged += (sender, e) => { Assert.Same(engine, sender); changes.Add(e); };

            await properties.TrySaveAsync(store, "/drive/a.txt", engine, engine.Logger);

            Assert.Equal(new[] { "kept", "new" }, store.Keys.OrderBy(k => k));
            Assert.True(store["kept"].TryGetValue(out int kept) && kept == 2);
            Assert.Equal(new[] { "Delete gone Success", "Save kept Success", "Save new Success", "Save denied Exception" },
                changes.Select(e => e.Operation + " " + e.Key + " " + e.Result.Status));
            Assert.All(changes, e => Assert.Same(metadata, e.Metadata));
            Assert.Equal(new[] { "/drive/a.txt" }, errors);
        }

        [Fact]
        public void TypedPropertiesRefuseAValueOfTheWrongType()
        {
            Assert.Throws<ArgumentException>(() => new BooleanFileSystemItemProperty { Value = "true" });
            Assert.Throws<ArgumentException>(() => new DoubleFileSystemItemProperty { Value = 1 });
            Assert.Throws<ArgumentException>(() => new StringFileSystemItemProperty { Value = 1 });
            Assert.Equal(Resources.DateTimeValueRequired, Assert.Throws<ArgumentException>(() => new DateTimeFileSystemItemProperty { Value = "2020" }).Message);

            DateTime utc = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.Equal(new DateTimeOffset(utc), new DateTimeFileSystemItemProperty { Value = utc }.Value);
            Assert.Equal("true", new BooleanFileSystemItemProperty { Value = true }.ToString());
            Assert.Equal("1.5", new DoubleFileSystemItemProperty { Value = 1.5 }.ToString());
            Assert.Null(new StringFileSystemItemProperty { Value = null }.Value);
        }
    }
}
