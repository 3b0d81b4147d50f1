using System;
using System.Windows;
using System.Windows.Input;

namespace SelviRen
{
    /// <summary>
    /// Records the key and mouse-button presses and releases a window receives between Start and
    /// End, the keys with their times (ms), for the macro editor. Wheel turns come as one click.
    /// </summary>
    public class CustomScanKey
    {
        public enum KeyState
        {
            press,
            release,
            click
        }

        /// <summary>
        /// The mouse usage codes of the key map (Type.R4_MOUSE).
        /// </summary>
        public enum MouseEventType : ushort
        {
            mouse_nothing = 0,
            mouse_left = 4144,
            mouse_right = 4145,
            mouse_middle = 4146,
            mouse_back = 4147,
            mouse_forward = 4148,
            mouse_wheel_up = 4153,
            mouse_wheel_down = 4154
        }

        public class RecordKey
        {
            public Key key;
            public KeyState state;
            public UInt32 time;
        }

        public class RecordMouse
        {
            public MouseEventType code;
            public KeyState state;
        }

        public delegate void CustomKeyEventHandler(object sender, EventArgs e, RecordKey record);
        public delegate void CustomMouseEventHandler(object sender, EventArgs e, RecordMouse record);
        public event CustomKeyEventHandler CustomKeyEvent;
        public event CustomMouseEventHandler CustomMouseEvent;

        private Window window = null;
        private bool handled = false;

        /// <summary>
        /// handled: the recorded keys are marked handled, so they don't also act on the window's
        /// controls. Mouse buttons always go on to the window.
        /// </summary>
        public void Start(Window window, bool handled)
        {
            End();
            this.window = window;
            this.handled = handled;
            window.PreviewKeyDown += Window_PreviewKeyDown;
            window.PreviewKeyUp += Window_PreviewKeyUp;
            window.PreviewMouseDown += Window_PreviewMouseDown;
            window.PreviewMouseUp += Window_PreviewMouseUp;
            window.PreviewMouseWheel += Window_PreviewMouseWheel;
        }

        public void End()
        {
            if (window != null)
            {
                window.PreviewKeyDown -= Window_PreviewKeyDown;
                window.PreviewKeyUp -= Window_PreviewKeyUp;
                window.PreviewMouseDown -= Window_PreviewMouseDown;
                window.PreviewMouseUp -= Window_PreviewMouseUp;
                window.PreviewMouseWheel -= Window_PreviewMouseWheel;
                window = null;
            }
        }

        private void RecordKeyEvent(KeyEventArgs e, KeyState state)
        {
            // Alt combinations come as Key.System with the key in SystemKey.
            RecordKey record = new RecordKey()
            {
                key = (e.Key == Key.System) ? e.SystemKey : e.Key,
                state = state,
                time = (UInt32)e.Timestamp
            };
            if (handled)
            {
                e.Handled = true;
            }
            CustomKeyEvent?.Invoke(this, EventArgs.Empty, record);
        }

        private void RecordMouseEvent(MouseEventType code, KeyState state)
        {
            RecordMouse record = new RecordMouse() { code = code, state = state };
            CustomMouseEvent?.Invoke(this, EventArgs.Empty, record);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A held key repeats its press; only the first one is recorded.
            if (e.IsRepeat)
            {
                if (handled)
                {
                    e.Handled = true;
                }
                return;
            }
            RecordKeyEvent(e, KeyState.press);
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            RecordKeyEvent(e, KeyState.release);
        }

        private static MouseEventType ButtonCode(MouseButton button)
        {
            return (button == MouseButton.Left) ? MouseEventType.mouse_left
                : (button == MouseButton.Right) ? MouseEventType.mouse_right
                : (button == MouseButton.Middle) ? MouseEventType.mouse_middle
                : (button == MouseButton.XButton1) ? MouseEventType.mouse_back
                : MouseEventType.mouse_forward;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RecordMouseEvent(ButtonCode(e.ChangedButton), KeyState.press);
        }

        private void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            RecordMouseEvent(ButtonCode(e.ChangedButton), KeyState.release);
        }

        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            RecordMouseEvent((e.Delta > 0) ? MouseEventType.mouse_wheel_up : MouseEventType.mouse_wheel_down, KeyState.click);
        }
    }
}
