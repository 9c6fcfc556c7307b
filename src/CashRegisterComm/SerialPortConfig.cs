/*
 * Serial port settings, defaulting to 9600 baud, 8 data bits, one stop bit, odd parity, COM1 and
 * no handshake.
 */
using System.IO.Ports;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
	public class SerialPortConfig : ICommConfig
	{
		public int BaudRate { get; set; }

		public int DataBits { get; set; }

		public StopBits StopBits { get; set; }

		public Parity Parity { get; set; }

		public string PortName { get; set; }

        public Handshake Handshake { get; set; }

		public SerialPortConfig()
		{
			BaudRate = 9600;
			DataBits = 8;
			StopBits = StopBits.One;
			Parity = Parity.Odd;
			PortName = "COM1";
            Handshake = Handshake.None;
		}

        public override bool Equals(object obj)
        {
            SerialPortConfig config = obj as SerialPortConfig;
            // Equality uses only the port name, case-sensitively, and ignores every other setting.
            // A null PortName throws here.
            return config != null && PortName.Equals(config.PortName);
        }

        public override int GetHashCode()
        {
            return PortName.GetHashCode();
        }
	}
}
