using System;
using System.Xml.Serialization;

using System.Windows;

namespace GalvaVo
{
    /// <summary>
    /// XML-serialized shape of a mouse user profile as stored inside the profile package; field
    /// names are the element names, so renaming breaks reading existing files.
    /// </summary>
    public class UserMProfileFile
    {
        public class ButtonSetting
        {
            public String Name;
            public AppParam.ButtonNo Code;
            public AppParam.ButtonAssignCode Data;
        };

        public class DpiSetting
        {
            public AppParam.DpiSettingNo Setting;
            public Byte Enable;
            public int Value;
        };

        public class CustomKeyEntry
        {
            public AppParam.ButtonNo Code;
            public Byte Modifier;
            public Byte KeyCode;
        };

        public String Type;
        public String Name;
        public String Comment;
        /// <summary>
        /// Stored in the mouse's button order; Apply indexes ButtonSettingList and CustomKeyList by
        /// position in this array.
        /// </summary>
        public ButtonSetting[] buttonList;
        public Byte IndicatorEnable;
        public Byte LogoEnable;
        public AppParam.LedColor Color;
        public AppParam.eLuminance Luminance;
        public DpiSetting[] dpiSettings;
        public AppParam.DpiSettingNo DpiSelected;
        public AppParam.LoD LiftOffDistance;
        /// <summary>
        /// Write always stores four entries; Apply reads entry i - 2 for button position i.
        /// </summary>
        public CustomKeyEntry[] CustomKeyList;
    }
}
