/*
 * Holds one copy of a mouse's settings: six button bytes, four custom key entries, LED color and
 * luminance, indicator and logo flags, per-slot DPI enable and value arrays, the selected DPI slot
 * and the lift-off distance. The default constructor sizes every array and fills the key entries,
 * and the copy constructor runs it first so that it can copy into those arrays. A copy gets its
 * own arrays and its own CustomKeyEntry objects, so changing a copy leaves its source as it was.
 */
using System;
using System.Linq;

namespace SelviRen
{
    /// <summary>
    /// マウス設定のバックアップ (MouseEntry が最後にレジストした値。クローズ時に書き戻す)
    /// </summary>
    public class MouseSetting_FwBackUp
    {
        public byte[] ButtonSettingList;
        public UserMProfileFile.CustomKeyEntry[] CustomKeyList;
        public LibParam.LedColor Color;
        public LibParam.eLuminance Luminance;
        public byte IndicatorEnable;
        public byte LogoEnable;
        public byte[] dpiSettingEnable;
        public int[] dpiSettingValue;
        public LibParam.DpiSettingNo DpiSelected;
        public LibParam.LoD LiftOffDistance;

        public MouseSetting_FwBackUp()
        {
            ButtonSettingList = new byte[6];
            CustomKeyList = new UserMProfileFile.CustomKeyEntry[4];
            // Each of the four entries starts with Code set to Button1, so a new backup has no
            // null entries.
            for (int i = 0; i < CustomKeyList.Count(); i++)
            {
                CustomKeyList[i] = new UserMProfileFile.CustomKeyEntry();
                CustomKeyList[i].Code = LibParam.ButtonNo.Button1;
            }
            // The DPI arrays get one slot per name in DpiSettingNo, so adding a member to that
            // enum makes both arrays longer.
            int dpiCount = Enum.GetNames(typeof(LibParam.DpiSettingNo)).Count();
            dpiSettingEnable = new byte[dpiCount];
            dpiSettingValue = new int[dpiCount];
        }

        public MouseSetting_FwBackUp(MouseSetting_FwBackUp src) : this()
        {
            // Array.Copy uses this object's array lengths, so a src array shorter than 6 (or than
            // the DPI count) throws ArgumentException instead of copying part of it.
            Array.Copy(src.ButtonSettingList, ButtonSettingList, ButtonSettingList.Length);
            for (int i = 0; i < CustomKeyList.Count(); i++)
            {
                // Only Code, Modifier and KeyCode are copied into the entries that this() created,
                // so no entry object is shared with src.
                CustomKeyList[i].Code = src.CustomKeyList[i].Code;
                CustomKeyList[i].Modifier = src.CustomKeyList[i].Modifier;
                CustomKeyList[i].KeyCode = src.CustomKeyList[i].KeyCode;
            }
            Color = src.Color;
            Luminance = src.Luminance;
            IndicatorEnable = src.IndicatorEnable;
            LogoEnable = src.LogoEnable;
            Array.Copy(src.dpiSettingEnable, dpiSettingEnable, dpiSettingEnable.Length);
            Array.Copy(src.dpiSettingValue, dpiSettingValue, dpiSettingValue.Length);
            DpiSelected = src.DpiSelected;
            LiftOffDistance = src.LiftOffDistance;
        }
    }
}
