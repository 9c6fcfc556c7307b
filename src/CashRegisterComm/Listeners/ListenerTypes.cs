/*
 * Defines what a listener reports about attached registers: the list of those currently connected
 * and a ConnectionChanged event whose args say whether a register arrived or was removed.
 * ConnectionEventArgs and IListenerCallBack are COM-visible so COM callers can receive the same
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixledex.CashRegisterComm.Listeners
{
    public interface IListener
    {
        IList<ConnectedCashRegister> ConnectedCashRegisters { get; }

        event ConnectionChanged OnConnectionChanged;
    }

    public delegate void ConnectionChanged(object sender, ConnectionEventArgs e);

    public enum ConnectionEventType
    {
        DeviceArrival,
        DeviceRemove
    }

    public enum CommType
    {
        USB
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventType EventType { get; set; }

        public ConnectedCashRegister CashRegister { get; set; }
    }

    /// <summary>
    /// Implemented by a COM caller of ComUsbListener to hear of registers attached and removed.
    /// </summary>
    [ComVisible(true)]
    public interface IListenerCallBack
    {
        void OnConnectionChanged(ConnectionEventArgs e);
    }
}
