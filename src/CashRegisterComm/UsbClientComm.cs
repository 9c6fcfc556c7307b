using System.IO;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// USB link to the register named by the config's serial number.
    /// </summary>
    public class UsbClientComm : CommClientBase
    {
        private readonly UsbConfig config;
        private UsbStream usbStream;

        public UsbClientComm(UsbConfig config)
            : base(false)
        {
            this.config = config;
        }

        public override ICommConfig Config
        {
            get { return config; }
        }

        public override void Open()
        {
            base.Open();
            if (AeeCommUsbLib.open(config.SerialNumber) != 0)
                throw new IOException(string.Format("USB register {0} cannot be opened", config.SerialNumber));
            usbStream = new UsbStream(config.SerialNumber);
            Stream = usbStream;
        }

        public override void Close()
        {
            base.Close();
            if (usbStream != null)
                usbStream.Close();
        }

        /// <summary>
        /// Whether anything has been read from the register on the last link opened.
        /// </summary>
        public bool CanRead()
        {
            return usbStream != null && usbStream.CanReadFromUsb;
        }
    }
}
