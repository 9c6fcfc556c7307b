/*
 * Setup message carrying an AP number and two certificates, each kept both as raw bytes and as
 * Base64 text. The paired properties write through to each other. When XmlSerializer fills the
 * Base64 setters, the byte arrays are decoded at once. When callers assign the bytes, the Base64
 * text is ready for output.
 */
using System;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("setup")]
	public class SetupData : CashRegisterMessage
	{
        private byte[] aeeCert;
        private string aeeCertXml;
        private string cashRegisterCertXml;
        private byte[] cashRegisterCert;

        [XmlElement("apnumber")]
        public string ApNumber { get; set; }

        [XmlElement("aee")]
        public string AeeCertXml
        {
            get
            {
                return aeeCertXml;
            }
            set
            {
                // The inequality check skips decoding when the same string is assigned again.
                // Invalid Base64 throws FormatException, and null throws ArgumentNullException.
                // Either throw happens after the text field already holds the new value.
                if (aeeCertXml != value)
                {
                    aeeCertXml = value;
                    aeeCert = Convert.FromBase64String(aeeCertXml);
                }
            }
        }

        [XmlElement("cashregister")]
        public string CashRegisterCertXml
        {
            get
            {
                return cashRegisterCertXml;
            }
            set
            {
                if (cashRegisterCertXml != value)
                {
                    cashRegisterCertXml = value;
                    cashRegisterCert = Convert.FromBase64String(cashRegisterCertXml);
                }
            }
        }

        [XmlIgnore]
        public byte[] AeeCert
        {
            get
            {
                return aeeCert;
            }
            set
            {
                // Arrays are compared by reference, so a different array with identical bytes is
                // still re-encoded. A null array throws in ToBase64String.
                if (aeeCert != value)
                {
                    aeeCert = value;
                    aeeCertXml = Convert.ToBase64String(aeeCert);
                }
            }
        }
        
        [XmlIgnore]
        public byte[] CashRegisterCert
        {
            get
            {
                return cashRegisterCert;
            }
            set
            {
                if (cashRegisterCert != value)
                {
                    cashRegisterCert = value;
                    cashRegisterCertXml = Convert.ToBase64String(cashRegisterCert);
                }
            }
        }
	}
}
