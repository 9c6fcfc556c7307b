/*
 * Plain holder of hardware and software identification strings, each mapped to a short XML element
 * name; it has no behaviour of its own.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class CassaInfo
    {
        [XmlElement("DPH")]
        public string HardwareManufacturerType { get; set; }

        [XmlElement("DPV")]
        public string HardwareVersion { get; set; }

        [XmlElement("DPF")]
        public string SoftwareVersion { get; set; }

        [XmlElement("DPS")]
        public string SoftwareHash { get; set; }
    }
}
