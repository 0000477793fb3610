using System;
using System.IO;
using Localization;


namespace App.Storage
{
    /// <summary>
    /// Formats and parses an item key together with its revision.
    /// </summary>
    internal class FileIdentity
    {

        /// <summary>
        /// Key bytes the identity was created from.
        /// </summary>
        protected readonly byte[] keyBytes;
        #region Properties

        /// <summary>
        /// Revision of the item.
        /// </summary>
        public readonly ulong Revision;

        /// <summary>
        /// The first sixteen key bytes read as two numbers in machine byte order; a key shorter
        /// than sixteen bytes throws.
        /// </summary>
        public readonly ulong FirstPart;
        public readonly ulong SecondPart;
        #endregion

        /// <summary>
        /// Creates an instance of the identity object.
        /// </summary>
        /// <param name="versionsetId">Key bytes.</param>
        /// <param name="itemUniqueLocalId">Revision of the item.</param>
        internal FileIdentity(byte[] versionsetId, uint itemUniqueLocalId)
        {
            if (versionsetId == null)
            {
                throw new ArgumentNullException(StringTable.DecodedText30());
            }

            this.keyBytes = versionsetId;
            // The revision is stored as ulong but is taken from a uint, so it never exceeds
            // uint.MaxValue.
            Revision = itemUniqueLocalId;

            FirstPart = BitConverter.ToUInt64(versionsetId, 0);
            SecondPart = BitConverter.ToUInt64(versionsetId, 8);
        }

        /// <summary>
        /// Serialize the identity object to a byte array.
        /// </summary>
        /// <returns>Identity object serialized as a binary array.</returns>
        public byte[] Serialize()
        {   
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    // Layout is a four byte length, the key bytes, then the revision as eight
                    // bytes.
                    binaryWriter.Write(keyBytes.Length);
                    binaryWriter.Write(keyBytes);
                    binaryWriter.Write(Revision);
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes the identity object from a byte array.
        /// </summary>
        /// <param name="data">Identity serialized as a binary array.</param>
        /// <param name="versionsetInfo">Identity as <see cref="FileIdentity"/> object.</param>
        /// <returns>True if the data was deserialized.</returns>
        public static bool TryParse(byte[]? data, out FileIdentity? versionsetInfo)
        {
            versionsetInfo = null;
            if (data == null)
            {
                return false;
            }

            // Any read error or a key too short for the constructor gives false instead of an
            // exception.
            try
            {
                byte[] versionInfoBytes;
                uint versionItemLocalId;
                using (var memoryStream = new MemoryStream(data))
                {
                    using (var binaryReader = new BinaryReader(memoryStream))
                    {
                        int versionInfoLength = binaryReader.ReadInt32();
                        versionInfoBytes = binaryReader.ReadBytes(versionInfoLength);
                        // Reads four bytes for the revision although eight are written, so
                        // trailing bytes remain unread.
                        versionItemLocalId = binaryReader.ReadUInt32();
                    }
                }

                versionsetInfo = new FileIdentity(versionInfoBytes, versionItemLocalId);
                return true;
            }
            catch
            {                                
            }

            return false;
        }

        /// <summary>
        /// Same as TryParse but throws when the data cannot be read.
        /// </summary>
        public static FileIdentity Parse(byte[]? data)
        {
            if (!TryParse(data, out FileIdentity result))
            {
                throw new ArgumentException(StringTable.DecodedText31());
            }

            return result;
        }

    }

}
