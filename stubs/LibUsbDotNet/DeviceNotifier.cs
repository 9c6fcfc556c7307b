// Part of a stand-in replacement for the LibUsbDotNet library (not the real one), over Debian's
// libusb-1.0: device attach/remove events. libusb offers no notifier here, so the USB device
// folder (/dev/bus/usb, or the folder named by USB_DEVICE_FOLDER) is watched instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace LibUsbDotNet.DeviceNotify
{
    public enum EventType
    {
        DeviceArrival,
        DeviceRemoveComplete
    }

    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        /// <summary>Whether the notifier watches; false stops it.</summary>
        bool Enabled { get; set; }
    }

    public class UsbDeviceNotifyInfo
    {
        internal UsbDeviceNotifyInfo(int idVendor, int idProduct, string serialNumber)
        {
            IdVendor = idVendor;
            IdProduct = idProduct;
            SerialNumber = serialNumber;
        }

        public int IdVendor { get; private set; }
        public int IdProduct { get; private set; }
        /// <summary>The serial string read through libusb at arrival; null when it could not be read.</summary>
        public string SerialNumber { get; private set; }
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        internal DeviceNotifyEventArgs(UsbDeviceNotifyInfo device, EventType eventType)
        {
            Device = device;
            EventType = eventType;
        }

        public UsbDeviceNotifyInfo Device { get; private set; }
        public EventType EventType { get; private set; }
    }

    public static class DeviceNotifier
    {
        /// <summary>Watches the USB device folder; raises nothing when that folder does not exist.</summary>
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            string folder = Environment.GetEnvironmentVariable("USB_DEVICE_FOLDER");
            return new FolderDeviceNotifier(string.IsNullOrEmpty(folder) ? "/dev/bus/usb" : folder);
        }
    }

    /// <summary>Each file under the folder (BBB/DDD) is a device node starting with its device descriptor.</summary>
    internal sealed class FolderDeviceNotifier : IDeviceNotifier
    {
        private readonly Dictionary<string, UsbDeviceNotifyInfo> known = new Dictionary<string, UsbDeviceNotifyInfo>();
        private readonly FileSystemWatcher watcher;

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        public bool Enabled
        {
            get { return watcher != null && watcher.EnableRaisingEvents; }
            set { if (watcher != null) watcher.EnableRaisingEvents = value; }
        }

        internal FolderDeviceNotifier(string folder)
        {
            try
            {
                watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true };
            }
            catch (ArgumentException)
            {
                return; // missing folder (no USB bus): nothing to watch
            }
            watcher.Created += (sender, e) => Arrived(e.FullPath, true);
            watcher.Deleted += (sender, e) => Removed(e.FullPath);
            watcher.EnableRaisingEvents = true;
            Arrived(folder, false); // remember nodes present now, so their removal is reported
        }

        private void Arrived(string path, bool raise)
        {
            if (Directory.Exists(path))
            {
                // A new bus folder may already hold nodes created before it was watched.
                string[] files;
                try { files = Directory.GetFiles(path, "*", SearchOption.AllDirectories); }
                catch (IOException) { return; }
                foreach (string file in files) Arrived(file, raise);
                return;
            }
            lock (known) if (known.ContainsKey(path)) return;
            byte[] descriptor = ReadDescriptor(path);
            if (descriptor == null) return;
            var info = new UsbDeviceNotifyInfo(descriptor[8] | descriptor[9] << 8, descriptor[10] | descriptor[11] << 8, FindSerial(path));
            lock (known)
            {
                if (known.ContainsKey(path)) return;
                known.Add(path, info);
            }
            if (raise) Raise(info, EventType.DeviceArrival);
        }

        private void Removed(string path)
        {
            List<KeyValuePair<string, UsbDeviceNotifyInfo>> gone;
            lock (known)
            {
                string prefix = path + Path.DirectorySeparatorChar;
                gone = known.Where(k => k.Key == path || k.Key.StartsWith(prefix, StringComparison.Ordinal)).ToList();
                foreach (var entry in gone) known.Remove(entry.Key);
            }
            foreach (var entry in gone) Raise(entry.Value, EventType.DeviceRemoveComplete);
        }

        private void Raise(UsbDeviceNotifyInfo info, EventType type)
        {
            var handler = OnDeviceNotify;
            if (handler != null) handler(this, new DeviceNotifyEventArgs(info, type));
        }

        /// <summary>The first 18 bytes of the node (little-endian), retried briefly while the new node
        /// is still empty or unreadable; null when it never holds a device descriptor.</summary>
        private static byte[] ReadDescriptor(string path)
        {
            var buffer = new byte[18];
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        int count = 0, read;
                        while (count < buffer.Length && (read = stream.Read(buffer, count, buffer.Length - count)) > 0) count += read;
                        if (count == buffer.Length) return buffer[1] == 1 ? buffer : null; // bDescriptorType DEVICE
                    }
                }
                catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
                {
                    return null;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // the node may not be readable yet (udev sets permissions after creation)
                }
                Thread.Sleep(50);
            }
            return null;
        }

        /// <summary>Serial string of the libusb device on the node's bus and address (folder and file names).</summary>
        private static string FindSerial(string path)
        {
            int bus, address;
            if (!int.TryParse(Path.GetFileName(Path.GetDirectoryName(path)), out bus) || !int.TryParse(Path.GetFileName(path), out address))
                return null;
            try
            {
                foreach (var registry in UsbDevice.AllDevices)
                {
                    UsbDevice device;
                    if (registry.Bus != bus || registry.Address != address) continue;
                    if (!registry.Open(out device)) return null;
                    try { return device.Info.SerialString; }
                    finally { device.Close(); }
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is InvalidOperationException)
            {
                return null; // libusb missing or failing: the ids are still reported
            }
            return null;
        }
    }
}
