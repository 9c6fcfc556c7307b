/*
 * Wraps a DateTime so XmlSerializer reads and writes it as element text. The text is formatted
 * with the short date pattern "d" and parsed through AeeFormatter. Implicit conversions let owning
 * classes pair a DateTime property with this wrapper.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class XmlDate
    {
        DateTime internalData = DateTime.MinValue;
       
        [XmlText]
        public string Value
        {
            get
            {
                // Only the date part is written, so any time of day is lost on a round trip.
                return internalData.ToString("d", new AeeFormatter());
            }
            set
            {
                internalData = DateTime.Parse(value,new AeeFormatter());
            }
        }

        public XmlDate()
            : this(DateTime.MinValue)
        {
        }

        public XmlDate(DateTime input)
        {
            internalData = input;
        }

        public static implicit operator DateTime(XmlDate input)
        {
            // A missing element gives a null wrapper, which reads as MinValue, the same as an
            // unset instance.
            if (input == null)
            {
                return DateTime.MinValue;
            }
            return input.internalData;
        }

        public static implicit operator XmlDate(DateTime input)
        {
            return new XmlDate(input);
        }

        public DateTime ToDateTime()
        {
            return internalData;
        }

        public void FromDateTime(DateTime input)
        {
            internalData = input;
        }
        public override string ToString()
        {
            return Value;
        }
    }
}
