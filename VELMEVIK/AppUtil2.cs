/*
 * Static helpers for a WPF settings UI: a modal message box with a fallback, two switch tables
 * that turn WPF Key values into display labels, text-width measuring, and picking keyboard images.
 * One table serves custom key combinations and a larger one serves key mapping and macros.
 * ShowCustomText sorts a key list in place by modifier rank and joins its labels with " + ". Both
 * tables read AppParam.AppLanguage and LibUtil.IsJisKeyboardLayout on every call.
 * Get_KeyboardImagePath builds lookup keys from the AppParam.Device settings and can write Black
 * back into that device's colour fields when it falls back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// Holds no instance state: every member is static, apart from the nested KeyboardImages result
    /// type that Get_KeyboardImagePath fills.
    /// </summary>
    public class AppUtil2
    {
        //独自キーコード
        private const Key KeyAxAbntC2 = (Key)173;
        /// <summary>
        /// These constants, with KeyAxAbntC2 above, are integer values cast to Key. Because they
        /// are const, they can serve as case labels in both name tables. The compiler rejects a
        /// switch with two equal case values, so none of them may equal a named Key member listed
        /// in the same switch.
        /// </summary>
        private const Key KeyAxYenMark = (Key)174;
        private const Key KeyAxKanaKanji = (Key)175;
        private const Key KeyAxEisu = (Key)176;
        private const Key KeyAxKana = (Key)177;
        /// <summary>
        /// The last two constants get keypad labels ("Num =" and "Num ,") in both tables, whatever
        /// the language or layout. Among the other five, KeyAxYenMark always reads "¥", while the
        /// rest depend on the language or layout flag.
        /// </summary>
        private const Key KeyNumPadEquals = (Key)178;
        private const Key KeyNumPadComma = (Key)179;

        //メッセージボックスを表示
        public static bool MessageBox(Window parent, String message, DialogMessageBox.ResultType resultType)
        {
            // Stays false unless the dialog closes with a true result; the catch also forces
            // false.
            bool ret = false;
            try
            {
                // Any exception while building, positioning or showing the dialog drops to the
                // catch. This includes ShowDialog returning null, which makes the bool cast throw.
                DialogMessageBox dlg = new DialogMessageBox();
                dlg.labelMessage.Text = message;
                dlg.resultType = resultType;

                // Positioning runs before Owner is assigned. What the false argument changes is up
                // to LibUtil.DialogLocate.
                LibUtil.DialogLocate(parent, dlg, false);

                dlg.Owner = parent;
                // ShowDialog blocks until the dialog closes and returns a nullable bool; the cast
                // takes its value.
                ret = (bool)dlg.ShowDialog();
            }
            catch
            {
                // The fallback ignores resultType and shows a plain OK system box with a fixed
                // caption. A caller asking a yes/no question gets false from this path whatever
                // the user clicks.
                System.Windows.MessageBox.Show(message, "OBRARIX Software");
                ret = false;
            }
            return ret;
        }

        //メッセージボックスを表示
        public static void MessageBox(Window parent, String message)
        {
            // Overload for simple notices: it always asks for the Ok result type and discards the
            // returned bool.
            MessageBox(parent, message, DialogMessageBox.ResultType.Ok);
        }

        //KeyからKeyの名称に変換（カスタムキー用）
        public static string GetKeyName_forCustomKey(Key inputKey)
        {
            // Both flags are worked out again on each call, so a language or keyboard-layout
            // change shows up in the next label requested.
            bool isJapaneseLanguage = false;
            bool isJisKeyboardLayout = false;

            // Only the JAPANESE setting switches the IME and mode keys to Japanese labels; every
            // other language gets the romanised labels.
            if (AppParam.AppLanguage == LibParam.AppLanguage.JAPANESE)
            {
                isJapaneseLanguage = true;
            }
            // The JIS flag only affects the cases for OemPlus, Oem1, Oem3, Oem7, KeyAxAbntC2 and
            // KeyAxKanaKanji. For example, OemPlus gives ";" on a JIS layout and "=" otherwise.
            isJisKeyboardLayout = LibUtil.IsJisKeyboardLayout();

            // Null is the result for Key.None and for any key with no case here, because this
            // switch has no default. ShowCustomText relies on null to leave such keys out of the
            // joined text.
            string ret = null;

            // Labels are display text, not identifiers, and distinct keys can share one. Clear and
            // KeyNumPadEquals both give "Num =", and Oem5, Oem102 and KeyAxYenMark all give "¥",
            // so a label cannot be turned back into a key.
            switch (inputKey)
            {
                // Listed explicitly, but it gives the same null that any unlisted key gives.
                case Key.None:
                    ret = null;
                    break;
                case Key.Cancel:
                    ret = "Cancel";                //VK_CANCEL
                    break;
                case Key.Back:
                    ret = "Back Space";            //VK_BACK
                    break;
                case Key.Tab:
                    ret = "Tab";                   //VK_TAB
                    break;
                case Key.LineFeed:
                    ret = "Line Feed";             //VK_LINEFEED
                    break;
                case Key.Clear:
                    // Clear is labelled as the keypad equals key, the same text KeyNumPadEquals
                    // gets further down.
                    ret = "Num =";                //VK_CLEAR
                    break;
                case Key.Return:
                    ret = "Enter";                 //VK_RETURN
                    break;
                case Key.Pause:
                    ret = "Pause";                 //VK_PAUSE
                    break;
                case Key.CapsLock:
                    ret = "Caps Lock";             //VK_CAPITAL
                    break;
                // KanaMode and OemCopy share one branch and therefore always share a label.
                case Key.KanaMode:
                case Key.OemCopy:
                    // In Japanese the label is written in Japanese script; otherwise the same key
                    // name is romanised.
                    if (isJapaneseLanguage == true)
                    {
                        ret = "かな";                  //VK_KANA/VK_OEM_COPY
                    }
                    else
                    {
                        ret = "Kana";                  //VK_KANA/VK_OEM_COPY
                    }
                    break;
                case Key.KanjiMode:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "漢字";                  //VK_HANGUL/VK_HANJA/VK_KANJI
                    }
                    else
                    {
                        ret = "Kanji";                 //VK_HANGUL/VK_HANJA/VK_KANJI
                    }
                    break;
                case Key.Escape:
                    ret = "Esc";                   //VK_ESCAPE
                    break;
                case Key.ImeConvert:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "変換";                  //VK_CONVERT
                    }
                    else
                    {
                        ret = "Henkan";                //VK_CONVERT
                    }
                    break;
                case Key.ImeNonConvert:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "無変換";                //VK_NONCONVERT
                    }
                    else
                    {
                        ret = "Muhenkan";              //VK_NONCONVERT
                    }
                    break;
                case Key.Space:
                    ret = "Space";                 //VK_SPACE
                    break;
                case Key.Prior:
                    ret = "Page Up";               //VK_PRIOR
                    break;
                case Key.Next:
                    ret = "Page Down";             //VK_NEXT
                    break;
                case Key.End:
                    ret = "End";                   //VK_END
                    break;
                case Key.Home:
                    ret = "Home";                  //VK_HOME
                    break;
                case Key.Left:
                    ret = "Left";                  //VK_LEFT
                    break;
                case Key.Up:
                    ret = "Up";                    //VK_UP
                    break;
                case Key.Right:
                    ret = "Right";                 //VK_RIGHT
                    break;
                case Key.Down:
                    ret = "Down";                  //VK_DOWN
                    break;
                case Key.Select:
                    ret = "Select";                //VK_SELECT
                    break;
                case Key.Print:
                    ret = "Print";                 //VK_PRINT
                    break;
                case Key.Execute:
                    ret = "Execute";               //VK_EXECUTE
                    break;
                case Key.PrintScreen:
                    ret = "Print Screen";          //VK_SNAPSHOT
                    break;
                case Key.Insert:
                    ret = "Insert";                //VK_INSERT
                    break;
                case Key.Delete:
                    ret = "Delete";                //VK_DELETE
                    break;
                case Key.Help:
                    ret = "Help";                  //VK_HELP
                    break;
                // OemEnlw and OemAuto give identical labels in both languages.
                case Key.OemEnlw:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "半角/全角";             //VK_OEM_ENLW
                    }
                    else
                    {
                        ret = "Hankaku/Zenkaku";       //VK_OEM_ENLW
                    }
                    break;
                case Key.OemAuto:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "半角/全角";             //VK_OEM_AUTO
                    }
                    else
                    {
                        ret = "Hankaku/Zenkaku";       //VK_OEM_AUTO
                    }
                    break;
                // Top-row digits are plain digits while keypad digits carry a "Num " prefix, which
                // keeps D1 ("1") apart from NumPad1 ("Num 1").
                case Key.D0:
                    ret = "0";                     //VK_0
                    break;
                case Key.D1:
                    ret = "1";                     //VK_1
                    break;
                case Key.D2:
                    ret = "2";                     //VK_2
                    break;
                case Key.D3:
                    ret = "3";                     //VK_3
                    break;
                case Key.D4:
                    ret = "4";                     //VK_4
                    break;
                case Key.D5:
                    ret = "5";                     //VK_5
                    break;
                case Key.D6:
                    ret = "6";                     //VK_6
                    break;
                case Key.D7:
                    ret = "7";                     //VK_7
                    break;
                case Key.D8:
                    ret = "8";                     //VK_8
                    break;
                case Key.D9:
                    ret = "9";                     //VK_9
                    break;
                case Key.A:
                    ret = "A";                     //VK_A
                    break;
                case Key.B:
                    ret = "B";                     //VK_B
                    break;
                case Key.C:
                    ret = "C";                     //VK_C
                    break;
                case Key.D:
                    ret = "D";                     //VK_D
                    break;
                case Key.E:
                    ret = "E";                     //VK_E
                    break;
                case Key.F:
                    ret = "F";                     //VK_F
                    break;
                case Key.G:
                    ret = "G";                     //VK_G
                    break;
                case Key.H:
                    ret = "H";                     //VK_H
                    break;
                case Key.I:
                    ret = "I";                     //VK_I
                    break;
                case Key.J:
                    ret = "J";                     //VK_J
                    break;
                case Key.K:
                    ret = "K";                     //VK_K
                    break;
                case Key.L:
                    ret = "L";                     //VK_L
                    break;
                case Key.M:
                    ret = "M";                     //VK_M
                    break;
                case Key.N:
                    ret = "N";                     //VK_N
                    break;
                case Key.O:
                    ret = "O";                     //VK_O
                    break;
                case Key.P:
                    ret = "P";                     //VK_P
                    break;
                case Key.Q:
                    ret = "Q";                     //VK_Q
                    break;
                case Key.R:
                    ret = "R";                     //VK_R
                    break;
                case Key.S:
                    ret = "S";                     //VK_S
                    break;
                case Key.T:
                    ret = "T";                     //VK_T
                    break;
                case Key.U:
                    ret = "U";                     //VK_U
                    break;
                case Key.V:
                    ret = "V";                     //VK_V
                    break;
                case Key.W:
                    ret = "W";                     //VK_W
                    break;
                case Key.X:
                    ret = "X";                     //VK_X
                    break;
                case Key.Y:
                    ret = "Y";                     //VK_Y
                    break;
                case Key.Z:
                    ret = "Z";                     //VK_Z
                    break;
                // The left/right Win, Shift, Ctrl and Alt labels are the ones ShowCustomText
                // places first, in the order set by ModifiKeyNameIndex.
                case Key.LWin:
                    ret = "L Win";                 //VK_LWIN
                    break;
                case Key.RWin:
                    ret = "R Win";                 //VK_RWIN
                    break;
                case Key.NumPad0:
                    ret = "Num 0";                 //VK_NUMPAD0
                    break;
                case Key.NumPad1:
                    ret = "Num 1";                 //VK_NUMPAD1
                    break;
                case Key.NumPad2:
                    ret = "Num 2";                 //VK_NUMPAD2
                    break;
                case Key.NumPad3:
                    ret = "Num 3";                 //VK_NUMPAD3
                    break;
                case Key.NumPad4:
                    ret = "Num 4";                 //VK_NUMPAD4
                    break;
                case Key.NumPad5:
                    ret = "Num 5";                 //VK_NUMPAD5
                    break;
                case Key.NumPad6:
                    ret = "Num 6";                 //VK_NUMPAD6
                    break;
                case Key.NumPad7:
                    ret = "Num 7";                 //VK_NUMPAD7
                    break;
                case Key.NumPad8:
                    ret = "Num 8";                 //VK_NUMPAD8
                    break;
                case Key.NumPad9:
                    ret = "Num 9";                 //VK_NUMPAD9
                    break;
                case Key.Multiply:
                    ret = "Num *";                 //VK_MULTIPLY
                    break;
                case Key.Add:
                    ret = "Num +";                 //VK_ADD
                    break;
                case Key.Separator:
                    ret = "Separator";             //VK_SEPARATOR
                    break;
                case Key.Subtract:
                    ret = "Num -";                 //VK_SUBTRACT
                    break;
                case Key.Decimal:
                    ret = "Num .";                 //VK_DECIMAL
                    break;
                case Key.Divide:
                    ret = "Num /";                 //VK_DIVIDE
                    break;
                case Key.F1:
                    ret = "F1";                    //VK_F1
                    break;
                case Key.F2:
                    ret = "F2";                    //VK_F2
                    break;
                case Key.F3:
                    ret = "F3";                    //VK_F3
                    break;
                case Key.F4:
                    ret = "F4";                    //VK_F4
                    break;
                case Key.F5:
                    ret = "F5";                    //VK_F5
                    break;
                case Key.F6:
                    ret = "F6";                    //VK_F6
                    break;
                case Key.F7:
                    ret = "F7";                    //VK_F7
                    break;
                case Key.F8:
                    ret = "F8";                    //VK_F8
                    break;
                case Key.F9:
                    ret = "F9";                    //VK_F9
                    break;
                case Key.F10:
                    ret = "F10";                   //VK_F10
                    break;
                case Key.F11:
                    ret = "F11";                   //VK_F11
                    break;
                case Key.F12:
                    ret = "F12";                   //VK_F12
                    break;
                case Key.F13:
                    ret = "F13";                   //VK_F13
                    break;
                case Key.F14:
                    ret = "F14";                   //VK_F14
                    break;
                case Key.F15:
                    ret = "F15";                   //VK_F15
                    break;
                case Key.F16:
                    ret = "F16";                   //VK_F16
                    break;
                case Key.F17:
                    ret = "F17";                   //VK_F17
                    break;
                case Key.F18:
                    ret = "F18";                   //VK_F18
                    break;
                case Key.F19:
                    ret = "F19";                   //VK_F19
                    break;
                case Key.F20:
                    ret = "F20";                   //VK_F20
                    break;
                case Key.F21:
                    ret = "F21";                   //VK_F21
                    break;
                case Key.F22:
                    ret = "F22";                   //VK_F22
                    break;
                case Key.F23:
                    ret = "F23";                   //VK_F23
                    break;
                case Key.F24:
                    ret = "F24";                   //VK_F24
                    break;
                case Key.NumLock:
                    ret = "Num Lock";              //VK_NUMLOCK
                    break;
                case Key.Scroll:
                    ret = "Scroll Lock";           //VK_SCROLL
                    break;
                case Key.LeftShift:
                    ret = "L Shift";               //VK_LSHIFT
                    break;
                case Key.RightShift:
                    ret = "R Shift";               //VK_RSHIFT
                    break;
                case Key.LeftCtrl:
                    ret = "L Ctrl";                //VK_LCONTROL
                    break;
                case Key.RightCtrl:
                    ret = "R Ctrl";                //VK_RCONTROL
                    break;
                case Key.LeftAlt:
                    ret = "L Alt";                 //VK_LMENU
                    break;
                case Key.RightAlt:
                    ret = "R Alt";                 //VK_RMENU
                    break;
                case Key.System:
                    ret = "System";                //VK_SYSTEM
                    break;
                case Key.OemAttn:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "英数";                  //VK_OEM_ATTN
                    }
                    else
                    {
                        ret = "Eisu";                  //VK_OEM_ATTN
                    }
                    break;
                case Key.Attn:
                    ret = "Attn";                  //VK_ATTN
                    break;
                case Key.OemComma:
                    ret = ",";                     //VK_OEM_COMMA
                    break;
                case Key.OemPeriod:
                    ret = ".";                     //VK_OEM_PERIOD
                    break;
                case Key.Oem2:
                    ret = "/";                     //VK_OEM_2/VK_OEM_AX
                    break;
                // From here the JIS flag picks one of two legends for each key. Oem1 gives ":" on
                // JIS and ";" otherwise, while OemPlus gives ";" on JIS. So JIS OemPlus and
                // non-JIS Oem1 both read ";".
                case Key.OemPlus:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = ";";                     //VK_OEM_PLUS
                    }
                    else
                    {
                        ret = "=";                     //VK_OEM_PLUS
                    }
                    break;
                case Key.Oem1:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = ":";                     //VK_OEM_1
                    }
                    else
                    {
                        ret = ";";                     //VK_OEM_1
                    }
                    break;
                case Key.Oem6:
                    ret = "]";                     //VK_OEM_6
                    break;
                case Key.Oem4:
                    ret = "[";                     //VK_OEM_4
                    break;
                case Key.Oem3:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "@";                     //VK_OEM_3
                    }
                    else
                    {
                        ret = "'";                     //VK_OEM_3
                    }
                    break;
                case Key.Oem5:
                    // Oem5, Oem102 and KeyAxYenMark read "¥" whatever the layout, while
                    // KeyAxAbntC2 and KeyAxKanaKanji give "¥" only off JIS.
                    ret = "¥";                     //VK_OEM_5
                    break;
                case Key.OemMinus:
                    ret = "-";                     //VK_OEM_MINUS
                    break;
                case Key.Oem8:
                    ret = "`";                     //VK_OEM_8
                    break;
                case Key.Oem7:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "^";                     //VK_OEM_7
                    }
                    else
                    {
                        ret = "'";                     //VK_OEM_7
                    }
                    break;
                case Key.Oem102:
                    ret = "¥";                     //VK_OEM_102
                    break;
                case Key.OemBackTab:
                    ret = "Back Tab";              //VK_OEM_BACKTAB
                    break;
                // Key.NoName is labelled as the numeric-keypad Enter key in this table.
                case Key.NoName:
                    ret = "Num Enter";             //VK_NONAME
                    break;
                // Cases on the custom constants compare the raw integer value of inputKey. They
                // match only when the caller passes exactly that cast value.
                case KeyAxAbntC2:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "]";                     //VK_ABNT_C2
                    }
                    else
                    {
                        ret = "¥";                     //VK_ABNT_C2
                    }
                    break;
                case KeyAxYenMark:
                    ret = "¥";                     //VK_OEM_(AX_)_YENMARK
                    break;
                case KeyAxKanaKanji:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "]";                     //VK_OEM_(AX_)_KANA_KANJI
                    }
                    else
                    {
                        ret = "¥";                     //VK_OEM_(AX_)_KANA_KANJI
                    }
                    break;
                // KeyAxEisu and KeyAxKana follow the language flag rather than the layout flag,
                // like OemAttn and KanaMode above.
                case KeyAxEisu:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "英数";                  //VK_OEM_(AX_)_英数
                    }
                    else
                    {
                        ret = "Eisu";                  //VK_OEM_(AX_)_EISU
                    }
                    break;
                case KeyAxKana:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "かな";                  //VK_OEM_(AX_)_KANA_KANJI
                    }
                    else
                    {
                        ret = "Kana";                  //VK_OEM_(AX_)_KANA_KANJI
                    }
                    break;
                case KeyNumPadEquals:
                    ret = "Num =";                 //VK_HYPHEN
                    break;
                case KeyNumPadComma:
                    ret = "Num ,";                 //VK_FULLSTOP
                    break;
            }

            // Returned as chosen; the two flags are the only inputs besides the key.
            return ret;
        }

        //KeyからKeyの名称に変換（Key Mapping / Macro用）
        public static string GetKeyName_forKeyMacro(Key inputKey)
        {
            // Reads the same two flags in the same way as GetKeyName_forCustomKey, fresh on each
            // call.
            bool isJapaneseLanguage = false;
            bool isJisKeyboardLayout = false;

            if (AppParam.AppLanguage == LibParam.AppLanguage.JAPANESE)
            {
                isJapaneseLanguage = true;
            }
            isJisKeyboardLayout = LibUtil.IsJisKeyboardLayout();

            string ret = null;

            // Every case through KeyNumPadComma repeats GetKeyName_forCustomKey label for label. A
            // label changed there must be copied here to keep custom-key text and mapping/macro
            // text in agreement; the cases after it exist only in this table.
            switch (inputKey)
            {
                case Key.None:
                    ret = null;
                    break;
                case Key.Cancel:
                    ret = "Cancel";                //VK_CANCEL
                    break;
                case Key.Back:
                    ret = "Back Space";            //VK_BACK
                    break;
                case Key.Tab:
                    ret = "Tab";                   //VK_TAB
                    break;
                case Key.LineFeed:
                    ret = "Line Feed";             //VK_LINEFEED
                    break;
                case Key.Clear:
                    ret = "Num =";                //VK_CLEAR
                    break;
                case Key.Return:
                    ret = "Enter";                 //VK_RETURN
                    break;
                case Key.Pause:
                    ret = "Pause";                 //VK_PAUSE
                    break;
                case Key.CapsLock:
                    ret = "Caps Lock";             //VK_CAPITAL
                    break;
                case Key.KanaMode:
                case Key.OemCopy:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "かな";                  //VK_KANA/VK_OEM_COPY
                    }
                    else
                    {
                        ret = "Kana";                  //VK_KANA/VK_OEM_COPY
                    }
                    break;
                case Key.KanjiMode:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "漢字";                  //VK_HANGUL/VK_HANJA/VK_KANJI
                    }
                    else
                    {
                        ret = "Kanji";                 //VK_HANGUL/VK_HANJA/VK_KANJI
                    }
                    break;
                case Key.Escape:
                    ret = "Esc";                   //VK_ESCAPE
                    break;
                case Key.ImeConvert:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "変換";                  //VK_CONVERT
                    }
                    else
                    {
                        ret = "Henkan";                //VK_CONVERT
                    }
                    break;
                case Key.ImeNonConvert:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "無変換";                //VK_NONCONVERT
                    }
                    else
                    {
                        ret = "Muhenkan";              //VK_NONCONVERT
                    }
                    break;
                case Key.Space:
                    ret = "Space";                 //VK_SPACE
                    break;
                case Key.Prior:
                    ret = "Page Up";               //VK_PRIOR
                    break;
                case Key.Next:
                    ret = "Page Down";             //VK_NEXT
                    break;
                case Key.End:
                    ret = "End";                   //VK_END
                    break;
                case Key.Home:
                    ret = "Home";                  //VK_HOME
                    break;
                case Key.Left:
                    ret = "Left";                  //VK_LEFT
                    break;
                case Key.Up:
                    ret = "Up";                    //VK_UP
                    break;
                case Key.Right:
                    ret = "Right";                 //VK_RIGHT
                    break;
                case Key.Down:
                    ret = "Down";                  //VK_DOWN
                    break;
                case Key.Select:
                    ret = "Select";                //VK_SELECT
                    break;
                case Key.Print:
                    ret = "Print";                 //VK_PRINT
                    break;
                case Key.Execute:
                    ret = "Execute";               //VK_EXECUTE
                    break;
                case Key.PrintScreen:
                    ret = "Print Screen";          //VK_SNAPSHOT
                    break;
                case Key.Insert:
                    ret = "Insert";                //VK_INSERT
                    break;
                case Key.Delete:
                    ret = "Delete";                //VK_DELETE
                    break;
                case Key.Help:
                    ret = "Help";                  //VK_HELP
                    break;
                case Key.OemEnlw:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "半角/全角";             //VK_OEM_ENLW
                    }
                    else
                    {
                        ret = "Hankaku/Zenkaku";       //VK_OEM_ENLW
                    }
                    break;
                case Key.OemAuto:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "半角/全角";             //VK_OEM_AUTO
                    }
                    else
                    {
                        ret = "Hankaku/Zenkaku";       //VK_OEM_AUTO
                    }
                    break;
                case Key.D0:
                    ret = "0";                     //VK_0
                    break;
                case Key.D1:
                    ret = "1";                     //VK_1
                    break;
                case Key.D2:
                    ret = "2";                     //VK_2
                    break;
                case Key.D3:
                    ret = "3";                     //VK_3
                    break;
                case Key.D4:
                    ret = "4";                     //VK_4
                    break;
                case Key.D5:
                    ret = "5";                     //VK_5
                    break;
                case Key.D6:
                    ret = "6";                     //VK_6
                    break;
                case Key.D7:
                    ret = "7";                     //VK_7
                    break;
                case Key.D8:
                    ret = "8";                     //VK_8
                    break;
                case Key.D9:
                    ret = "9";                     //VK_9
                    break;
                case Key.A:
                    ret = "A";                     //VK_A
                    break;
                case Key.B:
                    ret = "B";                     //VK_B
                    break;
                case Key.C:
                    ret = "C";                     //VK_C
                    break;
                case Key.D:
                    ret = "D";                     //VK_D
                    break;
                case Key.E:
                    ret = "E";                     //VK_E
                    break;
                case Key.F:
                    ret = "F";                     //VK_F
                    break;
                case Key.G:
                    ret = "G";                     //VK_G
                    break;
                case Key.H:
                    ret = "H";                     //VK_H
                    break;
                case Key.I:
                    ret = "I";                     //VK_I
                    break;
                case Key.J:
                    ret = "J";                     //VK_J
                    break;
                case Key.K:
                    ret = "K";                     //VK_K
                    break;
                case Key.L:
                    ret = "L";                     //VK_L
                    break;
                case Key.M:
                    ret = "M";                     //VK_M
                    break;
                case Key.N:
                    ret = "N";                     //VK_N
                    break;
                case Key.O:
                    ret = "O";                     //VK_O
                    break;
                case Key.P:
                    ret = "P";                     //VK_P
                    break;
                case Key.Q:
                    ret = "Q";                     //VK_Q
                    break;
                case Key.R:
                    ret = "R";                     //VK_R
                    break;
                case Key.S:
                    ret = "S";                     //VK_S
                    break;
                case Key.T:
                    ret = "T";                     //VK_T
                    break;
                case Key.U:
                    ret = "U";                     //VK_U
                    break;
                case Key.V:
                    ret = "V";                     //VK_V
                    break;
                case Key.W:
                    ret = "W";                     //VK_W
                    break;
                case Key.X:
                    ret = "X";                     //VK_X
                    break;
                case Key.Y:
                    ret = "Y";                     //VK_Y
                    break;
                case Key.Z:
                    ret = "Z";                     //VK_Z
                    break;
                case Key.LWin:
                    ret = "L Win";                 //VK_LWIN
                    break;
                case Key.RWin:
                    ret = "R Win";                 //VK_RWIN
                    break;
                case Key.NumPad0:
                    ret = "Num 0";                 //VK_NUMPAD0
                    break;
                case Key.NumPad1:
                    ret = "Num 1";                 //VK_NUMPAD1
                    break;
                case Key.NumPad2:
                    ret = "Num 2";                 //VK_NUMPAD2
                    break;
                case Key.NumPad3:
                    ret = "Num 3";                 //VK_NUMPAD3
                    break;
                case Key.NumPad4:
                    ret = "Num 4";                 //VK_NUMPAD4
                    break;
                case Key.NumPad5:
                    ret = "Num 5";                 //VK_NUMPAD5
                    break;
                case Key.NumPad6:
                    ret = "Num 6";                 //VK_NUMPAD6
                    break;
                case Key.NumPad7:
                    ret = "Num 7";                 //VK_NUMPAD7
                    break;
                case Key.NumPad8:
                    ret = "Num 8";                 //VK_NUMPAD8
                    break;
                case Key.NumPad9:
                    ret = "Num 9";                 //VK_NUMPAD9
                    break;
                case Key.Multiply:
                    ret = "Num *";                 //VK_MULTIPLY
                    break;
                case Key.Add:
                    ret = "Num +";                 //VK_ADD
                    break;
                case Key.Separator:
                    ret = "Separator";             //VK_SEPARATOR
                    break;
                case Key.Subtract:
                    ret = "Num -";                 //VK_SUBTRACT
                    break;
                case Key.Decimal:
                    ret = "Num .";                 //VK_DECIMAL
                    break;
                case Key.Divide:
                    ret = "Num /";                 //VK_DIVIDE
                    break;
                case Key.F1:
                    ret = "F1";                    //VK_F1
                    break;
                case Key.F2:
                    ret = "F2";                    //VK_F2
                    break;
                case Key.F3:
                    ret = "F3";                    //VK_F3
                    break;
                case Key.F4:
                    ret = "F4";                    //VK_F4
                    break;
                case Key.F5:
                    ret = "F5";                    //VK_F5
                    break;
                case Key.F6:
                    ret = "F6";                    //VK_F6
                    break;
                case Key.F7:
                    ret = "F7";                    //VK_F7
                    break;
                case Key.F8:
                    ret = "F8";                    //VK_F8
                    break;
                case Key.F9:
                    ret = "F9";                    //VK_F9
                    break;
                case Key.F10:
                    ret = "F10";                   //VK_F10
                    break;
                case Key.F11:
                    ret = "F11";                   //VK_F11
                    break;
                case Key.F12:
                    ret = "F12";                   //VK_F12
                    break;
                case Key.F13:
                    ret = "F13";                   //VK_F13
                    break;
                case Key.F14:
                    ret = "F14";                   //VK_F14
                    break;
                case Key.F15:
                    ret = "F15";                   //VK_F15
                    break;
                case Key.F16:
                    ret = "F16";                   //VK_F16
                    break;
                case Key.F17:
                    ret = "F17";                   //VK_F17
                    break;
                case Key.F18:
                    ret = "F18";                   //VK_F18
                    break;
                case Key.F19:
                    ret = "F19";                   //VK_F19
                    break;
                case Key.F20:
                    ret = "F20";                   //VK_F20
                    break;
                case Key.F21:
                    ret = "F21";                   //VK_F21
                    break;
                case Key.F22:
                    ret = "F22";                   //VK_F22
                    break;
                case Key.F23:
                    ret = "F23";                   //VK_F23
                    break;
                case Key.F24:
                    ret = "F24";                   //VK_F24
                    break;
                case Key.NumLock:
                    ret = "Num Lock";              //VK_NUMLOCK
                    break;
                case Key.Scroll:
                    ret = "Scroll Lock";           //VK_SCROLL
                    break;
                case Key.LeftShift:
                    ret = "L Shift";               //VK_LSHIFT
                    break;
                case Key.RightShift:
                    ret = "R Shift";               //VK_RSHIFT
                    break;
                case Key.LeftCtrl:
                    ret = "L Ctrl";                //VK_LCONTROL
                    break;
                case Key.RightCtrl:
                    ret = "R Ctrl";                //VK_RCONTROL
                    break;
                case Key.LeftAlt:
                    ret = "L Alt";                 //VK_LMENU
                    break;
                case Key.RightAlt:
                    ret = "R Alt";                 //VK_RMENU
                    break;
                case Key.System:
                    ret = "System";                //VK_SYSTEM
                    break;
                case Key.OemAttn:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "英数";                  //VK_OEM_ATTN
                    }
                    else
                    {
                        ret = "Eisu";                  //VK_OEM_ATTN
                    }
                    break;
                case Key.Attn:
                    ret = "Attn";                  //VK_ATTN
                    break;
                case Key.OemComma:
                    ret = ",";                     //VK_OEM_COMMA
                    break;
                case Key.OemPeriod:
                    ret = ".";                     //VK_OEM_PERIOD
                    break;
                case Key.Oem2:
                    ret = "/";                     //VK_OEM_2/VK_OEM_AX
                    break;
                case Key.OemPlus:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = ";";                     //VK_OEM_PLUS
                    }
                    else
                    {
                        ret = "=";                     //VK_OEM_PLUS
                    }
                    break;
                case Key.Oem1:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = ":";                     //VK_OEM_1
                    }
                    else
                    {
                        ret = ";";                     //VK_OEM_1
                    }
                    break;
                case Key.Oem6:
                    ret = "]";                     //VK_OEM_6
                    break;
                case Key.Oem4:
                    ret = "[";                     //VK_OEM_4
                    break;
                case Key.Oem3:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "@";                     //VK_OEM_3
                    }
                    else
                    {
                        ret = "'";                     //VK_OEM_3
                    }
                    break;
                case Key.Oem5:
                    ret = "¥";                     //VK_OEM_5
                    break;
                case Key.OemMinus:
                    ret = "-";                     //VK_OEM_MINUS
                    break;
                case Key.Oem8:
                    ret = "`";                     //VK_OEM_8
                    break;
                case Key.Oem7:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "^";                     //VK_OEM_7
                    }
                    else
                    {
                        ret = "'";                     //VK_OEM_7
                    }
                    break;
                case Key.Oem102:
                    ret = "¥";                     //VK_OEM_102
                    break;
                case Key.OemBackTab:
                    ret = "Back Tab";              //VK_OEM_BACKTAB
                    break;
                case Key.NoName:
                    ret = "Num Enter";             //VK_NONAME
                    break;
                case KeyAxAbntC2:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "]";                     //VK_ABNT_C2
                    }
                    else
                    {
                        ret = "¥";                     //VK_ABNT_C2
                    }
                    break;
                case KeyAxYenMark:
                    ret = "¥";                     //VK_OEM_(AX_)_YENMARK
                    break;
                case KeyAxKanaKanji:
                    if (isJisKeyboardLayout == true)
                    {
                        ret = "]";                     //VK_OEM_(AX_)_KANA_KANJI
                    }
                    else
                    {
                        ret = "¥";                     //VK_OEM_(AX_)_KANA_KANJI
                    }
                    break;
                case KeyAxEisu:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "英数";                  //VK_OEM_(AX_)_英数
                    }
                    else
                    {
                        ret = "Eisu";                  //VK_OEM_(AX_)_EISU
                    }
                    break;
                case KeyAxKana:
                    if (isJapaneseLanguage == true)
                    {
                        ret = "かな";                  //VK_OEM_(AX_)_KANA_KANJI
                    }
                    else
                    {
                        ret = "Kana";                  //VK_OEM_(AX_)_KANA_KANJI
                    }
                    break;
                case KeyNumPadEquals:
                    ret = "Num =";                 //VK_HYPHEN
                    break;
                case KeyNumPadComma:
                    ret = "Num ,";                 //VK_FULLSTOP
                    break;

                //============ W-ANY用
                case Key.AbntC1:
                    // These extra cases exist only in the mapping/macro table.
                    // GetKeyName_forCustomKey returns null for these keys, so ShowCustomText drops
                    // them.
                    ret = "AbntC1";                 //VK_ABNT_C1
                    break;
                // Key.AbntC2 is the named enum member and a separate case from the KeyAxAbntC2
                // constant. It has its own label that does not depend on the layout.
                case Key.AbntC2:
                    ret = "KP Comma";               //VK_ABNT_C2
                    break;
                case Key.MediaPreviousTrack:
                    ret = "MediaPreviousTrack";                 //VK_MEDIA_PREV_TRACK
                    break;
                case Key.MediaPlayPause:
                    ret = "MediaPlayPause";                 //VK_MEDIA_PLAY_PAUSE
                    break;
                case Key.MediaNextTrack:
                    ret = "MediaNextTrack";                 //VK_MEDIA_NEXT_TRACK
                    break;
                case Key.VolumeMute:
                    ret = "VolumeMute";                 //VK_VOLUME_MUTE
                    break;
                case Key.VolumeDown:
                    ret = "VolumeDown";                 //VK_VOLUME_DOWN
                    break;
                case Key.VolumeUp:
                    ret = "VolumeUp";                 //VK_VOLUME_UP
                    break;
                case Key.Apps:
                    ret = "Apps";                 //VK_APPS
                    break;



                // Browser keys use an "AC" prefix and the launch keys below use "AL". These labels
                // are fixed English text under both flags.
                case Key.BrowserBack:
                    ret = "AC Back";               //VK_BROWSER_BACK
                    break;
                case Key.BrowserForward:
                    ret = "AC Forward";            //VK_BROWSER_FORWARD
                    break;
                case Key.BrowserRefresh:
                    ret = "AC Refresh";            //VK_BROWSER_REFRESH
                    break;
                case Key.BrowserSearch:
                    ret = "AC Search";             //VK_BROWSER_SEARCH
                    break;
                case Key.BrowserFavorites:
                    ret = "AC Book";               //VK_BROWSER_FAVORITES
                    break;
                case Key.BrowserHome:
                    ret = "AC Home";               //VK_BROWSER_HOME
                    break;

                // MediaStop is labelled just "Stop", unlike the other media keys above that keep
                // their enum-style names.
                case Key.MediaStop:
                    ret = "Stop";               //VK_MEDIA_(STOP/NEXT_TRACK/PLAY_PAUSE)
                    break;

                // The four launch keys get fixed labels that depend on neither the language nor
                // the layout flag.
                case Key.LaunchMail:
                    ret = "AL Mail";               //LAUNCH(_MAIL/_MEDIA_SELECT/_APP1/_APP2)
                    break;
                case Key.SelectMedia:
                    ret = "AL Player";               //LAUNCH(_MAIL/_MEDIA_SELECT/_APP1/_APP2)
                    break;
                case Key.LaunchApplication1:
                    ret = "AL Brows";               //LAUNCH(_MAIL/_MEDIA_SELECT/_APP1/_APP2)
                    break;
                case Key.LaunchApplication2:
                    ret = "AL Calc";               //LAUNCH(_MAIL/_MEDIA_SELECT/_APP1/_APP2)
                    break;

                // Unlike the custom-key table this switch has an explicit default, but the outcome
                // is the same: null for any unlisted key.
                default:
                    ret = null;
                    break;
            }

            return ret;
        }

        //キーテキストの最大幅を取得
        public static double GetTextDisplayAreaSize(string inText, CultureInfo inCulture, System.Windows.Controls.Control inControl, double inFontSize)
        {
            // Only the control's font family, style, weight and stretch are used. Its own FontSize
            // is ignored in favour of inFontSize, so text can be measured at a size the control is
            // not showing.
            Typeface typeface = new Typeface(inControl.FontFamily, inControl.FontStyle, inControl.FontWeight, inControl.FontStretch);
            // Direction is fixed left-to-right and inCulture is passed as the text's culture. The
            // black brush only completes the constructor and does not change the measurement.
            FormattedText ft = new FormattedText(inText, inCulture, System.Windows.FlowDirection.LeftToRight, typeface, inFontSize, Brushes.Black);

            // Width excludes trailing whitespace, so "A " measures the same as "A"; the value is
            // in WPF device-independent units. A null inText makes the FormattedText constructor
            // throw, and nothing here catches it.
            return ft.Width;
        }

        /// <summary>
        /// Modifi key index
        /// 複数キーのカスタムテキスト作成用に修飾キーの順番を設定
        /// </summary>
        /// <param name="inputKey"></param>
        /// <returns></returns>
        private static int ModifiKeyNameIndex(Key inputKey)
        {
            // Ranks are LeftCtrl 1, RightCtrl 2, LeftShift 3, RightShift 4, LeftAlt 5, RightAlt 6,
            // LWin 7 and RWin 8, with 9 for any other key. A lower rank comes earlier in combined
            // text.
            int index = 9;

            switch (inputKey)
            {
                case Key.LeftCtrl:
                    index = 1;				//VK_LCONTROL
                    break;
                case Key.RightCtrl:
                    index = 2;					//VK_RCONTROL
                    break;
                case Key.LeftShift:
                    index = 3;					//VK_LSHIFT
                    break;
                case Key.RightShift:
                    index = 4;				//VK_RSHIFT
                    break;
                case Key.LeftAlt:
                    index = 5;					//VK_LMENU
                    break;
                case Key.RightAlt:
                    index = 6;					//VK_RMENU
                    break;
                case Key.LWin:
                    index =7;					//VK_LWIN
                    break;
                case Key.RWin:
                    index = 8;				//VK_RWIN
                    break;
                default:
                    // All non-modifier keys share rank 9, so comparing two of them never triggers
                    // a swap. SortCustomText shows how swaps with modifiers can still move them.
                    index = 9;
                    break;
            }

            return index;

        }

        //カスタムキー登録後の文字列順番を決定
        private static void SortCustomText(List<Key> inCustomKeyCodeList)
        {
            // Exchange sort in place, O(n²), which mutates the caller's list. Each slot j is
            // compared with every later slot k and swapped when j ranks higher. For [A, LeftShift,
            // LeftCtrl] (ranks 9, 3, 1): j=0 gives [LeftShift, A, LeftCtrl], then [LeftCtrl, A,
            // LeftShift]; j=1 gives [LeftCtrl, LeftShift, A].
            for (int j = 0; j < inCustomKeyCodeList.Count; j++)
            {
                for (int k = j + 1; k < inCustomKeyCodeList.Count; k++)
                {
                    // Ranks are looked up again on every comparison because slot j may already
                    // have changed through an earlier swap in this inner loop.
                    int toridX1 = ModifiKeyNameIndex(inCustomKeyCodeList[j]);
                    int toridX2 = ModifiKeyNameIndex(inCustomKeyCodeList[k]);
                    // Strict greater-than means equal ranks never swap with each other, yet the
                    // order of equal ranks can still change. [X, Y, LeftCtrl] ends as [LeftCtrl,
                    // Y, X], because X is swapped out to the last slot.
                    if (toridX1 > toridX2)
                    {
                        Key tempKey = inCustomKeyCodeList[j];
                        inCustomKeyCodeList[j] = inCustomKeyCodeList[k];
                        inCustomKeyCodeList[k] = tempKey;
                    }
                }
            }

        }

        /// <summary>
        /// Builds the text for a custom key combination, e.g. [A, LeftShift, LeftCtrl] becomes "L
        /// Ctrl + L Shift + A". The caller's list is left in sorted order afterwards. An empty
        /// list, or one with no labelled keys, gives the empty string, while a null list throws on
        /// Count inside the sort.
        /// </summary>
        public static string ShowCustomText(List<Key> inCustomKeyCodeList)
        {
            //カスタムキー登録後の文字列順番を決定
            SortCustomText(inCustomKeyCodeList);
            // Starts as the empty string, so the method never returns null.
            string str = "";
            foreach (Key key in inCustomKeyCodeList)
            {
                // Labels come from the custom-key table, so keys that only the macro table names
                // (media, browser, launch and so on) are skipped here.
                string name = GetKeyName_forCustomKey(key);
                if (name != null)
                {
                    // The separator goes only between labels. No label in the custom-key table is
                    // empty, so an empty str means nothing has been appended yet.
                    if (string.IsNullOrEmpty(str))
                    {
                        str += name;
                    }
                    else
                    {
                        str += " + " + name;
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Get the keyboard images.
        /// </summary>
        /// <param name="fMapping">True: Key mapping, False: Default key top.</param>
        /// <param name="keyboardImages">Refer to the keyboard image file path.</param>
        /// <returns>Process result</returns>
        public static LibParam.AppError Get_KeyboardImagePath(bool fMapping, out KeyboardImages keyboardImages) {
            // Ends as FileRead after any failure that is not recovered by a BLACK fallback. A
            // later success never resets an earlier FileRead, so one missing image is enough to
            // report FileRead.
            LibParam.AppError error = LibParam.AppError.NoError;
            // The cast yields null when AppParam.Device is not a KeyboardEntryR3. IsEnable then
            // throws, and the outer catch turns that into FileRead.
            KeyboardEntryR3 R3Device = AppParam.Device as SelviRen.KeyboardEntryR3;
            // Created before the try so the out parameter is always assigned. Fields whose lookup
            // fails stay null, and the caller receives this object even when FileRead is returned.
            keyboardImages = new KeyboardImages();

            try {
                // When IsEnable returns false no field is filled and NoError is returned, so
                // callers need to check the fields for null as well as the error code.
                if (R3Device.IsEnable()) {
                    // Each lookup key is underscore-joined segments. keyboard: FULL, CMPT, 10KY,
                    // else 10KL. language: JP, US, else NONE. keyTopType: NOCH when fMapping is
                    // true, else CAPS. targetOs is tested in the order Mac, JPFullSpace2 layout,
                    // TenKey (UNVR), else WIN, so a Mac device with that layout still yields MAC.
                    String key;

                    //Keyboard layout
                    string keyboard = (R3Device.keyboardTenkeyType == KeyboardEntryR3.R3_KeyboardTenkeyType.Full) ? "FULL" :
                                      (R3Device.keyboardTenkeyType == KeyboardEntryR3.R3_KeyboardTenkeyType.Compact) ? "CMPT" :
                                      (R3Device.keyboardTenkeyType == KeyboardEntryR3.R3_KeyboardTenkeyType.TenKey) ? "10KY" : "10KL";

                    //Language
                    string language = (R3Device.keyboardLanguagType == KeyboardEntryR3.R3_KeyboardLanguagType.Japanese) ? "JP" :
                                      (R3Device.keyboardLanguagType == KeyboardEntryR3.R3_KeyboardLanguagType.English) ? "US" : "NONE";

                    //Key top type
                    string keyTopType = fMapping ? "NOCH" : "CAPS";

                    //OS
                    string targetOs = (R3Device.keyboardTargetType == KeyboardEntryR3.R3_KeyboardTargetType.Mac) ? "MAC" :
                                      (R3Device.keyboardLayoutType == KeyboardEntryR3.R3_KeyboardLayoutType.JPFullSpace2) ? "SP2" :
                                      (R3Device.keyboardTenkeyType == KeyboardEntryR3.R3_KeyboardTenkeyType.TenKey) ? "UNVR" : "WIN";

                    //Series
                    string series;
                    // X1 is split by generation into X1P or X1. Any series value not tested in
                    // this chain falls through to R3.
                    if (R3Device.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1)
                    {
                        series = (R3Device.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P) ? "X1P" : "X1";
                    }
                    else if (R3Device.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3S)
                    {
                        series = "R3S";
                    }
                    else if (R3Device.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.C1)
                    {
                        series = "C1";
                    }
                    else if (R3Device.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.T1)
                    {
                        series = "T1";
                    }
                    else if (R3Device.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
                    {
                        series = "R4";
                    }
                    else
                    {
                        series = "R3";
                    }

                    //Case color
                    string caseColor = (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.Black) ? "BLACK" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.White) ? "WHITE" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.Ivory) ? "IVORY" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.BlueGray) ? "BLUE" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.Brown) ? "BROWN" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCU) ? "CLBU" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCM) ? "CLBM" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCSB) ? "CLBSB" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCLD) ? "CLBLD" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCNT) ? "CLNT" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMCCSZ) ? "GMCCSZ" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMZGHS) ? "GMZGHS" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMCCNU) ? "GMCCNU" :
                                       (R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMZGZG) ? "GMZGZG" : "BLACK";

                    //Keytop color
                    string keyTopColor = (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.Black) ? "BLACK" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.White) ? "WHITE" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.Ivory) ? "IVORY" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.BlueGray) ? "BLUE" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.Brown) ? "BROWN" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCU) ? "CLBU" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCM) ? "CLBM" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCSB) ? "CLBSB" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCLD) ? "CLBLD" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCNT) ? "CLNT" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMCCSZ) ? "GMCCSZ" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMZGHS) ? "GMZGHS" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMCCNU) ? "GMCCNU" :
                                         (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMZGZG) ? "GMZGZG" : "BLACK";

                    // Case and keytop colours use the same table, and any unlisted colour becomes
                    // BLACK. The body key gains a language segment when the device is an X1 with a
                    // White case, or when the keytop colour is CollaboCNT or one of the four
                    // CollaboGM values.
                    bool hasCaseLanguageDepend = (R3Device.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 && R3Device.keyboardCaseColor == KeyboardEntryR3.ColorsRF.White) ||
                                                 (R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCNT ||
                                                  R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMCCSZ ||
                                                  R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMZGHS ||
                                                  R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMCCNU ||
                                                  R3Device.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboGMZGZG);
                    try {
                        if (hasCaseLanguageDepend) {
                            // For example, series X1, targetOs WIN, keyboard FULL, a White case
                            // and JP language give X1_WIN_FULL_WHITE_JP_BODY. Without that
                            // condition, an R3 Windows compact device with a Black case gives
                            // R3_WIN_CMPT_BLACK_BODY.
                            key = $"{series}_{targetOs}_{keyboard}_{caseColor}_{language}_BODY";
                        } else {
                            key = $"{series}_{targetOs}_{keyboard}_{caseColor}_BODY";
                        }
                        // Only a lookup that throws sends control to the fallback below; whatever
                        // value the lookup returns is stored as is.
                        keyboardImages.keyBody = AppParam.keyboardImageDictionary[key];
                    } catch(Exception) {
                        // The fallback swaps the colour for BLACK and drops the language segment
                        // even when hasCaseLanguageDepend was true, e.g. X1_WIN_FULL_BLACK_BODY.
                        try {
                            key = $"{series}_{targetOs}_{keyboard}_{"BLACK"}_BODY";
                            keyboardImages.keyBody = AppParam.keyboardImageDictionary[key];
                            // Runs only after the BLACK lookup succeeded, and writes Black back
                            // into the shared device object, so later readers of keyboardCaseColor
                            // see Black. The local caseColor string is not updated, so the panel
                            // lookup below still tries the original colour first.
                            R3Device.keyboardCaseColor = KeyboardEntryR3.ColorsRF.Black;
                        }
                        catch (Exception) {
                            // The body field stays null and the method goes on to the panel and
                            // keytop images.
                            error = LibParam.AppError.FileRead;
                        }
                    }

                    // The panel key never has a language segment, e.g. X1_WIN_FULL_WHITE_PANEL,
                    // with X1_WIN_FULL_BLACK_PANEL as its fallback.
                    try {
                        key = $"{series}_{targetOs}_{keyboard}_{caseColor}_PANEL";
                        keyboardImages.keyPanel = AppParam.keyboardImageDictionary[key];
                    } catch (Exception) {
                        // Unlike the body and keytop fallbacks, this one leaves the device's
                        // colour fields unchanged.
                        try {
                            key = $"{series}_{targetOs}_{keyboard}_{"BLACK"}_PANEL";
                            keyboardImages.keyPanel = AppParam.keyboardImageDictionary[key];
                        }
                        catch (Exception) {
                            error = LibParam.AppError.FileRead;
                        }
                    }

                    try
                    {
                        // The keytop key uses the keytop colour, language and keyTopType. For
                        // example, R3_WIN_FULL_BLACK_US_CAPS gives default legends, and ending in
                        // NOCH instead is what fMapping true selects.
                        key = $"{series}_{targetOs}_{keyboard}_{keyTopColor}_{language}_{keyTopType}";
                        keyboardImages.keyButton = AppParam.keyboardImageDictionary[key];
                    }
                    catch (Exception) {
                        try {
                            // Only the colour falls back here; language and keyTopType stay as
                            // they were, so a missing language or legend variant still ends in
                            // FileRead.
                            key = $"{series}_{targetOs}_{keyboard}_{"BLACK"}_{language}_{keyTopType}";
                            keyboardImages.keyButton = AppParam.keyboardImageDictionary[key];
                            // As with the case colour above, the keytop colour on the shared
                            // device is overwritten with Black once the fallback image is found.
                            R3Device.keyboardKeytopColor = KeyboardEntryR3.ColorsRF.Black;
                        }
                        catch (Exception) {
                            error = LibParam.AppError.FileRead;
                        }
                    }
                }
            } catch (Exception) {
                // Also reached from exceptions while reading device properties or building keys.
                // Fields already assigned before the throw keep their values.
                error = LibParam.AppError.FileRead;
            }
            return error;
        }

        /// <summary>
        /// Result holder filled by Get_KeyboardImagePath with the body, panel and keytop values
        /// taken from AppParam.keyboardImageDictionary. Each field stays null until its lookup
        /// succeeds.
        /// </summary>
        public class KeyboardImages {
            public string keyBody;
            public string keyPanel;
            public string keyButton;

            /// <summary>
            /// Sets nothing, so all three fields start as null.
            /// </summary>
            public KeyboardImages() {
            }
        }
    }
}
