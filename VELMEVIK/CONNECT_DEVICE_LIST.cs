/*
 * Holds one enumerated device's description and check flags, from which DeviceInfoList builds one
 * list row.
 */
using SelviRen;

namespace VELMEVIK
{
	public class CONNECT_DEVICE_LIST
	{
		public string DeviceName;
		public bool isDeviceNameCheck;
		public string HardNumber;
		public bool isHardNumberCheck;
		public bool isEnable;
		public string DevicePath;
		public string ModelNumber;
		public string R2DeviceType;
		public bool isFirmwareVersionCheck;
		public string FirmwareVersion;
		public bool isFindDeviceOnly;
		public KeyboardEntryR3.ColorsRF CollaboModel;
	}
}
