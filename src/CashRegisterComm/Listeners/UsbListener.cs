/*
 * Watches for USB cash registers that match the vendor and product IDs in UsbConfig. A
 * LibUsbDotNet device notifier, opened in the constructor, turns matching arrival and removal
 * events into OnConnectionChanged events, while ConnectedCashRegisters scans all present devices
 * on each read. In both paths the device serial number becomes the cash register ID.
 * ComUsbListener exposes this to COM: it caches a scan in ItemsCount, serves items by index from
 * that cache and forwards connection events to a callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;

namespace Ixledex.CashRegisterComm.Listeners
{
    public class UsbListener : IListener, IDisposable
    {
        /// <summary>
        /// Subscribed in the constructor; Dispose unsubscribes and disables it.
        /// </summary>
        private readonly IDeviceNotifier devNotifier;
        private bool disposed;
        private readonly UsbConfig config = new UsbConfig();

        public UsbListener()
        {
            this.devNotifier = DeviceNotifier.OpenDeviceNotifier();
            this.devNotifier.OnDeviceNotify += this.OnDevNotify;
        }

        ~UsbListener()
        {
            this.Dispose(false);
        }

        public IList<ConnectedCashRegister> ConnectedCashRegisters
        {
            get
            {
                var result = new List<ConnectedCashRegister>();
                var devices = new List<UsbRegistry>();
                // Each read of the property performs a fresh scan and nothing is cached here; only
                // devices whose vendor and product IDs both match are collected.
                foreach (var registry in LibUsbDotNet.UsbDevice.AllDevices)
                {
                    var foundCompatibleDevice = false;

                    if (registry.Vid == this.config.UsbVendorId)
                    {
                        if (registry.Pid == this.config.UsbProductId)
                        {
                            foundCompatibleDevice = true;
                        }
                    }

                    if (foundCompatibleDevice)
                    {
                        devices.Add(registry);
                    }
                }

                foreach (UsbRegistry registry in devices)
                {
                    // Matching devices that fail to open are skipped, so the result can be shorter
                    // than the number of matches; an opened device is closed in finally even if
                    // reading its serial string throws.
                    if (registry.Open(out var device))
                    {
                        try
                        {
                            var cashRegisterId = device.Info.SerialString;
                            result.Add(new ConnectedCashRegister { CommType = CommType.USB, CashRegisterId = cashRegisterId });
                        }
                        finally
                        {
                            device.Close();
                        }
                    }
                }

                return result;
            }
        }

        public event ConnectionChanged OnConnectionChanged;

        private void OnDevNotify(object sender, DeviceNotifyEventArgs e)
        {
            // Events are dropped when they carry no device, come from a non-matching device, or
            // have no subscribers.
            if (e.Device == null)
            {
                return;
            }

            if (e.Device.IdVendor != this.config.UsbVendorId || e.Device.IdProduct != this.config.UsbProductId)
            {
                return;
            }

            if (this.OnConnectionChanged == null)
            {
                return;
            }

            // Only arrival and complete removal are forwarded, both as a ConnectionEventArgs with
            // the serial number as ID; other event types are ignored.
            switch (e.EventType)
            {
                case EventType.DeviceArrival:
                    this.OnConnectionChanged(
                        this,
                        new ConnectionEventArgs()
                        {
                            EventType = ConnectionEventType.DeviceArrival,
                            CashRegister = new ConnectedCashRegister
                                               {
                                                   CommType = CommType.USB,
                                                   CashRegisterId = e.Device.SerialNumber
                                               }
                        });
                    break;
                case EventType.DeviceRemoveComplete:
                    this.OnConnectionChanged(
                        this,
                        new ConnectionEventArgs()
                        {
                            EventType = ConnectionEventType.DeviceRemove,
                            CashRegister = new ConnectedCashRegister
                                               {
                                                   CommType = CommType.USB,
                                                   CashRegisterId = e.Device.SerialNumber
                                               }
                        });
                    break;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so callers must go through an IDisposable reference
        /// to reach it; suppressing finalization skips the finalizer once cleanup has run.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here at once, so the notifier is unsubscribed and LibUsbDotNet
            // exited at most once.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // Exit and the notifier's release run only on explicit disposal; the finalizer path
                // does not call into LibUsbDotNet.
                this.devNotifier.OnDeviceNotify -= this.OnDevNotify;
                this.devNotifier.Enabled = false;
                LibUsbDotNet.UsbDevice.Exit();
            }

            this.disposed = true;
        }
    }

    /// <summary>
    /// COM-visible data holder for one register: its transport type and its ID, which the listener
    /// fills from the USB serial number.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ConnectedCashRegister
    {
        public CommType CommType { get; set; }

        public string CashRegisterId { get; set; }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ComUsbListener
    {
        private readonly UsbListener usbListener;

        /// <summary>
        /// Subscribes to the wrapped listener at construction, so events can arrive before a
        /// callback is set up; those are dropped in UsbListenerOnConnectionChanged.
        /// </summary>
        public ComUsbListener()
        {
            this.usbListener = new UsbListener();
            this.usbListener.OnConnectionChanged += this.UsbListenerOnConnectionChanged;
        }

        /// <summary>
        /// Reading the count rescans USB devices and replaces the cached list that GetItemByIndex
        /// serves, so COM clients read ItemsCount first and then index within 0 to count minus one.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                this.connectedCashRegisters = this.usbListener.ConnectedCashRegisters;
                return this.connectedCashRegisters.Count;
            }
        }
        public void SetupUsbListener(IListenerCallBack callBack)
        {
            this.listenerCallBack = callBack;
        }

        public ConnectedCashRegister GetItemByIndex(int index)
        {
            // Returns null before ItemsCount has been read or when the index is past the end; e.g.
            // with two cached registers, index 2 gives null.
            if (this.connectedCashRegisters == null || index >= this.connectedCashRegisters.Count)
            {
                return null;
            }

            return this.connectedCashRegisters[index];
        }

        private void UsbListenerOnConnectionChanged(object sender, ConnectionEventArgs connectionEventArgs)
        {
            if (this.listenerCallBack == null)
            {
                return;
            }

            this.listenerCallBack.OnConnectionChanged(connectionEventArgs);
        }

        private IListenerCallBack listenerCallBack;
        private IList<ConnectedCashRegister> connectedCashRegisters;
    }
}
