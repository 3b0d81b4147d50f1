/*
 * Gathers the nested enums the program shares: error codes, theme and language, device and screen
 * selectors, keyboard, LED and mouse setting values, and the button, key and modifier code tables.
 * Most enums number implicitly from 0 in declaration order, and after a member with an explicit
 * value the next ones count up from it. Moving or inserting a member therefore changes the value
 * of every member after it.
 */
using System;


namespace SelviRen
{
    /// <summary>
    /// The enums shared by the library and the program. Enum names are written into settings and
    /// profile files, so each meaning has one member.
    /// </summary>
    public static class LibParam
    {
        /// <summary>
        /// NoError is 0, so default(AppError) is NoError; the rest count on from Error (1) to
        /// LoadImageError (26).
        /// </summary>
        public enum AppError
        {
            NoError,
            Error,
            BadParam,
            FileNotExist,
            FileRead,
            FileWrite,
            CrcError,
            BadDevice,
            DeviceOpen,
            DevceWrite,
            DevceRead,
            DeviceWriteTimeout,
            DeviceReadTimeout,
            DeviceIsInvalid,
            RecvBadParamStore,
            RecvBadLengthStore,
            RecvErrorStore,
            MemAlloc,
            CanceldByUser,
            AbortFirmwareUpdate,
            NotExistDevice,
            NotUnsatisfied,
            LostConnectionToDevice,
            FileIsBroken,
            ERR_KEYBOARD_UNMATCH,
            PrintOverSize,
            LoadImageError
        }

        /// <summary>
        /// ToString() names the theme's resource folder (Resource/Dark/, Resource/Light/).
        /// </summary>
        public enum AppTheme
        {
            /// <summary>
            /// Dark is 0, so a CommonProfile whose Theme has not been read yet holds Dark.
            /// </summary>
            Dark,
            Light
        }

        /// <summary>
        /// JAPANESE is 0, so a CommonProfile whose Language has not been read yet holds JAPANESE.
        /// </summary>
        public enum AppLanguage
        {
            JAPANESE,
            ENGLISH
        }

        /// <summary>
        /// Unknown is set to -1, so Keyboard and Mouse count on as 0 and 1, and a default
        /// DeviceType is Keyboard, not Unknown.
        /// </summary>
        public enum DeviceType
        {
            Unknown = -1,
            Keyboard,
            Mouse
        }

        /// <summary>
        /// FUNCTION_NONE is 0 and the default. The last three members have no FUNCTION_ prefix but
        /// still count on, so Image is 8.
        /// </summary>
        public enum FunctionTab
        {
            FUNCTION_NONE,
            FUNCTION_RGB,
            FUNCTION_APC,
            FUNCTION_KEYMAP,
            FUNCTION_ILLUMINATION,
            FUNCTION_SETTINGS,
            livedCSP,
            Word,
            Image
        }

        public enum FunctionItem
        {
            /// <summary>
            /// Init is -1 and None is 0, so the items run from Separate (1) to Separate4 (27). A
            /// default FunctionItem is None, and Init differs from every member from None on.
            /// </summary>
            Init = -1,
            None = 0,
            Separate,
            Collective,
            UserSetting,
            RainbowWave,
            PressedKeyLighting,
            PressedKeyLightingWithBL,
            ShootingStar,
            DemoMode,
            RamdomLighting,
            EffectX0x67,
            StopEffect,
            ToSaveTheDevice,
            ToInitialSetting,
            CapsLkCtrl,
            IndicatorLedSettings,
            FWUpdate,
            FolderSetting,
            AppendDevice,
            Help_DeviceManual,
            Help_DeviceFaq,
            Help_DeviceSupport,
            AppVersionInfo,
            ManualInfo,
            Separate1,
            Separate2,
            Separate3,
            Separate4
        }

