/*
 * Owns a native device list pointer. It enumerates the list's device profiles as
 * MonoUsbProfileHandle objects through MonoUsbProfileHandleEnumerator, and frees the list through
 * MonoUsbApi.FreeDeviceList when the handle is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace MonoLibUsb.Profile
{
    public class MonoUsbProfileListHandle : SafeContextHandle, IEnumerable<MonoUsbProfileHandle>
    {
        /// <summary>
        /// Starts with a zero pointer, which IsInvalid treats as invalid, so ReleaseHandle frees
        /// nothing for such an instance.
        /// </summary>
        MonoUsbProfileListHandle() : base(IntPtr.Zero) {}

        internal MonoUsbProfileListHandle(IntPtr pHandleToOwn) : base(pHandleToOwn) { }

        #region IEnumerable<ProfileHandle> Members

        public IEnumerator<MonoUsbProfileHandle> GetEnumerator()
        {
            return new MonoUsbProfileHandleEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Releases all resources associated with this <see cref="MonoUsbProfileListHandle"/>.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            if (!IsInvalid)
            {
                MonoUsbApi.FreeDeviceList(handle, 1);
                SetHandleAsInvalid();
            }
            // Returning true reports a successful release to the runtime, also when there was
            // nothing to free.
            return true;
        }
    }
}
