/*
 * Keeps a from date and a to date both as DateTime and as the strings carried by the from and to
 * XML elements. Either side can be set: it formats with "F" and parses with AeeFormatter.
 */
using System;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class DateFromTo
    {
        private DateTime fromDate;
        private DateTime toDate;
        private string fromDateXml;
        private string toDateXml;

        [XmlIgnore]
        public DateTime FromDate
        {
            get { return fromDate; }
            set
            {
                // Each setter updates its partner, and the inequality checks end the mutual calls
                // once a value comes back unchanged. Setting FromDate to the default DateTime on a
                // new instance changes nothing and leaves FromDateXml null.
                if (fromDate != value)
                {
                    fromDate = value;
                    FromDateXml = fromDate.ToString("F", new AeeFormatter());
                }
            }
        }

        [XmlElement("from")]
        public string FromDateXml
        {
            get { return fromDateXml; }
            set
            {
                if (fromDateXml != value)
                {
                    fromDateXml = value;
                    // The string is stored before parsing. Text that DateTime.Parse rejects
                    // therefore throws, but leaves FromDateXml updated and FromDate at its old
                    // value.
                    FromDate = DateTime.Parse(fromDateXml, new AeeFormatter());
                }
            }
        }

        [XmlIgnore]
        public DateTime ToDate
        {
            get { return toDate; }
            set
            {
                if (toDate != value)
                {
                    toDate = value;
                    ToDateXml = toDate.ToString("F", new AeeFormatter());
                }
            }
        }

        [XmlElement("to")]
        public string ToDateXml
        {
            get { return toDateXml; }
            set
            {
                if (toDateXml != value)
                {
                    toDateXml = value;
                    ToDate = DateTime.Parse(toDateXml, new AeeFormatter());
                }
            }
        }
    }
}
