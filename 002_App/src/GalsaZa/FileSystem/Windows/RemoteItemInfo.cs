using System;
using System.IO;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// What a placeholder holds as its identity: the item type, the remote storage id, custom data
    /// and, when the store is used, the parent file id and the name it had when it was stored.
    /// </summary>
    public class RemoteItemInfo
    {
        /// <summary>Version of the serialized format.</summary>
        public const byte Version = 1;

        /// <summary>File or folder.</summary>
        public FileSystemItemType ItemType { get; set; }

        /// <summary>Remote storage id of the item.</summary>
        public byte[] RemoteStorageItemId { get; set; }

        /// <summary>Custom data the application keeps with the item.</summary>
        public byte[] CustomData { get; set; }

        /// <summary>Whether the parent id and name are kept (the store is used).</summary>
        public bool UseRemoteStorage { get; set; }

        /// <summary>File id of the parent folder.</summary>
        public ulong? ParentId { get; set; }

        /// <summary>Name of the item.</summary>
        public string Name { get; set; }

        /// <summary>Initializes the item info.</summary>
        public RemoteItemInfo(FileSystemItemType itemType, byte[] remoteStorageItemId, byte[] customData, bool useRemoteStorage, ulong? parentId, string name)
        {
            ItemType = itemType;
            RemoteStorageItemId = remoteStorageItemId;
            CustomData = customData;
            UseRemoteStorage = useRemoteStorage;
            ParentId = parentId;
            Name = name;
        }

        /// <summary>The item info of an item described by its metadata.</summary>
        public static RemoteItemInfo FromMetadata(IMetadata metadata, bool useRemoteStorage, ulong? parentId)
        {
            FileSystemItemType itemType = metadata is IFileMetadata ? FileSystemItemType.File : FileSystemItemType.Folder;
            return new RemoteItemInfo(itemType, metadata.RemoteStorageItemId, null, useRemoteStorage, parentId, metadata.Name);
        }

        /// <summary>Throws when data was written in a format this version does not read.</summary>
        public static void CheckVersion(byte version)
        {
            if (version != Version)
            {
                throw new InvalidDataException(string.Format("Unsupported item data version {0}.", version));
            }
        }

        /// <summary>Serializes the item info.</summary>
        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Version);
                writer.Write((byte)ItemType);
                WriteBytes(writer, RemoteStorageItemId);
                WriteBytes(writer, CustomData);
                writer.Write(UseRemoteStorage);
                if (UseRemoteStorage)
                {
                    writer.Write(ParentId.HasValue);
                    writer.Write(ParentId ?? 0);
                    writer.Write(Name != null);
                    writer.Write(Name ?? string.Empty);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Reads serialized item info; the parent id and name are read only when the store is used.</summary>
        public static RemoteItemInfo ParseRemoteItemInfo(byte[] data, bool useRemoteStorage)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                CheckVersion(reader.ReadByte());
                FileSystemItemType itemType = (FileSystemItemType)reader.ReadByte();
                byte[] remoteStorageItemId = ReadBytes(reader);
                byte[] customData = ReadBytes(reader);
                bool stored = reader.ReadBoolean();
                ulong? parentId = null;
                string name = null;
                if (stored)
                {
                    bool hasParent = reader.ReadBoolean();
                    ulong parent = reader.ReadUInt64();
                    bool hasName = reader.ReadBoolean();
                    string storedName = reader.ReadString();
                    if (useRemoteStorage)
                    {
                        parentId = hasParent ? parent : (ulong?)null;
                        name = hasName ? storedName : null;
                    }
                }
                return new RemoteItemInfo(itemType, remoteStorageItemId, customData, stored && useRemoteStorage, parentId, name);
            }
        }

        private static void WriteBytes(BinaryWriter writer, byte[] bytes)
        {
            writer.Write(bytes == null ? -1 : bytes.Length);
            if (bytes != null) writer.Write(bytes);
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }
    }
}
