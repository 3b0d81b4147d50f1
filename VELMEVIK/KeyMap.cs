/*
 * Keeps a static table of key assignments and turns it into list-box items for the key-mapping
 * screen of the connected device. Keyboard entries use USB HID keyboard usage IDs (A is 4, L-Ctrl
 * is 224), and each entry has Japanese and US labels and keys. LoadKeyMapData builds one
 * collection per Type. It then merges the device-specific groups into the DRASANEX list according
 * to the device's series and support flags, and sets the used flag on each entry it keeps. Finally
 * it refreshes the macro and shortcut labels from the device. usage2text reads the used flags, so
 * it only gives device-specific names after LoadKeyMapData has run. The other lookups scan the
 * table in order, and the two Custom* methods convert between modifier and key-code bytes and
 * lists of WPF keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelviRen;
using static SelviRen.LibParam;

namespace VELMEVIK
{
	/// <summary>
	/// All state is static and shared: Items, lbItems and aShortcutTooltipText are rebuilt or
	/// rewritten by LoadKeyMapData, Update_MacroMapData and Update_ShortcutKeyMapData, and they are
	/// read by every lookup method.
	/// </summary>
	internal class KeyMap
	{
		/// <summary>
		/// Each value is also an index into lbItems, so renumbering a member moves its items into
		/// another list box. DRASANEX (3) is the list that the device-specific groups are merged
		/// into.
		/// </summary>
		public enum Type
		{
			ALPHANUM = 0,
			MODIFIER = 1,
			MULTI = 2,
			DRASANEX = 3,
			/// <summary>
			/// Update_MacroMapData writes into the first eight items of lbItems[4] by position, so
			/// M1 to M8 must stay the first MACRO entries in Items, ahead of the easy-macro
			/// entries.
			/// </summary>
			MACRO = 4,
			/// <summary>
			/// No table entry has this type; lbItems[5] is filled only from
			/// AppParam.KeyMappingOther.
			/// </summary>
			OTHER = 5,
			/// <summary>
			/// LoadKeyMapData leaves entries of this type and of every later type except NONE
			/// unused. Their items stay in their own list unless a device check merges them into
			/// lbItems[3].
			/// </summary>
			WIRED = 6,
			WIRELESS = 7,
			DRASANEX_X1 = 8,
			DRASANEX_ST = 9,
			DRASANEX_3GA = 10,
			DRASANEX_10K = 11,
			DRASANEX_SK16 = 12,
			DRASANEX_MM12 = 13,
			DRASANEX_MM34 = 14,
			R4_MOUSE = 15,
			GX1P_SCENE = 16,
			/// <summary>
			/// No table entry has this type, so lbItems[17] is created but stays empty.
			/// </summary>
			NONE = 17,
			/// <summary>
			/// 18 is the number of lists: lbItems is sized 18 and LoadKeyMapData allocates indexes
			/// 0 to 17, matching the 18 values before MAX.
			/// </summary>
			MAX = 18
		}

		/// <summary>
		/// Every entry starts with used false and is only marked used by LoadKeyMapData or
		/// SetKeymapUsed. A usage value may appear under more than one type, for example 4115 under
		/// DRASANEX_X1 and DRASANEX_3GA. Lookups that scan this list take the first match, so entry
		/// order decides which one wins.
		/// </summary>
		public static List<KeyMapItem> Items = new List<KeyMapItem>
		{
			new KeyMapItem
			{
				// The usage-0 entry is first, so every lookup for 0 resolves to the unallocated
				// label. ALPHANUM items are never re-sorted, so their list box shows table order,
				// not usage order: F13 to F24 (104 to 115) come before Print Scrn (70). Where
				// keyCodeJP and keyCodeUS differ, the same usage sits on different physical keys
				// in JIS and US layouts. Entries that set only one of them can be found by
				// TryGetKeyToUsage only in that layout.
				type = Type.ALPHANUM,
				usage = 0,
				nameJP = "Non(未割り当て)",
				nameUS = "Non(Unallocated)",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 4,
				nameJP = "A",
				nameUS = "A",
				keyCodeJP = Key.A,
				keyCodeUS = Key.A,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 5,
				nameJP = "B",
				nameUS = "B",
				keyCodeJP = Key.B,
				keyCodeUS = Key.B,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 6,
				nameJP = "C",
				nameUS = "C",
				keyCodeJP = Key.C,
				keyCodeUS = Key.C,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 7,
				nameJP = "D",
				nameUS = "D",
				keyCodeJP = Key.D,
				keyCodeUS = Key.D,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 8,
				nameJP = "E",
				nameUS = "E",
				keyCodeJP = Key.E,
				keyCodeUS = Key.E,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 9,
				nameJP = "F",
				nameUS = "F",
				keyCodeJP = Key.F,
				keyCodeUS = Key.F,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 10,
				nameJP = "G",
				nameUS = "G",
				keyCodeJP = Key.G,
				keyCodeUS = Key.G,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 11,
				nameJP = "H",
				nameUS = "H",
				keyCodeJP = Key.H,
				keyCodeUS = Key.H,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 12,
				nameJP = "I",
				nameUS = "I",
				keyCodeJP = Key.I,
				keyCodeUS = Key.I,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 13,
				nameJP = "J",
				nameUS = "J",
				keyCodeJP = Key.J,
				keyCodeUS = Key.J,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 14,
				nameJP = "K",
				nameUS = "K",
				keyCodeJP = Key.K,
				keyCodeUS = Key.K,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 15,
				nameJP = "L",
				nameUS = "L",
				keyCodeJP = Key.L,
				keyCodeUS = Key.L,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 16,
				nameJP = "M",
				nameUS = "M",
				keyCodeJP = Key.M,
				keyCodeUS = Key.M,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 17,
				nameJP = "N",
				nameUS = "N",
				keyCodeJP = Key.N,
				keyCodeUS = Key.N,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 18,
				nameJP = "O",
				nameUS = "O",
				keyCodeJP = Key.O,
				keyCodeUS = Key.O,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 19,
				nameJP = "P",
				nameUS = "P",
				keyCodeJP = Key.P,
				keyCodeUS = Key.P,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 20,
				nameJP = "Q",
				nameUS = "Q",
				keyCodeJP = Key.Q,
				keyCodeUS = Key.Q,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 21,
				nameJP = "R",
				nameUS = "R",
				keyCodeJP = Key.R,
				keyCodeUS = Key.R,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 22,
				nameJP = "S",
				nameUS = "S",
				keyCodeJP = Key.S,
				keyCodeUS = Key.S,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 23,
				nameJP = "T",
				nameUS = "T",
				keyCodeJP = Key.T,
				keyCodeUS = Key.T,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 24,
				nameJP = "U",
				nameUS = "U",
				keyCodeJP = Key.U,
				keyCodeUS = Key.U,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 25,
				nameJP = "V",
				nameUS = "V",
				keyCodeJP = Key.V,
				keyCodeUS = Key.V,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 26,
				nameJP = "W",
				nameUS = "W",
				keyCodeJP = Key.W,
				keyCodeUS = Key.W,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 27,
				nameJP = "X",
				nameUS = "X",
				keyCodeJP = Key.X,
				keyCodeUS = Key.X,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 28,
				nameJP = "Y",
				nameUS = "Y",
				keyCodeJP = Key.Y,
				keyCodeUS = Key.Y,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 29,
				nameJP = "Z",
				nameUS = "Z",
				keyCodeJP = Key.Z,
				keyCodeUS = Key.Z,
				drawTop = true
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 30,
				nameJP = "1",
				nameUS = "1",
				keyCodeJP = Key.D1,
				keyCodeUS = Key.D1,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 31,
				nameJP = "2",
				nameUS = "2",
				keyCodeJP = Key.D2,
				keyCodeUS = Key.D2,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 32,
				nameJP = "3",
				nameUS = "3",
				keyCodeJP = Key.D3,
				keyCodeUS = Key.D3,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 33,
				nameJP = "4",
				nameUS = "4",
				keyCodeJP = Key.D4,
				keyCodeUS = Key.D4,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 34,
				nameJP = "5",
				nameUS = "5",
				keyCodeJP = Key.D5,
				keyCodeUS = Key.D5,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 35,
				nameJP = "6",
				nameUS = "6",
				keyCodeJP = Key.D6,
				keyCodeUS = Key.D6,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 36,
				nameJP = "7",
				nameUS = "7",
				keyCodeJP = Key.D7,
				keyCodeUS = Key.D7,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 37,
				nameJP = "8",
				nameUS = "8",
				keyCodeJP = Key.D8,
				keyCodeUS = Key.D8,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 38,
				nameJP = "9",
				nameUS = "9",
				keyCodeJP = Key.D9,
				keyCodeUS = Key.D9,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 39,
				nameJP = "0",
				nameUS = "0",
				keyCodeJP = Key.D0,
				keyCodeUS = Key.D0,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 40,
				nameJP = "Enter",
				nameUS = "Enter",
				keyCodeJP = Key.Return,
				keyCodeUS = Key.Return,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 41,
				nameJP = "Esc",
				nameUS = "Esc",
				keyCodeJP = Key.Escape,
				keyCodeUS = Key.Escape,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 42,
				nameJP = "Back Space",
				nameUS = "Back Space",
				keyCodeJP = Key.Back,
				keyCodeUS = Key.Back,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 43,
				nameJP = "Tab",
				nameUS = "Tab",
				keyCodeJP = Key.Tab,
				keyCodeUS = Key.Tab,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 44,
				nameJP = "Space Bar",
				nameUS = "Space Bar",
				keyCodeJP = Key.Space,
				keyCodeUS = Key.Space,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 45,
				nameJP = "-",
				nameUS = "-",
				keyCodeJP = Key.OemMinus,
				keyCodeUS = Key.OemMinus,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 46,
				nameJP = "^",
				nameUS = "=",
				keyCodeJP = Key.Oem7,
				keyCodeUS = Key.OemPlus,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 47,
				nameJP = "@",
				nameUS = "[",
				keyCodeJP = Key.Oem3,
				keyCodeUS = Key.Oem4,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 48,
				nameJP = "[",
				nameUS = "]",
				keyCodeJP = Key.Oem4,
				keyCodeUS = Key.Oem6,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 49,
				nameJP = "Yen | US",
				nameUS = "\\ |",
				keyCodeUS = Key.Oem5,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 50,
				nameJP = "]",
				nameUS = "NonUS #",
				keyCodeJP = Key.Oem6,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 51,
				nameJP = ";",
				nameUS = ";",
				keyCodeJP = Key.OemPlus,
				keyCodeUS = Key.Oem1,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 52,
				nameJP = ":",
				nameUS = "'",
				keyCodeJP = Key.Oem1,
				keyCodeUS = Key.Oem7,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 53,
				nameJP = "E/J",
				nameUS = "`",
				keyCodeJP = Key.OemEnlw,
				keyCodeUS = Key.Oem3,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 54,
				nameJP = ",",
				nameUS = ",",
				keyCodeJP = Key.OemComma,
				keyCodeUS = Key.OemComma,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 55,
				nameJP = ".",
				nameUS = ".",
				keyCodeJP = Key.OemPeriod,
				keyCodeUS = Key.OemPeriod,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 56,
				nameJP = "/",
				nameUS = "/",
				keyCodeJP = Key.Oem2,
				keyCodeUS = Key.Oem2,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 57,
				nameJP = "Caps Lock",
				nameUS = "Caps Lock",
				keyCodeJP = Key.Capital,
				keyCodeUS = Key.Capital,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 58,
				nameJP = "F1",
				nameUS = "F1",
				keyCodeJP = Key.F1,
				keyCodeUS = Key.F1,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 59,
				nameJP = "F2",
				nameUS = "F2",
				keyCodeJP = Key.F2,
				keyCodeUS = Key.F2,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 60,
				nameJP = "F3",
				nameUS = "F3",
				keyCodeJP = Key.F3,
				keyCodeUS = Key.F3,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 61,
				nameJP = "F4",
				nameUS = "F4",
				keyCodeJP = Key.F4,
				keyCodeUS = Key.F4,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 62,
				nameJP = "F5",
				nameUS = "F5",
				keyCodeJP = Key.F5,
				keyCodeUS = Key.F5,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 63,
				nameJP = "F6",
				nameUS = "F6",
				keyCodeJP = Key.F6,
				keyCodeUS = Key.F6,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 64,
				nameJP = "F7",
				nameUS = "F7",
				keyCodeJP = Key.F7,
				keyCodeUS = Key.F7,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 65,
				nameJP = "F8",
				nameUS = "F8",
				keyCodeJP = Key.F8,
				keyCodeUS = Key.F8,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 66,
				nameJP = "F9",
				nameUS = "F9",
				keyCodeJP = Key.F9,
				keyCodeUS = Key.F9,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 67,
				nameJP = "F10",
				nameUS = "F10",
				keyCodeJP = Key.F10,
				keyCodeUS = Key.F10,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 68,
				nameJP = "F11",
				nameUS = "F11",
				keyCodeJP = Key.F11,
				keyCodeUS = Key.F11,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 69,
				nameJP = "F12",
				nameUS = "F12",
				keyCodeJP = Key.F12,
				keyCodeUS = Key.F12,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 104,
				nameJP = "F13",
				nameUS = "F13",
				keyCodeJP = Key.F13,
				keyCodeUS = Key.F13,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 105,
				nameJP = "F14",
				nameUS = "F14",
				keyCodeJP = Key.F14,
				keyCodeUS = Key.F14,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 106,
				nameJP = "F15",
				nameUS = "F15",
				keyCodeJP = Key.F15,
				keyCodeUS = Key.F15,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 107,
				nameJP = "F16",
				nameUS = "F16",
				keyCodeJP = Key.F16,
				keyCodeUS = Key.F16,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 108,
				nameJP = "F17",
				nameUS = "F17",
				keyCodeJP = Key.F17,
				keyCodeUS = Key.F17,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 109,
				nameJP = "F18",
				nameUS = "F18",
				keyCodeJP = Key.F18,
				keyCodeUS = Key.F18,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 110,
				nameJP = "F19",
				nameUS = "F19",
				keyCodeJP = Key.F19,
				keyCodeUS = Key.F19,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 111,
				nameJP = "F20",
				nameUS = "F20",
				keyCodeJP = Key.F20,
				keyCodeUS = Key.F20,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 112,
				nameJP = "F21",
				nameUS = "F21",
				keyCodeJP = Key.F21,
				keyCodeUS = Key.F21,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 113,
				nameJP = "F22",
				nameUS = "F22",
				keyCodeJP = Key.F22,
				keyCodeUS = Key.F22,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 114,
				nameJP = "F23",
				nameUS = "F23",
				keyCodeJP = Key.F23,
				keyCodeUS = Key.F23,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 115,
				nameJP = "F24",
				nameUS = "F24",
				keyCodeJP = Key.F24,
				keyCodeUS = Key.F24,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 70,
				nameJP = "Print Scrn",
				nameUS = "Print Scrn",
				keyCodeJP = Key.Snapshot,
				keyCodeUS = Key.Snapshot,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 71,
				nameJP = "Scrol Lock",
				nameUS = "Scrol Lock",
				keyCodeJP = Key.Scroll,
				keyCodeUS = Key.Scroll,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 72,
				nameJP = "Pause",
				nameUS = "Pause",
				keyCodeJP = Key.Pause,
				keyCodeUS = Key.Pause,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 73,
				nameJP = "Insert",
				nameUS = "Insert",
				keyCodeJP = Key.Insert,
				keyCodeUS = Key.Insert,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 74,
				nameJP = "Home",
				nameUS = "Home",
				keyCodeJP = Key.Home,
				keyCodeUS = Key.Home,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 75,
				nameJP = "Page Up",
				nameUS = "Page Up",
				keyCodeJP = Key.Prior,
				keyCodeUS = Key.Prior,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 76,
				nameJP = "Delete",
				nameUS = "Delete",
				keyCodeJP = Key.Delete,
				keyCodeUS = Key.Delete,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 77,
				nameJP = "End",
				nameUS = "End",
				keyCodeJP = Key.End,
				keyCodeUS = Key.End,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 78,
				nameJP = "Page Down",
				nameUS = "Page Down",
				keyCodeJP = Key.Next,
				keyCodeUS = Key.Next,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 79,
				nameJP = "Right Arrow",
				nameUS = "Right Arrow",
				keyCodeJP = Key.Right,
				keyCodeUS = Key.Right,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 80,
				nameJP = "Left Arrow",
				nameUS = "Left Arrow",
				keyCodeJP = Key.Left,
				keyCodeUS = Key.Left,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 81,
				nameJP = "Down Arrow",
				nameUS = "Down Arrow",
				keyCodeJP = Key.Down,
				keyCodeUS = Key.Down,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 82,
				nameJP = "Up Arrow",
				nameUS = "Up Arrow",
				keyCodeJP = Key.Up,
				keyCodeUS = Key.Up,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 83,
				nameJP = "Num Lock",
				nameUS = "Num Lock",
				keyCodeJP = Key.NumLock,
				keyCodeUS = Key.NumLock,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 84,
				nameJP = "KP /",
				nameUS = "KP /",
				keyCodeJP = Key.Divide,
				keyCodeUS = Key.Divide,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 85,
				nameJP = "KP *",
				nameUS = "KP *",
				keyCodeJP = Key.Multiply,
				keyCodeUS = Key.Multiply,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 86,
				nameJP = "KP -",
				nameUS = "KP -",
				keyCodeJP = Key.Subtract,
				keyCodeUS = Key.Subtract,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 87,
				nameJP = "KP +",
				nameUS = "KP +",
				keyCodeJP = Key.Add,
				keyCodeUS = Key.Add,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 88,
				nameJP = "KP Enter",
				nameUS = "KP Enter",
				keyCodeJP = Key.NoName,
				keyCodeUS = Key.NoName,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 89,
				nameJP = "KP 1",
				nameUS = "KP 1",
				keyCodeJP = Key.NumPad1,
				keyCodeUS = Key.NumPad1,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 90,
				nameJP = "KP 2",
				nameUS = "KP 2",
				keyCodeJP = Key.NumPad2,
				keyCodeUS = Key.NumPad2,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 91,
				nameJP = "KP 3",
				nameUS = "KP 3",
				keyCodeJP = Key.NumPad3,
				keyCodeUS = Key.NumPad3,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 92,
				nameJP = "KP 4",
				nameUS = "KP 4",
				keyCodeJP = Key.NumPad4,
				keyCodeUS = Key.NumPad4,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 93,
				nameJP = "KP 5",
				nameUS = "KP 5",
				keyCodeJP = Key.NumPad5,
				keyCodeUS = Key.NumPad5,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 94,
				nameJP = "KP 6",
				nameUS = "KP 6",
				keyCodeJP = Key.NumPad6,
				keyCodeUS = Key.NumPad6,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 95,
				nameJP = "KP 7",
				nameUS = "KP 7",
				keyCodeJP = Key.NumPad7,
				keyCodeUS = Key.NumPad7,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 96,
				nameJP = "KP 8",
				nameUS = "KP 8",
				keyCodeJP = Key.NumPad8,
				keyCodeUS = Key.NumPad8,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 97,
				nameJP = "KP 9",
				nameUS = "KP 9",
				keyCodeJP = Key.NumPad9,
				keyCodeUS = Key.NumPad9,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 98,
				nameJP = "KP 0",
				nameUS = "KP 0",
				keyCodeJP = Key.NumPad0,
				keyCodeUS = Key.NumPad0,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 99,
				nameJP = "KP .",
				nameUS = "KP .",
				keyCodeJP = Key.Decimal,
				keyCodeUS = Key.Decimal,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 100,
				nameJP = "NonUS \\",
				nameUS = "NonUS \\",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 101,
				nameJP = "App",
				nameUS = "App",
				keyCodeJP = Key.Apps,
				keyCodeUS = Key.Apps,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 103,
				nameJP = "KP =",
				nameUS = "KP =",
				keyCodeJP = Key.Clear,
				keyCodeUS = Key.Clear,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 133,
				nameJP = "KP Comma",
				nameUS = "KP Comma",
				keyCodeJP = Key.AbntC2,
				keyCodeUS = Key.AbntC2,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 135,
				nameJP = "\\ _",
				nameUS = "Int1",
				keyCodeJP = Key.Oem102,
				keyCodeUS = Key.AbntC1,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 136,
				nameJP = "Kana (Win)",
				nameUS = "Int2",
				keyCodeJP = Key.OemCopy,
				keyCodeUS = Key.OemCopy,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 137,
				nameJP = "Yen | JP",
				nameUS = "Int3",
				keyCodeJP = Key.Oem5,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 138,
				nameJP = "Henkan",
				nameUS = "Int4",
				keyCodeJP = Key.ImeConvert,
				keyCodeUS = Key.ImeConvert,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 139,
				nameJP = "Muhenkan",
				nameUS = "Int5",
				keyCodeJP = Key.ImeNonConvert,
				keyCodeUS = Key.ImeNonConvert,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 144,
				nameJP = "IMEon / kana(Mac)",
				nameUS = "Lang1",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.ALPHANUM,
				usage = 145,
				nameJP = "IMEoff / eng(Mac)",
				nameUS = "Lang2",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 224,
				nameJP = "L-Ctrl",
				nameUS = "L-Ctrl",
				keyCodeJP = Key.LeftCtrl,
				keyCodeUS = Key.LeftCtrl,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 225,
				nameJP = "L-Shift",
				nameUS = "L-Shift",
				keyCodeJP = Key.LeftShift,
				keyCodeUS = Key.LeftShift,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 226,
				nameJP = "L-Alt / L-Opt",
				nameUS = "L-Alt / L-Opt",
				keyCodeJP = Key.LeftAlt,
				keyCodeUS = Key.LeftAlt,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 227,
				nameJP = "L-Win / L-Cmd",
				nameUS = "L-Win / L-Cmd",
				keyCodeJP = Key.LWin,
				keyCodeUS = Key.LWin,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 228,
				nameJP = "R-Ctrl",
				nameUS = "R-Ctrl",
				keyCodeJP = Key.RightCtrl,
				keyCodeUS = Key.RightCtrl,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 229,
				nameJP = "R-Shift",
				nameUS = "R-Shift",
				keyCodeJP = Key.RightShift,
				keyCodeUS = Key.RightShift,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 230,
				nameJP = "R-Alt / R-Opt",
				nameUS = "R-Alt / R-Opt",
				keyCodeJP = Key.RightAlt,
				keyCodeUS = Key.RightAlt,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MODIFIER,
				usage = 231,
				nameJP = "R-Win / R-Cmd",
				nameUS = "R-Win / R-Cmd",
				keyCodeJP = Key.RWin,
				keyCodeUS = Key.RWin,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49263,
				nameJP = "Bright +",
				nameUS = "Bright +",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49264,
				nameJP = "Bright -",
				nameUS = "Bright -",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49333,
				nameJP = "Next Track",
				nameUS = "Next Track",
				keyCodeJP = Key.MediaNextTrack,
				keyCodeUS = Key.MediaNextTrack,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49334,
				nameJP = "Prev Track",
				nameUS = "Prev Track",
				keyCodeJP = Key.MediaPreviousTrack,
				keyCodeUS = Key.MediaPreviousTrack,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49335,
				nameJP = "Stop",
				nameUS = "Stop",
				keyCodeJP = Key.MediaStop,
				keyCodeUS = Key.MediaStop,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49336,
				nameJP = "Eject",
				nameUS = "Eject",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49357,
				nameJP = "Play Pause",
				nameUS = "Play Pause",
				keyCodeJP = Key.MediaPlayPause,
				keyCodeUS = Key.MediaPlayPause,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49378,
				nameJP = "Mute",
				nameUS = "Mute",
				keyCodeJP = Key.VolumeMute,
				keyCodeUS = Key.VolumeMute,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49385,
				nameJP = "Vol Up",
				nameUS = "Vol Up",
				keyCodeJP = Key.VolumeUp,
				keyCodeUS = Key.VolumeUp,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49386,
				nameJP = "Vol Down",
				nameUS = "Vol Down",
				keyCodeJP = Key.VolumeDown,
				keyCodeUS = Key.VolumeDown,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49539,
				nameJP = "AL Player",
				nameUS = "AL Player",
				keyCodeJP = Key.SelectMedia,
				keyCodeUS = Key.SelectMedia,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49546,
				nameJP = "AL Mail",
				nameUS = "AL Mail",
				keyCodeJP = Key.LaunchMail,
				keyCodeUS = Key.LaunchMail,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49554,
				nameJP = "AL Calc",
				nameUS = "AL Calc",
				keyCodeJP = Key.LaunchApplication2,
				keyCodeUS = Key.LaunchApplication2,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49556,
				nameJP = "AL Brows",
				nameUS = "AL Brows",
				keyCodeJP = Key.LaunchApplication1,
				keyCodeUS = Key.LaunchApplication1,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49697,
				nameJP = "AC Search",
				nameUS = "AC Search",
				keyCodeJP = Key.BrowserSearch,
				keyCodeUS = Key.BrowserSearch,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49699,
				nameJP = "AC Home",
				nameUS = "AC Home",
				keyCodeJP = Key.BrowserHome,
				keyCodeUS = Key.BrowserHome,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49700,
				nameJP = "AC Back",
				nameUS = "AC Back",
				keyCodeJP = Key.BrowserBack,
				keyCodeUS = Key.BrowserBack,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49701,
				nameJP = "AC Forward",
				nameUS = "AC Forward",
				keyCodeJP = Key.BrowserForward,
				keyCodeUS = Key.BrowserForward,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49703,
				nameJP = "AC Refresh",
				nameUS = "AC Refresh",
				keyCodeJP = Key.BrowserRefresh,
				keyCodeUS = Key.BrowserRefresh,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MULTI,
				usage = 49706,
				nameJP = "AC Book",
				nameUS = "AC Book",
				keyCodeJP = Key.BrowserFavorites,
				keyCodeUS = Key.BrowserFavorites,
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX,
				usage = 4096,
				nameJP = "Fn",
				nameUS = "Fn",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX,
				usage = 4097,
				nameJP = "Save",
				nameUS = "Save",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX,
				usage = 4128,
				nameJP = "APC+",
				nameUS = "APC+",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX,
				usage = 4176,
				nameJP = "Stroke Clear",
				nameUS = "Stroke Clear",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4288,
				nameJP = "M1",
				nameUS = "M1",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4289,
				nameJP = "M2",
				nameUS = "M2",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4290,
				nameJP = "M3",
				nameUS = "M3",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4291,
				nameJP = "M4",
				nameUS = "M4",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4292,
				nameJP = "M5",
				nameUS = "M5",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4293,
				nameJP = "M6",
				nameUS = "M6",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4294,
				nameJP = "M7",
				nameUS = "M7",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4295,
				nameJP = "M8",
				nameUS = "M8",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4304,
				nameJP = "Easy macro rec",
				nameUS = "Easy macro rec",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.MACRO,
				usage = 4305,
				nameJP = "Easy macro play",
				nameUS = "Easy macro play",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRED,
				usage = 4160,
				nameJP = "LED Brt",
				nameUS = "LED Brt",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRED,
				usage = 4163,
				nameJP = "LED Col",
				nameUS = "LED Col",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4224,
				nameJP = "Slot1",
				nameUS = "Slot1",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4225,
				nameJP = "Slot2",
				nameUS = "Slot2",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4226,
				nameJP = "Slot3",
				nameUS = "Slot3",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4227,
				nameJP = "Slot4",
				nameUS = "Slot4",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4228,
				nameJP = "USB",
				nameUS = "USB",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4249,
				nameJP = "Pair Del",
				nameUS = "Pair Del",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4256,
				nameJP = "Pair Run",
				nameUS = "Pair Run",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4257,
				nameJP = "Pair Esc",
				nameUS = "Pair Esc",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4258,
				nameJP = "Pair Chk",
				nameUS = "Pair Chk",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4272,
				nameJP = "Eco",
				nameUS = "Eco",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.WIRELESS,
				usage = 4275,
				nameJP = "Batt Chk",
				nameUS = "Batt Chk",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4115,
				nameJP = "A/B Change",
				nameUS = "A/B Change",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4129,
				nameJP = "APC-",
				nameUS = "APC-",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4192,
				nameJP = "Illumi bright+",
				nameUS = "Illumi bright+",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4193,
				nameJP = "Illumi bright-",
				nameUS = "Illumi bright-",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4195,
				nameJP = "Illumi mode+",
				nameUS = "Illumi mode+",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4196,
				nameJP = "Illumi mode-",
				nameUS = "Illumi mode-",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4198,
				nameJP = "Illumi easy color",
				nameUS = "Illumi easy color",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4200,
				nameJP = "Illumi power on+",
				nameUS = "Illumi power on+",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_X1,
				usage = 4201,
				nameJP = "Illumi power on-",
				nameUS = "Illumi power on-",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4131,
				nameJP = "APC Custom1",
				nameUS = "APC Custom1",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4132,
				nameJP = "APC Custom2",
				nameUS = "APC Custom2",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4320,
				nameJP = "Shortcut1",
				nameUS = "Shortcut1",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4321,
				nameJP = "Shortcut2",
				nameUS = "Shortcut2",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4322,
				nameJP = "Shortcut3",
				nameUS = "Shortcut3",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4323,
				nameJP = "Shortcut4",
				nameUS = "Shortcut4",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4324,
				nameJP = "Shortcut5",
				nameUS = "Shortcut5",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4325,
				nameJP = "Shortcut6",
				nameUS = "Shortcut6",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4326,
				nameJP = "Shortcut7",
				nameUS = "Shortcut7",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_ST,
				usage = 4327,
				nameJP = "Shortcut8",
				nameUS = "Shortcut8",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4115,
				nameJP = "Keymap+",
				nameUS = "Keymap+",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4116,
				nameJP = "Keymap1 Select",
				nameUS = "Keymap1 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4117,
				nameJP = "Keymap2 Select",
				nameUS = "Keymap2 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4118,
				nameJP = "Keymap3 Select",
				nameUS = "Keymap3 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4119,
				nameJP = "Keymap4 Select",
				nameUS = "Keymap4 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4129,
				nameJP = "APC-",
				nameUS = "APC-",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4131,
				nameJP = "APC1 Select",
				nameUS = "APC1 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4132,
				nameJP = "APC2 Select",
				nameUS = "APC2 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4133,
				nameJP = "APC3 Select",
				nameUS = "APC3 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_3GA,
				usage = 4134,
				nameJP = "APC4 Select",
				nameUS = "APC4 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_10K,
				usage = 4106,
				nameJP = "Num Link",
				nameUS = "Num Link",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4328,
				nameJP = "Shortcut9",
				nameUS = "Shortcut9",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4329,
				nameJP = "Shortcut10",
				nameUS = "Shortcut10",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4330,
				nameJP = "Shortcut11",
				nameUS = "Shortcut11",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4331,
				nameJP = "Shortcut12",
				nameUS = "Shortcut12",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4332,
				nameJP = "Shortcut13",
				nameUS = "Shortcut13",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4333,
				nameJP = "Shortcut14",
				nameUS = "Shortcut14",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4334,
				nameJP = "Shortcut15",
				nameUS = "Shortcut15",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_SK16,
				usage = 4335,
				nameJP = "Shortcut16",
				nameUS = "Shortcut16",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM12,
				usage = 4120,
				nameJP = "Map1_Momentary",
				nameUS = "Map1_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM12,
				usage = 4121,
				nameJP = "Map2_Momentary",
				nameUS = "Map2_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM12,
				usage = 4124,
				nameJP = "Map1Fn_Momentary",
				nameUS = "Map1Fn_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM12,
				usage = 4125,
				nameJP = "Map2Fn_Momentary",
				nameUS = "Map2Fn_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM34,
				usage = 4122,
				nameJP = "Map3_Momentary",
				nameUS = "Map3_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM34,
				usage = 4123,
				nameJP = "Map4_Momentary",
				nameUS = "Map4_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM34,
				usage = 4126,
				nameJP = "Map3Fn_Momentary",
				nameUS = "Map3Fn_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.DRASANEX_MM34,
				usage = 4127,
				nameJP = "Map4Fn_Momentary",
				nameUS = "Map4Fn_Momentary",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4144,
				nameJP = "Mouse L-Click",
				nameUS = "Mouse L-Click",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4145,
				nameJP = "Mouse R-Click",
				nameUS = "Mouse R-Click",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4146,
				nameJP = "Mouse M-Click",
				nameUS = "Mouse M-Click",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4147,
				nameJP = "Mouse Back",
				nameUS = "Mouse Back",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4148,
				nameJP = "Mouse Fwrd",
				nameUS = "Mouse Fwrd",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4149,
				nameJP = "Mouse Y-Up",
				nameUS = "Mouse Y-Up",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4150,
				nameJP = "Mouse Y-Dn",
				nameUS = "Mouse Y-Dn",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4151,
				nameJP = "Mouse X-Up",
				nameUS = "Mouse X-Up",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4152,
				nameJP = "Mouse X-Dn",
				nameUS = "Mouse X-Dn",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4153,
				nameJP = "Mouse Whl-Up",
				nameUS = "Mouse Whl-Up",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4154,
				nameJP = "Mouse Whl-Dn",
				nameUS = "Mouse Whl-Dn",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4155,
				nameJP = "Mouse L-Tilt",
				nameUS = "Mouse L-Tilt",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.R4_MOUSE,
				usage = 4156,
				nameJP = "Mouse R-Tilt",
				nameUS = "Mouse R-Tilt",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.GX1P_SCENE,
				usage = 4177,
				nameJP = "Scene1 Select",
				nameUS = "Scene1 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.GX1P_SCENE,
				usage = 4178,
				nameJP = "Scene2 Select",
				nameUS = "Scene2 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.GX1P_SCENE,
				usage = 4179,
				nameJP = "Scene3 Select",
				nameUS = "Scene3 Select",
				drawTop = false
			},
			new KeyMapItem
			{
				type = Type.GX1P_SCENE,
				usage = 4180,
				nameJP = "Scene4 Select",
				nameUS = "Scene4 Select",
				drawTop = false
			}
		};

		/// <summary>
		/// Indexed by (int)Type. Every slot is null until LoadKeyMapData runs, and each run
		/// replaces all 18 collections with new ones rather than clearing the old ones.
		/// </summary>
		public static ObservableCollection<ListBoxItem>[] lbItems = new ObservableCollection<ListBoxItem>[18];

		/// <summary>
		/// Slot n holds the tooltip for usage 4320 + n, so the 16 slots cover Shortcut1 to
		/// Shortcut16. Update_ShortcutKeyMapData writes only the slots whose usages are in
		/// lbItems[3].
		/// </summary>
		public static string[] aShortcutTooltipText = new string[16];

		/// <summary>
		/// Moves every item of src into dest, keeping dest ordered by string comparison of the Tag
		/// text, and then empties src. The order is lexical, not numeric: merging "4115" into
		/// "4096","4097","4128","4176" passes 4096 and 4097, which compare lower, and inserts
		/// before "4128". Because src ends empty, merging the same source a second time adds
		/// nothing. An empty dest receives nothing, because the inner loop never runs, yet src is
		/// still cleared.
		/// </summary>
		private static void keyMapListAppend(ref ObservableCollection<ListBoxItem> dest, ref ObservableCollection<ListBoxItem> src)
		{
			// Each src item is placed with one linear pass over dest. Each branch breaks out after
			// one insert or replace, so the loop never runs over the index it just shifted.
			for (int i = 0; i < src.Count(); i++)
			{
				for (int j = 0; j < dest.Count(); j++)
				{
					// On an equal tag the src item replaces the dest item in place. This is how a
					// later merge, such as DRASANEX_3GA after DRASANEX_ST, decides which label a
					// shared usage shows.
					if (dest[j].Tag.ToString().CompareTo(src[i].Tag.ToString()) == 0)
					{
						// Clears used on every table entry with this usage, in every type. The
						// SetKeymapUsed call that follows each merge then sets used again only on
						// the new type's entries, so the replaced entry stays unused and
						// usage2text finds the new label.
						ClearKeymapUsed(src[i].Tag.ToString());
						dest[j] = src[i];
						break;
					}
					// The first dest tag that sorts after the src tag marks the insert position,
					// which keeps dest in order as long as it was already ordered.
					if (dest[j].Tag.ToString().CompareTo(src[i].Tag.ToString()) > 0)
					{
						dest.Insert(j, src[i]);
						break;
					}
					// Reaching the last dest item without a match or a larger tag means the src
					// tag sorts after everything, so it is appended.
					if (j == dest.Count() - 1)
					{
						dest.Insert(j + 1, src[i]);
						break;
					}
				}
			}
			// The moved ListBoxItem objects now belong only to dest, and the source list box shows
			// nothing.
			src.Clear();
		}

		/// <summary>
		/// Resets used on the whole table. LoadKeyMapData calls it before assigning each entry's
		/// used flag by type.
		/// </summary>
		private static void ClearKeymapUsed()
		{
			foreach (KeyMapItem item in Items)
			{
				item.used = false;
			}
		}

		/// <summary>
		/// The string comes from a ListBoxItem Tag. If it does not parse, usageCode stays 0 and the
		/// usage-0 entry is the one cleared. Matching is on usage alone, so every type that shares
		/// the code is affected.
		/// </summary>
		private static void ClearKeymapUsed(string strUsage)
		{
			int.TryParse(strUsage, out var usageCode);
			foreach (KeyMapItem item in Items)
			{
				if (item.usage == usageCode)
				{
					item.used = false;
				}
			}
		}

		/// <summary>
		/// Sets used on every entry of the type, including entries whose list item was later
		/// removed. Callers that remove an item must therefore do so after this call, as the R4
		/// branch does for 4163.
		/// </summary>
		private static void SetKeymapUsed(Type type)
		{
			foreach (KeyMapItem item in Items)
			{
				if (item.type == type)
				{
					item.used = true;
				}
			}
		}

		/// <summary>
		/// Removes every item in itemList whose string Tag equals usageValue, then clears used on
		/// all table entries with that usage. usage2text then falls back to hex for that code even
		/// when the item was never in the list.
		/// </summary>
		private static void keyMapListRemoveWithClearUsed(ref ObservableCollection<ListBoxItem> itemList, int usageValue)
		{
			string strUsage = usageValue.ToString();
			for (int i = 0; i < itemList.Count; i++)
			{
				// The is-string test skips items whose Tag is not text; all tags built in this
				// class are strings.
				if (itemList[i].Tag is string && itemList[i].Tag.ToString()?.CompareTo(strUsage) == 0)
				{
					// The post-decrement steps i back by one, so the loop's i++ revisits the same
					// index, which now holds the next item, and adjacent duplicates are all
					// removed.
					itemList.Remove(itemList[i--]);
				}
			}
			// Runs whether or not anything was removed.
			ClearKeymapUsed(strUsage);
		}

		/// <summary>
		/// Rebuilds every list from the table and the device. Order matters: every base list must
		/// exist before any merge, merges run before the removals that edit their results, and
		/// Update_ShortcutKeyMapData runs last because it reads the merged lbItems[3].
		/// </summary>
		public static void LoadKeyMapData()
		{
			// r3 is dereferenced below without a null check, so the current device must be a
			// KeyboardEntryR3. Otherwise the first series test throws a NullReferenceException.
			KeyboardEntryR3 r3 = AppParam.Device as KeyboardEntryR3;
			// 18 matches the array length and Type.MAX, so every Type index, OTHER and NONE
			// included, gets an empty collection.
			for (int i = 0; i < 18; i++)
			{
				lbItems[i] = new ObservableCollection<ListBoxItem>();
			}
			ClearKeymapUsed();
			foreach (KeyMapItem item in Items)
			{
				var item2 = item;
				int num;
				// The five base types (values 0 to 4) are always shown and used. Every
				// device-specific type starts unused until a merge below sets used with
				// SetKeymapUsed.
				if (item.type == Type.ALPHANUM || item.type == Type.MODIFIER || item.type == Type.MULTI || item.type == Type.DRASANEX || item.type == Type.MACRO)
				{
					num = 1;
				}
				else
				{
					num = 0;
				}
				// KeyMapItem must be a reference type, since the foreach in ClearKeymapUsed
				// assigns its field, so item2 is the same object and this sets the table entry
				// itself.
				item2.used = num != 0;
				// The Tag holds the decimal usage text. keyMapListAppend sorts on it and
				// keyMapListRemoveWithClearUsed and Update_ShortcutKeyMapData match and parse it,
				// so it must stay a decimal string.
				ListBoxItem listBoxItem = new ListBoxItem
				{
					Content = keyButtonName(item),
					Tag = item.usage.ToString(),
					HorizontalContentAlignment = HorizontalAlignment.Left,
					VerticalContentAlignment = VerticalAlignment.Center
				};
				// Each item goes to the list whose index equals its type's number, for example a
				// MACRO entry (4) goes to lbItems[4].
				lbItems[(int)item.type].Add(listBoxItem);
			}
			// The three branches exclude each other: an X1-series keyboard gets the X1 group even
			// if it is hybrid or supports LED customization, and a hybrid board gets the wireless
			// group instead of the wired one.
			if (r3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[8]);
				SetKeymapUsed(Type.DRASANEX_X1);
			}
			else if (r3.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[7]);
				SetKeymapUsed(Type.WIRELESS);
			}
			else if (r3.keyboardSupport_LedCcustom)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[6]);
				SetKeymapUsed(Type.WIRED);
			}
			// The shortcut group adds usages 4320 to 4327, which Update_ShortcutKeyMapData
			// relabels with the stored shortcut keys.
			if (r3.keyboardSupport_ShortcutKey)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[9]);
				SetKeymapUsed(Type.DRASANEX_ST);
			}
			// The momentary map groups are added only with Shortcut16 support. Maps 3 and 4 also
			// need 3rd-generation APC support.
			if (r3.keyboardSupport_Shortcut16)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[12]);
				SetKeymapUsed(Type.DRASANEX_SK16);
				keyMapListAppend(ref lbItems[3], ref lbItems[13]);
				SetKeymapUsed(Type.DRASANEX_MM12);
				if (r3.keyboardSupport_3rdGenAPC)
				{
					keyMapListAppend(ref lbItems[3], ref lbItems[14]);
					SetKeymapUsed(Type.DRASANEX_MM34);
				}
			}
			// This merge runs after DRASANEX_ST. On a duplicate usage (4131, 4132) the 3GA labels
			// "APC1 Select" and "APC2 Select" replace the shortcut-series labels.
			if (r3.keyboardSupport_3rdGenAPC)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[10]);
				SetKeymapUsed(Type.DRASANEX_3GA);
			}
			// For the T1 series, the numeric-link key is added and the easy-macro record and play
			// keys (4304, 4305) are taken out of the macro list.
			if (r3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.T1)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[11]);
				SetKeymapUsed(Type.DRASANEX_10K);
				// Removal after the base lists are built also clears used, so usage2text shows
				// these codes as hex on a T1 board.
				keyMapListRemoveWithClearUsed(ref lbItems[4], 4304);
				keyMapListRemoveWithClearUsed(ref lbItems[4], 4305);
			}
			// For R4 the mouse group is added, "Pair Esc" (4257) is removed if the wireless group
			// was merged, and the easy-macro keys are removed. The wired LED group is also added
			// without "LED Col" (4163).
			if (r3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[15]);
				SetKeymapUsed(Type.R4_MOUSE);
				keyMapListRemoveWithClearUsed(ref lbItems[3], 4257);
				keyMapListRemoveWithClearUsed(ref lbItems[4], 4304);
				keyMapListRemoveWithClearUsed(ref lbItems[4], 4305);
				// If the LED-custom branch above already merged lbItems[6], it is now empty and
				// this merge adds nothing, but SetKeymapUsed(WIRED) still marks both wired entries
				// used.
				keyMapListAppend(ref lbItems[3], ref lbItems[6]);
				SetKeymapUsed(Type.WIRED);
				// This removal must follow SetKeymapUsed(WIRED); in the other order 4163 would be
				// marked used again and usage2text would name it.
				keyMapListRemoveWithClearUsed(ref lbItems[3], 4163);
			}
			// GX1P adds the mouse and scene groups and removes "Illumi easy color" (4198, present
			// only when the X1 group was merged) and the easy-macro keys. On a board that is also
			// R4, the mouse merge is empty because lbItems[15] was already moved.
			if (r3.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
			{
				keyMapListAppend(ref lbItems[3], ref lbItems[15]);
				SetKeymapUsed(Type.R4_MOUSE);
				keyMapListAppend(ref lbItems[3], ref lbItems[16]);
				SetKeymapUsed(Type.GX1P_SCENE);
				keyMapListRemoveWithClearUsed(ref lbItems[3], 4198);
				keyMapListRemoveWithClearUsed(ref lbItems[4], 4304);
				keyMapListRemoveWithClearUsed(ref lbItems[4], 4305);
			}
			// The extra entries are hex strings. Each is shown as written and tagged with its
			// decimal value, so "E0" gets the Tag "224". A string that does not parse leaves
			// result at 0 and gets the Tag "0".
			for (int j = 0; j < AppParam.KeyMappingOther.Count; j++)
			{
				int.TryParse(AppParam.KeyMappingOther[j], System.Globalization.NumberStyles.HexNumber, null, out var result);
				ListBoxItem otherItem = new ListBoxItem
				{
					Content = AppParam.KeyMappingOther[j],
					Tag = result.ToString(),
					HorizontalContentAlignment = HorizontalAlignment.Left,
					VerticalContentAlignment = VerticalAlignment.Center
				};
				// These go to the OTHER list (5), which the table never fills, and they do not
				// change any used flag.
				lbItems[5].Add(otherItem);
			}
			// Both updates rewrite Content on items just created, so they must run after the lists
			// exist.
			Update_MacroMapData();
			Update_ShortcutKeyMapData();
		}

		/// <summary>
		/// Relabels the eight macro slots with the names stored on the device. It writes
		/// lbItems[4][0] to [7] by position, so it needs LoadKeyMapData to have run and M1 to M8 to
		/// still head that list.
		/// </summary>
		public static void Update_MacroMapData()
		{
			KeyboardEntryR3 r3 = AppParam.Device as KeyboardEntryR3;
			// Devices without macro support keep the plain "M1" to "M8" labels from the table.
			if (r3 == null || !r3.keyboardSupport_Macro)
			{
				return;
			}
			KeyboardEntryR3.MacroParam val = default(KeyboardEntryR3.MacroParam);
			for (int i = 0; i < 8; i++)
			{
				r3.X1_GetMacro(i, out val);
				// A name shorter than 8 characters, or with whitespace at index 0 or 7, goes
				// through LibUtil.TrimStringMacroName instead of a plain Trim.
				string text = ((val.Name.Length < 8 || char.IsWhiteSpace(val.Name[0]) || char.IsWhiteSpace(val.Name[7])) ? LibUtil.TrimStringMacroName(val.Name) : val.Name.Trim());
				// The slot number is 1-based and a space is added only before a non-empty name.
				// Slot 0 with the name "Copy" becomes "M1 Copy", and with an empty name just "M1".
				text = "M" + (i + 1) + ((text == "") ? "" : " ") + text;
				lbItems[4][i].Content = text;
			}
		}

		/// <summary>
		/// Turns a stored modifier byte and key code into a list of WPF keys: one key per modifier
		/// flag found in inKeyModifier, in ModifierDict's order, followed by at most one key for
		/// the code. If the modifier values are single bits, 0x03 adds the keys for both the 0x01
		/// and 0x02 flags.
		/// </summary>
		public static void CustomKeySettingToCustomKeyCodeList(ushort inKeyModifier, ushort inKeyCode, out List<Key> outCustomKeyList)
		{
			outCustomKeyList = new List<Key>();
			foreach (KeyValuePair<Key, CustomKeyModifier> item in AppParam.ModifierDict)
			{
				// A flag counts if any of its bits is set in inKeyModifier, not only when all of
				// them are.
				if ((inKeyModifier & (byte)item.Value) > 0)
				{
					outCustomKeyList.Add(item.Key);
				}
			}
			Dictionary<Key, CustomKeyCode> dictionary;
			// The table used for the key code depends on whether the current keyboard layout is
			// JIS, so the same code can map to a different Key on JIS and US layouts.
			if (LibUtil.IsJisKeyboardLayout())
			{
				dictionary = AppParam.KeyCodeDict.ToDictionary(x => x.Key, x => x.Value);
			}
			else
			{
				IDictionary<Key, CustomKeyCode> IDict = AppParam.KeyCodeUsDict.ToDictionary(x => x.Key, x => x.Value);
				dictionary = new Dictionary<Key, CustomKeyCode>(IDict);
			}
			foreach (KeyValuePair<Key, CustomKeyCode> item2 in dictionary)
			{
				// Code 0 adds no key, and the first dictionary entry whose byte value equals the
				// code wins, so a list never gets more than one non-modifier key.
				if (inKeyCode > 0 && inKeyCode == (byte)item2.Value)
				{
					outCustomKeyList.Add(item2.Key);
					break;
				}
			}
		}

		/// <summary>
		/// The reverse of CustomKeySettingToCustomKeyCodeList. Modifier keys are added into
		/// outKeyModifier, and the last key that has a non-zero code in the layout's table becomes
		/// outKeyCode. An empty list gives 0 and 0.
		/// </summary>
		public static void CustomKeyCodeListToCustomKeySetting(List<Key> inCustomKeyList, out byte outKeyModifier, out byte outKeyCode)
		{
			outKeyModifier = 0;
			outKeyCode = 0;
			foreach (Key item in inCustomKeyList)
			{
				if (AppParam.ModifierDict.ContainsKey(item))
				{
					// Values are added, not OR-ed, so the result matches the bitwise test of the
					// reverse method only when the modifier values share no bits and no key
					// repeats. A repeated key adds its value twice, and the byte sum wraps past
					// 255 without error.
					outKeyModifier += (byte)AppParam.ModifierDict[item];
					continue;
				}
				byte b = 0;
				// The dictionary indexer throws for a key that is missing from the layout's table.
				// The empty catch turns that into b == 0, so unknown keys are skipped.
				try
				{
					b = ((!LibUtil.IsJisKeyboardLayout()) ? ((byte)AppParam.KeyCodeUsDict[item]) : ((byte)AppParam.KeyCodeDict[item]));
				}
				catch
				{
				}
				// A key whose code is 0 does not reset an earlier code. With [A, unknown key] the
				// result is A's code.
				if (b > 0)
				{
					outKeyCode = b;
				}
			}
		}

		/// <summary>
		/// Sets the label and tooltip of each shortcut item in the merged DRASANEX list from the
		/// key combination stored on the device. Slots whose usages are not in that list are left
		/// as they were.
		/// </summary>
		public static void Update_ShortcutKeyMapData()
		{
			KeyboardEntryR3 r3 = AppParam.Device as KeyboardEntryR3;
			if (r3 == null)
			{
				return;
			}
			// lbItems[3] must already be built, and its tags must be decimal strings, since each
			// is cast straight to string.
			for (int i = 0; i < lbItems[3].Count; i++)
			{
				int.TryParse((string)lbItems[3][i].Tag, out var result);
				// Only usages 4320 to 4335 are shortcuts, which is exactly the range
				// aShortcutTooltipText's 16 slots can hold.
				if (4320 <= result && result < 4336)
				{
					// The slot is the offset from 4320: usage 4327 gives slot 7, labelled
					// "Shortcut8", and device shortcut number 7 is read.
					int num = result - 4320;
					string text = "Shortcut" + (num + 1);
					// The plain name is the tooltip fallback, used when no key combination is set.
					aShortcutTooltipText[num] = text;
					r3.R3_GetShortcutKeySettings(num, out var shortcutKeyParam);
					CustomKeySettingToCustomKeyCodeList(shortcutKeyParam.KeyModifier, shortcutKeyParam.KeyCode, out var outCustomKeyList);
					string text2 = AppUtil2.ShowCustomText(outCustomKeyList);
					// With a combination set, the label gets the combination text in brackets
					// after the name, while the tooltip keeps only the combination text.
					if (text2 != "")
					{
						text = text + "(" + text2 + ")";
						aShortcutTooltipText[num] = text2;
					}
					lbItems[3][i].Content = text;
				}
			}
		}

		/// <summary>
		/// Any layout language other than Japanese gets the US label.
		/// </summary>
		public static string keyButtonName(KeyMapItem item)
		{
			if (AppParam.KeyboardLayoutLanguage != AppLanguage.JAPANESE)
			{
				return item.nameUS;
			}
			return item.nameJP;
		}

		/// <summary>
		/// Returns the label of the first used table entry with this usage, or a hex string when
		/// there is none. Unused entries are skipped, so a usage shared by two types resolves to
		/// whichever one LoadKeyMapData left marked used.
		/// </summary>
		public static string usage2text(ushort usage)
		{
			KeyboardEntryR3 r3 = AppParam.Device as KeyboardEntryR3;
			foreach (KeyMapItem item in Items)
			{
				// An unused match does not end the search, so a later entry with the same usage
				// can still supply the label.
				if (!item.used || usage != item.usage)
				{
					continue;
				}
				if (r3 != null)
				{
					// A wired-only board never names a wireless key. The break stops at the first
					// used match instead of looking further, so the usage falls through to hex.
					if (r3.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Wired && item.type == Type.WIRELESS)
					{
						break;
					}
					// A hybrid board names the wired LED keys only when it is an R4. On other
					// hybrid boards they fall through to hex, which fits the else-if that merges
					// the wireless group instead of the wired one.
					if (r3.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid && r3.KeyboardSeries != KeyboardEntryR3.R3_KeyboardSeries.R4 && item.type == Type.WIRED)
					{
						break;
					}
				}
				return keyButtonName(item);
			}
			// Codes up to 255 get two hex digits and larger ones four, with no prefix: an unlisted
			// 102 gives "66", and 4115 on a device where no group with that code was merged gives
			// "1013".
			return string.Format((usage <= 255) ? "{0,0:X2}" : "{0,0:X4}", usage);
		}

		/// <summary>
		/// Reads drawTop from the first table entry with the usage, whether or not it is used; only
		/// A to Z have it set. Unknown usages give false.
		/// </summary>
		public static bool isDrawTop(ushort usage)
		{
			KeyboardEntryR3 r3 = AppParam.Device as KeyboardEntryR3;
			foreach (KeyMapItem item in Items)
			{
				if (usage == item.usage)
				{
					// On a T1-series board every known usage gives false, so nothing is drawn on
					// top there.
					if (r3 != null && r3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.T1)
					{
						break;
					}
					return item.drawTop;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the usage of the first table entry whose layout-specific key equals keyCode, using
		/// keyCodeJP on a JIS layout and keyCodeUS otherwise. On US, Key.Oem7 gives 52 ("'"); on
		/// JIS the same key gives 46 ("^"). With no match it returns false and usageCode 0.
		/// </summary>
		public static bool TryGetKeyToUsage(Key keyCode, out ushort usageCode)
		{
			bool result = false;
			usageCode = 0;
			for (int i = 0; i < Items.Count; i++)
			{
				// The layout is checked again for every entry, and the JIS branch either matches
				// or continues, so keyCodeUS is never checked on a JIS layout.
				if (LibUtil.IsJisKeyboardLayout())
				{
					if (Items[i].keyCodeJP != keyCode)
					{
						continue;
					}
					usageCode = Items[i].usage;
					result = true;
					break;
				}
				// First match wins, so if two entries carry the same US key the earlier one in the
				// table decides the usage.
				if (Items[i].keyCodeUS == keyCode)
				{
					usageCode = Items[i].usage;
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Only the first table entry with this usage is checked. For a duplicate code such as
		/// 4115, asking for DRASANEX_3GA returns false, because the DRASANEX_X1 entry comes first. An
		/// unknown usage also returns false.
		/// </summary>
		public static bool Check_UsageType(ushort usageCode, Type type)
		{
			bool result = false;
			foreach (KeyMapItem item in Items)
			{
				// The first entry with this usage ends the loop either way, so a later entry of
				// the requested type is never reached.
				if (item.usage == usageCode)
				{
					if (item.type != type)
					{
						break;
					}
					result = true;
					break;
				}
			}
			return result;
		}
	}
}
