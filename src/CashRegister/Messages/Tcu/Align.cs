/*
 * Receipt formatter serialized as an align element whose text is an AlignMode name; the typed
 * property and the text property keep each other in step. Setting AlignMode writes its name, the
 * text setter parses it back, and the equality check there ends the round trip.
 */
using System;
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("align")]
    public class Align : ReceiptFormatter
    {
        [XmlIgnore]
        public AlignMode AlignMode
        {
            get
            {
                return alignMode;
            }
            set
            {
                alignMode = value;
                AlignModeXml = alignMode.ToString();
            }
        }

        [XmlText]
        public string AlignModeXml
        {
            get { return alignModeXml; }
            set
            {
                if (alignModeXml == value)
                    return;

                alignModeXml = value;
                // Text that Enum.Parse cannot read throws, which fails deserialization of the
                // element.
                AlignMode = (AlignMode)Enum.Parse(typeof(AlignMode), alignModeXml);
            }
        }

        AlignMode alignMode;
        string alignModeXml;
    }
}
