using System;
using System.Runtime.InteropServices;

namespace LibUsbDotNet.Main
{
    ///<summary>
    /// Base class for all 'context' types that are based on <see cref="SafeHandle"/>.
    ///</summary>
    public abstract class SafeContextHandle : SafeHandle
    {
        /// <summary>
        /// Base constructor for SafeHandle.  Set <paramref name="ownsHandle"/> to is responsible for releasing the handle.
        /// </summary>
        /// <param name="pHandle">A valid 'context' pointer returned by a libusb_open() call.  See <see cref="UsbDevice.Open"/></param>
        /// <param name="ownsHandle"> Set to <b>true</b> if <see cref="SafeContextHandle"/> is responsible for freeing the <paramref name="pHandle"/></param>
        protected SafeContextHandle(IntPtr pHandle, bool ownsHandle) : base(IntPtr.Zero, ownsHandle)
        {
            // The base starts from IntPtr.Zero and the real pointer is stored here. Any value,
            // including zero or -1, is accepted and judged later by IsInvalid.
            SetHandle(pHandle);
        }

        ///<param name="pHandleToOwn">A valid 'context' pointer returned by a libusb_open() call.  See <see cref="UsbDevice.Open"/></param>
        protected SafeContextHandle(IntPtr pHandleToOwn) : this(pHandleToOwn, true) {}

        ///<summary>
        ///See <see cref="SafeHandle.IsInvalid"/>
        ///</summary>
        ///<remarks>Overriden.</remarks>
        public override bool IsInvalid
        {
            // Both zero and -1 count as invalid. SafeHandle never calls ReleaseHandle for a handle
            // that is invalid.
            get { return !(handle != IntPtr.Zero) || handle == new IntPtr(-1); }
        }
    }
}
