using System;
using System.Globalization;

namespace GalsaZa.FileSystem
{
    /// <summary>
    /// Boolean item property.
    /// </summary>
    public class BooleanFileSystemItemProperty : FileSystemItemPropertyData
    {
        /// <summary>
        /// Boolean custom property value.
        /// <para>See <see cref="FileSystemItemPropertyData.Value"/> for more information.</para>
        /// </summary>
        public override object Value
        {
            get
            {
                // Unboxing throws NullReferenceException if no value was ever assigned, since the
                // base value starts as null.
                return (bool)base.Value;
            }
            set
            {
                // Only a boxed bool passes; strings such as "true" and the numbers 0 or 1 are
                // rejected.
                if (value is bool)
                {
                    base.Value = value;
                }
                else
                {
                    throw new ArgumentException(GalsaZa.FileSystem.Resources.BooleanValueRequired);
                }
            }
        }


        /// <summary>
        /// Returns string representation of the property.
        /// </summary>
        /// <returns>String representation of the property.</returns>
        public override string ToString() => Value.ToString().ToLower();
    }


    /// <summary>
    /// DateTime item property.
    /// </summary>
    public class DateTimeFileSystemItemProperty : FileSystemItemPropertyData
    {
        /// <summary>
        /// DateTime custom property value.
        /// <para>See <see cref="FileSystemItemPropertyData.Value"/> for more information.</para>
        /// </summary>
        public override object Value
        {
            get
            {
                // Unboxing throws NullReferenceException if no value was ever assigned.
                return (DateTimeOffset)base.Value;
            }
            set
            {
                if (value is DateTimeOffset)
                {
                    base.Value = value;
                }
                else if (value is DateTime)
                {
                    // A Utc DateTime gets offset zero; a Local or Unspecified one gets the
                    // machine's local offset. The stored value is always a DateTimeOffset, so the
                    // getter cast holds.
                    base.Value = new DateTimeOffset((DateTime)value);
                }
                else
                {
                    throw new ArgumentException(GalsaZa.FileSystem.Resources.DateTimeValueRequired);
                }
            }
        }


        /// <summary>
        /// Returns string representation of the property.
        /// </summary>
        /// <returns>String representation of the property.</returns>
        public override string ToString()
        {
            DateTimeOffset val = (DateTimeOffset)Value;
            // Converted to local time before formatting, so the same value prints differently on
            // machines in different time zones.
            val = val.ToLocalTime();
            return val.ToString(GalsaZa.FileSystem.Resources.TimeFormat);
        }
    }


    /// <summary>
    /// Double item property.
    /// </summary>
    public class DoubleFileSystemItemProperty : FileSystemItemPropertyData
    {
        /// <summary>
        /// Double custom property value.
        /// <para>See <see cref="FileSystemItemPropertyData.Value"/> for more information.</para>
        /// </summary>
        public override object Value
        {
            get
            {
                // Unboxing throws NullReferenceException if no value was ever assigned.
                return (double)base.Value;
            }
            set
            {
                if (value is double)
                {
                    // Only a boxed double passes; a boxed int, float or decimal is rejected even
                    // though it could convert.
                    base.Value = value;
                }
                else
                {
                    throw new ArgumentException(GalsaZa.FileSystem.Resources.DoubleValueRequired);
                }
            }
        }


        /// <summary>
        /// Returns string representation of the property.
        /// </summary>
        /// <returns>String representation of the property.</returns>
        public override string ToString() => ((double)Value).ToString(CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// String item property.
    /// </summary>
    public class StringFileSystemItemProperty : FileSystemItemPropertyData
    {
        /// <summary>
        /// String custom property value.
        /// <para>See <see cref="FileSystemItemPropertyData.Value"/> for more information.</para>
        /// </summary>
        public override object Value
        {
            get
            {
                return (string)base.Value;
            }
            set
            {
                // Null is allowed for strings only, so reading an unset string property returns
                // null instead of throwing.
                if (value is null)
                {
                    base.Value = null;
                }
                else if (value is string)
                {
                    base.Value = value;
                }
                else
                {
                    throw new ArgumentException(GalsaZa.FileSystem.Resources.StringValueRequired);
                }
            }
        }
    }
}
