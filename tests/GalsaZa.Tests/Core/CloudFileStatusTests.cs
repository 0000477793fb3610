using System;
using GalsaZa.FileSystem;
using Xunit;

namespace GalsaZa.Tests.Core
{
    public class CloudFileStatusTests
    {
        [Fact]
        public void CodesConvertBothWaysAndCompareEqual()
        {
            uint raw = 0xC000CF00u;
            CloudFileStatus fromUint = raw;
            CloudFileStatus fromInt = CloudFileStatus.STATUS_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT;

            Assert.True(fromUint.Equals(raw));
            Assert.True(fromUint.Equals(fromInt));
            Assert.True(fromInt.Equals(unchecked((int)raw)));
            Assert.Equal(raw, (uint)fromInt);
            Assert.Equal(CloudFileStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL, (int)default(CloudFileStatus));
            Assert.Equal(0, new CloudFileStatus(0).Code);
            Assert.True(new CloudFileStatus(CloudFileStatus.STATUS_CLOUD_FILE_PROPERTY_BLOB_CHECKSUM_MISMATCH).CompareTo(fromInt) < 0);
            Assert.Throws<ArgumentException>(() => fromInt.CompareTo((object)raw));
        }
    }
}
