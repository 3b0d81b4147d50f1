/*
 * Gathers the program's shared settings into one static class. It holds two tables from WPF Key
 * values to CustomKeyCode: KeyCodeDict and KeyCodeUsDict, the one marked as the US version. Both
 * send Shift, Ctrl, Alt and Windows keys to _Reserved, while ModifierDict maps those same keys to
 * CustomKeyModifier. The class also holds a table from string IDs to relative PNG paths, fixed
 * file names and name formats, and public mutable fields for device, display, wallpaper, print and
 * macro state. The static constructor is the only code that runs, and it runs after every field
 * initializer. Every other member keeps its initial value until outside code reads or overwrites
 * it.
 */
using SelviRen;
using static SelviRen.Win32Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using static SelviRen.LibParam;
using Color = System.Windows.Media.Color;

namespace VELMEVIK
{
    /// <summary>
    /// Every member is static, so the whole program shares one copy of each setting, and this class
    /// adds no synchronization around reads and writes. Const members such as UserProfileNameFormat
    /// are compiled into their callers, while the static fields and properties live here and can be
    /// reassigned at any time. A worked format: "TRLKB_{0:D4}" with 7 gives TRLKB_0007 and with
    /// 12345 gives TRLKB_12345, because D4 pads to at least four digits but never truncates. The
    /// firmware limits are 0x10002 = 65538 and 0x100002 = 1048578.
    /// </summary>
    public static class AppParam
    {
        /// <summary>
        /// Runs once, before the first access to any static field, property or method of AppParam;
        /// consts are inlined and do not trigger it. C# runs every static initializer first, in
        /// textual order. So when this body starts, StanderdColor and CustomColor already hold
        /// fresh arrays of 10 and 20 entries, and KeyboardLayoutLanguage already holds ENGLISH. The
        /// body touches only those three members. If LibUtil.getKeyboardLayout() throws, the
        /// runtime wraps the exception in a TypeInitializationException, and every later access to
        /// AppParam rethrows it.
        /// </summary>
        static AppParam()
        {
            // A new Color[10] holds default(Color), which has all four channels at 0, whereas
            // Colors.Transparent has alpha 0 with red, green and blue at 255. Color equality
            // compares every channel, so without this pass an unused slot would not equal
            // Colors.Transparent, the value PaintColor also starts with. This pass must come
            // before the preset assignments below, or it would overwrite them. Count() on an array
            // returns its Length, here 10.
            for (int i = 0; i < StanderdColor.Count(); i++)
            {
                // All 10 slots are set here, including the seven that get preset colors next; only
                // slots 7, 8 and 9 still hold this value when the constructor ends.
                StanderdColor[i] = Colors.Transparent;
            }
            // Slot 0 becomes opaque red. FromRgb always sets alpha to 255, so every preset is
            // fully opaque and none equals Colors.Transparent, which lets an equality test against
            // Transparent separate preset slots from unused ones.
            StanderdColor[0] = Color.FromRgb(0xFF, 0x00, 0x00);
            // Slot 1 is opaque yellow (255, 255, 0). The presets run through the hues in order:
            // red, yellow, green, cyan, blue, magenta. Each differs from the one before it by a
            // single channel moving between 0 and 255, for example red to yellow raises only
            // green.
            StanderdColor[1] = Color.FromRgb(0xFF, 0xFF, 0x00);
            // Slot 2 is opaque green (0, 255, 0). The WPF named color Colors.Green is a different
            // value, (0, 128, 0), so this slot equals Colors.Lime instead.
            StanderdColor[2] = Color.FromRgb(0x00, 0xFF, 0x00);
            // Slot 3 is opaque cyan (0, 255, 255), the same value as WPF Colors.Cyan and
            // Colors.Aqua; it is green from slot 2 with blue raised to 255.
            StanderdColor[3] = Color.FromRgb(0x00, 0xFF, 0xFF);
            // Slot 4 is opaque blue (0, 0, 255), equal to Colors.Blue; it is cyan from slot 3 with
            // green dropped to 0.
            StanderdColor[4] = Color.FromRgb(0x00, 0x00, 0xFF);
            // Slot 5 is opaque magenta (255, 0, 255), equal to Colors.Magenta and Colors.Fuchsia;
            // it is blue from slot 4 with red raised to 255.
            StanderdColor[5] = Color.FromRgb(0xFF, 0x00, 0xFF);
            // Slot 6 is opaque white (255, 255, 255), the last preset. It shares its red, green
            // and blue with Colors.Transparent but differs in alpha (255 against 0), so the two
            // are unequal. Slots 7, 8 and 9 stay Transparent, the only standard slots left in that
            // state.
            StanderdColor[6] = Color.FromRgb(0xFF, 0xFF, 0xFF);
            // CustomColor has 20 slots and, unlike StanderdColor, gets no presets here, so all 20
            // start as Colors.Transparent rather than default(Color). CustomColorSelect starts at
            // 0, a valid index into this array.
            for (int i = 0; i < CustomColor.Count(); i++)
            {
                // Same reasoning as the standard palette: this replaces the all-zero default so
                // that every unused custom slot compares equal to Colors.Transparent.
                CustomColor[i] = Colors.Transparent;
            }

            // This runs after the field initializer that sets KeyboardLayoutLanguage to ENGLISH. So
            // the value read from LibUtil.getKeyboardLayout() replaces that default, and ENGLISH
            // only lasts until this line.
            KeyboardLayoutLanguage = LibUtil.getKeyboardLayout();

        }


        /// <summary>
        /// キーモディファイアキー変換テーブル
        /// </summary>
        public static readonly IReadOnlyDictionary<Key, CustomKeyModifier>
        ModifierDict = new Dictionary<Key, CustomKeyModifier>()
        {
            [Key.LeftCtrl] = CustomKeyModifier.LeftCtrl,
            [Key.RightCtrl] = CustomKeyModifier.RightCtrl,
            [Key.LeftShift] = CustomKeyModifier.LeftShift,
            [Key.RightShift] = CustomKeyModifier.RightShift,
            [Key.LeftAlt] = CustomKeyModifier.LeftAlt,
            [Key.RightAlt] = CustomKeyModifier.RightAlt,
            [Key.LWin] = CustomKeyModifier.LeftGui,
            [Key.RWin] = CustomKeyModifier.RightGui,
        };

