/*
 * Keeps one DateTime and exposes it to XmlSerializer as the string Value, while implicit
 * conversions let code use it as a DateTime in either direction.
 */
using System;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Wraps a DateTime so XmlSerializer writes and reads it as element text in the AeeFormatter
    /// date and time format.
    /// </summary>
    public class XmlDateTime
    {
        DateTime internalData = DateTime.MinValue;

        [XmlText]
        public string Value
        {
            // "F" takes AeeFormatter's full pattern, yyyy-MM-dd HH:mm:ss.
            get { return internalData.ToString("F", new AeeFormatter()); }
            set { internalData = DateTime.Parse(value, new AeeFormatter()); }
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to build the object before it sets
        /// Value.
        /// </summary>
        public XmlDateTime()
            : this(DateTime.MinValue)
        {
        }

        public XmlDateTime(DateTime input)
        {
            internalData = input;
        }

        public static implicit operator DateTime(XmlDateTime input)
        {
            // A null wrapper gives DateTime.MinValue instead of throwing.
            return input == null ? DateTime.MinValue : input.internalData;
        }

        public static implicit operator XmlDateTime(DateTime input)
        {
            return new XmlDateTime(input);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
