/*
 * XML-serializable report that is also exposed to COM through an auto-dual class interface. Each
 * decimal value has two properties: an XmlIgnore decimal for code and COM callers, and a
 * COM-hidden XmlDecimal property that carries the XML element. Both forms share one stored value.
 * The GYJ list is hidden from COM, so COM callers reach it through GYJListCount and GetGYJByIndex
 * instead.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Messages.Types;

namespace Ixledex.CashRegister.Messages.Tcu
{
	[XmlType("NFN")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class TradeReport
	{
		

		[XmlElement("GYJ")]
		[ComVisible(false)]
		public List<CollectorValue> GYJ { get; set; }

		/// <summary>
		/// Returns 0 when GYJ is null, so COM callers can loop without touching the hidden list.
		/// </summary>
		[XmlIgnore]
		public int GYJListCount
		{
			get { return this.GYJ == null ? 0 : this.GYJ.Count;}
		}

		[XmlElement]
		public string ZSZ { get; set; }


		/// <summary>
		/// Both accessors rely on implicit conversions between decimal and XmlDecimal, and the
		/// value is stored only in NSFXml. The decimal properties below follow the same pattern.
		/// </summary>
		[XmlIgnore]
		public decimal NSF
		{
			get { return NSFXml; }
			set { NSFXml = value;}
		}

		[XmlElement("NSF")]
		[ComVisible(false)]
		public XmlDecimal NSFXml { get; set; }

		[XmlIgnore]
		public decimal NSH
		{
			get { return NSHXml; }
			set { NSHXml = value; }
		}

		[XmlElement("NSH")]
		[ComVisible(false)]
		public XmlDecimal NSHXml { get; set; }

		[XmlIgnore] 
		public decimal NSS { get { return NSSXml; } set { NSSXml = value;} }

		[XmlElement("NSS")]
		[ComVisible(false)]
		public XmlDecimal NSSXml { get; set; }

		[XmlIgnore]
		public decimal NSY { get { return NSYXml; } set { NSYXml = value;} }

		[XmlElement("NSY")]
		[ComVisible(false)]
		public XmlDecimal NSYXml { get; set; }

		[XmlIgnore]
		public decimal NSV { get { return NSVXml; } set { NSVXml = value; } }

		[XmlElement("NSV")]
		[ComVisible(false)]
		public XmlDecimal NSVXml { get; set; }

		[XmlElement]
		public long NDB { get; set; }

		[XmlElement]
		public long NST { get; set; }

		[XmlElement]
		public long NSW { get; set; }

		[XmlIgnore]
		public decimal STS { get { return STSXml; } set { STSXml = value;} }


		[XmlElement("STS")]
		[ComVisible(false)]
		public XmlDecimal STSXml { get; set; }

		[XmlIgnore]
		public decimal VSS { get { return VSSXml; } set { VSSXml = value; } }


		[XmlElement("VSS")]
		[ComVisible(false)]
		public XmlDecimal VSSXml { get; set; }

		[XmlElement]
		public long NES { get; set; }

		[XmlElement]
		public long NIR { get; set; }
		
		[XmlIgnore]
		public decimal NSG { get { return NSGXml; } set { NSGXml = value;} }

		[XmlElement("NSG")]
		[ComVisible(false)]
		public XmlDecimal NSGXml { get; set; }

		[XmlElement("ZQQ")]
		public CustomizedFields CustomizedFields { get; set; }

		/// <summary>
		/// Throws if GYJ is null or if index is outside 0 to GYJListCount - 1.
		/// </summary>
		public CollectorValue GetGYJByIndex(int index)
		{
			return this.GYJ[index];
		}
	}
}
