namespace Handles
{
  /// <summary>
  /// Equality and hashing use only the wrapped pointer, so two instances holding the same address
  /// are interchangeable as dictionary keys; copying the struct never duplicates or releases the
  /// underlying handle.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{handle}")]
  internal struct NativePointerHandle : global::App.Reflection.IHandleBase, global::App.Reflection.IHandleCarrier, global::App.Reflection.INativeHandle
  {
    private nint handle;

    public NativePointerHandle(nint value) => this.handle = value;

    [System.Runtime.CompilerServices.SpecialName]
    public static NativePointerHandle Zero() => new NativePointerHandle(System.IntPtr.Zero);

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsZero() => this.handle == System.IntPtr.Zero;

    public static explicit operator nint(NativePointerHandle value) => value.handle;

    /// <summary>
    /// Implicit so raw interop results convert without a cast; the reverse is explicit so a wrapper
    /// is never silently passed where a bare pointer is expected.
    /// </summary>
    public static implicit operator NativePointerHandle(nint value) => new NativePointerHandle(value);

    public static bool operator !=(NativePointerHandle left, NativePointerHandle right) => !(left == right);

    /// <summary>
    /// Routes through Equals(object), which boxes the right operand; any type other than
    /// NativePointerHandle compares unequal.
    /// </summary>
    public static bool operator ==(NativePointerHandle left, NativePointerHandle right) => left.Equals((object) right);

    public override bool Equals(object obj) => obj is NativePointerHandle && this.handle == ((NativePointerHandle) obj).handle;

    public override int GetHashCode() => this.handle.GetHashCode();

    public nint ToIntPtr() => this.handle;
  }
}
