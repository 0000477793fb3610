/*
 * Wraps a registry key value and supplies seven predefined root values as static fields, each
 * built from a 32-bit constant.
 */
using App.Reflection;

namespace Handles
{
    /// <summary>
    /// Wrapper for HANDLE struct
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{handle}")]
    internal struct RegistryHive : IHandleCarrier, INativeHandle
    {
        /// <summary>
        /// default(RegistryHive) holds zero, which equals none of the predefined values below.
        /// </summary>
        System.IntPtr handle;

        public RegistryHive(System.IntPtr h) => handle = h;

        [System.Runtime.CompilerServices.SpecialName]
        public static RegistryHive Zero() => new RegistryHive(System.IntPtr.Zero);

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsZero() => this.handle == System.IntPtr.Zero;

        /// <summary>
        /// unchecked((int)0x80000001) is -2147483647; new IntPtr(int) sign-extends it, so on 64-bit
        /// the stored value is 0xFFFFFFFF80000001 and on 32-bit 0x80000001; the other fields follow
        /// the same pattern.
        /// </summary>
        public static readonly RegistryHive CurrentUser = new RegistryHive(new System.IntPtr(unchecked((int)0x80000001)));
        public static readonly RegistryHive Users = new RegistryHive(new System.IntPtr(unchecked((int)0x80000003)));
        public static readonly RegistryHive DynData = new RegistryHive(new System.IntPtr(unchecked((int)0x80000006)));
        public static readonly RegistryHive ClassesRoot = new RegistryHive(new System.IntPtr(unchecked((int)0x80000000)));
        public static readonly RegistryHive CurrentConfig = new RegistryHive(new System.IntPtr(unchecked((int)0x80000005)));
        public static readonly RegistryHive LocalMachine = new RegistryHive(new System.IntPtr(unchecked((int)0x80000002)));
        public static readonly RegistryHive PerformanceData = new RegistryHive(new System.IntPtr(unchecked((int)0x80000004)));

        /// <summary>
        /// Explicit, so passing a hive to code taking IntPtr needs a cast.
        /// </summary>
        public static explicit operator System.IntPtr(RegistryHive h) => h.handle;

        public static implicit operator RegistryHive(System.IntPtr h) => new RegistryHive(h);

        public static bool operator !=(RegistryHive h1, RegistryHive h2) => !(h1 == h2);
        public static bool operator ==(RegistryHive h1, RegistryHive h2) => h1.Equals(h2);
        /// <summary>
        /// Because of that sign extension, on 64-bit new RegistryHive(new IntPtr(0x80000001L))
        /// holds 0x0000000080000001 and is not equal to CurrentUser.
        /// </summary>
        public override bool Equals(object obj) => obj is RegistryHive o && this.handle == o.handle;

        public override int GetHashCode() => handle.GetHashCode();

        public System.IntPtr ToIntPtr() => this.handle;
    }
}