        /// <summary>
        /// キーコード変換テーブル
        /// </summary>
        public static readonly IReadOnlyDictionary<Key, CustomKeyCode>
            KeyCodeDict = new Dictionary<Key, CustomKeyCode>()
            {
                // 加/減(半全角or全角)
                [Key.OemEnlw] = CustomKeyCode._HankakuZenkakuKanji,
                [Key.OemAuto] = CustomKeyCode._HankakuZenkakuKanji,

                // 数値キー
                [Key.D1] = CustomKeyCode._1,
                [Key.D2] = CustomKeyCode._2,
                [Key.D3] = CustomKeyCode._3,
                [Key.D4] = CustomKeyCode._4,
                [Key.D5] = CustomKeyCode._5,
                [Key.D6] = CustomKeyCode._6,
                [Key.D7] = CustomKeyCode._7,
                [Key.D8] = CustomKeyCode._8,
                [Key.D9] = CustomKeyCode._9,
                [Key.D0] = CustomKeyCode._0,

                // ‐キー
                [Key.OemMinus] = CustomKeyCode._HyphenMinus,

                // ^キー
                [Key.Oem7] = CustomKeyCode._EqualSign,

                // ￥、＼キー
                [Key.Oem102] = CustomKeyCode._International1,

                // Backspaceキー
                [Key.Back] = CustomKeyCode._DeleteBackspace,

                // Tabキー
                [Key.Tab] = CustomKeyCode._Tab,

                // Qキー
                [Key.Q] = CustomKeyCode._Q,
                // Wキー
                [Key.W] = CustomKeyCode._W,
                // Eキー
                [Key.E] = CustomKeyCode._E,
                // Rキー
                [Key.R] = CustomKeyCode._R,
                // Tキー
                [Key.T] = CustomKeyCode._T,
                // Yキー
                [Key.Y] = CustomKeyCode._Y,
                // Uキー
                [Key.U] = CustomKeyCode._U,
                // Iキー
                [Key.I] = CustomKeyCode._I,
                // Oキー
                [Key.O] = CustomKeyCode._O,
                // Pキー
                [Key.P] = CustomKeyCode._P,

                // @「キー
                [Key.Oem3] = CustomKeyCode._SquareBracketLeft,

                // [「キー
                [Key.Oem4] = CustomKeyCode._SquareBracketRight,


                // ]
                [(System.Windows.Input.Key)(0xAD)] = CustomKeyCode._InternationalYen,


                // CapsLockキー
                [Key.Capital] = CustomKeyCode._CapsLock,

                // Aキー
                [Key.A] = CustomKeyCode._A,
                // Sキー
                [Key.S] = CustomKeyCode._S,
                // Dキー
                [Key.D] = CustomKeyCode._D,
                // Fキー
                [Key.F] = CustomKeyCode._F,
                // Gキー
                [Key.G] = CustomKeyCode._G,
                // Hキー
                [Key.H] = CustomKeyCode._H,
                // Jキー
                [Key.J] = CustomKeyCode._J,
                // Kキー
                [Key.K] = CustomKeyCode._K,
                // Lキー
                [Key.L] = CustomKeyCode._L,
                // ;キー
                [Key.OemPlus] = CustomKeyCode._Semicolon,
                // :キー
                [Key.Oem1] = CustomKeyCode._Apostrophe,
                // ]キー
                [Key.Oem6] = CustomKeyCode._inm,
                // Enterキー
                [Key.Return] = CustomKeyCode._ReturnEnter,

                // shiftキー
                [Key.LeftShift] = CustomKeyCode._Reserved,

                // Zキー
                [Key.Z] = CustomKeyCode._Z,
                // Xキー
                [Key.X] = CustomKeyCode._X,
                // Cキー
                [Key.C] = CustomKeyCode._C,
                // Vキー
                [Key.V] = CustomKeyCode._V,
                // Bキー
                [Key.B] = CustomKeyCode._B,
                // Nキー
                [Key.N] = CustomKeyCode._N,
                // Mキー
                [Key.M] = CustomKeyCode._M,
                // ,キー
                [Key.OemComma] = CustomKeyCode._Comma,
                // .キー
                [Key.OemPeriod] = CustomKeyCode._Period,
                // /キー
                [Key.Oem2] = CustomKeyCode._Slash,

                // ろキー
                [Key.Oem5] = CustomKeyCode._International3,

                // shiftキー
                [Key.RightShift] = CustomKeyCode._Reserved,

                // Ctrl
                [Key.LeftCtrl] = CustomKeyCode._Reserved,

                // Alt
                [Key.LeftAlt] = CustomKeyCode._Reserved,

                // スペースキー
                [Key.Space] = CustomKeyCode._Spacebar,

                // Alt
                [Key.RightAlt] = CustomKeyCode._Reserved,

                // Ctrl
                [Key.RightCtrl] = CustomKeyCode._Reserved,

                // 無変換キー
                [Key.ImeNonConvert] = CustomKeyCode._International5,

                // 変換キー
                [Key.ImeConvert] = CustomKeyCode._International4,

                // カタカナ・ひらがなキー
                [Key.KanaMode] = CustomKeyCode._International2,

                // カタカナ・ひらがなキー
                [Key.OemCopy] = CustomKeyCode._International2,

                // 左Windowsキー
                [Key.LWin] = CustomKeyCode._Reserved,

                // 右Windowsキー
                [Key.RWin] = CustomKeyCode._Reserved,

                // QHYBなどに出現するキー 未定義のはず
                [(Key)176] = CustomKeyCode._LANG2,
                [(Key)177] = CustomKeyCode._LANG1,

                // 以下テンキー系 ---

                // Insertキー
                [Key.Insert] = CustomKeyCode._Insert,

                // Deleteキー
                [Key.Delete] = CustomKeyCode._Delete,

                // ←キー
                [Key.Left] = CustomKeyCode._LeftArrow,

                // Homeキー
                [Key.Home] = CustomKeyCode._Home,

                // Endキー
                [Key.End] = CustomKeyCode._End,

                // ↑キー
                [Key.Up] = CustomKeyCode._UpArrow,

                // ↓キー
                [Key.Down] = CustomKeyCode._DownArrow,

                // PageUpキー
                [Key.Prior] = CustomKeyCode._PageUp,

                // PageDownキー
                [Key.Next] = CustomKeyCode._PageDown,

                // →キー
                [Key.Right] = CustomKeyCode._RightArrow,

                // テンキー
                [Key.NumLock] = CustomKeyCode._KeypadNumLockandClear,

                // 7
                [Key.NumPad7] = CustomKeyCode._Keypad7andHome,

                // 4
                [Key.NumPad4] = CustomKeyCode._Keypad4andLeftArrow,

                // 1
                [Key.NumPad1] = CustomKeyCode._Keypad1andEnd,

                // 0
                [Key.NumPad0] = CustomKeyCode._Keypad0andInsert,

                // =
                [(Key)178] = CustomKeyCode._KeypadEqualSign,

                // 8
                [Key.NumPad8] = CustomKeyCode._Keypad8andUpArrow,

                // 5
                [Key.NumPad5] = CustomKeyCode._Keypad5,

                // 2
                [Key.NumPad2] = CustomKeyCode._Keypad2andDownArrow,

                // ,
                [(Key)179] = CustomKeyCode._KeypadComma,

                // /
                [Key.Divide] = CustomKeyCode._KeypadSlash,

                // 9
                [Key.NumPad9] = CustomKeyCode._Keypad9andPageUp,

                // 6
                [Key.NumPad6] = CustomKeyCode._Keypad6andRightArrow ,

                // 3
                [Key.NumPad3] = CustomKeyCode._Keypad3andPageDown ,

                // 小数点
                [Key.Decimal] = CustomKeyCode._KeypadPeriodandDelete,     // ,KeypadDelete (DE)

                // *
                [Key.Multiply] = CustomKeyCode._KeypadAsterisk,

                // -
                [Key.Subtract] = CustomKeyCode._KeypadHyphen,

                // +
                [Key.Add] = CustomKeyCode._KeypadPlus,

                // Enter
                [Key.NoName] = CustomKeyCode._KeypadENTER,

                // ESCキー
                [Key.Escape] = CustomKeyCode._Escape,

                // F1キー
                [Key.F1] = CustomKeyCode._F1,
                // F2キー
                [Key.F2] = CustomKeyCode._F2,
                // F3キー
                [Key.F3] = CustomKeyCode._F3,
                // F4キー
                [Key.F4] = CustomKeyCode._F4,
                // F5キー
                [Key.F5] = CustomKeyCode._F5,
                // F6キー
                [Key.F6] = CustomKeyCode._F6,
                // F7キー
                [Key.F7] = CustomKeyCode._F7,
                // F8キー
                [Key.F8] = CustomKeyCode._F8,
                // F9キー
                [Key.F9] = CustomKeyCode._F9,
                // F10キー
                [Key.F10] = CustomKeyCode._F10,
                // F11キー
                [Key.F11] = CustomKeyCode._F11,
                // F12キー
                [Key.F12] = CustomKeyCode._F12,

                // プリントスクリーンキー
                [Key.Snapshot] = CustomKeyCode._PrintScreen,

                // Scroll Lock
                [Key.Scroll] = CustomKeyCode._ScrollLock,

                // Pause
                [Key.Pause] = CustomKeyCode._Pause,

                // F13
                [Key.F13] = CustomKeyCode._F13,

                // F14
                [Key.F14] = CustomKeyCode._F14,

                // F15
                [Key.F15] = CustomKeyCode._F15,

                // F16
                [Key.F16] = CustomKeyCode._F16,

                // F17
                [Key.F17] = CustomKeyCode._F17,

                // F18
                [Key.F18] = CustomKeyCode._F18,

                // F19
                [Key.F19] = CustomKeyCode._F19,

                // F20
                [Key.F20] = CustomKeyCode._F20,

                // F21
                [Key.F21] = CustomKeyCode._F21,

                // F22
                [Key.F22] = CustomKeyCode._F22,

                // F23
                [Key.F23] = CustomKeyCode._F23,

                // F24
                [Key.F24] = CustomKeyCode._F24,
            };
        /// <summary>
        /// キーコード変換テーブル
        /// </summary>
        /// <remarks>
        /// USキーボード対応版
        /// </remarks>
        public static readonly IReadOnlyDictionary<Key, CustomKeyCode>
            KeyCodeUsDict = new Dictionary<Key, CustomKeyCode>()
            {

                // ~` キー
                [Key.Oem3] = CustomKeyCode._HankakuZenkakuKanji,

                // 数値キー
                [Key.D1] = CustomKeyCode._1,
                [Key.D2] = CustomKeyCode._2,
                [Key.D3] = CustomKeyCode._3,
                [Key.D4] = CustomKeyCode._4,
                [Key.D5] = CustomKeyCode._5,
                [Key.D6] = CustomKeyCode._6,
                [Key.D7] = CustomKeyCode._7,
                [Key.D8] = CustomKeyCode._8,
                [Key.D9] = CustomKeyCode._9,
                [Key.D0] = CustomKeyCode._0,

                // - _ キー
                [Key.OemMinus] = CustomKeyCode._HyphenMinus,

                // = + キー
                [Key.OemPlus] = CustomKeyCode._EqualSign,

                // | \ キー
                [(Key)174] = CustomKeyCode._International1,

                // Backspaceキー
                [Key.Back] = CustomKeyCode._DeleteBackspace,

                // Tabキー
                [Key.Tab] = CustomKeyCode._Tab,

                // Qキー
                [Key.Q] = CustomKeyCode._Q,
                // Wキー
                [Key.W] = CustomKeyCode._W,
                // Eキー
                [Key.E] = CustomKeyCode._E,
                // Rキー
                [Key.R] = CustomKeyCode._R,
                // Tキー
                [Key.T] = CustomKeyCode._T,
                // Yキー
                [Key.Y] = CustomKeyCode._Y,
                // Uキー
                [Key.U] = CustomKeyCode._U,
                // Iキー
                [Key.I] = CustomKeyCode._I,
                // Oキー
                [Key.O] = CustomKeyCode._O,
                // Pキー
                [Key.P] = CustomKeyCode._P,

                // { [ キー
                [Key.Oem4] = CustomKeyCode._SquareBracketLeft,

                // } ] キー
                [Key.Oem6] = CustomKeyCode._SquareBracketRight,

                // | \ キー
                [Key.Oem5] = CustomKeyCode._InternationalYen,


                // CapsLockキー
                [Key.Capital] = CustomKeyCode._CapsLock,

                // Aキー
                [Key.A] = CustomKeyCode._A,
                // Sキー
                [Key.S] = CustomKeyCode._S,
                // Dキー
                [Key.D] = CustomKeyCode._D,
                // Fキー
                [Key.F] = CustomKeyCode._F,
                // Gキー
                [Key.G] = CustomKeyCode._G,
                // Hキー
                [Key.H] = CustomKeyCode._H,
                // Jキー
                [Key.J] = CustomKeyCode._J,
                // Kキー
                [Key.K] = CustomKeyCode._K,
                // Lキー
                [Key.L] = CustomKeyCode._L,

                // : ; キー
                [Key.Oem1] = CustomKeyCode._Semicolon,

                // " ' キー
                [Key.Oem7] = CustomKeyCode._Apostrophe,

                // ]
                [(Key)175] = CustomKeyCode._inm,

                // Enterキー
                [Key.Return] = CustomKeyCode._ReturnEnter,

                // shiftキー
                [Key.LeftShift] = CustomKeyCode._Reserved,

                // Zキー
                [Key.Z] = CustomKeyCode._Z,
                // Xキー
                [Key.X] = CustomKeyCode._X,
                // Cキー
                [Key.C] = CustomKeyCode._C,
                // Vキー
                [Key.V] = CustomKeyCode._V,
                // Bキー
                [Key.B] = CustomKeyCode._B,
                // Nキー
                [Key.N] = CustomKeyCode._N,
                // Mキー
                [Key.M] = CustomKeyCode._M,

                // < , キー
                [Key.OemComma] = CustomKeyCode._Comma,

                // > . キー
                [Key.OemPeriod] = CustomKeyCode._Period,

                // ? / キー
                [Key.Oem2] = CustomKeyCode._Slash,

                // \ | キー
                [Key.Oem102] = CustomKeyCode._International3,

                // shiftキー
                [Key.RightShift] = CustomKeyCode._Reserved,

                // Ctrl
                [Key.LeftCtrl] = CustomKeyCode._Reserved,

                // Alt
                [Key.LeftAlt] = CustomKeyCode._Reserved,

                // スペースキー
                [Key.Space] = CustomKeyCode._Spacebar,

                // Alt
                [Key.RightAlt] = CustomKeyCode._Reserved,

                // Ctrl
                [Key.RightCtrl] = CustomKeyCode._Reserved,

                // 無変換キー
                [Key.ImeNonConvert] = CustomKeyCode._International5,

                // 変換キー
                [Key.ImeConvert] = CustomKeyCode._International4,

                // カタカナ・ひらがなキー
                [Key.KanaMode] = CustomKeyCode._International2,

                // カタカナ・ひらがなキー
                [Key.OemCopy] = CustomKeyCode._International2,

                // 左Windowsキー
                [Key.LWin] = CustomKeyCode._Reserved,

                // 右Windowsキー
                [Key.RWin] = CustomKeyCode._Reserved,

                // QHYBなどに出現するキー 未定義のはず
                [(Key)176] = CustomKeyCode._LANG2,
                [(Key)177] = CustomKeyCode._LANG1,

                // 以下テンキー系 ---

                // Insertキー
                [Key.Insert] = CustomKeyCode._Insert,

                // Deleteキー
                [Key.Delete] = CustomKeyCode._Delete,

                // ←キー
                [Key.Left] = CustomKeyCode._LeftArrow,

                // Homeキー
                [Key.Home] = CustomKeyCode._Home,

                // Endキー
                [Key.End] = CustomKeyCode._End,

                // ↑キー
                [Key.Up] = CustomKeyCode._UpArrow,

                // ↓キー
                [Key.Down] = CustomKeyCode._DownArrow,

                // PageUpキー
                [Key.Prior] = CustomKeyCode._PageUp,

                // PageDownキー
                [Key.Next] = CustomKeyCode._PageDown,

                // →キー
                [Key.Right] = CustomKeyCode._RightArrow,

                // テンキー
                [Key.NumLock] = CustomKeyCode._KeypadNumLockandClear,

                // 7
                [Key.NumPad7] = CustomKeyCode._Keypad7andHome,

                // 4
                [Key.NumPad4] = CustomKeyCode._Keypad4andLeftArrow,

                // 1
                [Key.NumPad1] = CustomKeyCode._Keypad1andEnd,

                // 0
                [Key.NumPad0] = CustomKeyCode._Keypad0andInsert,

                // =
                [(Key)178] = CustomKeyCode._KeypadEqualSign,

                // 8
                [Key.NumPad8] = CustomKeyCode._Keypad8andUpArrow,

                // 5
                [Key.NumPad5] = CustomKeyCode._Keypad5,

                // 2
                [Key.NumPad2] = CustomKeyCode._Keypad2andDownArrow,

                // ,
                [(Key)179] = CustomKeyCode._KeypadComma,

                // /
                [Key.Divide] = CustomKeyCode._KeypadSlash,

                // 9
                [Key.NumPad9] = CustomKeyCode._Keypad9andPageUp,

                // 6
                [Key.NumPad6] = CustomKeyCode._Keypad6andRightArrow,

                // 3
                [Key.NumPad3] = CustomKeyCode._Keypad3andPageDown,

                // 小数点
                [Key.Decimal] = CustomKeyCode._KeypadPeriodandDelete,     // ,KeypadDelete (DE)

                // *
                [Key.Multiply] = CustomKeyCode._KeypadAsterisk,

                // -
                [Key.Subtract] = CustomKeyCode._KeypadHyphen,

                // +
                [Key.Add] = CustomKeyCode._KeypadPlus,

                // Enter
                [Key.NoName] = CustomKeyCode._KeypadENTER,

                // ESCキー
                [Key.Escape] = CustomKeyCode._Escape,

                // F1キー
                [Key.F1] = CustomKeyCode._F1,
                // F2キー
                [Key.F2] = CustomKeyCode._F2,
                // F3キー
                [Key.F3] = CustomKeyCode._F3,
                // F4キー
                [Key.F4] = CustomKeyCode._F4,
                // F5キー
                [Key.F5] = CustomKeyCode._F5,
                // F6キー
                [Key.F6] = CustomKeyCode._F6,
                // F7キー
                [Key.F7] = CustomKeyCode._F7,
                // F8キー
                [Key.F8] = CustomKeyCode._F8,
                // F9キー
                [Key.F9] = CustomKeyCode._F9,
                // F10キー
                [Key.F10] = CustomKeyCode._F10,
                // F11キー
                [Key.F11] = CustomKeyCode._F11,
                // F12キー
                [Key.F12] = CustomKeyCode._F12,

                // プリントスクリーンキー
                [Key.Snapshot] = CustomKeyCode._PrintScreen,

                // Scroll Lock
                [Key.Scroll] = CustomKeyCode._ScrollLock,

                // Pause
                [Key.Pause] = CustomKeyCode._Pause,

                // F13
                [Key.F13] = CustomKeyCode._F13,

                // F14
                [Key.F14] = CustomKeyCode._F14,

                // F15
                [Key.F15] = CustomKeyCode._F15,

                // F16
                [Key.F16] = CustomKeyCode._F16,

                // F17
                [Key.F17] = CustomKeyCode._F17,

                // F18
                [Key.F18] = CustomKeyCode._F18,

                // F19
                [Key.F19] = CustomKeyCode._F19,

                // F20
                [Key.F20] = CustomKeyCode._F20,

                // F21
                [Key.F21] = CustomKeyCode._F21,

                // F22
                [Key.F22] = CustomKeyCode._F22,

                // F23
                [Key.F23] = CustomKeyCode._F23,

                // F24
                [Key.F24] = CustomKeyCode._F24,
            };

