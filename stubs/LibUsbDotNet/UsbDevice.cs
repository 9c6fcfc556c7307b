// Part of a stand-in replacement for the LibUsbDotNet library (not the real one), over Debian's
// libusb-1.0: device listing and opening, the members UsbListener calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LibUsbDotNet.Main;
using MonoLibUsb;
using MonoLibUsb.Profile;

namespace LibUsbDotNet
{
    /// <summary>An opened device (a libusb_device_handle).</summary>
    public class UsbDevice
    {
        private readonly MonoUsbProfileHandle profile; // keeps the device and session referenced while open
        private IntPtr deviceHandle;

        internal UsbDevice(IntPtr deviceHandle, MonoUsbProfileHandle profile, byte serialIndex)
        {
            this.deviceHandle = deviceHandle;
            this.profile = profile;
            Info = new UsbDeviceInfo(ReadAscii(deviceHandle, serialIndex));
        }

        /// <summary>A fresh list of the devices libusb sees now.</summary>
        public static List<UsbRegistry> AllDevices
        {
            get { return MonoUsbApi.GetProfiles().ConvertAll(p => new UsbRegistry(p)); }
        }

        /// <summary>Releases the shared libusb session (a later call opens a new one).</summary>
        public static void Exit()
        {
            MonoUsbApi.Exit();
        }

        public UsbDeviceInfo Info { get; private set; }

        /// <summary>Closes the device; false when it was already closed.</summary>
        public bool Close()
        {
            IntPtr handle = Interlocked.Exchange(ref deviceHandle, IntPtr.Zero);
            if (handle == IntPtr.Zero) return false;
            libusb_close(handle);
            GC.KeepAlive(profile);
            return true;
        }

        /// <summary>Reads string descriptor <paramref name="index"/>; empty when the device has none or it cannot be read.</summary>
        private static string ReadAscii(IntPtr deviceHandle, byte index)
        {
            if (index == 0) return string.Empty;
            var buffer = new byte[256];
            int length = libusb_get_string_descriptor_ascii(deviceHandle, index, buffer, buffer.Length);
            return length > 0 ? Encoding.ASCII.GetString(buffer, 0, length) : string.Empty;
        }

        [DllImport("libusb-1.0")] private static extern void libusb_close(IntPtr handle);
        [DllImport("libusb-1.0")] private static extern int libusb_get_string_descriptor_ascii(IntPtr handle, byte index, [Out] byte[] data, int length);
    }

    public class UsbDeviceInfo
    {
        internal UsbDeviceInfo(string serialString) { SerialString = serialString; }

        /// <summary>The serial-number string descriptor, read when the device was opened.</summary>
        public string SerialString { get; private set; }
    }
}

namespace LibUsbDotNet.Main
{
    /// <summary>A device seen in a libusb device list, not yet opened.</summary>
    public class UsbRegistry
    {
        private readonly MonoUsbProfileHandle profile;
        private readonly byte serialIndex;

        internal UsbRegistry(MonoUsbProfileHandle profile)
        {
            this.profile = profile;
            var descriptor = new MonoUsbProfile(profile).DeviceDescriptor;
            Vid = descriptor.VendorID;
            Pid = descriptor.ProductID;
            serialIndex = descriptor.SerialNumberIndex;
            Bus = libusb_get_bus_number(profile.DangerousGetHandle());
            Address = libusb_get_device_address(profile.DangerousGetHandle());
        }

        public int Vid { get; private set; }
        public int Pid { get; private set; }
        internal int Bus { get; private set; }
        internal int Address { get; private set; }

        /// <summary>Opens the device with libusb_open; false (and null) when that fails.</summary>
        public bool Open(out UsbDevice device)
        {
            device = null;
            IntPtr handle;
            if (profile.IsClosed || libusb_open(profile.DangerousGetHandle(), out handle) != 0) return false;
            device = new UsbDevice(handle, profile, serialIndex);
            return true;
        }

        [DllImport("libusb-1.0")] private static extern int libusb_open(IntPtr dev, out IntPtr handle);
        [DllImport("libusb-1.0")] private static extern byte libusb_get_bus_number(IntPtr dev);
        [DllImport("libusb-1.0")] private static extern byte libusb_get_device_address(IntPtr dev);
    }
}
