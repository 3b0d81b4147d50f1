namespace SelviRen
{
    /// <summary>
    /// LoadDeviceStatus で読み直すデバイス状態
    /// </summary>
    public enum DeviceParamPart
    {
        KeyCodeChangeStatus,
        KeyLockStatus,
    }
}