        /// <summary>
        /// Keyboard Image List
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string>
            keyboardImageDictionary = new Dictionary<string, string>()
            {
                // -----------------------------------------------------------
                // X1 テンキーレス
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["X1_WIN_10KL_BLACK_BODY"] = @"X1/10Key-less Keyboard [Black]/Body(192dpi).png",

                // (BLACK) : パネル
                ["X1_WIN_10KL_BLACK_PANEL"] = @"X1/10Key-less Keyboard [Black]/Top Panel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["X1_WIN_10KL_BLACK_US_CAPS"] = @"X1/10Key-less Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["X1_WIN_10KL_BLACK_US_NOCH"] = @"X1/10Key-less Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["X1_WIN_10KL_BLACK_JP_CAPS"] = @"X1/10Key-less Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["X1_WIN_10KL_BLACK_JP_NOCH"] = @"X1/10Key-less Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (WHITE) : 本体（US）
                ["X1_WIN_10KL_WHITE_US_BODY"] = @"X1/10Key-less Keyboard [White]/Body&Shadow_White_US(192dpi).png",

                // (WHITE) : 本体（JP）
                ["X1_WIN_10KL_WHITE_JP_BODY"] = @"X1/10Key-less Keyboard [White]/Body&Shadow_White_JP(192dpi).png",

                // (WHITE) : パネル
                ["X1_WIN_10KL_WHITE_PANEL"] = @"X1/10Key-less Keyboard [White]/Top Panel Graphic(192dpi).png",

                // (WHITE) : アッパー（US）
                ["X1_WIN_10KL_WHITE_US_CAPS"] = @"X1/10Key-less Keyboard [White]/UpperLayer_White_US(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["X1_WIN_10KL_WHITE_US_NOCH"] = @"X1/10Key-less Keyboard [White]/UpperLayer_White_US_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["X1_WIN_10KL_WHITE_JP_CAPS"] = @"X1/10Key-less Keyboard [White]/UpperLayer_White_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["X1_WIN_10KL_WHITE_JP_NOCH"] = @"X1/10Key-less Keyboard [White]/UpperLayer_White_JP_nochar(192dpi).png",

                // (CLBM) : 本体
                ["X1_WIN_10KL_CLBM_BODY"] = @"X1/10Key-less Keyboard [CollaboCM]/Body(192dpi).png",

                // (CLBM) : パネル
                ["X1_WIN_10KL_CLBM_PANEL"] = @"X1/10Key-less Keyboard [CollaboCM]/TopPanel Graphic(192dpi).png",

                // (CLBM) : アッパー（US）
                ["X1_WIN_10KL_CLBM_US_CAPS"] = @"X1/10Key-less Keyboard [CollaboCM]/UpperLayer_Black_US(192dpi).png",

                // (CLBM) : アッパー（US・喋り）
                ["X1_WIN_10KL_CLBM_US_NOCH"] = @"X1/10Key-less Keyboard [CollaboCM]/UpperLayer_Black_US_nochar(192dpi).png",

                // (CLBM) : アッパー（JP）
                ["X1_WIN_10KL_CLBM_JP_CAPS"] = @"X1/10Key-less Keyboard [CollaboCM]/UpperLayer_Black_JP(192dpi).png",

                // (CLBM) : アッパー（JP・喋り）
                ["X1_WIN_10KL_CLBM_JP_NOCH"] = @"X1/10Key-less Keyboard [CollaboCM]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (CLBU) : 本体
                ["X1_WIN_10KL_CLBU_BODY"] = @"X1/10Key-less Keyboard [CollaboCU]/Body(192dpi).png",

                // (CLBU) : パネル
                ["X1_WIN_10KL_CLBU_PANEL"] = @"X1/10Key-less Keyboard [CollaboCU]/TopPanel Graphic(192dpi).png",

                // (CLBU) : アッパー（US）
                ["X1_WIN_10KL_CLBU_US_CAPS"] = @"X1/10Key-less Keyboard [CollaboCU]/UpperLayer_Black_EN(192dpi).png",

                // (CLBU) : アッパー（US・喋り）
                ["X1_WIN_10KL_CLBU_US_NOCH"] = @"X1/10Key-less Keyboard [CollaboCU]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (CLBU) : アッパー（JP）
                ["X1_WIN_10KL_CLBU_JP_CAPS"] = @"X1/10Key-less Keyboard [CollaboCU]/UpperLayer_Black_JP(192dpi).png",

                // (CLBU) : アッパー（JP・喋り）
                ["X1_WIN_10KL_CLBU_JP_NOCH"] = @"X1/10Key-less Keyboard [CollaboCU]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (CLBSB) : 本体
                ["X1_WIN_10KL_CLBSB_BODY"] = @"X1/10Key-less Keyboard [CollaboCSB]/Body(192dpi).png",

                // (CLBSB) : パネル
                ["X1_WIN_10KL_CLBSB_PANEL"] = @"X1/10Key-less Keyboard [CollaboCSB]/TopPanelGraphic_Shishiro(192dpi).png",

                // (CLBSB) : アッパー（US）
                ["X1_WIN_10KL_CLBSB_US_CAPS"] = @"X1/10Key-less Keyboard [CollaboCSB]/UpperLayer_Shishiro_US(192dpi).png",

                // (CLBSB) : アッパー（US・喋り）
                ["X1_WIN_10KL_CLBSB_US_NOCH"] = @"X1/10Key-less Keyboard [CollaboCSB]/UpperLayer_Shishiro_US_nochar(192dpi).png",

                // (CLBSB) : アッパー（JP）
                ["X1_WIN_10KL_CLBSB_JP_CAPS"] = @"X1/10Key-less Keyboard [CollaboCSB]/UpperLayer_Shishiro_JP(192dpi).png",

                // (CLBSB) : アッパー（JP・喋り）
                ["X1_WIN_10KL_CLBSB_JP_NOCH"] = @"X1/10Key-less Keyboard [CollaboCSB]/UpperLayer_Shishiro_JP_nochar(192dpi).png",

                // (CLBLD) : 本体
                ["X1_WIN_10KL_CLBLD_BODY"] = @"X1/10Key-less Keyboard [CollaboCLD]/Body(192dpi).png",

                // (CLBLD) : パネル
                ["X1_WIN_10KL_CLBLD_PANEL"] = @"X1/10Key-less Keyboard [CollaboCLD]/TopPanelGraphic_Laplus(192dpi).png",

                // (CLBLD) : アッパー（US）
                ["X1_WIN_10KL_CLBLD_US_CAPS"] = @"X1/10Key-less Keyboard [CollaboCLD]/UpperLayer_Laplus_US(192dpi).png",

                // (CLBLD) : アッパー（US・喋り）
                ["X1_WIN_10KL_CLBLD_US_NOCH"] = @"X1/10Key-less Keyboard [CollaboCLD]/UpperLayer_Laplus_US_nochar(192dpi).png",

                // (CLBLD) : アッパー（JP）
                ["X1_WIN_10KL_CLBLD_JP_CAPS"] = @"X1/10Key-less Keyboard [CollaboCLD]/UpperLayer_Laplus_JP(192dpi).png",

                // (CLBLD) : アッパー（JP・喋り）
                ["X1_WIN_10KL_CLBLD_JP_NOCH"] = @"X1/10Key-less Keyboard [CollaboCLD]/UpperLayer_Laplus_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // X1P TKL Win
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["X1P_WIN_10KL_BLACK_BODY"] = @"X1P/10Key-less Keyboard [Black]/Body(192dpi)_BLACK TKL.png",

                // (BLACK) : パネル
                ["X1P_WIN_10KL_BLACK_PANEL"] = @"X1P/10Key-less Keyboard [Black]/Top Panel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["X1P_WIN_10KL_BLACK_US_CAPS"] = @"X1P/10Key-less Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["X1P_WIN_10KL_BLACK_US_NOCH"] = @"X1P/10Key-less Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["X1P_WIN_10KL_BLACK_JP_CAPS"] = @"X1P/10Key-less Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_BLACK_JP_NOCH"] = @"X1P/10Key-less Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (WHITE) : 本体（JP）
                ["X1P_WIN_10KL_WHITE_JP_BODY"] = @"X1P/10Key-less Keyboard [White]/Body&Shadow_White_JP(192dpi).png",

                // (WHITE) : アッパー（JP)
                ["X1P_WIN_10KL_WHITE_JP_CAPS"] = @"X1P/10Key-less Keyboard [White]/UpperLayer_White_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_WHITE_JP_NOCH"] = @"X1P/10Key-less Keyboard [White]/UpperLayer_White_JP(192dpi)_nochar.png",

                // (WHITE) : 本体（US）
                ["X1P_WIN_10KL_WHITE_US_BODY"] = @"X1P/10Key-less Keyboard [White]/Body&Shadow_White_US(192dpi).png",

                // (WHITE) : アッパー（US）
                ["X1P_WIN_10KL_WHITE_US_CAPS"] = @"X1P/10Key-less Keyboard [White]/UpperLayer_White_US(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["X1P_WIN_10KL_WHITE_US_NOCH"] = @"X1P/10Key-less Keyboard [White]/UpperLayer_White_US_nochar(192dpi).png",

                // CLNT
                // (JP) : 本体
                ["X1P_WIN_10KL_CLNT_JP_BODY"] = @"X1P/10Key-less Keyboard [CollaboCNT]/Body_JP.png",

