/*
 * Keeps a static libusb session handle and a predicate that accepts a USB profile only when its
 * device descriptor has vendor ID 0x4d8 and product ID 0x53.
 */
using System.Xml.Serialization;
using MonoLibUsb;
using MonoLibUsb.Profile;

namespace MonoUsb.ShowConfig {
	class ShowConfig {
		static MonoUsbSessionHandle sessionHandle;
		static bool MyVidPidPredicate(MonoUsbProfile profile) {
			if ((0x4d8 == profile.DeviceDescriptor.VendorID) &&
			(0x53 == profile.DeviceDescriptor.ProductID))
				return true;
			return false;	/* fallback */
		}
	}
}
