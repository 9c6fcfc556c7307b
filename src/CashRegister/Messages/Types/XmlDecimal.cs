/*
 * Wraps a decimal so XmlSerializer reads and writes it as element text. Both formatting and
 * parsing go through AeeFormatter. Implicit conversions to and from decimal let owning classes
 * expose a plain decimal property backed by this wrapper.
 */
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Types
{
    public class XmlDecimal
    {
        decimal internalData;

        [XmlText]
        public string Value
        {
            get
            {
                return internalData.ToString(new AeeFormatter());
            }
            set
            {
                // Text that AeeFormatter's rules cannot parse, or null, makes decimal.Parse throw.
                internalData = decimal.Parse(value,new AeeFormatter());
            }
        }
       
        public XmlDecimal():this(decimal.Zero)
        {
        }

        public XmlDecimal(decimal input)
        {
            internalData = input;
        }

        public static implicit operator decimal(XmlDecimal input)
        {
            // A missing element gives a null wrapper, which reads as zero, like a
            // default-constructed instance.
            if (input == null)
            {
                return decimal.Zero;
            }
            return input.internalData;
        }

        public static implicit operator XmlDecimal(decimal input)
        {
            return new XmlDecimal(input);
        }

        public decimal ToDecimal()
        {
            return internalData;
        }

        public void FromDecimal(decimal input)
        {
            internalData = input;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
