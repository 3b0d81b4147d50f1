/*
 * Models one keyboard for the settings UI. It turns a layout profile into keytop rectangles, opens
 * the device, decodes the model code into series, layout and feature flags, and mirrors device ROM
 * and RAM in byte maps addressed as block * 32 + offset. Getters and setters read and change the
 * edit maps. Every send compares a 32-byte block with its default copy and transfers it only when
 * the two differ. The usual order is LoadProfile, Open, LoadDeviceParam, then the R3_, X1_, GX1_
 * and Send_ accessors, with the scene index mScene choosing the per-scene bytes that APC, keymap
 * and lighting calls touch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;


namespace SelviRen
{
    /// <summary>
    /// Device I/O comes from inherited calls such as RkOpen, RkClose, CMD_ReadROM, CMD_WriteROM,
    /// CMD_ReadRAM, CMD_WriteRAM and CMD_RegistSetting. This class only decides which 32-byte
    /// blocks to move and how their bytes map to fields. Most getters read the edit maps without
    /// any device traffic, so they return what the last load or local change left there.
    /// </summary>
    public class KeyboardEntryR3 : ObrarixKeyboardApiR3, IDeviceEntry
    {
        /// <summary>
        /// Returns true once LoadProfile has succeeded. The constructor sets ProfilePath to an
        /// empty string, so a new object reports false.
        /// </summary>
        public bool IsEnable()
        {
            return ProfilePath == "" ? false : true;
        }





        #region メンバー変数

        public const int R3_KEY_CODE_NON = 0;
        public const int R3_KEY_CODE_FN = 4096;

        string ProfilePath;

        public string _ModelName;

        /// <summary>
        /// Holds one entry per profile keytop, in profile order. Device tables are indexed by each
        /// entry's Code minus 1, and the load, apply and send loops skip every entry that is not a
        /// Button.
        /// </summary>
        public KeytopEntry[] KeytopList;

        public string KeyboardType;

        /// <summary>
        /// Filled from the profile. Adjust_Profile_ByDeviceType_Keytop compares it with fixed codes
        /// to choose a reference image, and an unmatched value appends no file name to the resource
        /// path.
        /// </summary>
        public string _ProfileExt;

        /// <summary>
        /// KeytopFrame is the union of the Button frames, computed at the end of LoadProfile and
        /// starting from the first entry's first frame. CaseFrame comes unchanged from the
        /// profile's Offset string.
        /// </summary>
        public Rect KeytopFrame;
        public Rect CaseFrame;
        public Color CropFrameColor;
        public double CropFrameWidth;
        /// <summary>
        /// Both timings are parsed with int.Parse in LoadProfile, so a non-numeric profile value
        /// makes the whole load return BadParam.
        /// </summary>
        public int LedRainbowLoopTiming;
        public int LedShootingStarLoopTiming;

        public string _ModelNumber;
        public string _FirmwareVersion;
        public string _FirmwareVersionCompare;

        public bool StatusEnable;

        /// <summary>
        /// Decoded from the active scene's APC-mode byte by Update_ApcLevelWithScene and encoded
        /// back by R3_ApplyApcLevel. That method accepts Collective and Separate1..Separate4 and
        /// rejects any other item with BadParam.
        /// </summary>
        public LibParam.FunctionItem ApcFunction;
        public LibParam.ApcLevel ApcLevel;
        /// <summary>
        /// Tap times in milliseconds, one per APC plane. LoadDeviceParam_X1 fills them and
        /// R3_ApplyApcLevel writes them, both only while keyboardSupport_HoldSwap is set. The
        /// constructor zeroes all four.
        /// </summary>
        public int[] HoldSwapTapTime;
        public LibParam.FunctionItem LedFunction;
        public LibParam.LedBrightness LedBrightness;
        public LibParam.LedInterval LedShootingStarInterval;
        public LibParam.KeyLockFunction KeyLockEnable;
        public LibParam.KeyCodeChange DeviceKeyCodeChange;
        public Color IndicatorLedColor;
        public Dictionary<LibParam.FunctionItem, LibParam.ColorSelect> LedSelect;
        public Dictionary<LibParam.FunctionItem, Color> LedColor;

        /// <summary>
        /// Set by R3_AnalyzeDeviceInfo, it decides which ROM blocks LoadDeviceParam reads. Until
        /// analysis runs it holds None, and LoadDeviceParam then reads no ROM block at all.
        /// </summary>
        public R3_KeyboardSeries KeyboardSeries;
        public R3_KeyboardGx1Generation keyboardGx1Generation;
		/// <summary>
		/// These defaults describe a wired Japanese Windows full-size board. A successful model
		/// read in R3_AnalyzeDeviceInfo overwrites all of them, including the keytop and case
		/// colours.
		/// </summary>
		public R3_KeyboardConnectType keyboardConnectType = R3_KeyboardConnectType.Wired;
		public R3_KeyboardLanguagType keyboardLanguagType = R3_KeyboardLanguagType.Japanese;
		public R3_KeyboardTargetType keyboardTargetType = R3_KeyboardTargetType.Windows;
		public R3_KeyboardLayoutType keyboardLayoutType = R3_KeyboardLayoutType.JPFull;
		public R3_KeyboardTenkeyType keyboardTenkeyType = R3_KeyboardTenkeyType.Full;
		public ColorsRF keyboardKeytopColor = ColorsRF.White;
		public ColorsRF keyboardCaseColor = ColorsRF.White;

		/// <summary>
		/// Capability flags. ApcMode, TopPanelCustom, LedCcustom, Macro, DynamicToggleMode, Scene
		/// and KillSwitch2nd come from the model code in R3_AnalyzeDeviceInfo. ApcUserCustom,
		/// ShortcutKey, KillSwitchEdit, both 3rdGenAPC flags, HoldSwap and Shortcut16 are reset
		/// there and set again by LoadDeviceParam. Accessors such as the shortcut-key, user-APC and
		/// kill-switch calls return BadDevice while their flag is clear.
		/// </summary>
		public bool keyboardSupport_ApcMode;
		public bool keyboardSupport_ApcUserCustom;
		public bool keyboardSupport_TopPanelCustom;
		public bool keyboardSupport_ShortcutKey;
		public bool keyboardSupport_LedCcustom;
		public bool keyboardSupport_KillSwitchEdit;
		public bool keyboardSupport_3rdGenAPC;
		public bool keyboardSupport_3rdGenAPCdynamic;
		public bool keyboardSupport_Macro;
		public bool keyboardSupport_HoldSwap;
		public bool keyboardSupport_Shortcut16;
        public bool keyboardSupport_DynamicToggleMode;
        public bool keyboardSupport_ProximitySensor;
        public bool keyboardSupport_Scene;
        public bool keyboardSupport_KillSwitch2nd;

        /// <summary>
        /// Polling-rate baseline. LoadDeviceParam_X1 captures byte 7 of block 191 once for a GX1P,
        /// and R3_RegistSetting compares against it and raises keyboard_isPollingRateChanged when
        /// the byte differs.
        /// </summary>
        bool keyboard_isPollingRateRecorded;
        public bool keyboard_isPollingRateChanged;
        int keyboard_orgPollingRateValue;

        public bool FirmwareSupport_findDeviceOnly;

        /// <summary>
        /// Mirrors byte 0 of block 7. LoadDeviceParam_X1 sets it from the edit map, and
        /// Send_MacroSettings writes it back as 1 or 0.
        /// </summary>
        public bool MacroEnable;

        /// <summary>
        /// The sizes are block counts times 32 bytes: 192 ROM blocks give 6144 bytes, and 161 RAM
        /// blocks give 5152 bytes.
        /// </summary>
        public byte[] DefalutMemoryMapROM = new byte[6144];
		public byte[] DefalutMemoryMapRAM = new byte[5152];
		/// <summary>
		/// The edit maps receive every local change. The default maps mirror what the device last
		/// held, and blocks are sent only where the two differ.
		/// </summary>
		public byte[] EditMemoryMapROM = new byte[6144];
		public byte[] EditMemoryMapRAM = new byte[5152];

		/// <summary>
		/// Every device read and write moves one block of this many bytes. A map offset is
		/// therefore always block * 32 + byte, and a change anywhere in a block resends the whole
		/// block.
		/// </summary>
		const int R3_MEM_BLOCK_LEGTH = 32;
		const int R3_ROM_BLOCK_COUNT = 192;
		const int R3_RAM_BLOCK_COUNT = 161;
		const int R3_MACRO_BLOCK_COUNT = 4;
		const int R3_EFFECT_BLOCK_COUNT = 2;
		const int R3_ROM_BLOCK_APC_SUSTOM_CONTINUOUS = 4;
		const int R3_ROM_BLOCK_APC_SUSTOM_ACTUATION_POINT = 5;
		const int R3_ROM_BLOCK_APC_SUSTOM_SENSITIVITY = 6;
		const int R3_ROM_BLOCK_MACRO_SWITCH = 7;
		const int R3_ROM_BLOCK_MACRO_TABLE = 8;
		/// <summary>
		/// The default key-code sides start at blocks 4 and 12, the values of
		/// R3_KeymapSide.Default_Normal and Default_Function. R3_SetKeyCode and R3_ApplyKeyCode
		/// refuse those two sides.
		/// </summary>
		const int R3_ROM_BLOCK_DEFAULT_KEYCODE_NORMAL = 4;
		const int R3_ROM_BLOCK_DEFAULT_KEYCODE_FN = 12;
		const int R3_ROM_BLOCK_SHORTCUT_KEY = 45;
		const int R3_ROM_BLOCK_DYNAMIC_APC_1 = 46;
		const int R3_ROM_BLOCK_DYNAMIC_APC_2 = 47;
		const int R3_ROM_BLOCK_APC_MODE = 48;
		const int R3_ROM_BLOCK_KEYMAP_SURFACE = 49;
		const int R3_ROM_BLOCK_LED_BRIGHTNESS = 50;
		const int R3_ROM_BLOCK_LED_COLOR = 51;
		const int R3_ROM_BLOCK_ECO_MODE = 52;
		const int R3_ROM_BLOCK_SPACER_SETTING = 53;
		const int R3_ROM_BLOCK_ECO_MODE_CUSTOM = 54;
		/// <summary>
		/// Each per-key APC table is four blocks with one byte per key: 56..59 and 60..63 here, and
		/// 138..141 and 142..145 for the third-generation planes. For example, key code 40 uses
		/// byte 39, which is byte 7 of block 57.
		/// </summary>
		const int R3_ROM_BLOCK_APC_SEPARATE_1 = 56;
		const int R3_ROM_BLOCK_APC_SEPARATE_2 = 60;
		/// <summary>
		/// Each key-code table is eight blocks and matches the R3_KeymapSide values. A covers
		/// blocks 64..79, B 80..95, C 146..161 and D 162..177, and each is split into a normal half
		/// and a function half.
		/// </summary>
		const int R3_ROM_BLOCK_KEYCODE_A_NORMAL = 64;
		const int R3_ROM_BLOCK_KEYCODE_A_FUNCTION = 72;
		const int R3_ROM_BLOCK_KEYCODE_B_NORMAL = 80;
		const int R3_ROM_BLOCK_KEYCODE_B_FUNCTION = 88;
		const int R3_ROM_BLOCK_ILLUMI_BASIC = 96;
        const int R3_ROM_BLOCK_ILLUMI_LIGHT = 97;
        /// <summary>
        /// The lighting area is packed back to back: 16 blocks of four bytes per key from 98, four
        /// blocks of one byte per key from 114, six two-block effects from 118 to 129, and six
        /// one-block actions from 130 to 135.
        /// </summary>
        const int R3_ROM_BLOCK_KEY_EFFECT = 98;
		const int R3_ROM_BLOCK_KEY_ACTION = 114;
		const int R3_ROM_BLOCK_EFFECT_TABLE = 118;
		const int R3_ROM_BLOCK_ACTION_TABLE = 130;
		/// <summary>
		/// These are the third and fourth per-key bit planes, laid out like blocks 46 and 47:
		/// mash-assist bits in bytes 0..15 and hold-swap bits in bytes 16..31.
		/// </summary>
		const int R3_ROM_BLOCK_DYNAMIC_APC_3 = 136;
		const int R3_ROM_BLOCK_DYNAMIC_APC_4 = 137;
		const int R3_ROM_BLOCK_APC_SEPARATE_3 = 138;
		const int R3_ROM_BLOCK_APC_SEPARATE_4 = 142;
		const int R3_ROM_BLOCK_KEYCODE_C_NORMAL = 146;
		const int R3_ROM_BLOCK_KEYCODE_C_FUNCTION = 154;
		const int R3_ROM_BLOCK_KEYCODE_D_NORMAL = 162;
		const int R3_ROM_BLOCK_KEYCODE_D_FUNCTION = 170;
        /// <summary>
        /// This is the last of the 192 ROM blocks. On a GX1P its byte 7 holds the polling-rate bits
        /// that GX1_GetPollingRate reads.
        /// </summary>
        const int R3_ROM_BLOCK_BOOT_OPTIONS = 191;

        /// <summary>
        /// RAM blocks 128..143 hold 128 four-byte key counters. R3_ReadKeyStatus reads RAM blocks
        /// one per call and uses its keyCode as the block number.
        /// </summary>
        const int R3_RAM_BLOCK_KEY_COUNT = 128;
		/// <summary>
		/// These are the last four of the 161 RAM blocks (0..160): supported functions, slot
		/// pairing, battery level and last connected slot, each read by its own R3_ getter.
		/// </summary>
		const int R3_RAM_BLOCK_SUPPORTED_FUNC_INFO = 157;
		const int R3_RAM_BLOCK_SLOT_PAIRING = 158;
		const int R3_RAM_BLOCK_BATTERY_REMAIN = 159;
		const int R3_RAM_BLOCK_SLOT_LAST_CONECTED = 160;

		/// <summary>
		/// Masks for byte 0 of the supported-function block returned by
		/// R3_GetSupportedFunctionInfo. LoadDeviceParam turns the matching bits into
		/// keyboardSupport_ flags.
		/// </summary>
		public const int R3_FUNC_SUPPORT_ECO_MODE_CUSTMIZE = (1 << 0);
		public const int R3_FUNC_SUPPORT_SHORTCUT_KEY = (1 << 1);
		public const int R3_FUNC_SUPPORT_APC_USER_CUSTOM = (1 << 2);
		public const int R3_FUNC_SUPPORT_KILL_SWITCH_EDIT = (1 << 3);
		public const int R3_FUNC_SUPPORT_3RD_GEN_APC = (1 << 4);
		public const int R3_FUNC_SUPPORT_3RD_GEN_APC_DYNAMIC = (1 << 5);
		public const int R3_FUNC_SUPPORT_HOLD_SWAP = (1 << 6);
		public const int R3_FUNC_SUPPORT_SHORTCUT_16 = (1 << 7);

		public const int R3_USAGE_MACRO_M0 = 4288;
		/// <summary>
		/// Each macro takes four blocks starting at block 8, so the eight macros fill blocks 8..39.
		/// With the switch in block 7, that is the 7..39 range LoadDeviceParam reads for
		/// macro-capable R3-family boards.
		/// </summary>
		public const int R3_MAX_MACRO_COUNT = 8;
		/// <summary>
		/// 48 words make 96 bytes, which are the three blocks after a macro's name block.
		/// </summary>
		public const int R3_MAX_MACRO_ARRAY_COUNT = 48;
		public const int R3_MAX_EFFECT_GRADATION_COUNT = 10;
		/// <summary>
		/// Six effects of two blocks fill 118..129, and six one-block actions fill 130..135.
		/// </summary>
		public const int R3_MAX_EFFECT_COUNT = 6;
		public const int R3_MAX_ACTION_COUNT = 6;
		/// <summary>
		/// Sixteen user APC entries fill one block each: two bytes per entry in blocks 4 and 6, and
		/// one big-endian word per entry in block 5.
		/// </summary>
		public const int R3_APC_USER_CUSTOM_COUNT = 16;
		public const int R3_HOLDSWAP_MIN_TAPTIME = 100;
		public const int R3_HOLDSWAP_MAX_TAPTIME = 2500;

		public const int R3_USAGE_SHORTCUT_KEY0 = 4320;
		/// <summary>
		/// Sixteen shortcut keys of two bytes each (modifier, key code) fill block 45 exactly, so
		/// key 15 uses bytes 30 and 31.
		/// </summary>
		public const int R3_USAGE_SHORTCUT_KEY_COUNT = 16;

        public const int R3_BATTEY_INFO_MEM_LENGTH_DEFAULT = 1;
        public const int R3_BATTEY_INFO_MEM_LENGTH_C1 = 14;

        /// <summary>
        /// Cached lighting settings. LoadDeviceParam_X1 fills them from blocks 96 and 97, and the
        /// Send_Illumi methods write them back as they stand.
        /// </summary>
        public X1_IllumiBrightness IllumiBrightness;
        public bool CapsLockKeyLink, ScrollLockKeyLink;
        bool NumLockKeyLink;
        public int IdleEnterTime;
        public Color CapsLockColor = Colors.Red;
        public Color ScrollLockColor = Colors.Red;
        public X1_IllumiPattern IllumiPowerOnEffect = X1_IllumiPattern.Pattern1;
        public X1_IllumiEffect NormalMode = X1_IllumiEffect.RainbowWave;
        public X1_IllumiEffect IdleMode = X1_IllumiEffect.OFF;


        bool _isBusy;
        /// <summary>
        /// Parsed view of one RAM block from R3_ReadKeyStatus. The eight thresholds cover bytes
        /// 8..23, so bytes 24..31 of the block are not parsed.
        /// </summary>
        public class R3_KeyStatus
        {
            public UInt32 status;
            public UInt32 is_lock;
            public UInt16 RawData;
            public UInt16 Minimum;
            public UInt16 Maximum;
            public UInt16[] Thresh = new UInt16[8];
        }

        bool _isStatusEnable;

        /// <summary>
        /// Macro record as stored in four ROM blocks. NextMacro and LoopMode are single bytes on
        /// the device, so values above 255 keep only their low eight bits when written. Names keep
        /// at most 16 ASCII characters.
        /// </summary>
        public class MacroParam
        {
            public string Name;
            public UInt16[] MacroArray;
            public int NextMacro;
            public int LoopMode;
        }

        /// <summary>
        /// Effect record read from two ROM blocks. On read both arrays get ten slots, and only the
        /// first gradCount are filled. Speed, size and gradCount are single bytes on the device.
        /// </summary>
        public class EffectParam
        {
            public string Name;
            public X1_IllumiEffectType Type;
            public int Speed;
            public int Size;
            public int gradCount;
            public byte[] gradPosition;
            public Color[] gradColor;
        }
        /// <summary>
        /// Action record read from one ROM block. Only Fade and Line survive a write and a read
        /// back unchanged; every other Type comes back as Fade.
        /// </summary>
        public class ActionParam
        {
            public string Name;
            public X1_IllumiEffectType Type;
            public int Speed;
            public Color Color;
        }

        #endregion

        /// <summary>
        /// Leaves the object without a profile (empty ProfilePath, no keytops), with zeroed tap
        /// times and seeded LED dictionaries. The byte maps come from field initialisers and stay
        /// zero until LoadDeviceParam or a block refresh fills them.
        /// </summary>
        public KeyboardEntryR3()
        {

            this.ProfilePath = "";
            this._ProfileExt = "";
            KeytopList = new KeytopEntry[0];
            ApcLevel = LibParam.ApcLevel.None;
            HoldSwapTapTime = new int[4];
            for (var i = 0; i < HoldSwapTapTime.Length; i++)
            {
                HoldSwapTapTime[i] = 0;
            }
            LedBrightness = LibParam.LedBrightness.Level1;
            LedShootingStarInterval = LibParam.LedInterval.Level5;
            IndicatorLedColor = Color.FromArgb(0, 0, 0, 0);

            LedSelect = new Dictionary<LibParam.FunctionItem, LibParam.ColorSelect>();
            LedSelect[LibParam.FunctionItem.UserSetting] = LibParam.ColorSelect.UserSetting1;
            LedSelect[LibParam.FunctionItem.PressedKeyLighting] = LibParam.ColorSelect.DirectSelect;
            LedSelect[LibParam.FunctionItem.PressedKeyLightingWithBL] = LibParam.ColorSelect.DirectSelect;
            LedSelect[LibParam.FunctionItem.ShootingStar] = LibParam.ColorSelect.DirectSelect;

            LedColor = new Dictionary<LibParam.FunctionItem, Color>();
            LedColor[LibParam.FunctionItem.PressedKeyLighting] = Colors.Black;
            LedColor[LibParam.FunctionItem.PressedKeyLightingWithBL] = Colors.Black;
            LedColor[LibParam.FunctionItem.ShootingStar] = Colors.Black;
        }

        #region 共通プライベートメソッド

        /// <summary>
        /// The match is case-insensitive against Key names. Enum.GetValues returns aliased names in
        /// value order, so the first match wins. An empty or null string gives Key.None.
        /// </summary>
        private Key toVkCode(String vkString)
        {
            Key vkCode = Key.None;

            if (vkString != null && vkString != "")
            {
                foreach (Key vk in Enum.GetValues(typeof(Key)))
                {
                    if (String.Compare(vk.ToString(), vkString, true) == 0)
                    {
                        vkCode = vk;
                        break;
                    }
                }
            }
            return vkCode;
        }

        /// <summary>
        /// Parses the profile at path into model fields and KeytopList, closes small gaps between
        /// neighbouring frames and computes KeytopFrame. Any exception in that work becomes
        /// BadParam, for example a short comma list, a bad number or a rejected key code. Fields
        /// assigned before the failure keep their new values, and KeytopList may hold a partly
        /// filled array.
        /// </summary>
        public LibParam.AppError LoadProfile(string path)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;
            KeyboardProfile entry = null;

            // A load error from LibUtil.LoadProfile is returned as is. No profile field changes,
            // and ProfilePath is cleared below.
            ret = LibUtil.LoadProfile<KeyboardProfile>(path, out entry);
            if (ret == LibParam.AppError.NoError)
            {
                try
                {
                    //プロファイルデータをメンバー変数へ格納
                    this.ModelName = entry.Name;

                    this.KeyboardType = entry.KeyboardType;
                    this._ProfileExt = entry.ProfileExt;

                    // CropFrameStyle is "colour,width". Fewer than two parts throws and ends as
                    // BadParam.
                    string[] cropFrameStyle = entry.CropFrameStyle.Split(',');
                    this.CropFrameColor = LibUtil.StrToColorArgb(cropFrameStyle[0]);
                    this.CropFrameWidth = LibUtil.DoubleParse(cropFrameStyle[1]);

                    this.LedRainbowLoopTiming = int.Parse(entry.LedRainbowLoopTiming);
                    this.LedShootingStarLoopTiming = int.Parse(entry.LedShootingStarLoopTiming);

                    // Offset gives x, y, width and height of the case outline, in the same units
                    // as the key rectangles.
                    string[] Offset = entry.Offset.Split(',');
                    this.CaseFrame = new Rect(
                        LibUtil.DoubleParse(Offset[0]),
                        LibUtil.DoubleParse(Offset[1]),
                        LibUtil.DoubleParse(Offset[2]),
                        LibUtil.DoubleParse(Offset[3]));

                    this.KeytopList = new KeytopEntry[entry.KeytopList.Count()];

                    for (int i = 0; i < entry.KeytopList.Count(); i++)
                    {
                        // Codes must be 0..127 to index the 128-entry device tables, except 255,
                        // which is accepted. Anything else throws, and the throw becomes BadParam.
                        if (0 > entry.KeytopList[i].Code || 127 < entry.KeytopList[i].Code)
                        {
                            if (entry.KeytopList[i].Code != byte.MaxValue)
                            {
                                throw new InvalidOperationException("Bad Param.");
                            }
                        }
                        // The type is compared by name. Only an entry whose Type text is exactly
                        // "LedIndicator" becomes an indicator; every other entry, whatever its
                        // type, becomes a Button.
                        LibParam.KeytopEntryType Type = (LibParam.KeytopEntryType.LedIndicator.ToString().Equals(entry.KeytopList[i].Type.ToString())) ? LibParam.KeytopEntryType.LedIndicator : LibParam.KeytopEntryType.Button;

                        string[] Keytop = entry.KeytopList[i].Keytop.Split(',');

                        // The string holds groups of four numbers (x, y, width, height). A
                        // trailing partial group is ignored.
                        Rect[] KeytopArray = new Rect[Keytop.Count() / 4];
                        for (int k = 0; k < KeytopArray.Count(); k++)
                        {
                            double x = LibUtil.DoubleParse(Keytop[k * 4]);
                            double y = LibUtil.DoubleParse(Keytop[k * 4 + 1]);
                            double width = LibUtil.DoubleParse(Keytop[k * 4 + 2]);
                            double height = LibUtil.DoubleParse(Keytop[k * 4 + 3]);
                            KeytopArray[k] = new Rect(x, y, width, height);
                        }
                        // KeyFrame follows the same groups-of-four rule and becomes the
                        // pressed-state rectangles passed to the KeytopEntry.
                        string[] KeyFrame = entry.KeytopList[i].KeyFrame.Split(',');

                        Rect[] Pressed = new Rect[KeyFrame.Count() / 4];
                        for (int k = 0; k < Pressed.Count(); k++)
                        {
                            double x = LibUtil.DoubleParse(KeyFrame[k * 4]);
                            double y = LibUtil.DoubleParse(KeyFrame[k * 4 + 1]);
                            double width = LibUtil.DoubleParse(KeyFrame[k * 4 + 2]);
                            double height = LibUtil.DoubleParse(KeyFrame[k * 4 + 3]);
                            Pressed[k] = new Rect(x, y, width, height);
                        }
                        // LedFrame is optional and gives Rect.Empty when absent. When present it
                        // needs at least four numbers, and only the first four are used.
                        Rect Indicator = Rect.Empty;
                        if (entry.KeytopList[i].LedFrame != null)
                        {
                            string[] ledFrame = entry.KeytopList[i].LedFrame.Split(',');
                            double x = LibUtil.DoubleParse(ledFrame[0]);
                            double y = LibUtil.DoubleParse(ledFrame[1]);
                            double width = LibUtil.DoubleParse(ledFrame[2]);
                            double height = LibUtil.DoubleParse(ledFrame[3]);
                            Indicator = new Rect(x, y, width, height);
                        }

                        // An unknown or empty key name gives Key.None instead of failing the load.
                        Key VKCode = toVkCode(entry.KeytopList[i].VKCode);

                        //名称の代替文字を元に戻す
                        entry.KeytopList[i].Name = Uri.UnescapeDataString(entry.KeytopList[i].Name);

                        this.KeytopList[i] = new KeytopEntry(
                            Type,
                            entry.KeytopList[i].Name,
                            entry.KeytopList[i].Code,
                            VKCode,
                            entry.KeytopList[i].Group,
                            KeytopArray,
                            Pressed,
                            Indicator
                            );
                    }
                    if (ret == LibParam.AppError.NoError)
                    {
                        // Gaps are closed before KeytopFrame is built, so the union already
                        // includes the widened frames.
                        AdjustKeboadFrame();
                        // An empty key list throws here, and the catch turns that into BadParam.
                        this.KeytopFrame = KeytopList[0].Frame[0];
                        for (int i = 0; i < this.KeytopList.Count(); i++)
                        {
                            if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                            {
                                // Rect.Union changes the field in place, so KeytopFrame grows to
                                // cover each Button's frames. Its starting rectangle is the first
                                // entry's first frame, even when that entry is an LED indicator.
                                this.KeytopFrame.Union(LibUtil.UnionRect(ref this.KeytopList[i].Frame));
                            }
                        }
                    }
                }


                catch
                {
                    ret = LibParam.AppError.BadParam;
                }
            }
            // The path is kept only on success. IsEnable reports false after any failed load.
            this.ProfilePath = (ret == LibParam.AppError.NoError) ? path : "";
            return ret;
        }

        /// <summary>
        /// This closes a small gap by moving both edges to its midpoint. For example, right 100 and
        /// left 104 both become 102. Every frame sharing either exact edge moves.
        /// </summary>
        void AdjustKeboadFrame_SubW(double right, double left)
        {
            double diff = left - right;
            double newRight = right + diff / 2;
            double newLeft = left - diff / 2;
            for (int i = 0; i < KeytopList.Count(); i++)
            {
                for (int k = 0; k < KeytopList[i].Frame.Count(); k++)
                {
                    // Edges are matched by exact double equality. After one call both edges sit at
                    // the midpoint, so a later comparison of the same pair finds a gap of 0 and
                    // changes nothing.
                    if (KeytopList[i].Frame[k].Right == right)
                    {
                        KeytopList[i].Frame[k].Width = newRight - KeytopList[i].Frame[k].X;
                    }
                    if (KeytopList[i].Frame[k].X == left)
                    {
                        // Moving the left edge keeps the frame's right edge fixed. For example,
                        // with left 104 and a frame spanning 104..124, the width becomes 22 and X
                        // becomes 102.
                        KeytopList[i].Frame[k].Width = KeytopList[i].Frame[k].Right - newLeft;
                        KeytopList[i].Frame[k].X = newLeft;
                    }
                }
            }
        }
        /// <summary>
        /// Vertical counterpart of AdjustKeboadFrame_SubW: every frame with exactly this bottom or
        /// this top moves to the midpoint. For example, bottom 50 and top 53 both become 51.5, and
        /// a frame from 53 to 70 becomes 51.5 to 70.
        /// </summary>
        void AdjustKeboadFrame_SubH(double bottom, double top)
        {
            double diff = top - bottom;
            double newBottom = bottom + diff / 2;
            double newTop = top - diff / 2;
            for (int i = 0; i < KeytopList.Count(); i++)
            {
                for (int k = 0; k < KeytopList[i].Frame.Count(); k++)
                {
                    if (KeytopList[i].Frame[k].Bottom == bottom)
                    {
                        KeytopList[i].Frame[k].Height = newBottom - KeytopList[i].Frame[k].Y;
                    }
                    if (KeytopList[i].Frame[k].Y == top)
                    {
                        KeytopList[i].Frame[k].Height = KeytopList[i].Frame[k].Bottom - newTop;
                        KeytopList[i].Frame[k].Y = newTop;
                    }
                }
            }
        }

        /// <summary>
        /// Compares every Button frame with every Button frame, itself included, so the work grows
        /// with the square of the frame count. A frame compared with itself gives a negative gap
        /// and is never changed.
        /// </summary>
        void AdjustKeboadFrame()
        {
            for (int i = 0; i < KeytopList.Count(); i++)
            {
                if (KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                {
                    for (int k = 0; k < KeytopList[i].Frame.Count(); k++)
                    {
                        for (int r = 0; r < KeytopList.Count(); r++)
                        {
                            if (KeytopList[r].Type == LibParam.KeytopEntryType.Button)
                            {
                                for (int m = 0; m < KeytopList[r].Frame.Count(); m++)
                                {
                                    double diff;
                                    diff = KeytopList[r].Frame[m].X - KeytopList[i].Frame[k].Right;
                                    // Only gaps strictly between 0 and 6 units are closed, and
                                    // only when the neighbour overlaps vertically. Touching or
                                    // overlapping frames are left alone.
                                    if (diff > 0 && diff < 6)
                                    {
                                        // The neighbour must contain this frame's top or its
                                        // bottom. A neighbour lying strictly inside this frame's
                                        // vertical span does not count: a frame from 0 to 40
                                        // beside one from 10 to 30 is left alone.
                                        if (KeytopList[r].Frame[m].Y <= KeytopList[i].Frame[k].Y && KeytopList[i].Frame[k].Y < KeytopList[r].Frame[m].Bottom ||
                                            KeytopList[r].Frame[m].Y <= KeytopList[i].Frame[k].Bottom && KeytopList[i].Frame[k].Bottom < KeytopList[r].Frame[m].Bottom)
                                        {
                                            AdjustKeboadFrame_SubW(KeytopList[i].Frame[k].Right, KeytopList[r].Frame[m].X);
                                        }
                                    }

                                    diff = KeytopList[r].Frame[m].Y - KeytopList[i].Frame[k].Bottom;
                                    // This is the vertical counterpart of the check above: gaps
                                    // strictly between 0 and 6 units, with horizontal overlap.
                                    if (diff > 0 && diff < 6)
                                    {
                                        // The same containment rule applies horizontally: the
                                        // neighbour below must contain this frame's left or right
                                        // edge.
                                        if (KeytopList[r].Frame[m].X <= KeytopList[i].Frame[k].X && KeytopList[i].Frame[k].X < KeytopList[r].Frame[m].Right ||
                                            KeytopList[r].Frame[m].X <= KeytopList[i].Frame[k].Right && KeytopList[i].Frame[k].Right < KeytopList[r].Frame[m].Right)
                                        {
                                            AdjustKeboadFrame_SubH(KeytopList[i].Frame[k].Bottom, KeytopList[r].Frame[m].Y);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion





        #region パブリックメソッド

        #region デバイス共通

        /// <summary>
        /// デバイスの機種情報をデバイスから受信し、解析する。
        /// </summary>
        /// <returns>通信結果。</returns>
        public LibParam.AppError R3_AnalyzeDeviceInfo()
        {
            // Reads ROM block 0 fresh from the device and decodes it. If the read fails, every
            // series, layout, colour and support field keeps its previous value and the error is
            // returned.
            string infoString;
            // Passing true re-reads block 0 into both the default and the edit map before the
            // string is built.
            LibParam.AppError result = R3_GetInfo(R3_FirmwareInfo.ModelNumber, out infoString, true);
            if (result == LibParam.AppError.NoError)
            {
                // Characters 6..7 are the option byte and 8..9 the support-colour byte. Both are
                // hex, as built by R3_GetInfo.
                int option = Convert.ToInt32(infoString.Substring(6, 2), 16);
                int supportColor = Convert.ToInt32(infoString.Substring(8, 2), 16);

                // The first six characters are the model code. Its individual character positions
                // decide the series, generation, connection and layout below.
                infoString = infoString.Substring(0, 6);
                infoString = infoString.Trim();
                infoString = infoString.ToUpper();
                // The checks are ordered, so earlier ones win. For example, a code with 'S' at
                // position 2 is R3S, even if it starts with 'C'.
                KeyboardSeries = (infoString[0] == 'X') ? R3_KeyboardSeries.X1 :
                    (infoString[2] == 'S') ? R3_KeyboardSeries.R3S :
                    (infoString[0] == 'C') ? R3_KeyboardSeries.C1 :
                    (infoString[0] == 'T') ? R3_KeyboardSeries.T1 :
                    (infoString[1] == '4') ? R3_KeyboardSeries.R4 : R3_KeyboardSeries.R3;


                // Only X1 boards have a generation: 'P' at position 2 gives GX1P and anything else
                // gives GX1. Every other series gets None.
                keyboardGx1Generation = (KeyboardSeries == R3_KeyboardSeries.X1) ?
                    ((infoString[2] == 'P') ? R3_KeyboardGx1Generation.GX1P : R3_KeyboardGx1Generation.GX1)
                    : R3_KeyboardGx1Generation.None;


                // Position 2 also gives the connection: 'S' or 'U' means wired and 'H' means
                // hybrid. Any other letter gives None, so an X1 code with 'P' there is GX1P with
                // connection None.
                keyboardConnectType = (infoString[2] == 'S') ? R3_KeyboardConnectType.Wired :
                    (infoString[2] == 'H') ? R3_KeyboardConnectType.Hybrid :
                    ((infoString[2] == 'U') ? R3_KeyboardConnectType.Wired : R3_KeyboardConnectType.None);
                // Position 3 is one letter that sets language, target, layout and ten-key type
                // together. For 'E' these are Japanese, Mac, JPMacFull and Full; 'X' gives
                // language None and ten-key type TenKey.
                keyboardLanguagType = (infoString[3] == 'A' || infoString[3] == 'C' || infoString[3] == 'E' || infoString[3] == 'G' || infoString[3] == 'I' || infoString[3] == 'J') ? R3_KeyboardLanguagType.Japanese :
                    (infoString[3] == 'X') ? R3_KeyboardLanguagType.None : R3_KeyboardLanguagType.English;
                keyboardTargetType = (infoString[3] == 'E' || infoString[3] == 'F' || infoString[3] == 'G' || infoString[3] == 'H') ? R3_KeyboardTargetType.Mac : R3_KeyboardTargetType.Windows;
                // Letters 'A'..'K' map to layout 1..11 in order. For example, 'C' gives JPTKL (3).
                // Any letter after 'K' gives TenKey, and anything before 'A' gives None.
                keyboardLayoutType = ('A' <= infoString[3] && infoString[3] <= 'K') ? (R3_KeyboardLayoutType)(infoString[3] - 'A' + 1) : ('A' <= infoString[3]) ? R3_KeyboardLayoutType.TenKey : R3_KeyboardLayoutType.None;
                keyboardTenkeyType = (infoString[3] == 'A' || infoString[3] == 'B' || infoString[3] == 'E' || infoString[3] == 'F' || infoString[3] == 'I') ? R3_KeyboardTenkeyType.Full :
                    (infoString[3] == 'J' || infoString[3] == 'K') ? R3_KeyboardTenkeyType.Compact :
                    (infoString[3] == 'X') ? R3_KeyboardTenkeyType.TenKey : R3_KeyboardTenkeyType.TenKeyLess;

                keyboardSupport_ApcMode = ((option & 0x010) == 0x010);
                // A hybrid R4 always supports APC mode, whatever the option bit says.
                keyboardSupport_ApcMode = ((KeyboardSeries == R3_KeyboardSeries.R4) && (keyboardConnectType == R3_KeyboardConnectType.Hybrid)) ? true : keyboardSupport_ApcMode;
                // The low nibble of the option byte is the keytop colour, and the low five bits of
                // the support byte are the case colour. Codes not in the lists below fall back to
                // 0, which is Black.
                keyboardKeytopColor = (ColorsRF)(option & 0x0F);
                keyboardCaseColor = (ColorsRF)(supportColor & 0x1F);

                // Navy (0x04) is absent from both colour lists, so a device reporting it shows as
                // Black. Case codes 0x10..0x1F, which the five-bit mask allows, also become Black.
                keyboardKeytopColor = (keyboardKeytopColor == ColorsRF.White ||
                    keyboardKeytopColor == ColorsRF.Gray ||
                    keyboardKeytopColor == ColorsRF.Ivory ||
                    keyboardKeytopColor == ColorsRF.BlueGray ||
                    keyboardKeytopColor == ColorsRF.Brown ||
                    keyboardKeytopColor == ColorsRF.CollaboCU ||
                    keyboardKeytopColor == ColorsRF.CollaboCM ||
                    keyboardKeytopColor == ColorsRF.CollaboCSB ||
                    keyboardKeytopColor == ColorsRF.CollaboCLD ||
                    keyboardKeytopColor == ColorsRF.CollaboCNT ||
                    keyboardKeytopColor == ColorsRF.CollaboGMCCSZ ||
                    keyboardKeytopColor == ColorsRF.CollaboGMZGHS ||
                    keyboardKeytopColor == ColorsRF.CollaboGMCCNU ||
                    keyboardKeytopColor == ColorsRF.CollaboGMZGZG) ? keyboardKeytopColor : 0;

                keyboardCaseColor = (keyboardCaseColor == ColorsRF.White ||
                    keyboardCaseColor == ColorsRF.Gray ||
                    keyboardCaseColor == ColorsRF.Ivory ||
                    keyboardCaseColor == ColorsRF.BlueGray ||
                    keyboardCaseColor == ColorsRF.Brown ||
                    keyboardCaseColor == ColorsRF.CollaboCU ||
                    keyboardCaseColor == ColorsRF.CollaboCM ||
                    keyboardCaseColor == ColorsRF.CollaboCSB ||
                    keyboardCaseColor == ColorsRF.CollaboCLD ||
                    keyboardCaseColor == ColorsRF.CollaboCNT ||
                    keyboardCaseColor == ColorsRF.CollaboGMCCSZ ||
                    keyboardCaseColor == ColorsRF.CollaboGMZGHS ||
                    keyboardCaseColor == ColorsRF.CollaboGMCCNU ||
                    keyboardCaseColor == ColorsRF.CollaboGMZGZG) ? keyboardCaseColor : 0;

                // Only the R3 series has a customisable top panel.
                keyboardSupport_TopPanelCustom = (KeyboardSeries == R3_KeyboardSeries.R3);
                // R4 always has LED customisation. Any other board must be wired and not C1, T1 or
                // X1, which leaves wired R3 and R3S.
                keyboardSupport_LedCcustom = (KeyboardSeries == R3_KeyboardSeries.R4 || (keyboardConnectType == R3_KeyboardConnectType.Wired && KeyboardSeries != R3_KeyboardSeries.C1 && KeyboardSeries != R3_KeyboardSeries.T1 && KeyboardSeries != R3_KeyboardSeries.X1)) ? true : false;

                // This is false only when bit 0x80 of the support byte is clear and the firmware
                // version does not start with 'B'.
                FirmwareSupport_findDeviceOnly = ((supportColor & 0x80) == 0 && this.FirmwareVersion[0] != 'B') ? false : true;

                // Macros are supported on X1, T1 and R4 only. Within the R3-family branch of
                // LoadDeviceParam, this flag is what lets R4 read blocks 7..39.
                keyboardSupport_Macro = (KeyboardSeries == R3_KeyboardSeries.X1 || KeyboardSeries == R3_KeyboardSeries.T1 || KeyboardSeries == R3_KeyboardSeries.R4) ? true : false;
                keyboardSupport_DynamicToggleMode = false;

                // A newly analysed board starts at scene 0. LoadDeviceParam reads the real scene
                // once the maps are filled.
                this.mScene = 0;
                keyboardSupport_Scene = keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P;
                keyboardSupport_KillSwitch2nd = keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P;

                // These flags are reset here and set again by LoadDeviceParam from the device's
                // function-info bits.
                keyboardSupport_ApcUserCustom = false;
                keyboardSupport_ShortcutKey = false;
                keyboardSupport_KillSwitchEdit = false;
                keyboardSupport_3rdGenAPC = false;
                keyboardSupport_3rdGenAPCdynamic = false;
                keyboardSupport_HoldSwap = false;
                keyboardSupport_Shortcut16 = false;
                // C1 reports 14 bytes of battery information, and every other series reports one.
                R3Api_batteryInfoMemoryLength = (KeyboardSeries == R3_KeyboardSeries.C1) ? R3_BATTEY_INFO_MEM_LENGTH_C1 : R3_BATTEY_INFO_MEM_LENGTH_DEFAULT;

            }
            return result;
        }

        /// <summary>
        /// デバイスパスに該当するデバイスを開く。
        /// </summary>
        /// <param name="path">デバイスパス。</param>
        /// <returns>0 を指定すると、指定されたデバイスパスのデバイスを開くのに成功した。
        /// ただし、機種が異なる場合は、この状態でどの機種とも一致しない値を表示される。</returns>
        /// <returns>−1 を指定すると、指定されたデバイスパスが間違っているか、またはデバイスの準備が出来ていない。</returns>
        /// <returns>−2 を指定すると、デバイスの動作状態に異常が発生した。</returns>
        /// <returns>−3 を指定すると、ファームウェアの更新に伴い機器の再接続が必要。</returns>
        public LibParam.AppError Open(string path)
        {
            // Opens the device, then reads and decodes its model information. CMD_GetDeviceInfo
            // fills FirmwareVersion, which R3_AnalyzeDeviceInfo reads, so analysis runs only after
            // that call succeeds.
            LibParam.AppError result = LibParam.AppError.NoError;
            result = base.RkOpen(path);

            // Device info is still read after AbortFirmwareUpdate. A failure there replaces the
            // open result.
            if (result == LibParam.AppError.NoError || result == LibParam.AppError.AbortFirmwareUpdate)
            {
                // 機種情報解析
                LibParam.AppError result2 = CMD_GetDeviceInfo(out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);
                if (result2 == LibParam.AppError.NoError)
                {
                    R3_AnalyzeDeviceInfo();
                }
                result = (result2 != LibParam.AppError.NoError) ? result2 : result;
            }
            return result;
        }

        /// <summary>
        /// 関連プロセスの終了
        /// </summary>
        /// <param name=" ">なし</param>
        /// <returns></returns>       
        public LibParam.AppError Close()
        {
            // Closes through RkClose only. The byte maps, KeytopList and decoded fields are left
            // as they are.
            return RkClose();
        }

        /// <summary>
        /// ファームウェア更新の機種確認
        /// </summary>
        /// <param name=" ">なし</param>
        /// <returns></returns>       
        public LibParam.AppError GetDeviceInfo(string path)
        {
            // Fills the three version strings for the given path. Unlike Open, it does not call
            // R3_AnalyzeDeviceInfo, so the series and support fields keep their previous values.
            return RkGetKeyBoardInfo(path, out _ModelNumber, out _FirmwareVersion, out _FirmwareVersionCompare);
        }

        public LibParam.AppError LoadDeviceStatus(DeviceParamPart param, out Boolean changed)
        {
            int result = 0;

            changed = false;
            return (LibParam.AppError)result;
        }

        /// <summary>
        /// Rebuilds the cached device state. It resets per-key data, refreshes the support flags,
        /// clears the maps and re-reads the ROM blocks this series uses, then derives the scene,
        /// APC levels and key codes and hands over to LoadDeviceParam_X1. It needs KeytopList from
        /// LoadProfile and the series fields from R3_AnalyzeDeviceInfo. The RAM maps end this call
        /// zeroed.
        /// </summary>
        public LibParam.AppError LoadDeviceParam()
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            if (result == LibParam.AppError.NoError)
            {
                // Keys are reset first so that values from a previous device do not survive. APC
                // levels are refilled below, while Lock and UserColor keep these reset values.
                for (int i = 0; i < KeytopList.Count(); i++)
                {
                    KeytopList[i].ApcLevel[0] = LibParam.ApcLevel.None;
                    KeytopList[i].ApcLevel[1] = LibParam.ApcLevel.None;
                    KeytopList[i].Lock = LibParam.KeytopLock.Unlock;
                    for (int k = 0; k < KeytopList[i].UserColor.Count(); k++)
                    {
                        KeytopList[i].UserColor[k] = Color.FromArgb(0, 0, 0, 0);
                    }
                }
            }

            // If the function-info read fails, all seven flags stay false and the blocks that
            // depend on them are skipped in the loop below.
            keyboardSupport_ApcUserCustom = false;
            keyboardSupport_ShortcutKey = false;
            keyboardSupport_KillSwitchEdit = false;
            keyboardSupport_3rdGenAPC = false;
            keyboardSupport_3rdGenAPCdynamic = false;
            keyboardSupport_HoldSwap = false;
            keyboardSupport_Shortcut16 = false;

            byte[] functionInfo;
            if(this.R3_GetSupportedFunctionInfo(out functionInfo) == LibParam.AppError.NoError)
            {
                keyboardSupport_ApcUserCustom = ((functionInfo[0] & R3_FUNC_SUPPORT_APC_USER_CUSTOM) != 0);
                keyboardSupport_ShortcutKey = ((functionInfo[0] & R3_FUNC_SUPPORT_SHORTCUT_KEY) != 0);
                keyboardSupport_KillSwitchEdit = ((functionInfo[0] & R3_FUNC_SUPPORT_KILL_SWITCH_EDIT) != 0);
                keyboardSupport_3rdGenAPC = ((functionInfo[0] & R3_FUNC_SUPPORT_3RD_GEN_APC) != 0);
                keyboardSupport_3rdGenAPCdynamic = ((functionInfo[0] & R3_FUNC_SUPPORT_3RD_GEN_APC_DYNAMIC) != 0);
                keyboardSupport_HoldSwap = false;
                keyboardSupport_Shortcut16 = ((functionInfo[0] & R3_FUNC_SUPPORT_SHORTCUT_16) != 0);

                // On this generation, user APC and kill-switch editing are forced on, whatever the
                // bits report.
                keyboardSupport_ApcUserCustom = (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P) ? true : keyboardSupport_ApcUserCustom;
                keyboardSupport_KillSwitchEdit = (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P) ? true : keyboardSupport_KillSwitchEdit;
            }

            // All four maps are cleared first. Blocks skipped by the loop below therefore stay
            // zero instead of holding data from a previously opened device.
            Array.Clear(DefalutMemoryMapROM, 0, DefalutMemoryMapROM.Length);
			Array.Clear(DefalutMemoryMapRAM, 0, DefalutMemoryMapRAM.Length);
			Array.Clear(EditMemoryMapROM, 0, EditMemoryMapROM.Length);
			Array.Clear(EditMemoryMapRAM, 0, EditMemoryMapRAM.Length);

			// Blocks are read only if the series and the supported-function flags allow them. The
			// first condition in each branch re-admits optional blocks, and the second skips the
			// rest of that range. Any other series reads nothing. The loop stops at the first
			// failed read.
			for (int i = 0; result == LibParam.AppError.NoError && i < R3_ROM_BLOCK_COUNT; i++)
			{
                // For X1, blocks 50..52 and 54 are never read. A GX1P reads 136..177, while other
                // X1 boards skip everything from 136 to 189, including the C and D key-code
                // tables.
                if (KeyboardSeries == R3_KeyboardSeries.X1)
                {
                    if ((keyboardSupport_ApcUserCustom && ((4 <= i) && (i <= 6))) ||
                        (keyboardSupport_ShortcutKey && (i == R3_ROM_BLOCK_SHORTCUT_KEY)) ||
                        ((keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P) && (R3_ROM_BLOCK_DYNAMIC_APC_3 <= i && i <= 177)) ||
                        false)
                    {}
                    else if (((4 <= i) && (i <= 6)) ||
                            (i == R3_ROM_BLOCK_SHORTCUT_KEY) ||
                            ((R3_ROM_BLOCK_LED_BRIGHTNESS <= i) && (i <= R3_ROM_BLOCK_ECO_MODE)) ||
                            (i == R3_ROM_BLOCK_ECO_MODE_CUSTOM) ||
                            ((R3_ROM_BLOCK_DYNAMIC_APC_3 <= i) && (i <= 189))||
                            false)
                    {
                        continue;
                    }
                    else { }
                }
                else if (KeyboardSeries == R3_KeyboardSeries.R3 || KeyboardSeries == R3_KeyboardSeries.R4 || KeyboardSeries == R3_KeyboardSeries.R3S || KeyboardSeries == R3_KeyboardSeries.C1)
                {
                    // With no optional flags this branch reads blocks 0..3, 40..44, 48..54,
                    // 56..95, 190 and 191. For example, an R4 with macros adds 7..39. Block 48
                    // lies outside every skip range and is always read.
                    if (((keyboardSupport_ApcUserCustom || keyboardSupport_3rdGenAPC) && ((4 <= i) && (i <= 6))) ||
                        (keyboardSupport_Macro && (7 <= i) && (i <= 39)) ||
                        (keyboardSupport_ShortcutKey && (i == R3_ROM_BLOCK_SHORTCUT_KEY)) ||
                        (keyboardSupport_3rdGenAPC && (R3_ROM_BLOCK_DYNAMIC_APC_3 <= i) && (i <= 177)) ||
                        ((keyboardSupport_DynamicToggleMode || keyboardSupport_HoldSwap) && ((R3_ROM_BLOCK_DYNAMIC_APC_1 <= i && i <= 48) || (R3_ROM_BLOCK_DYNAMIC_APC_3 <= i && i <= R3_ROM_BLOCK_DYNAMIC_APC_4))) ||
                        false)
                    { }
                    else if (((4 <= i) && (i <= 39)) ||
                            ((R3_ROM_BLOCK_SHORTCUT_KEY <= i) && (i <= R3_ROM_BLOCK_DYNAMIC_APC_2)) ||
                            (i == 55) ||
                            ((R3_ROM_BLOCK_ILLUMI_BASIC <= i) && (i <= 189)) ||
                            false)
                    {
                        continue;
                    }
                    else { }
                }
                else if (KeyboardSeries == R3_KeyboardSeries.T1)
                {
                    if (((keyboardSupport_ApcUserCustom || keyboardSupport_3rdGenAPC) && ((4 <= i) && (i <= 6))) ||
                        (keyboardSupport_ShortcutKey && (i == R3_ROM_BLOCK_SHORTCUT_KEY)) ||
                        (keyboardSupport_3rdGenAPC && (R3_ROM_BLOCK_DYNAMIC_APC_3 <= i) && (i <= 177)))
                    { }
                    else if (((4 <= i) && (i <= 6)) ||
                            (R3_ROM_BLOCK_SHORTCUT_KEY <= i && i <= R3_ROM_BLOCK_DYNAMIC_APC_2) ||
                            (i == 55) ||
                            ((R3_ROM_BLOCK_ILLUMI_BASIC <= i) && (i <= 189)))
                    {
                        continue;
                    }

                    // On this series, only the first 32-byte block of each four-block key-level
                    // table, and the first two of each eight-block key-code table, are read. The
                    // rest stay zero.
                    if (((57 <= i) && (i <= 59)) ||
                            ((61 <= i) && (i <= 63)) ||
                            ((66 <= i) && (i <= 71)) ||
                            ((74 <= i) && (i <= 79)) ||
                            ((82 <= i) && (i <= 87)) ||
                            ((90 <= i) && (i <= 95)) ||
                            ((148 <= i) && (i <= 153)) ||
                            ((156 <= i) && (i <= 161)) ||
                            ((164 <= i) && (i <= 169)) ||
                            ((172 <= i) && (i <= 177)))
                    {
                        // For example, key code 40 uses word 39, which lies in block 66, so on T1
                        // its A-side key codes read as 0.
                        continue;
                    }
                    else { }
                }
                else
                {
                    // Any other series, including None, reads no ROM blocks, so every ROM-derived
                    // value below comes from zeroed maps.
                    continue;
                }

				byte[] readReportROM;

				// A failed read ends the loop. The edit maps are still copied below, but the
				// scene, key and X1 steps are skipped and the read error is returned.
				result = CMD_ReadROM(i, out readReportROM);
				if (result == LibParam.AppError.NoError)
				{
					// Only the default map is filled here. The whole default map is copied to the
					// edit map once, after the loop.
					Array.Copy(readReportROM, 0, DefalutMemoryMapROM, i * R3_MEM_BLOCK_LEGTH, readReportROM.Length);
				}
			}
			// The edit map starts as an exact copy of what was read, so a later write sends only
			// the blocks the caller changes.
			Array.Copy(DefalutMemoryMapROM, EditMemoryMapROM, DefalutMemoryMapROM.Length);

			Array.Copy(DefalutMemoryMapRAM, EditMemoryMapRAM, DefalutMemoryMapRAM.Length);

			if (result == LibParam.AppError.NoError)
			{
                {
                    // The scene number is byte 2 of block 7. It is clamped to 0..3 because it
                    // indexes four per-scene bytes in the APC-mode, keymap-surface and light
                    // blocks.
                    mScene = (keyboardGx1Generation != R3_KeyboardGx1Generation.GX1P) ? 0 : RefMemoryMapByte(R3_MemorySurface.ROM, 7, 2);
                    mScene = Math.Max(0, Math.Min(mScene, 3));
                    // Decodes ApcFunction and ApcLevel from the scene's APC-mode byte now that the
                    // edit map holds the device data.
                    Update_ApcLevelWithScene();
                }
            }

			if (result == LibParam.AppError.NoError)
			{
				for (int i = 0; result == LibParam.AppError.NoError && i < this.KeytopList.Count(); i++)
				{
					if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
					{
						// Key codes are 1-based in the profile, and the device tables are 0-based.
						// Code 1 reads byte 0 and word 0.
						int index = this.KeytopList[i].Code - 1;

						int ApcKey1 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_1, index);
						int ApcKey2 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_2, index);
                        // A device value outside the known ranges shows as Level1 instead of the
                        // method's None default.
                        KeytopList[i].ApcLevel[0] = ApcKeyboardParamToAppLevel(ApcKey1, LibParam.ApcLevel.Level1);
						KeytopList[i].ApcLevel[1] = ApcKeyboardParamToAppLevel(ApcKey2, LibParam.ApcLevel.Level1);
						if (this.keyboardSupport_3rdGenAPC)
						{
							int ApcKey3 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_3, index);
							int ApcKey4 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_4, index);
							KeytopList[i].ApcLevel[2] = ApcKeyboardParamToAppLevel(ApcKey3, LibParam.ApcLevel.Level1);
							KeytopList[i].ApcLevel[3] = ApcKeyboardParamToAppLevel(ApcKey4, LibParam.ApcLevel.Level1);
						}
						else
						{
							// Without third-generation APC, the C and D planes are marked None and
							// their Keycode entries are left untouched.
							KeytopList[i].ApcLevel[2] = LibParam.ApcLevel.None;
							KeytopList[i].ApcLevel[3] = LibParam.ApcLevel.None;
						}

						// Each key-code table is 8 blocks of 16 big-endian words, which is 128
						// keys. Key code 20 reads word 19, found in the second block of the table.
						KeytopList[i].Keycode[0][0] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_A_NORMAL, index);
						KeytopList[i].Keycode[0][1] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_A_FUNCTION, index);
						KeytopList[i].Keycode[1][0] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_B_NORMAL, index);
						KeytopList[i].Keycode[1][1] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_B_FUNCTION, index);
						if (this.keyboardSupport_3rdGenAPC)
						{
							KeytopList[i].Keycode[2][0] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_C_NORMAL, index);
							KeytopList[i].Keycode[2][1] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_C_FUNCTION, index);
							KeytopList[i].Keycode[3][0] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_D_NORMAL, index);
							KeytopList[i].Keycode[3][1] = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYCODE_D_FUNCTION, index);
						}
					}
				}
			}

            if (result == LibParam.AppError.NoError)
            {
                // Runs for every series despite its name. The macro switch, illumination and
                // per-key effect fields all come from the edit map, where blocks this series
                // skipped read as zero.
                result = LoadDeviceParam_X1();
            }

            return result;
		}

        /// <summary>
        /// Derives the hold-swap, mash-assist, macro, illumination and key-effect fields from
        /// EditMemoryMapROM. It neither sends nor reads anything from the device, so calling it
        /// after local map edits re-derives the fields from those edits.
        /// </summary>
        public LibParam.AppError LoadDeviceParam_X1()
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            if (result == LibParam.AppError.NoError)
            {
                for (int i = 0; i < this.KeytopList.Count(); i++)
                {
                    if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                    {
                        // The array is resized on every load: four planes with third-generation
                        // APC, two without.
                        this.KeytopList[i].MashAssist = new bool[(keyboardSupport_3rdGenAPC) ? 4 : 2];
                        int index = this.KeytopList[i].Code - 1;
                        // Per-key flags are packed eight to a byte, least significant bit first.
                        // For example, index 13 is byte 46 * 32 + 1 = 1473, bit 0x80 >> 2 = 0x20,
                        // which equals 1 << 5.
                        int bitPlane0 = R3_ROM_BLOCK_DYNAMIC_APC_1 * 32 + index / 8;
                        int bitPlane1 = R3_ROM_BLOCK_DYNAMIC_APC_2 * 32 + index / 8;
                        byte bitBit = (byte)(0x80 >> (7 - (index % 8)));
                        // Planes 0 and 1 are read only for X1 or third-generation dynamic APC.
                        // Otherwise both stay false from the freshly created array.
                        if (this.KeyboardSeries == R3_KeyboardSeries.X1 || keyboardSupport_3rdGenAPCdynamic)
                        {
                            this.KeytopList[i].MashAssist[0] = ((this.EditMemoryMapROM[bitPlane0] & bitBit) != 0);
                            this.KeytopList[i].MashAssist[1] = ((this.EditMemoryMapROM[bitPlane1] & bitBit) != 0);
                        }
                        if (keyboardSupport_HoldSwap)
                        {
                            // The hold-swap bits for a plane sit 16 bytes after its dynamic-APC
                            // bits in the same block, so 128 keys fit in each half.
                            this.KeytopList[i].HoldSwap[0] = ((EditMemoryMapROM[bitPlane0 + 16] & bitBit) != 0);
                            this.KeytopList[i].HoldSwap[1] = ((this.EditMemoryMapROM[bitPlane1 + 16] & bitBit) != 0);
                        }

                        int bitPlane2 = R3_ROM_BLOCK_DYNAMIC_APC_3 * 32 + index / 8;
                        int bitPlane3 = R3_ROM_BLOCK_DYNAMIC_APC_4 * 32 + index / 8;
                        // The third-generation check also guarantees that MashAssist has four
                        // entries before indexes 2 and 3 are written.
                        if (keyboardSupport_3rdGenAPC)
                        {
                            if (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P || keyboardSupport_3rdGenAPCdynamic )
                            {
                                this.KeytopList[i].MashAssist[2] = ((this.EditMemoryMapROM[bitPlane2] & bitBit) != 0);
                                this.KeytopList[i].MashAssist[3] = ((this.EditMemoryMapROM[bitPlane3] & bitBit) != 0);
                            }
                        }
                        if (keyboardSupport_HoldSwap)
                        {
                            this.KeytopList[i].HoldSwap[2] = ((this.EditMemoryMapROM[bitPlane2 + 16] & bitBit) != 0);
                            this.KeytopList[i].HoldSwap[3] = ((this.EditMemoryMapROM[bitPlane3 + 16] & bitBit) != 0);
                        }
                    }
                }
                if (keyboardSupport_HoldSwap)
                {
                    int index = R3_ROM_BLOCK_APC_MODE * 32;
                    // The stored byte counts tens of milliseconds in steps of 100 ms. Integer
                    // division drops the units digit. The result is then clamped to 100..2500. For
                    // example, byte 120 gives 120 / 10 * 100 = 1200, and byte 5 gives 0, raised to
                    // 100.
                    this.HoldSwapTapTime[0] = Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min((this.EditMemoryMapROM[index + 16 + 0] / R3_MAX_EFFECT_GRADATION_COUNT * R3_HOLDSWAP_MIN_TAPTIME), R3_HOLDSWAP_MAX_TAPTIME));
                    this.HoldSwapTapTime[1] = Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min((this.EditMemoryMapROM[index + 16 + 1] / R3_MAX_EFFECT_GRADATION_COUNT * R3_HOLDSWAP_MIN_TAPTIME), R3_HOLDSWAP_MAX_TAPTIME));
                    this.HoldSwapTapTime[2] = Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min((this.EditMemoryMapROM[index + 16 + 2] / R3_MAX_EFFECT_GRADATION_COUNT * R3_HOLDSWAP_MIN_TAPTIME), R3_HOLDSWAP_MAX_TAPTIME));
                    this.HoldSwapTapTime[3] = Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min((this.EditMemoryMapROM[index + 16 + 3] / R3_MAX_EFFECT_GRADATION_COUNT * R3_HOLDSWAP_MIN_TAPTIME), R3_HOLDSWAP_MAX_TAPTIME));
                }
            }
            if (result == LibParam.AppError.NoError)
            {
                bool enableMacro;

                // Byte 0 of block 7 is read, and any nonzero value means macros are enabled.
                result = X1_GetMacroSwitch(out enableMacro);
                if (result == LibParam.AppError.NoError)
                {
                    this.MacroEnable = enableMacro;
                }
            }

            if (result == LibParam.AppError.NoError)
            {
                X1_IllumiBrightness oBrightness;
                bool oCapsKyeLink;
                bool oScrollKyeLink;
                bool oNumKyeLink;
                Color oCapsLockColor;
                Color oScrollLockColor;
                X1_IllumiPattern oPowerOnEffect;

                // The lock colours and the power-on pattern come from fixed offsets in block 96,
                // as laid out in X1_GetIlmBaseSetting.
                result = X1_GetIlmBaseSetting(out oBrightness, out oCapsKyeLink, out oScrollKyeLink, out oNumKyeLink, out oCapsLockColor, out oScrollLockColor, out oPowerOnEffect);
                if (result == LibParam.AppError.NoError)
                {
                    IllumiBrightness = oBrightness;
                    CapsLockKeyLink = oCapsKyeLink;
                    ScrollLockKeyLink = oScrollKyeLink;
                    NumLockKeyLink = oNumKyeLink;
                    CapsLockColor = oCapsLockColor;
                    ScrollLockColor = oScrollLockColor;
                    IllumiPowerOnEffect = oPowerOnEffect;
                }
            }
            if (result == LibParam.AppError.NoError)
            {
                // Sets NormalMode, IdleMode and IdleEnterTime from the surface that the active
                // scene maps to.
                Update_IllumiModeWithScene();
            }


            if (result == LibParam.AppError.NoError)
            {
                int index;
                int bitIndex;
                for (int i = 0; i < this.KeytopList.Count(); i++)
                {
                    if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                    {
                        index = this.KeytopList[i].Code - 1;
                        bitIndex = index * 4;
                        // There are four bytes per key (effect, R, G, B), so 128 keys span blocks
                        // 98..113. The action table uses one byte per key in blocks 114..117.
                        this.KeytopList[i].KeyEffect = (R3_KeyButtonEffect)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex);
                        byte cR = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex + 1);
                        byte cG = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex + 2);
                        byte cB = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex + 3);
                        this.KeytopList[i].KeyEffectColor = Color.FromRgb(cR, cG, cB);
                        this.KeytopList[i].KeyEffectAction = (R3_KeyButtonEffect)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_ACTION, index);
                    }
                }
            }

            // The boot polling byte is captured only once per object, on the first load of this
            // generation. Later loads do not move the baseline used to detect a change.
            if (this.keyboard_isPollingRateRecorded == false && this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                this.keyboard_isPollingRateRecorded = true;
                this.keyboard_orgPollingRateValue = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_BOOT_OPTIONS, 7);
            }

            return result;
        }

        /// <summary>
        /// エフェクト読み込みの停止
        /// </summary>
        /// <param name=" ">なし</param>
        /// <returns></returns>
        public LibParam.AppError StopEffect()
        {
            return LibParam.AppError.NoError;
        }


        #endregion

        #endregion



        #region プロパティ

        /// <summary>
        /// Like the other string properties below, the getter returns the backing field as it is
        /// and the setter ignores null, so assigning null keeps the previous value.
        /// </summary>
        public string hidPath
        {
            get
            {
                return (_hidPath != null) ? _hidPath : null;
            }
            set
            {
                if (value != null) _hidPath = value;
            }
        }


        public string ModelNumber
        {
            get
            {
                return (_ModelNumber != null) ? _ModelNumber : null;
            }
            set
            {
                if (value != null) _ModelNumber = value;
            }
        }

        /// <summary>
        /// R3_AnalyzeDeviceInfo reads the first character of this value, so it needs at least one
        /// character when Open analyses the model.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return (_FirmwareVersion != null) ? _FirmwareVersion : null;
            }
            set
            {
                if (value != null) _FirmwareVersion = value;
            }
        }

        public string FirmwareVersionCompare
        {
            get
            {
                return (_FirmwareVersionCompare != null) ? _FirmwareVersionCompare : null;
            }
            set
            {
                if (value != null) _FirmwareVersionCompare = value;
            }
        }

        public string ProfileExt
        {
            get
            {
                return (_ProfileExt != null) ? _ProfileExt : null;
            }
            set
            {
                if (value != null) _ProfileExt = value;
            }
        }



        /// <summary>
        /// LoadProfile assigns through this setter, so a profile without a name leaves the previous
        /// model name in place.
        /// </summary>
        public string ModelName
        {
            get
            {
                return (_ModelName != null) ? _ModelName : null;
            }
            set
            {
                if (value != null) _ModelName = value;
            }
        }

        #endregion

        #region KeyboardEntryR3ローカルメソッド

        /// <summary>
        /// The offset is block * 32 + index, with no check that index stays inside the block. For
        /// example, block 48, index 2 gives byte 1538. Callers rely on this to address tables that
        /// span several consecutive blocks.
        /// </summary>
        byte RefMemoryMapByte(R3_MemorySurface surface, int block, int index)
        {
            return (surface == R3_MemorySurface.ROM) ? EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index]
                : EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index];
        }
        /// <summary>
        /// This reads two bytes big-endian at block * 32 + index * 2, so index counts words. For
        /// example, bytes 0x01, 0x2C give 300.
        /// </summary>
        UInt16 RefMemoryMapWord(R3_MemorySurface surface, int block, int index)
        {
            int valueH;
            int valueL;
            if (surface == R3_MemorySurface.ROM)
            {
                valueH = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 0];
                valueL = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 1];
            }
            else
            {
                valueH = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 0];
                valueL = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 1];
            }
            return (UInt16)((valueH << 8) + valueL);
        }
        /// <summary>
        /// This reads four bytes big-endian at block * 32 + index * 4. For example, 00 00 01 00
        /// gives 256.
        /// </summary>
        UInt32 RefMemoryMapDWord(R3_MemorySurface surface, int block, int index)
        {
            int value3;
            int value2;
            int value1;
            int value0;
            if (surface == R3_MemorySurface.ROM)
            {
                value3 = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 0];
                value2 = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 1];
                value1 = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 2];
                value0 = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 3];
            }
            else
            {
                value3 = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 0];
                value2 = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 1];
                value1 = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 2];
                value0 = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 4 + 3];
            }
            return (UInt32)((value3 << 24) + (value2 << 16) + (value1 << 8) + value0);
        }
        /// <summary>
        /// Reading stops at the first 0x00 or after count bytes, whichever comes first. Bytes map
        /// one-to-one to chars, and the result is always NoError.
        /// </summary>
        LibParam.AppError RefMemoryMapAscii(R3_MemorySurface surface, int block, out string outString, int count)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            string retString = "";

            for (int i = 0; i < count; i++)
            {
                int value = 0x00;
                if (surface == R3_MemorySurface.ROM)
                {
                    value = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + i];
                }
                else if (surface == R3_MemorySurface.RAM)
                {
                    value = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + i];
                }
                if (value == 0x00)
                {
                    break;
                }
                retString += ((char)value).ToString();
            }

            outString = (result == LibParam.AppError.NoError) ? retString : "";
            return result;
        }

        /// <summary>
        /// This copies count bytes starting at the block. A count over 32 reads on into the
        /// following blocks.
        /// </summary>
        LibParam.AppError RefMemoryMapBinary(R3_MemorySurface surface, int block, out byte[] outBinary, int count)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            outBinary = new byte[count];
            for (int i = 0; i < count; i++)
            {
                byte value = 0x00;
                if (surface == R3_MemorySurface.ROM)
                {
                    value = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + i];
                }
                else if (surface == R3_MemorySurface.RAM)
                {
                    value = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + i];
                }
                outBinary[i] = value;
            }

            return result;
        }

        /// <summary>
        /// Only the low 8 bits of value survive the byte cast. For example, 300 is stored as 44.
        /// </summary>
        LibParam.AppError SetMemoryMapByte(R3_MemorySurface surface, int block, int index, int value)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            byte bValue = (byte)value;
            if (surface == R3_MemorySurface.ROM)
            {
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index] = bValue;
            }
            else
            {
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index] = bValue;
            }

            return result;
        }

        /// <summary>
        /// Words are stored high byte first, matching RefMemoryMapWord. Only the low 16 bits of
        /// value are kept.
        /// </summary>
        LibParam.AppError SetMemoryMapWord(R3_MemorySurface surface, int block, int index, int value)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            byte valueH = (byte)((value >> 8) & 0x00FF);
            byte valueL = (byte)((value >> 0) & 0x00FF);
            if (surface == R3_MemorySurface.ROM)
            {
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 0] = valueH;
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 1] = valueL;
            }
            else
            {
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 0] = valueH;
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 1] = valueL;
            }

            return result;
        }

        LibParam.AppError SetMemoryMapDWord(R3_MemorySurface surface, int block, int index, int value)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            byte valueH = (byte)((value >> 24) & 0x00FF);
            byte valueL = (byte)((value >> 16) & 0x00FF);
            if (surface == R3_MemorySurface.ROM)
            {
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 0] = valueH;
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 1] = valueL;
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 2] = valueH;
                EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 3] = valueL;
            }
            else
            {
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 0] = valueH;
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 1] = valueL;
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 2] = valueH;
                EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + index * 2 + 3] = valueL;
            }

            return result;
        }
        /// <summary>
        /// The block is always 32 bytes, and count only limits how many characters are copied. For
        /// example, "Macro1" with count 16 fills bytes 0..5 and zeroes bytes 6..31. A null string
        /// throws when its length is read.
        /// </summary>
        LibParam.AppError SetMemoryMapAscii(R3_MemorySurface surface, int block, string writeAscii, int count)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            byte[] binary = new byte[R3_MEM_BLOCK_LEGTH];

            for (int i = 0; result == LibParam.AppError.NoError && i < R3_MEM_BLOCK_LEGTH; i++)
            {
                // The whole 32-byte block is always rewritten: characters past count or past the
                // string's end become 0x00, and any character above 0x7F fails the call with
                // BadParam and leaves the map unchanged. Callers that keep other fields in the
                // same block must therefore write those fields after this call.
                int value = (i >= count || i >= writeAscii.Length) ? 0x00 : writeAscii[i];
                if (0x00 <= value && value <= 0x7F)
                {
                    binary[i] = (byte)value;
                }
                else
                {
                    result = LibParam.AppError.BadParam;
                }
            }
            if (result == LibParam.AppError.NoError)
            {
                if (surface == R3_MemorySurface.ROM)
                {
                    Array.Copy(binary, 0x00, EditMemoryMapROM, block * R3_MEM_BLOCK_LEGTH, R3_MEM_BLOCK_LEGTH);
                }
                else if (surface == R3_MemorySurface.RAM)
                {
                    Array.Copy(binary, 0x00, EditMemoryMapRAM, block * R3_MEM_BLOCK_LEGTH, R3_MEM_BLOCK_LEGTH);
                }
            }

            return result;
        }

        /// <summary>
        /// This compares length bytes element by element and stops at the first mismatch. Both
        /// arrays are expected to be byte[].
        /// </summary>
        bool _ArrayCompare(System.Array sourceArray, long sourceIndex, System.Array destinationArray, long destinationIndex, long length)
        {
            bool result = true;
            var s = sourceArray as byte[];
            var d = destinationArray as byte[];
            for (int i = 0; i < length; i++)
            {
                if (d[destinationIndex + i] != s[sourceIndex + i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// A block is sent only if its 32 bytes differ from the default (last-sent) copy. The
        /// default copy is updated once the write succeeds, so repeated calls for an unchanged block
        /// cost no traffic and a block whose write failed is sent again. CMD_WriteROM's result is
        /// returned.
        /// </summary>
        LibParam.AppError _CMD_WriteWithUpdateROM(int block)
		{
            LibParam.AppError result = LibParam.AppError.NoError;
            if ( !_ArrayCompare(EditMemoryMapROM, (R3_MEM_BLOCK_LEGTH * block), DefalutMemoryMapROM, (R3_MEM_BLOCK_LEGTH * block), R3_MEM_BLOCK_LEGTH))
            {
                byte[] editReportROM = new byte[R3_MEM_BLOCK_LEGTH];

                Array.Copy(EditMemoryMapROM, R3_MEM_BLOCK_LEGTH * block, editReportROM, 0, R3_MEM_BLOCK_LEGTH);

                result = CMD_WriteROM(block, editReportROM);
                if (result == LibParam.AppError.NoError)
                {
                    Array.Copy(EditMemoryMapROM, R3_MEM_BLOCK_LEGTH * block, DefalutMemoryMapROM, R3_MEM_BLOCK_LEGTH * block, R3_MEM_BLOCK_LEGTH);
                }
            }
            return result;
        }
        /// <summary>
        /// This is the RAM counterpart of the ROM write: unchanged blocks are skipped and the
        /// default copy is brought in line once the write succeeds.
        /// </summary>
        LibParam.AppError _CMD_WriteWithUpdateRAM(int block)
		{
            LibParam.AppError result = LibParam.AppError.NoError;
            if ( !_ArrayCompare(EditMemoryMapRAM, (R3_MEM_BLOCK_LEGTH * block), DefalutMemoryMapRAM, (R3_MEM_BLOCK_LEGTH * block), R3_MEM_BLOCK_LEGTH))
			{
				byte[] editReportRAM = new byte[R3_MEM_BLOCK_LEGTH];

				Array.Copy(EditMemoryMapRAM, R3_MEM_BLOCK_LEGTH * block, editReportRAM, 0, R3_MEM_BLOCK_LEGTH);

				result = CMD_WriteRAM(block, editReportRAM);
				if (result == LibParam.AppError.NoError)
				{
					Array.Copy(EditMemoryMapRAM, R3_MEM_BLOCK_LEGTH * block, DefalutMemoryMapRAM, R3_MEM_BLOCK_LEGTH * block, R3_MEM_BLOCK_LEGTH);
				}
			}
            return result;
        }

		#endregion

		#region KeyboardEntryR3メソッド

		/// <summary>
		/// Re-reads one block into both the default and the edit map. Any unsent local change in
		/// that block is discarded, and the block counts as unchanged for the next write. Any
		/// surface other than ROM reads RAM.
		/// </summary>
		public LibParam.AppError R3_UpdateMemory(R3_MemorySurface surface, int index)
		{
			LibParam.AppError result = LibParam.AppError.NoError;
			byte[] readReport;

			if (surface == R3_MemorySurface.ROM)
			{
				result = CMD_ReadROM(index, out readReport);
				if (result == LibParam.AppError.NoError)
				{
					Array.Copy(readReport, 0, DefalutMemoryMapROM, index * R3_MEM_BLOCK_LEGTH, readReport.Length);
					Array.Copy(readReport, 0, EditMemoryMapROM, index * R3_MEM_BLOCK_LEGTH, readReport.Length);
				}
			}
			else
			{
				result = CMD_ReadRAM(index, out readReport);
				if (result == LibParam.AppError.NoError)
				{
					Array.Copy(readReport, 0, DefalutMemoryMapRAM, index * R3_MEM_BLOCK_LEGTH, readReport.Length);
					Array.Copy(readReport, 0, EditMemoryMapRAM, index * R3_MEM_BLOCK_LEGTH, readReport.Length);
				}
			}
			return result;
		}


        public LibParam.AppError R3_GetIndicatorLed(out Color color, out int Brightness)
        {
            int result = 0;

            // Reads byte 0 of block 51. Only the three low bits are decoded, so 0x0F reads as
            // white, just like 0x07.
            byte oLedColor = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_LED_COLOR, 0);
            // The colour is three on/off bits (0x04 red, 0x02 green, 0x01 blue), so only eight
            // colours can be represented.
            byte cR = (byte)((oLedColor & 0x04) != 0 ? 0xFF : 0x00);
            byte cG = (byte)((oLedColor & 0x02) != 0 ? 0xFF : 0x00);
            byte cB = (byte)((oLedColor & 0x01) != 0 ? 0xFF : 0x00);
            color = Color.FromRgb(cR, cG, cB);

            int oBrightness = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_LED_BRIGHTNESS, 0);
            // The device stores levels 0..4. Each step is worth 25, and the result is clamped to
            // 0..100. For example, 3 gives 75.
            Brightness = Math.Max(0, Math.Min(oBrightness * 25, 100));

            return (LibParam.AppError)result;
        }
        /// <summary>
        /// Brightness is sent first. When a colour is written, its result replaces the brightness
        /// result, so the returned value is that of the last block sent.
        /// </summary>
        public LibParam.AppError R3_SetIndicatorLed(Color color, int Brightness)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            int value = 0x00;

            int rLedValue = 0;
            // Only 0, 25, 50 and 75 map to lower levels. Any other value, including 100 or 60, is
            // stored as level 4.
            switch(Brightness)
            {
                case 0: rLedValue = 0; break;
                case 25: rLedValue = 1; break;
                case 50: rLedValue = 2; break;
                case 75: rLedValue = 3; break;
                default: rLedValue = 4; break;
            }

            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_LED_BRIGHTNESS, 0, rLedValue);
            result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_LED_BRIGHTNESS);

            // A fully transparent colour means "leave the colour as is". Otherwise each channel
            // counts as on when it is 128 or more. For example, RGB(200, 100, 0) gives 0x04.
            if (color.A != 0)
            {
                value |= (color.R & 0x80) != 0 ? 0x04 : 0x00;
                value |= (color.G & 0x80) != 0 ? 0x02 : 0x00;
                value |= (color.B & 0x80) != 0 ? 0x01 : 0x00;
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_LED_COLOR, 0, value);
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_LED_COLOR);
            }
            return result;
        }
        /// <summary>
        /// With fUpdate false it returns the cached RAM byte, which stays 0 after LoadDeviceParam
        /// until block 159 is refreshed. On a failed refresh the cached byte is still returned,
        /// together with the error. A value above 100, such as 0xFF, is reported as 0.
        /// </summary>
        public LibParam.AppError R3_GetBatteryRemain(out byte batteryRemain, bool fUpdate)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            batteryRemain = 0x00;
            if (fUpdate)
            {
                result = R3_UpdateMemory(R3_MemorySurface.RAM, R3_RAM_BLOCK_BATTERY_REMAIN);
            }
            batteryRemain = RefMemoryMapByte(R3_MemorySurface.RAM, R3_RAM_BLOCK_BATTERY_REMAIN, 0);
            batteryRemain = (0x00 <= batteryRemain && batteryRemain <= R3_HOLDSWAP_MIN_TAPTIME) ? batteryRemain : (byte)0x00;
            return result;
        }


        /// <summary>
        /// Reads only the cached counter, so R3_UpdateHeatmap must refresh RAM first. For example,
        /// counter 5 is bytes 20..23 of block 128, read big-endian.
        /// </summary>
        public LibParam.AppError R3_GetKeyHeatMap(int id, out uint value)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            // There are 128 counters of four bytes each, in RAM blocks 128..143.
            if (0 <= id && id < 128)
            {
                value = RefMemoryMapDWord(R3_MemorySurface.RAM, R3_RAM_BLOCK_KEY_COUNT, id);
            }
            else
            {
                result = LibParam.AppError.BadParam;
                value = 0;
            }
            return result;
        }

        /// <summary>
        /// Characters at code 256 or above count as two half-width columns. The result is padded
        /// with spaces to nHalf columns. For example, "AあB" with nHalf 6 gives "AあB" plus two
        /// spaces.
        /// </summary>
        string FixedLengthString(int nHalf, string inString)
        {
            string retString = "";
            int i = 0;
            int j = 0;
            while (i < nHalf)
            {
                if (j >= inString.Length)
                {
                    for (; i < nHalf; i++)
                    {
                        retString += " ";
                    }
                    break;
                }
                else
                {
                    retString += inString[j].ToString();
                    i += ((inString[j++] < 256) ? 1 : 2);
                }
            }
            return retString;
        }

        /// <summary>
        /// Returns true only when the first count bytes of the block are all 0xFF, and a count of 0
        /// returns true. A surface other than ROM or RAM always gives false.
        /// </summary>
        bool Check_InitialValue(R3_MemorySurface surface, int block, int count)
        {
            bool retValue = true;

            for (int i = 0; i < count; i++)
            {
                int valueH = 0;
                if (surface == R3_MemorySurface.ROM)
                {
                    valueH = EditMemoryMapROM[block * R3_MEM_BLOCK_LEGTH + i];
                }
                else if (surface == R3_MemorySurface.RAM)
                {
                    valueH = EditMemoryMapRAM[block * R3_MEM_BLOCK_LEGTH + i];
                }
                if (valueH != 0xFF)
                {
                    retValue = false;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Only the model, hardware and name or slot blocks are accepted, and the block number
        /// equals the enum value.
        /// </summary>
        public LibParam.AppError R3_GetInfo(R3_FirmwareInfo info, out string infoString, bool updateMemory=false)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            int block = -1;
            infoString = "";

            // SerialNumber1, SerialNumber2 and Slot5..Slot7 fall outside these checks and return
            // BadParam with an empty string.
            if (info == R3_FirmwareInfo.ModelNumber || info == R3_FirmwareInfo.HardNumber ||
                R3_FirmwareInfo.DeviceName <= info && info <= R3_FirmwareInfo.Slot4)
            {
                block = (int)info;
            }
            else
            {
                result = LibParam.AppError.BadParam;
            }

            if (result == LibParam.AppError.NoError)
            {
                //メモリを更新する
                if (updateMemory)
                {
                    // Re-reading here replaces both map copies of the block and discards any
                    // unsent local change.
                    result = R3_UpdateMemory(R3_MemorySurface.ROM, block);
                }

                if (result == LibParam.AppError.NoError)
                {
                    if (info == R3_FirmwareInfo.ModelNumber)
                    {
                        result = RefMemoryMapAscii(R3_MemorySurface.ROM, block, out infoString, 6);
                        if (result == LibParam.AppError.NoError)
                        {
                            byte[] infoBinary;

                            // All 32 bytes are copied, but only bytes 6 and 7 are appended.
                            result = RefMemoryMapBinary(R3_MemorySurface.ROM, block, out infoBinary, R3_MEM_BLOCK_LEGTH);

                            // The model string is six ASCII characters followed by bytes 6 and 7
                            // as four hex digits. R3_AnalyzeDeviceInfo relies on this layout.
                            infoString += String.Format("{0:X2}{1:X2}", infoBinary[6], infoBinary[7]);
                        }
                    }
                    else
                    {
                        // A block of all 0xFF bytes is treated as never written, and an empty
                        // string is returned.
                        if (Check_InitialValue(R3_MemorySurface.ROM, block, R3_MEM_BLOCK_LEGTH))
                        {
                            infoString = "";
                        }
                        else
                        {
                            result = RefMemoryMapAscii(R3_MemorySurface.ROM, block, out infoString, R3_MEM_BLOCK_LEGTH);
                        }
                    }
                }
            }
            return result;
        }

        public LibParam.AppError R3_SetInfo(R3_FirmwareInfo info, string infoString)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            int block = -1;
            int nLength= 0;
            // Only the name and slot entries are writable. The model and serial entries return
            // BadParam.
            if (R3_FirmwareInfo.DeviceName <= info && info <= R3_FirmwareInfo.Slot4)
            {
                block = (int)info;
                nLength = R3_MEM_BLOCK_LEGTH;
            }
            else
            {
                result = LibParam.AppError.BadParam;
            }

            if (result == LibParam.AppError.NoError)
            {
                // Up to 32 ASCII characters are kept. For example, a 40-character name keeps its
                // first 32 with no terminating zero, and R3_GetInfo reads all 32 back.
                result = SetMemoryMapAscii(R3_MemorySurface.ROM, block, infoString, nLength);
                if (result == LibParam.AppError.NoError)
                {
                    _CMD_WriteWithUpdateROM(block);
                }
            }

            return result;
        }


        public LibParam.AppError R3_GetEcoMode(out R3_EcoMode ecoMode)
        {
            int result = (int)LibParam.AppError.NoError;
            // Byte 0 of block 52 is cast straight to R3_EcoMode, so a stored value above 4 comes
            // back as an unnamed enum value.
            ecoMode = (R3_EcoMode)(RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE, 0));
            return (LibParam.AppError)result;
        }

        public LibParam.AppError R3_SetEcoMode(R3_EcoMode ecoMode)
        {
            int result = (int)LibParam.AppError.NoError;
            // The enum value is the stored byte, so Disable stores 4.
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE, 0, (int)ecoMode);
            if(result == (int)LibParam.AppError.NoError)
            {
                _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_ECO_MODE);
            }
            return (LibParam.AppError)result;
        }

        public LibParam.AppError R3_GetEcoModeCustom(out R3_EcoModeCustomLED customLED, out R3_EcoModeCustomAction customAction, out int customDuration)
        {
            int result = (int)LibParam.AppError.NoError;
            // Block 54 holds the duration in byte 0, the LED state in byte 1 and the action in
            // byte 2.
            customAction = (R3_EcoModeCustomAction)(RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE_CUSTOM, 2));
            customLED= (R3_EcoModeCustomLED)(RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE_CUSTOM, 1));
            customDuration = (RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE_CUSTOM, 0));
            // A zero duration means the block was never set, so fixed defaults are reported
            // instead: Wi-Fi off, LED on, 30 s.
            if(customDuration == 0x00) {
                customAction = R3_EcoModeCustomAction.WifiOff;
                customLED = R3_EcoModeCustomLED.On;
                customDuration = 30;            // 30s
            }
            // On this series, PowerOff is reported as WifiOff.
            if (KeyboardSeries == R3_KeyboardSeries.R4)
            {
                customAction = (customAction == R3_EcoModeCustomAction.PowerOff) ? R3_EcoModeCustomAction.WifiOff : customAction;
            }
            return (LibParam.AppError)result;
        }
        public LibParam.AppError R3_SetEcoModeCustom(R3_EcoModeCustomLED customLED, R3_EcoModeCustomAction customAction, int customDuration)
        {
            int result = (int)LibParam.AppError.NoError;
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE_CUSTOM, 2, (int)customAction);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE_CUSTOM, 1, (int)customLED);
            // The duration is a single byte. Writing 0 makes the next read report the 30 s
            // defaults instead of the stored LED and action bytes.
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ECO_MODE_CUSTOM, 0, customDuration);
            if(result == (int)LibParam.AppError.NoError)
            {
                _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_ECO_MODE_CUSTOM);
            }
            return (LibParam.AppError)result;
        }

        public LibParam.AppError R3_GetSpacerSetting(out R3_SpacerSetting spacerSetting)
        {
            int result = (int)LibParam.AppError.NoError;

            int value = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_SPACER_SETTING, 0);
            // Any stored value other than the two spacer codes reads as None.
            spacerSetting = (value == (int)R3_SpacerSetting.Spacer3mm) ? R3_SpacerSetting.Spacer3mm : (value == (int)R3_SpacerSetting.Spacer2mm) ? R3_SpacerSetting.Spacer2mm : R3_SpacerSetting.None;
            return (LibParam.AppError)result;
        }

        public LibParam.AppError R3_SetSpacerSetting(R3_SpacerSetting spacerSetting)
        {
            int result = (int)LibParam.AppError.NoError;
            // The value is not validated, so any enum value, named or not, is stored as its low
            // byte.
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_SPACER_SETTING, 0, (int)spacerSetting);
            if(result == (int)LibParam.AppError.NoError)
            {
                _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_SPACER_SETTING);
            }
            return (LibParam.AppError)result;
        }

        public LibParam.AppError R3_GetKeyMapSurface(out R3_KeymapSurface surface)
        {
            int result = (int)LibParam.AppError.NoError;
            // The keymap surface is kept per scene, so the value depends on the current mScene.
            surface = (R3_KeymapSurface)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYMAP_SURFACE, mScene);
            return (LibParam.AppError)result;
        }
        public LibParam.AppError R3_SetKeyMapSurface(R3_KeymapSurface surface)
        {
            int result = (int)LibParam.AppError.NoError;
            // The active scene's byte is written. On boards other than GX1P, mScene is 0, so byte
            // 0 is used.
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYMAP_SURFACE, mScene, (int)surface);
            if (result == (int)LibParam.AppError.NoError)
            {
                _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_KEYMAP_SURFACE);
            }
            return (LibParam.AppError)result;
        }

        /// <summary>
        /// The side value is the first ROM block of the table, and orgCode is a 0-based word index.
        /// For example, B_Function (0x58, block 88) with orgCode 17 reads bytes 2850 and 2851,
        /// which is word 1 of block 89. The default sides can be read here.
        /// </summary>
        public LibParam.AppError R3_GetKeyCode(R3_KeymapSide keymapSide, int orgCode, out int allocKeyCode)
        {
            int result = (int)LibParam.AppError.NoError;
            allocKeyCode = RefMemoryMapWord(R3_MemorySurface.ROM, (int)keymapSide, orgCode);
            return (LibParam.AppError)result;
        }

        /// <summary>
        /// With sendCommand false the word changes only in the edit map, and R3_ApplyKeyCode later
        /// sends the side's blocks.
        /// </summary>
        public LibParam.AppError R3_SetKeyCode(R3_KeymapSide keymapSide, int orgCode, int allocKeyCode, bool sendCommand = false)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            // The default sides are read-only here and return BadParam without touching the map.
            if (keymapSide == R3_KeymapSide.Default_Normal || keymapSide == R3_KeymapSide.Default_Function)
            {
                result = LibParam.AppError.BadParam;
            }
            else
            {
                SetMemoryMapWord(R3_MemorySurface.ROM, (int)keymapSide, orgCode, allocKeyCode);
                if (result == LibParam.AppError.NoError)
                {
                    if (sendCommand)
                    {
                        // Each block holds 16 words, so key orgCode lives in block side + orgCode
                        // / 16. For example, A_Normal with code 20 is block 0x40 + 1.
                        _CMD_WriteWithUpdateROM((int)keymapSide + (orgCode / 0x10));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unchanged blocks cost no traffic, so one call can follow many R3_SetKeyCode calls made
        /// with sendCommand false.
        /// </summary>
        public LibParam.AppError R3_ApplyKeyCode(R3_KeymapSide surface)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            if (surface == R3_KeymapSide.Default_Normal || surface == R3_KeymapSide.Default_Function)
            {
                result = LibParam.AppError.BadParam;
            }
            else
            {
                // Eight blocks of 16 words cover all 128 keys of one side.
                for (int i = 0; i < 8; i++)
                {
                    _CMD_WriteWithUpdateROM((int)surface + i);
                }
            }
            return result;
        }


        /// <summary>
        /// Only the first byte of the function-info block is returned. The R3_FUNC_SUPPORT_* bits
        /// are tested against it.
        /// </summary>
        public LibParam.AppError R3_GetSupportedFunctionInfo(out byte[] functionInfo)
        {
            // Reads block 157 straight from the device. Only the default RAM copy is refreshed, so
            // readers of the edit map do not see it.
            functionInfo = new byte[1];

            byte[] readReport;

            LibParam.AppError result = CMD_ReadRAM(R3_RAM_BLOCK_SUPPORTED_FUNC_INFO, out readReport);
            if (result == LibParam.AppError.NoError)
            {
                Array.Copy(readReport, 0, DefalutMemoryMapRAM, R3_RAM_BLOCK_SUPPORTED_FUNC_INFO * R3_MEM_BLOCK_LEGTH, readReport.Length);
                Array.Copy(readReport, 0, functionInfo, 0, Math.Min(readReport.Length, functionInfo.Length));
            }
            return result;
        }

        /// <summary>
        /// Returns the first four bytes of block 158, read live. As with the function-info read,
        /// only the default RAM copy is refreshed.
        /// </summary>
        public LibParam.AppError R3_GetSlotPairingStatus(out byte[] pairingInfo)
        {
			pairingInfo = new byte[4];

			LibParam.AppError result;
			byte[] readReport;

			result = CMD_ReadRAM(R3_RAM_BLOCK_SLOT_PAIRING, out readReport);
			if (result == LibParam.AppError.NoError)
			{
				Array.Copy(readReport, 0, DefalutMemoryMapRAM, R3_RAM_BLOCK_SLOT_PAIRING * R3_MEM_BLOCK_LEGTH, readReport.Length);
				Array.Copy(readReport, 0, pairingInfo, 0, Math.Min(readReport.Length, pairingInfo.Length));
			}
			return result;
		}

        public LibParam.AppError R3_GetSlotLastConnected(out int lastConnected)
        {
            lastConnected = -1;

            LibParam.AppError result;
            byte[] readReport;

            result = CMD_ReadRAM(R3_RAM_BLOCK_SLOT_LAST_CONECTED, out readReport);
            if (result == LibParam.AppError.NoError)
            {
                Array.Copy(readReport, 0, DefalutMemoryMapRAM, R3_RAM_BLOCK_SLOT_LAST_CONECTED * R3_MEM_BLOCK_LEGTH, readReport.Length);
                // The first byte of the block is the last connected slot. It stays -1 if the read
                // fails.
                lastConnected = readReport[0];
            }
            return result;
        }


        /// <summary>
        /// Without third-generation APC, device values 0..3 map to Level1..Level4 and 6..21 map to
        /// User01 onwards. For example, 8 gives User01 + 2. With it, 0..15 map directly to User01
        /// onwards. Any other value returns the default.
        /// </summary>
        LibParam.ApcLevel ApcKeyboardParamToAppLevel(int keyboardAPC, LibParam.ApcLevel apcLevelDefault = LibParam.ApcLevel.None)
        {
            var apcLevel = apcLevelDefault;

            if (keyboardSupport_3rdGenAPC)
            {
                if (0  <= keyboardAPC && keyboardAPC <= 15)
                {
                    apcLevel = (LibParam.ApcLevel)((int)LibParam.ApcLevel.User01 + keyboardAPC);
                }
            }
            else
            {
                if (0  <= keyboardAPC && keyboardAPC <= 3)
                {
                    apcLevel = (LibParam.ApcLevel)((int)LibParam.ApcLevel.Level1 + keyboardAPC);
                }
                else if ( 6 <= keyboardAPC && keyboardAPC <= 21)
                {
                    // For example, 21 gives User01 + 15, and 4 or 5 falls back to the default.
                    apcLevel = (LibParam.ApcLevel)((int)LibParam.ApcLevel.User01 + (keyboardAPC - 6));
                }
            }

            return apcLevel;
        }
        /// <summary>
        /// This is the inverse of ApcKeyboardParamToAppLevel. A level outside the accepted ranges
        /// gives -1, which the caller treats as BadParam.
        /// </summary>
        int ApcAppLevelToKeyboardParam(LibParam.ApcLevel apcLevel)
        {
            // For example, User01 gives 6 without third-generation APC and 0 with it.
            // Level1..Level4 give -1 when third-generation APC is on.
            int keyboardAPC = -1;

            if (keyboardSupport_3rdGenAPC)
            {
                if (LibParam.ApcLevel.User01 <= apcLevel && apcLevel <= LibParam.ApcLevel.User16)
                {
                    keyboardAPC = ((int)apcLevel - (int)LibParam.ApcLevel.User01);
                }
            }
            else
            {
                if ( LibParam.ApcLevel.Level1 <= apcLevel && apcLevel <= LibParam.ApcLevel.Level4)
                {
                    keyboardAPC = ((int)apcLevel - (int)LibParam.ApcLevel.Level1);
                }
                else if (LibParam.ApcLevel.User01 <= apcLevel && apcLevel <= LibParam.ApcLevel.User16)
                {
                    keyboardAPC = ((int)apcLevel - (int)LibParam.ApcLevel.User01 + 6);

                }
            }

            return keyboardAPC;
        }


        /// <summary>
        /// Encodes ApcFunction and ApcLevel into the active scene's mode byte, copies every
        /// Button's levels into the per-key APC tables, rebuilds the bit planes and sends each
        /// touched block. The edit map changes as it goes, so after a failure some blocks can be
        /// edited but unsent. Those go out with the next successful write of the same block.
        /// </summary>
        public LibParam.AppError R3_ApplyApcLevel()
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            #region アプリ独自機能
            if (result == LibParam.AppError.NoError)
            {
                int ApcMode = 0;
                {
                    switch (ApcFunction)
                    {
                        case LibParam.FunctionItem.Collective:
                            // With Collective, ApcLevel must be one of Level1..Level4. Any other
                            // level returns BadParam and nothing is written.
                            if (ApcLevel == LibParam.ApcLevel.Level1 ||
                                ApcLevel == LibParam.ApcLevel.Level2 ||
                                ApcLevel == LibParam.ApcLevel.Level3 ||
                                ApcLevel == LibParam.ApcLevel.Level4)
                            {
                                // Collective levels map to mode bytes 0..3, matching the decoding
                                // in Update_ApcLevelWithScene.
                                ApcMode = (ApcLevel == LibParam.ApcLevel.Level1) ? 0 :
                                          (ApcLevel == LibParam.ApcLevel.Level2) ? 1 :
                                          (ApcLevel == LibParam.ApcLevel.Level3) ? 2 :
                                          (ApcLevel == LibParam.ApcLevel.Level4) ? 3 : -1;

                            }
                            else
                            {
                                result = LibParam.AppError.BadParam;
                            }
                            break;
                        case LibParam.FunctionItem.Separate1:
                        case LibParam.FunctionItem.Separate2:
                        case LibParam.FunctionItem.Separate3:
                        case LibParam.FunctionItem.Separate4:
                            if (keyboardSupport_3rdGenAPC)
                            {
                                ApcMode = (ApcFunction == LibParam.FunctionItem.Separate1) ? 0 :
                                          (ApcFunction == LibParam.FunctionItem.Separate2) ? 1 :
                                          (ApcFunction == LibParam.FunctionItem.Separate3) ? 2 :
                                          (ApcFunction == LibParam.FunctionItem.Separate4) ? 3 : -1;
                            }
                            else
                            {
                                // Without third-generation APC, the separate planes are encoded as
                                // 4 and 5. Separate3 or 4 gives -1, which is then stored as 0xFF.
                                ApcMode = (ApcFunction == LibParam.FunctionItem.Separate1) ? 4 :
                                          (ApcFunction == LibParam.FunctionItem.Separate2) ? 5 : -1;
                            }
                            break;

                        default: result = LibParam.AppError.BadParam; break;
                    }
                }
                if (result == LibParam.AppError.NoError)
                {
                    // The mode is stored in the active scene's byte of the APC-mode block.
                    result = SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, mScene, ApcMode);
                    if (result == LibParam.AppError.NoError)
                    {
                        result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_MODE);
                    }
                }
            }

			if (result == LibParam.AppError.NoError)
			{
				for (int i = 0; i < this.KeytopList.Count(); i++)
				{
					if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
					{
						// The per-key tables use Code - 1, the same indexing as LoadDeviceParam.
						int index = this.KeytopList[i].Code - 1;
						int ApcKey1 = ApcAppLevelToKeyboardParam(this.KeytopList[i].ApcLevel[0]);
						int ApcKey2 = ApcAppLevelToKeyboardParam(this.KeytopList[i].ApcLevel[1]);
						// Both levels must map to a device value, otherwise the whole apply stops
						// with BadParam. The following keys are still walked, but their writes are
						// skipped.
						if (ApcKey1 != -1 && ApcKey2 != -1)
						{
							result = SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_1, index, ApcKey1);
							if (result == LibParam.AppError.NoError)
							{
								result = SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_2, index, ApcKey2);
							}
						}
						else
						{
							result = LibParam.AppError.BadParam;
						}

						if (result == LibParam.AppError.NoError && this.keyboardSupport_3rdGenAPC)
						{
							int ApcKey3 = ApcAppLevelToKeyboardParam(this.KeytopList[i].ApcLevel[2]);
							int ApcKey4 = ApcAppLevelToKeyboardParam(this.KeytopList[i].ApcLevel[3]);
							if (ApcKey3 != -1 && ApcKey4 != -1)
							{
								result = SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_3, index, ApcKey3);
								if (result == LibParam.AppError.NoError)
								{
									result = SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SEPARATE_4, index, ApcKey4);
								}
							}
							else
							{
								result = LibParam.AppError.BadParam;
							}
						}
					}
				}

				if (result == LibParam.AppError.NoError)
				{
					// Each per-key APC table is four blocks of one byte per key, for 128 keys. The
					// loop stops at the first failed block.
					for (int i = 0; result == LibParam.AppError.NoError && i < 4; result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SEPARATE_1 + i), i++) { }
					for (int i = 0; result == LibParam.AppError.NoError && i < 4; result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SEPARATE_2 + i), i++) { }

					if (this.keyboardSupport_3rdGenAPC)
					{
						for (int i = 0; result == LibParam.AppError.NoError && i < 4; result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SEPARATE_3 + i), i++) { }
						for (int i = 0; result == LibParam.AppError.NoError && i < 4; result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SEPARATE_4 + i), i++) { }
					}
				}
			}

            if (result == LibParam.AppError.NoError)
            {
                // The first two planes are rebuilt for X1, dynamic third-generation APC or
                // hold-swap boards. Which bits are written inside depends on the narrower checks.
                if (this.KeyboardSeries == R3_KeyboardSeries.X1 || keyboardSupport_3rdGenAPCdynamic || keyboardSupport_HoldSwap)
                {
                    int bitPlane0 = R3_ROM_BLOCK_DYNAMIC_APC_1 * 32;
                    int bitPlane1 = R3_ROM_BLOCK_DYNAMIC_APC_2 * 32;

                    for (int i = 0; i < this.KeytopList.Count(); i++)
                    {
                        if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                        {
                            int index = this.KeytopList[i].Code - 1;
                            bitPlane0 = R3_ROM_BLOCK_DYNAMIC_APC_1 * 32 + index / 8;
                            bitPlane1 = R3_ROM_BLOCK_DYNAMIC_APC_2 * 32 + index / 8;
                            byte bitBit = (byte)(0x80 >> (7 - (index % 8)));
                            // The bit layout matches the load path: least significant bit first,
                            // with hold-swap bits 16 bytes further on.
                            byte notBitBit = (byte)~bitBit;

                            if (this.KeyboardSeries ==  R3_KeyboardSeries.X1 || this.keyboardSupport_3rdGenAPCdynamic)
                            {
                                if (this.KeytopList[i].MashAssist[0]) this.EditMemoryMapROM[bitPlane0] |= bitBit;
                                else this.EditMemoryMapROM[bitPlane0] &= notBitBit;

                                if (this.KeytopList[i].MashAssist[1]) this.EditMemoryMapROM[bitPlane1] |= bitBit;
                                else this.EditMemoryMapROM[bitPlane1] &= notBitBit;
                            }
                            if (this.keyboardSupport_HoldSwap)
                            {
                                if (this.KeytopList[i].HoldSwap[0]) this.EditMemoryMapROM[bitPlane0 + 16] |= bitBit;
                                else this.EditMemoryMapROM[bitPlane0 + 16] &= notBitBit;

                                if (this.KeytopList[i].HoldSwap[1]) this.EditMemoryMapROM[bitPlane1 + 16] |= bitBit;
                                else this.EditMemoryMapROM[bitPlane1 + 16] &= notBitBit;
                            }
                        }
                    }

                    // The second assignment overwrites the first result, so only the second
                    // block's result is kept.
                    result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_DYNAMIC_APC_1);
                    result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_DYNAMIC_APC_2);
                }
            }
            if (result == LibParam.AppError.NoError)
            {
                if (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P || keyboardSupport_3rdGenAPCdynamic || keyboardSupport_HoldSwap)
                {
                    int bitPlane2 = R3_ROM_BLOCK_DYNAMIC_APC_3 * 32;
                    int bitPlane3 = R3_ROM_BLOCK_DYNAMIC_APC_4 * 32;

                    for (int i = 0; i < this.KeytopList.Count(); i++)
                    {
                        if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                        {
                            int index = this.KeytopList[i].Code - 1;
                            bitPlane2 = R3_ROM_BLOCK_DYNAMIC_APC_3 * 32 + index / 8;
                            bitPlane3 = R3_ROM_BLOCK_DYNAMIC_APC_4 * 32 + index / 8;
                            byte bitBit = (byte)(0x80 >> (7 - (index % 8)));
                            byte notBitBit = (byte)~bitBit;

                            if (this.keyboardSupport_3rdGenAPC)
                            {
                                if (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P || keyboardSupport_3rdGenAPCdynamic )
                                {
                                    if (this.KeytopList[i].MashAssist[2]) this.EditMemoryMapROM[bitPlane2] |= bitBit;
                                    else this.EditMemoryMapROM[bitPlane2] &= notBitBit;

                                    if (this.KeytopList[i].MashAssist[3]) this.EditMemoryMapROM[bitPlane3] |= bitBit;
                                    else this.EditMemoryMapROM[bitPlane3] &= notBitBit;
                                }
                            }
                            if (this.keyboardSupport_HoldSwap)
                            {
                                if (this.KeytopList[i].HoldSwap[2]) this.EditMemoryMapROM[bitPlane2 + 16] |= bitBit;
                                else this.EditMemoryMapROM[bitPlane2 + 16] &= notBitBit;

                                if (this.KeytopList[i].HoldSwap[3]) this.EditMemoryMapROM[bitPlane3 + 16] |= bitBit;
                                else this.EditMemoryMapROM[bitPlane3 + 16] &= notBitBit;
                            }
                        }
                    }

                    result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_DYNAMIC_APC_3);
                    result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_DYNAMIC_APC_4);
                }

                // Block 48 was already sent for the mode byte, which brought its default copy in
                // line. This second send therefore happens only when the tap-time bytes differ
                // from what was just sent.
                if (keyboardSupport_HoldSwap)
                {
                    int blockStart = R3_ROM_BLOCK_APC_MODE * 32;
                    // This is the reverse of the load conversion. The value is clamped to
                    // 100..2500, then converted as ms / 100 * 10. For example, 1250 gives 12 * 10
                    // = 120, so any sub-100 ms part is lost.
                    EditMemoryMapROM[blockStart + 16 + 0] = (byte)(Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min(this.HoldSwapTapTime[0], R3_HOLDSWAP_MAX_TAPTIME)) / R3_HOLDSWAP_MIN_TAPTIME * R3_MAX_EFFECT_GRADATION_COUNT);
                    EditMemoryMapROM[blockStart + 16 + 1] = (byte)(Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min(this.HoldSwapTapTime[1], R3_HOLDSWAP_MAX_TAPTIME)) / R3_HOLDSWAP_MIN_TAPTIME * R3_MAX_EFFECT_GRADATION_COUNT);
                    EditMemoryMapROM[blockStart + 16 + 2] = (byte)(Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min(this.HoldSwapTapTime[2], R3_HOLDSWAP_MAX_TAPTIME)) / R3_HOLDSWAP_MIN_TAPTIME * R3_MAX_EFFECT_GRADATION_COUNT);
                    EditMemoryMapROM[blockStart + 16 + 3] = (byte)(Math.Max(R3_HOLDSWAP_MIN_TAPTIME, Math.Min(this.HoldSwapTapTime[3], R3_HOLDSWAP_MAX_TAPTIME)) / R3_HOLDSWAP_MIN_TAPTIME * R3_MAX_EFFECT_GRADATION_COUNT);
                    result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_MODE);
                }
            }
            #endregion
            return result;
        }


        /// <summary>
        /// keyCode is used as the RAM block number without adjustment. The 32 bytes go only into
        /// the default RAM copy, and the edit map keeps its old bytes.
        /// </summary>
        public LibParam.AppError R3_ReadKeyStatus(int keyCode, out R3_KeyStatus keyStatus)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            keyStatus = new R3_KeyStatus();
            // isBusy is set only for the duration of the read. It is a plain field, so concurrent
            // callers are not excluded.
            this.isBusy = true;

            byte[] readReport;

            result = CMD_ReadRAM(keyCode, out readReport);
            if (result == LibParam.AppError.NoError)
            {
                // The key code doubles as the RAM block number. Its 32 bytes are cached, then
                // parsed big-endian: status, lock, raw, min, max and eight thresholds.
                Array.Copy(readReport, 0, DefalutMemoryMapRAM, keyCode * R3_MEM_BLOCK_LEGTH, readReport.Length);
                keyStatus.status = readReport[0];
                keyStatus.is_lock = readReport[1];
                keyStatus.RawData = (UInt16)((readReport[2] << 8) + readReport[3]);
                keyStatus.Minimum = (UInt16)((readReport[4] << 8) + readReport[5]);
                keyStatus.Maximum = (UInt16)((readReport[6] << 8) + readReport[7]);
                for (int i = 0; i < 8; i++)
                {
                    keyStatus.Thresh[i] = (UInt16)((readReport[8 + i * 2] << 8) + readReport[9 + i * 2]);
                }
            }
            this.isBusy = false;

            return result;
        }

        public bool isBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
            }
        }

        public LibParam.AppError R3_UpdateHeatmap()
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            this.isBusy = true;

            // This refreshes RAM blocks 128..143, which is 16 blocks of 32 bytes, or 128 four-byte
            // counters. The loop stops at the first failure.
            for (int i = 0; result == LibParam.AppError.NoError && i < 16; result = R3_UpdateMemory(R3_MemorySurface.RAM, R3_RAM_BLOCK_KEY_COUNT + i), i++) ;

            // Hybrid boards also refresh the pairing and last-connected blocks inside the same
            // busy window.
            if (result == LibParam.AppError.NoError && (keyboardConnectType == R3_KeyboardConnectType.Hybrid))
            {
                result = R3_PairingInfo();
            }

            this.isBusy = false;

            return result;
        }
        /// <summary>
        /// Refreshes both map copies of blocks 158 and 160. A failure on the first block skips the
        /// second.
        /// </summary>
        private LibParam.AppError R3_PairingInfo()
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            if (result == LibParam.AppError.NoError)
            {
                result = R3_UpdateMemory(R3_MemorySurface.RAM, R3_RAM_BLOCK_SLOT_PAIRING);
            }
            if (result == LibParam.AppError.NoError)
            {
                result = R3_UpdateMemory(R3_MemorySurface.RAM, R3_RAM_BLOCK_SLOT_LAST_CONECTED);
            }
            return result;
        }

        public bool isStatusEnable
        {
            get
            {
                return _isStatusEnable;
            }
            set
            {
                _isStatusEnable = value;
            }
        }


        #endregion

        #region KeyboardEntryR3メソッド(オーバーラップ)
		/// <summary>
		/// Reads the edit map only. Any nonzero byte counts as on, while X1_SetMacroSwitch stores
		/// exactly 1 or 0.
		/// </summary>
		public LibParam.AppError X1_GetMacroSwitch(out bool enableMacro)
        {
			int result = 0;
			enableMacro = (RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_MACRO_SWITCH, 0x00) != 0);
			return (LibParam.AppError)result;
		}
        /// <summary>
        /// The whole block is sent, so bytes 1 and 2 of block 7 (the GX1P kill-switch flag and the
        /// scene) go out in the same write.
        /// </summary>
        public LibParam.AppError X1_SetMacroSwitch(bool enableMacro)
        {
			SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_MACRO_SWITCH, 0x00, (enableMacro ? 0x01 : 0x00));
            return _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_MACRO_SWITCH);
		}

        public LibParam.AppError X1_GetMacro(int macroIndex, out MacroParam macroParam)
        {
			LibParam.AppError result = LibParam.AppError.NoError;

			// Each macro takes four 32-byte blocks starting at block 8. The first holds the name
			// (bytes 0..15), loop mode (16) and next macro (17). The next three hold 48 big-endian
			// words, which is 96 bytes. Macro 2 therefore starts at block 16.
			int blockNo = R3_ROM_BLOCK_MACRO_TABLE + (4 * macroIndex);

			macroParam = new MacroParam();

			RefMemoryMapAscii(R3_MemorySurface.ROM, blockNo, out macroParam.Name, 16);
			macroParam.MacroArray = new UInt16[R3_MAX_MACRO_ARRAY_COUNT];
			for (int i = 0; i < R3_MAX_MACRO_ARRAY_COUNT; i++)
			{
				// The index runs 0..47 from block blockNo + 1, so word 16 lands in block blockNo +
				// 2 at byte 0. The word offset is allowed to run past one block into the next.
				macroParam.MacroArray[i] = RefMemoryMapWord(R3_MemorySurface.ROM, blockNo + 1, i);
			}
			macroParam.LoopMode = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 16);
			macroParam.NextMacro = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 17);

			return result;
		}


        public LibParam.AppError X1_SetMacro(int macroIndex, MacroParam param)
        {
			LibParam.AppError result = LibParam.AppError.NoError;

			// The block arithmetic matches X1_GetMacro: macro 7 occupies blocks 36..39, the last
			// of the macro table.
			int blockNo = R3_ROM_BLOCK_MACRO_TABLE + (4 * macroIndex);

			// This must come before the LoopMode and NextMacro bytes. The ASCII write clears bytes
			// 16..31 of the block, so writing the name afterwards would zero bytes 16 and 17.
			SetMemoryMapAscii(R3_MemorySurface.ROM, blockNo, param.Name, 16);
			for (int i = 0; i < R3_MAX_MACRO_ARRAY_COUNT; i++)
			{
				// Slots past the caller's array are written as zero, so a shorter MacroArray
				// clears the rest of the 48-entry table.
				SetMemoryMapWord(R3_MemorySurface.ROM, blockNo + 1, i, (i < param.MacroArray.Length) ? param.MacroArray[i] : (byte)0);
			}
			SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 16, param.LoopMode);
			SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 17, param.NextMacro);

			// Four blocks are always sent because the name, the loop and next bytes, and the word
			// table span blockNo..blockNo+3. Only the last block's result is returned.
			for (int i = 0; i < 4; i++)
			{
                result = _CMD_WriteWithUpdateROM(blockNo + i);
            }

            return result;
        }

        /// <summary>
        /// keyButton is a 0-based bit index: bit keyButton % 8 of byte keyButton / 8. For example,
        /// 13 tests bit 0x20 of byte 1, which is the bit LoadDeviceParam_X1 uses for key code 14.
        /// </summary>
        public LibParam.AppError X1_GetDynamicAPC_1(int keyButton, out bool dynamicSwitch)
        {
			int result = 0;
			int BitMapOffset = keyButton / 8;
			dynamicSwitch = (RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_DYNAMIC_APC_1, BitMapOffset) & (1 << (keyButton % 8))) != 0;
			return (LibParam.AppError)result;
		}

		/// <summary>
		/// With sendKeyboard false only the edit map changes, so several keys can be set before one
		/// write of block 46.
		/// </summary>
		public LibParam.AppError X1_SetDynamicAPC_1(int keyButton, bool dynamicSwitch, bool sendKeyboard)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

			int BitMapOffset = keyButton / 8;
			byte Bitmap = (byte)(1 << (keyButton % 8));
			if (dynamicSwitch) EditMemoryMapROM[R3_ROM_BLOCK_DYNAMIC_APC_1 * 32 + BitMapOffset] |= Bitmap;
			else EditMemoryMapROM[R3_ROM_BLOCK_DYNAMIC_APC_1 * 32 + BitMapOffset] &= (byte)~Bitmap;

			if (sendKeyboard)
			{
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_DYNAMIC_APC_1);
            }

            return result;
        }

        /// <summary>
        /// Uses the same bit layout as X1_GetDynamicAPC_1, on block 47.
        /// </summary>
        public LibParam.AppError X1_GetDynamicAPC_2(int keyButton, out bool dynamicSwitch)
        {
			int result = 0;
			int BitMapOffset = keyButton / 8;
			dynamicSwitch = (RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_DYNAMIC_APC_2, BitMapOffset) & (1 << (keyButton % 8))) != 0;
			return (LibParam.AppError)result;
		}

		public LibParam.AppError X1_SetDynamicAPC_2(int keyButton, bool dynamicSwitch, bool sendKeyboard)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

			int BitMapOffset = keyButton / 8;
			byte Bitmap = (byte)(1 << (keyButton % 8));
			if (dynamicSwitch) EditMemoryMapROM[R3_ROM_BLOCK_DYNAMIC_APC_2 * 32 + BitMapOffset] |= Bitmap;
			else EditMemoryMapROM[R3_ROM_BLOCK_DYNAMIC_APC_2 * 32 + BitMapOffset] &= (byte)~Bitmap;

			if (sendKeyboard)
			{
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_DYNAMIC_APC_2);
            }
            return result;
        }

        /// <summary>
        /// Block 96 layout: byte 0 brightness, byte 1 caps link, bytes 2..4 caps RGB, byte 5 scroll
        /// link, bytes 6..8 scroll RGB, and byte 13 the power-on pattern.
        /// </summary>
        private LibParam.AppError X1_GetIlmBaseSetting(out X1_IllumiBrightness brightness, out bool capsKyeLink, out bool scrollKyeLink, out bool numKyeLink, out Color capsLockColor, out Color scrollLockColor, out X1_IllumiPattern powerOnEffect)
        {
			int result = 0;
			brightness = X1_IllumiBrightness.HIGH;
			capsKyeLink = false;
			scrollKyeLink = false;
			numKyeLink = false;
			powerOnEffect = X1_IllumiPattern.Pattern1;

			brightness = (X1_IllumiBrightness)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 0);
			capsKyeLink = (RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 1) != 0);

			byte capsR = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 2);
			byte capsG = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 3);
			byte capsB = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 4);
			capsLockColor = Color.FromRgb(capsR, capsG, capsB);

			scrollKyeLink = (RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 5) != 0);

			byte scrollR = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 6);
			byte scrollG = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 7);
			byte scrollB = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 8);
			scrollLockColor = Color.FromRgb(scrollR, scrollG, scrollB);

			powerOnEffect = (X1_IllumiPattern)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 13);

			return (LibParam.AppError)result;
        }

        /// <summary>
        /// Only bytes 0..8 and 13 change. The rest of block 96 is sent with whatever the edit map
        /// holds.
        /// </summary>
        private LibParam.AppError X1_SetIlmBaseSetting(X1_IllumiBrightness brightness, bool capsKyeLink, bool scrollKyeLink, bool numKyeLink, Color capsLockColor, Color scrollLockColor, X1_IllumiPattern powerOnEffect)
        {
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 0, (int)brightness);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 1, capsKyeLink ? 1 : 0);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 2, capsLockColor.R);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 3, capsLockColor.G);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 4, capsLockColor.B);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 5, scrollKyeLink ? 1 : 0);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 6, scrollLockColor.R);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 7, scrollLockColor.G);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 8, scrollLockColor.B);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_BASIC, 13, (int)powerOnEffect);
            return _CMD_WriteWithUpdateROM( R3_ROM_BLOCK_ILLUMI_BASIC );
        }

        private LibParam.AppError X1_GetIlmLightSetting(int iSurface,out X1_IllumiEffect oNormalMode, out X1_IllumiEffect oIdleMode, out int oIdleEnterTime)
        {
			int result = 0;

			// Each lighting surface uses three bytes (normal, idle, idle time) from byte 0. Bytes
			// 12..15 hold per-scene surface numbers, so surfaces 0..3 fit in bytes 0..11.
			int offset = iSurface * 3;
			// For example, surface 2 uses bytes 6, 7 and 8.
			oNormalMode = (X1_IllumiEffect)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, offset + 0);
			oIdleMode = (X1_IllumiEffect)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, offset + 1);
			oIdleEnterTime = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, offset + 2);

			return (LibParam.AppError)result;
		}

        private LibParam.AppError X1_SetIlmLightSetting(int iSurface, X1_IllumiEffect iNormalMode, X1_IllumiEffect iIdleMode, int iIdleEnterTime)
        {
            int offset = iSurface * 3;
            // The enum is cast to a byte, so None (-1) is stored as 0xFF, the same byte as OFF.
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, offset + 0, (byte)iNormalMode);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, offset + 1, (byte)iIdleMode);
            SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, offset + 2, (byte)iIdleEnterTime);
            return _CMD_WriteWithUpdateROM( R3_ROM_BLOCK_ILLUMI_LIGHT );
        }

        private LibParam.AppError X1_GetIlmKeyEffect(int keyButton, out X1_IllumiIdleEffect keyEffect, out Color singleColor)
        {
			int result = (int)LibParam.AppError.NoError;
            keyEffect = X1_IllumiIdleEffect.Effect1;
            singleColor = Colors.White;
			return (LibParam.AppError)result;
		}

        private LibParam.AppError X1_SetIlmKeyEffect(int keyButton, X1_IllumiIdleEffect keyEffect, Color singleColor)
        {
            return LibParam.AppError.NoError;
        }

        private LibParam.AppError X1_GetIlmKeyAction(int keyButton, out X1_IllumiIdleEffect keyAction)
        {
			int result = (int)LibParam.AppError.NoError;
            keyAction = X1_IllumiIdleEffect.Effect1;
			return (LibParam.AppError)result;
		}

        private LibParam.AppError X1_SetIlmKeyAction(int keyButton, X1_IllumiIdleEffect keyAction)
        {
            return LibParam.AppError.NoError;
        }
        

        public LibParam.AppError X1_GetIlmEditEffect(int effectIndex, out EffectParam effectParam)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            // Each effect takes two blocks from block 118. The first holds the name (0..15), type
            // (16), speed (17), size (18), gradation count (21) and up to 10 gradation positions
            // (22..31). The second holds 10 RGB triples in bytes 0..29.
            int blockNo = R3_ROM_BLOCK_EFFECT_TABLE + 2 * effectIndex;

            effectParam = new EffectParam();

            RefMemoryMapAscii(R3_MemorySurface.ROM, blockNo, out effectParam.Name, 16);




			effectParam.Type = (X1_IllumiEffectType)RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 16);
			effectParam.Speed = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 17);
			effectParam.Size = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 18);

			effectParam.gradCount = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 21);
			// The count is clamped to 0..10 so a corrupt byte cannot index past the 10-slot
			// position and colour arrays.
			effectParam.gradCount = Math.Max(0, Math.Min(effectParam.gradCount, R3_MAX_EFFECT_GRADATION_COUNT));
			effectParam.gradPosition = new byte[R3_MAX_EFFECT_GRADATION_COUNT];
			effectParam.gradColor = new Color[R3_MAX_EFFECT_GRADATION_COUNT];
			for (int i = 0; i < effectParam.gradCount; i++)
			{
				effectParam.gradPosition[i] = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo, 22 + i);

				byte gradR = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo + 1, i * 3 + 0);
				byte gradG = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo + 1, i * 3 + 1);
				byte gradB = RefMemoryMapByte(R3_MemorySurface.ROM, blockNo + 1, i * 3 + 2);
				effectParam.gradColor[i] = Color.FromRgb(gradR, gradG, gradB);
			}

			return result;
		}

        public LibParam.AppError X1_SetIlmEditEffect(int effectIndex, EffectParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            // Effects 0..5 map to blocks 118..129, so effect 5 uses blocks 128 and 129.
            int blockNo = R3_ROM_BLOCK_EFFECT_TABLE + 2 * effectIndex;

            // This must come before the type, speed, size and gradation bytes. The ASCII write
            // zeroes bytes 16..31 of this block.
            SetMemoryMapAscii(R3_MemorySurface.ROM, blockNo, param.Name, 16);

            SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 16, (byte)param.Type);
			SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 17, param.Speed);
			SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 18, param.Size);

			SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 21, param.gradCount);
            for (int i = 0; i < R3_MAX_EFFECT_GRADATION_COUNT; i++)
            {
                // Entries past gradCount are written as zero so stale gradations are cleared.
                // param.gradPosition and gradColor must hold at least gradCount entries.
                SetMemoryMapByte(R3_MemorySurface.ROM, blockNo, 22 + i, (i < param.gradCount) ? param.gradPosition[i] : (byte)0);
                SetMemoryMapByte(R3_MemorySurface.ROM, blockNo + 1, i * 3 + 0, (i < param.gradCount) ? param.gradColor[i].R : (byte)0);
                SetMemoryMapByte(R3_MemorySurface.ROM, blockNo + 1, i * 3 + 1, (i < param.gradCount) ? param.gradColor[i].G : (byte)0);
                SetMemoryMapByte(R3_MemorySurface.ROM, blockNo + 1, i * 3 + 2, (i < param.gradCount) ? param.gradColor[i].B : (byte)0);
            }
			// Both blocks are sent, and only the second block's result is returned.
			for (int i = 0; i < 2; i++)
			{
                result = _CMD_WriteWithUpdateROM(blockNo + i);
            }

            return result;
        }





        public LibParam.AppError X1_GetIlmEditAction(int actionIndex, out ActionParam actionParam)
        {
			int result = 0;

			// Each action takes one block, so actions 0..5 use blocks 130..135. The name is bytes
			// 0..15, the type byte 16, the speed byte 17 and the colour bytes 19..21.
			int offset = R3_ROM_BLOCK_ACTION_TABLE + actionIndex;

			actionParam = new ActionParam();

			RefMemoryMapAscii(R3_MemorySurface.ROM, offset, out actionParam.Name, 16);

			int type = RefMemoryMapByte(R3_MemorySurface.ROM, offset, 16);
			// A stored 0 reads as Fade, 1 as Line, and anything else as Fade.
			actionParam.Type = (type == 0x00) ? X1_IllumiEffectType.Fade : (type == 0x01) ? X1_IllumiEffectType.Line : X1_IllumiEffectType.Fade;
			actionParam.Speed = RefMemoryMapByte(R3_MemorySurface.ROM, offset, 17);
			byte valueR = RefMemoryMapByte(R3_MemorySurface.ROM, offset, 19);
			byte valueG = RefMemoryMapByte(R3_MemorySurface.ROM, offset, 20);
			byte valueB = RefMemoryMapByte(R3_MemorySurface.ROM, offset, 21);
			actionParam.Color = Color.FromRgb(valueR, valueG, valueB);

			return (LibParam.AppError)result;
		}

        public LibParam.AppError X1_SetIlmEditAction(int actionIndex, ActionParam param)
        {
            int offset = R3_ROM_BLOCK_ACTION_TABLE + actionIndex;
            // This must come before the type, speed and colour bytes, because the ASCII write
            // zeroes bytes 16..31 of the action block.
            SetMemoryMapAscii(R3_MemorySurface.ROM, offset, param.Name, 16);
            // Fade is written as 0 and Line as 1. Every other type is written as 2, which reads
            // back as Fade.
            byte pType = (byte)((param.Type == X1_IllumiEffectType.Fade) ? 0x00 : (param.Type == X1_IllumiEffectType.Line) ? 0x01 : 0x02);
		    SetMemoryMapByte(R3_MemorySurface.ROM, offset, 16, pType);
			SetMemoryMapByte(R3_MemorySurface.ROM, offset, 17, param.Speed);
			SetMemoryMapByte(R3_MemorySurface.ROM, offset, 19, param.Color.R);
			SetMemoryMapByte(R3_MemorySurface.ROM, offset, 20, param.Color.G);
			SetMemoryMapByte(R3_MemorySurface.ROM, offset, 21, param.Color.B);
			return _CMD_WriteWithUpdateROM(offset );
        }


        /// <summary>
        /// User APC entry. ActuationPoint is stored as a 16-bit word, both distances are single
        /// bytes, and the switch is stored as 1 or 0.
        /// </summary>
        public class R3_ApcUserCustomParam
        {
            public int ActuationPoint;
            public int DynamicModeOffDistance;
            public int DynamicModeOnDistance;
            public bool DynamicModeContinuousSwitch;
        }
        public LibParam.AppError R3_GetApcUserCustomSetting(int apcIndex, out R3_ApcUserCustomParam apcUserCustomParam)
        {
			LibParam.AppError result = LibParam.AppError.NoError;

			apcUserCustomParam = new R3_ApcUserCustomParam();

            // The R3-family and T1 branches of LoadDeviceParam read blocks 4..6 under the same
            // condition. For example, apcIndex 3 uses byte 6 of block 4, bytes 6..7 of block 5,
            // and bytes 6 and 7 of block 6.
            if (keyboardSupport_ApcUserCustom || keyboardSupport_3rdGenAPC)
            {
                // Each user APC index uses byte index * 2 of the continuous block, word index of
                // the actuation block, and two bytes (off, on) of the sensitivity block. Sixteen
                // indexes fill each 32-byte block.
                apcUserCustomParam.DynamicModeContinuousSwitch = RefMemoryMapByte( R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_CONTINUOUS, (apcIndex*2) + 0 ) != 0;
                apcUserCustomParam.ActuationPoint = RefMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_ACTUATION_POINT, (apcIndex));
                apcUserCustomParam.DynamicModeOffDistance = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_SENSITIVITY, (apcIndex * 2) + 0);
                apcUserCustomParam.DynamicModeOnDistance = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_SENSITIVITY, (apcIndex * 2) + 1);
            }
			else 
			{
                result = LibParam.AppError.BadDevice;
            }
            return result;
        }

        /// <summary>
        /// With withUpdate false only the edit map changes. Several entries can be set that way
        /// before a final call with withUpdate true sends the three blocks.
        /// </summary>
        public LibParam.AppError R3_SetApcUserCustomSetting(int apcIndex, R3_ApcUserCustomParam apcUserCustomParam, bool withUpdate = true)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            if (keyboardSupport_ApcUserCustom || keyboardSupport_3rdGenAPC)
            {
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_CONTINUOUS, (apcIndex * 2) + 0, (apcUserCustomParam.DynamicModeContinuousSwitch ? 1 : 0));
                SetMemoryMapWord(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_ACTUATION_POINT, apcIndex, apcUserCustomParam.ActuationPoint);
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_SENSITIVITY, (apcIndex * 2) + 0, apcUserCustomParam.DynamicModeOffDistance);
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_SUSTOM_SENSITIVITY, (apcIndex * 2) + 1, apcUserCustomParam.DynamicModeOnDistance);
                if (withUpdate)
                {
                    if (result == LibParam.AppError.NoError)
                    {
                        // The three blocks are written in order, and a failure stops the remaining
                        // writes.
                        result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SUSTOM_CONTINUOUS);
                    }
                    if (result == LibParam.AppError.NoError)
                    {
                        result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SUSTOM_ACTUATION_POINT);
                    }
                    if (result == LibParam.AppError.NoError)
                    {
                        result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_SUSTOM_SENSITIVITY);
                    }
                }
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }
            return result;
        }

        public LibParam.AppError R3_GetKillSwitchSetting(out bool switchEnable)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            if (keyboardSupport_ApcUserCustom)
            {
                // The old kill-switch enable flag is byte 1 of the APC-mode block, the same byte
                // as record 0's enable flag in GX1_GetKillSwitchParam.
                switchEnable = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, 1) != 0;
            }
            else
            {
                result = LibParam.AppError.BadDevice;
                switchEnable = false;
            }
            return result;
        }

        public LibParam.AppError R3_SetKillSwitchSetting(bool switchEnable)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            if (keyboardSupport_ApcUserCustom)
            {
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, 1, switchEnable ? 1 : 0);
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_MODE);
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }
            return result;
        }



        /// <summary>
        /// These are the values stored in a kill-switch pair's mode byte.
        /// </summary>
        public enum X1_KillSwitchAction : int
        {
            OFF = 0x0,
            Neutral = 0x1,
            ForwordPriority = 0x2,
            BackwardPriority = 0x3,
            Key1Priority = 0x4,
            Key2Priority = 0x5
        }

        /// <summary>
        /// Holds both kill-switch layouts: Enabe with Pair1 and Pair2 for the older record, and
        /// Param for the eight GX1P pairs. The constructor creates every Param entry, each with
        /// four plane flags.
        /// </summary>
        public class GX1_KillSwitchParam
        {
            public bool Enabe;
            public byte Pair1_Key1;
            public byte Pair1_Key2;
            public X1_KillSwitchAction Pair1_Mode;
            public byte Pair2_Key1;
            public byte Pair2_Key2;
            public X1_KillSwitchAction Pair2_Mode;

            public KillSwitchParam[] Param = new KillSwitchParam[8];
            public class KillSwitchParam
            {
                public byte Pair_Key1;
                public byte Pair_Key2;
                public X1_KillSwitchAction Pair_Mode;
                public bool[] Pare_Apc = new bool[4];
            }

            public GX1_KillSwitchParam()
            {
                for(int i = 0; i < Param.Length; i++)
                {
                    Param[i] = new KillSwitchParam();
                }
            }
        }
        public LibParam.AppError GX1_GetKillSwitchParam(int index, out GX1_KillSwitchParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            param = new GX1_KillSwitchParam();

            if (keyboardSupport_ApcUserCustom && keyboardSupport_KillSwitchEdit)
            {
                // On GX1P, index is not used, and all eight pairs come back in one call.
                if ( keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P )
                {
                    // On this generation, the kill-switch enable flag is byte 1 of block 7, not
                    // byte 1 of the APC-mode block.
                    param.Enabe = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_MACRO_SWITCH, 1) != 0;

                    // Bytes 4..7 of the APC-mode block hold one bitmask per plane. For example,
                    // pair 2 active on planes 0 and 3 sets bit 0x04 in bytes 4 and 7.
                    byte[] apcTable = new byte[ 4 ];
                    for(int i = 0; i < apcTable.Length; i++)
                    {
                        apcTable[i] = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, 4 + i);
                    }

                    for (int i = 0; i < param.Param.Length; i++)
                    {
                        // Each of the eight pairs takes three bytes (key1, key2, mode) from byte
                        // 8, so pairs occupy bytes 8..31 of the APC-mode block.
                        int match = 8 + i * 3;
                        param.Param[i].Pair_Key1 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 0);
                        param.Param[i].Pair_Key2 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 1);
                        param.Param[i].Pair_Mode = (X1_KillSwitchAction)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 2);

                        // Bytes 4..7 hold one bitmask per APC plane, and bit i marks pair i as
                        // active on that plane. With eight pairs, i & 7 equals i.
                        byte apcBit = (byte)(1 << (i & 7));
                        for (int j = 0; j < apcTable.Length; j++)
                        {
                            param.Param[i].Pare_Apc[j] = ((apcTable[j] & apcBit) != 0);
                        }
                    }
                }
                else
                {
                    // Only indexes 0 and 1 exist in the older layout. Any other value returns
                    // BadDevice with a default param.
                    if (0 <= index && index <= 1) { }
                    else
                    {
                        result = LibParam.AppError.BadDevice;
                    }

                    if (result == LibParam.AppError.NoError)
                    {
                        // The older layout has two records of seven bytes: index 0 starts at byte
                        // 1 and index 1 at byte 8. Each record holds an enable flag, then key1,
                        // key2 and mode for two pairs. Record 0 therefore ends at byte 7, just
                        // before record 1.
                        int match = (index == 0) ? 1 : 8;
                        param.Enabe = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match) != 0;
                        param.Pair1_Key1 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 1);
                        param.Pair1_Key2 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 2);
                        param.Pair1_Mode = (X1_KillSwitchAction)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 3);
                        param.Pair2_Key1 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 4);
                        param.Pair2_Key2 = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 5);
                        param.Pair2_Mode = (X1_KillSwitchAction)RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 6);
                    }
                }
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }
        public LibParam.AppError GX1_SetKillSwitchParam(int index, GX1_KillSwitchParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;


            if (keyboardSupport_ApcUserCustom && keyboardSupport_KillSwitchEdit)
            {
                if ( keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P )
                {
                    // The enable flag shares block 7 with the macro switch and the scene byte,
                    // which go out in the same write.
                    SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_MACRO_SWITCH, 1, param.Enabe ? 1 : 0);
                    _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_MACRO_SWITCH);

                    // The masks start at zero and only set bits are OR-ed in, so a pair left false
                    // on every plane clears its bits.
                    byte[] apcTable = new byte[4];
                    for (int i = 0; i<param.Param.Length; i++)
                    {
                        int match = 8 + i * 3;
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 0, param.Param[i].Pair_Key1);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 1, param.Param[i].Pair_Key2);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 2, (byte)param.Param[i].Pair_Mode);

                        byte apcBit = (byte)(1 << (i & 7));
                        for (int j = 0; j < apcTable.Length; j++)
                        {
                            if (param.Param[i].Pare_Apc[j])
                            {
                                apcTable[j] |= apcBit;
                            }
                        }
                    }
                    for (int i = 0; i < apcTable.Length; i++)
                    {
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, 4 + i, apcTable[i]);
                    }
                    // Block 48 also holds the per-scene APC modes in bytes 0..3, which are sent
                    // together with the pairs.
                    _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_MODE);
                }
                else
                {
                    if (0 <= index && index <= 1) { }
                    else
                    {
                        result = LibParam.AppError.BadDevice;
                    }

                    if (result == LibParam.AppError.NoError)
                    {
                        // This is the older layout as read by GX1_GetKillSwitchParam. Index 0's
                        // enable byte is the same byte that R3_SetKillSwitchSetting writes.
                        int match = (index == 0) ? 1 : 8;
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match, param.Enabe ? 1 : 0);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 1, param.Pair1_Key1);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 2, param.Pair1_Key2);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 3, (byte)param.Pair1_Mode);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 4, param.Pair2_Key1);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 5, param.Pair2_Key2);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, match + 6, (byte)param.Pair2_Mode);

                        result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_MODE);
                    }
                }
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }

        public class GX1P_IllumiParam
        {
            public X1_IllumiEffect NormalMode;
            public X1_IllumiEffect IdleMode;
            public int IdleEnterTime;
        }
        /// <summary>
        /// Reads a surface by its number. Update_IllumiModeWithScene instead picks the surface
        /// through the active scene's map byte.
        /// </summary>
        public LibParam.AppError GX1_GetIllumiParam(int iSurface, out GX1P_IllumiParam param)
        {
            param = new GX1P_IllumiParam();
            return X1_GetIlmLightSetting(iSurface, out param.NormalMode, out param.IdleMode, out param.IdleEnterTime);
        }
        public LibParam.AppError GX1_SetIllumiParam(int iSurface, GX1P_IllumiParam param)
        { 
            return X1_SetIlmLightSetting(iSurface, param.NormalMode, param.IdleMode, param.IdleEnterTime);
        }

        /// <summary>
        /// The active scene. It selects the per-scene byte in the APC-mode and keymap-surface
        /// blocks, and the map byte at 12 + scene in the light block. R3_AnalyzeDeviceInfo resets
        /// it, and LoadDeviceParam reads it back from the device data.
        /// </summary>
        int mScene = 0;
        public void GX1_GetSceneSelect(out int oScene)
        {
            // Byte 2 of block 7 holds the active scene. Other generations always report scene 0.
            mScene = (keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P) ? RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_MACRO_SWITCH, 2) : 0;
            // The value comes from the edit map, so it reflects the last load or local change, not
            // a live device value.
            oScene = mScene;
        }
        public void GX1_SetSceneSelect(int iScene)
        {
            if (keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                // The scene is clamped to 0..3 to match the four per-scene bytes. Values outside
                // that range select scene 0 or 3.
                mScene = Math.Max(0, Math.Min(iScene, 3));
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_MACRO_SWITCH, 2, mScene);
                _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_MACRO_SWITCH);
                // Both refreshes read the new scene's bytes from the edit map, so ApcFunction,
                // ApcLevel and the lighting fields follow the switch at once.
                Update_ApcLevelWithScene();
                Update_IllumiModeWithScene();
            }
            else
            {
                mScene = 0;
            }
                
        }

        /// <summary>
        /// Scene table holding, for each of four scenes, its APC-mode byte, keymap surface and
        /// light surface number. The constructor creates all four entries.
        /// </summary>
        public class GX1_SceneParam
        {
            public SceneParamEntry[] Param = new SceneParamEntry[4];
            public class SceneParamEntry
            {
                public int SceneAPC;
                public int SceneKeymap;
                public int SceneLED;
            }

            public GX1_SceneParam()
            {
                for(int i = 0; i < Param.Length; i++)
                {
                    Param[i] = new SceneParamEntry();
                }
            }
        }
        /// <summary>
        /// Boards other than GX1P get four zero entries with NoError.
        /// </summary>
        public LibParam.AppError GX1_GetSceneParam(out GX1_SceneParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            param = new GX1_SceneParam();

            if (keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                for (int i = 0; i < param.Param.Length; i++)
                {
                    // Bytes 0..3 of the APC-mode block, bytes 0..3 of the keymap-surface block and
                    // bytes 12..15 of the light block each hold one value per scene.
                    param.Param[i].SceneAPC = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, i);
                    param.Param[i].SceneKeymap = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYMAP_SURFACE, i);
                    param.Param[i].SceneLED = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, 12+i);
                }
            }

            return result;
        }
        public LibParam.AppError GX1_SetSceneParam(GX1_SceneParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            if (keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                for (int i = 0; i < param.Param.Length; i++)
                {
                    SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, i, param.Param[i].SceneAPC);
                    SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEYMAP_SURFACE, i, param.Param[i].SceneKeymap);
                    SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, 12 + i, param.Param[i].SceneLED);
                }
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_APC_MODE);
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_KEYMAP_SURFACE);
                // Each write replaces result, so only the light block's result is returned.
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_ILLUMI_LIGHT);
                // The cached APC and lighting fields are refreshed because the active scene's
                // entries may have changed.
                Update_ApcLevelWithScene();
                Update_IllumiModeWithScene();
            }

            return result;
        }

        public LibParam.AppError GX1_GetPollingRate(out int value)
        {
            int result = 0;
            value = 0;
            if(keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                byte v = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_BOOT_OPTIONS, 7);
                // Only the lowest set bit among 0x01..0x08 is used: 1 means 1000, 2 means 2000, 4
                // means 4000 and 8 means 8000. Zero gives 0, and any other pattern gives -1.
                value = ((v & 0x01) != 0) ? 1000 : ((v & 0x02) != 0) ? 2000 : ((v & 0x04) != 0) ? 4000 : ((v & 0x08) != 0) ? 8000 : (v == 0) ? 0 : -1;
            }
            return (LibParam.AppError)result;
        }
        public LibParam.AppError GX1_SetPollingRate(int value)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            if (keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                // Rates other than 1000, 2000, 4000 or 8000 are ignored without an error.
                int pr = (value == 1000) ? 1 : (value == 2000) ? 2 : (value == 4000) ? 4 : (value == 8000) ? 8 : -1;
                if (pr != -1)
                {
                    byte v = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_BOOT_OPTIONS, 7);
                    // Comparing the low nibble first avoids a send when the rate is already set.
                    // For example, 0x32 with 2000 requested is left alone.
                    if( (v & 0x0F) != pr)
                    {
                        // The upper nibble of the boot byte is kept and only the low nibble is
                        // replaced. For example, 0x31 set to 8000 becomes 0x38.
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_BOOT_OPTIONS, 7, (v & 0xF0) | pr);
                        result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_BOOT_OPTIONS);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// One shortcut key: a modifier byte followed by a key-code byte.
        /// </summary>
        public class R3_ShortcutKeyParam
        {
            public byte KeyModifier;
            public byte KeyCode;
        }
        public LibParam.AppError R3_GetShortcutKeySettings(int keyIndex, out R3_ShortcutKeyParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            param = new R3_ShortcutKeyParam();

            if (keyboardSupport_ShortcutKey)
            {
                // keyIndex k uses bytes 2k and 2k + 1 of block 45, so index 15 is the last that
                // stays inside the block.
                param.KeyModifier = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_SHORTCUT_KEY, keyIndex * 2);
                param.KeyCode = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_SHORTCUT_KEY, keyIndex * 2 + 1);
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }
        public LibParam.AppError R3_SetShortcutKeySettings(int keyIndex, R3_ShortcutKeyParam param)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            if (keyboardSupport_ShortcutKey)
            {
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_SHORTCUT_KEY, keyIndex * 2, param.KeyModifier);
                SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_SHORTCUT_KEY, keyIndex * 2 + 1, param.KeyCode);
                result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_SHORTCUT_KEY);
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }

        public LibParam.AppError R4_GetProximitySensorSettings(out int proximitySensorSetting)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            proximitySensorSetting = 0;
            if (keyboardSupport_ProximitySensor)
            {
                proximitySensorSetting = 0;
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }
        public LibParam.AppError R4_SetProximitySensorSettings(int proximitySensorSetting)
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            if (keyboardSupport_ProximitySensor)
            {
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }

        public LibParam.AppError R4_GetDymamicToggleMode(int apcMode, out bool proximitySensorSetting)
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            proximitySensorSetting = false;

            if (keyboardSupport_DynamicToggleMode)
            {
                int match = (apcMode == 3) ? R3_ROM_BLOCK_DYNAMIC_APC_4 : 
                                (apcMode == 2) ? R3_ROM_BLOCK_DYNAMIC_APC_3 :
                                (apcMode == 1) ? R3_ROM_BLOCK_DYNAMIC_APC_2 :
                                (apcMode == 0) ? R3_ROM_BLOCK_DYNAMIC_APC_1 : -1;
                if (match != -1)
                {
                    proximitySensorSetting = false;
                    // Bit 0 of the first byte of the selected plane's block holds the toggle mode.
                    // An apcMode outside 0..3 leaves the result false with NoError.
                    proximitySensorSetting = ((RefMemoryMapByte(R3_MemorySurface.ROM, match, 0) & 0X01) != 0);
                }
            }
            else
            {
                result = LibParam.AppError.BadDevice;
            }

            return result;
        }
        public LibParam.AppError R4_SetDymamicToggleMode(int apcMode, bool proximitySensorSetting)
        {
            LibParam.AppError result = LibParam.AppError.BadDevice;

            return result;
        }


        #endregion

        #region KeyboardSender

        public LibParam.AppError Send_MacroSettings()
        {
			int result = 0;
			// The switch write result is discarded, and NoError is always returned.
			X1_SetMacroSwitch(MacroEnable);
            return (LibParam.AppError)result;
        }

        /// <summary>
        /// The cached fields are written as they stand. Calling this before LoadDeviceParam_X1
        /// therefore writes the class defaults, such as red lock colours and Pattern1.
        /// </summary>
        public LibParam.AppError Send_IllumiBasicSettings()
        {
            return X1_SetIlmBaseSetting(IllumiBrightness, CapsLockKeyLink, ScrollLockKeyLink, NumLockKeyLink, CapsLockColor, ScrollLockColor, IllumiPowerOnEffect);
        }

        public LibParam.AppError Send_IllumiLightSettings()
        {
            int mapIndex = 0;
            // The light values are written to the surface that the current scene maps to, not to
            // the scene number itself.
            mapIndex = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, 12 + mScene);
            return X1_SetIlmLightSetting(mapIndex, NormalMode, IdleMode, IdleEnterTime);
        }

        public LibParam.AppError Send_KeybuttonEffect()
        {
            LibParam.AppError result = LibParam.AppError.NoError;



            if (result == LibParam.AppError.NoError)
            {
                int index;
                int bitIndex;
                for (int i = 0; i < this.KeytopList.Count(); i++)
                {
                    // Only Button keys are written. Bytes for codes with no Button keep whatever
                    // the edit map holds.
                    if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                    {
                        index = this.KeytopList[i].Code - 1;
                        bitIndex = index * 4;

                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex, (byte)this.KeytopList[i].KeyEffect);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex + 1, this.KeytopList[i].KeyEffectColor.R);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex + 2, this.KeytopList[i].KeyEffectColor.G);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_EFFECT, bitIndex + 3, this.KeytopList[i].KeyEffectColor.B);
                        SetMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_KEY_ACTION, index, (byte)this.KeytopList[i].KeyEffectAction);
                    }
                }
            }

            // This writes blocks 98..113 (16 blocks of four bytes per key) and then 114..117 (one
            // byte per key). Both loops stop at the first non-NoError result.
            for (int i = 0; result == LibParam.AppError.NoError && i < (R3_ROM_BLOCK_KEY_ACTION - R3_ROM_BLOCK_KEY_EFFECT); result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_KEY_EFFECT + i), i++) ;
            for (int i = 0; result == LibParam.AppError.NoError && i < (R3_ROM_BLOCK_EFFECT_TABLE - R3_ROM_BLOCK_KEY_ACTION); result = _CMD_WriteWithUpdateROM(R3_ROM_BLOCK_KEY_ACTION + i), i++) ;

            return result;
        }

        public LibParam.AppError Send_KeybuttonAction()
        {
            int result = 0;
            // Effects and actions share one write path, so this sends both. Its own result is
            // always NoError.
            Send_KeybuttonEffect();
            return (LibParam.AppError)result;
        }

        #endregion

        #region デバイスタイプ調整
        /// <summary>
        /// Corrects the loaded keytop rectangles for some X1 and R4 case colours. It changes only
        /// KeytopList geometry and needs both LoadProfile and R3_AnalyzeDeviceInfo to have run. A
        /// second call on a first-generation white X1 shifts the rectangles again.
        /// </summary>
        public void Adjust_Profile_ByDeviceType()
        {
            if (this.KeyboardSeries == R3_KeyboardSeries.X1)
            {
                if (this.keyboardCaseColor == ColorsRF.White)
                {
                    if (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1)
                    {
                        // White cases of the first generation get a fixed shift of all key, frame
                        // and LED rectangles before the outlines are fitted.
                        double xOffset = 0.5;
                        double yOffset = -3.5;
                        for (int i = 0; i < this.KeytopList.Count(); i++)
                        {
                            {
                                for (int k = 0; k < this.KeytopList[i].Keytop.Count(); k++)
                                {
                                    // Rect.Offset throws on Rect.Empty, so empty rectangles are
                                    // skipped.
                                    if (!this.KeytopList[i].Keytop[k].IsEmpty)
                                        this.KeytopList[i].Keytop[k].Offset(xOffset, yOffset);
                                }
                                for (int k = 0; k < this.KeytopList[i].Frame.Count(); k++)
                                {
                                    if (!this.KeytopList[i].Frame[k].IsEmpty)
                                        this.KeytopList[i].Frame[k].Offset(xOffset, yOffset);
                                }
                                if (!this.KeytopList[i].LedFrame.IsEmpty)
                                    this.KeytopList[i].LedFrame.Offset(xOffset, yOffset);
                            }
                        }
                    }
                    Adjust_Profile_ByDeviceType_Keytop();
                }
                else if (this.keyboardCaseColor == ColorsRF.CollaboCLD ||
                         this.keyboardCaseColor == ColorsRF.CollaboCSB ||
                         this.keyboardCaseColor == ColorsRF.CollaboCNT ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMCCNU ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMCCSZ ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMZGHS ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMZGZG)
                {
                    // CollaboCU and CollaboCM are not in this list, so those cases keep their
                    // profile outlines.
                    Adjust_Profile_ByDeviceType_Keytop();
                }
            }
            else if (this.KeyboardSeries == R3_KeyboardSeries.R4)
            {
                // For R4, every case colour except Black has its key outlines fitted from the
                // image.
                if (keyboardCaseColor != ColorsRF.Black)
				{
					Adjust_Profile_ByDeviceType_Keytop();
				}
			}
		}

		/// <summary>
		/// Loads a grey reference image for the model and refits the keytop of each single-frame
		/// Button by scanning outward from its centre until the pixels turn darker. x and y are the
		/// image origin in layout units; they are removed before sampling and added back
		/// afterwards. The result is NoError whether or not the image loads.
		/// </summary>
		LibParam.AppError Adjust_Profile_ByDeviceType_Keytop()
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            double x = 0;
            double y = 0;
            String resourcePath = @"pack://application:,,,/OBRARIX Software;component/Resource/KeyBoardDWG/";

            if (this.KeyboardSeries == R3_KeyboardSeries.X1)
            {
                if (this.keyboardCaseColor == ColorsRF.White)
                {
                    if (this.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1)
                    {
                        if (ProfileExt == "X10C") resourcePath += @"X1/10Key-less Keyboard [White]/UpperLayer_White_JP_nochar(192dpi).png";
                        if (ProfileExt == "X10D") resourcePath += @"X1/10Key-less Keyboard [White]/UpperLayer_White_US_nochar(192dpi).png";
                        x = 5.50;
                        y = 30.0;
                    }
                    else
                    {
                        if (ProfileExt == "X10C") resourcePath += @"X1P/10Key-less Keyboard [White]/UpperLayer_White_JP(192dpi)_nochar.png";
                        if (ProfileExt == "X10D") resourcePath += @"X1P/10Key-less Keyboard [White]/UpperLayer_White_US_nochar(192dpi).png";
                        x = 5.35;
                        y = 5.25;
                    }
                }
                else if (this.keyboardCaseColor == ColorsRF.CollaboCNT ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMCCNU ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMCCSZ ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMZGHS ||
                         this.keyboardCaseColor == ColorsRF.CollaboGMZGZG)
                {
                    if (ProfileExt == "X10C") resourcePath += @"X1/10Key-less Keyboard [White]/UpperLayer_White_JP_nochar(192dpi).png";
                    if (ProfileExt == "X10D") resourcePath += @"X1/10Key-less Keyboard [White]/UpperLayer_White_US_nochar(192dpi).png";
                    x = 5.00;
                    y = 33.25;
                }
                else if (ProfileExt == "X10C")
                {
                    if (this.keyboardCaseColor == ColorsRF.CollaboCLD) resourcePath += @"X1/10Key-less Keyboard [CollaboCLD]/UpperLayer_ArtistA_JP_nochar(192dpi).png";
                    if (this.keyboardCaseColor == ColorsRF.CollaboCSB) resourcePath += @"X1/10Key-less Keyboard [CollaboCSB]/UpperLayer_ArtistB_JP_nochar(192dpi).png";
                    x = 6;
                    y = 5.0;
                }
                else if (ProfileExt == "X10D")
                {
                    if (this.keyboardCaseColor == ColorsRF.CollaboCLD) resourcePath += @"X1/10Key-less Keyboard [CollaboCLD]/UpperLayer_ArtistA_US_nochar(192dpi).png";
                    if (this.keyboardCaseColor == ColorsRF.CollaboCSB) resourcePath += @"X1/10Key-less Keyboard [CollaboCSB]/UpperLayer_ArtistB_US_nochar(192dpi).png";
                    x = 10.0;
                    y = 23.50;
                }
            }
            else if (this.KeyboardSeries == R3_KeyboardSeries.R4)
            {
                if (ProfileExt == "R40A") resourcePath += @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_White_FULL_JP_nochar(192dpi).png";
                if (ProfileExt == "R40B") resourcePath += @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_White_FULL_US_nochar(192dpi).png";
                if (ProfileExt == "R40C") resourcePath += @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_White_TKL_JP_nochar(192dpi).png";
                if (ProfileExt == "R40D") resourcePath += @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_White_TKL_US_nochar(192dpi).png";
                x = (ProfileExt == "R40A" || ProfileExt == "R40B") ? 5.25 : 5.25;
                y = (ProfileExt == "R40A" || ProfileExt == "R40B") ? 5.35 : 4.85;
            }


            // Any failure, such as a missing image or an index outside the pixel buffer, is
            // swallowed, and the result stays NoError.
            try
            {
                // Converting to Gray8 gives one brightness byte per pixel, which the scans below
                // compare.
                FormatConvertedBitmap source = new FormatConvertedBitmap(
                    new BitmapImage(new Uri(resourcePath, UriKind.Absolute)),
                    PixelFormats.Gray8,
                    null,
                    0);
                // For Gray8 this is the row stride in bytes, one per pixel. Rows are indexed as y
                // * stride + x.
                int bytesPerPixel = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
                byte[] pixelData = new byte[bytesPerPixel * source.PixelHeight];
                source.CopyPixels(pixelData, bytesPerPixel, 0);

                for (int i = 0; i < this.KeytopList.Count(); i++)
                {
                    if (this.KeytopList[i].Code == this.KeytopList[i].Code)
                    {
                        // A key whose frame and keytop counts differ aborts the rest of the
                        // fitting through the catch below. Keys already fitted keep their new
                        // outlines.
                        if (this.KeytopList[i].Frame.Count() != this.KeytopList[i].Keytop.Count())
                        {
                            throw new System.ComponentModel.WarningException();
                        }

                        // Only Buttons with exactly one frame are refitted. Keys with several
                        // frames keep their profile outlines.
                        if (this.KeytopList[i].Type == LibParam.KeytopEntryType.Button && this.KeytopList[i].Frame.Count() == 1)
                        {
                            Rect keytop = this.KeytopList[i].Keytop[0];
                            keytop.Offset(-x, -y);
                            // The image is at twice the layout scale, so coordinates are doubled
                            // to find the key centre in pixels.
                            double refX = (int)((keytop.X + keytop.Width / 2) * 2); //写真が２倍なので逆算、サブピクセル単位の調整もついでに行う
                            // For example, a keytop at X 20 with width 18 after the offset has its
                            // centre at 29, which is pixel column 58.
                            double refY = (int)((keytop.Y + keytop.Height / 2) * 2);

                            #region
                            int judge = pixelData[(int)(refY * bytesPerPixel + refX)];
                            // A pixel at least 8 levels darker than the centre counts as the key
                            // edge. Each direction scans up to 300 pixels.
                            judge -= 8;
                            // For example, a centre value of 200 makes 192 the threshold, so a
                            // pixel of 192 or darker ends a scan.
                            double top = -1;
                            double bottom = -1;
                            double left = -1;
                            double right = -1;
                            double judge_px;

                            for (int k = 0; k < 300; k++) //上側判定
                            {
                                judge_px = refY - k;
                                if (pixelData[(int)(judge_px * bytesPerPixel + refX)] <= judge)
                                {
                                    // The outline stops one pixel short of the dark pixel. For
                                    // example, a dark pixel found 12 rows above row 100 is row 88,
                                    // so top becomes 89.
                                    top = judge_px + 1;
                                    break;
                                }
                            }
                            for (int k = 0; k < 300; k++) //下側判定
                            {
                                judge_px = refY + k;
                                if (pixelData[(int)(judge_px * bytesPerPixel + refX)] <= judge)
                                {
                                    bottom = judge_px - 1;
                                    break;
                                }
                            }
                            for (int k = 0; k < 300; k++) //左側判定
                            {
                                judge_px = refX - k;
                                if (pixelData[(int)(refY * bytesPerPixel + judge_px)] <= judge)
                                {
                                    left = judge_px + 1;
                                    break;
                                }
                            }
                            for (int k = 0; k < 300; k++) //右側判定
                            {
                                judge_px = refX + k;
                                if (pixelData[(int)(refY * bytesPerPixel + judge_px)] <= judge)
                                {
                                    right = judge_px - 1;
                                    break;
                                }
                            }

                            // An edge that is never found stays -1. The halving returns to layout
                            // units, and the width and height are kept at least 1.
                            top /= 2;
                            // For example, pixel row 89 becomes 44.5, and an edge left at -1
                            // becomes -0.5.
                            bottom /= 2;
                            left /= 2;
                            right /= 2;
                            keytop = new Rect(left, top, Math.Max(1, right - left), Math.Max(1, bottom - top));
                            #endregion

                            // The measured outline is nudged right by 0.15, grown by 0.8 on each
                            // side, then shifted back by the image origin removed earlier.
                            keytop.Offset(+0.15, -0.00);
                            keytop.Inflate(0.8, 0.8);

                            keytop.Offset(+x, +y);
                            this.KeytopList[i].Keytop[0] = keytop;

                        }
                    }
                }
            }
            catch
            {
                //エラー処理は不要
            }
            return result;
        }
        #endregion

        #region デバイス特有のUI制御

        /// <summary>
        /// Decodes the active scene's APC-mode byte, and R3_ApplyApcLevel performs the reverse. For
        /// example, without third-generation APC, byte 4 gives Separate1 with ApcLevel Level1, and
        /// byte 2 gives Collective with Level3.
        /// </summary>
        LibParam.AppError Update_ApcLevelWithScene()
        {
            LibParam.AppError result = LibParam.AppError.NoError;
            // The APC-mode block holds one mode byte per scene, indexed by mScene.
            int baseApcMode = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_APC_MODE, mScene);

            if (keyboardSupport_3rdGenAPC)
            {
                // With third-generation APC, modes 0..3 select planes Separate1..4, and any other
                // value leaves ApcFunction as 0. ApcLevel is always set to User01 here.
                this.ApcFunction = (baseApcMode == 0) ? LibParam.FunctionItem.Separate1 :
                                    (baseApcMode == 1) ? LibParam.FunctionItem.Separate2 :
                                    (baseApcMode == 2) ? LibParam.FunctionItem.Separate3 :
                                    (baseApcMode == 3) ? LibParam.FunctionItem.Separate4 : 0;
                switch(this.ApcFunction)
                {
                    default:
                        this.ApcLevel = LibParam.ApcLevel.User01;
                        break;
                }
            }
            else
            {
                // Without it, modes 0..3 are collective levels 1..4, 4 and 5 are the two separate
                // planes, and anything else gives BadParam with Level1.
                this.ApcFunction = (0 <= baseApcMode && baseApcMode <= 3) ? LibParam.FunctionItem.Collective :
                                    (baseApcMode == 4) ? LibParam.FunctionItem.Separate1 :
                                    (baseApcMode == 5) ? LibParam.FunctionItem.Separate2 : 0;
                if (this.ApcFunction == 0)
                {
                    result = LibParam.AppError.BadParam;
                }
                this.ApcLevel = (baseApcMode == 0) ? LibParam.ApcLevel.Level1 :
                    (baseApcMode == 1) ? LibParam.ApcLevel.Level2 :
                    (baseApcMode == 2) ? LibParam.ApcLevel.Level3 :
                    (baseApcMode == 3) ? LibParam.ApcLevel.Level4 : LibParam.ApcLevel.Level1;
            }
            return result;
        }


        /// <summary>
        /// For example, scene 1 with byte 13 holding 2 takes its values from bytes 6..8 of block
        /// 97.
        /// </summary>
        LibParam.AppError Update_IllumiModeWithScene()
        {
            int mapIndex = 0;
            // The byte at 12 + scene selects which three-byte surface feeds NormalMode, IdleMode
            // and IdleEnterTime.
            mapIndex = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_ILLUMI_LIGHT, 12 + mScene);
            X1_IllumiEffect oNormalMode;
            X1_IllumiEffect oIdleMode;
            int oIdleEnterTime;
            LibParam.AppError result = X1_GetIlmLightSetting(mapIndex, out oNormalMode, out oIdleMode, out oIdleEnterTime);
            if (result == LibParam.AppError.NoError)
            {
                this.NormalMode = oNormalMode;
                this.IdleMode = oIdleMode;
                this.IdleEnterTime = oIdleEnterTime;
            }
            return result;
        }


        /// <summary>
        /// The polling check runs whatever CMD_RegistSetting returns, and that result is passed
        /// back unchanged.
        /// </summary>
        public LibParam.AppError R3_RegistSetting()
		{
            LibParam.AppError result = CMD_RegistSetting();
            // After registering, a differing polling byte sets keyboard_isPollingRateChanged and
            // becomes the new baseline. The flag itself is never cleared here.
            if(keyboard_isPollingRateRecorded)
            {
                if (KeyboardSeries == R3_KeyboardSeries.X1 && keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P )
                {
                    byte pollingRate = RefMemoryMapByte(R3_MemorySurface.ROM, R3_ROM_BLOCK_BOOT_OPTIONS, 7);
                    if (pollingRate != keyboard_orgPollingRateValue )
                    {
                        keyboard_isPollingRateChanged = true;
                        keyboard_orgPollingRateValue = pollingRate;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Any other value, including null, returns true.
        /// </summary>
        public bool IsEnableItem(object value)
        {
            bool result = true;
            if (value is X1_IllumiPattern)
            {
                X1_IllumiPattern pattern = (X1_IllumiPattern)value;
                // Patterns 101..105 and effect 160 are offered only for particular keytop colour
                // codes. Every other value is always enabled.
                if (pattern == X1_IllumiPattern.Pattern101)
                {
                    result = (this.keyboardKeytopColor == ColorsRF.CollaboCNT);
                }
                else if (
                    pattern == X1_IllumiPattern.Pattern102 ||
                    pattern == X1_IllumiPattern.Pattern103 ||
                    pattern == X1_IllumiPattern.Pattern104 ||
                    pattern == X1_IllumiPattern.Pattern105)
                {
                    result = (
                        this.keyboardKeytopColor == ColorsRF.CollaboGMCCSZ ||
                        this.keyboardKeytopColor == ColorsRF.CollaboGMZGHS ||
                        this.keyboardKeytopColor == ColorsRF.CollaboGMCCNU ||
                        this.keyboardKeytopColor == ColorsRF.CollaboGMZGZG);
                }
            }
            else if (value is X1_IllumiEffect)
            {
                X1_IllumiEffect pattern = (X1_IllumiEffect)value;
                if ( pattern == X1_IllumiEffect.Pattern160 )
                {
                    result = (this.keyboardKeytopColor == ColorsRF.CollaboCNT);
                }
            }
            return result;
        }
        #endregion

        #region 列挙型定義





        #region KeyboardEntry関連列挙型定義

        /// <summary>
        /// デバイス情報に設定されている色コード
        /// </summary>

        public enum ColorsRF : int
        {
            /// <summary>
            /// These are colour codes from the model block. The keytop colour is the option byte's
            /// low nibble, and the case colour is the support byte's low five bits.
            /// </summary>
            Black = 0x00,
            White = 0x01,
            Gray = 0x02,
            Ivory = 0x03,
            Navy = 0x04,
            CollaboCU = 0x05,
            CollaboCM = 0x06,
            CollaboCSB = 0x07,
            CollaboCLD = 0x08,
            CollaboCNT = 0x09,
            CollaboGMZGHS = 0x0A,
            CollaboGMCCNU = 0x0B,
            CollaboGMCCSZ = 0x0C,
            CollaboGMZGZG = 0x0D,
            BlueGray = 0x0E,
            Brown = 0x0F,
            _None_ = 255
        }

        /// <summary>
        /// キーボードのシリーズ
        /// </summary>
        public enum R3_KeyboardSeries : int
        {
            /// <summary>
            /// R3_AnalyzeDeviceInfo always picks one of the six named series and falls back to R3,
            /// so None appears only before analysis.
            /// </summary>
            None = 0,
            R3 = 1,
            R3S = 2,
            X1 = 3,
            C1 = 4,
            T1 = 5,
            R4 = 6,
        }
        /// <summary>
        /// Only X1 boards get GX1 or GX1P. GX1P adds scenes, the per-scene bytes, the polling rate
        /// and the eight-pair kill switch.
        /// </summary>
        public enum R3_KeyboardGx1Generation : int
        {
            None = 0,
            GX1 = 1,
            GX1P = 2,
        }

        /// <summary>
        /// 接続方式
        /// </summary>
        public enum R3_KeyboardConnectType : int
        {
            None = 0,		// 不明
            Hybrid = 1,		// ワイヤレス接続
            Wired = 2,		// 有線接続
        }

        /// <summary>
        /// 言語種別
        /// </summary>
        public enum R3_KeyboardLanguagType : int
        {
            None = 0,		// 不明
            English = 1,	// 英字
            Japanese = 2,	// 和字
        }

        /// <summary>
        /// キーボード種別
        /// </summary>
        public enum R3_KeyboardTargetType : int
        {
            None = 0,		// 不明
            Windows = 1,	// Windows用
            Mac = 2,		// Mac用
        }

        /// <summary>
        /// キーボードレイアウト
        /// </summary>
        public enum R3_KeyboardLayoutType : int
        {
            None = 0,		// 不明
            JPFull = 1,
            USFull = 2,
            JPTKL = 3,
            USTKL = 4,
            JPMacFull = 5,
            USMacFull = 6,
            JPMacTKL = 7,
            USMacTKL = 8,
            JPFullSpace2 = 9,
            JPCompact = 10,
            USCompact = 11,
            TenKey = 12,
        }

        /// <summary>
        /// 10キー
        /// </summary>
        public enum R3_KeyboardTenkeyType : int
        {
            None = 0,		// 不明
            Full = 1,		// フルキー
            TenKeyLess = 2,	// 10キーレス
            Compact = 3,	// 3KもB ST キーボード
            TenKey = 4,		// 10 キー
        }
        #endregion

        #region フームウェアInfo


        /// <summary>
        /// ファームウェア情報
        /// </summary>
        public enum R3_FirmwareInfo : int
        {
            /// <summary>
            /// Each value is the ROM block that holds the item. R3_GetInfo accepts ModelNumber,
            /// HardNumber and DeviceName..Slot4, while R3_SetInfo accepts only DeviceName..Slot4.
            /// </summary>
            ModelNumber = 0,
            HardNumber = 1,
            SerialNumber1 = 2,
            SerialNumber2 = 3,
            DeviceName = 40,
            Slot1 = 41,
            Slot2 = 42,
            Slot3 = 43,
            Slot4 = 44,
            Slot5 = 45,
            Slot6 = 46,
            Slot7 = 47,
        }


        #endregion

        #region 機能判別

        #endregion

        #region X1対応列挙型定義

        /// <summary>
        /// イルミメモリ領域
        /// </summary>
        public enum R3_MemorySurface : int
        {
            /// <summary>
            /// Selects a map pair. The byte, word and dword accessors treat any value other than
            /// ROM as RAM, while the ASCII, binary and initial-value readers touch neither map for
            /// other values.
            /// </summary>
            ROM = 0x00,
            RAM = 0x01,
        }



        /// <summary>
        /// キーマップメモリ領域
        /// </summary>
        public enum R3_KeymapSide : int
        {
            /// <summary>
            /// Each value is the first of eight ROM blocks of 16 big-endian words. The A and B
            /// sides cover blocks 64..95, and the C and D sides cover blocks 146..177.
            /// </summary>
            Default_Normal = 0x04,
            Default_Function = 0x0C,
            A_Normal = 0x40,
            A_Function = 0x48,
            B_Normal = 0x50,
            B_Function = 0x58,
            C_Normal = 0x92,
            C_Function = 0x9A,
            D_Normal = 0xA2,
            D_Function = 0xAA,
        }

        /// <summary>
        /// Stored per scene in bytes 0..3 of block 49.
        /// </summary>
        public enum R3_KeymapSurface : int
        {
            A_Surface = 0,
            B_Surface = 1,
            C_Surface = 2,
            D_Surface = 3,
        }

        /// <summary>
        /// Stored as byte 0 of block 53. R3_GetSpacerSetting reads any unknown byte as None.
        /// </summary>
        public enum R3_SpacerSetting : int
        {
            None = 0,       // スペーサーなし
            Spacer2mm = 1,  // 2mm
            Spacer3mm = 2,  // 3mm
        }

        /// <summary>
        /// Stored as byte 0 of block 52.
        /// </summary>
        public enum R3_EcoMode : int
        {
            Lvel1 = 0,
            Lvel2 = 1,
            Lvel3 = 2,
            Lvel4 = 3,
            Disable = 4,
        }

        public enum R3_EcoModeCustomAction : int
        {
            PowerOff = 0,
            WifiOff = 1,
            AlwaysPowerON = 2,
        }

        public enum R3_EcoModeCustomLED : int
        {
            Off = 0,
            On = 1,
        }




        /// <summary>
        /// イルミネーション表示メモリ領域（5th目メモリ先頭Byte）
        /// </summary>
        public enum X1_IllumiBrightness : int
        {
            /// <summary>
            /// Stored as byte 0 of block 96.
            /// </summary>
            OFF = 0x00,
            VeryLow = 0x01,
            LOW = 0x02,
            MID = 0x03,
            HIGH = 0x04
        }

        /// <summary>
        /// イルミネーション表示メモリ領域（5th目メモリ先頭Byte）
        /// </summary>
        public enum X1_IllumiPattern : int
        {
            /// <summary>
            /// Stored as byte 13 of block 96. IsEnableItem offers 101..105 only for certain keytop
            /// colours.
            /// </summary>
            OFF = 0x00,         // イルミネーションを消灯
            Pattern1 = 0x01,
            Pattern2 = 0x02,
            Pattern3 = 0x03,
            Pattern4 = 0x04,
            Pattern5 = 0x05,
            Pattern6 = 0x06,
            Pattern101 = 0x65,
            Pattern102 = 0x66,
            Pattern103 = 0x67,
            Pattern104 = 0x68,
            Pattern105 = 0x69
        }

        /// <summary>
        /// Base and custom effect names share values; for example, Custom and EffectCustom are both
        /// 0, so a byte read from the device matches more than one name. None is -1 and is stored
        /// as 0xFF.
        /// </summary>
        public enum X1_IllumiEffect : int
        {
            None = -1,
            OFF = 0xFF,

            //ベースエフェクト
            Custom = 0x00,
            RainbowWave = 0x01,
            ShootingStar = 0x02,
            ColorBar = 0x03,
            Random = 0x04,
            DemoMonde = 0x05,
            OnKeyLight = 0x06,
            OnKeyLightWithBackLight = 0x07,
            Static7Color = 0x08,
            StaticRed = 0x09,
            StaticGreen = 0x0A,
            StaticYellow = 0x0B,
            StaticBlue = 0x0C,
            StaticMagenta = 0x0D,
            StaticCyan = 0x0E,
            StaticWhite = 0x0F,
            ApcMode = 0x010,


            //Customエフェクト
            EffectCustom = 0x00,
            EffectRandom = 0x01,
            Gradient_Rainbowwave = 0x02,
            Gradient_Windmill = 0x03,
            Gradient_ColorBar = 0x04,
            Gradient_ColorShift = 0x05,
            Gradient_Paint = 0x06,
            Gradient_Visor = 0x07,
            Gradient_Shuffle = 0x08,
            Gradient_Ball = 0x09,
            Nature_Rain = 0x0A,
            Nature_Snow = 0x0B,
            Nature_Campfire = 0x0C,
            Nature_Savanna = 0x0D,
            Nature_Waterfall = 0x0E,
            Nature_Jungle = 0x0F,
            Nature_Sunset = 0x10,
            Nature_Dawn = 0x11,
            FloraSeries_Lily = 0x12,
            FloraSeries_Rose = 0x13,
            FloraSeries_Moss = 0x14,
            FloraSeries_Lotus = 0x15,
            FloraSeries_Daisy = 0x16,
            FloraSeries_Bamboo = 0x17,
            FloraSeries_Sakura = 0x18,
            FloraSeries_Tulip = 0x19,
            Element_Fire = 0x1A,
            Element_Salamander = 0x1B,
            Element_Water = 0x1C,
            Element_Undine = 0x1D,
            Element_Earth = 0x1E,
            Element_Gnome = 0x1F,
            Element_Air = 0x20,
            Element_Sylph = 0x21,
            SymphonySeries_Rondo = 0x22,
            SymphonySeries_Nocturne = 0x23,
            SymphonySeries_Etude = 0x24,
            SymphonySeries_Aria = 0x25,
            SymphonySeries_Serenade = 0x26,
            SymphonySeries_Prelude = 0x27,
            SymphonySeries_Fugue = 0x28,
            SymphonySeries_March = 0x29,
            GalaxySeries_Nebula = 0x2A,
            GalaxySeries_Meteor = 0x2B,
            GalaxySeries_Quasar = 0x2C,
            GalaxySeries_Blackhole = 0x2D,
            GalaxySeries_Orbit = 0x2E,
            GalaxySeries_Stardust = 0x2F,
            GalaxySeries_Comet = 0x30,
            GalaxySeries_Supernova = 0x31,
            CyberEffects_Void = 0x32,
            CyberEffects_Glitch = 0x33,
            CyberEffects_Circuit = 0x34,
            CyberEffects_Matrix = 0x35,
            CyberEffects_Sync = 0x36,
            CyberEffects_Scan = 0x37,
            CyberEffects_Reboot = 0x38,
            CyberEffects_Spark = 0x39,
            UrbanSeries_Neon = 0x3A,
            UrbanSeries_Streetlight = 0x3B,
            UrbanSeries_Highway = 0x3C,
            UrbanSeries_Tunnel = 0x3D,
            UrbanSeries_Midnight = 0x3E,
            UrbanSeries_Rush = 0x3F,
            UrbanSeries_Signal = 0x40,
            UrbanSeries_CrossRoad = 0x41,
            MonoColor_Red = 0x42,
            MonoColor_Green = 0x43,
            MonoColor_Blue = 0x44,
            MonoColor_Cyan = 0x45,
            MonoColor_Magenta = 0x46,
            MonoColor_Yellow = 0x47,
            MonoColor_White = 0x48,
            MonoColor_FullColor = 0x49,
            Pattern160 = 0xA0,
            EffectOFF = 0xFF
        }

        /// <summary>
        /// イルミネーションエフェクト種類(ベースビルトイン)
        /// </summary>
        public enum X1_IllumiEffectType : int
        {
            /// <summary>
            /// Effect blocks store this value directly, so Fade is 4 there. Action blocks store
            /// Fade as 0 and Line as 1.
            /// </summary>
            RightWave = 0,
            LeftWave = 1,
            UpWave = 2,
            DownWave = 3,
            Fade = 4,
            Line = 5
        }

        public enum X1_IllumiIdleEffect : int
        {
            Effect1 = 0x00,
            Effect2 = 0x01,
            Effect3 = 0x02,
            Effect4 = 0x03,
            Effect5 = 0x04,
            Effect6 = 0x05,

            SingleColor = 0xFE,
            OFF = 0xFF
        }





        #endregion

        #endregion
    }
}
