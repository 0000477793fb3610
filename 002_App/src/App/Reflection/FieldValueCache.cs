using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace App.Reflection
{
    /// <summary>
    /// Utility class for various native handling methods.
    /// </summary>
    internal class FieldValueCache
    {
        /// <summary>
        /// Get a definition of all constant integers of specified type in enumaration class.
        /// </summary>
        /// <typeparam name="TConst">Type of integer constant.</typeparam>
        /// <param name="enumClass">Another helper constant class holding constant definitions.</param>
        /// <returns>(constant -> defintion) map.</returns>
        public static IDictionary<int, string> GetConstDefinitions<TConst>(Type enumClass)
        {
            (Type enumClass, Type constType) key = (enumClass, typeof(TConst));
            // Two threads can miss together and both build the map. TryAdd keeps the first and the
            // later one is dropped, so a caller may get an equal map that is not the cached
            // instance.
            if (!_valueDefsCache.TryGetValue(key, out IDictionary<int, string> defs))
            {
                // Keys come from GetHashCode of the boxed value, which for int is the value
                // itself. For wider types, two distinct values can share a hash, and ToDictionary
                // would then throw on the duplicate key.
                defs = enumClass
                    .GetFields(BindingFlags.Public | BindingFlags.Static) // Get all fields...
                    .Where(fi => fi.FieldType == typeof(TConst)) // ... with specified type.
                    .Distinct(FieldValueComparer<TConst>.Instance) // Without duplicates.
                    .ToDictionary(fi => fi.GetValue(null).GetHashCode(), fi => fi.Name); // And to (error -> name) map.
                // Distinct keeps the first field met for each value, so that field's name is the
                // one mapped. Field order from GetFields is not guaranteed.
                _valueDefsCache.TryAdd(key, defs);
            }

            // The returned map is the cached one, so callers must not change it.
            return defs;
        }

        /// <summary>
        /// Cache used to prevent reparsing static constant classes (e.g. ERRORS class).
        /// </summary>
#pragma warning disable SA1306 // Field names should begin with lower-case letter.
        private static ConcurrentDictionary<(Type enumClass, Type constType), IDictionary<int, string>>
            _valueDefsCache
                = new ConcurrentDictionary<(Type enumClass, Type constType), IDictionary<int, string>>();
#pragma warning restore SA1306 // Field names should begin with lower-case letter.

        /// <summary>
        /// Equality comparer of static fields by their values.
        /// </summary>
        private class FieldValueComparer<T> : IEqualityComparer<FieldInfo>
        {
            /// <summary>
            /// Shared comparer instance.
            /// </summary>
            public static readonly FieldValueComparer<T> Instance = new FieldValueComparer<T>();

            /// <summary>
            /// Compare fields using key comparer.
            /// </summary>
            bool IEqualityComparer<FieldInfo>.Equals(FieldInfo x, FieldInfo y)
                => Comparer<T>.Default.Compare((T)x.GetValue(null), (T)y.GetValue(null)) == 0;

            /// <summary>
            /// Get hashcode of value.
            /// </summary>
            int IEqualityComparer<FieldInfo>.GetHashCode(FieldInfo obj)
                => ((T)obj.GetValue(null)).GetHashCode();
        }
    }
}
