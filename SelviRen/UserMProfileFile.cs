/*
 * Holds a mouse user profile as UserMProfile.Write builds it and Read returns it: button
 * assignments, LED state, DPI slots with the selected one, lift-off distance and custom keys, all
 * as public fields and nested classes.
 */
using System;
using System.Xml.Serialization;

using System.Windows;

namespace SelviRen
{
    public class UserMProfileFile
    {
        public class ButtonSetting
        {
            public String Name;
            public LibParam.ButtonNo Code;
            public LibParam.ButtonAssignCode Data;
        };

        public class DpiSetting
        {
            public LibParam.DpiSettingNo Setting;
            public Byte Enable;
            public int Value;
        };

        public class CustomKeyEntry
        {
            public LibParam.ButtonNo Code;
            public Byte Modifier;
            public Byte KeyCode;
        };

        public String Type;
        public String Name;
        /// <summary>
        /// Stored percent-escaped; Read unescapes it after loading.
        /// </summary>
        public String Comment;
        public ButtonSetting[] buttonList;
        public Byte IndicatorEnable;
        public Byte LogoEnable;
        public LibParam.LedColor Color;
        public LibParam.eLuminance Luminance;
        /// <summary>
        /// Entry i carries Setting (DpiSettingNo)i when written by Write.
        /// </summary>
        public DpiSetting[] dpiSettings;
        public LibParam.DpiSettingNo DpiSelected;
        public LibParam.LoD LiftOffDistance;
        /// <summary>
        /// Write always creates four entries; Apply reads entry i - 2 for button list index i.
        /// </summary>
        public CustomKeyEntry[] CustomKeyList;
    }
}
