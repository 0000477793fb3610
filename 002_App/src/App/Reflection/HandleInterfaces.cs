namespace App.Reflection
{
    /// <summary>Marks a value wrapper around a native handle or pointer.</summary>
    internal interface INativeHandle { }

    /// <summary>Marks a handle wrapper that can tell an invalid value.</summary>
    internal interface IHandleCheck { }

    /// <summary>Marks a handle wrapper whose handle is owned by another object.</summary>
    internal interface IHandleOwner { }

    /// <summary>Marks a handle wrapper handed out by a provider.</summary>
    internal interface IHandleProvider { }

    /// <summary>Marks a handle wrapper that carries a raw handle value.</summary>
    internal interface IHandleCarrier { }

    /// <summary>Marks a wrapper of a pointer-sized value.</summary>
    internal interface IHandleValue { }

    /// <summary>Marks the base handle wrappers.</summary>
    internal interface IHandleBase { }

    /// <summary>Marks a wrapper of an IntPtr.</summary>
    internal interface IIntPtrWrapper { }
}
