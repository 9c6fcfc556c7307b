/*
 * USB connection settings with built-in defaults for the device. Two configs are equal when vendor
 * id, product id and serial number all match. The other fields are descriptive and play no part in
 * equality or hashing.
 */
using System;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    public class UsbConfig:ICommConfig
    {
        public string ManufacturerName { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }

        public int UsbVendorId { get; set; }

        public int UsbProductId { get; set; }

        [Obsolete]
        public int AccessoryVendorId { get; set; }
        [Obsolete]
        public int AccessoryProductId { get; set; }

        public string Url { get; set; }

        public string SerialNumber { get; set; }

        public UsbConfig()
        {
            ManufacturerName = "Ixledex";
            Model = "Ixledex AEE";
            Description = "Service";
            Version = "1.0";
            UsbVendorId = 0x29A7;
            UsbProductId = 0x2D01;
            Url = "http://www.ixledex.example/";
            // The serial number starts empty rather than null, because Equals and GetHashCode call
            // methods on it.
            SerialNumber = "";
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type yields false.
            var cfg =  obj as UsbConfig;
            if (cfg!=null)
                return UsbVendorId.Equals(cfg.UsbVendorId) && UsbProductId.Equals(cfg.UsbProductId)
                    && SerialNumber.Equals(cfg.SerialNumber);
            return false;
        }

        public override int GetHashCode()
        {
            // Mixes the same three fields that Equals compares, so equal configs hash alike. For
            // the defaults, ((0x29A7 << 2) ^ 0x2D01) << 3 = 0x45CE8; this is XORed with the serial
            // number's hash and then shifted left by 5, which always leaves the low five bits
            // zero.
            return (((UsbVendorId << 2)^UsbProductId) <<3 ^SerialNumber.GetHashCode()) <<5;
        }
    }
}
