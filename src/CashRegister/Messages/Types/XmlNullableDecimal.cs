/*
 * Lets XmlSerializer read and write a nullable decimal as element text, mapping empty text to null
 * and back, and converts implicitly to and from decimal? so callers can use it like the plain
 * value.
 */
using System;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Types
{
    /// <summary>
    /// Class to enable working with empty xml text as nullable decimal type
    /// </summary>
    public class XmlNullableDecimal
    {
        private Nullable<decimal> internalData = null;

        public XmlNullableDecimal() : this(null)
        {
            // needed by XmlSerializer
        }

        public XmlNullableDecimal(Nullable<decimal> input)
        {
            this.internalData = input;
        }

        [System.Xml.Serialization.XmlText]
        public string Value
        {
            get
            {
                if (!this.internalData.HasValue)
                {
                    return string.Empty;
                }

                // A null value is written as an empty string rather than omitted; present values
                // are formatted with AeeFormatter, the same provider parsing uses.
                return this.internalData.Value.ToString(new AeeFormatter());
            }
            set
            {
                // Null or empty text yields null, e.g. "" gives null and Value then reads back "";
                // any other text goes to decimal.Parse, which throws on text it cannot parse.
                this.internalData = !string.IsNullOrEmpty(value) ? decimal.Parse(value, new AeeFormatter()) : (Nullable<decimal>)null;
            }
        }

        public static implicit operator Nullable<decimal>(XmlNullableDecimal input)
        {
            // A null wrapper reference converts to a null decimal? instead of throwing.
            if (input == null)
            {
                return null;
            }

            return input.internalData;
        }

        public static implicit operator XmlNullableDecimal(Nullable<decimal> input)
        {
            return new XmlNullableDecimal(input);
        }

        public Nullable<decimal> ToDecimal()
        {
            return this.internalData;
        }

        public void FromDecimal(Nullable<decimal> input)
        {
            this.internalData = input;
        }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
