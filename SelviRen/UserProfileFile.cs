/*
 * Holds a keyboard user profile: header text, on/off flags for the APC, LED and key-lock groups,
 * the settings of each group, and one entry per keytop, all as public fields.
 */
using System;
using System.Xml.Serialization;

using System.Windows;

namespace SelviRen
{
    public class UserProfileFile
    {
        /// <summary>
        /// Per-key settings; GetKeytopIndex in UserMProfile matches an entry to a keyboard keytop
        /// only when both Type and Code agree, so Name plays no part in the match.
        /// </summary>
        public class KeytopEntry
        {
            public LibParam.KeytopEntryType Type;
            public String Name;
            public int Code;
            public LibParam.ApcLevel ApcLevel;
            public String[] UserColor;
            public LibParam.KeytopLock KeytopLock;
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

        public LibParam.FunctionItem ApcFunction;
        public LibParam.ApcLevel ApcLevel;

        public LibParam.LedBrightness LedBrightness;
        public LibParam.FunctionItem LedFunction;
        public LibParam.ColorSelect LedUserColorLedSelect;
        public LibParam.ColorSelect LedPressedKeyLightingLedSelect;
        public String LedPressedKeyLightingColor;
        public LibParam.ColorSelect LedPressedKeyLightingWithBLLedSelect;
        public String LedPressedKeyLightingWithBLColor;
        public LibParam.ColorSelect LedShootingStarLedSelect;
        public LibParam.LedInterval LedShootingStarInterval;
        public String LedShootingStarColor;

        public LibParam.KeyLockFunction KeyLock;

        /// <summary>
        /// GetKeytopIndex reads this array by the index it is given and looks up the matching
        /// position in the keyboard's KeytopList, -1 when no keytop matches.
        /// </summary>
        public KeytopEntry[] keytopList;
    }
}