                // (JP) : アッパー（JP)
                ["X1P_WIN_10KL_CLNT_JP_CAPS"] = @"X1P/10Key-less Keyboard [CollaboCNT]/UpperLayer_JP.png",

                // (JP) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_CLNT_JP_NOCH"] = @"X1P/10Key-less Keyboard [CollaboCNT]/UpperLayer_JP_Nochar.png",

                // GMCCNU
                // (JP) : 本体
                ["X1P_WIN_10KL_GMCCNU_JP_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMCCNU]/Body_JP.png",

                // (JP) : アッパー（JP)
                ["X1P_WIN_10KL_GMCCNU_JP_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMCCNU]/UpperLayer_JP.png",

                // (JP) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_GMCCNU_JP_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMCCNU]/UpperLayer_JP_Nochar.png",

                // (US) : 本体
                ["X1P_WIN_10KL_GMCCNU_US_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMCCNU]/Body_US.png",

                // (US) : アッパー（US)
                ["X1P_WIN_10KL_GMCCNU_US_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMCCNU]/UpperLayer_US.png",

                // (US) : アッパー（US・喋り）
                ["X1P_WIN_10KL_GMCCNU_US_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMCCNU]/UpperLayer_US_Nochar.png",

                // GMCCSZ
                // (JP) : 本体
                ["X1P_WIN_10KL_GMCCSZ_JP_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMCCSZ]/Body_JP.png",

                // (JP) : アッパー（JP)
                ["X1P_WIN_10KL_GMCCSZ_JP_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMCCSZ]/UpperLayer_JP.png",

                // (JP) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_GMCCSZ_JP_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMCCSZ]/UpperLayer_JP_Nochar.png",

                // (US) : 本体
                ["X1P_WIN_10KL_GMCCSZ_US_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMCCSZ]/Body_US.png",

                // (US) : アッパー（US)
                ["X1P_WIN_10KL_GMCCSZ_US_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMCCSZ]/UpperLayer_US.png",

                // (US) : アッパー（US・喋り）
                ["X1P_WIN_10KL_GMCCSZ_US_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMCCSZ]/UpperLayer_US_Nochar.png",

                // GMZGHS
                // (JP) : 本体
                ["X1P_WIN_10KL_GMZGHS_JP_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMZGHS]/Body_JP.png",

                // (JP) : アッパー（JP)
                ["X1P_WIN_10KL_GMZGHS_JP_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMZGHS]/UpperLayer_JP.png",

                // (JP) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_GMZGHS_JP_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMZGHS]/UpperLayer_JP_Nochar.png",

                // (US) : 本体
                ["X1P_WIN_10KL_GMZGHS_US_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMZGHS]/Body_US.png",

                // (US) : アッパー（US)
                ["X1P_WIN_10KL_GMZGHS_US_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMZGHS]/UpperLayer_US.png",

                // (US) : アッパー（US・喋り）
                ["X1P_WIN_10KL_GMZGHS_US_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMZGHS]/UpperLayer_US_Nochar.png",

                // GMZGZG
                // (JP) : 本体
                ["X1P_WIN_10KL_GMZGZG_JP_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMZGZG]/Body_JP.png",

                // (JP) : アッパー（JP)
                ["X1P_WIN_10KL_GMZGZG_JP_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMZGZG]/UpperLayer_JP.png",

                // (JP) : アッパー（JP・喋り）
                ["X1P_WIN_10KL_GMZGZG_JP_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMZGZG]/UpperLayer_JP_Nochar.png",

                // (US) : 本体
                ["X1P_WIN_10KL_GMZGZG_US_BODY"] = @"X1P/10Key-less Keyboard [CollaboGMZGZG]/Body_US.png",

                // (US) : アッパー（US)
                ["X1P_WIN_10KL_GMZGZG_US_CAPS"] = @"X1P/10Key-less Keyboard [CollaboGMZGZG]/UpperLayer_US.png",

                // (US) : アッパー（US・喋り）
                ["X1P_WIN_10KL_GMZGZG_US_NOCH"] = @"X1P/10Key-less Keyboard [CollaboGMZGZG]/UpperLayer_US_Nochar.png",

                // -----------------------------------------------------------
                // R3S (Win)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R3S_WIN_FULL_BLACK_BODY"] = @"R3S/FULL-Key Keyboard [Black]/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3S_WIN_FULL_BLACK_PANEL"] = @"R3S/FULL-Key Keyboard [Black]/TopPanel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["R3S_WIN_FULL_BLACK_US_CAPS"] = @"R3S/FULL-Key Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R3S_WIN_FULL_BLACK_US_NOCH"] = @"R3S/FULL-Key Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3S_WIN_FULL_BLACK_JP_CAPS"] = @"R3S/FULL-Key Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3S_WIN_FULL_BLACK_JP_NOCH"] = @"R3S/FULL-Key Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (GRAY2) : 本体
                ["R3S_WIN_FULL_GRAY2_BODY"] = @"R3S/FULL-Key Keyboard [Gray]/Body(192dpi).png",

                // (GRAY2) : パネル
                ["R3S_WIN_FULL_GRAY2_PANEL"] = @"R3S/FULL-Key Keyboard [Gray]/TopPanel Graphic(192dpi).png",

                // (GRAY2) : アッパー（US）
                ["R3S_WIN_FULL_GRAY2_US_CAPS"] = @"R3S/FULL-Key Keyboard [Gray]/UpperLayer_Gray_EN(192dpi).png",

                // (GRAY2) : アッパー（US・喋り）
                ["R3S_WIN_FULL_GRAY2_US_NOCH"] = @"R3S/FULL-Key Keyboard [Gray]/UpperLayer_Gray_EN_nochar(192dpi).png",

                // (GRAY2) : アッパー（JP）
                ["R3S_WIN_FULL_GRAY2_JP_CAPS"] = @"R3S/FULL-Key Keyboard [Gray]/UpperLayer_Gray_JP(192dpi).png",

                // (GRAY2) : アッパー（JP・喋り）
                ["R3S_WIN_FULL_GRAY2_JP_NOCH"] = @"R3S/FULL-Key Keyboard [Gray]/UpperLayer_Gray_JP_nochar(192dpi).png",

                // (WHITE) : 本体（JP）
                ["R3S_WIN_FULL_WHITE_BODY"] = @"R3S/Full-Key Keyboard [White]/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3S_WIN_FULL_WHITE_PANEL"] = @"R3S/Full-Key Keyboard [White]/TopPanel Graphic Area(192dpi).png",

                // (WHITE) : アッパー（US）
                ["R3S_WIN_FULL_WHITE_US_CAPS"] = @"R3S/Full-Key Keyboard [White]/UpperLayer_White_EN(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R3S_WIN_FULL_WHITE_US_NOCH"] = @"R3S/Full-Key Keyboard [White]/UpperLayer_White_EN_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3S_WIN_FULL_WHITE_JP_CAPS"] = @"R3S/Full-Key Keyboard [White]/UpperLayer_White_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3S_WIN_FULL_WHITE_JP_NOCH"] = @"R3S/Full-Key Keyboard [White]/UpperLayer_White_JP_nochar(192dpi).png",


                // (BLACK) : 本体
                ["R3S_WIN_10KL_BLACK_BODY"] = @"R3S/10Key-less Keyboard [Black]/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3S_WIN_10KL_BLACK_PANEL"] = @"R3S/10Key-less Keyboard [Black]/Top Panel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["R3S_WIN_10KL_BLACK_US_CAPS"] = @"R3S/10Key-less Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R3S_WIN_10KL_BLACK_US_NOCH"] = @"R3S/10Key-less Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3S_WIN_10KL_BLACK_JP_CAPS"] = @"R3S/10Key-less Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3S_WIN_10KL_BLACK_JP_NOCH"] = @"R3S/10Key-less Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (GRAY2) : 本体
                ["R3S_WIN_10KL_GRAY2_BODY"] = @"R3S/10Key-less Keyboard [Gray]/Body(192dpi).png",

                // (GRAY2) : パネル
                ["R3S_WIN_10KL_GRAY2_PANEL"] = @"R3S/10Key-less Keyboard [Gray]/Top Panel Graphic Area(192dpi).png",

                // (GRAY2) : アッパー（US）
                ["R3S_WIN_10KL_GRAY2_US_CAPS"] = @"R3S/10Key-less Keyboard [Gray]/UpperLayer_Gray_EN(192dpi).png",

                // (GRAY2) : アッパー（US・喋り）
                ["R3S_WIN_10KL_GRAY2_US_NOCH"] = @"R3S/10Key-less Keyboard [Gray]/UpperLayer_Gray_EN_nochar(192dpi).png",

                // (GRAY2) : アッパー（JP）
                ["R3S_WIN_10KL_GRAY2_JP_CAPS"] = @"R3S/10Key-less Keyboard [Gray]/UpperLayer_Gray_JP(192dpi).png",

                // (GRAY2) : アッパー（JP・喋り）
                ["R3S_WIN_10KL_GRAY2_JP_NOCH"] = @"R3S/10Key-less Keyboard [Gray]/UpperLayer_Gray_JP_nochar(192dpi).png",

                // (WHITE) : 本体（JP）
                ["R3S_WIN_10KL_WHITE_BODY"] = @"R3S/10Key-less Keyboard [White]/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3S_WIN_10KL_WHITE_PANEL"] = @"R3S/10Key-less Keyboard [White]/TopPanel Graphic Area(192dpi).png",

                // (WHITE) : アッパー（US）
                ["R3S_WIN_10KL_WHITE_US_CAPS"] = @"R3S/10Key-less Keyboard [White]/UpperLayer_white_EN(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R3S_WIN_10KL_WHITE_US_NOCH"] = @"R3S/10Key-less Keyboard [White]/UpperLayer_white_EN_notext(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3S_WIN_10KL_WHITE_JP_CAPS"] = @"R3S/10Key-less Keyboard [White]/UpperLayer_white_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3S_WIN_10KL_WHITE_JP_NOCH"] = @"R3S/10Key-less Keyboard [White]/UpperLayer_white_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-Black (Win FULL)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R3_WIN_FULL_BLACK_BODY"] = @"Win/FULL-Key Keyboard [Black]/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3_WIN_FULL_BLACK_PANEL"] = @"Win/FULL-Key Keyboard [Black]/TopPanel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["R3_WIN_FULL_BLACK_US_CAPS"] = @"Win/FULL-Key Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R3_WIN_FULL_BLACK_US_NOCH"] = @"Win/FULL-Key Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3_WIN_FULL_BLACK_JP_CAPS"] = @"Win/FULL-Key Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3_WIN_FULL_BLACK_JP_NOCH"] = @"Win/FULL-Key Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-Gray2 (Win FULL)
                // -----------------------------------------------------------

                // (GRAY2) : 本体
                ["R3_WIN_FULL_GRAY2_BODY"] = @"Win/FULL-Key Keyboard [Gray]/Body(192dpi).png",

                // (GRAY2) : パネル
                ["R3_WIN_FULL_GRAY2_PANEL"] = @"Win/FULL-Key Keyboard [Gray]/TopPanel Graphic(192dpi).png",

                // (GRAY2) : アッパー（US）
                ["R3_WIN_FULL_GRAY2_US_CAPS"] = @"Win/FULL-Key Keyboard [Gray]/UpperLayer_Gray_EN(192dpi).png",

                // (GRAY2) : アッパー（US・喋り）
                ["R3_WIN_FULL_GRAY2_US_NOCH"] = @"Win/FULL-Key Keyboard [Gray]/UpperLayer_Gray_EN_nochar(192dpi).png",

                // (GRAY2) : アッパー（JP）
                ["R3_WIN_FULL_GRAY2_JP_CAPS"] = @"Win/FULL-Key Keyboard [Gray]/UpperLayer_Gray_JP(192dpi).png",

                // (GRAY2) : アッパー（JP・喋り）
                ["R3_WIN_FULL_GRAY2_JP_NOCH"] = @"Win/FULL-Key Keyboard [Gray]/UpperLayer_Gray_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-Ivory (Win FULL)
                // -----------------------------------------------------------

                // (JP-IVORY) : 本体（JP）
                ["R3_WIN_FULL_IVORY_BODY"] = @"Win/Full-Key Keyboard [Ivory]/Body(192dpi).png",

                // (JP-IVORY) : パネル
                ["R3_WIN_FULL_IVORY_PANEL"] = @"Win/Full-Key Keyboard [Ivory]/TopPanel Graphic(192dpi).png",

                // (JP-IVORY) : アッパー（US）
                ["R3_WIN_FULL_IVORY_US_CAPS"] = @"Win/Full-Key Keyboard [Ivory]/UpperLayer_Black_EN(192dpi).png",

                // (JP-IVORY) : アッパー（US・喋り）
                ["R3_WIN_FULL_IVORY_US_NOCH"] = @"Win/Full-Key Keyboard [Ivory]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (JP-IVORY) : アッパー（JP）
                ["R3_WIN_FULL_IVORY_JP_CAPS"] = @"Win/Full-Key Keyboard [Ivory]/UpperLayer_Black_JP(192dpi).png",

                // (JP-IVORY) : アッパー（JP・喋り）
                ["R3_WIN_FULL_IVORY_JP_NOCH"] = @"Win/Full-Key Keyboard [Ivory]/UpperLayer_Black_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-White (Win FULL)
                // -----------------------------------------------------------

                // (WHITE) : 本体（JP）
                ["R3_WIN_FULL_WHITE_BODY"] = @"Win/Full-Key Keyboard [White]/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3_WIN_FULL_WHITE_PANEL"] = @"Win/Full-Key Keyboard [White]/TopPanel Graphic Area(192dpi).png",

                // (WHITE) : アッパー（US）
                ["R3_WIN_FULL_WHITE_US_CAPS"] = @"Win/Full-Key Keyboard [White]/UpperLayer_White_EN(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R3_WIN_FULL_WHITE_US_NOCH"] = @"Win/Full-Key Keyboard [White]/UpperLayer_White_EN_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3_WIN_FULL_WHITE_JP_CAPS"] = @"Win/Full-Key Keyboard [White]/UpperLayer_White_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3_WIN_FULL_WHITE_JP_NOCH"] = @"Win/Full-Key Keyboard [White]/UpperLayer_White_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-Black (WIN 10KL)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R3_WIN_10KL_BLACK_BODY"] = @"Win/10Key-less Keyboard [Black]/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3_WIN_10KL_BLACK_PANEL"] = @"Win/10Key-less Keyboard [Black]/Top Panel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["R3_WIN_10KL_BLACK_US_CAPS"] = @"Win/10Key-less Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R3_WIN_10KL_BLACK_US_NOCH"] = @"Win/10Key-less Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3_WIN_10KL_BLACK_JP_CAPS"] = @"Win/10Key-less Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3_WIN_10KL_BLACK_JP_NOCH"] = @"Win/10Key-less Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-Gray2 (WIN 10KL)
                // -----------------------------------------------------------

                // (GRAY2) : 本体
                ["R3_WIN_10KL_GRAY2_BODY"] = @"Win/10Key-less Keyboard [Gray]/Body(192dpi).png",

                // (GRAY2) : パネル
                ["R3_WIN_10KL_GRAY2_PANEL"] = @"Win/10Key-less Keyboard [Gray]/Top Panel Graphic Area(192dpi).png",

                // (GRAY2) : アッパー（US）
                ["R3_WIN_10KL_GRAY2_US_CAPS"] = @"Win/10Key-less Keyboard [Gray]/UpperLayer_Gray_EN(192dpi).png",

                // (GRAY2) : アッパー（US・喋り）
                ["R3_WIN_10KL_GRAY2_US_NOCH"] = @"Win/10Key-less Keyboard [Gray]/UpperLayer_Gray_EN_nochar(192dpi).png",

                // (GRAY2) : アッパー（JP）
                ["R3_WIN_10KL_GRAY2_JP_CAPS"] = @"Win/10Key-less Keyboard [Gray]/UpperLayer_Gray_JP(192dpi).png",

                // (GRAY2) : アッパー（JP・喋り）
                ["R3_WIN_10KL_GRAY2_JP_NOCH"] = @"Win/10Key-less Keyboard [Gray]/UpperLayer_Gray_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-Ivory (WIN 10KL)
                // -----------------------------------------------------------

                // (IVORY) : 本体
                ["R3_WIN_10KL_IVORY_BODY"] = @"Win/10Key-less Keyboard [Ivory]/Body(192dpi).png",

                // (IVORY) : パネル
                ["R3_WIN_10KL_IVORY_PANEL"] = @"Win/10Key-less Keyboard [Ivory]/TopPanel Graphic Area(192dpi).png",

                // (IVORY) : アッパー（JP）
                ["R3_WIN_10KL_IVORY_JP_CAPS"] = @"Win/10Key-less Keyboard [Ivory]/UpperLayer_Ivory_JP(192dpi).png",

                // (IVORY) : アッパー（JP・喋り）
                ["R3_WIN_10KL_IVORY_JP_NOCH"] = @"Win/10Key-less Keyboard [Ivory]/UpperLayer_Ivory_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 W-White (WIN 10KL)
                // -----------------------------------------------------------

                // (WHITE) : 本体（JP）
                ["R3_WIN_10KL_WHITE_BODY"] = @"Win/10Key-less Keyboard [White]/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3_WIN_10KL_WHITE_PANEL"] = @"Win/10Key-less Keyboard [White]/TopPanel Graphic Area(192dpi).png",

