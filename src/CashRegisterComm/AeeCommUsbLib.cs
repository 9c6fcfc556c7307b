using System;
using System.Runtime.InteropServices;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// The register's native USB library; each link is named by the register's serial number.
    /// </summary>
    internal static class AeeCommUsbLib
    {
        private const string Library = "AeeCommUsbLib";

        /// <summary>
        /// Opens the link; 0 on success.
        /// </summary>
        [DllImport(Library, EntryPoint = "open")]
        internal static extern int open(string connectionId);

        /// <summary>
        /// Reads at most count bytes; 0 or less when none arrived.
        /// </summary>
        [DllImport(Library, EntryPoint = "read")]
        internal static extern int read(string connectionId, IntPtr buffer, int count);

        [DllImport(Library, EntryPoint = "write")]
        internal static extern int write(string connectionId, IntPtr buffer, int count, ref int written);

        [DllImport(Library, EntryPoint = "close")]
        internal static extern int close(string connectionId);
    }
}
