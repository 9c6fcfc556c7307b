/*
 * COM-visible device status read from a status element. Each enum-valued field and the opening
 * date are stored twice, as a string property bound to XML and as an XmlIgnore typed property.
 * Setting either one updates the other, through Enum.Parse and ToString, or through DateTime.Parse
 * and ToString with AeeFormatter. The string setters return when the text is unchanged, which
 * stops the mutual calls. Blocked and NavBlocked count only by their presence, and Version derives
 * a number from SoftwareVersion.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [XmlType("status")]
    public class Status
    {
        [XmlElement("apNumber")]
        public string ApNumber { get; set; }

        [XmlElement("blocked")]
        public Blocked Blocked { get; set; }

        /// <summary>
        /// True whenever a blocked element was read or Blocked was assigned, whatever the element
        /// contains.
        /// </summary>
        [XmlIgnore]
        public bool IsBlocked => Blocked != null;

        [XmlElement("navBlocked")]
        public NavBlocked NavBlocked { get; set; }

        /// <summary>
        /// Same presence test, for navBlocked.
        /// </summary>
        [XmlIgnore]
        public bool IsNavBlocked => NavBlocked != null;

        private CashRegisterState cashRegisterState;

        [ComVisible(false)]
        [XmlElement("state")]
        public string CashRegisterStateXml
        {
            get { return cashRegisterStateXml; }
            set
            {
                if (cashRegisterStateXml == value)
                    return;

                cashRegisterStateXml = value;
                // Unknown state text makes Enum.Parse throw. For a valid name, the typed setter
                // writes back the same string, and the equality check above ends the calls.
                CashRegisterState = (CashRegisterState)Enum.Parse(typeof(CashRegisterState), cashRegisterStateXml);
            }
        }

        [XmlIgnore]
        public CashRegisterState CashRegisterState
        {
            get { return cashRegisterState; }
            set
            {
                // On a new object the field holds the enum default while the string is still null.
                // The null test lets an assignment of that default fill the string instead of
                // returning early. After that, an equal value returns, ending the calls with the
                // string setter.
                if (cashRegisterState == value && cashRegisterStateXml != null)
                    return;
                
                cashRegisterState = value;
                CashRegisterStateXml = cashRegisterState.ToString();
            }
        }

        private DisplayState displayState;

        [ComVisible(false)]
        [XmlElement("displayState")]
        public string DisplayStateXml
        {
            get { return displayStateXml; }
            set
            {
                if (displayStateXml == value)
                    return;

                displayStateXml = value;
                // Same parse and round trip as CashRegisterStateXml.
                DisplayState = (DisplayState)Enum.Parse(typeof(DisplayState), displayStateXml);
            }
        }

        [XmlIgnore]
        public DisplayState DisplayState
        {
            get { return displayState; }
            set
            {
                // Same guard as CashRegisterState, here for displayStateXml.
                if (displayState == value && displayStateXml != null)
                    return;
                
                displayState = value;
                DisplayStateXml = displayState.ToString();
            }
        }

        [ComVisible(false)]
        [XmlElement("header")]
        public Header Header { get; set; }

        /// <summary>
        /// Reuses the Header type for the separate headerLines element.
        /// </summary>
        [ComVisible(false)]
        [XmlElement("headerLines")]
        public Header HeaderLines { get; set; }

        [XmlElement("lastCloseSequenceNumber")]
        public int LastCloseSequenceNumber { get; set; }

        private PrinterState printerState;

        [XmlIgnore]
        public PrinterState PrinterState
        {
            get { return printerState; }
            set
            {
                // Same guard as CashRegisterState, here for printerStateXml.
                if (printerState == value && printerStateXml != null)
                    return;

                printerState = value;
                PrinterStateXml = printerState.ToString();
            }
        }

        [ComVisible(false)]
        [XmlElement("printerState")]
        public string PrinterStateXml
        {
            get { return printerStateXml; }
            set
            {
                if (printerStateXml == value)
                    return;

                printerStateXml = value;
                PrinterState = (PrinterState)Enum.Parse(typeof(PrinterState), printerStateXml);
            }
        }

        private CashRegisterMode cashRegisterMode;

        [XmlIgnore]
        public CashRegisterMode CashRegisterMode
        {
            get { return cashRegisterMode; }
            set
            {
                // Same guard as CashRegisterState, here for cashRegisterModeXml.
                if (cashRegisterMode == value && cashRegisterModeXml != null)
                    return;

                cashRegisterMode = value;
                CashRegisterModeXml = cashRegisterMode.ToString();
            }
        }

        [ComVisible(false)]
        [XmlElement("mode")]
        public string CashRegisterModeXml
        {
            get { return cashRegisterModeXml; }
            set
            {
                if (cashRegisterModeXml == value)
                    return;

                cashRegisterModeXml = value;
                CashRegisterMode = (CashRegisterMode)Enum.Parse(typeof(CashRegisterMode), cashRegisterModeXml);
            }
        }

        [XmlElement("registered")]
        public bool Registered { get; set; }

        [XmlElement("batteryLevel")]
        public int BatteryLevel { get; set; }

        [XmlElement("softwareVersion")]
        public string SoftwareVersion { get; set; }

        [XmlIgnore]
        public DateTime OpeningDate
        {
            get
            {
                return openingDate;
            }
            set
            {
                // There is no null test here, so assigning default(DateTime) on a new object
                // returns early and leaves OpeningDateXml null.
                if (openingDate == value)
                    return;

                openingDate = value;
                // The text setter parses this string back with the same formatter and assigns
                // OpeningDate. The stored date therefore ends up as the parsed value of the
                // string, which can differ from the assigned one if formatting drops part of it.
                OpeningDateXml = openingDate.ToString("F", new AeeFormatter());
            }
        }

        [ComVisible(false)]
        [XmlElement("openingDate")]
        public string OpeningDateXml
        {
            get
            {
                return openingDateXml;
            }
            set
            {
                if (openingDateXml == value)
                    return;

                openingDateXml = value;
                // Date text that DateTime.Parse cannot read makes it throw.
                OpeningDate = DateTime.Parse(openingDateXml, new AeeFormatter());
            }
        }

        private DateTime openingDate;
        private string openingDateXml;
        private string printerStateXml;
        private string cashRegisterModeXml;
        private string cashRegisterStateXml;
        private string displayStateXml;

        /// <summary>
        /// Without a version string the result is 2. Otherwise the text after the first two
        /// characters must parse as an integer: "AB7" gives 7, while "A" (too short) and "AB"
        /// (empty remainder fails TryParse) both give 3. The length test keeps Substring(2) from
        /// throwing.
        /// </summary>
        public int Version()
        {
            if (SoftwareVersion == null)
                return 2;

            int version;
            if (SoftwareVersion.Length < 2 || !int.TryParse(SoftwareVersion.Substring(2), out version))
                return 3;

            return version;
        }
    }
}
