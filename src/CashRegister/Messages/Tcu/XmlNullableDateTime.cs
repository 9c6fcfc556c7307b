/*
 * Wraps a nullable DateTime so the XML serializer can write it as element text, with an empty text
 * meaning no value. Implicit conversions let it stand in for DateTime? in both directions.
 */
using System;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class XmlNullableDateTime
    {
        private DateTime? internalData = null;
        public XmlNullableDateTime() : this(null) { }
        public XmlNullableDateTime(DateTime? input)
        {
            internalData = input;
        }
        [XmlText]
        public string Value
        {
            get
            {
                // Formats with the F specifier and AeeFormatter. The setter parses with the same
                // provider, and an empty or null text sets the value to null.
                return internalData == null ? string.Empty : internalData.Value.ToString("F", new AeeFormatter());
            }
            set
            {
                internalData = !string.IsNullOrEmpty(value) ? (DateTime?)DateTime.Parse(value, new AeeFormatter()) : null;
            }
        }

        /// <summary>
        /// A null wrapper converts to null, while the reverse conversion always creates a wrapper,
        /// even for a null date.
        /// </summary>
        public static implicit operator DateTime?(XmlNullableDateTime input) { return (input == null) ? null : input.internalData; }
        public static implicit operator XmlNullableDateTime(DateTime? input) { return new XmlNullableDateTime(input); }

        public DateTime? ToDateTime()
        {
            return internalData;
        }
        public void FromDateTime(DateTime? input)
        {
            internalData = input;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
