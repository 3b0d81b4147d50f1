using System;
using System.Windows.Controls;
using System.Windows.Input;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// A TextBox that keeps only the characters and length its edit mode allows. Every change of
    /// the text, typed or set by SetText, raises LimitTextChanged after the limit is applied.
    /// SetText2 writes the text as it is and raises nothing (for a display form such as "1000ms").
    /// </summary>
    public class CustomLimitTextBox : TextBox
    {
        public delegate void LimitTextChangedHandler(object sender, TextChangedEventArgs e);
        public event LimitTextChangedHandler LimitTextChanged;
        public event KeyEventHandler LimitTextPreviewKeyDown;

        /// <summary>
        /// Characters a mode allows: digits, hex digits, or printable ASCII. Names are stored on
        /// the keyboard as 16 ASCII characters.
        /// </summary>
        private enum CharLimit { None, Digit, Hex, Ascii }

        private CharLimit charLimit = CharLimit.None;
        private int lengthLimit = 0;
        private bool rawText = false;

        public void Init(LibParam.CustomLimitEditMode editMode)
        {
            switch (editMode)
            {
                case LibParam.CustomLimitEditMode.Int:
                    charLimit = CharLimit.Digit;
                    lengthLimit = 3;            // 0..255
                    break;
                case LibParam.CustomLimitEditMode.Hex:
                    charLimit = CharLimit.Hex;
                    lengthLimit = 2;            // 00..ff
                    break;
                case LibParam.CustomLimitEditMode.ApcHoldSwapTapTime:
                    charLimit = CharLimit.Digit;
                    lengthLimit = 4;            // 100..2500 ms
                    break;
                case LibParam.CustomLimitEditMode.onlyHalfNumber_2d:
                    charLimit = CharLimit.Digit;
                    lengthLimit = 2;
                    break;
                case LibParam.CustomLimitEditMode.onlyHalfNumber_3d:
                    charLimit = CharLimit.Digit;
                    lengthLimit = 3;
                    break;
                case LibParam.CustomLimitEditMode.HEX32:
                    charLimit = CharLimit.Hex;
                    lengthLimit = 8;
                    break;
                case LibParam.CustomLimitEditMode.K_USAGE:
                    charLimit = CharLimit.Hex;
                    lengthLimit = 4;            // a 16-bit usage code
                    break;
                case LibParam.CustomLimitEditMode.UsageMacroName:
                case LibParam.CustomLimitEditMode.G1_Effect_name:
                case LibParam.CustomLimitEditMode.SYM_ZENKAKU:
                    charLimit = CharLimit.Ascii;
                    lengthLimit = 16;
                    break;
                default:
                    // Device and slot names (InvalidChars, ByteWidth, WirelessDeviceName, which
                    // may come OR-ed) fill one 32-byte ASCII block of the keyboard.
                    if ((editMode & (LibParam.CustomLimitEditMode.InvalidChars | LibParam.CustomLimitEditMode.ByteWidth | LibParam.CustomLimitEditMode.WirelessDeviceName)) != 0)
                    {
                        charLimit = CharLimit.Ascii;
                        lengthLimit = 32;
                    }
                    else
                    {
                        charLimit = CharLimit.None;
                        lengthLimit = 0;
                    }
                    break;
            }
            MaxLength = lengthLimit;
            // The limited modes take ASCII only, so the IME stays off for them.
            InputMethod.SetIsInputMethodEnabled(this, charLimit == CharLimit.None);
            string text = LimitText(Text);
            if (text != Text)
            {
                Text = text;
            }
        }

        public string GetText()
        {
            return Text;
        }

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetText2(string text)
        {
            rawText = true;
            Text = text;
            rawText = false;
        }

        public void SelectClear()
        {
            SelectionLength = 0;
        }

        private string LimitText(string text)
        {
            string result = "";
            foreach (char c in text)
            {
                bool allow = (charLimit == CharLimit.Digit) ? ('0' <= c && c <= '9')
                    : (charLimit == CharLimit.Hex) ? Uri.IsHexDigit(c)
                    : (charLimit == CharLimit.Ascii) ? (0x20 <= c && c <= 0x7E)
                    : true;
                if (allow)
                {
                    result += c;
                }
            }
            if (lengthLimit > 0 && result.Length > lengthLimit)
            {
                result = result.Substring(0, lengthLimit);
            }
            return result;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (rawText)
            {
                return;
            }
            string text = LimitText(Text);
            if (text != Text)
            {
                // The assignment comes back here with the limited text and raises the event then.
                int caret = Math.Min(CaretIndex, text.Length);
                Text = text;
                CaretIndex = caret;
                return;
            }
            LimitTextChanged?.Invoke(this, e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            LimitTextPreviewKeyDown?.Invoke(this, e);
        }
    }
}
