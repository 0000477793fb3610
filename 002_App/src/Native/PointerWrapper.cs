/*
 * Two structs each wrap a native-sized integer handle, with a zero value, a zero test, conversions
 * to and from nint, and value equality. They differ only in type, so equality never holds across
 * the two. Raw nint values convert in implicitly, but reading the handle back needs an explicit
 * cast or ToIntPtr.
 */
namespace Native
{
  [System.Diagnostics.DebuggerDisplay("{handle}")]
  internal struct PointerWrapper : App.Reflection.IHandleValue, App.Reflection.IIntPtrWrapper
  {
    private nint handle;

    public PointerWrapper(nint value) => this.handle = value;

    [System.Runtime.CompilerServices.SpecialName]
    public static PointerWrapper Zero() => new PointerWrapper(System.IntPtr.Zero);

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsZero() => this.handle == System.IntPtr.Zero;

    public static explicit operator nint(PointerWrapper value) => value.handle;

    public static implicit operator PointerWrapper(nint value) => new PointerWrapper(value);

    /// <summary>
    /// The type check makes a boxed bare nint or IntPtrWrapper unequal even with the same handle;
    /// Equals((object)(nint)5) is false.
    /// </summary>
    public override bool Equals(object obj) => obj is PointerWrapper && this.handle == ((PointerWrapper) obj).handle;

    /// <summary>
    /// Hashing the handle alone matches Equals, which compares only the handle.
    /// </summary>
    public override int GetHashCode() => this.handle.GetHashCode();

    public nint ToIntPtr() => this.handle;
  }

  [System.Diagnostics.DebuggerDisplay("{handle}")]
  internal struct IntPtrWrapper : App.Reflection.IHandleValue, App.Reflection.IIntPtrWrapper
  {
    private nint handle;

    public IntPtrWrapper(nint value) => this.handle = value;

    [System.Runtime.CompilerServices.SpecialName]
    public static IntPtrWrapper Zero() => new IntPtrWrapper(System.IntPtr.Zero);

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsZero() => this.handle == System.IntPtr.Zero;

    public static explicit operator nint(IntPtrWrapper value) => value.handle;

    public static implicit operator IntPtrWrapper(nint value) => new IntPtrWrapper(value);

    public override bool Equals(object obj) => obj is IntPtrWrapper && this.handle == ((IntPtrWrapper) obj).handle;

    public override int GetHashCode() => this.handle.GetHashCode();

    public nint ToIntPtr() => this.handle;
  }
}
