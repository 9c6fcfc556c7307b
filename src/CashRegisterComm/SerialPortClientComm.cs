/*
 * Provides a communication client over a serial port. Open applies the settings from
 * SerialPortConfig, opens the port and gives its stream to the base class through Stream. Close
 * shuts the port after the base class closes.
 */
using System.IO.Ports;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    public class SerialPortClientComm : CommClientBase
    {
        private readonly SerialPort serialPort;
        private readonly SerialPortConfig config;

        public override ICommConfig Config
        {
            get { return config; }
        }

        public SerialPortClientComm(SerialPortConfig config)
        {
            this.config = config;
            serialPort = new SerialPort();
        }

        public override void Open()
        {
            // All settings are applied before serialPort.Open because SerialPort rejects a
            // PortName change while the port is open. BaseStream is read only after opening
            // because it is available only on an open port.
            base.Open();
            serialPort.BaudRate = config.BaudRate;
            serialPort.DataBits = config.DataBits;
            serialPort.StopBits = config.StopBits;
            serialPort.Parity = config.Parity;
            serialPort.PortName = config.PortName;
            serialPort.Handshake = config.Handshake;
            serialPort.Open();
            Stream = serialPort.BaseStream;
        }

        public override void Close()
        {
            base.Close();
            serialPort.Close();
        }
    }
}
