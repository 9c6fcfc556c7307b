// Part of a stand-in replacement for the LibUsbDotNet library (not the real one), over Debian's
// libusb-1.0: the MonoLibUsb types the files in src/ use, plus the shared libusb session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LibUsbDotNet.Main;
using MonoLibUsb.Profile;

namespace MonoLibUsb
{
    /// <summary>Owns one libusb context; libusb_exit runs once no handle holds a reference.</summary>
    public class MonoUsbSessionHandle : SafeContextHandle
    {
        internal MonoUsbSessionHandle(IntPtr context) : base(context) { }

        protected override bool ReleaseHandle()
        {
            libusb_exit(handle);
            return true;
        }

        [DllImport("libusb-1.0")] private static extern void libusb_exit(IntPtr ctx);
    }

    public static class MonoUsbApi
    {
        private static readonly object Sync = new object();
        private static MonoUsbSessionHandle session;

        /// <summary>The shared session while it is open, else null.</summary>
        internal static MonoUsbSessionHandle CurrentSession { get { return session; } }

        public static void FreeDeviceList(IntPtr list, int unrefDevices)
        {
            libusb_free_device_list(list, unrefDevices);
        }

        /// <summary>Lists the devices of the shared session, opening that session if needed.
        /// Each returned handle holds a reference to its device and to the session.</summary>
        internal static List<MonoUsbProfileHandle> GetProfiles()
        {
            lock (Sync)
            {
                if (session == null)
                {
                    IntPtr ctx;
                    int rc = libusb_init(out ctx);
                    if (rc != 0) throw new InvalidOperationException("libusb_init failed with error " + rc);
                    session = new MonoUsbSessionHandle(ctx);
                }
                IntPtr list;
                long count = libusb_get_device_list(session.DangerousGetHandle(), out list).ToInt64();
                if (count < 0) throw new InvalidOperationException("libusb_get_device_list failed with error " + count);
                using (var listHandle = new MonoUsbProfileListHandle(list))
                    return new List<MonoUsbProfileHandle>(listHandle);
            }
        }

        /// <summary>Drops the shared session; libusb_exit follows once its devices are released.</summary>
        internal static void Exit()
        {
            lock (Sync)
            {
                if (session == null) return;
                session.Dispose();
                session = null;
            }
        }

        [DllImport("libusb-1.0")] private static extern int libusb_init(out IntPtr ctx);
        [DllImport("libusb-1.0")] private static extern IntPtr libusb_get_device_list(IntPtr ctx, out IntPtr list);
        [DllImport("libusb-1.0")] private static extern void libusb_free_device_list(IntPtr list, int unrefDevices);
    }
}

namespace MonoLibUsb.Profile
{
    /// <summary>Holds a reference to one libusb_device (and to the session it came from).</summary>
    public class MonoUsbProfileHandle : SafeContextHandle
    {
        private readonly MonoUsbSessionHandle session;
        private readonly bool sessionReferenced;

        internal MonoUsbProfileHandle(IntPtr device) : base(libusb_ref_device(device))
        {
            session = MonoUsbApi.CurrentSession;
            if (session != null) session.DangerousAddRef(ref sessionReferenced);
        }

        protected override bool ReleaseHandle()
        {
            libusb_unref_device(handle);
            if (sessionReferenced) session.DangerousRelease();
            return true;
        }

        [DllImport("libusb-1.0")] private static extern IntPtr libusb_ref_device(IntPtr dev);
        [DllImport("libusb-1.0")] private static extern void libusb_unref_device(IntPtr dev);
    }

    /// <summary>Walks the NULL-terminated libusb_device* array of a device list.</summary>
    public class MonoUsbProfileHandleEnumerator : IEnumerator<MonoUsbProfileHandle>
    {
        private readonly MonoUsbProfileListHandle list;
        private int index = -1;

        public MonoUsbProfileHandleEnumerator(MonoUsbProfileListHandle list) { this.list = list; }

        public MonoUsbProfileHandle Current { get; private set; }

        object IEnumerator.Current { get { return Current; } }

        public bool MoveNext()
        {
            Current = null;
            if (list.IsClosed || list.IsInvalid || index == int.MaxValue) return false;
            IntPtr device = Marshal.ReadIntPtr(list.DangerousGetHandle(), (index + 1) * IntPtr.Size);
            if (device == IntPtr.Zero)
            {
                index = int.MaxValue; // end reached: stay there until Reset
                return false;
            }
            index++;
            Current = new MonoUsbProfileHandle(device);
            return true;
        }

        public void Reset()
        {
            index = -1;
            Current = null;
        }

        public void Dispose() { Reset(); }
    }

    public class MonoUsbProfile
    {
        internal MonoUsbProfile(MonoUsbProfileHandle profileHandle)
        {
            var raw = new byte[18];
            int rc = libusb_get_device_descriptor(profileHandle.DangerousGetHandle(), raw);
            if (rc != 0) throw new InvalidOperationException("libusb_get_device_descriptor failed with error " + rc);
            DeviceDescriptor = new MonoUsbDeviceDescriptor(raw);
        }

        public MonoUsbDeviceDescriptor DeviceDescriptor { get; private set; }

        [DllImport("libusb-1.0")] private static extern int libusb_get_device_descriptor(IntPtr dev, [Out] byte[] desc);
    }

    /// <summary>Fields of struct libusb_device_descriptor (libusb gives them in host byte order).</summary>
    public class MonoUsbDeviceDescriptor
    {
        internal MonoUsbDeviceDescriptor(byte[] raw)
        {
            VendorID = BitConverter.ToUInt16(raw, 8);
            ProductID = BitConverter.ToUInt16(raw, 10);
            SerialNumberIndex = raw[16];
        }

        public ushort VendorID { get; private set; }
        public ushort ProductID { get; private set; }
        internal byte SerialNumberIndex { get; private set; }
    }
}
