using System;
using System.Collections.Generic;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Status codes returned by the Cloud Files API.
    /// </summary>
    public struct CloudFileStatus : IEquatable<CloudFileStatus>, IEquatable<uint>, IEquatable<int>, IComparable<CloudFileStatus>, IComparable
    {
        /// <summary>
        /// Nullable so that a default instance, which never ran a constructor, can be told apart
        /// from an explicit code. A uint above int.MaxValue is stored with the same bits as a
        /// negative int, through the unchecked cast in the uint constructor and conversion.
        /// </summary>
        private int? code;

        /// <summary>Cloud file property blob checksum mismatch. The caller should re-register the sync root and re-sync the files.</summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_BLOB_CHECKSUM_MISMATCH = -2147430656;

        /// <summary>The Cloud File sync root metadata is corrupt. The caller should re-register the sync root and reset the metadata for the files.</summary>
        public const int STATUS_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT = -1073688832;

        /// <summary>The Cloud File sync provider is not running. The application should restart the sync provider before attempting to call the API again.</summary>
        public const int STATUS_CLOUD_FILE_PROVIDER_NOT_RUNNING = -1073688831;

        /// <summary>Cloud File metadata is corrupt.</summary>
        public const int STATUS_CLOUD_FILE_METADATA_CORRUPT = -1073688830;

        /// <summary>The Cloud File metadata is too large.</summary>
        public const int STATUS_CLOUD_FILE_METADATA_TOO_LARGE = -1073688829;

        /// <summary>The Cloud File property blob is too large. The sync provider should attempt a smaller blob.</summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_BLOB_TOO_LARGE = -2147430652;

        /// <summary>Too many Cloud File property blobs are present. The sync provider should attempt to coalesce the blobs.</summary>
        public const int STATUS_CLOUD_FILE_TOO_MANY_PROPERTY_BLOBS = -2147430651;

        /// <summary>The Cloud File property has a version that is not supported by the sync provider.</summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_VERSION_NOT_SUPPORTED = -1073688826;

        /// <summary>Attempt to convert a file handle into a Cloud file handle when it is not.</summary>
        public const int STATUS_NOT_A_CLOUD_FILE = -1073688825;

        /// <summary>Cloud File is not in sync with the server. Retry after the file is back in sync.</summary>
        public const int STATUS_CLOUD_FILE_NOT_IN_SYNC = -1073688824;

        /// <summary>Attempt to connect to an already connected sync root.</summary>
        public const int STATUS_CLOUD_FILE_ALREADY_CONNECTED = -1073688823;

        /// <summary>The operation is not supported by Cloud Files.</summary>
        public const int STATUS_CLOUD_FILE_NOT_SUPPORTED = -1073688822;

        /// <summary>The operation is not valid with the current state of the Cloud File.</summary>
        public const int STATUS_CLOUD_FILE_INVALID_REQUEST = -1073688821;

        /// <summary>The operation is not supported on read-only volumes.</summary>
        public const int STATUS_CLOUD_FILE_READ_ONLY_VOLUME = -1073688820;

        /// <summary>The operation is only supported on the connected sync provider.</summary>
        public const int STATUS_CLOUD_FILE_CONNECTED_PROVIDER_ONLY = -1073688819;

        /// <summary>The operation failed due to a Cloud File provider failure.</summary>
        public const int STATUS_CLOUD_FILE_VALIDATION_FAILED = -1073688818;

        /// <summary>The operation failed due to a Cloud File provider failure. If the error is transient the caller should retry the operation.</summary>
        public const int STATUS_CLOUD_FILE_AUTHENTICATION_FAILED = -1073688817;

        /// <summary>The operation failed due to a Cloud File provider failure. If the error is transient, e.g. a low disk situation, the caller should retry the operation.</summary>
        public const int STATUS_CLOUD_FILE_INSUFFICIENT_RESOURCES = -1073688816;

        /// <summary>The operation failed due to a Cloud File provider failure. If the error is transient, e.g. bad network conditions, the caller should retry the operation.</summary>
        public const int STATUS_CLOUD_FILE_NETWORK_UNAVAILABLE = -1073688815;

        /// <summary>The operation failed due to a Cloud File provider failure. The caller should retry the operation.</summary>
        public const int STATUS_CLOUD_FILE_UNSUCCESSFUL = -1073688814;

        /// <summary>Attempt to manipulate a non-cloud file outside a registered sync root.</summary>
        public const int STATUS_CLOUD_FILE_NOT_UNDER_SYNC_ROOT = -1073688813;

        /// <summary>The operation failed because the Cloud File is in use.</summary>
        public const int STATUS_CLOUD_FILE_IN_USE = -1073688812;

        /// <summary>The operation failed because the Cloud File is pinned.</summary>
        public const int STATUS_CLOUD_FILE_PINNED = -1073688811;

        /// <summary>The request was aborted due to a transient error, e.g. a low disk condition.</summary>
        public const int STATUS_CLOUD_FILE_REQUEST_ABORTED = -1073688810;

        /// <summary>The Cloud File property is corrupt.</summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_CORRUPT = -1073688809;

        /// <summary>The operation has been disallowed by a Cloud File service.</summary>
        public const int STATUS_CLOUD_FILE_ACCESS_DENIED = -1073688808;

        /// <summary>The operation has been aborted because the file has incompatible hardlinks.</summary>
        public const int STATUS_CLOUD_FILE_INCOMPATIBLE_HARDLINKS = -1073688807;

        /// <summary>A property lock specified by the caller is no longer held.</summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_LOCK_CONFLICT = -1073688806;

        /// <summary>The operation has been canceled by the sync provider.</summary>
        public const int STATUS_CLOUD_FILE_REQUEST_CANCELED = -1073688805;

        /// <summary>The operation failed due to a terminated Cloud File provider.</summary>
        public const int STATUS_CLOUD_FILE_PROVIDER_TERMINATED = -1073688803;

        /// <summary>The operation failed because the file is not a sync root.</summary>
        public const int STATUS_NOT_A_CLOUD_SYNC_ROOT = -1073688802;

        /// <summary>The request was canceled because the provider exceeded its time limit to respond.</summary>
        public const int STATUS_CLOUD_FILE_REQUEST_TIMEOUT = -1073688801;

        /// <summary>The request was canceled because the provider asked that the file not be dehydrated.</summary>
        public const int STATUS_CLOUD_FILE_DEHYDRATION_DISALLOWED = -1073688800;

        /// <summary>
        /// Initializes the status with a raw code.
        /// </summary>
        /// <param name="rawValue">Status code.</param>
        public CloudFileStatus(int rawValue) => code = rawValue;

        /// <summary>
        /// Initializes the status with a raw code.
        /// </summary>
        /// <param name="rawValue">Status code.</param>
        public CloudFileStatus(uint rawValue) => code = unchecked((int)rawValue);

        /// <summary>
        /// Status code. A default instance reports <see cref="STATUS_CLOUD_FILE_UNSUCCESSFUL"/>.
        /// </summary>
        public int Code
        {
            // default(CloudFileStatus) and new CloudFileStatus() leave code null, so they read as
            // STATUS_CLOUD_FILE_UNSUCCESSFUL rather than 0. An explicit 0 passed to a constructor
            // stays 0.
            get { return code.GetValueOrDefault(STATUS_CLOUD_FILE_UNSUCCESSFUL); }
        }

        /// <summary>Converts a code to a status.</summary>
        public static implicit operator CloudFileStatus(int value) => new CloudFileStatus(value);

        /// <summary>Converts a code to a status.</summary>
        public static implicit operator CloudFileStatus(uint value) => new CloudFileStatus(value);

        /// <summary>Converts a status to its code.</summary>
        public static implicit operator int(CloudFileStatus value) => value.Code;

        /// <summary>Converts a status to its code.</summary>
        public static implicit operator uint(CloudFileStatus value) => unchecked((uint)value.Code);

        /// <inheritdoc />
        public bool Equals(CloudFileStatus other) => Code == other.Code;

        /// <inheritdoc />
        public bool Equals(uint other) => Code == unchecked((int)other);

        /// <inheritdoc />
        public bool Equals(int other) => Code == other;

        /// <inheritdoc />
        public int CompareTo(CloudFileStatus other) => Code.CompareTo(other.Code);

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            // Only a boxed CloudFileStatus is accepted. Null, boxed int and boxed uint all throw
            // instead of being compared.
            if (obj is CloudFileStatus other)
            {
                // Ordering uses the signed code, so for example -2147430656 sorts before
                // -1073688832.
                return Code.CompareTo(other.Code);
            }
            throw new ArgumentException();
        }
    }
}
