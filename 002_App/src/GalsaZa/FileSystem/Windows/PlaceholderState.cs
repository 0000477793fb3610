using System;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>Cloud Files state of a file or folder.</summary>
    [Flags]
    public enum PlaceholderState : uint
    {
        /// <summary>A regular file or folder.</summary>
        NoStates = 0,
        /// <summary>A placeholder.</summary>
        Placeholder = 0x1,
        /// <summary>The sync root folder.</summary>
        SyncRoot = 0x2,
        /// <summary>The placeholder holds its essential properties.</summary>
        EssentialPropPresent = 0x4,
        /// <summary>The placeholder is in sync with the remote storage.</summary>
        InSync = 0x8,
        /// <summary>The state could not be read.</summary>
        Invalid = 0xFFFFFFFF,
    }
}