        /// <summary>
        /// Low, Middle and High are the levels of the older keyboards. Level1 to Level4 and
        /// User01 to User16 are each consecutive (KeyboardEntryR3 converts them to device values
        /// by offset), so User01 is 10 and User16 is 25.
        /// </summary>
        public enum ApcLevel
        {
            None = 0,
            Low,
            Middle,
            High,
            /// <summary>
            /// Level1 to Level4 are 4 to 7. MashAssist (8) and HoldSwap (9) sit between Level4 and
            /// User01.
            /// </summary>
            Level1,
            Level2,
            Level3,
            Level4,
            MashAssist,
            HoldSwap,
            User01,
            User02,
            User03,
            User04,
            User05,
            User06,
            User07,
            User08,
            User09,
            User10,
            User11,
            User12,
            User13,
            User14,
            User15,
            User16,
            /// <summary>
            /// Clear follows User16 and so is 26. A member added anywhere above it moves Clear and
            /// changes the User01 and User16 values given above.
            /// </summary>
            Clear
        }

        /// <summary>
        /// None is -1 and DirectSelect 0, so UserSettingN equals N (UserSetting3 is 3), and a
        /// default ColorSelect is DirectSelect.
        /// </summary>
        public enum ColorSelect
        {
            None = -1,
            DirectSelect = 0,
            UserSetting1,
            UserSetting2,
            UserSetting3
        }

        public enum KeytopEntryType
        {
            None = 0,
            Button,
            LedIndicator,
        }
        /// <summary>
        /// KeyLockFunction, KeytopLock and KeyCodeChange all give their first member 0 and their
        /// second 1, so a cast between them maps Disable, Unlock and Disable onto each other.
        /// </summary>
        public enum KeyLockFunction
        {
            Disable = 0,
            Enable
        };

        public enum KeytopLock
        {
            Unlock = 0,
            Lock
        };

        /// <summary>
        /// Each member's value is the number in its name (LoD_2mm is 2). No member is 0, so a
        /// default LoD field holds an unnamed value.
        /// </summary>
        public enum LoD
        {
            LoD_2mm = 2,
            LoD_3mm = 3,
        }
        public enum LedBrightness
        {
            Level0 = 0,
            Level1,
            Level2,
            /// <summary>
            /// LevelMin is a second name for 2, the value of Level2. With two names on one value,
            /// .NET does not fix which one ToString returns, while parsing either name gives 2.
            /// </summary>
            LevelMin = Level2
        };

        public enum KeyCodeChange
        {
            Disable = 0,
            Enable,
        }

        /// <summary>
        /// LevelN here is N - 1, while in LedBrightness and LedInterval LevelN is N.
        /// </summary>
        public enum eLuminance
        {
            Level1 = 0,    // MIN
            Level2,         // MIDDLE
            Level3,         // MAX
        }

        public enum LedColor
        {
            White = 0,      //   Red + Green + Blue
            Red,
            Green,
            Blue,
            Purple, //   Red +        + Blue
            Yellow, //   Red + Green
            Water,  //         Green + Blue
            /// <summary>
            /// The colours run 0 to 7 in this order with Off last, so a default LedColor is White,
            /// not Off.
            /// </summary>
            Off,
        }

        public enum LedInterval
        {
            Level0 = 0,
            Level1,
            Level2,
            Level3,
            Level4,
            Level5,
            Level6,
            Level7,
            Level8,
            Level9,  // MIN
            /// <summary>
            /// Min and Max are second names for 0 and 9, the values of Level0 and Level9.
            /// </summary>
            Min = 0,
            Max = 9
        }

        /// <summary>
        /// Only 1, 2 and 8 are named, so a default field (0) and any other value match no member.
        /// </summary>
        public enum ReportDiscriptor
        {
            Fps_1kHz = 1,
            Fps_500kHz = 2,
            Fps_125Hz = 8,
        }

