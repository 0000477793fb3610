using System;
using System.Diagnostics;

namespace GalsaZa.FileSystem.Windows.Explorer
{
    /// <summary>
    /// A column displayed in <c>Details</c> view of Windows Explorer.
    /// </summary>
    public class ColumnListItem : IEquatable<ColumnListItem>
    {        
        /// <summary>
        /// Column definition type. See <see cref="PropID"/>, <see cref="FormatID"/>, <see cref="Name"/>.
        /// </summary>
        public ColumnIdentifierType DefinedBy
        {
            // Setting DefinedBy does not touch PropID, FormatID or Name. After a change of kind,
            // equality uses whatever values those fields already hold.
            get => definedBy;
            set => definedBy = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ColumnIdentifierType definedBy;
        /// <summary>
        /// Column visibility, visible by default.
        /// </summary>
        public ColumnVisibility Visibility
        {
            get => visibility;
            set => visibility = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ColumnVisibility visibility = ColumnVisibility.Visible;


        /// <summary>
        /// Column number within format identified with <see cref="FormatID"/>.
        /// </summary>
        public int PropID
        {
            get => propID;
            set => propID = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int propID = -1;

        /// <summary>
        /// Column format ID. See OLE PROPERTYKEY.
        /// </summary>
        public Guid FormatID
        {
            get => formatID;
            set => formatID = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid formatID = Guid.Empty;

        /// <summary>
        /// Property name in the `<seealso href="https://msdn.microsoft.com/en-us/library/dd901948(v=VS.85).aspx">Property description schemas</seealso>` for features that support custom columns.
        /// </summary>
        /// <example>
        /// For `Type` column name will be `prop:System.Kind`.
        /// </example>
        /// <example>
        /// For `Name` column name will be `prop:System.ParsingName`.
        /// </example>
        public string Name
        {
            get => name;
            set => name = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name = string.Empty;

        /// <summary>
        /// Column display name in Windows Explorer. For default columns the name will be taken from
        /// `<see href="https://msdn.microsoft.com/en-us/library/dd940522(VS.80).aspx">%WinDir%\Explorer.exe (XP) or %WinDir%\windows.storage.dll (Win 7)</see>`.
        /// </summary>
        public string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string displayName = string.Empty;

        /// <summary>
        /// Initializes an instance of an empty <see cref="ColumnListItem"/> class.
        /// </summary>
        public ColumnListItem()
        {
            // PropID stays -1, FormatID stays Guid.Empty and Name stays empty. None of them take
            // part in equality while DefinedBy is Undefined.
            this.DefinedBy = ColumnIdentifierType.Undefined;
        }

        /// <summary>
        /// Initializes an instance of a <see cref="ColumnListItem"/> class for a cloud defined by default column.
        /// </summary>
        /// <param name="columnId">Predefined column identifier.</param>
        /// <param name="visibility">Column visibility.</param>
        public ColumnListItem(int columnId, ColumnVisibility visibility = ColumnVisibility.Visible)
        {
            // FormatID stays Guid.Empty here. Equality and hashing ignore it for this kind.
            this.DefinedBy = ColumnIdentifierType.CloudColumnId;
            this.PropID = columnId;
            this.Visibility = visibility;
        }

        /// <summary>
        /// Initializes an instance of a <see cref="ColumnListItem"/> class for a predefined property and format.
        /// </summary>
        /// <param name="formatId">Column format ID.</param>
        /// <param name="propId">Column number within the format.</param>
        /// <param name="visibility">Column visibility.</param>
        public ColumnListItem(Guid formatId, int propId, ColumnVisibility visibility = ColumnVisibility.Visible)
        {
            this.DefinedBy = ColumnIdentifierType.PropertyAndFormat;
            this.FormatID = formatId;
            this.PropID = propId;
            this.Visibility = visibility;
        }

        /// <summary>
        /// Initializes an instance of a <see cref="ColumnListItem"/> class for a custom column.
        /// </summary>
        /// <param name="name">
        /// Property name in the `<seealso href="https://msdn.microsoft.com/en-us/library/dd901948(v=VS.85).aspx">Property description schemas</seealso>` for features that support custom columns.
        /// </param>
        /// <param name="visibility">Column visibility.</param>
        public ColumnListItem(string name, ColumnVisibility visibility = ColumnVisibility.Visible)
        {
            // Empty strings are rejected too, with ArgumentNullException rather than
            // ArgumentException.
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            this.DefinedBy = ColumnIdentifierType.Name;
            this.Name = name;
            this.Visibility = visibility;
        }

        /// <summary>
        /// Compare <see cref="ColumnListItem"/> objects for equality.
        /// </summary>
        /// <param name="other">Object to be compared to current object.</param>
        /// <returns><c>true</c> if objects are equal; <c>false</c> otherwise.</returns>
        public bool Equals(ColumnListItem other)
        {
            // If parameter is null return false.
            if (other is null) return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other)) return true;

            // Check if instances contain predefined columns data.
            if (this.DefinedBy != other.DefinedBy) return false;

            // Compare single columns for equality by ID or name.
            switch (DefinedBy)
            {
                // Only the identifying fields of the active kind are compared. Visibility and
                // DisplayName never take part, so a visible and a hidden item for the same column
                // are equal.
                case ColumnIdentifierType.PropertyAndFormat:
                    return this.FormatID == other.FormatID && this.PropID == other.PropID;
                case ColumnIdentifierType.CloudColumnId:
                    return this.PropID == other.PropID;
                case ColumnIdentifierType.Name:
                    return String.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
                // All items with no identifier are equal to each other. This matches the hash,
                // which holds only DefinedBy for this kind.
                case ColumnIdentifierType.Undefined:
                    return true;
                // An unrecognised kind is equal only to the same instance, which the reference
                // check above already returned true for.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compare <see cref="ColumnListItem"/> object with another for equality.
        /// </summary>
        /// <param name="obj">Object to be compared, if <c>null</c> <c>false</c> is returned.</param>
        /// <returns><c>true</c> if objects are equal; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj is null) return false;

            // Cast to Column Item type.
            ColumnListItem col = obj as ColumnListItem;

            // If target is not Column Item return false.
            if ((object)col == null) return false;

            // The earlier cast to object makes the null test a plain reference check rather than a
            // call into the overloaded ==.
            return Equals(col);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash reads mutable properties. Changing DefinedBy, FormatID, PropID or Name
            // while an item is a key in a hash set or dictionary makes it unfindable. Arithmetic
            // wraps on overflow in the default unchecked context. With a DefinedBy hash of h, the
            // first step gives 17 * 23 + h = 391 + h.
            int hash = 17;

            // Set the hash code of predefined columns type.
            hash = hash * 23 + DefinedBy.GetHashCode();

            // Compute a hash code using the values of the members that are used
            // in the equality comparison. Notice the hash code of `DefinedBy` member
            // is already included in the hash, so it won't be computed in the switch 
            // statement below.
            switch (DefinedBy)
            {
                case ColumnIdentifierType.PropertyAndFormat:
                    hash = hash * 23 + FormatID.GetHashCode();
                    hash = hash * 23 + PropID.GetHashCode();
                    break;
                case ColumnIdentifierType.CloudColumnId:
                    hash = hash * 23 + PropID.GetHashCode();
                    break;
                // This uses the same case-insensitive ordinal rule as Equals, so
                // "prop:System.Kind" and "PROP:SYSTEM.KIND" hash alike. The rule here and in
                // Equals must change together.
                case ColumnIdentifierType.Name:
                    // Null and empty names add nothing, so they share a hash. They still compare
                    // unequal, which hashing allows.
                    if (!String.IsNullOrEmpty(Name))
                        hash = hash * 23 + StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
                    break;
            }
            return hash;
        }

        /// <summary>
        /// Compare <see cref="ColumnListItem"/> objects for equality.
        /// </summary>
        /// <param name="left">Object to be compared to, if <c>null</c> comparison is performed with a <c>null</c> check.</param>
        /// <param name="right">Object to compare.</param>
        /// <returns><c>true</c> if objects are equal; <c>false</c> otherwise.</returns>
        public static bool operator ==(ColumnListItem left, ColumnListItem right)
        {
            // When only right is null, left.Equals returns false.
            if (left is null) return right is null;
            return left.Equals(right);
        }

        /// <summary>
        /// Compare <see cref="ColumnListItem"/> objects for inequality.
        /// </summary>
        /// <param name="left">Object to be compared to.</param>
        /// <param name="right">Object to compare.</param>
        /// <returns><c>true</c> if objects are unequal; <c>false</c> otherwise.</returns>
        public static bool operator !=(ColumnListItem left, ColumnListItem right)
        {
            // This is defined through == so the two operators cannot disagree.
            return !(left == right);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            switch (DefinedBy)
            {
                case ColumnIdentifierType.PropertyAndFormat:
                    return $"Format: {FormatID} ID: {PropID} Visibility: {Visibility}";
                case ColumnIdentifierType.CloudColumnId:
                    return $"ID: {PropID} Visibility: {Visibility}";
                case ColumnIdentifierType.Name:
                    return $"Name: {Name} Visibility: {Visibility}";
                // This covers Undefined and any unrecognised kind. DisplayName never appears in
                // the output.
                default:
                    return $"Default columns Visibility: {Visibility}";
            }
        }
    }
}
