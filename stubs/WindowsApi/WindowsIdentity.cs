// Stand-in for Windows' identity of the current user (System.Security.Principal.WindowsIdentity), which
// .NET has only on Windows: here the user is the Unix user, named by the SID that Samba gives Unix
// users (S-1-22-1-<uid>). The 002 project compiles it only where the OS is not Windows, so on Windows
// the engine reads the real user's SID. The README names this stand-in.
using System.Runtime.InteropServices;

namespace System.Security.Principal
{
    /// <summary>The current user.</summary>
    internal sealed class WindowsIdentity
    {
        [DllImport("libc", EntryPoint = "geteuid")]
        private static extern uint GetEffectiveUserId();

        /// <summary>The user's security identifier.</summary>
        public Identifier Owner { get; } = new Identifier { Value = "S-1-22-1-" + GetEffectiveUserId() };

        public static WindowsIdentity GetCurrent() => new WindowsIdentity();

        /// <summary>A security identifier in its string form.</summary>
        internal sealed class Identifier
        {
            public string Value { get; init; }
        }
    }
}
