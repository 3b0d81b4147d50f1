using System;
using System.Xml.Serialization;

using System.Windows;

namespace GalvaVo
{
    /// <summary>
    /// XML-serialized keyboard user profile; field names are element names, so renaming them breaks
    /// reading existing files.
    /// </summary>
    public class UserProfileFile
    {
        public class KeytopEntry
        {
            public AppParam.KeytopEntryType Type;
            public String Name;
            public int Code;
            public AppParam.ApcLevel ApcLevel;
            /// <summary>
            /// Colors are kept as strings as stored in the XML, one per entry.
            /// </summary>
            public String[] UserColor;
            public AppParam.KeytopLock KeytopLock;
        };

        public String Type;
        public String Name;
        public String Comment;
        public String KeyboardType;
        // APC
        public Boolean ApcFunctionEnable;
        // LED
        public Boolean LedFunctionEnable;
        public Boolean LedBrightnessEnable;
        // KEY LOCK
        public Boolean KeyLockFunctionEnable;

        public AppParam.FunctionItem ApcFunction;
        public AppParam.ApcLevel ApcLevel;

        public AppParam.LedBrightness LedBrightness;
        public AppParam.FunctionItem LedFunction;
        public AppParam.ColorSelect LedUserColorLedSelect;
        public AppParam.ColorSelect LedPressedKeyLightingLedSelect;
        public String LedPressedKeyLightingColor;
        public AppParam.ColorSelect LedPressedKeyLightingWithBLLedSelect;
        public String LedPressedKeyLightingWithBLColor;
        public AppParam.ColorSelect LedShootingStarLedSelect;
        public AppParam.LedInterval LedShootingStarInterval;
        public String LedShootingStarColor;

        public AppParam.KeyLockFunction KeyLock;

        /// <summary>
        /// Matched to the keyboard's keytop list by Type and Code, not by position.
        /// </summary>
        public KeytopEntry[] keytopList;
    }
}
