/*
 * Declares what each device class offers: its HID path, profile extension and busy and status
 * flags, plus opening, closing and loading profiles and device parameters, reporting
 * LibParam.AppError.
 */
namespace SelviRen
{
    /// <summary>
    /// 接続デバイス (KeyboardEntryR3, KeyboardEntry, MouseEntry, DeviceEntry) の共通操作
    /// </summary>
    public interface IDeviceEntry
    {
        string hidPath { get; }
        string ProfileExt { get; }
        bool isBusy { get; }
        bool isStatusEnable { get; set; }

        bool IsEnable();
        LibParam.AppError LoadProfile(string path);
        LibParam.AppError Open(string path);
        LibParam.AppError Close();
        LibParam.AppError LoadDeviceParam();
        LibParam.HidDeviceStatusResult HidGetDeviceStatus();
        void HidWait();
    }
}
