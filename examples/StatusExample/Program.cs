/*
 * Runs one status query end to end. It finds a free loopback port and starts a Messenger as the
 * TCP server on it. StandInRegister connects from a background thread, the AEE status request is
 * sent, and fields of the parsed Status reply are printed. The messenger is started and its reader
 * running before the request goes out.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages.Tcu;
using Ixledex.CashRegisterComm;
using StandIn;

namespace StatusExample
{
    /// <summary>
    /// Starts the stand-in register, lets it connect to the library's TCP link on 127.0.0.1, asks
    /// for its status and prints it.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the server comm can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var register = new StandInRegister())
            {
                var messenger = new Messenger(new TcpServerComm { Port = port });
                // The register connects from its own thread because Messenger.Start opens the
                // server side of the link and waits there for a peer.
                new Thread(() => register.ConnectTcp(port)) { IsBackground = true }.Start();
                messenger.Start();
                messenger.StartReader();

                var status = MessageTransformer.FromXml<Status>(messenger.SendMessage(SimpleMessages.AeeStatus));
                Console.WriteLine("AP number: {0}", status.ApNumber);
                Console.WriteLine("State: {0}", status.CashRegisterState);
                Console.WriteLine("Software version: {0} (version {1})", status.SoftwareVersion, status.Version());
                // Stopping inside the using block shuts the messenger down before the register is
                // disposed.
                messenger.Stop(true);
            }
        }
    }
}
