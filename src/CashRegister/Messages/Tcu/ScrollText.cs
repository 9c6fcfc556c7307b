/*
 * XML-serializable scrollText element pairing one Line with an integer step.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
	[XmlType("scrollText")]
	public class ScrollText
	{
		[XmlElement("line")]
		public Line Line { get; set; }

		[XmlElement("step")]
		public int Step { get; set; }
	}
}
