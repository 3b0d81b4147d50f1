/*
 * Holds the application's process-wide state and fixed tables in one static class: work paths and
 * settings file names, the current device, selections and colors, change flags, and the enums that
 * number errors, device settings, key codes and button functions. Every member is static, so all
 * windows read and write the same values. The static constructor runs once, on first use, after
 * all field initializers have built the arrays and dictionaries. KeyCodeDict and KeyCodeUsDict
 * turn a WPF Key into a CustomKeyCode byte, and ModifierDict turns a modifier key into a
 * CustomKeyModifier bit that can be ORed with others. AddKey supplies extra numbers that are cast
 * to Key so keys with no WPF name can sit in those tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;


namespace GalvaVo
{
    /// <summary>
    /// Static, so it is never instantiated; nested enums are reached as AppParam.Name, and each
    /// field is one value shared by the whole process, with no locking around writes.
    /// </summary>
    public static class AppParam
    {
        /// <summary>
        /// Relative folder path that ends in a backslash, so a file name such as APP_SETTINGS_INI
        /// can be appended by plain string concatenation without adding a separator. These three
        /// are static but not readonly, so an assignment anywhere changes them for every later
        /// reader.
        /// </summary>
        public static string APP_WORK_PATH = @"Drasanex\OBRARIX_RGB\";
        /// <summary>
        /// Bare file names with no folder part; callers have to join them to a path themselves.
        /// </summary>
        public static string APP_DEFALUT_INI = @"Application.def";
        public static string APP_SETTINGS_INI = @"Application.ini";

        public static Int32 CustomColorSelect = 0;
        /// <summary>
        /// Created during type initialization, so it is not null unless code assigns null;
        /// reassigning it changes the device entry seen by every caller.
        /// </summary>
        public static IDeviceEntry Device = new KeyboardEntry();
        /// <summary>
        /// Starts as an empty array rather than null, so loops and Length checks work before any
        /// profiles are assigned.
        /// </summary>
        public static DeviceProfile[] TargetProfileList = new KeyboardProfile[0];
        /// <summary>
        /// DeviceSettingsChanged is the current flag; the stack can hold earlier flag values in
        /// last-in first-out order, and Pop or Peek on an empty Stack throws
        /// InvalidOperationException, so pushes and pops have to pair up.
        /// </summary>
        public static Boolean DeviceSettingsChanged = false;
        public static Stack<Boolean> DeviceSettingsChangedStack = new Stack<Boolean>();

        /// <summary>
        /// Both start empty, not null, so any index into them needs a Length check until they are
        /// filled.
        /// </summary>
        public static String[] LocalizeList = new String[0];
        public static String[] MLocalizeList = new String[0];
        /// <summary>
        /// These three have no initializer, so they start at their enum's 0 member, which is None
        /// for KeyDrawFrom, CropMode and KeyAnimation.
        /// </summary>
        public static KeyDrawFrom KeyDrawMode;
        public static CropMode AppCropMode;
        public static KeyAnimation AppKeyAnimation;

        /// <summary>
        /// Selections start at their "nothing chosen" members: None for the tab and both items, and
        /// Unknown (-1) for the device type. A field left at its default would read as Keyboard (0)
        /// instead.
        /// </summary>
        public static FunctionTab FunctionTabSelect { get; set; } = FunctionTab.None;
        public static DeviceType SelectDeviceType { get; set; } = DeviceType.Unknown;
        public static FunctionItem FunctionApcSettingSelect { get; set; } = FunctionItem.None;
        public static FunctionItem FunctionLedSettingSelect { get; set; } = FunctionItem.None;

        /// <summary>
        /// These start as empty strings rather than null, so string methods can be called on them
        /// before a path or device is chosen; String.IsNullOrEmpty tests for "not set".
        /// </summary>
        public static String UserProfileFilePath { get; set; } = "";
        public static String FirmwareFilePath { get; set; } = "";
        public static String SelectDevice { get; set; } = "";
        /// <summary>
        /// PaintColor starts fully transparent (alpha 0) and SelectColor opaque red.
        /// </summary>
        public static Color PaintColor { get; set; } = Colors.Transparent;
        public static Color SelectColor { get; set; } = Colors.Red;
        /// <summary>
        /// Fixed at 10 standard and 20 custom slots; the arrays are created here, but their colors
        /// are set in the static constructor.
        /// </summary>
        public static Color[] StanderdColor { get; set; } = new Color[10];
        public static Color[] CustomColor { get; set; } = new Color[20];

        /// <summary>
        /// Runs once, after every static field initializer in the class, so both arrays already
        /// exist when it fills them. Color.FromRgb sets alpha to 255, so each slot becomes opaque
        /// black instead of the default Color, which has all four channels at zero and is
        /// transparent.
        /// </summary>
        static AppParam()
        {
            // Count() is the LINQ extension; on an array it returns the length, 10 here and 20 in
            // the loop below.
            for (Int32 i = 0; i < StanderdColor.Count(); i++)
            {
                StanderdColor[i] = Color.FromRgb(0, 0, 0);
            }
            for (Int32 i = 0; i < CustomColor.Count(); i++)
            {
                CustomColor[i] = Color.FromRgb(0, 0, 0);
            }
        }

        #region [ ApplicationEnum ]
        /// <summary>
        /// NoError is 0, so a default AppError means success. The rest count up from 1 in
        /// declaration order, so inserting a member renumbers every later one and breaks any stored
        /// or compared number.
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
            UiCancel,
            AbortFirmwareUpdate
        }

        /// <summary>
        /// Unknown is -1, which makes Keyboard 0 and Mouse 1; default(DeviceType) is therefore
        /// Keyboard, not Unknown.
        /// </summary>
        public enum DeviceType
        {
            Unknown = -1,
            Keyboard,
            Mouse
        }

        /// <summary>
        /// Every member has an explicit number from 0 to 6, so reordering the lines keeps each
        /// value.
        /// </summary>
        public enum AppKeyboardType
        {
            None = 0,
            OBRARIX_RGB_US108 = 1,
            OBRARIX_RGB_JP112 = 2,
            OBRARIX_RGB_US87 = 3,
            OBRARIX_RGB_JP91 = 4,
            OBRARIX_JP108 = 5,
            OBRARIX_JP112 = 6
        }

        /// <summary>
        /// The M-prefixed members are aliases with the same numbers as ApcSetting through
        /// OtherSetting (1 to 4). A mouse tab and the keyboard tab in the same position compare
        /// equal, they cannot both be case labels in one switch, and ToString may return either
        /// name.
        /// </summary>
        public enum FunctionTab
        {
            None,
            ApcSetting,
            LedSetting,
            GamingSetting,
            OtherSetting,
            MButtonSetting = ApcSetting,
            MLedSetting = LedSetting,
            MSensorSetting = GamingSetting,
            MOtherSetting = OtherSetting
        }

        /// <summary>
        /// Init (-1) sits below None (0), and the rest count up from 1 in order, from Separate = 1
        /// to ManualInfo = 23, so inserting a member shifts every later number.
        /// </summary>
        public enum FunctionItem
        {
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
            ManualInfo
        }

        /// <summary>
        /// Numbered so that a larger value is a higher level (Low 1, Middle 2, High 3), which lets
        /// level comparisons use &lt; and &gt;; None is 0 and is the default.
        /// </summary>
        public enum ApcLevel
        {
            None = 0,
            Low,
            Middle,
            High
        }

        /// <summary>
        /// None is -1, so DirectSelect is 0 and UserSetting1 to UserSetting3 are 1 to 3, the same
        /// count as UserColorCount.
        /// </summary>
        public enum ColorSelect
        {
            None = -1,
            DirectSelect = 0,
            UserSetting1,
            UserSetting2,
            UserSetting3
        }

        /// <summary>
        /// Enable is 0 and Disable 1, the reverse of KeyLockFunction and KeyCodeChange, where 0 is
        /// Disable; Indicator and Logo use the Enable-first order. The enum type decides whether 0
        /// means on or off.
        /// </summary>
        public enum DpiEnable
        {
            Enable = 0,
            Disable,
        }

        /// <summary>
        /// Both this enum and KeytopEntryDrawType have LedIndicator at 2, but they are separate
        /// types, so converting a value from one to the other needs an explicit cast.
        /// </summary>
        public enum KeytopEntryType
        {
            None = 0,
            Button,
            LedIndicator,
        }
        public enum KeytopEntryDrawType
        {
            None = 0,
            Rect,
            LedIndicator,
            Path,
        }
        public enum KeyLockFunction
        {
            Disable = 0,
            Enable
        };

        /// <summary>
        /// Unlock is 0, so a default KeytopLock is unlocked.
        /// </summary>
        public enum KeytopLock
        {
            Unlock = 0,
            Lock
        };

        /// <summary>
        /// Only the two end points are named; any number from 0 to 119 is still a legal DpiValue,
        /// and ToString prints the unnamed ones as digits.
        /// </summary>
        public enum DpiValue
        {
            Setting_100dpi = 0,
            Setting_12000dpi = 119,
        }

        /// <summary>
        /// Members start at 2, so default(LoD) is 0, which matches no member.
        /// </summary>
        public enum LoD
        {
            LoD_2mm = 2,
            LoD_3mm = 3,
        }
        /// <summary>
        /// LevelMin aliases Level2, so the minimum brightness has the largest number here; a check
        /// such as value &gt;= LevelMin matches only the dimmest setting.
        /// </summary>
        public enum LedBrightness
        {
            Level0 = 0,
            Level1,
            Level2,
            LevelMin = Level2
        };

        public enum KeyCodeChange
        {
            Disable = 0,
            Enable,
        }

        /// <summary>
        /// Numbers are one below the names: Level1 is 0 and Level3 is 2.
        /// </summary>
        public enum eLuminance
        {
            Level1 = 0,    // MIN
            Level2,         // MIDDLE
            Level3,         // MAX
        }

        public enum Indicator
        {
            Enable = 0,
            Disable,
        }

        /// <summary>
        /// The mixed colors Purple, Yellow and Water are 4 to 6, after the primaries 1 to 3, and
        /// Off is 7.
        /// </summary>
        public enum LedColor
        {
            White = 0,      //   Red + Green + Blue
            Red,
            Green,
            Blue,
            Purple, //   Red +        + Blue
            Yellow, //   Red + Green
            Water,  //         Green + Blue
            Off,
        }

        /// <summary>
        /// Min and Max alias 0 and 9, the bounds of Level0 to Level9, so range checks can use them;
        /// because of the aliases, ToString on 0 or 9 may return either name.
        /// </summary>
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
            Min = 0,
            Max = 9
        }

        public enum Logo
        {
            Enable = 0,
            Disable,
        }

        /// <summary>
        /// The values 1, 2 and 8 are not consecutive, so stepping by one or casting an arbitrary
        /// int can give an unnamed value; 3 to 7 have no member.
        /// </summary>
        public enum ReportDiscriptor
        {
            Fps_1kHz = 1,
            Fps_500kHz = 2,
            Fps_125Hz = 8,
        }

        /// <summary>
        /// Zero-based, so Setting1 to Setting4 can index a four-element array directly.
        /// </summary>
        public enum DpiSettingNo
        {
            Setting1 = 0,
            Setting2,
            Setting3,
            Setting4,
        }

        public enum Button12Change
        {
            NotChange = 0,
            Changed,
        }

        /// <summary>
        /// None is -1 and Button1 is 0, so a value can index a six-slot array only after it has
        /// been checked against None.
        /// </summary>
        public enum ButtonNo
        {
            None = -1,
            Button1 = 0,
            Button2,
            Button3,
            Button4,
            Button5,
            Button6,
        }

        /// <summary>
        /// None = 0 is the starting value of KeyDrawMode; the other eight count up from 1 in order.
        /// </summary>
        public enum KeyDrawFrom
        {
            None = 0,
            UserSetting1,
            UserSetting2,
            UserSetting3,
            ApcLevelSeparate,
            ApcLevelCollective,
            KeyLock,
            ParallelSpecify,
            SingleSpecify,
        }

        public enum CropMode
        {
            None = 0,
            Area,
            AreaButton,
            PushButton,
        }

        public enum KeyAnimation
        {
            None = 0,
            RainbowWave,
            ShootingStar,
            Random,
            KeyPsuh,
        }

        /// <summary>
        /// This enum and MProfileEntry both start at None = 0 and count up, so their numbers
        /// overlap; values have to be kept apart by type, not by number.
        /// </summary>
        public enum ProfileEntry
        {
            None = 0,
            Apc,
            UserSetting1,
            UserSetting2,
            UserSetting3,
            KeyLock,
        }

        public enum MProfileEntry
        {
            None = 0,
            Button,
            LED,
            SensorDPI,
            SensorLoD
        }

        /// <summary>
        /// Keyboard files use .key and .prf, mouse files .mou and .mprf. The name formats pad the
        /// number to at least four digits: formatting 7 gives TRLKB_0007, and 12345 gives
        /// TRLKB_12345 with no truncation. As consts, these are copied into every assembly that
        /// uses them, so a change needs those assemblies rebuilt.
        /// </summary>
        public const String KeyboardProfileExt = ".key";
        public const String UserProfileNameFormat = "TRLKB_{0:D4}";
        public const String UserProfileExt = ".prf";

        public const String MouseProfileExt = ".mou";
        public const String UserMProfileNameFormat = "TRLMO_{0:D4}";
        public const String UserMProfileExt = ".mprf";

        /// <summary>
        /// Static, not const, so it can change at run time; 3 matches the number of UserSetting
        /// members in ColorSelect.
        /// </summary>
        public static Int32 UserColorCount = 3;

        /// <summary>
        /// In decimal these bounds are 65,538 and 1,048,578.
        /// </summary>
        public static Int32 FirmwareFileLengthMin = 0x00010002;
        public static Int32 FirmwareFileLengthMax = 0x00100002;

        /// <summary>
        /// Held as a Double, so version checks compare numerically, for example 1002 &lt; 1003; it
        /// is not const and can be reassigned.
        /// </summary>
        public static Double SupportKeyboardProfileVersion = 1002;

        /// <summary>
        /// Each of these is opaque, since FromRgb gives alpha 255, except ColorButtonClear, whose
        /// alpha of 0 in FromArgb makes it fully transparent. ColorButtonApcLow and
        /// ColorButtonKeyLock hold the same red, so the color alone cannot tell those two states
        /// apart.
        /// </summary>
        public static Color ColorButtonApcHigh = Color.FromRgb(0, 127, 255);
        public static Color ColorButtonApcMiddle = Color.FromRgb(0, 255, 0);
        public static Color ColorButtonApcLow = Color.FromRgb(255, 0, 0);
        public static Color ColorButtonKeyLock = Color.FromRgb(255, 0, 0);
        public static Color ColorButtonClear = Color.FromArgb(0, 0, 0, 0);

        /// <summary>
        /// Starts from the parameterless constructor of Win32Api.WINDOWPLACEMENT; because it is a
        /// public static field rather than a property, it can be passed by ref.
        /// </summary>
        public static Win32Api.WINDOWPLACEMENT WindowPlacement = new Win32Api.WINDOWPLACEMENT();

        /// <summary>
        /// A const Double, inlined into each caller at compile time.
        /// </summary>
        public const Double CustomKeyMenuAdjustWidth = 130;

        /// <summary>
        /// Maps each of the eight WPF modifier keys to one bit of CustomKeyModifier, so ORing the
        /// looked-up values gives the mask for a combination; for example, Left Ctrl with Left
        /// Shift gives 0x01 | 0x02 = 0x03. The table is built once during type initialization, and
        /// a repeated key would throw there and leave AppParam unusable.
        /// </summary>
        public static readonly IReadOnlyDictionary<Key, AppParam.CustomKeyModifier> ModifierDict = new Dictionary<System.Windows.Input.Key, AppParam.CustomKeyModifier>
        {
            { Key.LeftCtrl, AppParam.CustomKeyModifier.LeftCtrl },
            { Key.RightCtrl, AppParam.CustomKeyModifier.RightCtrl },
            { Key.LeftShift, AppParam.CustomKeyModifier.LeftShift },
            { Key.RightShift, AppParam.CustomKeyModifier.RightShift },
            { Key.LeftAlt, AppParam.CustomKeyModifier.LeftAlt },
            { Key.RightAlt, AppParam.CustomKeyModifier.RightAlt },
            { Key.LWin, AppParam.CustomKeyModifier.LWin },
            { Key.RWin, AppParam.CustomKeyModifier.RWin },
        };

        /// <summary>
        /// Maps a WPF Key to its CustomKeyCode. All eight modifier keys map to LeftShift, which is
        /// 0x00, so only ModifierDict tells them apart. Some codes are reached from two keys, such
        /// as OemEnlw and OemAuto to DbeDbcsChar, so a reverse lookup is ambiguous. A key that is
        /// not listed, such as F20, makes the indexer throw KeyNotFoundException; TryGetValue
        /// avoids that.
        /// </summary>
        public static readonly IReadOnlyDictionary<Key, CustomKeyCode> KeyCodeDict = new Dictionary<System.Windows.Input.Key, CustomKeyCode> {
            { Key.OemEnlw, CustomKeyCode.DbeDbcsChar },
            { Key.OemAuto, CustomKeyCode.DbeDbcsChar },
            { Key.D1, CustomKeyCode.D1 },
            { Key.D2, CustomKeyCode.D2 },
            { Key.D3, CustomKeyCode.D3 },
            { Key.D4, CustomKeyCode.D4 },
            { Key.D5, CustomKeyCode.D5 },
            { Key.D6, CustomKeyCode.D6 },
            { Key.D7, CustomKeyCode.D7 },
            { Key.D8, CustomKeyCode.D8 },
            { Key.D9, CustomKeyCode.D9 },
            { Key.D0, CustomKeyCode.D0 },
            { Key.OemMinus, CustomKeyCode.OemMinus },
            { Key.Oem7, CustomKeyCode.OemQuotes },
            { Key.Oem102, CustomKeyCode.OemBackslash },
            { Key.Back, CustomKeyCode.Back },
            { Key.Tab, CustomKeyCode.Tab },
            { Key.Q, CustomKeyCode.Q },
            { Key.W, CustomKeyCode.W },
            { Key.E, CustomKeyCode.E },
            { Key.R, CustomKeyCode.R },
            { Key.T, CustomKeyCode.T },
            { Key.Y, CustomKeyCode.Y },
            { Key.U, CustomKeyCode.U },
            { Key.I, CustomKeyCode.I },
            { Key.O, CustomKeyCode.O },
            { Key.P, CustomKeyCode.P },
            { Key.Oem3, CustomKeyCode.Oem3 },
            { Key.Oem4, CustomKeyCode.OemOpenBrackets },
            { (Key)AddKey.Oem5_US, CustomKeyCode.Oem5_US },
            { Key.Capital, CustomKeyCode.CapsLock },
            { Key.A, CustomKeyCode.A },
            { Key.S, CustomKeyCode.S },
            { Key.D, CustomKeyCode.D },
            { Key.F, CustomKeyCode.F },
            { Key.G, CustomKeyCode.G },
            { Key.H, CustomKeyCode.H },
            { Key.J, CustomKeyCode.J },
            { Key.K, CustomKeyCode.K },
            { Key.L, CustomKeyCode.L },
            { Key.OemPlus, CustomKeyCode.OemPlus },
            { Key.Oem1, CustomKeyCode.Oem1 },
            { Key.Oem6, CustomKeyCode.Oem6 },
            { Key.Return, CustomKeyCode.Enter },
            { Key.LeftShift, CustomKeyCode.LeftShift },
            { Key.Z, CustomKeyCode.Z },
            { Key.X, CustomKeyCode.X },
            { Key.C, CustomKeyCode.C },
            { Key.V, CustomKeyCode.V },
            { Key.B, CustomKeyCode.B },
            { Key.N, CustomKeyCode.N },
            { Key.M, CustomKeyCode.M },
            { Key.OemComma, CustomKeyCode.OemComma },
            { Key.OemPeriod, CustomKeyCode.OemPeriod },
            { Key.Oem2, CustomKeyCode.OemQuestion },
            { Key.Oem5, CustomKeyCode.Oem5 },
            { Key.RightShift, CustomKeyCode.LeftShift },
            { Key.LeftCtrl, CustomKeyCode.LeftShift },
            { Key.LeftAlt, CustomKeyCode.LeftShift },
            { Key.Space, CustomKeyCode.Space },
            { Key.RightAlt, CustomKeyCode.LeftShift },
            { Key.RightCtrl, CustomKeyCode.LeftShift },
            { Key.ImeNonConvert, CustomKeyCode.ImeNonConvert },
            { Key.ImeConvert, CustomKeyCode.ImeConvert },
            { Key.KanaMode, CustomKeyCode.DbeHiragana },
            { Key.OemCopy, CustomKeyCode.DbeHiragana },
            { Key.LWin, CustomKeyCode.LeftShift },
            { Key.RWin, CustomKeyCode.LeftShift },
            { (Key)AddKey.Mac_Eisu, CustomKeyCode.Mac_Eisu },
            { (Key)AddKey.Mac_Kana, CustomKeyCode.Mac_Kana },
            { Key.Insert, CustomKeyCode.Insert },
            { Key.Delete, CustomKeyCode.Delete },
            { Key.Left, CustomKeyCode.Left },
            { Key.Home, CustomKeyCode.Home },
            { Key.End, CustomKeyCode.End },
            { Key.Up, CustomKeyCode.Up },
            { Key.Down, CustomKeyCode.Down },
            { Key.Prior, CustomKeyCode.PageUp },
            { Key.Next, CustomKeyCode.PageDown },
            { Key.Right, CustomKeyCode.Right },
            { Key.NumLock, CustomKeyCode.NumLock },
            { Key.NumPad7, CustomKeyCode.NumPad7 },
            { Key.NumPad4, CustomKeyCode.NumPad4 },
            { Key.NumPad1, CustomKeyCode.NumPad1 },
            { Key.NumPad0, CustomKeyCode.NumPad0 },
            { (Key)AddKey.Mac_NumEqual, CustomKeyCode.Mac_NumEqual },
            { Key.NumPad8, CustomKeyCode.NumPad8 },
            { Key.NumPad5, CustomKeyCode.NumPad5 },
            { Key.NumPad2, CustomKeyCode.NumPad2 },
            { (Key)AddKey.Mac_NumCamma, CustomKeyCode.Mac_NumCamma },
            { Key.Divide, CustomKeyCode.Divide },
            { Key.NumPad9, CustomKeyCode.NumPad9 },
            { Key.NumPad6, CustomKeyCode.NumPad6 },
            { Key.NumPad3, CustomKeyCode.NumPad3 },
            { Key.Decimal, CustomKeyCode.Decimal },
            { Key.Multiply, CustomKeyCode.Multiply },
            { Key.Subtract, CustomKeyCode.Subtract },
            { Key.Add, CustomKeyCode.Add },
            { Key.NoName, CustomKeyCode.NoName },
            { Key.Escape, CustomKeyCode.Escape },
            { Key.F1, CustomKeyCode.F1 },
            { Key.F2, CustomKeyCode.F2 },
            { Key.F3, CustomKeyCode.F3 },
            { Key.F4, CustomKeyCode.F4 },
            { Key.F5, CustomKeyCode.F5 },
            { Key.F6, CustomKeyCode.F6 },
            { Key.F7, CustomKeyCode.F7 },
            { Key.F8, CustomKeyCode.F8 },
            { Key.F9, CustomKeyCode.F9 },
            { Key.F10, CustomKeyCode.F10 },
            { Key.F11, CustomKeyCode.F11 },
            { Key.F12, CustomKeyCode.F12 },
            { Key.Snapshot, CustomKeyCode.PrintScreen },
            { Key.Scroll, CustomKeyCode.Scroll },
            { Key.Pause, CustomKeyCode.Pause },
            { Key.F13, CustomKeyCode.F13 },
            { Key.F14, CustomKeyCode.F14 },
            { Key.F15, CustomKeyCode.F15 },
            { Key.F16, CustomKeyCode.F16 },
            { Key.F17, CustomKeyCode.F17 },
            { Key.F18, CustomKeyCode.F18 },
            { Key.F19, CustomKeyCode.F19 },
        };

        /// <summary>
        /// Has the same targets as KeyCodeDict, but several punctuation keys point elsewhere:
        /// Key.OemPlus gives OemQuotes (0x2E) where KeyCodeDict gives OemPlus (0x33), and Key.Oem3
        /// gives DbeDbcsChar (0x35) instead of Oem3 (0x2F). The AddKey numbers Oem5_JIS and
        /// Oem6_JIS stand for keys WPF has no name for. A key looked up in the other table returns
        /// a different code, not an error.
        /// </summary>
        public static readonly IReadOnlyDictionary<Key, CustomKeyCode> KeyCodeUsDict = new Dictionary<System.Windows.Input.Key, CustomKeyCode> {
            { Key.Oem3, CustomKeyCode.DbeDbcsChar },
            { Key.D1, CustomKeyCode.D1 },
            { Key.D2, CustomKeyCode.D2 },
            { Key.D3, CustomKeyCode.D3 },
            { Key.D4, CustomKeyCode.D4 },
            { Key.D5, CustomKeyCode.D5 },
            { Key.D6, CustomKeyCode.D6 },
            { Key.D7, CustomKeyCode.D7 },
            { Key.D8, CustomKeyCode.D8 },
            { Key.D9, CustomKeyCode.D9 },
            { Key.D0, CustomKeyCode.D0 },
            { Key.OemMinus, CustomKeyCode.OemMinus },
            { Key.OemPlus, CustomKeyCode.OemQuotes }, //U.S.
            { (Key)AddKey.Oem5_JIS, CustomKeyCode.OemBackslash },
            { Key.Back, CustomKeyCode.Back },
            { Key.Tab, CustomKeyCode.Tab },
            { Key.Q, CustomKeyCode.Q },
            { Key.W, CustomKeyCode.W },
            { Key.E, CustomKeyCode.E },
            { Key.R, CustomKeyCode.R },
            { Key.T, CustomKeyCode.T },
            { Key.Y, CustomKeyCode.Y },
            { Key.U, CustomKeyCode.U },
            { Key.I, CustomKeyCode.I },
            { Key.O, CustomKeyCode.O },
            { Key.P, CustomKeyCode.P },
            { Key.Oem4, CustomKeyCode.Oem3 },
            { Key.Oem6, CustomKeyCode.OemOpenBrackets },
            { Key.Oem5, CustomKeyCode.Oem5_US },
            { Key.Capital, CustomKeyCode.CapsLock },
            { Key.A, CustomKeyCode.A },
            { Key.S, CustomKeyCode.S },
            { Key.D, CustomKeyCode.D },
            { Key.F, CustomKeyCode.F },
            { Key.G, CustomKeyCode.G },
            { Key.H, CustomKeyCode.H },
            { Key.J, CustomKeyCode.J },
            { Key.K, CustomKeyCode.K },
            { Key.L, CustomKeyCode.L },
            { Key.Oem1, CustomKeyCode.OemPlus },
            { Key.Oem7, CustomKeyCode.Oem1 },
            { (Key)AddKey.Oem6_JIS, CustomKeyCode.Oem6 },
            { Key.Return, CustomKeyCode.Enter },
            { Key.LeftShift, CustomKeyCode.LeftShift },
            { Key.Z, CustomKeyCode.Z },
            { Key.X, CustomKeyCode.X },
            { Key.C, CustomKeyCode.C },
            { Key.V, CustomKeyCode.V },
            { Key.B, CustomKeyCode.B },
            { Key.N, CustomKeyCode.N },
            { Key.M, CustomKeyCode.M },
            { Key.OemComma, CustomKeyCode.OemComma },
            { Key.OemPeriod, CustomKeyCode.OemPeriod },
            { Key.Oem2, CustomKeyCode.OemQuestion },
            { Key.Oem102, CustomKeyCode.Oem5 },
            { Key.RightShift, CustomKeyCode.LeftShift },
            { Key.LeftCtrl, CustomKeyCode.LeftShift },
            { Key.LeftAlt, CustomKeyCode.LeftShift },
            { Key.Space, CustomKeyCode.Space },
            { Key.RightAlt, CustomKeyCode.LeftShift },
            { Key.RightCtrl, CustomKeyCode.LeftShift },
            { Key.ImeNonConvert, CustomKeyCode.ImeNonConvert },
            { Key.ImeConvert, CustomKeyCode.ImeConvert },
            { Key.KanaMode, CustomKeyCode.DbeHiragana },
            { Key.OemCopy, CustomKeyCode.DbeHiragana },
            { Key.LWin, CustomKeyCode.LeftShift },
            { Key.RWin, CustomKeyCode.LeftShift },
            { (Key)AddKey.Mac_Eisu, CustomKeyCode.Mac_Eisu },
            { (Key)AddKey.Mac_Kana, CustomKeyCode.Mac_Kana },
            { Key.Insert, CustomKeyCode.Insert },
            { Key.Delete, CustomKeyCode.Delete },
            { Key.Left, CustomKeyCode.Left },
            { Key.Home, CustomKeyCode.Home },
            { Key.End, CustomKeyCode.End },
            { Key.Up, CustomKeyCode.Up },
            { Key.Down, CustomKeyCode.Down },
            { Key.Prior, CustomKeyCode.PageUp },
            { Key.Next, CustomKeyCode.PageDown },
            { Key.Right, CustomKeyCode.Right },
            { Key.NumLock, CustomKeyCode.NumLock },
            { Key.NumPad7, CustomKeyCode.NumPad7 },
            { Key.NumPad4, CustomKeyCode.NumPad4 },
            { Key.NumPad1, CustomKeyCode.NumPad1 },
            { Key.NumPad0, CustomKeyCode.NumPad0 },
            { (Key)AddKey.Mac_NumEqual, CustomKeyCode.Mac_NumEqual },
            { Key.NumPad8, CustomKeyCode.NumPad8 },
            { Key.NumPad5, CustomKeyCode.NumPad5 },
            { Key.NumPad2, CustomKeyCode.NumPad2 },
            { (Key)AddKey.Mac_NumCamma, CustomKeyCode.Mac_NumCamma },
            { Key.Divide, CustomKeyCode.Divide },
            { Key.NumPad9, CustomKeyCode.NumPad9 },
            { Key.NumPad6, CustomKeyCode.NumPad6 },
            { Key.NumPad3, CustomKeyCode.NumPad3 },
            { Key.Decimal, CustomKeyCode.Decimal },
            { Key.Multiply, CustomKeyCode.Multiply },
            { Key.Subtract, CustomKeyCode.Subtract },
            { Key.Add, CustomKeyCode.Add },
            { Key.NoName, CustomKeyCode.NoName },
            { Key.Escape, CustomKeyCode.Escape },
            { Key.F1, CustomKeyCode.F1 },
            { Key.F2, CustomKeyCode.F2 },
            { Key.F3, CustomKeyCode.F3 },
            { Key.F4, CustomKeyCode.F4 },
            { Key.F5, CustomKeyCode.F5 },
            { Key.F6, CustomKeyCode.F6 },
            { Key.F7, CustomKeyCode.F7 },
            { Key.F8, CustomKeyCode.F8 },
            { Key.F9, CustomKeyCode.F9 },
            { Key.F10, CustomKeyCode.F10 },
            { Key.F11, CustomKeyCode.F11 },
            { Key.F12, CustomKeyCode.F12 },
            { Key.Snapshot, CustomKeyCode.PrintScreen },
            { Key.Scroll, CustomKeyCode.Scroll },
            { Key.Pause, CustomKeyCode.Pause },
            { Key.F13, CustomKeyCode.F13 },
            { Key.F14, CustomKeyCode.F14 },
            { Key.F15, CustomKeyCode.F15 },
            { Key.F16, CustomKeyCode.F16 },
            { Key.F17, CustomKeyCode.F17 },
            { Key.F18, CustomKeyCode.F18 },
            { Key.F19, CustomKeyCode.F19 },
        };

        #endregion

        /// <summary>
        /// All values fit in one byte (the highest is 0x91), although the underlying type is int.
        /// Several names share a value: DbeDbcsChar and DbeSbcsChar (0x35), DbeHiragana and
        /// KanaMode (0x88), and the eight modifiers at 0x00. For shared values, Enum.ToString and
        /// Enum.GetName may return any of the names, and a number converted back cannot say which
        /// modifier it came from.
        /// </summary>
        public enum CustomKeyCode
        {
            DbeDbcsChar       = 0x35, // 英数
            DbeSbcsChar       = 0x35, // 英数⇔カタカナ・ひらがな
            D1                = 0x1E, // 1
            D2                = 0x1F, // 2
            D3                = 0x20, // 3
            D4                = 0x21, // 4
            D5                = 0x22, // 5
            D6                = 0x23, // 6
            D7                = 0x24, // 7
            D8                = 0x25, // 8
            D9                = 0x26, // 9
            D0                = 0x27, // 0
            OemMinus          = 0x2D, // - =
            OemQuotes         = 0x2E, // ^ ~
            DbeHiragana       = 0x88, // カタカナ・ひらがな
            OemBackslash      = 0x87, // ¥ |
            Back              = 0x2A, // Back
            Tab               = 0x2B, // Tab
            Q                 = 0x14, // Q
            W                 = 0x1A, // W
            E                 = 0x08, // E
            R                 = 0x15, // R
            T                 = 0x17, // T
            Y                 = 0x1C, // Y
            U                 = 0x18, // U
            I                 = 0x0C, // I
            O                 = 0x12, // O
            P                 = 0x13, // P
            Oem3              = 0x2F, // @ `
            OemOpenBrackets   = 0x30, // [ {
            Oem5_US           = 0x31, // ]
            CapsLock          = 0x39, // Caps Lock
            A                 = 0x04, // A
            S                 = 0x16, // S
            D                 = 0x07, // D
            F                 = 0x09, // F
            G                 = 0x0A, // G
            H                 = 0x0B, // H
            J                 = 0x0D, // J
            K                 = 0x0E, // K
            L                 = 0x0F, // L
            OemPlus           = 0x33, // ; +
            Oem1              = 0x34, // : *
            Oem6              = 0x32, // #
            Enter             = 0x28, // Enter
            LeftShift         = 0x00, // Shift
            Z                 = 0x1D, // Z
            X                 = 0x1B, // X
            C                 = 0x06, // C
            V                 = 0x19, // V
            B                 = 0x05, // B
            N                 = 0x11, // N
            M                 = 0x10, // M
            OemComma          = 0x36, // , <
            OemPeriod         = 0x37, // . >
            OemQuestion       = 0x38, // _ / ? ろ
            Oem5              = 0x89, // ー 
            RightShift        = 0x00, // Shift
            LeftCtrl          = 0x00, // Left Ctrl
            LeftAlt           = 0x00, // Left Alt
            Space             = 0x2C, // Space
            RightAlt          = 0x00, // Right Alt
            RightCtrl         = 0x00, // Right Ctrl
            ImeNonConvert     = 0x8B, // 無変換
            ImeConvert        = 0x8A, // 変換
            KanaMode          = 0x88, // カタカナ・ひらがな
            LWin              = 0x00, // Left Win
            RWin              = 0x00, // Right Win
            Mac_Eisu          = 0x91, // Mac 英数キー　(United Statesキーボードの場合、当キー割り当て)
            Mac_Kana          = 0x90, // Mac かなキー　(United Statesキーボードの場合、当キー割り当て)
            Insert            = 0x49, // Insert
            Delete            = 0x4C, // Delete
            Left              = 0x50, // Left Arrow
            Home              = 0x4A, // Home
            End               = 0x4D, // End
            Up                = 0x52, // Up Arrow
            Down              = 0x51, // Down Arrow
            PageUp            = 0x4B, // Page Up
            PageDown          = 0x4E, // Page Down
            Right             = 0x4F, // Right Arrow
            NumLock           = 0x53, // NumLock
            NumPad7           = 0x5F, // テンキー「7」 
            NumPad4           = 0x5C, // テンキー「4」 
            NumPad1           = 0x59, // テンキー「1」 
            NumPad0           = 0x62, // テンキー「0」 
            Mac_NumEqual      = 0x67, // テンキー「=」(Mac専用キー)
            NumPad8           = 0x60, // テンキー「8」 
            NumPad5           = 0x5D, // テンキー「5」 
            NumPad2           = 0x5A, // テンキー「2」 
            Mac_NumCamma      = 0x85, // テンキー「,」(Mac専用キー)
            Divide            = 0x54, // テンキー「/」 
            NumPad9           = 0x61, // テンキー「9」 
            NumPad6           = 0x5E, // テンキー「6」 
            NumPad3           = 0x5B, // テンキー「3」 
            Decimal           = 0x63, // テンキー「.」 
            Multiply          = 0x55, // テンキー「*」 
            Subtract          = 0x56, // テンキー「-」 
            Add               = 0x57, // テンキー「+」 
            NoName            = 0x58, // テンキー「Enter」 
            Escape            = 0x29, // Esc
            F1                = 0x3A, // F1
            F2                = 0x3B, // F2
            F3                = 0x3C, // F3
            F4                = 0x3D, // F4
            F5                = 0x3E, // F5
            F6                = 0x3F, // F6
            F7                = 0x40, // F7
            F8                = 0x41, // F8
            F9                = 0x42, // F9
            F10               = 0x43, // F10
            F11               = 0x44, // F11
            F12               = 0x45, // F12
            PrintScreen       = 0x46, // Print Screen
            Scroll            = 0x47, // Scroll Lock
            Pause             = 0x48, // Pause
            F13               = 0x68, // F13
            F14               = 0x69, // F14
            F15               = 0x6A, // F15
            F16               = 0x6B, // F16
            F17               = 0x6C, // F17
            F18               = 0x6D, // F18
            F19               = 0x6E, // F19
        }

        /// <summary>
        /// Each member is a distinct single bit, with left-hand keys in the low four bits and
        /// right-hand keys in the high four, so any set of held modifiers fits in one byte. There
        /// is no Flags attribute, so ToString of a combined value such as 0x03 prints the number
        /// rather than the names.
        /// </summary>
        public enum CustomKeyModifier
        {
            LeftCtrl  = 0x01,
            RightCtrl = 0x10,
            LeftShift = 0x02,
            RightShift= 0x20,
            LeftAlt   = 0x04,
            RightAlt  = 0x40,
            LWin      = 0x08,
            RWin      = 0x80,
        }

        /// <summary>
        /// The numbers 173 to 179 lie above the last named member of WPF's Key enum, so casting
        /// them to Key lets the key tables hold extra keys; a Key from input matches only if it
        /// carries exactly that number.
        /// </summary>
        public enum AddKey
        {
            Oem5_US = 173,
            Oem5_JIS = 174,
            Oem6_JIS = 175,
            Mac_Eisu = 176,
            Mac_Kana = 177,
            Mac_NumEqual = 178,
            Mac_NumCamma = 179,
        }

        /// <summary>
        /// Codes are grouped by their high hex digit: 0x01 to 0x0B for pointer, DPI and LED
        /// functions, 0x11 to 0x17 for media, 0x21 to 0x2C for macros, and 0x31 to 0x3B for the Mac
        /// set. The gaps between groups match no member. Mac Copy through ShowDesktop sit exactly
        /// 0x10 above their counterparts, for example Macro_Copy 0x21 and Macro_MacCopy 0x31. None
        /// is 0, so a default value means no assignment.
        /// </summary>
        public enum ButtonAssignCode
        {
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
    }
}
