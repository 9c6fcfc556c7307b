/*
 * Serializes as a response element with responseType and message children; both are plain
 * auto-properties, so setting them raises no PropertyChanged and does not set Changed.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages
{
	[XmlType("response")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class Response : CashRegisterMessage
	{
		[XmlElement("responseType")]
		public ResponseType ResponseType { get; set; }

		[XmlElement("message")]
		public string Message { get; set; }
	}
}
