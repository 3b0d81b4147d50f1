namespace SelviRen
{
    /// <summary>
    /// KeyboardEnumurator imports this class with <c>using static</c>; nothing of it is used.
    /// </summary>
    public static class DeviceEntryR3
    {
    }
}