        /// <summary>
        /// SettingN is N - 1, from Setting1 (0) to Setting4 (3).
        /// </summary>
        public enum DpiSettingNo
        {
            Setting1 = 0,
            Setting2,
            Setting3,
            Setting4,
        }

        public enum ButtonNo
        {
            /// <summary>
            /// None is -1, so ButtonN is N - 1 and a default ButtonNo is Button1, not None.
            /// </summary>
            None = -1,
            Button1 = 0,
            Button2,
            Button3,
            Button4,
            Button5,
            Button6,
        }

        /// <summary>
        /// Button function codes of the mouse (the ButtonAssignCode numbers): ButtonN is the plain
        /// function of button N, SpecialButton1 (0x0B) and Custom (0x2C) are the two functions
        /// that firmware without custom key support does not offer.
        /// </summary>
        public enum ButtonFunctionSetting
        {
            /// <summary>
            /// Cast to ButtonAssignCode, Button3 to Button6 give Func_WClick, Func_Next, Func_Back
            /// and Func_DpiUpCycle, SpecialButton1 gives Func_DoubleClick, and Custom gives
            /// Macro_CustomKey.
            /// </summary>
            Button3 = 0x03,
            Button4 = 0x04,
            Button5 = 0x05,
            Button6 = 0x06,
            SpecialButton1 = 0x0B,
            Custom = 0x2C,
        }

        public enum KeyDrawFrom
        {
            DRAW_NONE,
            DRAW_COLOR,
            /// <summary>
            /// APC is 2 and APC1 to APC4 are 3 to 6, so APCn is APC + n. DRAW_TEXT follows as 7 and
            /// DRAW_ILLUMINATE as 8.
            /// </summary>
            APC,
            APC1,
            APC2,
            APC3,
            APC4,
            DRAW_TEXT,
            DRAW_ILLUMINATE
        }

        public enum CropMode
        {
            CROP_NONE,
            CROP_SENSOR,
            KeyTop,
            Controller
        }

        public enum KeyAnimation
        {
            /// <summary>
            /// This is the only member, 0, so every default KeyAnimation holds it.
            /// </summary>
            Animation_None
        }

        public enum ProfileEntry
        {
            None = 0,
            Apc,
            /// <summary>
            /// UserSetting1 to UserSetting3 are 2 to 4 here but 1 to 3 in ColorSelect, so a direct
            /// cast between the two shifts by one: (ProfileEntry)ColorSelect.UserSetting1 is Apc.
            /// </summary>
            UserSetting1,
            UserSetting2,
            UserSetting3,
            KeyLock,
        }

        public enum MProfileEntry
        {
            /// <summary>
            /// None is 0, then Button 1, LED 2, SensorDPI 3 and SensorLoD 4.
            /// </summary>
            None = 0,
            Button,
            LED,
            SensorDPI,
            SensorLoD
        }

        public enum KeyRefreshTimig
        {
            ByInterval,
            OtherWindow
        }

        public enum WapllPaperType
        {
            Image,
            Color
        }

        public enum HidDeviceStatusResult
        {
            /// <summary>
            /// OK is 0, so default(HidDeviceStatusResult) reads as OK.
            /// </summary>
            OK,
            Disconnected
        }

        /// <summary>
        /// The unit field (bits 10-11) of a macro delay code, also the index of the unit combo of
        /// the delay dialog: ms counts milliseconds, s seconds, min minutes.
        /// </summary>
        public enum MacroDelayUnit
        {
            /// <summary>
            /// ms, s and min are 0, 1 and 2, so placed at bits 10-11 they add 0x000, 0x400 and
            /// 0x800 to a code. The field's fourth value, 3 (0xC00), is unnamed, and None (-1) does
            /// not fit in two bits.
            /// </summary>
            None = -1,
            ms = 0,
            s = 1,
            min = 2
        }