                // (WHITE) : アッパー（US）
                ["R3_WIN_10KL_WHITE_US_CAPS"] = @"Win/10Key-less Keyboard [White]/UpperLayer_white_EN(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R3_WIN_10KL_WHITE_US_NOCH"] = @"Win/10Key-less Keyboard [White]/UpperLayer_white_EN_notext(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3_WIN_10KL_WHITE_JP_CAPS"] = @"Win/10Key-less Keyboard [White]/UpperLayer_white_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3_WIN_10KL_WHITE_JP_NOCH"] = @"Win/10Key-less Keyboard [White]/UpperLayer_white_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 M-Black (MAC FULL)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R3_MAC_FULL_BLACK_BODY"] = @"Mac/Mac_DarkSilver_Full/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3_MAC_FULL_BLACK_PANEL"] = @"Mac/Mac_DarkSilver_Full/TopPanel(192dpi).png",

                // (BLACK) : アッパー（US）
                ["R3_MAC_FULL_BLACK_US_CAPS"] = @"Mac/Mac_DarkSilver_Full/UpperLayer_DarkSilver_EN_Mac(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R3_MAC_FULL_BLACK_US_NOCH"] = @"Mac/Mac_DarkSilver_Full/UpperLayer_DarkSilver_EN_Mac_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3_MAC_FULL_BLACK_JP_CAPS"] = @"Mac/Mac_DarkSilver_Full/UpperLayer_DarkSilver_JP_Mac(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3_MAC_FULL_BLACK_JP_NOCH"] = @"Mac/Mac_DarkSilver_Full/UpperLayer_DarkSilver_JP_Mac_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 M-White (MAC FULL)
                // -----------------------------------------------------------

                // (WHITE) : 本体（JP）
                ["R3_MAC_FULL_WHITE_BODY"] = @"Mac/Mac_Silver_Full/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3_MAC_FULL_WHITE_PANEL"] = @"Mac/Mac_Silver_Full/TopPanel(192dpi).png",

                // (WHITE) : アッパー（US）
                ["R3_MAC_FULL_WHITE_US_CAPS"] = @"Mac/Mac_Silver_Full/UpperLayer_Silver_EN_Mac(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R3_MAC_FULL_WHITE_US_NOCH"] = @"Mac/Mac_Silver_Full/UpperLayer_Silver_EN_Mac_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3_MAC_FULL_WHITE_JP_CAPS"] = @"Mac/Mac_Silver_Full/UpperLayer_Silver_JP_Mac(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3_MAC_FULL_WHITE_JP_NOCH"] = @"Mac/Mac_Silver_Full/UpperLayer_Silver_JP_Mac_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 M-Black (MAC 10KL)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R3_MAC_10KL_BLACK_BODY"] = @"Mac/Mac_DarkSilver_TKL/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3_MAC_10KL_BLACK_PANEL"] = @"Mac/Mac_DarkSilver_TKL/Top Panel(192dpi).png",

                // (BLACK) : アッパー（US）
                ["R3_MAC_10KL_BLACK_US_CAPS"] = @"Mac/Mac_DarkSilver_TKL/UpperLayer_DarkSilver_EN_Mac(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R3_MAC_10KL_BLACK_US_NOCH"] = @"Mac/Mac_DarkSilver_TKL/UpperLayer_DarkSilver_EN_Mac_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3_MAC_10KL_BLACK_JP_CAPS"] = @"Mac/Mac_DarkSilver_TKL/UpperLayer_DarkSilver_JP_Mac(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3_MAC_10KL_BLACK_JP_NOCH"] = @"Mac/Mac_DarkSilver_TKL/UpperLayer_DarkSilver_JP_Mac_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 M-White (MAC 10KL)
                // -----------------------------------------------------------

                // (WHITE) : 本体（JP）
                ["R3_MAC_10KL_WHITE_BODY"] = @"Mac/Mac_Silver_TKL/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3_MAC_10KL_WHITE_PANEL"] = @"Mac/Mac_Silver_TKL/TopPanel(192dpi).png",

                // (WHITE) : アッパー（US）
                ["R3_MAC_10KL_WHITE_US_CAPS"] = @"Mac/Mac_Silver_TKL/UpperLayer_Silver_EN_Mac(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R3_MAC_10KL_WHITE_US_NOCH"] = @"Mac/Mac_Silver_TKL/UpperLayer_Silver_EN_Mac_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3_MAC_10KL_WHITE_JP_CAPS"] = @"Mac/Mac_Silver_TKL/UpperLayer_Silver_JP_Mac(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3_MAC_10KL_WHITE_JP_NOCH"] = @"Mac/Mac_Silver_TKL/UpperLayer_Silver_JP_Mac_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 SP2-Black (Win FULL)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R3_SP2_FULL_BLACK_BODY"] = @"Sep/SP-Key_separated_Full_Black/Body(192dpi).png",

                // (BLACK) : パネル
                ["R3_SP2_FULL_BLACK_PANEL"] = @"Sep/SP-Key_separated_Full_Black/TopPanel(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R3_SP2_FULL_BLACK_JP_CAPS"] = @"Sep/SP-Key_separated_Full_Black/UpperLayer_Black_JP_SPK_sep(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R3_SP2_FULL_BLACK_JP_NOCH"] = @"Sep/SP-Key_separated_Full_Black/UpperLayer_Black_JP_SPK_sep_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 SP2-Gray2 (Win FULL)
                // -----------------------------------------------------------

                // (GRAY2) : 本体
                ["R3_SP2_FULL_GRAY2_BODY"] = @"Sep/SP-Key_separated_Full_Gray/Body(192dpi).png",

                // (GRAY2) : パネル
                ["R3_SP2_FULL_GRAY2_PANEL"] = @"Sep/SP-Key_separated_Full_Gray/TopPanel(192dpi).png",

                // (GRAY2) : アッパー（JP）
                ["R3_SP2_FULL_GRAY2_JP_CAPS"] = @"Sep/SP-Key_separated_Full_Gray/UpperLayer_Gray_JP_SPK_sep(192dpi).png",

                // (GRAY2) : アッパー（JP・喋り）
                ["R3_SP2_FULL_GRAY2_JP_NOCH"] = @"Sep/SP-Key_separated_Full_Gray/UpperLayer_Gray_JP_SPK_sep_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R3 SP2-White (Win FULL)
                // -----------------------------------------------------------

                // (WHITE) : 本体
                ["R3_SP2_FULL_WHITE_BODY"] = @"Sep/SP-Key_separated_Full_White/Body(192dpi).png",

                // (WHITE) : パネル
                ["R3_SP2_FULL_WHITE_PANEL"] = @"Sep/SP-Key_separated_Full_White/TopPanel(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R3_SP2_FULL_WHITE_JP_CAPS"] = @"Sep/SP-Key_separated_Full_White/UpperLayer_White_JP_SPK_sep(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R3_SP2_FULL_WHITE_JP_NOCH"] = @"Sep/SP-Key_separated_Full_White/UpperLayer_White_JP_SPK_sep_nochar(192dpi).png",

                // -----------------------------------------------------------
                // C1 (WIN CMPT)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["C1_WIN_CMPT_BLACK_BODY"] = @"C1/10Key-less Keyboard [Black]/Body(192dpi).png",

                // (BLACK) : パネル
                ["C1_WIN_CMPT_BLACK_PANEL"] = @"C1/10Key-less Keyboard [Black]/Top Panel Graphic(192dpi).png",

                // (BLACK) : アッパー（US）
                ["C1_WIN_CMPT_BLACK_US_CAPS"] = @"C1/10Key-less Keyboard [Black]/UpperLayer_Black_EN(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["C1_WIN_CMPT_BLACK_US_NOCH"] = @"C1/10Key-less Keyboard [Black]/UpperLayer_Black_EN_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["C1_WIN_CMPT_BLACK_JP_CAPS"] = @"C1/10Key-less Keyboard [Black]/UpperLayer_Black_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["C1_WIN_CMPT_BLACK_JP_NOCH"] = @"C1/10Key-less Keyboard [Black]/UpperLayer_Black_JP_nochar(192dpi).png",

                // (WHITE) : 本体
                ["C1_WIN_CMPT_WHITE_BODY"] = @"C1/10Key-less Keyboard [White]/Body_White(192dpi).png",

                // (WHITE) : パネル
                ["C1_WIN_CMPT_WHITE_PANEL"] = @"C1/10Key-less Keyboard [White]/Top Panel Graphic(192dpi).png",

                // (WHITE) : アッパー（US）
                ["C1_WIN_CMPT_WHITE_US_CAPS"] = @"C1/10Key-less Keyboard [White]/UpperLayer_White_EN(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["C1_WIN_CMPT_WHITE_US_NOCH"] = @"C1/10Key-less Keyboard [White]/UpperLayer_White_EN_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["C1_WIN_CMPT_WHITE_JP_CAPS"] = @"C1/10Key-less Keyboard [White]/UpperLayer_White_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["C1_WIN_CMPT_WHITE_JP_NOCH"] = @"C1/10Key-less Keyboard [White]/UpperLayer_White_JP_nochar(192dpi).png",

                // (IVORY) : 本体
                ["C1_WIN_CMPT_IVORY_BODY"] = @"C1/10Key-less Keyboard [Ivory]/Body_Ivory(192dpi).png",

                // (IVORY) : パネル
                ["C1_WIN_CMPT_IVORY_PANEL"] = @"C1/10Key-less Keyboard [Ivory]/Top Panel Graphic(192dpi).png",

                // (IVORY) : アッパー（JP）
                ["C1_WIN_CMPT_IVORY_JP_CAPS"] = @"C1/10Key-less Keyboard [Ivory]/UpperLayer_Ivory_JP(192dpi).png",

                // (IVORY) : アッパー（JP・喋り）
                ["C1_WIN_CMPT_IVORY_JP_NOCH"] = @"C1/10Key-less Keyboard [Ivory]/UpperLayer_Ivory_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // T1 (UNVR 10KY)
                // -----------------------------------------------------------
                // (BLACK) : 本体
                ["T1_UNVR_10KY_BLACK_BODY"] = @"T1/Body_Black.png",

                // (BLACK) : パネル
                ["T1_UNVR_10KY_BLACK_PANEL"] = @"T1/Top_Panel.png",

                // (BLACK) : アッパー
                ["T1_UNVR_10KY_BLACK_NONE_CAPS"] = @"T1/UpperLayer_Black.png",

                // (BLACK) : アッパー（喋り）
                ["T1_UNVR_10KY_BLACK_NONE_NOCH"] = @"T1/UpperLayer_Black_nochar.png",

                // (WHITE) : 本体
                ["T1_UNVR_10KY_WHITE_BODY"] = @"T1/Body_White.png",

                // (WHITE) : パネル
                ["T1_UNVR_10KY_WHITE_PANEL"] = @"T1/Top_Panel.png",

                // (WHITE) : アッパー
                ["T1_UNVR_10KY_WHITE_NONE_CAPS"] = @"T1/UpperLayer_White.png",

                // (WHITE) : アッパー（喋り）
                ["T1_UNVR_10KY_WHITE_NONE_NOCH"] = @"T1/UpperLayer_White_nochar.png",

                // -----------------------------------------------------------
                // R4 (FULL Black)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R4_WIN_FULL_BLACK_BODY"] = @"R4/Win/Body/Body_Black_FULL.png",

                // (BLACK) : パネル
                ["R4_WIN_FULL_BLACK_PANEL"] = @"R4/Win/Body/Top_Panel_Full.png",

                // (BLACK) : アッパー（US）
                ["R4_WIN_FULL_BLACK_US_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_Black_FULL_US(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R4_WIN_FULL_BLACK_US_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_Black_FULL_US_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R4_WIN_FULL_BLACK_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_Black_FULL_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R4_WIN_FULL_BLACK_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_Black_FULL_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R4 (TKL Black)
                // -----------------------------------------------------------

                // (BLACK) : 本体
                ["R4_WIN_10KL_BLACK_BODY"] = @"R4/Win/Body/Body_Black_TKL.png",

                // (BLACK) : パネル
                ["R4_WIN_10KL_BLACK_PANEL"] = @"R4/Win/Body/Top_Panel_TKL.png",

                // (BLACK) : アッパー（US）
                ["R4_WIN_10KL_BLACK_US_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_Black_TKL_US(192dpi).png",

                // (BLACK) : アッパー（US・喋り）
                ["R4_WIN_10KL_BLACK_US_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_Black_TKL_US_nochar(192dpi).png",

                // (BLACK) : アッパー（JP）
                ["R4_WIN_10KL_BLACK_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_Black_TKL_JP(192dpi).png",

                // (BLACK) : アッパー（JP・喋り）
                ["R4_WIN_10KL_BLACK_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_Black_TKL_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R4 (FULL White)
                // -----------------------------------------------------------

                // (WHITE) : 本体
                ["R4_WIN_FULL_WHITE_BODY"] = @"R4/Win/Body/Body_White_FULL.png",

                // (WHITE) : パネル
                ["R4_WIN_FULL_WHITE_PANEL"] = @"R4/Win/Body/Top_Panel_Full.png",

                // (WHITE) : アッパー（US）
                ["R4_WIN_FULL_WHITE_US_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_White_FULL_US(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R4_WIN_FULL_WHITE_US_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_White_FULL_US_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R4_WIN_FULL_WHITE_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_White_FULL_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R4_WIN_FULL_WHITE_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer_White_FULL_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R4 (TKL White)
                // -----------------------------------------------------------

                // (WHITE) : 本体
                ["R4_WIN_10KL_WHITE_BODY"] = @"R4/Win/Body/Body_White_TKL.png",

                // (WHITE) : パネル
                ["R4_WIN_10KL_WHITE_PANEL"] = @"R4/Win/Body/Top_Panel_TKL.png",

                // (WHITE) : アッパー（US）
                ["R4_WIN_10KL_WHITE_US_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_White_TKL_US(192dpi).png",

                // (WHITE) : アッパー（US・喋り）
                ["R4_WIN_10KL_WHITE_US_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_White_TKL_US_nochar(192dpi).png",

                // (WHITE) : アッパー（JP）
                ["R4_WIN_10KL_WHITE_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_White_TKL_JP(192dpi).png",

                // (WHITE) : アッパー（JP・喋り）
                ["R4_WIN_10KL_WHITE_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer_White_TKL_JP_nochar(192dpi).png",

                // -----------------------------------------------------------
                // R4 (FULL Ivory)
                // -----------------------------------------------------------

                // (JP-IVORY) : 本体（JP）
                ["R4_WIN_FULL_IVORY_BODY"] = @"R4/Win/Body/Body(192dpi)_IVORY_FULL_JP.png",

                // (JP-IVORY) : パネル
                ["R4_WIN_FULL_IVORY_PANEL"] = @"R4/Win/Body/Top_Panel_Full.png",

                // (JP-IVORY) : アッパー（JP）
                ["R4_WIN_FULL_IVORY_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer(192dpi)_IVORY_FULL_JP.png",

                // (JP-IVORY) : アッパー（JP・喋り）
                ["R4_WIN_FULL_IVORY_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer(192dpi)_IVORY_FULL_JP_nochar.png",

                // -----------------------------------------------------------
                // R4 (FULL Blue)
                // -----------------------------------------------------------

                // (JP-BLUE) : 本体（JP）
                ["R4_WIN_FULL_BLUE_BODY"] = @"R4/Win/Body/Body(192dpi)_BLUE_FULL_JP.png",

                // (JP-BLUE) : パネル
                ["R4_WIN_FULL_BLUE_PANEL"] = @"R4/Win/Body/Top_Panel_Full.png",

                // (JP-BLUE) : アッパー（JP）
                ["R4_WIN_FULL_BLUE_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer(192dpi)_BLUE_FULL_JP.png",

                // (JP-BLUE) : アッパー（JP・喋り）
                ["R4_WIN_FULL_BLUE_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer(192dpi)_BLUE_FULL_JP_nochar.png",

                // -----------------------------------------------------------
                // R4 (TKL Blue)
                // -----------------------------------------------------------

                // (JP-BLUE) : 本体
                ["R4_WIN_10KL_BLUE_BODY"] = @"R4/Win/Body/Body(192dpi)_BLUE_TKL_JP.png",

                // (JP-BLUE) : パネル
                ["R4_WIN_10KL_BLUE_PANEL"] = @"R4/Win/Body/Top_Panel_TKL.png",

                // (JP-BLUE) : アッパー（JP）
                ["R4_WIN_10KL_BLUE_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer(192dpi)_BLUE_TKL_JP.png",

                // (JP-BLUE) : アッパー（JP・喋り）
                ["R4_WIN_10KL_BLUE_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer(192dpi)_BLUE_TKL_JP_nochar.png",

                // -----------------------------------------------------------
                // R4 (FULL Brown)
                // -----------------------------------------------------------

                // (JP-BROWN) : 本体（JP）
                ["R4_WIN_FULL_BROWN_BODY"] = @"R4/Win/Body/Body(192dpi)_BROWN_FULL_JP.png",

                // (JP-BROWN) : パネル
                ["R4_WIN_FULL_BROWN_PANEL"] = @"R4/Win/Body/Top_Panel_Full.png",

                // (JP-BROWN) : アッパー（JP）
                ["R4_WIN_FULL_BROWN_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer(192dpi)_BROWN_FULL_JP.png",

                // (JP-BROWN) : アッパー（JP・喋り）
                ["R4_WIN_FULL_BROWN_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_FULL/UpperLayer(192dpi)_BROWN_FULL_JP_nochar.png",

                // -----------------------------------------------------------
                // R4 (TKL Brown)
                // -----------------------------------------------------------

                // (JP-BROWN) : 本体
                ["R4_WIN_10KL_BROWN_BODY"] = @"R4/Win/Body/Body(192dpi)_BROWN_TKL_JP.png",

                // (JP-BROWN) : パネル
                ["R4_WIN_10KL_BROWN_PANEL"] = @"R4/Win/Body/Top_Panel_TKL.png",

                // (JP-BROWN) : アッパー（JP）
                ["R4_WIN_10KL_BROWN_JP_CAPS"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer(192dpi)_BROWN_TKL_JP.png",

                // (JP-BROWN) : アッパー（JP・喋り）
                ["R4_WIN_10KL_BROWN_JP_NOCH"] = @"R4/Win/UpperLayer/UpperLayer_TKL/UpperLayer(192dpi)_BROWN_TKL_JP_nochar.png",

            };

        /// <summary>
        /// キーボード部画像リソースパス
        /// </summary>
        public static string APP_KBD_IMG_RES_PATH = @"pack://application:,,,/OBRARIX Software;component/Resource/KeyBoardDWG/";

        /// <summary>
        /// GARMEREN3.0.3までの作業フォルダパス名
        /// </summary>
        public static string APP_WORK_PATH_OLD_R3 = @"Drasanex\OBRARIX_R3_Software\";

        /// <summary>
        /// 作業フォルダパス名
        /// </summary>
        public static string APP_WORK_PATH = @"Drasanex\OBRARIX_Software\";

        /// <summary>
        /// 設定ファイル名
        /// </summary>
        public static string APP_SETTINGS_INI = "Application.TELVENIA.ini";

        /// <summary>
        /// CommonIniファイル名
        /// </summary>
        public static string APP_COMMON_INI = "Common.ini";

        /// <summary>
        /// 標準設定ファイル名 (Profile フォルダ、DefaultProfile.Load)
        /// </summary>
        public static string APP_DEFALUT_INI = "Application.def";

        /// <summary>
        /// 標準設定ファイルの言語一覧
        /// </summary>
        public static string[] LocalizeList = new string[0];

        /// <summary>
        /// アプリ壁紙ファイル名
        /// </summary>
        public static string APP_WALLPAPER_FILE = "AppWallpaper.TELVENIA.png";

        /// <summary>
        /// キーボード壁紙ファイル名
        /// </summary>
        public static string KEY_WALLPAPER_FILE = "KeyboardWallpaper.TELVENIA.png";

        /// <summary>
        /// アプリ壁紙(一時)ファイル名
        /// </summary>
        public static string APP_WALLPAPER_TEMP_FILE = "AppWallpaper.TELVENIA.temp.png";

        /// <summary>
        /// キーボード壁紙(一時)ファイル名
        /// </summary>
        public static string KEY_WALLPAPER_TEMP_FILE = "KeyboardWallpaper.TELVENIA.temp.png";

        /// <summary>
        /// キーボード上パネル壁紙ファイル名
        /// </summary>
        public static string USER_IMAGE_FILE = "UserImage.png";

        /// <summary>
        /// ユーザー画像(一時)ファイル名
        /// </summary>
        public static string USER_IMAGE_TEMP_FILE = "UserImage.temp.png";

        /// <summary>
        /// 名前初期値
        /// </summary>
        public static string USER_NAME_DEFAULT = "Username";

        /// <summary>
        /// 漢字ユーザー名
        /// 3.2からは製品の言語環境で切り分ける
        /// </summary>
        public static string USER_NAME_DEFAULT_JPN = "ユーザー名";

        /// <summary>
        /// ユーザー色数
        /// </summary>
        public static int UserColorCount = 3;

        /// <summary>
        /// ファームウエアファイルのminサイズ
        /// </summary>
        public static int FirmwareFileLengthMin = 0x10002;

        /// <summary>
        /// ファームウエアファイルのmaxサイズ
        /// </summary>
        public static int FirmwareFileLengthMax = 0x100002;

        /// <summary>
        /// R3コネクト名
        /// </summary>
        public static string APP_NAME_R3_CONNECT = "OBRARIX CONNECT";
        /// <summary>
        /// Both message strings are static fields, not consts, so their values are read at run time
        /// and any code may reassign them; a comparison against them uses whatever value is current
        /// at that moment.
        /// </summary>
        public static string APP_MSG_USERINFO_CHANGED_FROM_R3COONECT = "_USERINFO_CHANGED@R3CONNECT";
        /// <summary>
        /// Shares the _USERINFO_CHANGED prefix with the string above and differs only after the @
        /// sign. Comparing the whole string tells the two values apart, while a test on the prefix
        /// alone matches both.
        /// </summary>
        public static string APP_MSG_USERINFO_CHANGED_FROM_R3SOFTWARE = "_USERINFO_CHANGED@R3SOFTWARE";

        // 印刷設定
        public static string PRINTER_INI_EXT = ".VELMEVIK.printer.ini";

        // キーマップカラーショートカット
        public static Color ColorButtonApcHigh = Color.FromRgb(0x00, 0x7f, 0xff);
        /// <summary>
        /// Opaque pure green (0, 255, 0), the same value StanderdColor[2] gets in the static
        /// constructor, so an equality test cannot tell this shortcut color from that palette
        /// entry. The High color just above is (0, 127, 255), which equals no preset.
        /// </summary>
        public static Color ColorButtonApcMiddle = Color.FromRgb(0x00, 0xFF, 0x00);
        /// <summary>
        /// Opaque pure red (255, 0, 0). It equals StanderdColor[0] and also ColorButtonKeyLock, so
        /// mapping a color back to one of these three meanings by equality cannot separate them.
        /// </summary>
        public static Color ColorButtonApcLow = Color.FromRgb(0xff, 0x00, 0x00);
        /// <summary>
        /// First of four level colors, (0, 191, 255), the same value as WPF Colors.DeepSkyBlue.
        /// None of the four level colors equals High, Middle or Low, so the level set and the
        /// High/Middle/Low set do not overlap.
        /// </summary>
        public static Color ColorButtonApcLevel1 = Color.FromRgb(0x00, 0xbf, 0xff);
        /// <summary>
        /// Level 2 is (0x5B, 0xD5, 0x00), that is (91, 213, 0): a green with some red mixed in, so
        /// it does not equal Middle or StanderdColor[2].
        /// </summary>
        public static Color ColorButtonApcLevel2 = Color.FromRgb(0x5B, 0xd5, 0x00);
        /// <summary>
        /// Level 3 is (255, 200, 0), an opaque yellow-orange that equals no StanderdColor preset;
        /// yellow in slot 1 has green at 255, not 200.
        /// </summary>
        public static Color ColorButtonApcLevel3 = Color.FromRgb(0xff, 0xc8, 0x00);
        /// <summary>
        /// Level 4 is (0xED, 0x1C, 0x24), that is (237, 28, 36). It is a red that is not pure red,
        /// so, unlike Low and KeyLock, it does not equal StanderdColor[0].
        /// </summary>
        public static Color ColorButtonApcLevel4 = Color.FromRgb(0xED, 0x1C, 0x24);
        /// <summary>
        /// Same opaque value, (255, 0, 0), as ColorButtonApcLow and StanderdColor[0]. Only the
        /// field name distinguishes it; the color value alone does not.
        /// </summary>
        public static Color ColorButtonKeyLock = Color.FromRgb(0xff, 0x00, 0x00);
        /// <summary>
        /// All four channels are 0, which is exactly default(Color). Colors.Transparent has red,
        /// green and blue at 255, so the two compare unequal even though both are invisible. An
        /// uninitialized Color, for instance the color field of a new PaintIllumiBrush, equals this
        /// value and not Colors.Transparent.
        /// </summary>
        public static Color ColorButtonClear = Color.FromArgb(0x00, 0x00, 0x00, 0x00);

        // ダイナミックキーショートカット
        public static Color ColorButtonApcDyncamic = Color.FromRgb(0xff, 0x80, 0x00);
        /// <summary>
        /// Alpha is 0, so it draws nothing. Channel for channel it equals Colors.Transparent, so an
        /// equality test against it also matches the palette slots the static constructor leaves
        /// Transparent and the starting PaintColor.color. The orange just above, (255, 128, 0), is
        /// the visible color for this group.
        /// </summary>
        public static Color ColorButtonApcDyncamicSet = Color.FromArgb(0x00, 0xff, 0xff, 0xff);
        /// <summary>
        /// Also invisible, with red, green and blue at 254 instead of 255. That single step is what
        /// makes it unequal to the Set value above under Color equality. The Set/Clear pairs here
        /// and for hold swap use 255, 254, 253 and 252, so all four differ from each other and from
        /// ColorButtonClear.
        /// </summary>
        public static Color ColorButtonApcDyncamicClear = Color.FromArgb(0x00, 0xfe, 0xfe, 0xfe);

        // ホールドスワップショートカット
        public static Color ColorButtonApcHoldSwap = Color.FromRgb(0x20, 0x40, 0xF0);
        /// <summary>
        /// Third invisible value in the series, RGB 253. It is distinct from both dynamic values
        /// and from its Clear partner below, so each of these alpha-0 entries can be recognized by
        /// equality even though none of them shows on screen. The visible hold-swap color above is
        /// (0x20, 0x40, 0xF0).
        /// </summary>
        public static Color ColorButtonApcHoldSwapSet = Color.FromArgb(0x00, 0xfd, 0xfd, 0xfd);
        /// <summary>
        /// Fourth and last invisible value, RGB 252. It is one step below Set in each channel,
        /// following the same one-step pattern as the dynamic pair.
        /// </summary>
        public static Color ColorButtonApcHoldSwapClear = Color.FromArgb(0x00, 0xfc, 0xfc, 0xfc);

        /// <summary>
        /// エフェクトボタンリソース情報
        /// </summary>
        public class ImageEffectButtonItem
        {
            /// <summary>
            /// An auto-property with no initializer, so it stays null until code assigns an
            /// ImageSource. It is the class's only member, and because this is a class, the same
            /// instance is shared wherever it is passed.
            /// </summary>
            public ImageSource imageUncheck { get; set; }
        }

        /// <summary>
        /// イルミ描画ブラシ情報
        /// </summary>
        public class PaintIllumiBrush
        {
            /// <summary>
            /// An enum field with no initializer, so it starts as PaintIllumiPen.Normal, the member
            /// with value 0, unless the creating code sets it.
            /// </summary>
            public PaintIllumiPen mode;
            /// <summary>
            /// Starts as default(Color), with all channels 0, unless set. That is not
            /// Colors.Transparent, which is why the PaintColor initializer assigns
            /// Colors.Transparent explicitly, matching the value the palettes use for unused slots.
            /// </summary>
            public Color color;
            /// <summary>
            /// Starts at -1, which is not a valid array index, so indexing an array with it throws
            /// IndexOutOfRangeException; PaintColor also starts at -1. Because PaintIllumiBrush is
            /// a class, PaintColor holds one shared instance, and a change to its mode, color or
            /// index is seen by every reader without PaintColor itself being reassigned.
            /// </summary>
            public int index = -1;
        }
        /// <summary>
        /// イルミ描画モード
        /// </summary>
        public enum PaintIllumiPen
        {
            /// <summary>
            /// First member with value 0, so it is default(PaintIllumiPen) and the mode a new
            /// PaintIllumiBrush holds until mode is assigned.
            /// </summary>
            Normal,
            /// <summary>
            /// Value 1, set implicitly by its position after Normal; reordering the members would
            /// change the number stored for each one.
            /// </summary>
            Custom,
            /// <summary>
            /// Last member, value 2. Casting an int outside 0 to 2 to this enum succeeds without
            /// error but yields a value that equals no named member, so a switch over the three
            /// names sends it to its default branch.
            /// </summary>
            Assist
        }


        /// <summary>
        /// プレビューティモード
        /// </summary>
        public enum PreviewMode
        {
            /// <summary>
            /// Value 0, so it is default(PreviewMode), and it is also the starting value of the
            /// static previewMode field.
            /// </summary>
            None,
            /// <summary>
            /// Value 1, fixed by its position; inserting a member before it would renumber it and
            /// every member after it.
            /// </summary>
            Apc,
            /// <summary>
            /// Value 2, the last of the three preview modes; any other integer cast to PreviewMode
            /// matches no name.
            /// </summary>
            HeatMapping
        }


        /// <summary>
        /// キーマッピングモード
        /// </summary>
        public enum KeymapMode
        {
            /// <summary>
            /// Value 0 and therefore default(KeymapMode). keymapDispMode is initialized to Remap
            /// instead, so a KeymapMode field without an initializer would start in Image while
            /// that field starts in Remap.
            /// </summary>
            Image,
            /// <summary>
            /// Value 1, and the starting value of keymapDispMode through its initializer rather
            /// than through the enum default.
            /// </summary>
            Remap
        }

        /// <summary>
        /// キーマッピングサーフェス番号
        /// </summary>
        public enum KeymapSurface
        {
            /// <summary>
            /// The explicit 0 fixes where the numbering starts, and B, C and D follow as 1, 2 and
            /// 3. So (int)surface gives a zero-based position, for example
            /// (int)KeymapSurface.C_Surface is 2. keymapDispSurface starts at this member.
            /// </summary>
            A_Surface=0,
            /// <summary>
            /// Value 1, so (KeymapSurface)1 converts back to this member.
            /// </summary>
            B_Surface,
            /// <summary>
            /// Value 2; casting 2 to KeymapSurface gives this member, and casting it back to int
            /// gives 2 again.
            /// </summary>
            C_Surface,
            /// <summary>
            /// Last named value, 3. The trailing comma after it is allowed by C# and adds no
            /// member, so there are four surfaces; casting 4 to KeymapSurface yields a value with
            /// no name.
            /// </summary>
            D_Surface,
        }

        /// <summary>
        /// キーマッピングサイド
        /// </summary>
        public enum KeymapSide
        {
            /// <summary>
            /// Value 0, the enum default, and the starting value of keymapDispSide.
            /// </summary>
            Normal,
            /// <summary>
            /// Value 1. The trailing comma adds no member, so KeymapSide has exactly these two
            /// named values.
            /// </summary>
            Function,
        }

        /// <summary>
        /// 表示機能タブ番号
        /// </summary>
        public static LibParam.FunctionTab FunctionTabSelect { get; set; } = LibParam.FunctionTab.FUNCTION_RGB;

        /// <summary>
        /// キーボード種類
        /// 3.2 代替シリーズ用に追加
        /// </summary>
        public static LibParam.DeviceType SelectDeviceType { get; set; } = LibParam.DeviceType.Unknown;

        /// <summary>
        /// イルミ描画ブラシ
        /// </summary>
        public static PaintIllumiBrush PaintColor { get; set; } = new PaintIllumiBrush() { mode = PaintIllumiPen.Normal, color = Colors.Transparent, index = -1 };

        /// <summary>
        /// 選択カラー
        /// </summary>
        public static Color SelectColor { get; set; } = Colors.Red;

        /// <summary>
        /// 標準色リスト
        /// </summary>
        public static Color[] StanderdColor { get; set; } = new Color[10];

        /// <summary>
        /// カスタム色リスト
        /// </summary>
        public static Color[] CustomColor { get; set; } = new Color[20];

        /// <summary>
        /// 標準色リストの現在チェック位置番号
        /// </summary>
        public static int CustomColorSelect = 0;

        /// <summary>
        /// 開いているプロファイルファイルパス名
        /// </summary>
        public static string UserProfileFilePath { get; set; } = "";

        /// <summary>
        /// 選択しているデバイス情報
        /// </summary>
        public static SelviRen.IDeviceEntry Device = new SelviRen.KeyboardEntryR3();

        // <summary>
        /// 次に接続されたときに、接続を試みるデバイス名(デバイスパス)
        /// </summary>
        public static string SelectDevice { get; set; } = "";

        // <summary>
        /// ファームウエア更新パス名
        /// </summary>
        public static string FirmwareFilePath { get; set; } = "";

        /// <summary>
        /// デバイスをディスコネクトした原因がポーリングレートの変更による
        /// </summary>
        public static bool DeviceDisconnectReason_PollingRateChanged = false;

        /// <summary>
        /// デバイスをディスコネクトした時に再処理で使う情報
        /// </summary>
        public static DeviceProfile[] TargetProfileList = new KeyboardProfile[0];


        /// <summary>
        /// フラグ：デバイス設定を変更：閉じる等の処理でYes/No判定で使用
        /// </summary>
        public static bool DeviceSettingsChanged;

        /// <summary>
        /// 比較用のデバイス設定変更フラグのスタック
        /// </summary>
        public static Stack<bool> DeviceSettingsChangedStack = new Stack<bool>();

        /// <summary>
        /// キーボード画像描写方法
        /// </summary>
        public static LibParam.KeyDrawFrom KeyDrawMode;

        /// <summary>
        /// キー、余白クロップ方法
        /// </summary>
        public static LibParam.CropMode AppCropMode;

        /// <summary>
        /// キー描画アニメーション
        /// </summary>
        public static LibParam.KeyAnimation AppKeyAnimation;

        /// <summary>
        /// ユーザープロファイル連番英数字
        /// </summary>
        public const string UserProfileNameFormat = "TRLKB_{0:D4}";

        /// <summary>
        /// ユーザープロファイル拡張子
        /// </summary>
        public const string UserProfileExt = ".prf";

        /// <summary>
        /// ユーザープロファイル連番英数字(R3)
        /// </summary>
        public const string UserProfileNameFormat_R3 = "{0}{1:D4}";

        /// <summary>
        /// ユーザー形式変換バージョン
        /// </summary>
        public static double SupportKeyboardProfileVersion = 1002.0D;

        /// <summary>
        /// ユーザーマクロ連番英数字
        /// </summary>
        public const string UserMProfileNameFormat = "TRLMO_{0:D4}";

        /// <summary>
        /// ユーザーマクロ拡張子
        /// </summary>
        public const string UserMProfileExt = ".mprf";

        /// <summary>
        /// メイン画面設定情報
        /// </summary>
        public static WINDOWPLACEMENT WindowPlacement = new();

        /// <summary>
        /// カスタムキーメニュー横幅非表示の数値
        /// </summary>
        public const double CustomKeyMenuAdjustWidth = 130.0;

        /// <summary>
        /// アプリケーション言語選択
        /// </summary>
        public static LibParam.AppLanguage AppLanguage = LibParam.AppLanguage.ENGLISH;

        /// <summary>
        /// キーボードレイアウトの言語選択
        /// </summary>
        public static LibParam.AppLanguage KeyboardLayoutLanguage = LibParam.AppLanguage.ENGLISH;

        /// <summary>
        /// テーマ
        /// </summary>
        public static LibParam.AppTheme AppTheme = LibParam.AppTheme.Dark;

        /// <summary>
        /// ユーザー名
        /// </summary>
        public static string UserName = "";

        /// <summary>
        /// アプリ壁紙のあり、なし
        /// </summary>
        public static bool AppWallpaperIsEnable = false;

        /// <summary>
        /// アプリ壁紙
        /// </summary>
        public static string AppWallpaperPath = "";

        /// <summary>
        /// アプリ壁紙位置
        /// </summary>
        public static Rect AppWallpaperRect = new Rect(0.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// アプリ壁紙ぼかし量
        /// </summary>
        public static int AppWallpaperBlur = 0;

        /// <summary>
        /// ユーザー画像の元画像
        /// </summary>
        public static string AppUserImagePath = "";

        /// <summary>
        /// ユーザー画像の切り抜き位置
        /// </summary>
        public static Rect AppUserImageRect = new Rect(0.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// ユーザー画像ぼかし量
        /// </summary>
        public static int AppUserImageBlur = 0;

        /// <summary>
        /// キーボード上パネルの種類
        /// </summary>
        public static LibParam.WapllPaperType KeyboardTopPanel = LibParam.WapllPaperType.Image;

        /// <summary>
        /// キーボード上パネルの色
        /// </summary>
        public static Color KeyboardPanelUserColor = Colors.Red;

        /// <summary>
        /// キーボード壁紙のあり、なし
        /// </summary>
        public static bool KeyboardWallpaperIsEnable = false;

        /// <summary>
        /// キーボード壁紙
        /// </summary>
        public static string KeyboardWallpaperPath = "";

        /// <summary>
        /// キーボード壁紙位置
        /// </summary>
        public static Rect KeyboardWallpaperRect = new Rect(0.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// キーボード壁紙ぼかし量
        /// </summary>
        public static int KeyboardWallpaperBlur = 0;

        /// <summary>
        /// キーボード壁紙をキーに反映するかどうか
        /// </summary>
        public static bool KeyboardWallpaperSwitch = true;

        /// <summary>
        /// キーボード画像自動更新タイミング
        /// </summary>
        public static LibParam.KeyRefreshTimig KeyboardRefreshTiming = LibParam.KeyRefreshTimig.ByInterval;

        /// <summary>
        /// キーボード画像更新頻度
        /// </summary>
        public static int KeyboardRefreshRate = 1000;

        /// <summary>
        /// バッテリー情報更新頻度
        /// </summary>
        public static int BatteryInfoRefreshRate = 60000;

        /// <summary>
        /// キー・スペーサー調整をサポートするキーボードです
        /// </summary>
        public static bool KeyboardKeySpacerSupport = false;

        /// <summary>
        /// リアルタイム源ストローク読み取り数
        /// </summary>
        public static int Kyboard_ScanStroke = -1;

        /// <summary>
        /// キーマップパネルの表示タイプ
        /// </summary>
        public static bool keymapMultiPage = false;

        /// <summary>
        /// キーマップパネルの表示モード
        /// </summary>
        public static KeymapMode keymapDispMode = KeymapMode.Remap;

        /// <summary>
        /// キーマップパネルのキーボード面
        /// </summary>
        public static KeymapSurface keymapDispSurface = KeymapSurface.A_Surface;

        /// <summary>
        /// キーマップパネルの表示サイド
        /// </summary>
        public static KeymapSide keymapDispSide = KeymapSide.Normal;

        /// <summary>
        /// 割当し以外のキー
        /// </summary>
        public static List<string> KeyMappingOther = new List<string>();



        /// <summary>
        /// プレビュー情報
        /// </summary>
        public static PreviewMode previewMode = PreviewMode.None;

        /// <summary>
        /// 絵ファイルの保存フォルダ
        /// </summary>
        public static string OutputImagePath = "";

        /// <summary>
        /// CSVファイルの保存フォルダ
        /// </summary>
        public static string OutputCsvPath = "";

        /// <summary>
        /// プリンター名
        /// </summary>
        public static string PrinterName = "";

        /// <summary>
        /// 線のサイズ
        /// </summary>
        public static double PrintInner = 2.0;

        /// <summary>
        /// 用紙に合わせて拡大、または縮小する率
        /// </summary>
        public static double PrintZoom = 2.0;

        /// <summary>
        /// 用紙のOX 用紙に対する描画用紙
        /// </summary>
        public static double PrintOffsetX = 0.0;

        /// <summary>
        /// 用紙のOY
        /// </summary>
        public static double PrintOffsetY = 0.0;

        /// <summary>
        /// キーボード印刷時は全て出力する
        /// </summary>
        public static bool PrintKeyboardImageAll = false;

        /// <summary>
        /// マクロの設定情報ディレイ値
        /// </summary>
        public static int MacroDelayCount = 30;

        /// <summary>
        /// マクロの設定情報ディレイ単位
        /// </summary>
        public static LibParam.MacroDelayUnit MacroDelayUnit = LibParam.MacroDelayUnit.ms;

        /// <summary>
        /// R3側のイベントディレイの数値
        /// </summary>
        public static int eventDelayType = 0;

        /// <summary>
        /// Loopウエイト警告回避
        /// </summary>
        public static bool MacroSkipLoopWaitWarning = false;


        /// <summary>
        /// イルミネーションエフェクト連動タイミング
        /// </summary>
        public static int IllumiEffectActionMode = 0;


    }
}
