using System.IO;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>
    /// Identifies a local item by its file id, the file id of its parent folder and its name, as the
    /// store records it.
    /// </summary>
    public class ItemIdentity
    {
        /// <summary>File or folder.</summary>
        public FileSystemItemType Type { get; }

        /// <summary>File id of the item; 0 when the store keeps a file by parent and name only.</summary>
        public ulong Id { get; private set; }

        /// <summary>File id of the parent folder.</summary>
        public ulong ParentId { get; }

        /// <summary>Name of the item.</summary>
        public string Name { get; }

        /// <summary>Initializes the identity.</summary>
        public ItemIdentity(FileSystemItemType type, ulong id, ulong parentId, string name)
        {
            Type = type;
            Id = id;
            ParentId = parentId;
            Name = name;
        }

        /// <summary>The identity of a file.</summary>
        public static ItemIdentity ForFile(ulong id, ulong parentId, string name) => new ItemIdentity(FileSystemItemType.File, id, parentId, name);

        /// <summary>Sets the file id.</summary>
        public void SetId(ulong id) => Id = id;

        /// <summary>Writes the identity to a stream.</summary>
        public void CopyContentTo(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)Type);
            writer.Write(Id);
            writer.Write(ParentId);
            writer.Write(Name ?? string.Empty);
            writer.Flush();
        }

        /// <summary>Reads an identity written by <see cref="CopyContentTo"/>.</summary>
        public static ItemIdentity ReadFrom(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            FileSystemItemType type = (FileSystemItemType)reader.ReadByte();
            ulong id = reader.ReadUInt64();
            ulong parentId = reader.ReadUInt64();
            string name = reader.ReadString();
            return new ItemIdentity(type, id, parentId, name);
        }
    }
}