        /// <summary>
        /// Input limits of a CustomLimitTextBox. Bit flags, so limits can be OR-ed.
        /// </summary>
        [Flags]
        public enum CustomLimitEditMode
        {
            /// <summary>
            /// Each of the fourteen members is a single bit from 0x0001 to 0x2000, so Int |
            /// ByteWidth is 0x0014. No member is 0, so a mode with no limits is the unnamed value
            /// 0, which ToString writes as "0".
            /// </summary>
            EmptyString = 0x0001,
            InvalidChars = 0x0002,
            ByteWidth = 0x0004,
            SYM_ZENKAKU = 0x0008,
            Int = 0x0010,
            Hex = 0x0020,
            HEX32 = 0x0040,
            onlyHalfNumber_2d = 0x0080,
            onlyHalfNumber_3d = 0x0100,
            K_USAGE = 0x0200,
            ApcHoldSwapTapTime = 0x0400,
            WirelessDeviceName = 0x0800,
            UsageMacroName = 0x1000,
            G1_Effect_name = 0x2000
        }

        /// <summary>
        /// Codes of the mouse button functions, grouped by their high nibble: 0x0_ for mouse
        /// functions, 0x1_ for media keys, 0x2_ for Windows shortcuts and 0x3_ for Mac shortcuts.
        /// There are gaps between groups, so casting an arbitrary byte may give an unnamed value.
        /// </summary>
        public enum ButtonAssignCode
        {
            /// <summary>
            /// No member covers 0x0C-0x10, 0x18-0x20, 0x2D-0x30 or anything above 0x3B. A byte from
            /// these ranges cast to ButtonAssignCode has no name, and ToString writes its number.
            /// </summary>
            None = 0x00,                                                   // 「なし」
            Func_LClick = 0x01,                                           // 「左クリック」動作
            Func_RClick = 0x02,                                           // 「右クリック」動作
            Func_WClick = 0x03,                                           // 「ホイールクリック」動作
            Func_Next = 0x04,                                           // 「次へ進む」動作
            Func_Back = 0x05,                                           // 「戻る」動作
            Func_DpiUpCycle = 0x06,                                           // 「DPI循環」動作
            Func_DpiUp = 0x07,                                           // 「DPIアップ」動作
            Func_DpiDown = 0x08,                                           // 「DPIダウン」動作
            Func_LedColorChg = 0x09,                                           // 「LED色変更」動作
            Func_LedLiminChg = 0x0A,                                           // 「LED輝度変更」動作
            Func_DoubleClick = 0x0B,                                           // 「左ダブルクリック」動作
            Muli_PlayPause = 0x11,                                           // 「再生/一時停止」動作
            Muli_Stop = 0x12,                                           // 「停止」動作
            Muli_NextTrack = 0x13,                                           // 「次のトラック」動作
            Muli_PrevTrack = 0x14,                                           // 「前のトラック」動作
            Muli_VolumeUp = 0x15,                                           // 「音量を上げる」動作
            Muli_VolumeDown = 0x16,                                           // 「音量を下げる」動作
            Muli_Mute = 0x17,                                           // 「ミュート」動作
            /// <summary>
            /// Within each group the low nibble counts from 1. From Copy through ShowDesktop, each
            /// Macro_MacX is 0x10 above Macro_X (Macro_Paste 0x23, Macro_MacPaste 0x33). EnJpSwitch
            /// and CustomKey have no such partner.
            /// </summary>
            Macro_Copy = 0x21,                                           // 「Copy」動作
            Macro_Cut = 0x22,                                           // 「Cut」動作
            Macro_Paste = 0x23,                                           // 「Paste」動作
            Macro_Undo = 0x24,                                           // 「Undo」動作
            Macro_Redo = 0x25,                                           // 「Redo」動作
            Macro_CloseWindow = 0x26,                                           // 「CloseWindow」動作
            Macro_BrowseNextTab = 0x27,                                           // 「BrowseNextTab」動作
            Macro_BrowsePrevTab = 0x28,                                           // 「BrowsePrevTab」動作
            Macro_ZoomDefault = 0x29,                                           // 「ZoomDefault」動作
            Macro_ShowDesktop = 0x2A,                                           // 「ShowDesktop」動作
            Macro_EnJpSwitch = 0x2B,                                           // 「EnJpSwitch」動作
            Macro_CustomKey = 0x2C,                                           // 「CustomKey」動作
            Macro_MacCopy = 0x31,                                           // 「MacCopy」動作
            Macro_MacCut = 0x32,                                           // 「MacCut」動作
            Macro_MacPaste = 0x33,                                           // 「MacPaste」動作
            Macro_MacUndo = 0x34,                                           // 「MacUndo」動作
            Macro_MacRedo = 0x35,                                           // 「MacRedo」動作
            Macro_MacCloseWindow = 0x36,                                           // 「MacCloseWindow」動作
            Macro_MacBrowseNextTab = 0x37,                                           // 「MacBrowseNextTab」動作
            Macro_MacBrowsePrevTab = 0x38,                                           // 「MacBrowsePrevTab」動作
            Macro_MacZoomDefault = 0x39,                                           // 「MacZoomDefault」動作
            Macro_MacShowDesktop = 0x3A,                                           // 「MacShowDesktop」動作
            Macro_MacJisForward = 0x3B                                            // 「MacJisForward」動作 変換キー
        }

