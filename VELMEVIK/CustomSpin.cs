using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VELMEVIK
{
    /// <summary>
    /// A number box with up and down buttons. The value stays within the Init range and moves by
    /// the Init step. A change by the user (buttons, or text confirmed with Enter or on leaving the
    /// box) raises ChangedValue; Init doesn't. GetValue() returns the number.
    /// </summary>
    public class CustomSpin : UserControl
    {
        public event EventHandler ChangedValue;

        private readonly TextBox textBox = new TextBox();
        private double value = 0;
        private double minimum = 0;
        private double maximum = 0;
        private double step = 1;
        private string format = "F0";

        public CustomSpin()
        {
            RepeatButton buttonUp = new RepeatButton() { Content = "▲", FontSize = 8, Width = 20 };
            RepeatButton buttonDown = new RepeatButton() { Content = "▼", FontSize = 8, Width = 20 };
            buttonUp.Click += (sender, e) => ChangeValue(value + step);
            buttonDown.Click += (sender, e) => ChangeValue(value - step);
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.LostFocus += (sender, e) => ApplyText();
            textBox.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Return)
                {
                    ApplyText();
                }
            };

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRowSpan(textBox, 2);
            Grid.SetColumn(buttonUp, 1);
            Grid.SetColumn(buttonDown, 1);
            Grid.SetRow(buttonDown, 1);
            grid.Children.Add(textBox);
            grid.Children.Add(buttonUp);
            grid.Children.Add(buttonDown);
            Content = grid;
        }

        public void Init(double value, double minimum, double maximum, double step)
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.step = step;
            // Shown with as many decimals as the step has: a step of 0.1 shows one.
            this.format = "F" + Math.Max(0, (int)Math.Ceiling(Math.Round(-Math.Log10(step), 6)));
            this.value = Limit(value);
            textBox.Text = this.value.ToString(format);
        }

        public double GetValue()
        {
            return value;
        }

        private double Limit(double newValue)
        {
            newValue = Math.Round(newValue / step) * step;
            return Math.Max(minimum, Math.Min(Math.Round(newValue, 6), maximum));
        }

        private void ChangeValue(double newValue)
        {
            newValue = Limit(newValue);
            textBox.Text = newValue.ToString(format);
            if (newValue != value)
            {
                value = newValue;
                ChangedValue?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ApplyText()
        {
            double newValue;
            // Text that isn't a number puts the current value back.
            if (!double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out newValue))
            {
                newValue = value;
            }
            ChangeValue(newValue);
        }
    }
}