        /// <summary>
        /// HID keyboard usage IDs. Every modifier key maps to _Reserved (0x00); the modifier
        /// itself is carried separately as a CustomKeyModifier bit.
        /// </summary>
        public enum CustomKeyCode
        {
            /// <summary>
            /// Codes 0x01-0x03, 0x64-0x66, 0x74-0x84, 0x86 and 0x8C-0x8F have no member, so a key
            /// code cast from one of them prints as a number.
            /// </summary>
            _Reserved                  = 0x00,
            /// <summary>
            /// Letters are consecutive: a letter is 0x04 plus its place after A, so _Z is 0x04 + 25
            /// = 0x1D.
            /// </summary>
            _A                         = 0x04,
            _B                         = 0x05,
            _C                         = 0x06,
            _D                         = 0x07,
            _E                         = 0x08,
            _F                         = 0x09,
            _G                         = 0x0A,
            _H                         = 0x0B,
            _I                         = 0x0C,
            _J                         = 0x0D,
            _K                         = 0x0E,
            _L                         = 0x0F,
            _M                         = 0x10,
            _N                         = 0x11,
            _O                         = 0x12,
            _P                         = 0x13,
            _Q                         = 0x14,
            _R                         = 0x15,
            _S                         = 0x16,
            _T                         = 0x17,
            _U                         = 0x18,
            _V                         = 0x19,
            _W                         = 0x1A,
            _X                         = 0x1B,
            _Y                         = 0x1C,
            _Z                         = 0x1D,
            /// <summary>
            /// _1 to _9 run 0x1E to 0x26, and _0 follows _9 as 0x27. So digit d from 1 to 9 is 0x1D
            /// + d, but 0 is not 0x1D.
            /// </summary>
            _1                         = 0x1E,
            _2                         = 0x1F,
            _3                         = 0x20,
            _4                         = 0x21,
            _5                         = 0x22,
            _6                         = 0x23,
            _7                         = 0x24,
            _8                         = 0x25,
            _9                         = 0x26,
            _0                         = 0x27,
            _ReturnEnter               = 0x28,
            _Escape                    = 0x29,
            _DeleteBackspace           = 0x2A,
            _Tab                       = 0x2B,
            _Spacebar                  = 0x2C,
            _HyphenMinus               = 0x2D,
            _EqualSign                 = 0x2E,
            _SquareBracketLeft         = 0x2F,
            _SquareBracketRight        = 0x30,
            _InternationalYen          = 0x31,
            _inm                       = 0x32,
            _Semicolon                 = 0x33,
            _Apostrophe                = 0x34,
            _HankakuZenkakuKanji       = 0x35,
            _Comma                     = 0x36,
            _Period                    = 0x37,
            _Slash                     = 0x38,
            _CapsLock                  = 0x39,
            /// <summary>
            /// _F1 to _F12 are 0x3A to 0x45, but _F13 to _F24 start again at 0x68, so _F13 is not
            /// _F12 + 1.
            /// </summary>
            _F1                        = 0x3A,
            _F2                        = 0x3B,
            _F3                        = 0x3C,
            _F4                        = 0x3D,
            _F5                        = 0x3E,
            _F6                        = 0x3F,
            _F7                        = 0x40,
            _F8                        = 0x41,
            _F9                        = 0x42,
            _F10                       = 0x43,
            _F11                       = 0x44,
            _F12                       = 0x45,
            _PrintScreen               = 0x46,
            _ScrollLock                = 0x47,
            _Pause                     = 0x48,
            _Insert                    = 0x49,
            _Home                      = 0x4A,
            _PageUp                    = 0x4B,
            _Delete                    = 0x4C,
            _End                       = 0x4D,
            _PageDown                  = 0x4E,
            _RightArrow                = 0x4F,
            _LeftArrow                 = 0x50,
            _DownArrow                 = 0x51,
            _UpArrow                   = 0x52,
            _KeypadNumLockandClear     = 0x53,
            _KeypadSlash               = 0x54,
            _KeypadAsterisk            = 0x55,
            _KeypadHyphen              = 0x56,
            _KeypadPlus                = 0x57,
            _KeypadENTER               = 0x58,
            /// <summary>
            /// The keypad digits follow the same order as the top row: 1 to 9 are 0x59 to 0x61, and
            /// _Keypad0andInsert follows as 0x62.
            /// </summary>
            _Keypad1andEnd             = 0x59,
            _Keypad2andDownArrow       = 0x5A,
            _Keypad3andPageDown        = 0x5B,
            _Keypad4andLeftArrow       = 0x5C,
            _Keypad5                   = 0x5D,
            _Keypad6andRightArrow      = 0x5E,
            _Keypad7andHome            = 0x5F,
            _Keypad8andUpArrow         = 0x60,
            _Keypad9andPageUp          = 0x61,
            _Keypad0andInsert          = 0x62,
            _KeypadPeriodandDelete     = 0x63,
            _KeypadEqualSign           = 0x67,
            _F13                       = 0x68,
            _F14                       = 0x69,
            _F15                       = 0x6A,
            _F16                       = 0x6B,
            _F17                       = 0x6C,
            _F18                       = 0x6D,
            _F19                       = 0x6E,
            _F20                       = 0x6F,
            _F21                       = 0x70,
            _F22                       = 0x71,
            _F23                       = 0x72,
            _F24                       = 0x73,
            _KeypadComma               = 0x85,
            _International1            = 0x87,
            _International2            = 0x88,
            _International3            = 0x89,
            _International4            = 0x8A,
            _International5            = 0x8B,
            _LANG1                     = 0x90,
            _LANG2                     = 0x91,
        }

        public enum CustomKeyModifier
        {
            /// <summary>
            /// Each member is one bit. The left keys take the low four bits (Ctrl 0x01, Shift 0x02,
            /// Alt 0x04, Gui 0x08), and each right key takes the same bit four places higher, so
            /// RightAlt is 0x04 &lt;&lt; 4 = 0x40. Without [Flags], LeftCtrl | LeftShift (0x03) is
            /// unnamed, and ToString writes it as "3".
            /// </summary>
            LeftCtrl  = 0x01,
            RightCtrl = 0x10,
            LeftShift = 0x02,
            RightShift= 0x20,
            LeftAlt   = 0x04,
            RightAlt  = 0x40,
            LeftGui   = 0x08,
            RightGui  = 0x80,
        }
    }
}
